/*
 * Serves donation data to the app: a paged donation list, one donation's detail, its paged giver
 * history, its usage history, and a call that applies a coin amount from a user to a donation.
 * Each action checks ModelState, calls one DonationDac method, and returns a one-element JSON
 * array holding a dictionary with ResultCode and, for reads, ResultData and sometimes a page
 * count. A parameter error is logged and then falls through to the shared tail instead of
 * returning early, so error and success responses are wrapped in one place. Exceptions are logged
 * and overwrite ResultCode with the exception code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.Mvc;
using System.Reflection;

using Newtonsoft.Json;

using Velveria.Framework;
using Velveria.Framework.Manager;
using Velveria.Framework.DataValue.Donation;
using Velveria.Framework.DataValue.Log;

using Belnenix.Models;


namespace Belnenix.Controllers
{
    /// <summary>
    /// Stateless; each action creates its own DonationDac and LogDac instances for the call.
    /// </summary>
    public class DonationController : Controller
    {
        /// <summary>
        /// 소셜기부 리스트
        /// </summary>
        public ContentResult Get_Donation_list(int page = 1)
        {
            string sIP = Request.UserHostAddress;
            string sController = ControllerContext.RouteData.Values["controller"].ToString();

            var returnValue = new List<object>();
            var jsonResult = new Dictionary<string, object>();

            // Starts at 0 but is always assigned by the out argument when the list call runs; it
            // appears in the response only on success.
            int totalPage = 0;

            try
            {
                // With only int parameters, this becomes false when a supplied value fails to
                // convert, e.g. page=abc; an omitted page simply uses the default 1, and 0 or
                // negative pages pass.
                if (ModelState.IsValid)
                {
                    DonationDac donation = new DonationDac();
                    DataTable dt = donation.Usp_Web_Get_Donation_list(page, out totalPage);

                    // The key is totalpage in lower case here but totalPage in
                    // Get_Donation_History, so clients must use each action's exact spelling.
                    jsonResult.Add("totalpage", totalPage);
                    jsonResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                    jsonResult.Add("ResultData", dt);
                }
                else
                {
                    // No early return: the error dictionary is logged and then falls through to
                    // the shared tail below, which wraps and sends it.
                    jsonResult.Add("ResultCode", EnumMgr.ErrorCode.parameter);

                    new LogDac().Usp_Web_Log_insert(
                        (int)EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                    );
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)EnumMgr.DatabaseResult.exception,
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

            // Serialized without indentation, unlike the other responses in these controllers; the
            // JSON content is the same, only whitespace differs.
            return Content(JsonConvert.SerializeObject(returnValue));
        }

        /// <summary>
        /// 소셜기부 상세
        /// </summary>
        public ContentResult Get_Donation_detail(int d_idx)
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
                    DonationDac donation = new DonationDac();
                    // A d_idx with no matching row still yields the success code with whatever
                    // table comes back; only conversion failures reach the parameter branch.
                    DataTable dt = donation.Usp_Web_Get_Donation_detail(d_idx);           

                    jsonResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                    jsonResult.Add("ResultData", dt);
                }
                else
                {
                    jsonResult.Add("ResultCode", EnumMgr.ErrorCode.parameter);

                    new LogDac().Usp_Web_Log_insert(
                        (int)EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                    );
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)EnumMgr.DatabaseResult.exception,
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
        /// 소셜기부 기부 리스트
        /// </summary>
        public ActionResult Get_Donation_History(int d_idx, int page = 1)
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
                    int totalPage = 0;
                    DonationDac donation = new DonationDac();
                    // d_idx selects the donation and page selects the page of its history; the
                    // page count comes back through the out argument and is reported beside the
                    // rows.
                    DataTable dt = donation.Usp_Web_Get_Donation_History(d_idx, page, out totalPage);

                    jsonResult.Add("totalPage", totalPage);
                    jsonResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                    jsonResult.Add("ResultData", dt);
                }
                else
                {
                    jsonResult.Add("ResultCode", EnumMgr.ErrorCode.parameter);

                    new LogDac().Usp_Web_Log_insert(
                        (int)EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                    );
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)EnumMgr.DatabaseResult.exception,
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
        /// 소셜기부 후기 리스트
        /// </summary>
        public ActionResult Get_Donation_Use_History(int d_idx)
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
                    DonationDac donation = new DonationDac();
                    // Not paged; every row returned for d_idx is sent in one response.
                    DataTable dt = donation.Usp_Web_Get_Donation_Use_History(d_idx);

                    jsonResult.Add("ResultCode", (int)EnumMgr.ResultCode.success);
                    jsonResult.Add("ResultData", dt);
                }
                else
                {
                    jsonResult.Add("ResultCode", EnumMgr.ErrorCode.parameter);

                    new LogDac().Usp_Web_Log_insert(
                        (int)EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                    );
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)EnumMgr.DatabaseResult.exception,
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
        /// 소셜기부 사용하기 
        /// </summary>
        public ActionResult Set_Donation_Use(int u_idx, int d_idx, int coin)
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
                    DonationDac donation = new DonationDac();
                    // Returns only a status code; coin is passed as given with no range check in
                    // this action, so zero or negative amounts reach the procedure.
                    int DbResult = donation.Usp_Web_Set_Donation_Use(u_idx, d_idx, coin);

                    jsonResult.Add("ResultCode", DbResult);
                    if (DbResult != (int)EnumMgr.ResultCode.success)
                    {
                        returnValue.Add(jsonResult);
                        jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

                        // Logged under DatabaseResult.default_exception rather than DbResult, so
                        // the actual procedure code is found only inside the serialized response
                        // stored in the log row.
                        new LogDac().Usp_Web_Log_insert(
                            (int)EnumMgr.DatabaseResult.default_exception,
                            JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                            "ResultCode != 1",
                            "web",
                            "param",
                            sController + "/" + MethodBase.GetCurrentMethod().Name,
                            Request.Form.ToString(),
                            Request.QueryString.ToString(),
                            sIP
                            );

                        // The only early return in this file; jsonResult is already in
                        // returnValue, so skipping the shared tail avoids adding it twice.
                        return Content(jsonString);
                    }
                }
                else
                {
                    jsonResult.Add("ResultCode", EnumMgr.ErrorCode.parameter);

                    new LogDac().Usp_Web_Log_insert(
                        (int)EnumMgr.DatabaseResult.param,
                        JsonConvert.SerializeObject(jsonResult, Newtonsoft.Json.Formatting.Indented),
                        JsonConvert.SerializeObject(ModelState.Values, Newtonsoft.Json.Formatting.Indented),
                        "web",
                        "param",
                        sController + "/" + MethodBase.GetCurrentMethod().Name,
                        Request.Form.ToString(),
                        Request.QueryString.ToString(),
                        sIP
                    );
                }
            }
            catch (Exception e)
            {
                jsonResult["ResultCode"] = EnumMgr.ErrorCode.exception;

                new LogDac().Usp_Web_Log_insert(
                    (int)EnumMgr.DatabaseResult.exception,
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

            // Shared tail for success, parameter errors and exceptions; a successful use responds
            // with ResultCode alone.
            returnValue.Add(jsonResult);
            jsonString = JsonConvert.SerializeObject(returnValue, Newtonsoft.Json.Formatting.Indented);

            return Content(jsonString);
        }
    }
}
