/*
 * Serves shop endpoints for a web client: shop search and detail, bookmarks, and listing, posting,
 * reporting and deleting reviews. Each action follows one shape. It rejects an invalid bound model
 * with a param code, calls a ShopDac stored-procedure wrapper, and packs the returned tables, out
 * values or result code into a dictionary. That dictionary is wrapped in a list and returned as
 * indented JSON text. Invalid input, exceptions and some non-success codes are written through
 * LogDac with the response JSON, a detail text, the route controller plus method name, the raw
 * form and query strings and the client IP. The controller holds no fields, so each request builds
 * its own ShopDac, LogDac and dictionary.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Velveria.Framework.Manager;
using Velveria.Framework.Common;
using Velveria.Framework.DataValue.Shop;
using Velveria.Framework.DataValue.Log;
using System.Web.Mvc;
using Belnenix.Models;
using System.Data;
using Newtonsoft.Json;
using System.IO;
using System.Web;
using parmErrorCode = Velveria.Framework.Manager.EnumMgr.ErrorCode;


namespace Belnenix.Controllers
{
    /// <summary>
    /// Every action returns JSON text through Content rather than a view. No state is kept between
    /// requests.
    /// </summary>
    public class ShopController : Controller
    {
        /// <summary>
        /// 매장리스트 검색 및 카테고리별 매장 조회
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Get_Shopinfo_list(ShopListModel model)
        {
            // The client address and route controller name are captured before anything can fail,
            // so every log write below can tag the request. className comes from route data, so a
            // request routed to the "Shop" controller logs its source as "Shop/Get_Shopinfo_list".
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            // The response is a list wrapped around dicResult, so the client receives a JSON array
            // whose item carries ResultCode and the payload keys, not a bare object.
            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                // Unlike the other actions, an invalid model does not return early here. The else
                // branch fills placeholder values and logs, and the shared tail at the end of the
                // method serializes the response.
                if (ModelState.IsValid)
                {
                    // Missing coordinates become "0", so the procedure still receives numeric
                    // text. IsNullOrEmpty also replaces an empty string. For the category, search,
                    // sort and type fields below, an empty value stays empty and only null turns
                    // into "".
                    if (string.IsNullOrEmpty(model.latitude)) model.latitude = "0";
                    if (string.IsNullOrEmpty(model.longitude)) model.longitude = "0";
                    if (string.IsNullOrEmpty(model.shop_category)) model.shop_category = "";
                    if (string.IsNullOrEmpty(model.searchText)) model.searchText = "";
                    if (string.IsNullOrEmpty(model.sort)) model.sort = "";
                    if (string.IsNullOrEmpty(model.shop_type)) model.shop_type = "";

                    // Page 0 becomes page 1. Any other value, a negative one included, passes
                    // through unchanged to the procedure.
                    if (model.page == 0)model.page = 1;
                    // Overwritten by the procedure's out parameter; the 0 only satisfies definite
                    // assignment.
                    int totalPage = 0;

                    ShopDac dao = new ShopDac();
                    // One call does both the search and the paging. The coordinates, category,
                    // search text, sort and type filter the rows, page picks the slice, and
                    // totalPage comes back through the out argument. u_idx is passed as bound,
                    // with no default.
                    DataTable result = dao.Usp_Web_Get_Shopinfo_list(model.latitude, model.longitude, model.u_idx, model.page, model.shop_category, model.searchText, model.sort, model.shop_type, out totalPage);

                    // On success ResultCode is cast to int. The param and fail branches store the
                    // enum value itself, which Json.NET writes as its number by default, so every
                    // outcome shows ResultCode as a number.
                    dicResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);  //성공
                    // Json.NET serializes the DataTable as an array of row objects keyed by column
                    // name.
                    dicResult.Add("ResultData", result);
                    dicResult.Add("totalpage", totalPage);
                    // Echoes the normalized page, so a request for page 0 reports page 1.
                    dicResult.Add("page", model.page);
                }
                else
                {
                    // Carries the same four keys as the success branch, so clients can read
                    // totalpage and page whatever the outcome.
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    dicResult.Add("ResultData", "");
                    dicResult.Add("totalpage", 0);
                    dicResult.Add("page", model.page);


                    //로그 Insert
                    LogDac logDac = new LogDac();
                    // Arguments in order: numeric code, response JSON, detail text, the source
                    // "web", a category, "controller/method", raw form body, raw query string and
                    // client IP. Here the detail is the serialized ModelState values, which carry
                    // the binding errors. Every log call in this controller uses this order.
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                }
            }
            catch (Exception ex)
            {
                // Uses indexer assignment rather than Add, so each of the four keys is set whether
                // or not the try block had already added it before throwing.
                dicResult["ResultCode"] = parmErrorCode.fail;
                dicResult["ResultData"] = "";
                dicResult["totalpage"] = 0;
                dicResult["page"] = model.page;

                //Log Insert
                LogDac logDac = new LogDac();
                // Only the exception message goes to the log, not its stack trace or type. The
                // response JSON logged next to it is the fail response that will be sent.
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            // This tail serves valid, invalid and failed requests alike, because no branch in this
            // action returns early.
            lstResult.Add(dicResult);
            //DataSet 을 JSON 형식으로 변환
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);
            return Content(strResult);
        }

        /// <summary>
        /// 매장상세 화면
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Get_Shopinfo_Detail(ShopDetailModel model)
        {
            // Same capture as in Get_Shopinfo_list. From here on, invalid input is handled by an
            // early return instead of an else branch.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                // Invalid input answers at once with only ResultCode in the object. The JSON text
                // is built before the log write, so the log records exactly what is sent.
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    // Returning here skips the shared tail, so dicResult is put into lstResult
                    // only once on this path.
                    return Content(strResult);
                }

                ShopDac dac = new ShopDac();

                
                // The DataSet must hold at least five tables, in the order read below. A shorter
                // set makes Tables[n] throw, which lands in the catch and yields the fail code.
                // Keys added before the throw stay in the response.
                DataSet result = dac.Usp_Web_Get_Shopinfo_Detail(model.u_idx, model.latitude, model.longitude, model.shop_idx);
                dicResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                // Each table is sent under its own key, so the client receives five separate row
                // arrays rather than a single ResultData.
                dicResult.Add("shop_info", result.Tables[0]);
                dicResult.Add("Shop_Image", result.Tables[1]);
                dicResult.Add("shop_category", result.Tables[2]);
                dicResult.Add("shop_coupon", result.Tables[3]);
                dicResult.Add("user_min", result.Tables[4]);

                // Reviews come from a second procedure call. Page 0 means page 1 again, and the
                // out values fill totalpage, Avg and tcnt, which are passed through unchanged.
                int totalpage = 0;
                int Avg = 0;
                int tcnt = 0;
                if (model.page == 0)
                    model.page = 1;
                // This is the same call Get_ShopReview_List makes, so this detail response and
                // that list return the same review rows for a given shop and page.
                var Shop_review = dac.Usp_Web_Get_ShopReview_List(model.shop_idx, model.page, out totalpage, out Avg, out tcnt);
                dicResult.Add("shop_review", Shop_review);
                // Spelled totalPage here, while Get_Shopinfo_list and Get_ShopReview_List send
                // totalpage. Clients read each key by its exact case.
                dicResult.Add("totalPage", totalpage);
                dicResult.Add("Avg", Avg);
                dicResult.Add("tcnt", tcnt);
            }
            catch (Exception ex)
            {
                // The fail response keeps any table keys the try block had already added, and adds
                // an empty ResultData and errorLog. ResultData is never set in this try block, so
                // Add finds no existing key.
                dicResult["ResultCode"] = parmErrorCode.fail;
                dicResult.Add("ResultData", "");
                dicResult.Add("errorLog", "");

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);

        }

        /// <summary>
        /// Follows the same flow as Get_Shopinfo_Detail, but makes one procedure call that returns
        /// a single DataTable under ResultData, and has no review lookup or paging.
        /// </summary>
        public ActionResult Get_Shopinfo_View(ShopDetailModel model)
        {
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                // Invalid input returns only ResultCode with the param code, and logs the
                // ModelState values, as in the detail action.
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                ShopDac dac = new ShopDac();


                // The coordinates are passed exactly as bound, with no "0" default, unlike in
                // Get_Shopinfo_list.
                DataTable result = dac.Usp_Web_Get_Shopinfo_View(model.u_idx, model.latitude, model.longitude, model.shop_idx);
                dicResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                dicResult.Add("ResultData", result);
            }
            catch (Exception ex)
            {
                // On failure ResultData becomes an empty string rather than a table, so clients
                // must check ResultCode before reading rows.
                dicResult["ResultCode"] = parmErrorCode.fail;
                dicResult.Add("ResultData", "");
                dicResult.Add("errorLog", "");

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);

        }


        /// <summary>
        /// Runs the check that Set_ShopReview_Image_Insert also uses as its gate before posting a
        /// review. ResultCode here is the raw integer from the check procedure, not mapped to the
        /// enum, so the client compares it with the success value itself.
        /// </summary>
        public ActionResult Get_ShopReview_Check(ShopReviewCheckModel model)
        {
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                ShopDac dac = new ShopDac();

                // Takes only the user and shop indexes. Whatever integer the procedure returns
                // becomes the whole answer.
                int result = dac.Usp_Web_Get_ShopReview_Check(model.u_idx, model.shop_idx);
                // A non-success code from the procedure is sent as is and is neither logged nor
                // treated as an error.
                dicResult.Add("ResultCode", result);
            }
            catch (Exception ex)
            {
                // On failure only ResultCode is set. No payload key is added, because this action
                // has none on success either.
                dicResult["ResultCode"] = parmErrorCode.fail;

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }

        /// <summary>
        /// 즐겨찾기 행택스 조회
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Get_ShopBookmark_List(ShopBookmarkListModel model)
        {
            // Returns one page of the user's bookmarked shops. The request and logging pattern
            // matches the other actions.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                // These defaults differ from Get_Shopinfo_list. Missing coordinates become ""
                // rather than "0", and a missing sort becomes "1". Page 0 becomes 1 as elsewhere.
                if (model.page == 0) model.page = 1;
                if (string.IsNullOrEmpty(model.latitude)) model.latitude = "";
                if (string.IsNullOrEmpty(model.longitude)) model.longitude = "";
                if (string.IsNullOrEmpty(model.searchText)) model.searchText = "";
                if (string.IsNullOrEmpty(model.sort)) model.sort = "1";
                // Needs no initializer, because the out argument of the call below assigns it
                // before it is read.
                int totalPage;
                ShopDac dac = new ShopDac();
                // The argument order differs from the search call: coordinates, then u_idx, page,
                // search text and sort. There is no category or type filter.
                DataTable result = dac.Usp_Web_Get_ShopBookmark_List(model.latitude, model.longitude, model.u_idx, model.page, model.searchText, model.sort, out totalPage);
                dicResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                dicResult.Add("ResultData", result);
                // On success the page-count key is totalPage, with a capital P.
                dicResult.Add("totalPage", totalPage);
                dicResult.Add("page", model.page);
            }
            catch (Exception ex)
            {
                dicResult["ResultCode"] = parmErrorCode.fail;
                dicResult.Add("ResultData", "");
                // In this branch the page-count key is totalpage, in lower case, and page echoes
                // the requested page. Clients reading the count have to allow for both spellings
                // from this action.
                dicResult.Add("totalpage", 0);
                dicResult.Add("page", model.page);

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }

        /// <summary>
        /// 즐겨찾기 등록
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_ShopBookmark_Insert(ShopBookmakrInsert model)
        {
            // Adds a bookmark for u_idx on shop_idx, using the same validation and logging pattern
            // as the rest of the controller.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                ShopDac dac = new ShopDac();
                // ResultCode is whatever integer the insert procedure returns, passed straight to
                // the client. Unlike the review actions, a non-success code here is neither logged
                // nor turned into an early return.
                int result = dac.Usp_Web_Set_ShopBookmark_Insert(model.u_idx, model.shop_idx);
                dicResult.Add("ResultCode", result);
            }
            catch (Exception ex)
            {
                // Only ResultCode is changed, so the fail response has the same single key as the
                // success one.
                dicResult["ResultCode"] = parmErrorCode.fail;

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }

        /// <summary>
        /// 즐겨찾기 삭제
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_ShopBookmark_Delete(ShopBookmakrDelete model)
        {
            // Removes a bookmark. It mirrors Set_ShopBookmark_Insert, with a delete procedure
            // taking the same two indexes.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                ShopDac dac = new ShopDac();

                // The returned code is the only report of the outcome. A code for a missing
                // bookmark, if the procedure has one, reaches the client without being logged.
                int result = dac.Usp_Web_Set_ShopBookmark_Delete(model.u_idx, model.shop_idx);
                dicResult.Add("ResultCode", result);
            }
            catch (Exception ex)
            {
                // An exception leaves just ResultCode set to the fail code in the response.
                dicResult["ResultCode"] = parmErrorCode.fail;

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }


        /// <summary>
        /// 열람된 리뷰 조회(기존 Review_List)
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Get_ShopReview_List(ShopReviewListModel model)
        {
            // Serves the review page on its own, with the same keys the detail action sends for
            // its review section.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                // The list is keyed by shop_idx and page alone. Page 0 becomes page 1, and the
                // three counters are filled by out arguments.
                if (model.page == 0) model.page = 1;
                int totalPage = 0, Avg=0, tcnt = 0;

                ShopDac dac = new ShopDac();

                // Same procedure as the review lookup in Get_Shopinfo_Detail, so paging and counts
                // agree between the two endpoints.
                DataTable result = dac.Usp_Web_Get_ShopReview_List(model.shop_idx, model.page, out totalPage, out Avg, out tcnt);
                dicResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                dicResult.Add("ResultData", result);
                // Uses lower-case totalpage, unlike the totalPage key Get_Shopinfo_Detail sends
                // for the same value.
                dicResult.Add("totalpage", totalPage);
                dicResult.Add("page", model.page);
                dicResult.Add("Avg", Avg);
                dicResult.Add("tcnt", tcnt);
            }
            catch (Exception ex)
            {
                // The fail response reports page 1 whatever page was requested, and zero counters,
                // so a client that pages on totalpage stops there.
                dicResult["ResultCode"] = parmErrorCode.fail;
                dicResult.Add("ResultData", "");
                dicResult.Add("totalpage", 0);
                dicResult.Add("page", 1);
                dicResult.Add("Avg", 0);
                dicResult.Add("tcnt", 0);

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }

        /// <summary>
        /// 맛집 리뷰 등록
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_ShopReview_Image_Insert(ShopReviewUploadModel model)
        {
            // Posts a review with an optional image. It runs four gates in order: model
            // validation, the review check, an image type test when a file is present, then the
            // insert result. Each failing gate returns its own response at once.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                ShopDac dac = new ShopDac();

                // The same check Get_ShopReview_Check exposes. It must return success before any
                // file is written or any row inserted, and any other code ends the request here.
                int reviewchk = dac.Usp_Web_Get_ShopReview_Check(model.u_idx, model.shop_idx);
                if (reviewchk != (int)EnumMgr.ResultCode.success)
                {
                    // This early response carries only a checkResult key holding the
                    // ShopReviewCheckError enum, with no ResultCode. The log row, however, records
                    // the check procedure's own code.
                    dicResult.Add("checkResult", parmErrorCode.ShopReviewCheckError);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert(reviewchk,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            "checkResult != 1",
                                            "web",
                                            "checkResult",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                ////이미지 로컬 업로드 경로
                string savePath = String.Empty;
                string fileNm = String.Empty;
                // Stays "" when no file is posted. The insert below then runs with an empty image
                // address, so a text-only review is accepted.
                string review_image = "";

                if (model.review_image != null)
                {
                    // Only the file name's extension is used for the type test. GetExtension keeps
                    // the dot and the original case, so "Photo.JPG" yields ".JPG".
                    string extension = System.IO.Path.GetExtension(model.review_image.FileName);
                    // Asks MimeMapping for the type of a made-up name such as "review.JPG", so the
                    // decision rests on the extension alone. ".JPG" maps to image/jpeg and passes,
                    // ".txt" maps to text/plain and is refused. A name with no extension becomes
                    // plain "review", falls back to application/octet-stream and is refused.
                    if (!MimeMapping.GetMimeMapping("review" + extension).StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                    {
                        // A refused image answers with the param code and no ResultData. The log
                        // detail names the extension as the reason.
                        dicResult.Add("ResultCode", parmErrorCode.param);
                        lstResult.Add(dicResult);

                        //DataSet 을 JSON 형식으로 변환
                        strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                        //로그 Insert
                        LogDac logDac = new LogDac();
                        logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                                JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                                "review_image extension",
                                                "web",
                                                "param",
                                                className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                Request.Form.ToString(),
                                                Request.QueryString.ToString(),
                                                IpAddr);
                        return Content(strResult);
                    }

                    // Each shop's review images go in their own folder under ~/Files, named by
                    // shop_idx and created on the first upload.
                    DirectoryInfo dirInfo = new DirectoryInfo(Server.MapPath("~/Files/" + model.shop_idx.ToString()));

                    if (!dirInfo.Exists)
                    {
                        dirInfo.Create();
                    }
                    // The name is u_idx, an underscore, a 14-digit local timestamp to the second,
                    // then the original extension. u_idx 42 posting a PNG gives "42_" followed by
                    // those digits and ".png". Two uploads by the same user for the same shop
                    // within one second share one name and one path.
                    fileNm = model.u_idx + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + extension;
                    // Built from the same ~/Files root and shop_idx as dirInfo, so the file lands
                    // in the folder ensured just above.
                    savePath = System.IO.Path.Combine(Server.MapPath("~/Files"), model.shop_idx.ToString(), fileNm);
                    // The file is written before the insert runs, so it is on disk by the time the
                    // procedure is called, whatever the procedure's result.
                    model.review_image.SaveAs(savePath);

                    // The stored address is a fixed image base followed by a review_image segment,
                    // shop_idx and fileNm. It mirrors the local shop-folder layout, so the file
                    // name is the link between the saved file and the stored row.
                    review_image = "http://img.reviewphotos.example/review_image/" + model.shop_idx.ToString() + "/" + fileNm;
                }

                // Sends the contents and grade as bound, and the image address or "". The
                // procedure's integer result decides the response.
                int result = dac.Usp_Web_Set_ShopReview_Insert(model.shop_idx, model.u_idx, model.review_contents, model.grade, review_image);
                // On success ResultCode is the only key, and it is returned through the shared
                // tail below.
                dicResult.Add("ResultCode", result);


                // A non-success insert result is logged under its own code, with a fixed detail
                // text, and returned at once.
                if (result != (int)EnumMgr.ResultCode.success)
                {
                    lstResult.Add(dicResult);
                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert(result,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            "ResultCode != 1",
                                            "web",
                                            "ResultCode",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

            }
            catch (Exception ex)
            {
                // The fail response gains placeholder list keys (empty ResultData, totalpage 0,
                // page 1, Avg 0), although this action sends none of them on success.
                dicResult["ResultCode"] = parmErrorCode.fail;
                dicResult.Add("ResultData", "");
                dicResult.Add("totalpage", 0);
                dicResult.Add("page", 1);
                dicResult.Add("Avg", 0);

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }

        /// <summary>
        /// 맛집 리뷰 신고하기
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_ShopReviewReport_Insert(ShopReviewReportModel model)
        {
            // Files a report against review_idx by u_idx, with a reason category and text. The
            // procedure also returns the review's report count through an out argument.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                int ReportCnt;
                ShopDac dac = new ShopDac();

                // ReportCnt must be declared before this call. The out argument assigns it even
                // when the result code is not success.
                int result = dac.Usp_Web_Set_ShopReviewReport_Insert(model.review_idx, model.u_idx, model.reason_category,
                    model.reason_contents, out ReportCnt);

                // Both keys are added before the result is checked, so a failed report still tells
                // the client the ReportCnt value the procedure produced.
                dicResult.Add("ResultCode", result);
                dicResult.Add("ReportCnt", ReportCnt);

                // A non-success code is logged with that code and a fixed detail text, then
                // returned with both keys. On success the same two keys go out through the shared
                // tail.
                if (result != (int)EnumMgr.ResultCode.success)
                {
                    lstResult.Add(dicResult);
                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert(result,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            "ResultCode != 1",
                                            "web",
                                            "ResultCode",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

            }
            catch (Exception ex)
            {
                // An exception can leave ReportCnt out of the response, because only ResultCode is
                // set here.
                dicResult["ResultCode"] = parmErrorCode.fail;

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }

        /// <summary>
        /// 맛집 리뷰 작성 삭제
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult Set_ShopReview_Delete(ShopReviewDeleteModel model)
        {
            // Deletes a review. The procedure takes shop_idx, u_idx and review_idx, and its
            // integer result is the only outcome reported.
            string IpAddr = Request.UserHostAddress;
            string className = this.ControllerContext.RouteData.Values["controller"].ToString();

            List<object> lstResult = new List<object>();
            Dictionary<string, object> dicResult = new Dictionary<string, object>();
            string strResult = string.Empty;

            try
            {
                if (ModelState.IsValid == false)
                {
                    dicResult.Add("ResultCode", parmErrorCode.param);
                    lstResult.Add(dicResult);

                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert((int)parmErrorCode.param,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            JsonConvert.SerializeObject(this.ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                                            "web",
                                            "param",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }

                ShopDac dac = new ShopDac();

                // All three indexes go to the procedure as bound. Any matching of review to user
                // or shop happens there, since this action checks nothing beyond model validation.
                int result = dac.Usp_Web_Set_ShopReview_Delete(model.shop_idx, model.u_idx, model.review_idx);
                dicResult.Add("ResultCode", result);
                // A non-success code is logged under that code and returned at once. Success
                // reaches the shared tail with ResultCode alone.
                if (result != (int)EnumMgr.ResultCode.success)
                {
                    lstResult.Add(dicResult);
                    //DataSet 을 JSON 형식으로 변환
                    strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

                    //로그 Insert
                    LogDac logDac = new LogDac();
                    logDac.Usp_Web_Log_insert(result,
                                            JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                            "ResultCode != 1",
                                            "web",
                                            "ResultCode",
                                            className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            Request.Form.ToString(),
                                            Request.QueryString.ToString(),
                                            IpAddr);
                    return Content(strResult);
                }
            }
            catch (Exception ex)
            {
                // An exception yields a single fail ResultCode, and the exception message goes
                // only to the log, not to the client.
                dicResult["ResultCode"] = parmErrorCode.fail;

                //Log Insert
                LogDac logDac = new LogDac();
                logDac.Usp_Web_Log_insert((int)parmErrorCode.fail,
                                      JsonConvert.SerializeObject(dicResult, Newtonsoft.Json.Formatting.Indented),
                                      ex.Message,
                                      "web",
                                      "Exception",
                                      className + "/" + System.Reflection.MethodBase.GetCurrentMethod().Name,
                                      Request.Form.ToString(),
                                      Request.QueryString.ToString(),
                                      IpAddr);
            }
            // Reached only on success or after an exception. Each earlier exit has already
            // returned its own serialized list.
            lstResult.Add(dicResult);
            strResult = JsonConvert.SerializeObject(lstResult, Newtonsoft.Json.Formatting.Indented);

            return Content(strResult);
        }
    }
}
