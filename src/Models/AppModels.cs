/*
 * Request models for temporary sign-up, app id update and the beacon check-in, update and
 * check-out calls. Their fields match the inputs of the corresponding AppDac methods.
 */
using System.ComponentModel.DataAnnotations;

namespace Belnenix.Models
{
    public class JoinTempInsertModel
    {
        [Required]
        public string device_id { get; set; }
        [Required]
        public string app_id { get; set; }
        [Required]
        public string os_type { get; set; }
    }

    public class AppIDUpdateModel
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public string app_id { get; set; }
    }

    public class CheckinModel
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public string beacon_uuid { get; set; }
        [Required]
        public string Major { get; set; }
        [Required]
        public string Minor { get; set; }
        [Required]
        public string check_ip { get; set; }
    }

    /// <summary>
    /// Inherits every check-in field and adds check_certkey, matching the inputs of
    /// Usp_Web_Set_Check_Update.
    /// </summary>
    public class CheckUpdateModel : CheckinModel
    {
        [Required]
        public string check_certkey { get; set; }
    }

    /// <summary>
    /// 수동 체크아웃: 비콘이 닿지 않을 수 있어 비콘 값은 선택
    /// </summary>
    public class CheckOutModel
    {
        [Required]
        public int u_idx { get; set; }
        /// <summary>
        /// These fields are not required, so they may be null; null values reach the procedure as
        /// SQL NULL.
        /// </summary>
        public string beacon_uuid { get; set; }
        public string Major { get; set; }
        public string Minor { get; set; }
        [Required]
        public string check_ip { get; set; }
        [Required]
        public string check_certkey { get; set; }
    }
}
