/*
 * Paging and search input for the notice and FAQ lists; neither field is required, so an absent
 * page binds as 0.
 */
namespace Belnenix.Models
{
    public class BoardNoticeListModel
    {
        public string searchText { get; set; }
        public int page { get; set; }
    }

    public class BoardFAQListModel
    {
        public string searchText { get; set; }
        public int page { get; set; }
    }
}
