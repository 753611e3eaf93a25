/*
 * Paged lists of board posts and FAQ entries; each method returns one page and sets totalpage from
 * the procedure's OUT p_totalpage.
 */
using System.Data;
using Velveria.Framework.Common;

namespace Velveria.Framework.DataValue.Board
{
    public class BoardDac
    {
        public DataTable usp_Web_Get_Board_List(int board_type, int page, string searchText, out int totalpage)
        {
            // A null searchText is sent as SQL NULL.
            return new SqlHelper("usp_Web_Get_Board_List").In("board_type", board_type).In("page", page).In("searchText", searchText).Page(out totalpage);
        }

        public DataTable usp_Web_Get_FAQ_List(string faq_category, int page, string searchText, out int totalpage)
        {
            return new SqlHelper("usp_Web_Get_FAQ_List").In("faq_category", faq_category).In("page", page).In("searchText", searchText).Page(out totalpage);
        }
    }
}
