/*
 * Shared numeric codes: response codes, a log result category, SMS authentication types and user
 * account states. Several ErrorCode names have near-identical meanings but keep distinct values.
 */
namespace Velveria.Framework.Manager
{
    public class EnumMgr
    {
        /// <summary>
        /// 응답 코드 (성공은 1, 나머지는 서로 다른 음수)
        /// </summary>
        public enum ErrorCode
        {
            SUCCESS = 1,
            /// <summary>
            /// This member has the same value as SUCCESS, so converting 1 to text can yield either
            /// name.
            /// </summary>
            Success = 1,

            param = -10,
            parameter = -11,
            ERROR_PARAM = -12,
            ModelBindingFailed = -13,

            exception = -20,
            Exception = -21,
            ERROR_EXCEPTION = -22,
            fail = -23,
            web = -24,

            ShopReviewCheckError = -50,

            // -30001 : 단말기변경 전화번호 불일치 (UserController)
            err_sms_send_fail = -30000,
            sms_send_already_id_exists = -30002,
            sms_send_Rejoin = -30003,

            err_id_not_exit = -40000,
            err_terms_not_agree = -40001,
            err_change_account = -40003,
            err_wait_authmail = -40005,
            err_otherStatus = -40009,
            err_not_id_data = -40010,
            err_pwd2 = -40020,
            err_auth_data = -40030,
        }

        public enum ResultCode
        {
            /// <summary>
            /// Only success is named; any other ResultCode value returned by a procedure has no
            /// member here.
            /// </summary>
            success = 1,
        }

        /// <summary>
        /// 로그에 남기는 결과 구분
        /// </summary>
        public enum DatabaseResult
        {
            param = -10,
            exception = -20,
            default_exception = -99,
        }
    }

    /// <summary>
    /// 인증번호 발송 구분
    /// </summary>
    public enum enumSMSType
    {
        /// <summary>
        /// Values run from 1 to 5, and any auth_type outside that range has no member.
        /// </summary>
        join = 1,
        log_on = 2,
        leave = 3,
        re_join = 4,
        password = 5,
    }

    /// <summary>
    /// 1(정상), -1(약관미동의), -3(정보변경요청), -5(mail인증대기)
    /// </summary>
    public enum enumUserStatus
    {
        normal = 1,
        agree_fail = -1,
        change_account = -3,
        wait_authmail = -5,
    }
}
