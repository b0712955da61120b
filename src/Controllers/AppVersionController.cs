using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Microsoft.AspNetCore.Mvc;
using AIOTV2.Classes.Helper;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using AIOTV2.Classes.Utils;
using System.Threading;
using LiteDB;
using AIOTV2.Classes;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Controller for AppVersion
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class AppVersionController : ControllerBase
    {
        static string latestVersion = "0.0";
        private readonly AppSettings appSettings = new AppSettings();
        /// <summary>
        /// Constructor of AppVersion.
        /// </summary>
        public AppVersionController()
        {
            appSettings = Classes.Helper.ConfigurationHelper.AppSettings;
        }

        /// <summary>
        /// API for Checking Whether the NewFeatures URL has New Version
        /// </summary>
        /// <returns>status/Error.</returns>
        [HttpGet("GetNewFeaturesURL")]
        public AIOT_API_Response GetNewFeaturesURL()
        {
            List<AppPreferences> appPreferenceList = LiteDBHelper.AppPreferencesCollection.FindAll().ToList();
            string language = "en";
            if (appPreferenceList.Count > 0)
            {
                language = appPreferenceList[0].appPreference.generalSettings.language;
            }

            string requestUrl = string.Format(appSettings.NewFeaturesURL, appSettings.AppVersion, language);
            WebRequest request = WebRequest.Create(requestUrl);
            AIOT_API_Response apiResponse = new();
            apiResponse.APIName = "GetNewFeaturesURL";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: GetNewFeaturesURL");
                // Get the response.  
                using (WebResponse response = request.GetResponse())
                {
                    // Get the stream containing content returned by the server.  
                    // The using block ensures the stream is automatically closed.
                    using (var dataStream = response.GetResponseStream())
                    {
                        // Open the stream using a StreamReader for easy access.  
                        using (var reader = new StreamReader(dataStream))
                        {
                            // Read the content.  
                            var responseFromServer = reader.ReadToEnd();
                            apiResponse.ResponseCode = "GEN000";
                            apiResponse.ResponseMessage = responseFromServer;
                        }
                    }
                }
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: GetNewFeaturesURL");
            }
            catch (WebException ex)
            {
                // Handle WebException
                LoggingUtil.Log("Error", "WebException: " + ex.ToString(), "GetNewFeaturesURL");
                apiResponse.ResponseCode = "GEN005";
                apiResponse.ResponseMessage = "WebException Occurred: " + ex.Message;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", "Exception: " + ex.ToString(), "GetNewFeaturesURL");
                apiResponse.ResponseCode = "GEN002";//Default
                apiResponse.ResponseMessage = "Exception Occurred: " + ex.Message;
            }
            return apiResponse;
        }

        /// <summary>
        /// API for Getting the Version Information from DB
        /// </summary>
        /// <returns>status/Error.</returns>
        [HttpGet("GetVersionInfo")]
        public VersionInfo GetVersionInfo()
        {
            VersionInfo versionInfo = new()
            {
                LatestVersion = "0.0",
                CurrentVersion = appSettings.AppVersion
            };
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: GetVersionInfo");
                string requestUrl = appSettings.DBWebAPIURL + "GetVersionInfo";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.Method = "POST";
                request.UserAgent = "AIOT Client";
                request.UseDefaultCredentials = true;
                request.Accept = "*/*";
                WebResponse resp = request.GetResponse();
                using (Stream dataStream = resp.GetResponseStream() ?? Stream.Null)
                using (StreamReader reader = new(dataStream))
                {
                    string responseFromServer = reader.ReadToEnd();
                    VersionInfo verInfo = new();
                    verInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<VersionInfo>(responseFromServer);
                    versionInfo.LatestVersion = verInfo.LatestVersion;
                    latestVersion = verInfo.LatestVersion;
                    Thread.Sleep(1000);
                }
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: GetVersionInfo");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetVersionInfo");
            }
            return versionInfo;
        }

        /// <summary>
        /// API for Adding Latest Version to LiteDB
        /// </summary>
        /// <returns>status/Error.</returns>
        [HttpPost("AddSkipVersion")]
        public AIOT_API_Response AddSkipVersion()
        {
            SkipUpdateVersion skipUpdateVersion = new();
            AIOT_API_Response dbResAST = new();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: AddSkipVersion");
                skipUpdateVersion.AppVersion = latestVersion;
                skipUpdateVersion.CreationTime = DateTime.UtcNow;
                var skipUpdVer = LiteDBHelper.SkipUpdateVersionCollection.Insert(skipUpdateVersion);
                dbResAST.ResponseCode = "GEN000";
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: AddSkipVersion");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddSkipVersion");
                dbResAST.ResponseCode = "GEN002";//Default
                dbResAST.ResponseMessage = "Exception Occurred: " + ex.Message;
            }

            return dbResAST;
        }

        /// <summary>
        /// API for checking the each skipVersion in LiteDB.
        /// </summary>
        /// <returns>status/Error.</returns>
        [HttpPost("CheckSkipVersion")]
        public SkipVerInfo CheckSkipVersion()
        {
            SkipUpdateVersion skipUpdateVersion = new();
            SkipVerInfo skipVerInfo = new();
            bool hasSkipVer = false;
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: CheckSkipVersion");
                List<SkipUpdateVersion> skipVersions = LiteDBHelper.SkipUpdateVersionCollection.FindAll().ToList();
                if (skipVersions.Count > 0)
                {
                    //Object Returns Based on Version Given
                    skipUpdateVersion = skipVersions.Find(skipVer => skipVer.AppVersion.Equals(latestVersion));
                    if (skipUpdateVersion != null)
                    {
                        hasSkipVer = true;
                    }
                    skipVerInfo.hasSkipVer = hasSkipVer;
                }
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: CheckSkipVersion");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "CheckSkipVersion");
            }
            return skipVerInfo;
        }

        /// <summary>
        /// Handling the Deletion of All SkipVersions
        /// </summary>
        public static void DeleteAllSkipVersion()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: DeleteAllSkipVersion");
                List<SkipUpdateVersion> skipVersions = LiteDBHelper.SkipUpdateVersionCollection.FindAll().ToList();
                foreach (SkipUpdateVersion skipver in skipVersions)
                {
                    LiteDBHelper.SkipUpdateVersionCollection.Delete(skipver.Id);
                }
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: DeleteAllSkipVersion");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "DeleteAllSkipVersion");
            }
        }

        /// <summary>
        /// API for Registering the Machine with the DB Web API
        /// </summary>
        /// <returns>status/Error.</returns>
        [HttpGet("RegisterMachine")]
        public AIOT_API_Response RegisterMachine()
        {
            string responseFromServer = "";
            AIOT_API_Response regErrRes = new();
            regErrRes.APIName = "RegisterMachine";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: RegisterMachine");
                string machineId = CommonHelper.GetComputerId();
                string requestUrl = appSettings.DBWebAPIURL + "RegisterMachines";
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
                request.ContentType = "application/json; charset=utf-8";
                request.UseDefaultCredentials = true;
                request.Method = "POST";
                request.UserAgent = "AIOT Client";
                request.Accept = "*/*";

                Machine machine = new();
                machine.MachineID = machineId;
                machine.AppVersion = appSettings.AppVersion;
                machine.Region = RegionAndLanguageHelper.GetMachineCurrentLocation();
                using (StreamWriter streamWriter = new(request.GetRequestStream()))
                {
                    //Sending Request Body to HTTP Request...
                    var requestString = CommonUtil.JsonObjToString(machine);
                    streamWriter.Write(requestString);
                    streamWriter.Flush();
                }
                WebResponse resp = request.GetResponse();
                using (Stream dataStream = resp.GetResponseStream() ?? Stream.Null)
                using (StreamReader reader = new(dataStream))
                {
                    // And read it out
                    var responseReader = reader.ReadToEnd();
                    if (!responseReader.ToString().Contains("SUCCESS_REGISTER_MACHINE"))
                    {
                        responseFromServer = responseReader;
                    }
                }
                RemoveOfflineDT();
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: RegisterMachine");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "RegisterMachine");
                regErrRes.ResponseCode = "GEN002";//Default
                responseFromServer = "Exception Occurred: " + ex.Message;
            }
            if (responseFromServer == "")
            {
                regErrRes.ResponseCode = "GEN000";
            }
            else
            {
                regErrRes.ResponseMessage = responseFromServer;
            }
            return regErrRes;
        }

        /// <summary>
        /// Function for Removing the OfflineDT in LiteDB
        /// </summary>
        private void RemoveOfflineDT()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: RemoveOfflineDT");
                List<OfflineCheck> offlineDTinLiteDB = LiteDBHelper.OfflineCheckCollection.FindAll().ToList();
                if (offlineDTinLiteDB.Count > 0)
                {
                    OfflineCheck firstElement = offlineDTinLiteDB.First();
                    LiteDBHelper.OfflineCheckCollection.DeleteMany(OfflineCheck => OfflineCheck.LastOnlineDateTime == firstElement.LastOnlineDateTime);
                }
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: RemoveOfflineDT");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "RemoveOfflineDT");
            }
        }

        /// <summary>
        /// API for Checking Whether the OfflineTime is MAX.
        /// </summary>
        /// <returns>status/Error.</returns>
        [HttpGet("OfflineDTIsMax")]
        public bool OfflineDTIsMax()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppVersionController: OfflineDTIsMax");
                OfflineCheck offlineCheck;
                List<OfflineCheck> offlineDTinLiteDB = LiteDBHelper.OfflineCheckCollection.FindAll().ToList();
                DateTime currentDT = DateTime.Now;
                if (offlineDTinLiteDB.Count == 0)
                {
                    offlineCheck = new()
                    {
                        LastOnlineDateTime = currentDT.ToString()
                    };
                    LiteDBHelper.OfflineCheckCollection.Insert(offlineCheck);
                }
                else
                {
                    OfflineCheck firstElement = offlineDTinLiteDB.First();
                    DateTime machineDT = DateTime.Parse(firstElement.LastOnlineDateTime);
                    int daysDifference = (currentDT.Date - machineDT.Date).Days;
                    if (daysDifference >= appSettings.MaxOfflineDays || daysDifference < 0)
                    {
                        return true;
                    }
                }
                LoggingUtil.EventLogging("Step", "Completed", "AppVersionController: OfflineDTIsMax");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "OfflineDTIsMax");
            }
            return false;
        }

    }
}
