/*
 * Provides JSON endpoints for coupon lists, coupon details, exchanging a coupon, using it by
 * password or beacon, and deleting a user's coupons, each backed by one CouponDac call. Every
 * action builds a dictionary keyed by ResultCode, wraps it in a one-element array and returns it
 * as serialized content. Parameter errors, non-success codes returned by CouponDac, and exceptions
 * are each written to LogDac with a category, a "controller/method" label, the request's form and
 * query strings, and the client address. The write actions return early when CouponDac reports a
 * non-success code. The password action passes its logged request strings through MaskPassword so
 * that pwd never appears in the log text.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.Coupon;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.Manager;
using Belnenix.Models;

namespace Belnenix.Controllers
{
    public class CouponController : Controller
    {

        /// <summary>
        /// 쿠폰 목록
        /// </summary>
        /// <param name="latitude"></param>
        /// <param name="longitude"></param>
        /// <param name="coupon_category"></param>
        /// <param name="sort"></param>
        /// <param name="available"></param>
        /// <param name="searchText"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public ActionResult Get_Coupon_List(int u_idx, string latitude = "0", string longitude = "0", string coupon_category = "", string sort = "", string available = "N", string searchText = "", int page = 1)
        {
            // Client address and routed controller name are captured first so that every log path
            // in the method can use them.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            // resultValue becomes the outer JSON array, and resultData is the single object added
            // to it before serialization.
            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;

            // Initialised outside the try block so the tail can always add totalpage. It stays 0
            // unless the list call completes.
            int totalpage = 0;

            try
            {
                // With primitive parameters, ModelState is invalid only when a supplied value
                // fails to convert, for example page=abc. Omitted optional values fall back to the
                // defaults in the signature.
                if (ModelState.IsValid)
                {
                    CouponDac dac = new CouponDac();

                    // Latitude and longitude are passed as strings and default to "0". available
                    // defaults to "N". The DAC fills totalpage through the out parameter.
                    var dt = dac.Usp_Web_Get_Coupon_List(u_idx, latitude, longitude, coupon_category, sort, available, searchText, page, out totalpage);


                    resultData.Add("ResultCode", (Int32)EnumMgr.ErrorCode.SUCCESS);
                    resultData.Add("ResultData", dt);
                }

                else
                {
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    // Arguments are the error code, the serialized response, the ModelState values
                    // as detail, source "web", category "param", a label such as
                    // "Coupon/Get_Coupon_List", then the raw form, query string and client IP.
                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 Request.Form.ToString(),
                                 Request.QueryString.ToString(),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                // Indexer assignment overwrites a ResultCode already added in the try block, where
                // Add would throw on the duplicate key.
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                // Only ex.Message is recorded as the detail, so the stack trace is not stored.
                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                Request.Form.ToString(),
                                Request.QueryString.ToString(),
                                userIP);

            }

            // Added after the try/catch, so totalpage is present on every path of this action.
            resultData.Add("totalpage", totalpage);

            resultValue.Add(resultData);
            // The list still holds the dictionary reference, so clearing the local variable does
            // not affect serialization.
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);

        }


        /// <summary>
        /// 쿠폰 상세 보기(공통)
        /// </summary>
        /// <param name="coupon_master_idx"></param>
        /// <returns></returns>
        public ActionResult Get_Coupon_Detail(int coupon_master_idx)
        {
            // Same per-request setup as the list action, but with no page count.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;
            

            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac dac = new CouponDac();

                    // The coupon is looked up by its master index, which is the same key that
                    // Set_Coupon_Exchange turns into a user-held coupon_idx.
                    var dt = dac.Usp_Web_Get_Coupon_Detail(coupon_master_idx);

                    resultData.Add("ResultCode", (Int32)EnumMgr.ErrorCode.SUCCESS);
                    resultData.Add("ResultData", dt);
                }

                else
                {
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 Request.Form.ToString(),
                                 Request.QueryString.ToString(),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                // Overwrites any ResultCode set before the exception, so the client sees
                // ERROR_EXCEPTION.
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                Request.Form.ToString(),
                                Request.QueryString.ToString(),
                                userIP);

            }


            // There is no paging here, so the object carries only ResultCode, plus ResultData on
            // success.
            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);
        }


        /// <summary>
        /// 내 쿠폰 상세 보기
        /// </summary>
        /// <param name="coupon_idx"></param>
        /// <returns></returns>
        public ContentResult Get_MyCoupon_Detail(int coupon_idx)
        {
            // Declared as ContentResult rather than ActionResult. Every path still ends in
            // Content, so the JSON shape matches the other actions.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;


            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac dac = new CouponDac();

                    // Takes coupon_idx, the index of a coupon held by a user, such as the one
                    // returned by Set_Coupon_Exchange, rather than a master index.
                    var dt = dac.Usp_Web_Get_MyCoupon_Detail(coupon_idx);

                    resultData.Add("ResultCode", (Int32)EnumMgr.ErrorCode.SUCCESS);
                    resultData.Add("ResultData", dt);

                }

                else
                {
                    // The enum value is stored directly, while the success path stores an Int32
                    // cast.
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 Request.Form.ToString(),
                                 Request.QueryString.ToString(),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                // Indexer assignment keeps the dictionary free of duplicate keys if ResultCode was
                // already set.
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                Request.Form.ToString(),
                                Request.QueryString.ToString(),
                                userIP);

            }


            // The detail rows are returned as ResultData without a page count.
            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);
        }


        /// <summary>
        /// 쿠폰 교환하기
        /// </summary>
        /// <param name="u_idx"></param>
        /// <param name="coupon_master_idx"></param>
        /// <returns></returns>
        public ActionResult Set_Coupon_Exchange(int u_idx, int coupon_master_idx)
        {
            // Exchanging turns a master coupon into a coupon held by the user. The new coupon
            // index comes back through an out parameter.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;


            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac dac = new CouponDac();
                    int coupon_idx;
                    // The procedure returns a status code and sets coupon_idx. The index is only
                    // put in the response when the status is SUCCESS.
                    var resultCode = dac.Usp_Web_Set_Coupon_Exchange(u_idx, coupon_master_idx, out coupon_idx);

                    // Any non-success status from the procedure is passed to the client unchanged
                    // and logged under category "ResultCode", with a fixed detail text.
                    if (resultCode != (Int32)EnumMgr.ErrorCode.SUCCESS)
                    {
                        resultData.Add("ResultCode", resultCode);

                        // This path returns before the shared tail, so it adds the dictionary to
                        // the array and serializes it itself.
                        resultValue.Add(resultData);

                        resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

                        new LogDac().Usp_Web_Log_insert(resultCode,
                                               JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                               "ResultCode != 1",
                                               "web",
                                               "ResultCode",
                                               sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                               Request.Form.ToString(),
                                               Request.QueryString.ToString(),
                                               userIP);

                        // The response text is fixed before the log call, so the logged body and
                        // the returned body are the same.
                        return Content(resultJson);
                    }
                    else
                    {
                        resultData.Add("ResultCode", resultCode);
                        // On success the client receives both ResultCode and the new coupon_idx,
                        // for example {"ResultCode":…,"coupon_idx":42}.
                        resultData.Add("coupon_idx", coupon_idx);
                    }
                }

                else
                {
                    // Binding failed for u_idx or coupon_master_idx, so no exchange is attempted.
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 Request.Form.ToString(),
                                 Request.QueryString.ToString(),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                // Replaces any ResultCode already present, so the response reports the exception
                // code.
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                Request.Form.ToString(),
                                Request.QueryString.ToString(),
                                userIP);

            }


            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);
        }


        /// <summary>
        /// 쿠폰 사용하기(비밀번호)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Coupon_Use_password(CouponUsePwdParam model)
        {
            // Password use passes user, coupon, shop and pwd to one procedure, which decides
            // validity through its return code.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;


            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac dac = new CouponDac();

                    // The controller never inspects pwd itself. Acceptance is decided only by the
                    // code the procedure returns.
                    var resultCode = dac.Usp_Web_Set_Coupon_Use_Password(model.u_idx, model.coupon_idx, model.shop_idx, model.pwd);

                    // A rejected password or any other non-success code is returned as is and
                    // logged, and the method exits here.
                    if (resultCode != (Int32)EnumMgr.ErrorCode.SUCCESS)
                    {
                        resultData.Add("ResultCode", resultCode);

                        resultValue.Add(resultData);

                        resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

                        // Form and query strings go through MaskPassword, so the pwd value is
                        // replaced by *** in the logged request text.
                        new LogDac().Usp_Web_Log_insert(resultCode,
                                               JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                               "ResultCode != 1",
                                               "web",
                                               "ResultCode",
                                               sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                               MaskPassword(Request.Form),
                                               MaskPassword(Request.QueryString),
                                               userIP);

                        return Content(resultJson);
                    }

                    else
                    {
                        // On success only ResultCode is returned, because the procedure supplies
                        // no other output.
                        resultData.Add("ResultCode", resultCode);
                    }

                }

                else
                {
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    // The request strings are masked here as well, while the ModelState values are
                    // serialized as detail.
                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 MaskPassword(Request.Form),
                                 MaskPassword(Request.QueryString),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                // The exception log also uses masked request strings.
                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                MaskPassword(Request.Form),
                                MaskPassword(Request.QueryString),
                                userIP);

            }


            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);
        }


        /// <summary>
        /// 쿠폰 사용하기(비콘)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_Coupon_Use_Beacon(CouponUseBeaconModel model)
        {
            // Beacon use sends the beacon uuid, major and minor values with the user, coupon and
            // shop indexes to the procedure.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;


            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac dac = new CouponDac();

                    var resultCode = dac.Usp_Web_Set_Coupon_Use_Beacon(model.u_idx,
                                                                        model.coupon_idx,
                                                                        model.shop_idx,
                                                                        model.beacon_uuid,
                                                                        model.beacon_major,
                                                                        model.beacon_minor
                        );

                    // A non-success code ends the request early with that code, in the same way as
                    // the password action.
                    if (resultCode != (Int32)EnumMgr.ErrorCode.SUCCESS)
                    {
                        resultData.Add("ResultCode", resultCode);

                        resultValue.Add(resultData);

                        resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

                        new LogDac().Usp_Web_Log_insert(resultCode,
                                               JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                               "ResultCode != 1",
                                               "web",
                                               "ResultCode",
                                               sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                               Request.Form.ToString(),
                                               Request.QueryString.ToString(),
                                               userIP);

                        // Returns the already serialized single-object array and skips the tail
                        // below.
                        return Content(resultJson);
                    }

                    else
                    {
                        // The success response carries ResultCode only.
                        resultData.Add("ResultCode", resultCode);
                    }

                }

                else
                {
                    // The enum member is stored as is. Request strings are logged unmasked here
                    // because this action takes no pwd field.
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 Request.Form.ToString(),
                                 Request.QueryString.ToString(),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                Request.Form.ToString(),
                                Request.QueryString.ToString(),
                                userIP);

            }


            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);
        }


        /// <summary>
        /// 내 쿠폰 목록
        /// </summary>
        /// <param name="u_idx"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public ActionResult Get_MyCoupon_List(int u_idx, string category = "", int page = 1)
        {
            // category defaults to an empty string and page to 1 when they are omitted.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;


            try
            {
                if (ModelState.IsValid)
                {
                    // Declared inside the valid branch, so totalpage appears in the response only
                    // on success. Parameter-error and exception responses have no totalpage key.
                    int totalpage = 0;
                    CouponDac dac = new CouponDac();

                    // Filters the user's coupons by category and page. totalpage is filled through
                    // the out parameter.
                    var dt = dac.Usp_Web_Get_MyCoupon_List(u_idx, category, page, out totalpage);

                    resultData.Add("ResultCode", (Int32)EnumMgr.ErrorCode.SUCCESS);
                    resultData.Add("totalpage", totalpage);
                    resultData.Add("ResultData", dt);
                }

                else
                {
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 Request.Form.ToString(),
                                 Request.QueryString.ToString(),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                // This is reached even when the failure happens after the three keys were added,
                // and only ResultCode is overwritten.
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                Request.Form.ToString(),
                                Request.QueryString.ToString(),
                                userIP);

            }

            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);

        }

        /// <summary>
        /// 쿠폰 목록 - 쿠폰 삭제
        /// </summary>
        /// <returns></returns>
        public ActionResult Set_MyCoupon_Delete(int u_idx )
        {
            // Deletion is keyed only by u_idx. The procedure's status code decides the outcome.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;


            try
            {
                if (ModelState.IsValid)
                {
                    CouponDac dac = new CouponDac();

                    // ResultCode is added before the status check, so the success case needs no
                    // else branch and falls through to the shared tail.
                    var resultCode = dac.Usp_Web_Set_MyCoupon_Delete(u_idx);
                    resultData.Add("ResultCode", resultCode);

                    // Any non-success status is serialized, logged and returned from inside this
                    // block.
                    if (resultCode != (Int32)EnumMgr.ErrorCode.SUCCESS)
                    {
                        resultValue.Add(resultData);

                        resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

                        new LogDac().Usp_Web_Log_insert(resultCode,
                                               JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                               "ResultCode != 1",
                                               "web",
                                               "ResultCode",
                                               sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                               Request.Form.ToString(),
                                               Request.QueryString.ToString(),
                                               userIP);

                        // The early return leaves the shared tail unused, because resultValue
                        // already holds the dictionary.
                        return Content(resultJson);
                    }
                }

                else
                {
                    // Reached only when u_idx could not be bound, so the procedure is never
                    // called.
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_PARAM,
                                 JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                 JsonConvert.SerializeObject(ModelState.Values, Formatting.Indented),
                                 "web",
                                 "param",
                                 sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                 Request.Form.ToString(),
                                 Request.QueryString.ToString(),
                                 userIP);
                }
            }
            catch (Exception ex)
            {
                // The indexer replaces the ResultCode set at the start of the try block instead of
                // throwing on a duplicate key.
                resultData["ResultCode"] = EnumMgr.ErrorCode.ERROR_EXCEPTION;

                new LogDac().Usp_Web_Log_insert((Int32)EnumMgr.ErrorCode.ERROR_EXCEPTION,
                                JsonConvert.SerializeObject(resultData, Formatting.Indented),
                                ex.Message,
                                "web",
                                "Exception",
                                sRequestName + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                Request.Form.ToString(),
                                Request.QueryString.ToString(),
                                userIP);

            }


            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            return Content(resultJson);
        }

        /// <summary>
        /// Returns the given request values as a URL-encoded string with any pwd value replaced by
        /// ***. It re-parses values.ToString() into a new writable collection, because Request.Form
        /// and Request.QueryString cannot be modified. For example "u_idx=5&amp;pwd=1234" becomes
        /// "u_idx=5&amp;pwd=***".
        /// </summary>
        private static string MaskPassword(NameValueCollection values)
        {
            NameValueCollection copy = HttpUtility.ParseQueryString(values.ToString());
            // The check skips collections without a pwd key, which come back re-encoded but
            // otherwise unchanged. If pwd appears more than once, the indexer replaces all of
            // those values with a single ***.
            if (copy["pwd"] != null)
                copy["pwd"] = "***";
            // ToString on the parsed collection produces the name=value&… form again, so the
            // result drops into the same log argument as Request.Form.ToString().
            return copy.ToString();
        }
    }
}
