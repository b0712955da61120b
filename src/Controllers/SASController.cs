/*
 * Exposes HTTP endpoints that list downloadable firmware packages from a remote storage API,
 * record a checksum for a chosen package, reveal a package in the desktop shell, and delete local
 * package files. Every remote storage call begins with Authentication(), whose access token and
 * session id are sent as headers on the list or download-begin request that follows, so each such
 * method call logs in again. GetAppsList combines three sources: the remote list, a manifest
 * fetched per entry through GetAppsById, and the names of packages already on disk under the
 * firmware root. The path-building endpoints resolve a printer series to a folder name through
 * GetPrinterPrinterSeries. DownloadBeginAPI and DeleteFirmware then confine the resulting path to
 * the firmware root with IsInsideFirmwareFolder.
 */
#region Using Directives
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Request;
using static AIOTV2.Models.Response;
using ElectronNET.API;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
#endregion Using Directives

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Shape of the JSON manifest that GetAppsById downloads; its values fill the file name,
    /// display name, version, release date, size and download URL of each listed app.
    /// </summary>
    public class SAS
    {
        public string? fileName { get; set; }
        public string? version { get; set; }
        public string? displayName { get; set; }
        public string? releaseDate { get; set; }
        public string? fileSize { get; set; }
        public string? downloadUrl { get; set; }
        public string? secretKey { get; set; }
    }
    [Route("api/[controller]")]
    [ApiController]
    public class SASController : ControllerBase
    {
        /// <summary>
        /// Created fresh in each GetAppsList call; it supplies the printer series list returned to
        /// the client.
        /// </summary>
        PrinterSeriesController PrinterSeriesCtrl;
        /// <summary>
        /// Holds the series list read at the start of GetAppsList; the response carries a separate,
        /// second read.
        /// </summary>
        IEnumerable<PrinterSeries> printerSeries;

        /// <summary>
        /// The initializer is overwritten by the constructor; all URL pieces, credentials and
        /// device header values are read from this object.
        /// </summary>
        private AppSettings appSettings = new AppSettings();
        /// <summary>
        /// Endpoint suffixes appended straight to APIURL + APIVersion with no separator added, so
        /// the list request goes to APIURL + APIVersion + get_list and those settings must already
        /// end with whatever separator the service expects.
        /// </summary>
        private string AuthenticationAPIURL = "auth";
        private string GetListAPIURL = "get_list";
        private string DownloadBeginAPIURL = "dl_begin";

        /// <summary>
        /// Root under which packages live as root/directory/seriesFolder/fileName.extension; every
        /// path built here starts from it, and IsInsideFirmwareFolder measures containment against
        /// it.
        /// </summary>
        private string defaultFWPath = FilePathConstant.FIRMWARE_PATH;

        public SASController(IOptions<AppSettings> op)
        {
            // Settings come from the shared ConfigurationHelper.AppSettings, not from the injected
            // options object.
            appSettings = ConfigurationHelper.AppSettings;
        }

        /// <summary>
        /// Logs in to the storage API, passing the configured company, login id and password as
        /// query parameters and device details as headers, and returns the parsed token data. The
        /// session id is not read from the body; it is the first value of the next-session-id
        /// response header. Any failure, including a missing header, is logged and reported only
        /// through error_message on the returned object, so callers still get an object and send
        /// whatever token and session fields it holds.
        /// </summary>
        private Authentication Authentication()
        {
            Authentication authentication = new Authentication();

            // Both notification flags are fixed at 1 on every login.
            string authenticationURL = appSettings.APIURL + appSettings.APIVersion + AuthenticationAPIURL + "?" +
                        "company_id=" + appSettings.CompanyID + "&login_id=" + appSettings.LoginID + "&password=" + appSettings.Password
                        + "&recieve_file_notifications=1" + "&recieve_print_histories_notifications=1";

            string response = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "SASController: Authentication");
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(authenticationURL);
                httpWebRequest.Method = "POST";
                httpWebRequest.UserAgent = "AIOT Client";
                httpWebRequest.UseDefaultCredentials = true;
                httpWebRequest.Accept = "*/*";

                var header = httpWebRequest.Headers;
                header.Add("Content-Type", appSettings.ContentType);
                header.Add("X-SATO-APP-STORAGE-DEVICENAME", appSettings.DeviceName);
                header.Add("X-SATO-APP-STORAGE-OS", appSettings.OS);
                header.Add("X-SATO-APP-STORAGE-OS-VERSION", appSettings.OSVersion);
                header.Add("X-SATO-APP-STORAGE-DEVICE-SERIALNO", appSettings.DeviceSN);
                header.Add("X-SATO-APP-STORAGE-APPS", appSettings.Apps);
                header.Add("X-SATO-APP-STORAGE-SOFTWARE", appSettings.Software);
                header.Add("X-SATO-APP-STORAGE-ALTERNATIVE-MACHINE", appSettings.AltMachine);

                // GetResponse throws WebException for non-success status codes, and the catch
                // below turns that into error_message.
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (Stream stream = httpWebResponse.GetResponseStream() ?? Stream.Null)
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        response = streamReader.ReadToEnd();
                        authentication = JsonConvert.DeserializeObject<Authentication>(response);
                        // GetValues returns null when the header is absent, so indexing it throws
                        // and the login is treated as failed.
                        authentication.session_id = httpWebResponse.Headers.GetValues("X-SATO-APP-STORAGE-NEXT-SESSION-ID")[0].ToString();
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "SASController: Authentication");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "Authentication");
                authentication.error_message = ex.Message;
            }
            return authentication;
        }

        /// <summary>
        /// Returns the remote app list, restricted to manifest entries and enriched with each
        /// manifest's details, together with the names of packages already downloaded and the
        /// printer series list. The local scan runs before any remote call, so fileNameList
        /// reflects the disk at request time even if a later remote step fails.
        /// </summary>
        [HttpPost("GetAppsList")]
        public GetAppsList GetAppsList()
        {
            Authentication authentication = Authentication();
            GetAppsList Response = new GetAppsList();
            PrinterSeriesCtrl = new PrinterSeriesController();
            printerSeries = PrinterSeriesCtrl.GetPrinterSeries();

            List<string> _fileNameList = new List<string>();

            string requestListResource = appSettings.APIURL + appSettings.APIVersion + GetListAPIURL;
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "SASController: GetAppsList");

                // Creating the root first lets a fresh install return an empty file list instead
                // of throwing from GetDirectories.
                if (!Directory.Exists(defaultFWPath))
                {
                    Directory.CreateDirectory(defaultFWPath);
                }

                // Only files exactly two levels below the root are collected; for example
                // root/dirA/CLNX/fw1.pkg yields fw1. Files directly in the root or at the first
                // level are ignored, and deeper folders are not walked.
                DirectoryInfo FirmwareDirectory = new DirectoryInfo(defaultFWPath);
                DirectoryInfo[] printFirmwareDirectory = FirmwareDirectory.GetDirectories();
                foreach (DirectoryInfo subDir in printFirmwareDirectory)
                {
                    DirectoryInfo subDirInfo = new DirectoryInfo(Path.Combine(defaultFWPath, subDir.Name));
                    DirectoryInfo[] printerSubDir = subDirInfo.GetDirectories();

                    foreach (DirectoryInfo printerSeriesDir in printerSubDir)
                    {
                        DirectoryInfo subPrinterSeriesDirInfo = new DirectoryInfo(Path.Combine(defaultFWPath, subDir.Name, printerSeriesDir.Name));
                        FileInfo[] printerSubFileInfo = subPrinterSeriesDirInfo.GetFiles();

                        foreach (FileInfo file in printerSubFileInfo)
                        {
                            // Extensions are stripped and duplicates kept, so fw1.pkg and fw1.bin
                            // in different folders both add fw1.
                            _fileNameList.Add(Path.GetFileNameWithoutExtension(file.Name));
                        }
                    }
                }
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(requestListResource);
                httpWebRequest.Method = "POST";
                httpWebRequest.UserAgent = "AIOT Client";
                httpWebRequest.UseDefaultCredentials = true;
                httpWebRequest.Accept = "*/*";

                var header = httpWebRequest.Headers;
                header.Add("Content-Type", appSettings.ContentType);
                header.Add("X-SATO-APP-STORAGE-DEVICENAME", appSettings.DeviceName);
                header.Add("X-SATO-APP-STORAGE-OS", appSettings.OS);
                header.Add("X-SATO-APP-STORAGE-OS-VERSION", appSettings.OSVersion);
                header.Add("X-SATO-APP-STORAGE-DEVICE-SERIALNO", appSettings.DeviceSN);
                header.Add("X-SATO-APP-STORAGE-APPS", appSettings.Apps);
                header.Add("X-SATO-APP-STORAGE-SOFTWARE", appSettings.Software);
                // Session and token come from the login at the start of this method; if that login
                // failed they may be null.
                header.Add("X-SATO-APP-STORAGE-SESSION-ID", authentication.session_id);
                header.Add("X-SATO-APP-STORAGE-ACCESS-TOKEN", authentication.access_token);

                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (Stream stream = httpWebResponse.GetResponseStream() ?? Stream.Null)
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        GetAppsList result = JsonConvert.DeserializeObject<GetAppsList>(streamReader.ReadToEnd());

                        List<AppData> appDataList = new List<AppData>();

                        // A body without data leaves result.data null here, which ends in the
                        // catch with error_message set.
                        for (int i = 0; i < result.data.Count; i++)
                        {
                            // Keeps only entries whose extension is exactly json (case-sensitive)
                            // and whose id is nonzero; entries with other extensions, a null
                            // extension or id 0 are skipped.
                            if (result.data[i].extension != null && result.data[i].extension.Equals("json") && result.data[i].id != 0)
                            {
                                AppData app = new AppData();
                                // Each kept entry costs a login, a dl_begin request and a manifest
                                // download, so with n manifests one GetAppsList call makes 2 + 3n
                                // requests; for example 4 manifests give 14.
                                SAS sas = GetAppsById(result.data[i].id);

                                app.id = result.data[i].id;
                                app.directory = result.data[i].directory;
                                app.memo1 = result.data[i].memo1;
                                app.memo2 = result.data[i].memo2;
                                app.summary = result.data[i].summary;
                                // The extension reported to the client is always pkg, not the json
                                // of the source entry.
                                app.extension = "pkg";

                                // GetAppsById returns a new empty SAS rather than null when the
                                // URL is not a json file, so this branch still runs and copies
                                // null fields. Convert.ToDateTime(null) then gives
                                // DateTime.MinValue.
                                if (sas != null)
                                {
                                    app.download_url = sas.downloadUrl;
                                    app.filename = sas.fileName;
                                    app.name = sas.displayName;
                                    app.version = sas.version;
                                    app.from = Convert.ToDateTime(sas.releaseDate);
                                    app.filesize = sas.fileSize;
                                }
                                appDataList.Add(app);
                            }
                        }
                        Response.data = new List<AppData>();
                        Response.data = appDataList;
                        Response.fileNameList = _fileNameList;

                        // A second GetPrinterSeries call supplies the series list; the value
                        // stored in printerSeries is not reused.
                        Response.printerSeries = PrinterSeriesCtrl.GetPrinterSeries();
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "SASController: GetAppsList");
            }
            catch (Exception ex)
            {
                // Any failure, including one rethrown from GetAppsById for a single entry,
                // abandons the whole list; this method then sets only error_message.
                LoggingUtil.Log("Error", ex.ToString(), "GetAppsList");
                Response.error_message = ex.Message;
            }
            return Response;
        }

        /// <summary>
        /// Prepares a download rather than performing one. It resolves the series folder, makes
        /// sure root/directory/seriesFolder lies inside the root and exists, records the package's
        /// MD5 from the database web API in the local store the first time that file name is seen,
        /// and returns the full target file path in ResponseMessage. Example: directory dirA, a
        /// series resolving to CLNX, file_name fw1 and extension pkg give root/dirA/CLNX/fw1.pkg
        /// with code GEN000.
        /// </summary>
        [HttpPost("DownloadBeginAPI")]

        public AIOT_API_Response DownloadBeginAPI([FromBody] DownloadFile request)
        {
            AIOT_API_Response Response = new AIOT_API_Response();

            PrinterModel printerModel = new PrinterModel();

            string msg = "";
            string filePath = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "SASController: DownloadBeginAPI");
                List<FirmwareMD5> firmwareMD5List = LiteDBHelper.FirmwareMD5Collection.FindAll().ToList();
                // The local lookup runs before the remote call and matches FirmwareVer exactly
                // against the requested file name; its result decides whether a record is inserted
                // below.
                bool isFound = firmwareMD5List.Exists(x => x.FirmwareVer == request.file_name);

                printerModel.series = request.printerSeries;
                PrinterModelSeries printerModelSeries = GetPrinterPrinterSeries(printerModel);
                // An error from the series lookup, such as the offline M1597 result for an
                // unrecognised series, stops the method before any folder is created. A null Error
                // from the online lookup counts as success.
                if (!string.IsNullOrEmpty(printerModelSeries.Error))
                {
                    throw new Exception(printerModelSeries.Error);
                }
                filePath = Path.Combine(defaultFWPath, request.directory, printerModelSeries.PrinterSeries);
                // Checked before CreateDirectory, so a directory value whose .. segments climb
                // above the root is rejected before anything is created.
                if (!IsInsideFirmwareFolder(filePath))
                {
                    throw new UnauthorizedAccessException("Firmware folder path is outside the firmware folder.");
                }
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }

                // The database web API is asked for the checksum on every call, even when a local
                // record already exists.
                string uri = appSettings.DBWebAPIURL + "GetFirmwareMD5ByFirmwareVer?firmwareVer=" + request.file_name;

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.Method = "POST";
                httpWebRequest.UserAgent = "AIOT Client";
                httpWebRequest.UseDefaultCredentials = true;
                httpWebRequest.Accept = "*/*";

                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (Stream stream = httpWebResponse.GetResponseStream() ?? Stream.Null)
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        FirmwareMD5 firmwareMD5 = JsonConvert.DeserializeObject<FirmwareMD5>(streamReader.ReadToEnd());

                        // A record is added only once per file name, and only when the server
                        // returns an MD5; if it returns none, nothing is stored and the call still
                        // succeeds.
                        if (!isFound && firmwareMD5.MD5 != null)
                        {
                            FirmwareMD5 newFirmwareMD5 = new FirmwareMD5();
                            newFirmwareMD5.FirmwareVer = request.file_name;
                            newFirmwareMD5.MD5 = firmwareMD5.MD5;
                            // The local current time is stored as the download moment, although
                            // this method transfers no file.
                            newFirmwareMD5.DownloadDT = System.DateTime.Now;

                            LiteDBHelper.FirmwareMD5Collection.Insert(newFirmwareMD5);
                        }
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "SASController: DownloadBeginAPI");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "DownloadBeginAPI");
                // GEN002 marks failure. A non-empty msg is what selects the failure branch below,
                // so ResponseMessage then holds the exception text instead of a path.
                Response.ResponseCode = "GEN002";
                msg = "Exception Occurred: " + ex.Message;
            }

            // An empty msg means the whole try block completed.
            if (msg == "")
            {
                Response.ResponseCode = "GEN000";
                Response.ResponseMessage = Path.Combine(filePath, request.file_name + "." + request.extension);
            }
            else
            {
                Response.ResponseMessage = msg;
            }

            return Response;
        }


        /// <summary>
        /// Resolves one list entry to its manifest. It logs in again, asks dl_begin for a URL to
        /// the file with create_url=1, and downloads and parses that URL into SAS when its last
        /// path segment ends in .json. Unlike the other methods here, failures are logged and
        /// rethrown, so the caller's try block decides the outcome.
        /// </summary>
        private SAS GetAppsById(int FileId)
        {
            Authentication authentication = Authentication();

            DownloadBegin response = new DownloadBegin();

            SAS sAS = new SAS();
            try
            {
                string uri = appSettings.APIURL + appSettings.APIVersion + DownloadBeginAPIURL + "?file_id=" + FileId.ToString() + "&create_url=1";
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpWebRequest.Method = "POST";
                httpWebRequest.UserAgent = "AIOT Client";
                httpWebRequest.UseDefaultCredentials = true;
                httpWebRequest.Accept = "*/*";

                var header = httpWebRequest.Headers;
                header.Add("Content-Type", appSettings.ContentType);
                header.Add("X-SATO-APP-STORAGE-DEVICENAME", appSettings.DeviceName);
                header.Add("X-SATO-APP-STORAGE-OS", appSettings.OS);
                header.Add("X-SATO-APP-STORAGE-OS-VERSION", appSettings.OSVersion);
                header.Add("X-SATO-APP-STORAGE-DEVICE-SERIALNO", appSettings.DeviceSN);
                header.Add("X-SATO-APP-STORAGE-APPS", appSettings.Apps);
                header.Add("X-SATO-APP-STORAGE-SOFTWARE", appSettings.Software);
                header.Add("X-SATO-APP-STORAGE-ACCESS-TOKEN", authentication.access_token);
                header.Add("X-SATO-APP-STORAGE-SESSION-ID", authentication.session_id);

                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                using (Stream stream = httpWebResponse.GetResponseStream() ?? Stream.Null)
                {

                    using (StreamReader streamReader = new StreamReader(stream))
                    {

                        response = JsonConvert.DeserializeObject<DownloadBegin>(streamReader.ReadToEnd());
                        // A null or malformed url makes the Uri constructor throw, and the catch
                        // below rethrows it.
                        Uri uri2 = new Uri(response.url);

                        if (uri2.Segments.Length>0 && (uri2.Segments[uri2.Segments.Length - 1].EndsWith(".json")))
                        {
                            using (var myClient = new System.Net.WebClient())
                            {
                                byte[] content = myClient.DownloadData(uri2);
                                using (var stream2 = new MemoryStream(content))
                                using (var reader = new StreamReader(stream2))
                                {
                                    sAS = JsonConvert.DeserializeObject<SAS>(reader.ReadToEnd());
                                }
                            }
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetAppsById");
                throw;
            }
            return sAS;
        }
        /// <summary>
        /// Builds root/directory/seriesFolder/fileName.extension and asks the Electron shell to
        /// reveal it in the system file manager. Outside Electron nothing is shown, yet GEN000 is
        /// still returned. The shell call is not awaited, so success only means the request was
        /// started.
        /// </summary>
        [HttpPost("OpenFirmwarePath")]
        public AIOT_API_Response OpenFirmwarePath([FromBody] DownloadFile request)
        {
            AIOT_API_Response Response = new AIOT_API_Response();
            Response.APIName = "OpenFirmwarePath";

            PrinterModel printerModel = new PrinterModel();
            PrinterModelSeries printerModelSeries = new PrinterModelSeries();
            string msg = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "SASController: OpenFirmwarePath");

                printerModel.series = request.printerSeries;
                printerModelSeries = GetPrinterPrinterSeries(printerModel);
                string filepath = Path.Combine(defaultFWPath, request.directory, printerModelSeries.PrinterSeries, request.file_name + "." + request.extension);

                if (HybridSupport.IsElectronActive)
                {
                    Electron.Shell.ShowItemInFolderAsync(filepath);
                }
                LoggingUtil.EventLogging("Step", "Completed", "SASController: OpenFirmwarePath");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "OpenFirmwarePath");
                Response.ResponseCode = "GEN002";
                msg = "Exception Occurred: " + ex.Message;
            }

            if (msg == "")
            {
                Response.ResponseCode = "GEN000";
            }
            else
            {
                Response.ResponseMessage = msg;
            }
            return Response;
        }

        /// <summary>
        /// Deletes one package file. It uses the explicit fWPath from the request when one is
        /// given, and otherwise builds the same path as OpenFirmwarePath. Either way the file must
        /// resolve inside the firmware root, and a file that does not exist is not an error: the
        /// call still returns GEN000.
        /// </summary>
        [HttpPost("DeleteFirmware")]
        public AIOT_API_Response DeleteFirmware([FromBody] DownloadFile request)
        {
            AIOT_API_Response Response = new AIOT_API_Response();
            Response.APIName = "DeleteFirmware";

            PrinterModel printerModel = new PrinterModel();
            PrinterModelSeries printerModelSeries = new PrinterModelSeries();
            
            string filepath = "";
            string msg = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "SASController: DeleteFirmware");

                printerModel.series = request.printerSeries;
                printerModelSeries = GetPrinterPrinterSeries(printerModel);
                // A non-empty fWPath takes precedence over the directory, series and file name.
                if (request.fWPath == null || request.fWPath == "")
                {
                    filepath = Path.Combine(defaultFWPath, request.directory, printerModelSeries.PrinterSeries, request.file_name + "." + request.extension);
                }
                else
                {
                    filepath = request.fWPath;
                }

                // The check covers both path sources; a relative fWPath is resolved against the
                // process's current directory before it is compared.
                if (!IsInsideFirmwareFolder(filepath))
                {
                    throw new UnauthorizedAccessException("Firmware file path is outside the firmware folder.");
                }

                if (System.IO.File.Exists(filepath))
                {
                    System.IO.File.Delete(filepath);
                }
                
                LoggingUtil.EventLogging("Step", "Completed", "SASController: DeleteFirmware");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "DeleteFirmware");
                Response.ResponseCode = "GEN002";
                msg = "Exception Occurred: " + ex.Message;
            }

            if (msg == "")
            {
                Response.ResponseCode = "GEN000";
            }
            else
            {
                Response.ResponseMessage = msg;
            }
            return Response;
        }

        
        /// <summary>
        /// Reports whether path, once made absolute, starts with the firmware root plus a trailing
        /// separator, ignoring case; an empty root stands for the current directory. Example: root
        /// /data/fw becomes /data/fw/, so /data/fw/dirA/x.pkg passes. /data/fw2/x.pkg fails because
        /// the separator is required, and /data/fw itself also fails. GetFullPath collapses ..
        /// first, so /data/fw/dirA/../../etc is rejected.
        /// </summary>
        private bool IsInsideFirmwareFolder(string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(defaultFWPath) ? "." : defaultFWPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Maps a printer series to the folder name used under each firmware directory. With
        /// internet available it asks the database web API and returns the object it sends, which
        /// replaces the local one along with its empty Error. Offline it uses a fixed table: eight
        /// series constants share CLNX, two share CT4HC4, one maps to FX3 and two to PWNX. Any
        /// other series sets Error to M1597 and leaves no folder. Exceptions set Error to the text
        /// Error: followed by the message.
        /// </summary>
        private PrinterModelSeries GetPrinterPrinterSeries(PrinterModel printerModel)
        {
            PrinterModelSeries printerModelSeries = new PrinterModelSeries();
            printerModelSeries.Error = "";
            try
            {   
                if (CommonUtil.IsInternetAvailable())
                {
                    LoggingUtil.EventLogging("Step", "Started", "CommonController: GetPrinterPrinterSeries");
                    string uri = ConfigurationHelper.AppSettings.DBWebAPIURL + "GetPrinterModelSeriesBySeries?series=" + printerModel.series;
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                    httpWebRequest.Method = "POST";
                    httpWebRequest.UserAgent = "AIOT Client";
                    httpWebRequest.UseDefaultCredentials = true;
                    httpWebRequest.Accept = "*/*";

                    HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                    using (Stream stream = httpWebResponse.GetResponseStream() ?? Stream.Null)
                    {

                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            string response = streamReader.ReadToEnd();
                            printerModelSeries = JsonConvert.DeserializeObject<PrinterModelSeries>(response);
                        }
                    }
                    LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetPrinterPrinterSeries");
                }
                else
                {
                    // Offline, the requested series is echoed back as PrinterModel; a null series
                    // throws at the first Equals, and the catch reports it.
                    printerModelSeries.PrinterModel = printerModel.series;
                    if (printerModel.series.Equals(SATOPrinterSeries.CL4NXSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.CL4NXJSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.CL6NXSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.CL6NXJSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.CL4NXPlusSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.CL4NXJPlusSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.CL6NXJPlusSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.CL6NXPlusSeries))
                    {
                        printerModelSeries.PrinterSeries = "CLNX";
                    }
                    else if (printerModel.series.Equals(SATOPrinterSeries.CT4LXSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.HC4LXSeries))
                    {
                        printerModelSeries.PrinterSeries = "CT4HC4";
                    }
                    else if (printerModel.series.Equals(SATOPrinterSeries.FX3LXLnSeries))
                    {
                        printerModelSeries.PrinterSeries = "FX3";
                    }
                    else if (printerModel.series.Equals(SATOPrinterSeries.PW208NXSeries) ||
                        printerModel.series.Equals(SATOPrinterSeries.PW208mNXSeries))
                    {
                        printerModelSeries.PrinterSeries = "PWNX";
                    }
                    else
                    {
                        printerModelSeries.Error = "M1597";
                    }
                }                
            }
            catch(Exception ex) {
                LoggingUtil.Log("Error", ex.ToString(), "GetPrinterPrinterSeries");
                printerModelSeries.Error = "Error: " + ex.Message;
            }           
            return printerModelSeries;
        }
    }

}
