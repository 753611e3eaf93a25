/*
 * MVC controller whose actions read coin lists and history and post coin exchanges and coin uses
 * by calling CoinDac, then return the outcome as JSON. Every action checks ModelState, calls one
 * CoinDac method, fills a result dictionary and wraps it in a one-element list before serializing
 * it. Binding failures, exceptions and non-success result codes from the three write actions are
 * recorded through LogDac. Each log entry holds the serialized response, a detail text, a
 * "Controller/Action" label, the request form and query strings, and the client IP. The password
 * action masks shop_password before logging, and the beacon action answers through MVC's Json
 * helper instead of a Newtonsoft string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Data;
using Velveria.Framework.Manager;
using Velveria.Framework.DataValue.Coin;
using Velveria.Framework.DataValue.Log;

namespace Belnenix.Controllers
{
    /// <summary>
    /// Holds no fields; every action builds its own CoinDac and LogDac, so no state is shared
    /// between requests or actions.
    /// </summary>
    public class CoinController : Controller
    {
        /// <summary>
        /// 주문 가능한 코인 정보
        /// </summary>
        /// <param name="u_idx"></param>
        /// <param name="page"></param>
        public ContentResult Get_ExchangeableCoin_List( int u_idx , int page = 1 )
        {
            // Client IP and controller name are read before the try block so the catch block can
            // still pass them to the log call.
            string clientIP = Request.UserHostAddress;
            string controllerName = ControllerContext.RouteData.Values["controller"].ToString();

            // The client always receives a JSON array holding exactly one result object, e.g.
            // [{"ResultCode":..,"ResultData":[..],"totalpage":3}].
            List<object> jsonstr = new List<object>();
            Dictionary<string, object> retVal = new Dictionary<string, object>();

            try
            {
                // If model binding recorded any error for u_idx or page, no query runs and only an
                // error code goes back.
                if (ModelState.IsValid)
                {
                    int totalpage;
                    CoinDac dac = new CoinDac();
                    
                    // Newtonsoft's DataTable converter later writes the returned rows as an array
                    // of objects keyed by column name; totalpage comes back through the out
                    // parameter alongside them.
                    DataTable rDt = dac.usp_Web_Get_ExchangeableCoin_List( u_idx, page, out totalpage);

                    // Success is stored as an int cast, while the error branches store the enum
                    // value itself; with Newtonsoft's default settings both come out as numbers.
                    retVal.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                    retVal.Add("ResultData", rDt);
                    retVal.Add("totalpage", totalpage);
                }
                else
                {
                    retVal.Add("ResultCode", EnumMgr.ErrorCode.ModelBindingFailed);

                    var logdac = new LogDac();
                    // Logged with the ModelState values as the detail text and "param" as the
                    // category; the label is built from the route's controller name plus the
                    // reflected action name, e.g. "Coin/Get_ExchangeableCoin_List".
                    logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ModelBindingFailed, JsonConvert.SerializeObject(retVal, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                // Uses the indexer rather than Add because ResultCode may already be present when
                // the exception is thrown, for instance by the log call in the binding-failure
                // branch; Add would throw on the duplicate key.
                retVal["ResultCode"] = EnumMgr.ErrorCode.Exception;

                var logdac = new LogDac();
                // Only the exception message is logged as the detail, not its stack trace.
                logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(retVal, Formatting.Indented), ex.Message, "web", "Exception", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            jsonstr.Add(retVal);

            // Unlike the other Content actions, this one serializes without indentation.
            return Content(JsonConvert.SerializeObject(jsonstr));
        }

        /// <summary>
        /// 주문 불가능한 코인 정보
        /// </summary>
        /// <param name="u_idx"></param>
        /// <param name="page"></param>
        public ContentResult Get_NonExchangeableCoin_List(int u_idx, int page = 1)
        {
            string clientIP = Request.UserHostAddress;
            string controllerName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> jsonstr = new List<object>();
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            string content = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    int totalpage;
                    CoinDac dac = new CoinDac();

                    // Same paging contract as the exchangeable list: page defaults to 1 and the
                    // total page count returns through the out parameter.
                    DataTable rDt = dac.usp_Web_Get_NonExchangeableCoin_List(u_idx, page, out totalpage);

                    retVal.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                    retVal.Add("ResultData", rDt);
                    retVal.Add("totalpage", totalpage);
                }
                else
                {
                    retVal.Add("ResultCode", EnumMgr.ErrorCode.ModelBindingFailed);

                    var logdac = new LogDac();
                    logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ModelBindingFailed, JsonConvert.SerializeObject(retVal, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                retVal["ResultCode"] = EnumMgr.ErrorCode.Exception;

                var logdac = new LogDac();
                logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(retVal, Formatting.Indented), ex.Message, "web", "Exception", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            jsonstr.Add(retVal);

            // Indented output, so the response body contains line breaks and spaces between
            // tokens.
            content = JsonConvert.SerializeObject(jsonstr, Formatting.Indented);
            return Content(content);
        }

        /// <summary>
        /// 코인 전환 히스토리 리스트
        /// </summary>
        /// <param name="u_idx"></param>
        /// <param name="shop_idx"></param>
        public ContentResult Get_ExchangeableCoin_History(int u_idx , int shop_idx)
        {
            string clientIP = Request.UserHostAddress;
            string controllerName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> jsonstr = new List<object>();
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            string content = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    CoinDac dac = new CoinDac();

                    // History is not paged, so the response carries no totalpage key.
                    DataTable rDt = dac.usp_Web_Get_ExchangeableCoin_History( u_idx, shop_idx );

                    retVal.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                    retVal.Add("ResultData", rDt);
                }
                else
                {
                    retVal.Add("ResultCode", EnumMgr.ErrorCode.ModelBindingFailed);

                    var logdac = new LogDac();
                    logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ModelBindingFailed, JsonConvert.SerializeObject(retVal, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                retVal["ResultCode"] = EnumMgr.ErrorCode.Exception;

                var logdac = new LogDac();
                logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(retVal, Formatting.Indented), ex.Message, "web", "Exception", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            jsonstr.Add(retVal);

            content = JsonConvert.SerializeObject(jsonstr, Formatting.Indented);
            return Content(content);
        }

        /// <summary>
        /// 포인트 충전
        /// </summary>
        /// <param name="u_idx"></param>
        /// <param name="shop_idx"></param>
        /// <param name="setMin"></param>
        public ContentResult Set_Coin_Exchange(int u_idx, int shop_idx, int setMin)
        {
            string clientIP = Request.UserHostAddress;
            string controllerName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> jsonstr = new List<object>();
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            string content = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    int exchangeCoin, totalCoin;
                    CoinDac dac = new CoinDac();

                    // The procedure's own return value becomes ResultCode unchanged; exchangeCoin
                    // and totalCoin are added whatever that value is, so a failure response still
                    // carries both.
                    int result = dac.Usp_Web_Set_Coin_Exchange(u_idx, shop_idx, setMin, out exchangeCoin, out totalCoin);

                    retVal.Add("ResultCode", result);
                    retVal.Add("exchangeCoin", exchangeCoin);
                    retVal.Add("totalCoin", totalCoin);

                    // Any code other than success is both logged and returned to the client, with
                    // the literal text "ResultCode != 1" as the log detail.
                    if (result != (int)EnumMgr.ResultCode.success)
                    {
                        // The body is serialized before logging and returned right away, so the
                        // shared jsonstr.Add at the end is skipped and the list still holds one
                        // entry.
                        jsonstr.Add(retVal);
                        content = JsonConvert.SerializeObject(jsonstr, Formatting.Indented);

                        var logdac = new LogDac();
                        logdac.Usp_Web_Log_insert(result, JsonConvert.SerializeObject(retVal, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                        return Content(content);
                    }
                }
                else
                {
                    // On binding failure no exchange is attempted and the response carries neither
                    // exchangeCoin nor totalCoin.
                    retVal.Add("ResultCode", EnumMgr.ErrorCode.ModelBindingFailed);

                    var logdac = new LogDac();
                    logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ModelBindingFailed, JsonConvert.SerializeObject(retVal, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                retVal["ResultCode"] = EnumMgr.ErrorCode.Exception;

                var logdac = new LogDac();
                logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(retVal, Formatting.Indented), ex.Message, "web", "Exception", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            jsonstr.Add(retVal);

            content = JsonConvert.SerializeObject(jsonstr, Formatting.Indented);
            return Content(content);
        }


        /// <summary>
        /// 미사용 가맹점 비밀번호
        /// </summary>
        /// <param name="u_idx"></param>
        /// <param name="shop_idx"></param>
        /// <param name="shop_password"></param>
        /// <param name="setCoin"></param>
        public ContentResult Set_Coin_Use_password(int u_idx, int shop_idx, string shop_password, int setCoin)
        {
            string clientIP = Request.UserHostAddress;
            string controllerName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> jsonstr = new List<object>();
            Dictionary<string, object> retVal = new Dictionary<string, object>();
            string content = string.Empty;

            try
            {
                if (ModelState.IsValid)
                {
                    int totalCoin;
                    CoinDac dac = new CoinDac();

                    // The shop password is passed straight to the procedure; only the remaining
                    // coin total comes back through the out parameter.
                    int result = dac.Usp_Web_Set_Coin_Use_password(u_idx, shop_idx, shop_password, setCoin, out totalCoin);

                    retVal.Add("ResultCode", result);
                    retVal.Add("totalCoin", totalCoin);
                    
                    if (result != (int)EnumMgr.ResultCode.success)
                    {
                        jsonstr.Add(retVal);
                        content = JsonConvert.SerializeObject(jsonstr, Formatting.Indented);

                        var logdac = new LogDac();
                        // Both request collections go through MaskPassword, so the submitted
                        // shop_password never reaches the log table.
                        logdac.Usp_Web_Log_insert( result, JsonConvert.SerializeObject(retVal, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, MaskPassword(Request.Form), MaskPassword(Request.QueryString), clientIP);
                        return Content(content);
                    }
                }
                else
                {
                    retVal.Add("ResultCode", EnumMgr.ErrorCode.ModelBindingFailed);

                    var logdac = new LogDac();
                    // The ModelState dump is logged as it stands, without masking.
                    logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ModelBindingFailed, JsonConvert.SerializeObject(retVal, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, MaskPassword(Request.Form), MaskPassword(Request.QueryString), clientIP);
                }
            }
            catch (Exception ex)
            {
                retVal["ResultCode"] = EnumMgr.ErrorCode.Exception;

                var logdac = new LogDac();
                // The exception branch masks the request the same way as the other two log calls.
                logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(retVal, Formatting.Indented), ex.Message, "web", "Exception", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, MaskPassword(Request.Form), MaskPassword(Request.QueryString), clientIP);
            }

            jsonstr.Add(retVal);
            
            content = JsonConvert.SerializeObject(jsonstr, Formatting.Indented);
            return Content(content);
        }

        /// <summary>
        /// 미사용 가맹점 비콘
        /// </summary>
        /// <param name="u_idx"></param>
        public JsonResult Set_Coin_Use_Beacon(int u_idx, int shop_idx, string beacon_uuid, string beacon_major, string beacon_minor, int setCoin)
        {
            string clientIP = Request.UserHostAddress;
            string controllerName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> jsonstr = new List<object>();
            Dictionary<string, object> retVal = new Dictionary<string, object>();

            try
            {
                if (ModelState.IsValid)
                {
                    int totalCoin;
                    CoinDac dac = new CoinDac();

                    // The beacon's uuid, major and minor are passed as strings without any parsing
                    // or checks here.
                    int result = dac.Usp_Web_Set_Coin_Use_Beacon(u_idx, shop_idx, beacon_uuid, beacon_major, beacon_minor, setCoin, out totalCoin);

                    retVal.Add("ResultCode", result);
                    retVal.Add("totalCoin", totalCoin);
                    
                    if (result != (int)EnumMgr.ResultCode.success)
                    {
                        jsonstr.Add(retVal);

                        var logdac = new LogDac();
                        logdac.Usp_Web_Log_insert(result, JsonConvert.SerializeObject(retVal, Formatting.Indented), "ResultCode != 1", "web", "ResultCode", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                        // Json with DenyGet makes MVC reject a GET request with an
                        // InvalidOperationException when the result runs, so this action answers
                        // only POST-style requests. The list is written by MVC's default
                        // serializer, not Newtonsoft.
                        return Json(jsonstr, JsonRequestBehavior.DenyGet);
                    }
                }
                else
                {
                    retVal.Add("ResultCode", EnumMgr.ErrorCode.ModelBindingFailed);

                    var logdac = new LogDac();
                    // Unlike the password action, the raw form and query strings are logged
                    // without masking.
                    logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.ModelBindingFailed, JsonConvert.SerializeObject(retVal, Formatting.Indented), JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented), "web", "param", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
                }
            }
            catch (Exception ex)
            {
                retVal["ResultCode"] = EnumMgr.ErrorCode.Exception;

                var logdac = new LogDac();
                logdac.Usp_Web_Log_insert((int)EnumMgr.ErrorCode.Exception, JsonConvert.SerializeObject(retVal, Formatting.Indented), ex.Message, "web", "Exception", controllerName + "/" + MethodInfo.GetCurrentMethod().Name, Request.Form.ToString(), Request.QueryString.ToString(), clientIP);
            }

            jsonstr.Add(retVal);
            
            // The final response also goes through Json with DenyGet, so success, binding-failure
            // and exception replies share the same GET restriction.
            return Json(jsonstr, JsonRequestBehavior.DenyGet);
        }

        /// <summary>
        /// Returns a URL-encoded copy of the collection with shop_password blanked. For example,
        /// "shop_idx=3&amp;shop_password=abc" becomes "shop_idx=3&amp;shop_password=***".
        /// </summary>
        private static string MaskPassword(NameValueCollection values)
        {
            // Round-tripping through the encoded string gives a writable copy, so the request's
            // read-only Form and QueryString collections are never changed.
            NameValueCollection copy = HttpUtility.ParseQueryString(values.ToString());
            // When the key is absent, the copy is returned as it is. When it is present, setting
            // it replaces every value under that key with a single "***".
            if (copy["shop_password"] != null)
                copy["shop_password"] = "***";
            return copy.ToString();
        }
    }
}
