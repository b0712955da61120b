/*
 * Records local usage logs in four LiteDB collections, keeps consent records in a fifth, and
 * pushes the usage logs to a web API. Each Add method stamps a new record with the cached computer
 * id, the UTC time, the signed-in user's email and a caller-supplied function key, then inserts
 * it, and turns any exception into a GEN002 response. SyncLocalAppLoggingToCloud reads all four
 * collections into one AppLogging object and flags every stored record as ready. It then posts the
 * JSON and, on a GEN000 reply, deletes only the flagged records, so entries written after the
 * flagging step stay for the next run.
 */
using Newtonsoft.Json;
using LiteDB;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using AIOTV2.Classes.Helper;
using System.Linq;
using AIOTV2.Classes.Utils;

namespace AIOTV2.Models
{
    /// <summary>
    /// Sync payload with one list per log collection, filled by GetAppLogging and serialized whole
    /// as the body of the SyncAppLogging request; consent records are never part of it.
    /// </summary>
    public class AppLogging
    {
        public List<AppLoggingGeneral> appLoggingGeneralList { get; set; }
        public List<AppLoggingFileDownload> appLoggingFileDownloadList { get; set; }
        public List<AppLoggingEasyRFID> appLoggingEasyRFIDList { get; set; }
        public List<AppLoggingDownloadFirmwareLibrary> appLoggingDownloadFirmwareLibraryList { get; set; }
    }

    /// <summary>
    /// Generic usage event; its device fields stay null when AddAppLoggingGeneral receives no
    /// printer model.
    /// </summary>
    public class AppLoggingGeneral
    {
        /// <summary>
        /// LiteDB document key; the Update calls in UpdateAppLoggingIsReadyToSync find the stored
        /// record by this value.
        /// </summary>
        [BsonId]
        public ObjectId Id { get; set; }
        /// <summary>
        /// Set to UTC by the Add methods, unlike the consent timestamp, which uses local time.
        /// </summary>
        public DateTime? CreatedDateTime { get; set; }
        /// <summary>
        /// Copied from the computer id cached by AppLoggingBiz, so every record written by one
        /// AppLoggingBiz instance carries the same value.
        /// </summary>
        public string ComputerId { get; set; }
        public string CreatedBy { get; set; }

        /// <summary>
        /// Names the feature that produced the event; stored exactly as the caller passed it.
        /// </summary>
        public string FunctionKey { get; set; }
        public String Model { get; set; }
        public String Series { get; set; }

        public String SerialNumber { get; set; }
        public String Deviceinterface { get; set; }
        /// <summary>
        /// False on insert and set true just before upload; only records holding true are deleted
        /// after the server accepts a batch.
        /// </summary>
        public bool IsReadyToSync { get; set; }
    }

    /// <summary>
    /// Outcome of a file download; the printer fields are optional, while the file name, result and
    /// description come straight from the request.
    /// </summary>
    public class AppLoggingFileDownload
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public DateTime? CreatedDateTime { get; set; }
        public string ComputerId { get; set; }
        public string CreatedBy { get; set; }
        public string FunctionKey { get; set; }
        public String Model { get; set; }
        public String Series { get; set; }
        public String SerialNumber { get; set; }
        public String Deviceinterface { get; set; }
        public String FileName { get; set; }
        public String DownloadResult { get; set; }
        public bool IsReadyToSync { get; set; }
        public string Description { get; set; }

    }

    /// <summary>
    /// Outcome of an RFID configuration; unlike the other kinds, its Add method needs a printer
    /// model in the request.
    /// </summary>
    public class AppLoggingEasyRFID
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public DateTime? CreatedDateTime { get; set; }
        public string ComputerId { get; set; }
        public string CreatedBy { get; set; }
        public string FunctionKey { get; set; }
        public String Model { get; set; }
        public String Series { get; set; }
        public String SerialNumber { get; set; }
        public String Deviceinterface { get; set; }
        public String RfidID { get; set; }
        public string TagManufacturer { get; set; }
        public string TagName { get; set; }
        public string ItemNumber { get; set; }
        public string SATO_Label_Selling_Countries { get; set; }
        public String ConfigResult { get; set; }
        public bool IsReadyToSync { get; set; }

    }

    /// <summary>
    /// Outcome of a firmware library download; it keeps a printer series but no model, serial
    /// number or interface.
    /// </summary>
    public class AppLoggingDownloadFirmwareLibrary
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public DateTime? CreatedDateTime { get; set; }
        public string ComputerId { get; set; }
        public string CreatedBy { get; set; }
        public string FunctionKey { get; set; }
        public String PrinterSeries { get; set; }
        public String FirmwareType { get; set; }
        public String FileName { get; set; }
        public String DownloadResult { get; set; }
        public bool IsReadyToSync { get; set; }
    }

    /// <summary>
    /// The user's consent choice, kept in its own collection; the sync path neither uploads nor
    /// deletes it.
    /// </summary>
    public class AppLoggingConsent
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public bool UserConsent { get; set; }
        /// <summary>
        /// Non-nullable and set from local time in AddAppLoggingConsent.
        /// </summary>
        public DateTime CreatedDateTime { get; set; }
    }

    /// <summary>
    /// Logic over the log collections; the Add methods and the sync method catch their own
    /// exceptions and report them through an AIOT_API_Response instead of throwing.
    /// </summary>
    public class AppLoggingBiz
    {
        private readonly String _computerID;
        /// <summary>
        /// Created once when the type initializes; the constructor is still public, so other
        /// instances can exist, and each one reads the computer id for itself.
        /// </summary>
        private static readonly AppLoggingBiz _appLoggingBizInstance = new AppLoggingBiz();
        public static AppLoggingBiz GetInstance()
        {
            return _appLoggingBizInstance;
        }

        public AppLoggingBiz()
        {
            // Read once here and reused for every record this instance writes.
            _computerID = CommonHelper.GetComputerId();
        }

        /// <summary>
        /// The Create...Db helpers each insert one record into their LiteDB collection with no
        /// validation; LiteDB assigns the document key on insert.
        /// </summary>
        private void CreateGeneralAppLoggingDb(AppLoggingGeneral logging)
        {
            LiteDBHelper.AppLoggingGeneralCollection.Insert(logging);
        }

        private void CreateDownloadFileDb(AppLoggingFileDownload logging)
        {
            LiteDBHelper.AppLoggingFileDownloadCollection.Insert(logging);
        }

        private void CreateEasyRfidDb(AppLoggingEasyRFID logging)
        {
            LiteDBHelper.AppLoggingEasyRFIDCollection.Insert(logging);
        }

        private void CreateDownloadFirmwareLibraryDb(AppLoggingDownloadFirmwareLibrary logging)
        {
            LiteDBHelper.AppLoggingDownloadFirmwareLibraryCollection.Insert(logging);
        }
        
        private void CreateAppLoggingConsentDb(AppLoggingConsent appLoggingConsent)
        {
            // The record is inserted first, so the consent entry is kept even if the preference
            // update below throws; that exception then reaches the catch in AddAppLoggingConsent.
            LiteDBHelper.AppLoggingConsentCollection.Insert(appLoggingConsent);
            // Only a granted consent touches preferences; a refusal is recorded but leaves the
            // appLoggings setting as it was.
            if (appLoggingConsent.UserConsent)
            {
                // Takes the first stored preferences document and edits its inner appPreference
                // object in place.
                AppPreferences appPreferences = LiteDBHelper.AppPreferencesCollection.FindAll().FirstOrDefault();
                AppPreference newAppPreference = appPreferences.appPreference;
                newAppPreference.generalSettings.appLoggings = true;
                // AppPreferenceBiz receives the edited inner object, not the AppPreferences
                // wrapper.
                AppPreferenceBiz.GetInstance().UpdateAppPreferences(newAppPreference);
            }
        }

        /// <summary>
        /// Removes only records flagged by UpdateAppLoggingIsReadyToSync, so anything inserted
        /// after that step survives for the next sync; consent records are untouched.
        /// </summary>
        private void DeleteAllAppLogging()
        {
            LiteDBHelper.AppLoggingGeneralCollection.DeleteMany(d => d.IsReadyToSync == true);
            LiteDBHelper.AppLoggingFileDownloadCollection.DeleteMany(d => d.IsReadyToSync == true);
            LiteDBHelper.AppLoggingEasyRFIDCollection.DeleteMany(d => d.IsReadyToSync == true);
            LiteDBHelper.AppLoggingDownloadFirmwareLibraryCollection.DeleteMany(d => d.IsReadyToSync == true);
        }

        /// <summary>
        /// Marks every record now stored in the four collections as ready, with one Update per
        /// record. It runs after the payload is serialized, so the JSON carries the flags as they
        /// stood before this call.
        /// </summary>
        private void UpdateAppLoggingIsReadyToSync()
        {
            // ToList reads the whole collection first, so the loop updates a fixed snapshot.
            var appLoggingGeneralList = LiteDBHelper.AppLoggingGeneralCollection.FindAll().ToList();
            foreach (AppLoggingGeneral item in appLoggingGeneralList)
            {
                item.IsReadyToSync = true;
                LiteDBHelper.AppLoggingGeneralCollection.Update(item);
            }

            var appLoggingFileDownloadList = LiteDBHelper.AppLoggingFileDownloadCollection.FindAll().ToList();
            foreach (AppLoggingFileDownload item in appLoggingFileDownloadList)
            {
                item.IsReadyToSync = true;
                LiteDBHelper.AppLoggingFileDownloadCollection.Update(item);
            }

            var appLoggingEasyRFIDList = LiteDBHelper.AppLoggingEasyRFIDCollection.FindAll().ToList();
            foreach (AppLoggingEasyRFID item in appLoggingEasyRFIDList)
            {
                item.IsReadyToSync = true;
                LiteDBHelper.AppLoggingEasyRFIDCollection.Update(item);
            }

            var appLoggingDownloadFirmwareLibraryList = LiteDBHelper.AppLoggingDownloadFirmwareLibraryCollection.FindAll().ToList();
            foreach (AppLoggingDownloadFirmwareLibrary item in appLoggingDownloadFirmwareLibraryList)
            {
                item.IsReadyToSync = true;
                LiteDBHelper.AppLoggingDownloadFirmwareLibraryCollection.Update(item);
            }
        }

        /// <summary>
        /// The Get...List helpers each return every record in one collection as a new list, flagged
        /// or not; an empty collection gives an empty list.
        /// </summary>
        private List<AppLoggingGeneral> GetAppLoggingGeneralList()
        {
            List<AppLoggingGeneral> appLoggingGeneralList = LiteDBHelper.AppLoggingGeneralCollection.FindAll().ToList();
            return appLoggingGeneralList;
        }

        private List<AppLoggingFileDownload> GetAppLoggingFileDownloadList()
        {
            List<AppLoggingFileDownload> appLoggingFileDownloadList = LiteDBHelper.AppLoggingFileDownloadCollection.FindAll().ToList();
            return appLoggingFileDownloadList;
        }

        private List<AppLoggingEasyRFID> GetAppLoggingEasyRfidList()
        {
            List<AppLoggingEasyRFID> appLoggingEasyRfidList = LiteDBHelper.AppLoggingEasyRFIDCollection.FindAll().ToList();
            return appLoggingEasyRfidList;
        }

        private List<AppLoggingDownloadFirmwareLibrary> GetAppLoggingDownloadFirmwareLibList()
        {
            List<AppLoggingDownloadFirmwareLibrary> appLoggingDownloadFirmwareLibraryList = LiteDBHelper.AppLoggingDownloadFirmwareLibraryCollection.FindAll().ToList();
            return appLoggingDownloadFirmwareLibraryList;
        }


        /// <summary>
        /// Gathers all four collections into a new AppLogging, whose four lists are never null.
        /// </summary>
        private AppLogging GetAppLogging()
        {
            AppLogging appLogging = new AppLogging();
            appLogging.appLoggingGeneralList = GetAppLoggingGeneralList();
            appLogging.appLoggingFileDownloadList = GetAppLoggingFileDownloadList();
            appLogging.appLoggingEasyRFIDList = GetAppLoggingEasyRfidList();
            appLogging.appLoggingDownloadFirmwareLibraryList = GetAppLoggingDownloadFirmwareLibList();
            return appLogging;
        }

        /// <summary>
        /// ResponseObj is true only when all four lists hold zero records, and ResponseCode is
        /// always GEN000. Database exceptions are not caught here; when the sync calls this method,
        /// its own catch turns them into GEN002.
        /// </summary>
        public Response.AIOT_API_Response IsEmptylogging()
        {
            Response.AIOT_API_Response apiResp = new Response.AIOT_API_Response();
            apiResp.APIName = "IsEmptylogging";
            bool isEmptLog = true;
            AppLogging appLogging = GetAppLogging();
            if (appLogging != null)
            {
                // Example: 0 general, 2 file download, 0 RFID and 0 firmware records set isEmptLog
                // to false, so a sync will post.
                if (appLogging.appLoggingGeneralList.Count > 0)
                {
                    isEmptLog = false;
                }
                if (appLogging.appLoggingFileDownloadList.Count > 0)
                {
                    isEmptLog = false;
                }
                if (appLogging.appLoggingEasyRFIDList.Count > 0)
                {
                    isEmptLog = false;
                }
                if (appLogging.appLoggingDownloadFirmwareLibraryList.Count > 0)
                {
                    isEmptLog = false;
                }
            }
            apiResp.ResponseCode = "GEN000";
            apiResp.ResponseObj = isEmptLog;
            return apiResp;
        }

        /// <summary>
        /// Uploads every stored log record in one POST and deletes the uploaded records when the
        /// server answers GEN000. It returns ALE001 when nothing is stored, and GEN002 with the
        /// exception message on any failure, including an HTTP error status, which HttpWebRequest
        /// raises as a WebException.
        /// </summary>
        public Response.AIOT_API_Response SyncLocalAppLoggingToCloud()
        {
            Response.AIOT_API_Response apiResp = new Response.AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingBiz: SyncLocalAppLoggingToCloud");
                apiResp.APIName = "SyncLocalAppLoggingToCloud";
                AppSettings appSettings = CommonInfo.GetInstance().AppSettings;
                // The endpoint name is appended directly to the configured base URL, so the base
                // has to end with whatever separator the API path needs.
                string url = appSettings.DBWebAPIURL + "SyncAppLogging";
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "AIOT Client";
                req.ContentType = "application/json; charset=utf-8";
                // Sends the process's default network credentials with the request.
                req.UseDefaultCredentials = true;
                req.Method = "POST";
                req.Accept = "*/*";

                // The emptiness check runs before the request stream is opened, so an empty store
                // returns ALE001 without contacting the server.
                Response.AIOT_API_Response checkIsEmptyLog = IsEmptylogging();
                if (checkIsEmptyLog != null)
                {
                    bool isEmptyLog = (bool)checkIsEmptyLog.ResponseObj;
                    LoggingUtil.EventLogging("isEmpty", isEmptyLog.ToString() , "SyncLocalAppLoggingToCloud");
                    if (!isEmptyLog)
                    {
                        // The body is written inside this using block, so it is flushed and closed
                        // before GetResponse is called.
                        using (var streamWriter = new StreamWriter(req.GetRequestStream()))
                        {
                            // Serialized before the flagging step, so records are sent with
                            // IsReadyToSync still false, except those left flagged by an earlier
                            // upload the server did not accept.
                            var serializeObj = CommonUtil.JsonObjToString(GetAppLogging());
                            // Flagging here fixes the set of records that DeleteAllAppLogging will
                            // remove if the server accepts the batch.
                            UpdateAppLoggingIsReadyToSync();
                            streamWriter.Write(serializeObj);
                            streamWriter.Flush();
                        }

                        var res = req.GetResponse();

                        // A missing response stream is replaced by Stream.Null, so the reader gets
                        // an empty body instead of a null stream.
                        using (Stream RespStream = res.GetResponseStream() ?? Stream.Null)
                        {
                            using (StreamReader RespReader = new StreamReader(RespStream))
                            {
                                String result = RespReader.ReadToEnd();
                                LoggingUtil.EventLogging("response", result != null ? result : "null", "SyncLocalAppLoggingToCloud");
                                Response.AIOT_API_Response response = JsonConvert.DeserializeObject<Response.AIOT_API_Response>(result);

                                // Only a GEN000 reply deletes the flagged records; any other code
                                // leaves them stored and flagged, and the next sync sends them
                                // again along with newer ones.
                                if (response.ResponseCode.Equals("GEN000"))
                                {
                                    DeleteAllAppLogging();
                                    apiResp.ResponseCode = "GEN000";
                                }
                            }
                        }
                    }
                    else
                    {
                        apiResp.ResponseCode = "ALE001"; //no logging to sync
                    }
                }
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingBiz: SyncLocalAppLoggingToCloud");
            }
            catch (Exception ex)
            {
                // Any failure ends here, including one during the delete after the server
                // accepted; records that were not deleted remain for the next attempt.
                apiResp.ResponseCode = "GEN002";
                apiResp.ResponseMessage = ex.Message;
              LoggingUtil.Log("Error", ex.ToString(), "SyncLocalAppLoggingToCloud");
            }
            return apiResp;
        }

        /// <summary>
        /// Stores one general event; a null printerModel is allowed and leaves the four device
        /// fields null. Returns GEN000 after the insert, or GEN002 with the message if reading the
        /// email or inserting throws.
        /// </summary>
        public Response.AIOT_API_Response AddAppLoggingGeneral(PrinterModel printerModel, string functionKey)
        {
            AppLoggingGeneral appLogging = new AppLoggingGeneral();
            Response.AIOT_API_Response apiResp = new Response.AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingBiz: AddAppLoggingGeneral");
                // Looked up on every call, so each record carries whoever is signed in at that
                // moment.
                var email = CommonHelper.GetCurrentLoggedInUserEmail();
                appLogging.ComputerId = _computerID;
                appLogging.CreatedDateTime = DateTime.UtcNow;
                appLogging.CreatedBy = email;
                appLogging.FunctionKey = functionKey;
                if (printerModel != null)
                {
                    appLogging.Series = printerModel.series;
                    appLogging.Deviceinterface = printerModel.deviceinterface;
                    appLogging.SerialNumber = printerModel.sn;
                    appLogging.Model = printerModel.model;
                }
                CreateGeneralAppLoggingDb(appLogging);
                apiResp.ResponseCode = "GEN000";
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingBiz: AddAppLoggingGeneral");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingGeneral");
                apiResp.ResponseCode = "GEN002";
                apiResp.ResponseMessage = "Exception Occurred: " + ex.Message;
            }
            return apiResp;
        }

        /// <summary>
        /// Stores a file download result; logging itself must be non-null, while its printerModel
        /// may be null. On any exception it returns GEN002 and stores nothing.
        /// </summary>
        public Response.AIOT_API_Response AddAppLoggingFileDownload(Request.FileDownloadLogging logging, string functionKey)
        {
            AppLoggingFileDownload appLogging = new AppLoggingFileDownload();
            Response.AIOT_API_Response apiResp = new Response.AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingBiz: AddAppLoggingFileDownload");
                var email = CommonHelper.GetCurrentLoggedInUserEmail();
                appLogging.ComputerId = _computerID;
                appLogging.CreatedDateTime = DateTime.UtcNow;
                appLogging.CreatedBy = email;
                appLogging.FunctionKey = functionKey;
                if (logging.printerModel != null)
                {
                    appLogging.Model = logging.printerModel.model;
                    appLogging.Series = logging.printerModel.series;
                    appLogging.SerialNumber = logging.printerModel.sn;
                    appLogging.Deviceinterface = logging.printerModel.deviceinterface;
                }
                appLogging.FileName = logging.fileName;
                appLogging.DownloadResult = logging.downloadResult;
                appLogging.Description = logging.description;
                CreateDownloadFileDb(appLogging);
                apiResp.ResponseCode = "GEN000";
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingBiz: AddAppLoggingFileDownload");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingFileDownload");
                apiResp.ResponseCode = "GEN002";
                apiResp.ResponseMessage = "Exception Occurred: " + ex.Message;
            }
            return apiResp;
        }

        /// <summary>
        /// Stores an RFID configuration result; logging.printerModel is read without a null check,
        /// so a missing model throws before the insert and the call returns GEN002 with nothing
        /// stored.
        /// </summary>
        public Response.AIOT_API_Response AddAppLoggingEasyRfid(Request.EasyRfidLogging logging, string functionKey)
        {
            AppLoggingEasyRFID appLogging = new AppLoggingEasyRFID();
            Response.AIOT_API_Response apiResp = new Response.AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingBiz: AddAppLoggingEasyRfid");
                var email = CommonHelper.GetCurrentLoggedInUserEmail();
                appLogging.ComputerId = _computerID;
                appLogging.CreatedDateTime = DateTime.UtcNow;
                appLogging.CreatedBy = email;
                appLogging.FunctionKey = functionKey;
                appLogging.Model = logging.printerModel.model;
                appLogging.Series = logging.printerModel.series;
                appLogging.SerialNumber = logging.printerModel.sn;
                appLogging.Deviceinterface = logging.printerModel.deviceinterface;
                appLogging.RfidID = logging.rfidID;
                appLogging.TagManufacturer = logging.tagManufacturer;
                appLogging.TagName = logging.tagName;
                appLogging.ItemNumber = logging.itemNumber;
                appLogging.SATO_Label_Selling_Countries = logging.SATO_Label_Selling_Countries;
                appLogging.ConfigResult = logging.configResult;
                CreateEasyRfidDb(appLogging);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingBiz: AddAppLoggingEasyRfid");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingEasyRfid");
                apiResp.ResponseCode = "GEN002";
                apiResp.ResponseMessage = "Exception Occurred: " + ex.Message;
            }
            return apiResp;
        }

        /// <summary>
        /// Stores a firmware library download from the request's printer series, file name,
        /// firmware type and result; a null request throws before the insert and returns GEN002.
        /// </summary>
        public Response.AIOT_API_Response AddAppLoggingDownloadFirmwareLib(Request.DownloadFirmwareLibrary logging, string functionKey)
        {
            AppLoggingDownloadFirmwareLibrary appLogging = new AppLoggingDownloadFirmwareLibrary();
            Response.AIOT_API_Response apiResp = new Response.AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingBiz: AddAppLoggingFirmwareLib");
                var email = CommonHelper.GetCurrentLoggedInUserEmail();
                appLogging.ComputerId = _computerID;
                appLogging.CreatedDateTime = DateTime.UtcNow;
                appLogging.CreatedBy = email;
                appLogging.FunctionKey = functionKey;
                appLogging.PrinterSeries = logging.printerSeries;
                appLogging.FileName = logging.fileName;
                appLogging.FirmwareType = logging.firmwareType;
                appLogging.DownloadResult = logging.downloadResult;
                CreateDownloadFirmwareLibraryDb(appLogging);
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingBiz: AddAppLoggingFirmwareLib");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingFirmwareLib");
                apiResp.ResponseCode = "GEN002";
                apiResp.ResponseMessage = "Exception Occurred: " + ex.Message;
            }
            return apiResp;
        }

        /// <summary>
        /// Stamps the consent with local time, stores it and, when it is granted, turns app logging
        /// on in preferences; any failure returns GEN002 with the message.
        /// </summary>
        public Response.AIOT_API_Response AddAppLoggingConsent(AppLoggingConsent appLoggingConsent)
        {
            Response.AIOT_API_Response apiResp = new Response.AIOT_API_Response();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppLoggingBiz: AddAppLoggingConsent");
                appLoggingConsent.CreatedDateTime = DateTime.Now;
                CreateAppLoggingConsentDb(appLoggingConsent);
                apiResp.ResponseCode = "GEN000";
                LoggingUtil.EventLogging("Step", "Completed", "AppLoggingBiz: AddAppLoggingConsent");
            }
            catch (Exception ex)
            {
               LoggingUtil.Log("Error", ex.ToString(), "AddAppLoggingConsent");
                apiResp.ResponseCode = "GEN002";
                apiResp.ResponseMessage = "Exception Occurred: " + ex.Message;
            }
            return apiResp;
        }
    }
}
