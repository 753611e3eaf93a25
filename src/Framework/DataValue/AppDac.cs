/*
 * Data access for the app version check and the beacon check-in flow. Each method builds one
 * SqlHelper call and copies its output parameters into out arguments. The insert call returns a
 * check_certkey, and the update and check-out calls take check_certkey as an input. Those two
 * calls share CheckOut and differ only by procedure name. Outputs are read through Int and Str, so
 * a NULL arrives as 0 or an empty string.
 */
using System.Data;
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.App
{
    public class AppDac
    {
        public DataTable Usp_Web_Get_AppVersionCheck(string os_type)
        {
            // Returns only the first result set for the given os_type.
            return new SqlHelper("Usp_Web_Get_AppVersionCheck").In("os_type", os_type).Table();
        }

        public int Usp_Web_Set_Check_Insert(int u_idx, string beacon_uuid, string Major, string Minor, string check_ip,
            out int TotalCheckMin, out string nowDate, out string check_certkey, out string shop_name)
        {
            var sp = new SqlHelper("Usp_Web_Set_Check_Insert").In("u_idx", u_idx).In("beacon_uuid", beacon_uuid).In("Major", Major).In("Minor", Minor).In("check_ip", check_ip)
                .Out("TotalCheckMin").Out("nowDate").Out("check_certkey").Out("shop_name").Out("ResultCode");
            // Run executes the procedure and returns ResultCode. The other outputs are read after
            // it, because they hold nothing before execution.
            int result = sp.Run();
            TotalCheckMin = sp.Int("TotalCheckMin");
            nowDate = sp.Str("nowDate");
            check_certkey = sp.Str("check_certkey");
            shop_name = sp.Str("shop_name");
            return result;
        }

        public int Usp_Web_Set_Check_Update(int u_idx, string beacon_uuid, string Major, string Minor, string check_ip, string check_certkey,
            out int shop_idx, out int setMin, out int TotalCheckMin, out int UserMin, out string nowDate, out int Exchangeable_Min, out string open_exchange_popup)
        {
            return CheckOut("Usp_Web_Set_Check_Update", u_idx, beacon_uuid, Major, Minor, check_ip, check_certkey,
                out shop_idx, out setMin, out TotalCheckMin, out UserMin, out nowDate, out Exchangeable_Min, out open_exchange_popup);
        }

        public int Usp_Web_Set_Check_Out(int u_idx, string beacon_uuid, string Major, string Minor, string check_ip, string check_certkey,
            out int shop_idx, out int setMin, out int TotalCheckMin, out int UserMin, out string nowDate, out int Exchangeable_Min, out string open_exchange_popup)
        {
            return CheckOut("Usp_Web_Set_Check_Out", u_idx, beacon_uuid, Major, Minor, check_ip, check_certkey,
                out shop_idx, out setMin, out TotalCheckMin, out UserMin, out nowDate, out Exchangeable_Min, out open_exchange_popup);
        }

        /// <summary>
        /// Shared body for the update and check-out calls. Both send the same six inputs and read
        /// the same seven outputs plus ResultCode, so a new output must be added with Out here and
        /// read below for both calls.
        /// </summary>
        private int CheckOut(string procedure, int u_idx, string beacon_uuid, string Major, string Minor, string check_ip, string check_certkey,
            out int shop_idx, out int setMin, out int TotalCheckMin, out int UserMin, out string nowDate, out int Exchangeable_Min, out string open_exchange_popup)
        {
            var sp = new SqlHelper(procedure).In("u_idx", u_idx).In("beacon_uuid", beacon_uuid).In("Major", Major).In("Minor", Minor).In("check_ip", check_ip).In("check_certkey", check_certkey)
                .Out("shop_idx").Out("setMin").Out("TotalCheckMin").Out("UserMin").Out("nowDate").Out("Exchangeable_Min").Out("open_exchange_popup").Out("ResultCode");
            int result = sp.Run();
            shop_idx = sp.Int("shop_idx");
            setMin = sp.Int("setMin");
            TotalCheckMin = sp.Int("TotalCheckMin");
            UserMin = sp.Int("UserMin");
            nowDate = sp.Str("nowDate");
            Exchangeable_Min = sp.Int("Exchangeable_Min");
            open_exchange_popup = sp.Str("open_exchange_popup");
            return result;
        }
    }
}
