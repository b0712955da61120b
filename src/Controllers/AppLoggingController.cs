/*
 * Exposes HTTP endpoints under api/AppLogging that record app-usage log entries of several kinds,
 * report on the local log store and start a sync of local entries to the cloud. Every action has
 * the same shape. It writes a Started event, delegates to the shared AppLoggingBiz object, writes
 * a Completed event and returns the AIOT_API_Response it got back. Route functionKey values are
 * passed through unchanged. Exceptions from the business call are caught and logged instead of
 * reaching the framework.
 */
using AIOTV2.Classes;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Request;
using static AIOTV2.Models.Response;
using LiteDB;
using Microsoft.AspNetCore.Mvc;
using System;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class AppLoggingController : ControllerBase
    {
        /// <summary>
        /// Every action goes through this business object. It is fetched from
        /// AppLoggingBiz.GetInstance() when the controller is constructed, and ASP.NET Core
        /// constructs controllers per request by default.
        /// </summary>
        private AppLoggingBiz appLoggingBiz = AppLoggingBiz.GetInstance();

        [HttpPost]
        [Route("AddGeneralAppLoggingNoPrinter/{functionKey}")]
        public AIOT_API_Response AddGeneralAppLoggingNoPrinter(string functionKey)
        {
            // Created before the try so that, if the business call throws, this
            // default-constructed response is what the client receives. Unlike
            // SyncLocalAppLoggingToCloud, no error code is set on it here.
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: AddGeneralAppLoggingNoPrinter");
                // Passing null as the printer model is what separates this route from
                // AddGeneralAppLogging. How AddAppLoggingGeneral treats the null is decided there.
                result = appLoggingBiz.AddAppLoggingGeneral(null, functionKey);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: AddGeneralAppLoggingNoPrinter");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddGeneralAppLogging");
            }
            return result;
        }


        [HttpPost]
        [Route("AddGeneralAppLogging/{functionKey}")]
        public AIOT_API_Response AddGeneralAppLogging([FromBody] PrinterModel printerModel, string functionKey)
        {
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: AddGeneralAppLogging");
                // Same flow as the no-printer route, but the printer details come from the JSON
                // request body.
                result = appLoggingBiz.AddAppLoggingGeneral(printerModel, functionKey);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: AddGeneralAppLogging");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error",ex.ToString(), "AddGeneralAppLogging");
            }
            return result;
        }

        [HttpPost]
        [Route("AddAppLoggingFileDownload/{functionKey}")]
        public AIOT_API_Response AddAppLoggingFileDownload(FileDownloadLogging fileDownloadLogging, string functionKey)
        {
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: AddAppLoggingFileDownload");
                // The logging model and the functionKey from the URL are forwarded as they are;
                // this controller makes no checks on them.
                result = appLoggingBiz.AddAppLoggingFileDownload(fileDownloadLogging, functionKey);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: AddAppLoggingFileDownload");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingFileDownload");
            }
            return result;
        }

        [HttpPost]
        [Route("AddAppLoggingEasyRfid/{functionKey}")]
        public AIOT_API_Response AddAppLoggingEasyRfid(EasyRfidLogging logging, string functionKey)
        {
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: AddAppLoggingEasyRfid");
                // A failure here also leaves the default response described for the first action.
                result = appLoggingBiz.AddAppLoggingEasyRfid(logging, functionKey);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: AddAppLoggingEasyRfid");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingEasyRfid");
            }
            return result;
        }

        [HttpPost]
        [Route("AddAppLoggingDownloadFirmwareLib/{functionKey}")]
        public AIOT_API_Response AddAppLoggingDownloadFirmwareLib(DownloadFirmwareLibrary logging, string functionKey)
        {
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: AddAppLoggingDownloadFirmwareLib");
                // Forwards the firmware-library entry and the function key unchanged.
                result = appLoggingBiz.AddAppLoggingDownloadFirmwareLib(logging, functionKey);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: AddAppLoggingDownloadFirmwareLib");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingDownloadFirmwareLib");
            }
            return result;
        }

        [HttpPost]
        [Route("AddAppLoggingConsent")]
        public AIOT_API_Response AddAppLoggingConsent(AppLoggingConsent appLoggingConsent)
        {
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: AddAppLoggingConsent");
                // Unlike the other Add routes, this one has no functionKey segment, so only the
                // consent model is passed on.
                result = appLoggingBiz.AddAppLoggingConsent(appLoggingConsent);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: AddAppLoggingConsent");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingConsent");
            }
            return result;
        }

        [HttpGet]
        [Route("IsEmptylogging")]
        public AIOT_API_Response IsEmptylogging()
        {
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: IsEmptylogging");
                // The only GET in this controller. The answer is whatever
                // AppLoggingBiz.IsEmptylogging puts in the response.
                result = appLoggingBiz.IsEmptylogging(); 
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: IsEmptylogging");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AppLoggingController: IsEmptylogging");
            }
            return result;
        }


        [HttpPost]
        [Route("SyncLocalAppLoggingToCloud")]
        public AIOT_API_Response SyncLocalAppLoggingToCloud()
        {
            AIOT_API_Response result = new AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingController: SyncLocalAppLoggingToCloud");
                // The sync work happens inside AppLoggingBiz; this action only wraps it with step
                // events.
                result = appLoggingBiz.SyncLocalAppLoggingToCloud();

                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingController: SyncLocalAppLoggingToCloud");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "SyncLocalAppLoggingToCloud");
                // This is the only action that marks a failure. The caught exception becomes
                // response code GEN002 with the exception message, so the caller can tell a failed
                // sync from a successful one.
                result.ResponseCode = "GEN002";
                result.ResponseMessage = ex.Message;
            }
            return result;
        }

    }
}
