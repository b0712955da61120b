/*
 * Exposes a set of unrelated HTTP endpoints under the controller's route for the desktop client:
 * encoding helpers, file saving, app and network info, printer commands, printer discovery by IP
 * and hostname, Windows printer drivers, and profile folders. Most actions follow one pattern:
 * build an AIOT_API_Response (or a dedicated response type), log a "Started" step, do the work,
 * log "Completed", and turn any exception into a logged error plus an error code or message rather
 * than an HTTP failure. Printer traffic goes through SendCommandHelper, and field values are read
 * from printer replies with CommandUtil.GetFieldValueFromSBPL. Settings come from a static field
 * that each controller construction refreshes from ConfigurationHelper.
 */
using AIOTV2.Classes;
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Request;
using static AIOTV2.Models.Response;
using ElectronNET.API;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Runtime.Versioning;
using LiteDB;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Because of [ApiController], complex parameters without [FromBody] are still bound from the
    /// request body, so the actions here that lack the attribute read JSON too.
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    public class CommonController : Controller
    {
        /// <summary>
        /// Static, so every controller instance shares it, and each new instance overwrites it with
        /// the current ConfigurationHelper.AppSettings. GetCommonInfo and GetAccessRightsList read
        /// it.
        /// </summary>
        private static AppSettings appSettings;
        /// <summary>
        /// Obtained through CommonBiz.GetInstance() when the controller is created. Only
        /// GetCommonInfo uses it.
        /// </summary>
        private readonly CommonBiz _commonBizInstance = CommonBiz.GetInstance();
        public CommonController()
        {
            // This runs for each request, because ASP.NET Core creates a controller per request,
            // so the shared static settings always reflect the helper's value at the latest
            // request.
            appSettings = AIOTV2.Classes.Helper.ConfigurationHelper.AppSettings;
        }

        /// <summary>
        /// Returns the bare boolean from CommonUtil.IsInternetAvailable, with no logging and no
        /// response wrapper.
        /// </summary>
        [HttpGet("CheckForInternetConnection")]
        public bool CheckForInternetConnection()
        {
            return CommonUtil.IsInternetAvailable();
        }

        /// <summary>
        /// Encodes encryptValue.value with PrinterUtil.CL4NXEncode. If anything throws, including a
        /// null body, the error is logged and an empty string is returned.
        /// </summary>
        [HttpPost("CL4NXEncode")]
        public string CL4NXEncode([FromBody] GenericValue encryptValue)
        {
            string EncryptedVal = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: CL4NXEncode");
                EncryptedVal = PrinterUtil.CL4NXEncode(encryptValue.value);
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: CL4NXEncode");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "CL4NXEncode");
            }
            // The encoded value is lower-cased before it is returned. CL4NXDecode does not
            // lower-case its result, so the two are not symmetric in letter case.
            return EncryptedVal.ToLower();
        }

        /// <summary>
        /// Decodes with PrinterUtil.CL4NXDecode and returns the text unchanged. On any exception it
        /// logs the error and returns an empty string.
        /// </summary>
        [HttpPost("CL4NXDecode")]
        public string CL4NXDecode([FromBody] GenericValue encryptValue)
        {
            string DecryptedVal = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: CL4NXDecode");
                DecryptedVal = PrinterUtil.CL4NXDecode(encryptValue.value);
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: CL4NXDecode");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "CL4NXDecode");
            }
            return DecryptedVal;
        }

        /// <summary>
        /// Writes the given content to the given path and reports GEN000 on success or GEN002 with
        /// the exception message on failure.
        /// </summary>
        [HttpPost("CommonSaveFile")]
        public AIOT_API_Response CommonSaveFile([FromBody] CommonSaveFile commonSaveFile)
        {
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "CommonSaveFile";
            // Serialised before the content is changed below, so RawRequest holds the content
            // exactly as the client sent it.
            response.RawRequest = JsonConvert.SerializeObject(commonSaveFile);
            string exception = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: CommonSaveFile");

                // tagging 2.28.0 - fix garbled characters
                commonSaveFile.fileContent = CommandHelper.ControlCharReplace(commonSaveFile.fileContent);

                // Control characters are replaced first, and only then is the text turned into
                // bytes using code page 1252. WriteAllBytes creates the file or overwrites an
                // existing one.
                Encoding encoding = CommonUtil.GetCustomEncoding(1252);
                System.IO.File.WriteAllBytes(commonSaveFile.filePath, encoding.GetBytes(commonSaveFile.fileContent));

                LoggingUtil.EventLogging("Step", "Completed", "CommonController: CommonSaveFile");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "CommonSaveFile");
                response.ResponseCode = "GEN002";
                exception = exception + "Exception Occurred: " + e.Message;
            }

            // The local string doubles as the failure flag: it stays empty only if the try block
            // finished, so GEN000 is never set after a caught exception. The same pattern recurs
            // in several actions below.
            if (exception == "")
            {
                response.ResponseCode = "GEN000";
            }
            else
            {
                response.ResponseMessage = exception;
            }

            return response;
        }

        /// <summary>
        /// Returns the CommonInfo built by CommonBiz from the shared settings in ResponseObj.
        /// </summary>
        [HttpGet("GetCommonInfo")]
        public AIOT_API_Response GetCommonInfo()
        {
            AIOT_API_Response response = new AIOT_API_Response() { APIName = "GetCommonInfo" };
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetCommonInfo");
                CommonInfo commonInfo = _commonBizInstance.GetCommonInfo(appSettings);
                response.ResponseCode = "GEN000";
                response.ResponseObj = commonInfo;
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetCommonInfo");
            }
            catch (LiteException e)
            {
                // LiteDB errors are told apart from other failures: they give DBM001, while
                // anything else gives GEN002. Both paths put an empty CommonInfo in ResponseObj so
                // the client always gets an object, and both log only e.Message.
                LoggingUtil.Log("Error", e.Message, "CommonController: GetCommonInfo");
                response.ResponseCode = "DBM001";
                response.ResponseObj = new CommonInfo();
                response.ResponseMessage = e.Message;
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.Message, "CommonController: GetCommonInfo");
                response.ResponseCode = "GEN002";
                response.ResponseObj = new CommonInfo();
                response.ResponseMessage = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Dispatches on DataMethod.Method and always answers with JSON shaped as { success,
        /// resultstr }. Any exception inside the switch becomes success=false with resulterrcode
        /// GENERAL_EXCEPTION.
        /// </summary>
        [HttpPost("SendCommand")]
        public IActionResult SendCommand(SendCommandToPrinter sendCommand)
        {
            // These values are read before the try block, so they are taken from the request as
            // sent.
            int Timeout = sendCommand.Timeout;
            string SentStr = sendCommand.DataMethod.Parameters.Data;
            bool ShouldEncrypt = sendCommand.ShouldEncrypt;
            string Source = sendCommand.Source;

            try
            {
                // Lower-cased before matching, so "Printer.Send" and "printer.send" reach the same
                // case.
                string method = sendCommand.DataMethod.Method.ToLower();

                switch (method)
                {
                    // The list cases build a printer API instance from the request and return the
                    // discovered list serialised as a JSON string inside resultstr. The TCP/IP
                    // search passes 2000 to GetTCPIPList.
                    case "printer.gettcpiplist":
                        PrinterModel pmGetTCPIP = SendCommandHelper.ConvertDataMethodToPrinterModel(sendCommand.DataMethod, sendCommand.ShouldEncrypt);
                        SATOPrinterAPI.Printer SPAGetTCPIP = PrinterUtil.ConvertToSATOPrinterAPIInstance(pmGetTCPIP);
                        return new JsonResult(new { success = true, resultstr = JsonConvert.SerializeObject(SPAGetTCPIP.GetTCPIPList(2000)) });

                    case "printer.getusblist":
                        PrinterModel pmGetUSB = SendCommandHelper.ConvertDataMethodToPrinterModel(sendCommand.DataMethod, sendCommand.ShouldEncrypt);
                        SATOPrinterAPI.Printer SPAGetUSB = PrinterUtil.ConvertToSATOPrinterAPIInstance(pmGetUSB);
                        return new JsonResult(new { success = true, resultstr = JsonConvert.SerializeObject(SPAGetUSB.GetUSBList()) });

                    // Passes true for the flag that the query cases also pass, and then classifies
                    // the reply as "Success", "Failure" or "Error".
                    case "printer.test":
                        string SendSBPLTestSwitch = "Error";
                        string SendSBPLTestResult = SendCommandHelper.SendCommandPrinterAPI(sendCommand.DataMethod, SentStr, true, ShouldEncrypt, Timeout);
                        switch (SendSBPLTestResult.Length == 1 ? SendSBPLTestResult[0] : '\0')
                        {
                            case '\u0006':
                                SendSBPLTestSwitch = "Success";
                                break;
                            case '\u0015':
                                SendSBPLTestSwitch = "Failure";
                                break;
                        }
                        return new JsonResult(new { success = true, resultstr = SendSBPLTestSwitch });

                    case "printer.send":
                        string SendSBPLSendResultStr = SendCommandHelper.SendCommandPrinterAPI(sendCommand.DataMethod, SentStr, false, ShouldEncrypt, Timeout);
                        return new JsonResult(new { success = true, resultstr = SendSBPLSendResultStr });

                    // The reply is returned Base64-encoded from its UTF-8 bytes. For example, a
                    // reply of "OK" is sent back as "T0s=".
                    case "printer.query":
                        string resultString = "";

                        // Requests whose Source is "UploadFile" go through the _base64 variant of
                        // the sender. Every other source uses the plain one.
                        if (Source == "UploadFile")
                        {
                            resultString = SendCommandHelper.SendCommandPrinterAPI_base64(sendCommand.DataMethod, SentStr, true, ShouldEncrypt, Timeout);
                        }
                        else
                        {
                            resultString = SendCommandHelper.SendCommandPrinterAPI(sendCommand.DataMethod, SentStr, true, ShouldEncrypt, Timeout);
                        }

                        string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(resultString));
                        return new JsonResult(new { success = true, resultstr = base64 });

                    // Any other method name is converted to a PrinterModel and sent with the
                    // PrinterModel overload. The raw reply is returned without encoding.
                    default:
                        PrinterModel pm = SendCommandHelper.ConvertDataMethodToPrinterModel(sendCommand.DataMethod, sendCommand.ShouldEncrypt);
                        string resultTmp = SendCommandHelper.SendCommandPrinterAPI(pm, SentStr, true, Timeout);
                        return new JsonResult(new { success = true, resultstr = resultTmp });
                }
            }
            catch (Exception e)
            {
                // Only e.Message is returned. success=false is the only signal of failure here,
                // since the HTTP status is still 200.
                return new JsonResult(new { success = false, resultstr = e.Message, resulterrcode = "GENERAL_EXCEPTION" });
            }
        }

        /// <summary>
        /// Sends the same Base64 file to the selected Windows printer quantity times and reports
        /// GEN000 or GEN002.
        /// </summary>
        [HttpPost("SendSBPLToPrinterDriver")]
        public AIOT_API_Response SendSBPLToPrinterDriver(Models.Request.SendToPrinterDriver sendToPrinterDriver)
        {
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "SendSBPLToPrinterDriver";
            response.RawRequest = JsonConvert.SerializeObject(sendToPrinterDriver);
            string exception = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: SendSBPLToPrinterDriver");

                // The delay is used only when intervalChecked is set. Otherwise Thread.Sleep(0)
                // just yields between sends.
                int intervalTime = 0;
                if (sendToPrinterDriver.intervalChecked)
                {
                    intervalTime = sendToPrinterDriver.interval;
                }

                // A quantity of zero or less sends nothing and still reports GEN000. The first
                // failed send stops the loop, so earlier copies may already have been printed.
                for (int i = 0; i < sendToPrinterDriver.quantity; i++)
                {
                    AIOTV2.Classes.Utils.PrinterDriverUtil.SendFileToPrinter(sendToPrinterDriver.selectedPrinter, sendToPrinterDriver.fileName, sendToPrinterDriver.base64); 
                    // The pause follows every copy, including the last, and blocks the request
                    // thread. For example, quantity 3 with interval 500 makes three sends and
                    // sleeps 1500 ms in total.
                    Thread.Sleep(intervalTime);
                }

                LoggingUtil.EventLogging("Step", "Completed", "CommonController: SendSBPLToPrinterDriver");
            }
            catch (Exception e)
            {
                response.ResponseCode = "GEN002";
                exception = exception + "Exception Occurred: " + e.Message;
                LoggingUtil.Log("Error", e.ToString(), "SendSBPLToPrinterDriver");
            }

            if (exception == "")
            {
                response.ResponseCode = "GEN000";
            }
            else
            {
                response.ResponseMessage = exception;
            }

            return response;
        }

        /// <summary>
        /// Lists every non-loopback adapter as an InfInfo and gives a broadcast list. error_message
        /// is "" on success and "M1678" on failure.
        /// </summary>
        [HttpPost("GetNetworkInterfaceList")]
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'NetworkInterface.GetAllNetworkInterfaces()' is unsupported on: 'ios', 'maccatalyst', 'tvos'
        public NetworkInterfaceListResponse GetNetworkInterfaceList()
        {
            NetworkInterfaceListResponse response = new NetworkInterfaceListResponse();

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetNetworkInterfaceList");

                // The lists and error_message are set right after the adapters are read. If
                // InfInfo construction throws partway, the lists stay partly filled and the error
                // code is set.
                NetworkInterface[] nicArr = NetworkInterface.GetAllNetworkInterfaces();
                response.infInfoList = new List<InfInfo>();
                response.broadcastList = new ArrayList();
                response.error_message = "";

                foreach (NetworkInterface adapter in nicArr)
                {
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        InfInfo infInfo = new InfInfo(adapter);
                        response.infInfoList.Add(infInfo);
                    }
                }

                // The only broadcast address returned is the limited broadcast address. No
                // per-adapter broadcast address is computed.
                response.broadcastList.Add("255.255.255.255");
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetNetworkInterfaceList");
              
            }
            catch (Exception e)
            {
                response.error_message = "M1678";
                LoggingUtil.Log("Error", e.ToString(), "GetNetworkInterfaceList");
            }

            return response;
        }
#pragma warning restore CA1416

        /// <summary>
        /// Asks the web API at DBWebAPIURL for the user's access rights and returns its JSON as an
        /// AccessRightsResponse.
        /// </summary>
        [HttpPost("GetAccessRightsList")]
        public AccessRightsResponse GetAccessRightsList(User user)
        {
            AccessRightsResponse response = new AccessRightsResponse();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetAccessRightsList");

                string url = appSettings.DBWebAPIURL + "GetAccessRightsList" + "?email=" + Uri.EscapeDataString(user.Email);

                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = WebRequestMethods.Http.Post;
                httpWebRequest.UserAgent = "AIOT Client";
                // The current Windows user's credentials are sent with the request.
                httpWebRequest.UseDefaultCredentials = true;
                httpWebRequest.Accept = "*/*";

                WebResponse webResponse = httpWebRequest.GetResponse();

                using (Stream stream = webResponse.GetResponseStream() ?? Stream.Null)
                {
                    using (StreamReader readStream = new StreamReader(stream))
                    {
                        string result = readStream.ReadToEnd();
                        // The deserialised object replaces the local response entirely, and
                        // error_message is then cleared. Any failure in the request or parsing is
                        // reported as "Error: " followed by the message.
                        response = JsonConvert.DeserializeObject<AccessRightsResponse>(result);
                        response.error_message = "";
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetAccessRightsList");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "GetAccessRightsList");
                response.error_message = "Error: " + e.Message;
            }
            return response;
        }

        /// <summary>
        /// Windows only. Starts the named Windows service if it is stopped or paused, and returns
        /// "success", or the full exception text on failure.
        /// </summary>
        [SupportedOSPlatform("windows")]
        [HttpPost("CheckWebService")]
        public string CheckWebService()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CheckWebService");
                string serviceName = "AIOTv2WindowsService";
                ServiceController sc = new ServiceController(serviceName);
                // Only Stopped and Paused trigger a start. Running or pending states return
                // "success" without waiting.
                if (sc.Status.Equals(ServiceControllerStatus.Stopped) || sc.Status.Equals(ServiceControllerStatus.Paused))
                {
                    sc.Start();
                    // WaitForStatus throws a timeout exception if the service is not running
                    // within 5 seconds, and the catch then returns the exception text as the
                    // result.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5));
                }
                LoggingUtil.EventLogging("Step", "Completed", "CheckWebService");
                return "success";
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "CheckWebService");
                return e.ToString();
            }
        }

        /// <summary>
        /// Converts a value to dots and then to the requested unit, returning the result as text in
        /// ResponseMessage with GEN000, or GEN002 with the exception message.
        /// </summary>
        [HttpPost("UnitConverter")]
        public AIOT_API_Response UnitConverter([FromBody] Models.Request.UnitConvert unitConvert)
        {
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "UnitConverter";
            response.RawRequest = JsonConvert.SerializeObject(unitConvert);
            string exception = "";
            string result = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: UnitConverter");

                // Every target unit is derived from this dot count, so the source unit is handled
                // only inside CommonUtil.GetDots.
                double dots = CommonUtil.GetDots(unitConvert);

                if (unitConvert.toUnit == "dot")
                {
                    // The cast truncates toward zero. For example, 12.7 dots gives "12" and -3.9
                    // gives "-3".
                    result = ((int)dots).ToString();
                }
                else if (unitConvert.toUnit == "mm")
                {
                    // The mm, cm and inch results pass through decimal before being formatted as
                    // text.
                    result = (Convert.ToDecimal(CommonUtil.GetMM(dots, unitConvert))).ToString();
                }
                else if (unitConvert.toUnit == "cm")
                {
                    result = (Convert.ToDecimal(CommonUtil.GetCM(dots, unitConvert))).ToString();
                }
                else if (unitConvert.toUnit == "inch")
                {
                    result = (Convert.ToDecimal(CommonUtil.GetInch(dots, unitConvert))).ToString();
                }
                else
                {
                    // Any toUnit other than "dot", "mm", "cm" or "inch", including null, gives the
                    // hex form.
                    result = CommonUtil.GetHex(dots);
                }

                LoggingUtil.EventLogging("Step", "Completed", "CommonController: UnitConverter");
            }
            catch (Exception e)
            {
                response.ResponseCode = "GEN002";
                exception = exception + "Exception Occurred: " + e.Message;
                LoggingUtil.Log("Error", e.ToString(), "UnitConverter");
            }

            // ResponseMessage carries the converted value on success and the exception text on
            // failure.
            if (exception == "")
            {
                response.ResponseCode = "GEN000";
                response.ResponseMessage = result;
            }
            else
            {
                response.ResponseMessage = exception;
            }

            return response;
        }

        /// <summary>
        /// Returns the installed Windows printers whose driver name contains the keyword.
        /// error_message is "" on success and "M1672" on failure.
        /// </summary>
        [HttpPost("GetPrinterDriverList")]
#pragma warning disable CA1416
        public Win32PrinterResponse GetPrinterDriverList()
        {
            Win32PrinterResponse response = new Win32PrinterResponse();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetPrinterDriverList");

                List<Win32_Printer> allPrinterDriverList = Win32_Printer.GetList();
                // Driver names are lower-cased before the check, so the match ignores case.
                string keyWords = "sato";
                response.driverList = new List<PrinterDriver>();
                response.error_message = "";
                foreach (Win32_Printer driver in allPrinterDriverList)
                {
                    if (driver.DriverName.ToLower().Contains(keyWords))
                    {
                        PrinterDriver printerDriver = new PrinterDriver();
                        printerDriver.DeviceID = driver.DeviceID;
                        printerDriver.DriverName = driver.DriverName;
                        //For driver name in SATO, device name and driver name are same.
                        //Cannot get printer model name throughput WMI information
                        if (driver.DriverName.Equals(driver.DeviceID))
                        {
                            // When the device ID equals the driver name, the display name is the
                            // plain name. Otherwise it is "DeviceID (DriverName)", for example
                            // "Label 1 (Model X)".
                            printerDriver.DisplayName = driver.DriverName;
                        }
                        else
                        {
                            printerDriver.DisplayName = driver.DeviceID + " (" + driver.DriverName + ")";
                        }
                        response.driverList.Add(printerDriver);
                    }
                }
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetPrinterDriverList");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "GetPrinterDriverList");
                response.error_message = "M1672";
            }
            return response;
        }
#pragma warning restore CA1416

        /// <summary>
        /// Checks whether the given address belongs to the printer's wired or wireless interface.
        /// On a match it returns that interface's IPv4 and MAC in ResponseObj and puts "GEN000" in
        /// ResponseMessage, not in ResponseCode.
        /// </summary>
        [HttpPost("GetPrinterAddressInfo")]
        public AIOT_API_Response GetPrinterAddressInfo(CommonSendCommand printer)
        {
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "GetAddressInfo";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetPrinterAddressInfo");
                string iPAddress = printer.PrinterModel.ipaddress;
                // A null series becomes "", so the model checks below behave as for a model that
                // is not excluded.
                string? printerModel = printer.PrinterModel.series ?? "";

                // check if the ip address is valid
                if (!IPAddress.TryParse(iPAddress, out _))
                {
                    // Runs only when the text is not a literal IP address. The first address from
                    // DNS is used, and on success it replaces ipaddress both in the request model
                    // and in the local value used for matching.
                    IPHostEntry resolvedDNSList = Dns.GetHostEntry(iPAddress);
                    IPAddress? iPAddr = resolvedDNSList.AddressList.FirstOrDefault();
                    if (iPAddr == null)
                    {
                        response.ResponseMessage = "Unable to resolve hostname to an IP address.";
                        LoggingUtil.EventLogging("Step", "In Progress, Unable to resolve hostname to an IP address.", "CommonController: GetPrinterAddressInfo");
                    }
                    else
                    {
                        // Later commands go to this resolved address, and the match checks compare
                        // against it rather than the hostname.
                        printer.PrinterModel.ipaddress = iPAddr.ToString();
                        iPAddress = iPAddr.ToString();
                        LoggingUtil.EventLogging("Step", "In Progress, Resolve hostname to an IP address.", "CommonController: GetPrinterAddressInfo");
                    }
                }

                // Set when the wired check cannot or did not match, so that the wireless query is
                // tried next.
                bool lanOnly = false;

                // Each command is framed by control characters. IL replies are read for LAN fields
                // and IW replies for WLAN fields below.
                string ILCommand = "\x12PB,IL\x04";
                string IWCommand = "\x12PB,IW\x04";

                // The IL query is always sent, with 1500 passed as the timeout, even for the
                // models that skip the wired check.
                string responseIL = SendCommandHelper.SendCommandPrinterAPI(printer.PrinterModel, ILCommand, true, 1500);
                string responseIW = "";

                // tagging 2.26.0 - added other models (PW208NX, PW208mNX) that do not support /x12PB,IW
                if (!printerModel.Contains("PW4NX", StringComparison.OrdinalIgnoreCase) &&
                    !printerModel.Contains("PW208NX", StringComparison.OrdinalIgnoreCase) &&
                    !printerModel.Contains("PW208mNX", StringComparison.OrdinalIgnoreCase))
                {
                    // Models whose series contains PW4NX, PW208NX or PW208mNX, compared
                    // case-insensitively, skip the wired check and go straight to the wireless
                    // one.
                    if (responseIL != null)
                    {
                        LoggingUtil.Log("RawRequest", ILCommand, "CommonController: GetPrinterAddressInfo, success obtaining interface information");

                        string ip, mac;
                        // EP18-CXP replies use the field names IP and HWADDRESS. All other models
                        // use IPv4_ADDRESS_LAN and MACADDRESS.
                        switch (printerModel.ToUpper())
                        {
                            case string s when s.Contains("EP18-CXP"):
                                ip = CommandUtil.GetFieldValueFromSBPL(responseIL, "IP");
                                mac = CommandUtil.GetFieldValueFromSBPL(responseIL, "HWADDRESS");
                                break;
                            default:
                                ip = CommandUtil.GetFieldValueFromSBPL(responseIL, "IPv4_ADDRESS_LAN");
                                mac = CommandUtil.GetFieldValueFromSBPL(responseIL, "MACADDRESS");
                                break;
                        }

                        if (ip.Equals(iPAddress, StringComparison.OrdinalIgnoreCase))
                        {
                            response.ResponseObj = new Dictionary<string, string>()
                            {
                                { "IPv4_ADDRESS", ip },
                                { "MACADDRESS", mac}
                            };
                            // Success is signalled through ResponseMessage, which the final check
                            // below also reads.
                            response.ResponseMessage = "GEN000";
                            LoggingUtil.EventLogging("Step", "In Progress, interface is matched", "CommonController: GetPrinterAddressInfo");
                        }
                        else
                        {
                            // The wired address did not match, so the wireless interface is
                            // checked next.
                            lanOnly = true;
                            LoggingUtil.EventLogging("Step", "In Progress, IL: IP Address is not matched", "CommonController: GetPrinterAddressInfo");
                        }
                    }
                    else
                    {
                        LoggingUtil.Log("RawRequest", ILCommand, "CommonController: GetPrinterAddressInfo, response is empty");
                    }
                }
                else
                {
                    // The excluded models have no wired check, so the wireless query is used
                    // directly.
                    lanOnly = true;
                }

                // Reached after a wired mismatch or for the excluded models. A wired match leaves
                // the flag false and skips this block.
                if (lanOnly)
                {
                    // tagging 2.26.0: if LAN is not present, wlan will be used.
                    responseIW = SendCommandHelper.SendCommandPrinterAPI(printer.PrinterModel, IWCommand, true, 1500);
                    if (responseIW != null)
                    {
                        LoggingUtil.Log("RawRequest", IWCommand, "CommonController: GetPrinterAddressInfo, success obtaining interface information");

                        // The wireless reply is read for IPv4_ADDRESS_WLAN and MACADDRESS and
                        // checked against the requested address the same way as the wired one.
                        string ipWLAN = CommandUtil.GetFieldValueFromSBPL(responseIW, "IPv4_ADDRESS_WLAN");
                        string macWLAN = CommandUtil.GetFieldValueFromSBPL(responseIW, "MACADDRESS");
                        // On a mismatch ResponseObj stays unset and ResponseMessage is left empty,
                        // which tells the caller that neither interface holds the address.
                        if (ipWLAN.Equals(iPAddress, StringComparison.OrdinalIgnoreCase))
                        {
                            response.ResponseObj = new Dictionary<string, string>()
                            {
                                { "IPv4_ADDRESS", ipWLAN },
                                { "MACADDRESS", macWLAN}
                            };
                            response.ResponseMessage = "GEN000";
                            LoggingUtil.EventLogging("Step", "In Progress, interface is matched", "CommonController: GetPrinterAddressInfo");
                        }
                        else
                        {
                            // tagging 2.26.0: if WLAN information is not matched then the IP Address provided is not valid.
                            lanOnly = true; // so that the log indicates that there's no match in any of the IP interfaces
                            LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetPrinterAddressInfo, IW: IP Address is not matched");
                        }
                    }
                    else
                    {
                        LoggingUtil.Log("RawRequest", IWCommand, "CommonController: GetPrinterAddressInfo, response is empty");
                    }
                }

                // The final "Completed" step is logged only after a match on either interface.
                if (response.ResponseMessage == "GEN000")
                {
                    LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetPrinterAddressInfo");
                }
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "GetAddressInfo");
                // Every exception, whether from DNS or from the printer exchange, is reported with
                // the same hostname-resolution message.
                response.ResponseMessage = "Unable to resolve hostname to an IP address.";
            }

            return response;
        }

        // tagging 2.25.0: Hostname Resolution - API to resolve hostnames to IP address.            
        [HttpPost("GetPrinterHostname")]
        public AIOT_API_Response GetPrinterHostname(CommonSendCommand printer)
        {
            // Returns a hostname in ResponseMessage only when reverse DNS gives a name and the
            // printer reached through that name reports the same model as the one at the IP. In
            // every other case ResponseMessage is left unset.
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "GetPrinterHostname";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetPrinterHostname");
                string iPAddress = printer.PrinterModel.ipaddress;

                // resolve the ip address to hostname
                IPHostEntry resolvedIPList = Dns.GetHostEntry(iPAddress);
                // Dns.GetHostEntry on an IP string does a reverse lookup. HostName is the name the
                // code later tries to reach the printer through.
                string? hostName = resolvedIPList.HostName;

                if (hostName != null)
                {
                    // tagging 2.27.0: check if the hostname printer model matches the IP address printer model using the DC + PC command. 
                    LoggingUtil.EventLogging("Step", "In Progress, success get hostname", "CommonController: GetPrinterHostname");
                    // The PG query goes to the original IP first, before ipaddress is replaced
                    // below, and its reply decides which model query to use.
                    string pgResponse = SendCommandHelper.SendCommandPrinterAPI(printer.PrinterModel, "\u0012PG", true, 1500);
                    var (pgSuccess, pgFieldsVal) = PrinterUtil.ProcessPGData(pgResponse);
                    // If the PG reply cannot be processed, the method returns at once with no
                    // message and without the "Completed" log.
                    if(!pgSuccess)
                    {
                        LoggingUtil.EventLogging("Step", "In Progress, failed to process PG data", "CommonController: GetPrinterHostname");
                        return response;
                    }

                    string getPrinterCommand = "";
                    // A printer that CheckIfPrinterIsUsingRED reports on is queried with DU. Every
                    // other printer is queried with PC.
                    PrinterStatus printerStatus = PrinterUtil.GetPrinterStatusFromPGData(pgFieldsVal);
                    if (PrinterUtil.CheckIfPrinterIsUsingRED(printerStatus))
                    {
                        getPrinterCommand = "\u0012DU";
                    }
                    else
                    {
                        getPrinterCommand = "\u0012PC";
                    }

                    // This changes the caller's model object, so the next command is sent to the
                    // hostname rather than the IP.
                    printer.PrinterModel.ipaddress = hostName;

                    // An empty reply means the printer did not answer through the hostname, so no
                    // hostname is returned.
                    string newPrinterResponse = SendCommandHelper.SendCommandPrinterAPI(printer.PrinterModel, getPrinterCommand, true, 1500);
                    if (newPrinterResponse != "")
                    {
                        LoggingUtil.EventLogging("Step", "In Progress, success get printer response", "CommonController: GetPrinterHostname");
                        // printer responded with a PC/DU command. Check the printer model if it matches with the IP address printer
                        string printerModel = CommandUtil.GetFieldValueFromSBPL(newPrinterResponse, "MODEL");
                        // The MODEL field from the hostname reply must equal printername, ignoring
                        // case. Only then is the hostname confirmed as the same printer.
                        if (printerModel.Equals(printer.PrinterModel.printername, StringComparison.OrdinalIgnoreCase))
                        {
                            LoggingUtil.EventLogging("Step", "In Progress, hostname reply DC2+PC matches the IP address printer model", "CommonController: GetPrinterHostname");
                            // Only this line puts the hostname in the response.
                            response.ResponseMessage = hostName;
                        }
                        else
                        {
                            LoggingUtil.EventLogging("Step", "In Progress, hostname reply DC2+PC not matches the IP address printer model", "CommonController: GetPrinterHostname");
                        }
                    }
                    else
                    {
                        LoggingUtil.EventLogging("Step", "In Progress, printer no response", "CommonController: GetPrinterHostname");
                    }
                }
                else
                {
                    LoggingUtil.EventLogging("Step", "In Progress, no hostname", "CommonController: GetPrinterHostname");
                }
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetPrinterHostname");
            }
            catch(Exception e) 
            { 
                LoggingUtil.Log("Error", e.ToString(), "GetPrinterHostname");
                response.ResponseMessage = "Unable to resolve hostname";
            }
            return response;
        }

        // tagging 2.27.0. Default country/abbr pairs based on RegionAndLanguageHelper
        [HttpPost("GetMachineCountry")]
        public AIOT_API_Response GetMachineCountry()
        {
            // Returns the machine's location abbreviation from RegionAndLanguageHelper in
            // ResponseMessage. ResponseCode is never set, and a failure is only logged.
            AIOT_API_Response response = new AIOT_API_Response() { APIName = "GetMachineCountry" };
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetMachineCountry");
                string? countryId = RegionAndLanguageHelper.GetMachineCurrentLocationAbbr();
                response.ResponseMessage = countryId;
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetMachineCountry");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "GetMachineCountry");
            }
            return response;
        }

        /// <summary>
        /// value is a base file name and value2 selects the kind of file. The response is GEN000 if
        /// the file exists, FMF004 if it does not, and GEN002 on an exception.
        /// </summary>
        [HttpPost("CheckFileExistence")]
        public AIOT_API_Response CheckFileExistence(GenericValue fileInfo)
        {
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "CheckFileExistence";

            string exception = "";
            string fileDir = "";
            string filePath = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UploadGraphicsController: CheckFileExistence");
                // "graphic" looks for value + ".DLF" in the graphic profile folder, and "font"
                // looks for value + ".DFF" in the font folder. For example, value "LOGO" with
                // "graphic" checks GRAPHIC_PROFILE_PATH\LOGO.DLF.
                if (fileInfo.value2 == "graphic")
                {
                    fileDir = FilePathConstant.GRAPHIC_PROFILE_PATH;
                    filePath = Path.Combine(fileDir, fileInfo.value + ".DLF");
                }
                else if (fileInfo.value2 == "font")
                {
                    fileDir = FilePathConstant.FONT_PROFILE_PATH;
                    filePath = Path.Combine(fileDir, fileInfo.value + ".DFF");
                }

                // For any other value2 the path stays "". File.Exists returns false for that, so
                // the result is FMF004.
                if (System.IO.File.Exists(filePath))
                {
                    response.ResponseCode = "GEN000";
                    response.ResponseMessage = "File exists.";
                } else{
                    response.ResponseCode = "FMF004";
                    response.ResponseMessage = "File does not exist.";
                }

                LoggingUtil.EventLogging("Step", "Completed", "UploadGraphicsController: CheckFileExistence");
            }
            catch (Exception e)
            {
                response.ResponseCode = "GEN002";
                exception = exception + "Exception Occurred: " + e.Message;
                response.ResponseMessage = exception;
                LoggingUtil.Log("Error", e.ToString(), "CheckFileExistence");
            }

            return response;
        }

        /// <summary>
        /// value is the path to reveal and value2 is a folder type for GetDefaultPath. It reports
        /// GEN000 or GEN002.
        /// </summary>
        [HttpPost("LaunchFileExplorer")]
        public AIOT_API_Response LaunchFileExplorer(GenericValue request)
        {
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "LaunchFileExplorer";
            string exception = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: LaunchFileExplorer");

                // tagging 23.15.0 offline update --> If argument value is empty, then use the default profile path
                if (request.value == "")
                {
                    // An empty path is replaced by the default folder for value2. An unknown
                    // value2 gives "" again.
                    request.value = GetDefaultPath(request.value2);
                }

                // tagging 2.29.0 - offline update --> Check firt if Profiles directory exist and create the directory if it doesn't exist
                // for firmware and resources
                if (request.value2 != "" && !Directory.Exists(request.value))
                {
                    // The folder is created only when a folder type was given and the path does
                    // not exist yet, so revealing a default profile folder works on first use.
                    Directory.CreateDirectory(request.value);
                    LoggingUtil.EventLogging("Step", "Create Profiles folder", "CommonController: LaunchFileExplorer");
                }

                // Outside Electron nothing is opened, yet the call still reports GEN000.
                if (HybridSupport.IsElectronActive)
                {
                    // The returned task is not awaited, so an error from the shell call is not
                    // caught here, and the response can be sent before the folder is shown.
                    Electron.Shell.ShowItemInFolderAsync(request.value);
                    // Only the masked form of the path is written to the log.
                    string maskedPath = LoggingUtil.MaskPathForLog(request.value);
                    LoggingUtil.EventLogging("Step", $"Launched file explorer: {maskedPath}", "CommonController: LaunchFileExplorer");
                }

                LoggingUtil.EventLogging("Step", "Completed", "CommonController: LaunchFileExplorer");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "CommonController: LaunchFileExplorer");
                response.ResponseCode = "GEN002";
                exception = exception + "Exception Occurred: " + e.Message;
            }

            if (exception == "")
            {
                response.ResponseCode = "GEN000";
            }
            else
            {
                response.ResponseMessage = exception;
            }

            return response;
        }

        /// <summary>
        /// Returns the default folder for value2 in ResponseMessage, creating the folder first if
        /// it is missing. It reports GEN000 or GEN002.
        /// </summary>
        [HttpPost("GetDefaultProfilesPath")]
        public AIOT_API_Response GetDefaultProfilesPath(GenericValue request)
        {
            AIOT_API_Response response = new AIOT_API_Response();
            response.APIName = "GetDefaultProfilesPath";
            string exception = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommonController: GetDefaultProfilesPath");

                // The request's value is ignored and overwritten, so only value2 affects the
                // result.
                request.value = GetDefaultPath(request.value2);

                // tagging 2.29.0 - offline update --> Check firt if Profiles directory exist and create the directory if it doesn't exist
                // for graphics and fonts
                if (!Directory.Exists(request.value))
                {
                    // An unrecognised value2 gives "", which Directory.CreateDirectory rejects
                    // with an exception, so the action then reports GEN002.
                    Directory.CreateDirectory(request.value);
                    LoggingUtil.EventLogging("Step", "Create Profiles folder", "CommonController: GetDefaultProfilesPath");
                }

                // On success ResponseMessage holds the path. On failure it is overwritten with the
                // exception text below.
                response.ResponseMessage = request.value;
                string maskedPath = LoggingUtil.MaskPathForLog(request.value);
                LoggingUtil.EventLogging("Step", $"Get default path: {maskedPath}", "CommonController: GetDefaultProfilesPath");
                LoggingUtil.EventLogging("Step", "Completed", "CommonController: GetDefaultProfilesPath");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "CommonController: GetDefaultProfilesPath");
                response.ResponseCode = "GEN002";
                exception = exception + "Exception Occurred: " + e.Message;
            }

            if (exception == "")
            {
                response.ResponseCode = "GEN000";
            }
            else
            {
                response.ResponseMessage = exception;
            }

            return response;
        }
        /// <summary>
        /// Maps "GraphicProfileDir" and "FontProfileDir" to their profile paths from
        /// FilePathConstant. The match is case-sensitive.
        /// </summary>
        private string GetDefaultPath(string DirType)
        {
            string path = "";
            // Empty, null and unknown folder types all give "". LaunchFileExplorer and
            // GetDefaultProfilesPath each handle that empty result differently.
            if (DirType != "")
            {
                switch (DirType)
                {
                    case "GraphicProfileDir":
                        path = FilePathConstant.GRAPHIC_PROFILE_PATH;
                        break;
                    case "FontProfileDir":
                        path = FilePathConstant.FONT_PROFILE_PATH;
                        break;
                    default:
                        break;
                }
            }

            return path;
        }
    }
}
