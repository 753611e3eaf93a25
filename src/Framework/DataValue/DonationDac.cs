/*
 * Donation access: a paged list, detail, paged history and usage history by d_idx, and a donate
 * call that returns the procedure's ResultCode.
 */
using System.Data;
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.Donation
{
    public class DonationDac
    {
        public DataTable Usp_Web_Get_Donation_list(int page, out int totalPage)
        {
            // totalPage is filled from OUT p_totalpage after the page has been fetched.
            return new SqlHelper("Usp_Web_Get_Donation_list").In("page", page).Page(out totalPage);
        }

        public DataTable Usp_Web_Get_Donation_detail(int d_idx)
        {
            return new SqlHelper("Usp_Web_Get_Donation_detail").In("d_idx", d_idx).Table();
        }

        public DataTable Usp_Web_Get_Donation_History(int d_idx, int page, out int totalPage)
        {
            return new SqlHelper("Usp_Web_Get_Donation_History").In("d_idx", d_idx).In("page", page).Page(out totalPage);
        }

        public DataTable Usp_Web_Get_Donation_Use_History(int d_idx)
        {
            return new SqlHelper("Usp_Web_Get_Donation_Use_History").In("d_idx", d_idx).Table();
        }

        public int Usp_Web_Set_Donation_Use(int u_idx, int d_idx, int coin)
        {
            // coin is sent as given, with no range check in this method.
            return new SqlHelper("Usp_Web_Set_Donation_Use").In("u_idx", u_idx).In("d_idx", d_idx).In("coin", coin).Out("ResultCode").Run();
        }
    }
}
