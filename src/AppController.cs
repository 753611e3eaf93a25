/*
 * Returns app version rows for an OS type, reads a user profile, registers a temporary user, binds
 * an app_id to a user, and records center check-in, check-out and manual check-out. Each action
 * validates its input, calls one AppDac or UserDac method, and puts the outcome in a single
 * dictionary. That dictionary is wrapped in a one-element list and returned as indented JSON text.
 * Parameter errors, non-success database codes and exceptions are each written through
 * LogDac.Usp_Web_Log_insert with the form body, query string and caller IP. Check-in returns a
 * check_certkey that both check-out actions take back as input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Reflection;

using Newtonsoft.Json;

using Velveria.Framework;
using Velveria.Framework.DataValue.User;
using Velveria.Framework.DataValue.App;
using Velveria.Framework.DataValue.Log;

using Belnenix.Models;

using Framework = Velveria.Framework;

namespace Belnenix.Controllers
{
    /// <summary>
    /// Has no fields, so each request works only with the locals it creates, and no state is shared
    /// between actions or requests.
    /// </summary>
    public class AppController : Controller
    {
        /// <summary>
        /// 앱버전 정보
        /// </summary>
        public ActionResult Get_AppVersionCheck(string os_type)
        {
            // Read before the try block so the catch can include the IP and controller in its log
            // row; a failure on these two lines is therefore not logged by this action.
            string sIP = Request.UserHostAddress;
            // Combined later with MethodBase.GetCurrentMethod().Name to form the log source, for
            // example App/Get_AppVersionCheck when the route value is App.
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            // Every response is a JSON array holding this one dictionary, e.g. [ { "ResultCode":
            // ..., "ResultData": [ ...rows... ] } ], so clients read element 0 in both success and
            // error shapes.
            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();
            string jsonString = string.Empty;

            try
            {
                // Only null or "" is rejected here; an os_type made of spaces passes and goes to
                // the query unchanged.
                if (string.IsNullOrEmpty(os_type))
                {
                    // The error code is stored as the enum value itself, while the success path
                    // below casts to int, so the type held under ResultCode depends on the path
                    // taken.
                    jsonResult.Add("ResultCode", Framework.Manager.EnumMgr.ErrorCode.parameter);
                    returnValue.Add(jsonResult);

                    // The response text is built before the log call and returned right after it,
                    // so this branch never uses the shared serialization at the end of the method.
                    jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                    // Arguments in order: log code, the serialized response dictionary, a message,
                    // the fixed source "web", a category, controller/action, raw form body, raw
                    // query string and caller IP; every log call in this file uses this order.
                    new LogDac().Usp_Web_Log_insert(
                        (int)Framework.Manager.EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        "os_type error",
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                        );

                    // Returning here keeps the shared tail from adding jsonResult to returnValue a
                    // second time.
                    return Content(jsonString);
                }

                AppDac app = new AppDac();
                // The DataTable goes into ResultData unchanged; Json.NET writes it as an array of
                // row objects keyed by column name, and an empty table becomes an empty array.
                DataTable dt = app.Usp_Web_Get_AppVersionCheck(os_type);

                // Success is reported without inspecting dt, so an os_type that matches no rows
                // still returns the success code with an empty ResultData.
                jsonResult.Add("ResultCode", (int)Framework.Manager.EnumMgr.ResultCode.success);
                jsonResult.Add("ResultData", dt);
            }
            catch (Exception e)
            {
                // Uses the indexer rather than Add so it works whether or not ResultCode was set
                // before the exception; any ResultData added earlier stays in the dictionary and
                // is sent as well.
                jsonResult["ResultCode"] = Framework.Manager.EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)Framework.Manager.EnumMgr.DatabaseResult.exception,
                    JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                    e.Message,
                    "web",
                    "Exception",
                    sController + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    sIP
                    );
            }

            // Shared tail for the success and exception paths; branches that already returned
            // never reach it.
            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }

        /// <summary>
        /// 사용자 프로필 정보
        /// </summary>
        public ActionResult Get_Userinfo(int u_idx)
        {
            string sIP = Request.UserHostAddress;
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();
            string jsonString = string.Empty;

            try
            {
                // Only an explicit 0 is treated as a bad id; negative values pass through to the
                // lookup.
                if (u_idx == 0)
                {
                    jsonResult.Add("ResultCode", Framework.Manager.EnumMgr.ErrorCode.parameter);
                    returnValue.Add(jsonResult);

                    jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert(
                        (int)Framework.Manager.EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        "idx error",
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                        );

                    return Content(jsonString);
                }

                UserDac user = new UserDac();
                // Whatever rows match u_idx are returned as ResultData with the success code,
                // including none.
                DataTable dt = user.Usp_Web_Get_Userinfo_By_idx(u_idx);

                jsonResult.Add("ResultCode", (int)Framework.Manager.EnumMgr.ResultCode.success);
                jsonResult.Add("ResultData", dt);
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = Framework.Manager.EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)Framework.Manager.EnumMgr.DatabaseResult.exception,
                    JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                    e.Message,
                    "web",
                    "Exception",
                    sController + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    sIP
                    );
            }

            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }

        /// <summary>
        /// 임시유저 insert
        /// </summary>
        public ContentResult Set_Userinfo_Tempuser_Insert(JoinTempInsertModel model)
        {
            string sIP = Request.UserHostAddress;
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();
            string jsonString = string.Empty;

            try
            {
                // IsValid reflects binding of JoinTempInsertModel plus any validation its
                // definition declares; on failure the serialized ModelState.Values becomes the log
                // message so the failing fields can be traced.
                if (ModelState.IsValid)
                {
                    UserDac user = new UserDac();
                    int DbResult;
                    // The procedure returns the temporary user as a table and a separate status
                    // through the DbResult out argument.
                    DataTable dt_tempUser = user.Usp_Web_Set_Userinfo_Tempuser_Insert(
                        model.device_id,
                        model.app_id,
                        model.os_type,
                        out DbResult);

                    // Unlike the other write actions here, DbResult is passed through as
                    // ResultCode with no success check or log entry, so a non-success code still
                    // comes back together with whatever table was returned.
                    jsonResult.Add("ResultCode", DbResult);
                    jsonResult.Add("ResultData", dt_tempUser);
                }
                else
                {
                    jsonResult.Add("ResultCode", Framework.Manager.EnumMgr.ErrorCode.parameter);
                    returnValue.Add(jsonResult);
                    jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert(
                        (int)Framework.Manager.EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                        );

                    return Content(jsonString);
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = Framework.Manager.EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)Framework.Manager.EnumMgr.DatabaseResult.exception,
                    JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                    e.Message,
                    "web",
                    "Exception",
                    sController + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    sIP
                    );
            }

            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }

        /// <summary>
        /// app_id 업데이트 (클라이언트에서 센터매니저API를 통해 임시 받은 uidx로 앱이 시작될 때 uidx별로 app_id 연동)
        /// </summary>
        public ContentResult Set_Appid_update(AppIDUpdateModel model)
        {
            string sIP = Request.UserHostAddress;
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();
            string jsonString = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    UserDac user = new UserDac();
                    // Returns only a status code, so a successful response carries nothing but
                    // ResultCode.
                    int DbResult = user.Usp_Web_Set_Appid_update(
                        model.u_idx,
                        model.app_id);

                    jsonResult.Add("ResultCode", DbResult);
                    // A non-success code is logged with DbResult itself as the log code under
                    // category param, then returned early as a one-entry response.
                    if (DbResult != (int)Framework.Manager.EnumMgr.ResultCode.success)
                    {
                        returnValue.Add(jsonResult);
                        jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                        new LogDac().Usp_Web_Log_insert(
                            DbResult,
                            JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "param",
                            sController + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            sIP
                            );

                        return Content(jsonString);
                    }
                }
                else
                {
                    jsonResult.Add("ResultCode", Framework.Manager.EnumMgr.ErrorCode.parameter);
                    returnValue.Add(jsonResult);
                    jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert(
                        (int)Framework.Manager.EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                        );

                    return Content(jsonString);
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = Framework.Manager.EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)Framework.Manager.EnumMgr.DatabaseResult.exception,
                    JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                    e.Message,
                    "web",
                    "Exception",
                    sController + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    sIP
                    );
            }

            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }

        /// <summary>
        /// 센터 체크인
        /// </summary>
        public ContentResult Set_Check_Insert(CheckinModel model)
        {
            string sIP = Request.UserHostAddress;
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();
            string jsonString = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    int TotalCheckMin;
                    string nowDate;
                    string check_certkey;
                    string shop_name;

                    AppDac app = new AppDac();
                    // Sends the user, the beacon identity (beacon_uuid, Major, Minor) and
                    // check_ip; besides its status code the procedure fills four out values.
                    int DbResult = app.Usp_Web_Set_Check_Insert(
                        model.u_idx,
                        model.beacon_uuid,
                        model.Major,
                        model.Minor,
                        model.check_ip,
                        out TotalCheckMin,
                        out nowDate,
                        out check_certkey,
                        out shop_name);

                    jsonResult.Add("ResultCode", DbResult);           // 디비에서보낸 결과값
                    jsonResult.Add("nowDate", nowDate);                 // 체크인시 세팅한 date포맷값
                    jsonResult.Add("check_certkey", check_certkey);     // 체크인 시 생성된 체크 인증키
                    jsonResult.Add("shop_name", shop_name);             // 센터명

                    // The three values above are added before this check, so failure responses
                    // also contain nowDate, check_certkey and shop_name; check_certkey is the
                    // value Set_Check_Update and Set_Check_Out later pass to their procedures.
                    if (DbResult != (int)Framework.Manager.EnumMgr.ResultCode.success)
                    {
                        returnValue.Add(jsonResult);
                        jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                        new LogDac().Usp_Web_Log_insert(
                            DbResult,
                            JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "param",
                            sController + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            sIP
                            );

                        return Content(jsonString);
                    }
                }
                else
                {
                    jsonResult.Add("ResultCode", Framework.Manager.EnumMgr.ErrorCode.parameter);
                    returnValue.Add(jsonResult);
                    jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert(
                        (int)Framework.Manager.EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                        );

                    return Content(jsonString);
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = Framework.Manager.EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)Framework.Manager.EnumMgr.DatabaseResult.exception,
                    JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                    e.Message,
                    "web",
                    "Exception",
                    sController + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    sIP
                    );
            }

            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }

        /// <summary>
        /// 센터 체크아웃
        /// </summary>
        public ContentResult Set_Check_Update(CheckUpdateModel model)
        {
            string sIP = Request.UserHostAddress;
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();
            string jsonString = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    // Out values filled by the procedure; they reach the response only after a
                    // success code.
                    int shop_idx;
                    int setMin;
                    int TotalCheckMin;
                    int UserMin;
                    string nowDate;
                    int Exchangeable_Min;
                    string open_exchange_popup;

                    AppDac app = new AppDac();
                    // Same beacon and IP inputs as check-in plus the check_certkey handed out
                    // there; the procedure returns seven out values along with its status.
                    int DbResult = app.Usp_Web_Set_Check_Update(
                        model.u_idx,
                        model.beacon_uuid,
                        model.Major,
                        model.Minor,
                        model.check_ip,
                        model.check_certkey,
                        out shop_idx,
                        out setMin,
                        out TotalCheckMin,
                        out UserMin,
                        out nowDate,
                        out Exchangeable_Min,
                        out open_exchange_popup);

                    jsonResult.Add("ResultCode", DbResult);
                    // On a non-success code the response holds only ResultCode, and all seven out
                    // values are dropped.
                    if (DbResult != (int)Framework.Manager.EnumMgr.ResultCode.success)
                    {
                        returnValue.Add(jsonResult);
                        jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                        new LogDac().Usp_Web_Log_insert(
                            DbResult,
                            JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "param",
                            sController + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            sIP
                            );

                        return Content(jsonString);
                    }

                    // Keys copy the out-value names with their mixed casing, such as setMin,
                    // TotalCheckMin and Exchangeable_Min, so clients must match them exactly;
                    // open_exchange_popup is sent as a string.
                    jsonResult.Add("shop_idx", shop_idx);
                    jsonResult.Add("setMin", setMin);
                    jsonResult.Add("TotalCheckMin", TotalCheckMin);
                    jsonResult.Add("UserMin", UserMin);
                    jsonResult.Add("nowDate", nowDate);
                    jsonResult.Add("Exchangeable_Min", Exchangeable_Min);
                    jsonResult.Add("open_exchange_popup", open_exchange_popup);
                }
                else
                {
                    jsonResult.Add("ResultCode", Framework.Manager.EnumMgr.ErrorCode.parameter);
                    returnValue.Add(jsonResult);
                    jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert(
                        (int)Framework.Manager.EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                        );

                    return Content(jsonString);
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = Framework.Manager.EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)Framework.Manager.EnumMgr.DatabaseResult.exception,
                    JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                    e.Message,
                    "web",
                    "Exception",
                    sController + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    sIP
                    );
            }

            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }

        /// <summary>
        /// 수동 체크아웃 (주요시설 체크인할 때 에도 체크아웃할 수 있도록)
        /// </summary>
        public ContentResult Set_Check_Out(CheckOutModel model)
        {
            string sIP = Request.UserHostAddress;
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();
            string jsonString = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    int shop_idx;
                    int setMin;
                    int TotalCheckMin;
                    int UserMin;
                    string nowDate;
                    int Exchangeable_Min;
                    string open_exchange_popup;

                    AppDac app = new AppDac();
                    // Takes the same arguments and yields the same out values as Set_Check_Update,
                    // so the response layout is identical; only the procedure called differs.
                    int DbResult = app.Usp_Web_Set_Check_Out(
                        model.u_idx,
                        model.beacon_uuid,
                        model.Major,
                        model.Minor,
                        model.check_ip,
                        model.check_certkey,
                        out shop_idx,
                        out setMin,
                        out TotalCheckMin,
                        out UserMin,
                        out nowDate,
                        out Exchangeable_Min,
                        out open_exchange_popup);

                    jsonResult.Add("ResultCode", DbResult);
                    // Failure handling matches Set_Check_Update: log with DbResult, return
                    // ResultCode alone.
                    if (DbResult != (int)Framework.Manager.EnumMgr.ResultCode.success)
                    {
                        returnValue.Add(jsonResult);
                        jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                        new LogDac().Usp_Web_Log_insert(
                            DbResult,
                            JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "param",
                            sController + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            sIP
                            );

                        return Content(jsonString);
                    }

                    jsonResult.Add("shop_idx", shop_idx);
                    jsonResult.Add("setMin", setMin);
                    jsonResult.Add("TotalCheckMin", TotalCheckMin);
                    jsonResult.Add("UserMin", UserMin);
                    jsonResult.Add("nowDate", nowDate);
                    jsonResult.Add("Exchangeable_Min", Exchangeable_Min);
                    jsonResult.Add("open_exchange_popup", open_exchange_popup);
                }
                else
                {
                    jsonResult.Add("ResultCode", Framework.Manager.EnumMgr.ErrorCode.parameter);
                    returnValue.Add(jsonResult);
                    jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                    new LogDac().Usp_Web_Log_insert(
                        (int)Framework.Manager.EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                        );

                    return Content(jsonString);
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = Framework.Manager.EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)Framework.Manager.EnumMgr.DatabaseResult.exception,
                    JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                    e.Message,
                    "web",
                    "Exception",
                    sController + "/" + MethodBase.GetCurrentMethod().Name,
                    Request.Form.ToString(),
                    Request.QueryString.ToString(),
                    sIP
                    );
            }

            // Reached on success with ResultCode and all seven values, or after an exception with
            // ResultCode replaced and any entries added before it kept.
            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }
    }
}
