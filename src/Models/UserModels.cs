/*
 * Request models for SMS authentication, sign-up, temporary-user join and transfer, login, account
 * hold and temporary password reset. Most of them carry auth_idx and auth_num alongside the user
 * fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Belnenix.Models
{
    public class SendSMSModel
    {
        /// <summary>
        /// u_idx is not required, so an absent value binds as 0.
        /// </summary>
        public int u_idx { get; set; }
        [Required]
        public string auth_phone { get; set; }
    }

    public class CheckSMSModel
    {
        [Required]
        public int auth_idx { get; set; }
        [Required]
        public int auth_type { get; set; }
        [Required]
        public string auth_phone { get; set; }
        [Required]
        public string auth_num { get; set; }
    }

    /// <summary>
    /// 가입 정보 (JoinModel, JoinTempModel 공통)
    /// </summary>
    public class JoinDetailModel
    {
        [Required]
        public string birth_year { get; set; }
        [Required]
        public string birth_month { get; set; }
        [Required]
        public string birth_day { get; set; }
        /// <summary>
        /// email is the only optional field in JoinDetailModel and stays null when absent.
        /// </summary>
        public string email { get; set; }
        [Required]
        public string sex { get; set; }
        [Required]
        public string addr { get; set; }
        [Required]
        public string device_id { get; set; }
        [Required]
        public string app_id { get; set; }
        [Required]
        public string os_type { get; set; }
        [Required]
        public int auth_idx { get; set; }
        [Required]
        public string auth_num { get; set; }
    }

    /// <summary>
    /// pwd, pwd2, phone 은 컨트롤러가 직접 확인
    /// </summary>
    public class JoinModel : JoinDetailModel
    {
        public string pwd { get; set; }
        public string pwd2 { get; set; }
        public string phone { get; set; }
    }

    public class JoinTempModel : JoinDetailModel
    {
        [Required]
        public int u_idx { get; set; }
        [Required]
        public string pwd { get; set; }
        /// <summary>
        /// pwd2 stays unrequired even here, while pwd and phone are required.
        /// </summary>
        public string pwd2 { get; set; }
        [Required]
        public string phone { get; set; }
    }

    public class LoginModel
    {
        [Required]
        public string pwd { get; set; }
        [Required]
        public string phone { get; set; }
        /// <summary>
        /// new_phone is optional; when it is absent, the login and transfer calls send p_new_phone
        /// as SQL NULL.
        /// </summary>
        public string new_phone { get; set; }
        [Required]
        public string device_id { get; set; }
        [Required]
        public string app_id { get; set; }
        [Required]
        public string os_type { get; set; }
        [Required]
        public int auth_idx { get; set; }
        [Required]
        public string auth_num { get; set; }
    }

    public class JoinTemptransferModel : LoginModel
    {
        /// <summary>
        /// Adds the temporary u_idx to the login fields; Usp_Web_Set_Userinfo_Tempuser_Transfer
        /// takes this value as temp_u_idx.
        /// </summary>
        [Required]
        public int u_idx { get; set; }
    }

    public class UserHoldModel
    {
        /// <summary>
        /// No field here is required, so missing values bind as 0 or null.
        /// </summary>
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
        public string phone { get; set; }
    }

    public class UserTempPwdUpdateModel
    {
        public int auth_idx { get; set; }
        public string auth_num { get; set; }
        public string auth_phone { get; set; }
        /// <summary>
        /// userMail is the only required field, so auth_idx, auth_num and auth_phone may be absent.
        /// </summary>
        [Required]
        public string userMail { get; set; }
    }
}
