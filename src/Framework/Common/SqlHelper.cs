/*
 * Wraps one MySQL stored-procedure call. The constructor names the procedure, and chained In and
 * Out calls register parameters under a p_ prefix. Execute, Table, Page or Run then sends the call
 * over a new connection built from the Belnenix connection string. Output values are read back
 * through Int and Str, so each Out must be registered before executing and read only after.
 */
using System;
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Velveria.Framework.Common
{
    /// <summary>
    /// 저장 프로시저 호출 (입력은 p_이름, 출력은 OUT p_이름 파라미터)
    /// </summary>
    public class SqlHelper
    {
        private readonly MySqlCommand command;

        public SqlHelper(string procedure)
        {
            command = new MySqlCommand(procedure) { CommandType = CommandType.StoredProcedure };
        }

        public SqlHelper In(string name, object value)
        {
            // A null value is sent as SQL NULL, and In("u_idx", 5) becomes parameter p_u_idx = 5.
            command.Parameters.AddWithValue("p_" + name, value ?? DBNull.Value);
            return this;
        }

        public SqlHelper Out(string name)
        {
            command.Parameters.Add(new MySqlParameter("p_" + name, null) { Direction = ParameterDirection.Output });
            return this;
        }

        public DataSet Execute()
        {
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["Belnenix"].ConnectionString))
            {
                command.Connection = connection;
                DataSet ds = new DataSet();
                // Output parameters hold their returned values only after this fill completes.
                new MySqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }

        public DataTable Table()
        {
            return Execute().Tables[0];
        }

        /// <summary>
        /// 목록 한 페이지와 전체 페이지 수 (OUT p_totalpage)
        /// </summary>
        public DataTable Page(out int totalpage)
        {
            // totalpage must be registered before Table runs the procedure, otherwise Int has no
            // parameter to read.
            DataTable dt = Out("totalpage").Table();
            totalpage = Int("totalpage");
            return dt;
        }

        public int Int(string name)
        {
            object value = command.Parameters["p_" + name].Value;
            // An unset or NULL output reads as 0, so a NULL cannot be told apart from a real zero;
            // a returned 7L reads as 7.
            return value == null || value == DBNull.Value ? 0 : Convert.ToInt32(value);
        }

        public string Str(string name)
        {
            return Convert.ToString(command.Parameters["p_" + name].Value);
        }

        /// <summary>
        /// 실행 후 ResultCode 반환
        /// </summary>
        public int Run()
        {
            Execute();
            return Int("ResultCode");
        }
    }
}
