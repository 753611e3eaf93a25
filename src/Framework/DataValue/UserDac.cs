/*
 * User data access covering: lookups by id or phone; temporary-user creation, join and transfer;
 * app id updates; SMS authentication requests and checks; sign-up and login; account hold; and
 * temporary password reset. Each method runs one procedure. Write methods return ResultCode from
 * Run and copy outputs such as u_idx, auth_count or block_endDate into out or ref arguments after
 * it. The auth procedures take an auth_idx, the same kind of value Usp_Web_Set_Auth_Insert
 * outputs.
 */
using System.Data;
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.User
{
    public class UserDac
    {
        public DataTable Usp_Web_Get_Userinfo_By_idx(int u_idx)
        {
            return new SqlHelper("Usp_Web_Get_Userinfo_By_idx").In("u_idx", u_idx).Table();
        }

        public DataTable Usp_Web_Get_Userinfo_By_phone(string phone)
        {
            return new SqlHelper("Usp_Web_Get_Userinfo_By_phone").In("phone", phone).Table();
        }

        public DataTable Usp_Web_Set_Userinfo_Tempuser_Insert(string device_id, string app_id, string os_type, out int DbResult)
        {
            // Unlike most methods, this one reads both a result table and ResultCode: Table
            // executes the call, then ResultCode is read from the same command.
            var sp = new SqlHelper("Usp_Web_Set_Userinfo_Tempuser_Insert").In("device_id", device_id).In("app_id", app_id).In("os_type", os_type).Out("ResultCode");
            DataTable dt = sp.Table();
            DbResult = sp.Int("ResultCode");
            return dt;
        }

        public int Usp_Web_Set_Appid_update(int u_idx, string app_id)
        {
            return new SqlHelper("Usp_Web_Set_Appid_update").In("u_idx", u_idx).In("app_id", app_id).Out("ResultCode").Run();
        }

        /// <summary>
        /// 인증번호 발송 요청 (번호 저장 및 문자 발송 큐 등록)
        /// </summary>
        public int Usp_Web_Set_Auth_Insert(int auth_type, string auth_phone, ref int auth_idx, ref int auth_count, ref string block_endDate)
        {
            // The ref arguments are only overwritten and never read, so their incoming values do
            // not reach the procedure.
            var sp = new SqlHelper("Usp_Web_Set_Auth_Insert").In("auth_type", auth_type).In("auth_phone", auth_phone)
                .Out("auth_idx").Out("auth_count").Out("block_endDate").Out("ResultCode");
            int result = sp.Run();
            auth_idx = sp.Int("auth_idx");
            auth_count = sp.Int("auth_count");
            // block_endDate comes back through Str, so a NULL output becomes an empty string.
            block_endDate = sp.Str("block_endDate");
            return result;
        }

        public int Usp_Web_Set_Auth_CheckProcess(int auth_idx, int auth_type, string auth_phone, string auth_num, out int auth_count, out string block_endDate)
        {
            var sp = new SqlHelper("Usp_Web_Set_Auth_CheckProcess").In("auth_idx", auth_idx).In("auth_type", auth_type).In("auth_phone", auth_phone).In("auth_num", auth_num)
                .Out("auth_count").Out("block_endDate").Out("ResultCode");
            // auth_count and block_endDate are read whatever ResultCode says, and a NULL count
            // reads as 0.
            int result = sp.Run();
            auth_count = sp.Int("auth_count");
            block_endDate = sp.Str("block_endDate");
            return result;
        }

        public int Usp_Web_Get_Auth_Check(int auth_idx, string auth_phone, string auth_num)
        {
            // Checks the code without the auth_count and block_endDate outputs that
            // Usp_Web_Set_Auth_CheckProcess returns.
            return new SqlHelper("Usp_Web_Get_Auth_Check").In("auth_idx", auth_idx).In("auth_phone", auth_phone).In("auth_num", auth_num).Out("ResultCode").Run();
        }

        public int Usp_Web_Set_Userinfo_Insert(string pwd, string phone, string birth_year, string birth_month, string birth_day, string email, string sex,
            string addr, string device_id, string app_id, string os_type, out int u_idx)
        {
            // A null email is sent as SQL NULL. u_idx is read after Run and reads 0 when NULL.
            var sp = new SqlHelper("Usp_Web_Set_Userinfo_Insert").In("pwd", pwd).In("phone", phone).In("birth_year", birth_year).In("birth_month", birth_month).In("birth_day", birth_day)
                .In("email", email).In("sex", sex).In("addr", addr).In("device_id", device_id).In("app_id", app_id).In("os_type", os_type).Out("u_idx").Out("ResultCode");
            int result = sp.Run();
            u_idx = sp.Int("u_idx");
            return result;
        }

        public int Usp_Web_Set_Userinfo_Login(string pwd, string phone, string new_phone, string device_id, string app_id, string os_type, out int u_idx)
        {
            // new_phone is optional and is sent as SQL NULL when absent.
            var sp = new SqlHelper("Usp_Web_Set_Userinfo_Login").In("pwd", pwd).In("phone", phone).In("new_phone", new_phone)
                .In("device_id", device_id).In("app_id", app_id).In("os_type", os_type).Out("u_idx").Out("ResultCode");
            int result = sp.Run();
            u_idx = sp.Int("u_idx");
            return result;
        }

        public int Usp_Web_Set_Userinfo_Tempuser_Join(int u_idx, string pwd, string phone, string birth_year, string birth_month, string birth_day,
            string email, string sex, string addr, string device_id, string app_id, string os_type)
        {
            // Sends the existing u_idx together with the sign-up fields and returns only
            // ResultCode, with no id output.
            return new SqlHelper("Usp_Web_Set_Userinfo_Tempuser_Join").In("u_idx", u_idx).In("pwd", pwd).In("phone", phone).In("birth_year", birth_year).In("birth_month", birth_month)
                .In("birth_day", birth_day).In("email", email).In("sex", sex).In("addr", addr).In("device_id", device_id).In("app_id", app_id).In("os_type", os_type)
                .Out("ResultCode").Run();
        }

        public int Usp_Web_Set_Userinfo_Tempuser_Transfer(int temp_u_idx, string pwd, string phone, string new_phone,
            string device_id, string app_id, string os_type, out int u_idx)
        {
            // temp_u_idx goes in and u_idx comes out, so the returned id can differ from the
            // temporary one.
            var sp = new SqlHelper("Usp_Web_Set_Userinfo_Tempuser_Transfer").In("temp_u_idx", temp_u_idx).In("pwd", pwd).In("phone", phone).In("new_phone", new_phone)
                .In("device_id", device_id).In("app_id", app_id).In("os_type", os_type).Out("u_idx").Out("ResultCode");
            int result = sp.Run();
            u_idx = sp.Int("u_idx");
            return result;
        }

        public int Usp_Web_Set_Userinfo_Hold(string phone)
        {
            // Takes only a phone; the auth fields of UserHoldModel are not passed to this
            // procedure.
            return new SqlHelper("Usp_Web_Set_Userinfo_Hold").In("phone", phone).Out("ResultCode").Run();
        }

        public int Usp_Web_Set_Userinfo_TempPassword_update(int auth_idx, string auth_phone, string auth_num, out string pwd)
        {
            var sp = new SqlHelper("Usp_Web_Set_Userinfo_TempPassword_update").In("auth_idx", auth_idx).In("auth_phone", auth_phone).In("auth_num", auth_num)
                .Out("pwd").Out("ResultCode");
            int result = sp.Run();
            // pwd is an output here. Str returns the value produced by the procedure, or an empty
            // string if it is NULL.
            pwd = sp.Str("pwd");
            return result;
        }
    }
}
