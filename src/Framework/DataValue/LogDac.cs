/*
 * Writes one log row through a stored procedure. No ResultCode is registered, so the call gives no
 * status back and any result set is ignored.
 */
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.Log
{
    public class LogDac
    {
        public void Usp_Web_Log_insert(int result_code, string result_data, string message, string log_type, string log_category,
            string request_name, string form_data, string query_data, string client_ip)
        {
            // Any null field is stored as SQL NULL.
            new SqlHelper("Usp_Web_Log_insert").In("result_code", result_code).In("result_data", result_data).In("message", message)
                .In("log_type", log_type).In("log_category", log_category).In("request_name", request_name)
                .In("form_data", form_data).In("query_data", query_data).In("client_ip", client_ip).Execute();
        }
    }
}
