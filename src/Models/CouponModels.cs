/*
 * Request models for using an owned coupon, verified either by shop password or by beacon; their
 * fields match CouponDac's two use methods.
 */
using System.ComponentModel.DataAnnotations;

namespace Belnenix.Models
{
    public class CouponUsePwdParam
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public int coupon_idx { get; set; }
        [Required]
        public int shop_idx { get; set; }
        [Required]
        public string pwd { get; set; }
    }

    public class CouponUseBeaconModel
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public int coupon_idx { get; set; }
        [Required]
        public int shop_idx { get; set; }
        /// <summary>
        /// All three beacon values are required here, unlike the optional beacon fields in
        /// CheckOutModel.
        /// </summary>
        [Required]
        public string beacon_uuid { get; set; }
        [Required]
        public string beacon_major { get; set; }
        [Required]
        public string beacon_minor { get; set; }
    }
}
