/*
 * Serves an MVC controller for phone-number account flows: sending verification codes for join,
 * login, device change, rejoin and password recovery, checking codes, creating and logging in
 * accounts, temporary-user join and transfer, reading and holding an account, and issuing a
 * temporary password by mail. Each action checks its input, calls UserDac stored-procedure
 * wrappers, and builds one Dictionary that is wrapped in a List and returned through Content as
 * indented Json.NET output. The send actions hand the client an auth_idx from
 * Usp_Web_Set_Auth_Insert, and the account-changing actions later pass auth_idx, phone and
 * auth_num to Usp_Web_Get_Auth_Check, so a client must run a send action before them. Rejections
 * and exceptions are written through LogDac.Usp_Web_Log_insert with the controller/method name,
 * form, query string and client IP. The join, login and temporary-user actions run the form
 * through MaskPassword first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.DataValue.User;
using Velveria.Framework.Manager;
using Velveria.Framework.Util;
using Belnenix.Models;

namespace Belnenix.Controllers
{
    /// <summary>
    /// Holds no fields, so nothing is shared between requests. Each action builds its own UserDac
    /// and LogDac, and keeps its result in locals created per call.
    /// </summary>
    public class UserController : Controller
    {
        /// <summary>
        /// Sends a join code only for a phone with no user row. An existing row ends the request
        /// with a rejoin or already-exists code and that row as ResultData; no auth record is
        /// created.
        /// </summary>
        public ActionResult send_sms_for_join(SendSMSModel model)
        {
            // The IP, controller name and response containers are set up before the try block. A
            // failure on these lines is therefore not turned into an ErrorCode.web response.
            string StrIp = Request.UserHostAddress;
            // Joined with the running method's name, e.g. "User/send_sms_for_join", to give the
            // location string stored with each log entry.
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            // Each response is this list holding one dictionary, so the client always receives a
            // JSON array and reads element zero.
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                // Fails when model binding or validation attributes on SendSMSModel reject the
                // request. The whole ModelState.Values collection is logged, so the log shows
                // which field failed.
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    // The response text is serialized before logging. If the log write throws, the
                    // catch block still runs and returns ErrorCode.web.
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    // Arguments in order: numeric code, serialized response, detail text, source,
                    // category, method location, raw form, raw query string, client IP. The other
                    // actions follow the same pattern.
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                // Looks up existing users by the submitted phone. Only the first row is read, even
                // if the table holds several.
                UserDac _userDac = new UserDac();
                //가입 이력이 있는지 체크
                DataTable data = _userDac.Usp_Web_Get_Userinfo_By_phone(model.auth_phone);
                // Any row at all blocks the join path and returns early. Only a phone with no rows
                // reaches the SMS insert.
                if (data.Rows.Count > 0)
                {
                    // Convert.ToInt32 throws on DBNull or non-numeric content. That lands in the
                    // catch block, and the client gets ErrorCode.web instead of a rejoin or exists
                    // code.
                    int u_status = Convert.ToInt32(data.Rows[0]["u_status"]);
                    // A negative status, e.g. -1, yields sms_send_Rejoin. Zero or any positive
                    // status yields sms_send_already_id_exists. Both replies put the DataTable
                    // under ResultData, which Json.NET writes as an array of row objects.
                    if (u_status < 0)
                    {
                        dicResult.Add("ResultCode", EnumMgr.ErrorCode.sms_send_Rejoin);
                        dicResult.Add("ResultData", data);

                        lstResult.Add(dicResult);
                        returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                        return Content(returnResult);
                    }
                    else
                    {
                        dicResult.Add("ResultCode", EnumMgr.ErrorCode.sms_send_already_id_exists);
                        dicResult.Add("ResultData", data);

                        lstResult.Add(dicResult);
                        returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                        return Content(returnResult);
                    }
                }

                //문자 발송 요청
                string block_endDate = string.Empty;
                // ref arguments must be definitely assigned, so these start at 0 and empty. The
                // procedure overwrites them with the new auth row index, the attempt count and any
                // block end time.
                int auth_idx = 0;
                int auth_count = 0;
                // The join SMS type is passed as its int value, and the procedure's return value
                // becomes the response code as-is. Callers must tell success from a block or limit
                // by that raw number.
                int returnCode = _userDac.Usp_Web_Set_Auth_Insert((int)enumSMSType.join, model.auth_phone,
                    ref auth_idx, ref auth_count, ref block_endDate);
                // A null coming back from the procedure is turned into an empty string, so the
                // JSON shows "" rather than null for block_endDate.
                if (string.IsNullOrEmpty(block_endDate))
                    block_endDate = "";

                // All four keys are added here, so a failed send still returns auth_idx,
                // auth_count and block_endDate. The client can show the count or block time.
                dicResult.Add("ResultCode", returnCode);
                dicResult.Add("auth_idx", auth_idx);
                dicResult.Add("auth_count", auth_count);
                dicResult.Add("block_endDate", block_endDate);
                #endregion
            }
            catch (Exception e)
            {
                // Uses the indexer, not Add, so an existing ResultCode is overwritten instead of
                // raising a duplicate-key error. Keys added before the exception stay in the
                // reply.
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            // Common exit for the success path and the exception path. Early returns build their
            // own list before leaving.
            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 로그인 인증번호 발송
        /// </summary>
        public ActionResult send_sms_for_login(SendSMSModel model)
        {
            // Sends a login code without first checking that the phone is registered. Unlike join,
            // a non-success return from the procedure is replaced with err_sms_send_fail, and
            // auth_idx is left out.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                // Validation failure gives the same param reply and log entry as the join action.
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                // Unlike join and rejoin, block_endDate is never normalized here. A null from the
                // procedure appears as JSON null.
                string block_endDate = string.Empty;
                int auth_idx = 0;
                int auth_count = 0;
                UserDac _userDac = new UserDac();
                // The same auth insert as join but with the log_on SMS type. The procedure keeps
                // separate code records per type, so a join code's auth_idx is not interchangeable
                // with a login one.
                int returnCode = _userDac.Usp_Web_Set_Auth_Insert((int)enumSMSType.log_on, model.auth_phone,
                   ref auth_idx, ref auth_count, ref block_endDate);
                // Only the success code is passed through. For example, any failing return
                // collapses to err_sms_send_fail, and the log-in client never sees the procedure's
                // own reason code.
                if (returnCode == (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", returnCode);
                    dicResult.Add("auth_idx", auth_idx);
                }
                else
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_sms_send_fail);
                }

                // Added on both branches so a failed or blocked send still tells the client how
                // many attempts were used and until when it is blocked.
                dicResult.Add("auth_count", auth_count);
                dicResult.Add("block_endDate", block_endDate);
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 단말변경 인증번호 발송
        /// </summary>
        public ActionResult send_sms_for_leave(SendSMSModel model)
        {
            // Sends a device-change code, but only for a user found by u_idx whose stored phone
            // equals the submitted one and whose status is normal. Every other status yields its
            // own error code and no SMS.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                // u_idx 0 is rejected before ModelState. A request missing u_idx binds to 0 and is
                // logged with the short text "u_idx error" rather than the ModelState dump.
                if (model.u_idx == 0)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "u_idx error",
                                            "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    return Content(returnResult);
                }
                // A null or empty phone is rejected here as well. This means the phone comparison
                // further down never compares against an empty input.
                if(string.IsNullOrEmpty(model.auth_phone))
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "auth_phone error",
                                            "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    return Content(returnResult);
                }
                // Checked last, so the two explicit checks above take priority and give their own
                // log text.
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                // Reads the user by index rather than by phone, because the phone itself is what
                // must be confirmed to match.
                UserDac _userDac = new UserDac();
                DataTable data = _userDac.Usp_Web_Get_Userinfo_By_idx(model.u_idx);
                
                //가입 이력이 없으면 -40000 return
                if (data.Rows.Count == 0)
                {
                    // No row for the index ends the request with err_id_not_exit and no
                    // ResultData.
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_id_not_exit);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

                    return Content(returnResult);
                }

                //가입 이력이 있으면 인증번호 전송
                int u_status = Convert.ToInt32(data.Rows[0]["u_status"]);
                // ToString on a DBNull phone gives an empty string. Because an empty auth_phone
                // was already rejected, a user with no stored phone always fails the match.
                string savePhone = data.Rows[0]["phone"].ToString();

                //단말기변경은 전에 등록한 번호가 입력한 파라미터의 번호와 일치 해야한다 
                if (savePhone != model.auth_phone)
                {
                    // 전화번호 다름
                    dicResult.Add("ResultCode", -30001);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

                    return Content(returnResult);
                }

                //1(정상), -1(약관미동의), -3(정보변경요청), -5(mail인증대기)
                if (u_status == (int)enumUserStatus.normal)
                {
                    string block_endDate = string.Empty;
                    int auth_idx = 0;
                    int auth_count = 0;
                    int returnCode = _userDac.Usp_Web_Set_Auth_Insert((int)enumSMSType.leave, model.auth_phone,
                       ref auth_idx, ref auth_count, ref block_endDate);
                    if (returnCode == (int)EnumMgr.ErrorCode.Success)
                    {
                        dicResult.Add("ResultCode", returnCode);
                        dicResult.Add("auth_idx", auth_idx);
                    }
                    else
                    {
                        dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_sms_send_fail);
                    }

                    dicResult.Add("auth_count", auth_count);
                    dicResult.Add("block_endDate", block_endDate);
                }
                else if(u_status == (int)enumUserStatus.agree_fail)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_terms_not_agree);
                }
                else if (u_status == (int)enumUserStatus.change_account)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_change_account);
                }
                else if (u_status == (int)enumUserStatus.wait_authmail)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_wait_authmail);
                }
                else
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_otherStatus);
                }

                // Runs after every status branch, so the user row is returned whether or not an
                // SMS was sent.
                dicResult.Add("ResultData", data);

                #endregion
            }
            catch (Exception e)
            {
                // A thrown exception during the status branches keeps any keys already added and
                // replaces only ResultCode.
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 재가입 인증번호 발송
        /// </summary>
        public ActionResult send_sms_for_rejoin(SendSMSModel model)
        {
            // The reverse of join: a code is sent only when the phone already has a user row.
            // Status is not checked, so any registered phone, active or not, gets a rejoin code.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main

                UserDac _userDac = new UserDac();
                // The DataTable is used only for its row count here and is not included in the
                // reply.
                DataTable data = _userDac.Usp_Web_Get_Userinfo_By_phone(model.auth_phone);

                //가입이력이 있을 시 재가입 인증번호 전송
                if (data.Rows.Count > 0)
                {
                    string block_endDate = string.Empty;
                    int auth_idx = 0;
                    int auth_count = 0;
                    // Uses the re_join SMS type, and the procedure's raw return code is sent back
                    // unchanged. This matches join and differs from login.
                    int returnCode = _userDac.Usp_Web_Set_Auth_Insert((int)enumSMSType.re_join, model.auth_phone,
                       ref auth_idx, ref auth_count, ref block_endDate);
                    // Null is normalized to "" so the JSON field is always a string on this path.
                    if (string.IsNullOrEmpty(block_endDate))
                        block_endDate = "";

                    dicResult.Add("ResultCode", returnCode);
                    dicResult.Add("auth_idx", auth_idx);
                    dicResult.Add("auth_count", auth_count);
                    dicResult.Add("block_endDate", block_endDate);
                }
                else
                {
                    //가입 이력이 없으면 던짐
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_not_id_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

                    return Content(returnResult);
                }

                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 비밀번호 찾기 인증번호 발송
        /// </summary>
        public ActionResult send_sms_for_password(SendSMSModel model)
        {
            // Sends a password-recovery code for a registered phone. Its auth_idx is later
            // presented to Set_Userinfo_TempPassword_update.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);
                    
                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                
                UserDac _userDac = new UserDac();
                // Existence by phone is the only precondition. The user's status is not examined.
                DataTable data = _userDac.Usp_Web_Get_Userinfo_By_phone(model.auth_phone);

                //가입 이력이 있으면
                if (data.Rows.Count > 0)
                {
                    string block_endDate = string.Empty;
                    int auth_idx = 0;
                    int auth_count = 0;
                    // Uses the password SMS type. The returned auth_idx must be sent back along
                    // with the code the user enters.
                    int returnCode = _userDac.Usp_Web_Set_Auth_Insert((int)enumSMSType.password, model.auth_phone,
                       ref auth_idx, ref auth_count, ref block_endDate);
                    if (string.IsNullOrEmpty(block_endDate))
                        block_endDate = "";

                    // All fields are added before the result is checked, so a failure reply still
                    // includes auth_idx, auth_count and block_endDate next to the replaced code.
                    dicResult.Add("ResultCode", returnCode);
                    dicResult.Add("auth_idx", auth_idx);
                    dicResult.Add("auth_count", auth_count);
                    dicResult.Add("block_endDate", block_endDate);

                    //문자 발송 호출 부분에 오류 있을 시 return
                    if (returnCode != (int)EnumMgr.ErrorCode.Success)
                    {
                        dicResult["ResultCode"] = EnumMgr.ErrorCode.err_sms_send_fail;
                        
                        lstResult.Add(dicResult);
                        returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                        new LogDac().Usp_Web_Log_insert(returnCode, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "resultCode != 1",
                            "web", "resultCode", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                        return Content(returnResult);
                    }
                }
                else
                {
                    //없으면 던짐
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_not_id_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

                    return Content(returnResult);
                }
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }
        
        /// <summary>
        /// Checks a code the user typed against an auth record. It passes the auth index, type,
        /// phone and number, and returns the procedure's code with the attempt count and block end
        /// time. There is no ModelState or empty-field check, so missing values go to the procedure
        /// as bound.
        /// </summary>
        public ActionResult Set_Auth_CheckProcess(CheckSMSModel model)
        {
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                UserDac _userDac = new UserDac();
                // Left unassigned because an out argument is always assigned by the callee before
                // it returns.
                int auth_count;
                string block_endDate = string.Empty;
                // The auth type comes from the client, so the caller chooses which kind of code
                // record is checked.
                int returnCode = _userDac.Usp_Web_Set_Auth_CheckProcess(model.auth_idx, model.auth_type, model.auth_phone, model.auth_num,
                    out auth_count, out block_endDate);
                
                // The raw return code is passed through, and block_endDate is not normalized, so
                // it may be JSON null.
                dicResult.Add("ResultCode", returnCode);
                dicResult.Add("auth_count", auth_count);
                dicResult.Add("block_endDate", block_endDate);
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }
    
        /// <summary>
        /// 회원가입
        /// </summary>
        [HttpPost]
        public ActionResult Set_Userinfo_Insert(JoinModel model)
        {
            // Creates an account after checking the input and a verified code. Only the success
            // path returns the new u_idx; every failure is logged with pwd and pwd2 masked in the
            // form string.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                // Required even after ModelState passes, because the model's attributes may not
                // demand these fields. Missing passwords or phone give a param code.
                if(string.IsNullOrEmpty(model.pwd) || string.IsNullOrEmpty(model.pwd2) || string.IsNullOrEmpty(model.phone))
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                // Ordinal comparison after both are known non-empty. Any difference, even in case,
                // gives err_pwd2.
                if (model.pwd != model.pwd2)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_pwd2);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.err_pwd2, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "pwd error",
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                UserDac _userDac = new UserDac();
                // The code must match the auth record for this phone. Any non-success value,
                // whatever its reason, is reported to the client as err_auth_data, while the log
                // keeps the real auth_result.
                int auth_result = _userDac.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);

                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_auth_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert(auth_result, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "auth_result != 1",
                        "web", "auth_result", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                // A missing email is stored as an empty string instead of being passed to the
                // insert as null.
                if (string.IsNullOrEmpty(model.email))
                    model.email = "";

                int u_idx;
                //입력한 정보로 가입
                int ResultCode = _userDac.Usp_Web_Set_Userinfo_Insert(model.pwd, model.phone, model.birth_year, model.birth_month, model.birth_day, model.email, model.sex,
                                                                        model.addr, model.device_id, model.app_id, model.os_type, out u_idx);
                // A failing insert code is returned to the client unchanged and logged with the
                // masked form.
                if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", ResultCode);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1",
                        "web", "ResultCode", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }

                // Success replies carry both the code and the new index. Failure replies carry
                // only the code.
                dicResult.Add("ResultCode", ResultCode);
                dicResult.Add("u_idx", u_idx);
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 로그인 및 단말기변경
        /// </summary>
        [HttpPost]
        public ActionResult Set_Userinfo_Login(LoginModel model)
        {
            // Logs in or changes the device for a phone after a verified code. The procedure
            // receives both phone and new_phone, and returns u_idx only on success.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                UserDac _userDac = new UserDac();
                // The same code check as the join action. Here a mismatch returns err_auth_data
                // without writing a log entry.
                int auth_result = _userDac.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);

                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_auth_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    return Content(returnResult);
                }

                // The -1 starting value is always replaced, because the out argument is assigned
                // by the procedure.
                int u_idx = -1;
                int ResultCode = _userDac.Usp_Web_Set_Userinfo_Login(model.pwd, model.phone, model.new_phone, model.device_id, model.app_id, model.os_type, out u_idx);

                // ResultCode is added before the check, so success and failure replies both carry
                // it, and only success adds u_idx.
                dicResult.Add("ResultCode", ResultCode);
                if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                {
                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1",
                        "web", "ResultCode", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                dicResult.Add("u_idx", u_idx);
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 신규가입시 기존계정이 존재하여 일시적으로 사이트 이용시
        /// </summary>
        [HttpPost]
        public ContentResult Set_Userinfo_Tempuser_Join(JoinTempModel model)
        {
            // Joins as a temporary user for an existing u_idx taken from the request. After a
            // verified code, the procedure receives the profile, device and app fields. The reply
            // echoes the same u_idx the client sent.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                // Only equality is tested here, with no empty-string check as in
                // Set_Userinfo_Insert. Two null passwords compare equal and pass, unless
                // ModelState already rejected them.
                if (model.pwd != model.pwd2)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_pwd2);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.err_pwd2, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "pwd error",
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                UserDac _userDac = new UserDac();
                // Unlike Set_Userinfo_Insert, a code mismatch here returns err_auth_data without a
                // log entry.
                int auth_result = _userDac.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);

                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_auth_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    return Content(returnResult);
                }

                // email is passed as bound, without the empty-string default used by the regular
                // join.
                int ResultCode = _userDac.Usp_Web_Set_Userinfo_Tempuser_Join(model.u_idx, model.pwd, model.phone, model.birth_year, model.birth_month, model.birth_day, 
                                                                                model.email, model.sex, model.addr, model.device_id, model.app_id, model.os_type);
                // A non-success code is returned as-is. The log entry uses category "param", which
                // matters when filtering logs by category.
                if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", ResultCode);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert(ResultCode, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1",
                       "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }

                dicResult.Add("ResultCode", ResultCode);
                // The echoed index comes from the model, not from the database, because this
                // procedure returns no index.
                dicResult.Add("u_idx", model.u_idx);
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 기존 계정 단말기변경 시 임시 유저에서 단말기 변경 
        /// </summary>
        [HttpPost]
        public ContentResult Set_Userinfo_Tempuser_Transfer(JoinTemptransferModel model)
        {
            // Transfers a temporary user to a new phone and device after a verified code. The
            // procedure returns the resulting u_idx through an out argument.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                UserDac _userDac = new UserDac();
                // Checks the code against the current phone, not new_phone, so the code must have
                // been sent to the phone being moved from.
                int auth_result = _userDac.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);

                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_auth_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    return Content(returnResult);
                }

                int u_idx;
                int ResultCode = _userDac.Usp_Web_Set_Userinfo_Tempuser_Transfer(model.u_idx, model.pwd, model.phone, model.new_phone,
                                            model.device_id, model.app_id, model.os_type, out u_idx);

                // The procedure's code is not checked. Both ResultCode and u_idx are returned on
                // every non-exception path, so clients must check the code before trusting the
                // index.
                dicResult.Add("ResultCode", ResultCode);
                dicResult.Add("u_idx", u_idx);
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, MaskPassword(Request.Form.ToString()), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// Returns the user row for an index. Only 0 is rejected: a negative or unknown index still
        /// returns Success with an empty ResultData array.
        /// </summary>
        [HttpPost]
        public ActionResult Get_Userinfo(int u_idx)
        {
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                // A form or query value of 0 reaches this check. A request that lacks u_idx
                // entirely is handled by MVC binding for the non-nullable int before this action
                // runs.
                if (u_idx == 0)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "idx error",
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }

                UserDac _userDac = new UserDac();
                DataTable data = _userDac.Usp_Web_Get_Userinfo_By_idx(u_idx);
                // Success is set without looking at the row count, so the client must test whether
                // ResultData is empty.
                dicResult.Add("ResultCode", (int)EnumMgr.ErrorCode.Success);
                dicResult.Add("ResultData", data);
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 회원탈퇴 (계정 비활성화)
        /// </summary>
        [HttpPost]
        public ActionResult Set_Userinfo_Hold(UserHoldModel model)
        {
            // Holds the account for a phone once a code for that phone is verified. A success
            // reply contains only ResultCode.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                // auth_idx 0, an empty code or an empty phone is rejected, even if the model's
                // attributes allowed them.
                if (model.auth_idx == 0 || string.IsNullOrEmpty(model.auth_num) || string.IsNullOrEmpty(model.phone))
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                UserDac _userDac = new UserDac();
                // The code must belong to this phone, so a code for one phone cannot hold another
                // phone's account.
                int auth_result = _userDac.Usp_Web_Get_Auth_Check(model.auth_idx, model.phone, model.auth_num);
                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_auth_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.err_auth_data, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }

                // The hold is keyed only by phone, so whichever user row the procedure finds for
                // that phone is affected.
                int ResultCode = _userDac.Usp_Web_Set_Userinfo_Hold(model.phone);

                // Added before the check, so a failed hold still returns the procedure's own code
                // to the client.
                dicResult.Add("ResultCode", ResultCode);
                if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                {
                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.err_auth_data, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1",
                       "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// 비밀번호 찾기 : auth_idx, auth_num이 확인되면 새로운 비밀번호로 발송
        /// </summary>
        [HttpPost]
        public ActionResult Set_Userinfo_TempPassword_update(UserTempPwdUpdateModel model)
        {
            // Issues a temporary password after verifying a recovery code. The procedure returns
            // the new password, which is mailed to the address in the request. The password is
            // never put in the JSON reply.
            string StrIp = Request.UserHostAddress;
            string strController = ControllerContext.RouteData.Values["controller"].ToString();
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string returnResult = string.Empty;
            try
            {
                #region Param Check
                if (ModelState.IsValid == false)
                {
                    //param 오류 이면!
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                // auth_phone is used here instead of phone as in the other verified actions, so
                // clients must send the phone under that field name.
                if (model.auth_idx == 0 || string.IsNullOrEmpty(model.auth_num) || string.IsNullOrEmpty(model.auth_phone))
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.param);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.param, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                #endregion

                #region Main
                UserDac _userDac = new UserDac();
                // The same three values are checked here and then passed again to the update
                // procedure, which gets them after this check has passed.
                int auth_result = _userDac.Usp_Web_Get_Auth_Check(model.auth_idx, model.auth_phone, model.auth_num);
                if (auth_result != (int)EnumMgr.ErrorCode.Success)
                {
                    dicResult.Add("ResultCode", EnumMgr.ErrorCode.err_auth_data);

                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.err_auth_data, JsonConvert.SerializeObject(dicResult, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                        "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                string strPWD = string.Empty;
                // On success the procedure sets strPWD to the new password that goes into the mail
                // body.
                int ResultCode = _userDac.Usp_Web_Set_Userinfo_TempPassword_update(model.auth_idx, model.auth_phone, model.auth_num, out strPWD);

                dicResult.Add("ResultCode", ResultCode);
                // On failure the procedure's code is returned and no mail is sent.
                if (ResultCode != (int)EnumMgr.ErrorCode.Success)
                {
                    lstResult.Add(dicResult);
                    returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);
                    new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.err_auth_data, JsonConvert.SerializeObject(dicResult, Formatting.Indented), "ResultCode != 1",
                       "web", "param", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
                    return Content(returnResult);
                }
                else
                {
                    // Mail is sent inside the try block after the password has been updated. If
                    // sending throws, ResultCode becomes ErrorCode.web although the new password
                    // is already stored.
                    MailLib mail = new Velveria.Framework.Util.MailLib();

                    // The recipient is model.userMail as submitted. This action does not compare
                    // it with the address stored for the account.
                    mail.sendGoogleSmtp(model.userMail, "noreply@mail.example", "SMTP_PASSWORD_PLACEHOLDER", "샘플서비스 임시 비밀번호 발송",
                        "임시 비밀번호 [" + strPWD + "] </br> 로그인 후 비밀번호를 변경 해 주세요.");
                }
                #endregion
            }
            catch (Exception e)
            {
                dicResult["ResultCode"] = EnumMgr.ErrorCode.web;
                new LogDac().Usp_Web_Log_insert((int)EnumMgr.ErrorCode.web, JsonConvert.SerializeObject(dicResult, Formatting.Indented), e.Message,
                                            "web", "Exception", strController + "/" + MethodBase.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), StrIp);
            }

            lstResult.Add(dicResult);
            returnResult = JsonConvert.SerializeObject(lstResult, Formatting.Indented);

            return Content(returnResult);
        }

        /// <summary>
        /// Masks passwords in a URL-encoded form string before logging. It parses the string, sets
        /// pwd and pwd2 to "***" where present, and re-encodes the collection. For example,
        /// "phone=1&amp;pwd=ab&amp;pwd2=ab" becomes "phone=1&amp;pwd=***&amp;pwd2=***".
        /// </summary>
        private static string MaskPassword(string values)
        {
            // A null form string is parsed as empty and gives an empty result. Values of keys that
            // are not masked are decoded here and re-encoded by ToString, so their escaping may
            // differ from the raw form.
            NameValueCollection collection = HttpUtility.ParseQueryString(values ?? string.Empty);
            foreach (string key in new[] { "pwd", "pwd2" })
            {
                // A key sent with an empty value, as in "pwd=", yields "" rather than null and is
                // masked too. Setting through the indexer replaces every value of a repeated key
                // with one "***".
                if (collection[key] != null)
                    collection[key] = "***";
            }
            return collection.ToString();
        }
    }
}
