/*
 * Shop data access: paged shop and bookmark lists by position, search and sort; shop detail and
 * view; review listing, posting, reporting and deletion; and bookmark add and remove. Most writes
 * return ResultCode through Run. Usp_Web_Get_Shopinfo_Detail is the only method that returns the
 * whole DataSet rather than the first table.
 */
using System.Data;
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.Shop
{
    public class ShopDac
    {
        public DataTable Usp_Web_Get_Shopinfo_list(string latitude, string longitude, int u_idx, int page, string shop_category, string searchText, string sort, string shop_type, out int totalPage)
        {
            // page and the filters pass straight through, and totalPage comes from OUT
            // p_totalpage.
            return new SqlHelper("Usp_Web_Get_Shopinfo_list").In("latitude", latitude).In("longitude", longitude).In("u_idx", u_idx).In("page", page)
                .In("shop_category", shop_category).In("searchText", searchText).In("sort", sort).In("shop_type", shop_type).Page(out totalPage);
        }

        /// <summary>
        /// 매장 정보, 이미지, 카테고리, 쿠폰, 사용자 적립 시간 (5개 테이블)
        /// </summary>
        public DataSet Usp_Web_Get_Shopinfo_Detail(int u_idx, string latitude, string longitude, int shop_idx)
        {
            // Calls Execute rather than Table, so no result set after the first is dropped.
            return new SqlHelper("Usp_Web_Get_Shopinfo_Detail").In("u_idx", u_idx).In("latitude", latitude).In("longitude", longitude).In("shop_idx", shop_idx).Execute();
        }

        public DataTable Usp_Web_Get_Shopinfo_View(int u_idx, string latitude, string longitude, int shop_idx)
        {
            return new SqlHelper("Usp_Web_Get_Shopinfo_View").In("u_idx", u_idx).In("latitude", latitude).In("longitude", longitude).In("shop_idx", shop_idx).Table();
        }

        public int Usp_Web_Get_ShopReview_Check(int u_idx, int shop_idx)
        {
            // Although this is a Get procedure, the call yields only a ResultCode.
            return new SqlHelper("Usp_Web_Get_ShopReview_Check").In("u_idx", u_idx).In("shop_idx", shop_idx).Out("ResultCode").Run();
        }

        public DataTable Usp_Web_Get_ShopBookmark_List(string latitude, string longitude, int u_idx, int page, string searchText, string sort, out int totalPage)
        {
            return new SqlHelper("Usp_Web_Get_ShopBookmark_List").In("latitude", latitude).In("longitude", longitude).In("u_idx", u_idx).In("page", page)
                .In("searchText", searchText).In("sort", sort).Page(out totalPage);
        }

        public int Usp_Web_Set_ShopBookmark_Insert(int u_idx, int shop_idx)
        {
            return new SqlHelper("Usp_Web_Set_ShopBookmark_Insert").In("u_idx", u_idx).In("shop_idx", shop_idx).Out("ResultCode").Run();
        }

        public int Usp_Web_Set_ShopBookmark_Delete(int u_idx, int shop_idx)
        {
            return new SqlHelper("Usp_Web_Set_ShopBookmark_Delete").In("u_idx", u_idx).In("shop_idx", shop_idx).Out("ResultCode").Run();
        }

        public DataTable Usp_Web_Get_ShopReview_List(int shop_idx, int page, out int totalpage, out int Avg, out int tcnt)
        {
            // Avg and tcnt are registered before Page, which adds p_totalpage and runs the
            // procedure; all three outputs are then read from the same command.
            var sp = new SqlHelper("Usp_Web_Get_ShopReview_List").In("shop_idx", shop_idx).In("page", page).Out("Avg").Out("tcnt");
            DataTable dt = sp.Page(out totalpage);
            // Avg passes through Convert.ToInt32, so a fractional average is rounded to the
            // nearest even integer; for example, 4.5 becomes 4.
            Avg = sp.Int("Avg");
            tcnt = sp.Int("tcnt");
            return dt;
        }

        public int Usp_Web_Set_ShopReview_Insert(int shop_idx, int u_idx, string review_contents, int grade, string review_image)
        {
            // review_image is a string here, so the uploaded file in ShopReviewUploadModel cannot
            // be passed directly.
            return new SqlHelper("Usp_Web_Set_ShopReview_Insert").In("shop_idx", shop_idx).In("u_idx", u_idx).In("review_contents", review_contents)
                .In("grade", grade).In("review_image", review_image).Out("ResultCode").Run();
        }

        public int Usp_Web_Set_ShopReviewReport_Insert(int review_idx, int u_idx, string reason_category, string reason_contents, out int ReportCnt)
        {
            var sp = new SqlHelper("Usp_Web_Set_ShopReviewReport_Insert").In("review_idx", review_idx).In("u_idx", u_idx)
                .In("reason_category", reason_category).In("reason_contents", reason_contents).Out("ReportCnt").Out("ResultCode");
            // ReportCnt is read after Run, and a NULL reads as 0.
            int result = sp.Run();
            ReportCnt = sp.Int("ReportCnt");
            return result;
        }

        public int Usp_Web_Set_ShopReview_Delete(int shop_idx, int u_idx, int review_idx)
        {
            return new SqlHelper("Usp_Web_Set_ShopReview_Delete").In("shop_idx", shop_idx).In("u_idx", u_idx).In("review_idx", review_idx).Out("ResultCode").Run();
        }
    }
}
