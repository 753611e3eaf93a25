/*
 * Serves two paged board lists as JSON through BoardDac. Each action fills in missing search and
 * page inputs, checks ModelState, and calls a BoardDac list method that reports the page count
 * through an out parameter. The response is always a one-element array holding a dictionary with
 * ResultCode, ResultData when the call worked, and totalpage. Exceptions become an ERROR_EXCEPTION
 * code and are written to LogDac with the request's form, query string, client address and a
 * "controller/method" label, so the client always gets a JSON body.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using Newtonsoft.Json;
using Velveria.Framework.DataValue.Board;
using Velveria.Framework.DataValue.Log;
using Velveria.Framework.Manager;
using Belnenix.Models;

namespace Belnenix.Controllers
{
    public class BoardController : Controller
    {
        /// <summary>
        ///  공지사항 조회
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult NoticeList(BoardNoticeListModel model)
        {
            // Client address and routed controller name are read before the try block so that both
            // the parameter-error and exception log calls can use them.
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            // resultValue is the outer JSON array and resultData the single object placed inside
            // it at the end.
            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;

            // Declared outside the try block and starts at 0, so the shared tail can add totalpage
            // even when validation fails or the data call throws.
            int totalpage = 0;

            // A null search text is replaced by an empty string before it reaches the stored
            // procedure. A page of 0, the int default when no page value is bound, is raised to 1.
            if (string.IsNullOrEmpty(model.searchText)) model.searchText = "";
            if (model.page == 0) model.page = 1;

            try
            {
                if (ModelState.IsValid)
                {
                    BoardDac dac = new BoardDac();

                    // The literal 2 selects which board the procedure lists. totalpage is filled
                    // through the out parameter, for example 3 when the matching rows fill three
                    // pages.
                    var dt = dac.usp_Web_Get_Board_List(2, model.page, model.searchText, out totalpage );

                    resultData.Add("ResultCode", (Int32)EnumMgr.ErrorCode.SUCCESS);
                    resultData.Add("ResultData", dt);
                }

                else
                {
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);

                    // Writes the serialized response and the serialized ModelState values as
                    // detail, with source "web", category "param", a label such as
                    // "Board/NoticeList", and the raw form, query string and client IP.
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
                // Uses the indexer rather than Add. If ResultCode is already present when the
                // exception is thrown, Add would throw on the duplicate key, while the indexer
                // overwrites the value.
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

            // Added after the try/catch, so the success, parameter-error and exception paths all
            // include totalpage.
            resultData.Add("totalpage", totalpage);

            // The final shape is an array with one object, for example
            // [{"ResultCode":…,"ResultData":…,"totalpage":3}].
            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);

            // The serialized string is returned as raw content, and no content type is passed.
            return Content(resultJson);

        }


        /// <summary>
        /// FAQ조회
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public ActionResult FAQList(BoardFAQListModel model)
        {
            var userIP = Request.UserHostAddress;
            var sRequestName = ControllerContext.RouteData.Values["controller"].ToString();

            List<object> resultValue = new List<object>();
            Dictionary<string, object> resultData = new Dictionary<string, object>();
            var resultJson = string.Empty;

            int totalpage = 0;
            // Only the search text is normalized here. page is passed to the procedure exactly as
            // it was bound.
            if (string.IsNullOrEmpty(model.searchText)) model.searchText = "";
            

            try
            {
                if (ModelState.IsValid)
                {
                    BoardDac dac = new BoardDac();

                    // An empty string is passed as the first argument, so no specific category is
                    // requested.
                    var dt = dac.usp_Web_Get_FAQ_List("", model.page, model.searchText, out totalpage);

                    resultData.Add("ResultCode", (Int32)EnumMgr.ErrorCode.SUCCESS);
                    resultData.Add("ResultData", dt);
                }

                else
                {
                    // On this path the parameter error is only reported to the client, and no
                    // LogDac entry is written.
                    resultData.Add("ResultCode", EnumMgr.ErrorCode.ERROR_PARAM);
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

            resultData.Add("totalpage", totalpage);

            resultValue.Add(resultData);
            resultData = null;

            resultJson = JsonConvert.SerializeObject(resultValue, Formatting.Indented);


            return Content(resultJson);
        }
    }
}
