/*
 * Coupon access: a paged coupon list filtered by position, category, sort, availability and search
 * text; coupon and owned-coupon detail; exchanging a coupon master; using an owned coupon by
 * password or beacon; the user's own paged list; and a delete by user. Write methods return the
 * procedure's ResultCode.
 */
using System.Data;
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.Coupon
{
    public class CouponDac
    {
        public DataTable Usp_Web_Get_Coupon_List(int u_idx, string latitude, string longitude, string coupon_category, string sort, string available, string searchText, int page, out int totalpage)
        {
            // latitude and longitude stay strings and pass through unparsed, and any null filter
            // goes as SQL NULL.
            return new SqlHelper("Usp_Web_Get_Coupon_List").In("u_idx", u_idx).In("latitude", latitude).In("longitude", longitude)
                .In("coupon_category", coupon_category).In("sort", sort).In("available", available).In("searchText", searchText).In("page", page).Page(out totalpage);
        }

        public DataTable Usp_Web_Get_Coupon_Detail(int coupon_master_idx)
        {
            return new SqlHelper("Usp_Web_Get_Coupon_Detail").In("coupon_master_idx", coupon_master_idx).Table();
        }

        public DataTable Usp_Web_Get_MyCoupon_Detail(int coupon_idx)
        {
            return new SqlHelper("Usp_Web_Get_MyCoupon_Detail").In("coupon_idx", coupon_idx).Table();
        }

        public int Usp_Web_Set_Coupon_Exchange(int u_idx, int coupon_master_idx, out int coupon_idx)
        {
            var sp = new SqlHelper("Usp_Web_Set_Coupon_Exchange").In("u_idx", u_idx).In("coupon_master_idx", coupon_master_idx).Out("coupon_idx").Out("ResultCode");
            // coupon_idx holds a value only after Run, and a NULL output reads as 0.
            int result = sp.Run();
            coupon_idx = sp.Int("coupon_idx");
            return result;
        }

        public int Usp_Web_Set_Coupon_Use_Password(int u_idx, int coupon_idx, int shop_idx, string pwd)
        {
            // Returns only ResultCode. The Out must be registered before Run, or Int has no
            // parameter to read.
            return new SqlHelper("Usp_Web_Set_Coupon_Use_Password").In("u_idx", u_idx).In("coupon_idx", coupon_idx).In("shop_idx", shop_idx).In("pwd", pwd)
                .Out("ResultCode").Run();
        }

        public int Usp_Web_Set_Coupon_Use_Beacon(int u_idx, int coupon_idx, int shop_idx, string beacon_uuid, string beacon_major, string beacon_minor)
        {
            return new SqlHelper("Usp_Web_Set_Coupon_Use_Beacon").In("u_idx", u_idx).In("coupon_idx", coupon_idx).In("shop_idx", shop_idx)
                .In("beacon_uuid", beacon_uuid).In("beacon_major", beacon_major).In("beacon_minor", beacon_minor).Out("ResultCode").Run();
        }

        public DataTable Usp_Web_Get_MyCoupon_List(int u_idx, string category, int page, out int totalpage)
        {
            return new SqlHelper("Usp_Web_Get_MyCoupon_List").In("u_idx", u_idx).In("category", category).In("page", page).Page(out totalpage);
        }

        public int Usp_Web_Set_MyCoupon_Delete(int u_idx)
        {
            // Takes only u_idx and no coupon id, so which of the user's coupons are removed is
            // decided inside the procedure.
            return new SqlHelper("Usp_Web_Set_MyCoupon_Delete").In("u_idx", u_idx).Out("ResultCode").Run();
        }
    }
}
