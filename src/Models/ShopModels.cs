/*
 * Request models for shop listing, detail, bookmarks and reviews, mostly mirroring ShopDac inputs.
 * Position fields are optional strings, and page is never required, so an absent page binds as 0.
 * ShopReviewUploadModel carries the review image as an uploaded file rather than the string that
 * ShopDac takes.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace Belnenix.Models
{
    public class ShopListModel
    {
        /// <summary>
        /// These are kept as strings and passed to the procedure unparsed.
        /// </summary>
        public string latitude { get; set; }
        public string longitude { get; set; }
        [Required]
        public int u_idx { get; set; }
        public int page { get; set; }
        public string shop_category { get; set; }
        public string searchText { get; set; }
        public string sort { get; set; }
        public string shop_type { get; set; }
    }

    public class ShopDetailModel
    {
        [Required]
        public int u_idx { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        [Required]
        public int shop_idx { get; set; }
        /// <summary>
        /// page is not among the inputs of the ShopDac detail or view methods.
        /// </summary>
        public int page { get; set; }
    }

    public class ShopReviewCheckModel
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public int shop_idx { get; set; }
    }

    public class ShopBookmarkListModel
    {
        public string latitude { get; set; }
        public string longitude { get; set; }
        [Required]
        public int u_idx { get; set; }
        public int page { get; set; }
        public string searchText { get; set; }
        public string sort { get; set; }
    }

    /// <summary>
    /// The insert and delete models have the same shape, and both carry only u_idx and shop_idx.
    /// </summary>
    public class ShopBookmakrInsert
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public int shop_idx { get; set; }
    }

    public class ShopBookmakrDelete
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public int shop_idx { get; set; }
    }

    public class ShopReviewListModel
    {
        [Required]
        public int shop_idx { get; set; }
        public int page { get; set; }
    }

    public class ShopReviewUploadModel
    {
        [Required]
        public int shop_idx { get; set; }
        [Required]
        public int u_idx { get; set; }
        [Required]
        public string review_contents { get; set; }
        /// <summary>
        /// grade is required but has no range set here, so any bound is left to the procedure.
        /// </summary>
        [Required]
        public int grade { get; set; }
        /// <summary>
        /// This field is optional, and a request without a file leaves it null.
        /// </summary>
        public HttpPostedFileBase review_image { get; set; }
    }

    public class ShopReviewReportModel
    {
        [Required]
        public int review_idx { get; set; }
        [Required]
        public int u_idx { get; set; }
        [Required]
        public string reason_category { get; set; }
        [Required]
        public string reason_contents { get; set; }
    }

    public class ShopReviewDeleteModel
    {
        [Required]
        public int shop_idx { get; set; }
        [Required]
        public int u_idx { get; set; }
        [Required]
        public int review_idx { get; set; }
    }
}
