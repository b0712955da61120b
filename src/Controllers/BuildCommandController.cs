/*
 * Exposes HTTP endpoints that build printer command text or bytes, send commands or local files to
 * a printer, and install package files on it. Configuration commands share one layout, built by
 * BuildConfigCommand: an identifier, the ASCII byte length of the settings text, then the text,
 * optionally wrapped in a header of control character 0x12, "PA" and the byte length of everything
 * after it. Package installs hash the file with MD5 and, when an internet connection is detected,
 * compare it with a hash fetched from a web API. They then send a header of 0x12, "DA", the file
 * name and the length, followed by the raw file bytes, through one of the uploadPackage helpers.
 * Most endpoints log Started/Completed events, catch exceptions, and report failure through a
 * response code, an empty result or a 500 status instead of throwing.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Helper.Command;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Extensions.Configuration.UserSecrets;
using Newtonsoft.Json;
using SATOPrinterAPI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class BuildCommandController : ControllerBase
    {
        /// <summary>
        /// Settings for the controller. The empty instance created here is replaced in the
        /// constructor, and only DBWebAPIURL is read, by InstallPackage, to build the MD5 lookup
        /// URL.
        /// </summary>
        private readonly AppSettings appSettings = new AppSettings();

        public BuildCommandController()
        {
            // Replaces the empty default with the settings ConfigurationHelper exposes. ASP.NET
            // Core creates a controller for each request, so this runs on every request.
            appSettings = ConfigurationHelper.AppSettings;
        }

        /// <summary>
        /// Reads the local file named by filePath.value. On success it returns GEN000 with the
        /// file's text, after CommandHelper.ControlCharConvert, in ResponseMessage and the file
        /// size in bytes, as a string, in ReservedField1. A missing file returns FMF004 at once; an
        /// exception returns GEN002 with "Exception Occurred: " plus its message. Without
        /// [FromBody], the ApiController attribute still binds this complex parameter from the
        /// request body.
        /// </summary>
        [HttpPost("GetSBPLFileInfo")]
        public AIOT_API_Response GetSBPLFileInfo(GenericValue filePath)
        {
            AIOT_API_Response apiResponse = new AIOT_API_Response();
            apiResponse.APIName = nameof(GetSBPLFileInfo);
            apiResponse.RawRequest = JsonConvert.SerializeObject(filePath);

            // Stays empty on success. The check after the try tests this value, not the response
            // code, to decide whether to fill the content fields or the error message.
            string errorMessage = "";
            string fileContent = "";
            string fileSize = "";
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step, 
                    EValueType.Started,
                    $"BuildCommandController: {nameof(GetSBPLFileInfo)}");

                // File.Exists returns false for a null or empty path as well as for an absent
                // file, so a request without a value also ends here with FMF004.
                if (!System.IO.File.Exists(filePath.value))
                {
                    apiResponse.ResponseCode = "FMF004";
                    apiResponse.ResponseMessage = "File is not found in the local drive";
                    return apiResponse; 
                }
                
                // The last argument lets StreamReader switch encodings when the file starts with a
                // byte order mark. Otherwise the bytes are decoded with the encoding CommonUtil
                // returns for 1252.
                using (StreamReader reader = new StreamReader(filePath.value, CommonUtil.GetCustomEncoding(1252), true))
                {
                    fileContent = reader.ReadToEnd();
                }

                // Trims any leading U+FEFF characters the decoded text still carries, so they
                // reach neither ControlCharConvert nor the caller.
                fileContent = fileContent.TrimStart('\uFEFF'); // Remove Byte Order Mark if exists
                fileContent = CommandHelper.ControlCharConvert(fileContent);
                FileInfo fileInfo = new FileInfo(filePath.value);
                // This is the size on disk in bytes, which can differ from fileContent.Length
                // after decoding and control-character conversion.
                fileSize = fileInfo.Length.ToString();

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(GetSBPLFileInfo)}");
            }
            catch (Exception ex)
            {
                apiResponse.ResponseCode = "GEN002";
                errorMessage = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log(
                   ELogLevelType.Error,
                   ex.ToString(), nameof(GetSBPLFileInfo)
                   );

            }

            // GEN002 was already set in the catch, so the failure branch only fills in the
            // message.
            if (errorMessage == "")
            {
                apiResponse.ResponseCode = "GEN000";
                apiResponse.ResponseMessage = fileContent;
                apiResponse.ReservedField1 = fileSize;
            }
            else
            {
                apiResponse.ResponseMessage = errorMessage;
            }

            return apiResponse;
        }

        /// <summary>
        /// Runs the request's command text through CommandHelper.ControlCharConvert and returns it
        /// in ResponseMessage with GEN000. On an exception, ResponseMessage holds the bare
        /// exception message and the code is GEN002.
        /// </summary>
        [HttpPost("ConvertUnicodeToControlCode")]
        public AIOT_API_Response ConvertUnicodeToControlCode([FromBody] CommonSendCommand commonSendCommand)
        {
            AIOT_API_Response apiResponse = new AIOT_API_Response();
            apiResponse.APIName = nameof(ConvertUnicodeToControlCode);
            apiResponse.RawRequest = JsonConvert.SerializeObject(commonSendCommand);
            string responseMessage = "";
           
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(ConvertUnicodeToControlCode)}");

                // Overwrites the request object's own command field. RawRequest was serialized
                // above, so it still records the text as received.
                commonSendCommand.command = CommandHelper.ControlCharConvert(commonSendCommand.command);
                
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(ConvertUnicodeToControlCode)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(ConvertUnicodeToControlCode));
                apiResponse.ResponseCode = "GEN002";
                responseMessage = ex.Message;
            }

            if (responseMessage == "")
            {
                apiResponse.ResponseCode = "GEN000";
                apiResponse.ResponseMessage = commonSendCommand.command;
            }
            else
            {
                apiResponse.ResponseMessage = responseMessage;
            }

            return apiResponse;
        }

        /// <summary>
        /// Thin wrapper around SendQueryBizLogic. It returns GEN000 with the printer's converted
        /// reply, which is empty in "send" mode, or GEN002 with the exception message.
        /// </summary>
        [HttpPost("SendQueryCommand")]
        public AIOT_API_Response SendQueryCommand([FromBody] CommonSendCommand commonSendCommand)
        {
            AIOT_API_Response apiResponse = new AIOT_API_Response();
            apiResponse.APIName = nameof(SendQueryCommand);
            apiResponse.RawRequest = JsonConvert.SerializeObject(commonSendCommand);
            string errorMessage = "";
            string responseMessage = "";
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(SendQueryCommand)}");

                responseMessage = SendQueryBizLogic(commonSendCommand);

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(SendQueryCommand)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(SendQueryCommand));
                apiResponse.ResponseCode = "GEN002";
                errorMessage = ex.Message;
            }

            if (errorMessage == "")
            {
                apiResponse.ResponseCode = "GEN000";
                apiResponse.ResponseMessage = responseMessage;
            }
            else
            {
                apiResponse.ResponseMessage = errorMessage;
            }

            return apiResponse;

        }

        /// <summary>
        /// Sends either the command text or, when that is empty, the bytes of the local file at
        /// param2 to the printer described by PrinterModel. param1 selects the mode: "send" ignores
        /// the return value of SendCommand, "query" passes true as its third argument, and any
        /// other value passes false but still returns the converted reply. Exceptions, including a
        /// missing file, propagate to the caller, which turns them into GEN002.
        /// </summary>
        public static string SendQueryBizLogic(CommonSendCommand commonSendCommand)
        {
            byte[]? fileBytes = null;
            byte[]? commandBytes = null;
            var recvOption = commonSendCommand.param1;
            var filePath = commonSendCommand.param2;
            string queryResult = "";
            var commandTimeout = 2500;
            
            if (!string.IsNullOrEmpty(commonSendCommand.command))
            {
                // Typed command text first goes through ControlCharReplace; then bare line feeds
                // are turned into Environment.NewLine below.
                commonSendCommand.command =
                    CommandHelper.ControlCharReplace(commonSendCommand.command);
                // The lookbehind (?<!\r) skips any \n already preceded by \r, so existing CRLF
                // pairs are not doubled. Where NewLine is CRLF, "A\nB\r\nC" becomes "A\r\nB\r\nC";
                // where NewLine is "\n", the text is left unchanged.
                commonSendCommand.command = System.Text.RegularExpressions.Regex.Replace(
                    commonSendCommand
                    .command, "(?<!\r)\n", Environment.NewLine);//Convert LF to CRLF
                Encoding enc = CommonUtil.GetCustomEncoding(1252);
                // The timeout comes from the encoded byte count, not the string length, through
                // CommandUtil.GetCommandTimeout.
                commandBytes = enc.GetBytes(commonSendCommand.command);
                commandTimeout = CommandUtil.GetCommandTimeout(commandBytes.Length);
            }

            // Re-tests the command after the replacements above, so the file path is used whenever
            // the command is null or empty at this point.
            if(string.IsNullOrEmpty(commonSendCommand.command))
            {
                // File.Exists(null) returns false, so an absent param2 also raises this exception.
                // File bytes are sent as read, without the control-character or line-ending
                // conversion applied to typed commands.
                if (!System.IO.File.Exists(filePath))
                {
                    throw new Exception($"File {filePath} is not found in the local storage.");
                }

                fileBytes = System.IO.File.ReadAllBytes(filePath);
                commandTimeout = CommandUtil.GetCommandTimeout(fileBytes.Length);

            }


            SATOPrinterAPI.Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(commonSendCommand.PrinterModel);
            // In either branch the timeout is derived from the length of the payload that is
            // actually sent.
            printer.SetTimeout(commandTimeout);

            // In "send" mode queryResult stays empty, so the caller gets an empty ResponseMessage
            // with GEN000.
            if (recvOption == "send")
            {
                _ = SendCommandHelper.SendCommand(
                    printer,
                    !string.IsNullOrEmpty(commonSendCommand.command) ? commandBytes : fileBytes,
                    false,
                    commonSendCommand.PrinterModel.tcpEncryption
                    );

            }
            else
            {
                // Only "query" passes true here. Any other mode besides "send" passes false, yet
                // its return value is still converted and returned.
                queryResult = SendCommandHelper.SendCommand(
                    printer,
                    !string.IsNullOrEmpty(commonSendCommand.command) ? commandBytes : fileBytes,
                    recvOption == "query",
                    commonSendCommand.PrinterModel.tcpEncryption
                    );
                // Applies the same ControlCharConvert used on file text and commands to the
                // printer's reply before returning it.
                queryResult = CommandHelper.ControlCharConvert(queryResult);
            }
  
            return queryResult;
        }

        /// <summary>
        /// Builds a PA command from the name/value pairs, adding an ACTIVATENET: line after each
        /// pair, and returns it as text. Any exception is logged and yields an empty string; this
        /// includes an empty configValues array, where indexing [0] throws.
        /// </summary>
        [HttpPost("GetNexusNetworkCommand")]
        public string GetNexusNetworkCommand([FromBody] ConfigValue configValue)
        {
            string networkCommand;

            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(GetNexusNetworkCommand)}");

                // Each entry becomes "name:value" + NewLine + "ACTIVATENET:" + NewLine, and Join
                // adds one more NewLine between entries. With CRLF, two entries give
                // "a:1\r\nACTIVATENET:\r\n\r\nb:2\r\nACTIVATENET:\r\n". Only the first entry's
                // identifier is used below.
                var settings = string.Join(Environment.NewLine, configValue.configValues.Select(c => $"{c.name}:{c.value}{Environment.NewLine}ACTIVATENET:{Environment.NewLine}"));
                // ASCII encoding writes one byte per character, substituting '?' for anything
                // outside ASCII, so this length field equals the character count of the settings
                // text.
                var secondCMD = $"{configValue.configValues[0].identifier},{System.Text.Encoding.ASCII.GetBytes(settings).Length},{settings}";
                // "\x0012" is one control character; the four-digit escape ends before "PA". It is
                // followed by "PA," and the byte length of everything after the next comma.
                networkCommand = $"\x0012PA,{System.Text.Encoding.ASCII.GetBytes(secondCMD).Length},{secondCMD}";

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(GetNexusNetworkCommand)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(GetNexusNetworkCommand)
                    );
                networkCommand = string.Empty;
            }

            return networkCommand;
        }

        /// <summary>
        /// Follows the same steps as BuildSingleCommand. It joins every entry as "name:value" plus
        /// NewLine, takes the identifier of the first entry, and wraps the text with
        /// BuildConfigCommand in a PA header. An empty array or any other exception is logged under
        /// BuildSingleCommand's name and yields an empty string.
        /// </summary>
        public static string BuildNexusNetworkCommand(ConfigValue configValue)
        {
            StringBuilder commandStr = new StringBuilder();
            string settingtmp = "";
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(BuildSingleCommand)}");

                for (int configidx = 0; configidx < configValue.configValues.Length; configidx++)
                {
                    // Calling ToString on a null value throws, and the catch then returns the
                    // empty builder contents.
                    settingtmp += configValue.configValues[configidx].name + ":" +
                                                        configValue.configValues[configidx].value.ToString() + Environment.NewLine;
                }

                
                commandStr.Append(BuildConfigCommand(settingtmp, configValue.configValues[0].identifier, true));
              
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(BuildSingleCommand)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(BuildSingleCommand)
                    );
            }

            return commandStr.ToString();
        }
        /// <summary>
        /// The braces make GetSingleCommand a route parameter, not a literal segment. This action
        /// therefore answers a POST to api/BuildCommand/ followed by any single segment that a
        /// literal route of this controller does not claim first, and hands the body to
        /// BuildSingleCommand.
        /// </summary>
        [HttpPost("{GetSingleCommand}")]
        public string GetSingleCommand([FromBody] ConfigValue configValue)
        {
            return BuildSingleCommand(configValue);
        }

        /// <summary>
        /// Example: entries {A, 1, identifier X} and {B, 2}. With CRLF the settings text is
        /// "A:1\r\nB:2\r\n" (10 bytes), and the result is "\x12PA,15,X,10,A:1\r\nB:2\r\n", where 15
        /// counts "X,10," plus the 10 settings bytes. An empty array throws at configValues[0], and
        /// the method returns an empty string.
        /// </summary>
        public static string BuildSingleCommand(ConfigValue configValue)
        {
            StringBuilder commandStr = new StringBuilder();
            string settingtmp = "";
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(BuildSingleCommand)}");
                
                for (int configidx = 0; configidx < configValue.configValues.Length; configidx++)
                {
                    settingtmp += configValue.configValues[configidx].name + ":" +
                                                        configValue.configValues[configidx].value.ToString() + Environment.NewLine;
                }

                // Entries whose identifier differs from the first are still folded into this one
                // command under the first identifier. BuildMultipleCMD splits entries by
                // identifier instead.
                commandStr.Append(BuildConfigCommand(settingtmp, configValue.configValues[0].identifier, true));
               
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(BuildSingleCommand)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(BuildSingleCommand)
                    );
            }


            return commandStr.ToString();
        }

        /// <summary>
        /// Wraps settings text as identifier, byte length, text. With isNewCMD it prefixes
        /// "\x12PA," and the byte length of that block; without it, it prefixes only a comma and no
        /// length, so BuildMultipleCMD can join segments under one header. Example: identifier "XX"
        /// and text "A:1\r\n" (5 bytes) give "XX,5,A:1\r\n" (10 bytes). True then yields
        /// "\x12PA,10,XX,5,A:1\r\n", and false yields ",XX,5,A:1\r\n". On an exception the result
        /// is an empty string.
        /// </summary>
        public static string BuildConfigCommand(string settingtmp, string identifier, bool isNewCMD)
        {
            string finalCMD = "";

            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(BuildConfigCommand)}");

                //2nd portion of the cmd where the settings and its value is stored
                string secondCMD = identifier + "," + "{b}{/b}" + ",";
                // The placeholder is swapped for the ASCII byte count of the settings text alone.
                secondCMD = secondCMD.Replace("{b}{/b}", System.Text.Encoding.ASCII.GetBytes(settingtmp).Length.ToString());
                secondCMD += settingtmp;

                //First portion of the cmd that is protocol based and indicates the length of the data
                if (isNewCMD)
                {
                    finalCMD = "\x0012" + "PA" + "," + "{a}{/a}" + ",";
                }
                else
                {
                    // This string has no {a}{/a} placeholder, so the Replace below leaves it as a
                    // lone comma.
                    finalCMD = ",";
                }
                // The length is counted over the finished second portion, so it includes the
                // identifier, both commas and the inner length digits.
                finalCMD = finalCMD.Replace("{a}{/a}", System.Text.Encoding.ASCII.GetBytes(secondCMD).Length.ToString());

                //Combining the two portion of the cmd
                finalCMD += secondCMD;

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(BuildConfigCommand)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(BuildConfigCommand)
                    );

            }

            return finalCMD;
        }

        /// <summary>
        /// Decodes the Base64 file data, builds a download command with BuildFileDLCommand, and
        /// returns the whole command Base64-encoded. When Base64Data is exactly "data:", or when
        /// any step throws, for example on invalid or null Base64, the result is the Base64 of an
        /// empty array, which is an empty string.
        /// </summary>
        [HttpPost("GetFileUploadCommand")]
        public string GetFileUploadCommand([FromBody] UploadFile model)
        {
            byte[] commandByte = null;
            try
            {

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"GetFileUploadCommand");

                string type_str = "";

                int type;
                // A non-numeric FileType such as "s" or "d" becomes -1. The number is only used
                // when type_str stays empty.
                if (!int.TryParse(model.FileType, out type)) // if parsing fails
                {
                    type = -1;
                }

                if (model.FileType == "s")
                {
                    type_str = model.FileType;
                }
                else if (model.FileType == "d")
                {
                    type_str = model.FileType;
                }

                // Exactly "data:" skips building, leaving commandByte null for the coalescing
                // below. Base64Data must otherwise be bare Base64: text with a "data:" prefix and
                // content fails decoding and also returns an empty string.
                if (model.Base64Data != "data:")
                {

                    byte[] bytes = Convert.FromBase64String(model.Base64Data);
                    commandByte = BuildFileDLCommand(bytes, model.FileName, type, model.Identifier, model.Command, type_str);
                }

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"GetFileUploadCommand");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(GetFileUploadCommand)
                    );
            }

            var base64String = Convert.ToBase64String(commandByte ?? Array.Empty<byte>());
            return base64String;
        }

        /// <summary>
        /// command is a composite format string. {0} receives appmode, {1} type_str when it is
        /// non-empty or else the numeric type, {2} fileName, and {3} the payload length in bytes.
        /// The ASCII bytes of the result are followed directly by the raw file bytes. Example:
        /// template "{0},{1},{2},{3}," with appmode "M", type_str "s", file "f.bin" and 3 bytes
        /// gives "M,s,f.bin,3," then the 3 bytes. A bad template or null bytes throws before
        /// anything is added, giving an empty array.
        /// </summary>
        public static byte[] BuildFileDLCommand(byte[] bytes, string fileName, int type, string appmode, string command, string type_str = "")
        {
            var finalCMD = new List<byte>();
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(BuildFileDLCommand)}");

                string formattedCommand = "";
                if (type_str != "")
                {
                    formattedCommand = string.Format(command, appmode, type_str, fileName, bytes.Length);
                }
                else
                {
                    formattedCommand = string.Format(command, appmode, type, fileName, bytes.Length);
                }
                
                // Logs only the formatted header text, not the file bytes that follow it.
                LoggingUtil.EventLogging(
                    ELogInfoType.RawRequest,
                    JsonConvert.SerializeObject(formattedCommand),
                    $"BuildCommandController: {nameof(BuildFileDLCommand)}");

                finalCMD.AddRange(Encoding.ASCII.GetBytes(formattedCommand.ToString()));
                finalCMD.AddRange(bytes);

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(BuildFileDLCommand)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(BuildFileDLCommand)
                    );
            }
            return finalCMD.ToArray();
        }

        /// <summary>
        /// Takes a multipart upload, computes its MD5, and when online compares it with the hash
        /// the DB web API returns for the version derived from FileName. It then sends the package
        /// with the string-returning uploadPackage. Codes: GEN000 on success, FMF002 on hash
        /// mismatch, GEN003 when the reply mentions JsonException, and GEN002 for NAK, other
        /// "Exception" text or any thrown exception.
        /// </summary>
        [HttpPost("InstallPackage")]
        public async Task<AIOT_API_Response> InstallPackage([FromForm] FirmwareDownload firmwareDL)
        {
            byte[] fileBytes;
            string md5;
            bool isOnline = false;
            // Starts true, so offline machines and lookups that return no hash skip verification
            // and go ahead with the install.
            bool isCheckSumPassed = true;
            AIOT_API_Response apiResponse = new AIOT_API_Response();
            apiResponse.APIName = nameof(InstallPackage);
            
            try
            {
                LoggingUtil.EventLogging(
                   ELogInfoType.Step,
                   EValueType.Started,
                   $"BuildCommandController: {nameof(InstallPackage)}");

                isOnline = CommonUtil.IsInternetAvailable();
                // Removes ".pkg" and ".abin" wherever they occur in FileName, so "v1.2.pkg"
                // becomes "v1.2" for the version lookup.
                var fileNameWithoutExt = firmwareDL.FileName.Replace(".pkg", "").Replace(".abin","");
                FirmwareMD5 firmwareMD5 = new FirmwareMD5();

                using (var memoryStream = new MemoryStream())
                {
                    // The whole upload is buffered in memory; both the hash and the DA command are
                    // built from this one array.
                    await firmwareDL.FirmwareFile.CopyToAsync(memoryStream);
                    fileBytes = memoryStream.ToArray();
                }

                using (var md5Hash = MD5.Create())
                {
                    var md5Arr = md5Hash.ComputeHash(fileBytes);
                    // Produces lowercase hex without dashes; bytes 0xAB, 0x01 become "ab01". The
                    // server value is compared to this string exactly, so a hash that differs only
                    // in letter case counts as a mismatch.
                    md5 = BitConverter.ToString(md5Arr).Replace("-", "").ToLowerInvariant();
                }

                LoggingUtil.EventLogging(
                    ELogInfoType.RawRequest,
                    JsonConvert.SerializeObject(firmwareDL),
                    nameof(InstallPackage)
                );

                if (isOnline)
                {
                    var ApiURL = appSettings.DBWebAPIURL + "GetFirmwareMD5ByFirmwareVer?firmwareVer=" + fileNameWithoutExt;
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiURL);

                    request.Method = "POST";
                    request.UserAgent = "AIOT Client";
                    request.UseDefaultCredentials = true;
                    request.Accept = "*/*";

                    // GetResponse throws WebException when the server answers with an error status
                    // or cannot be reached, and the outer catch reports it as GEN002.
                    WebResponse webResponse = request.GetResponse();
                    using (Stream webStream = webResponse.GetResponseStream() ?? Stream.Null)
                    using (StreamReader responseReader = new StreamReader(webStream))
                    {
                        string GetFirmwareMD5ByFirmwareVerResponse = responseReader.ReadToEnd();
                        // A body of "null" deserializes to null, making the MD5 access below throw
                        // a NullReferenceException, which is also reported as GEN002.
                        firmwareMD5 = JsonConvert.DeserializeObject<FirmwareMD5>(GetFirmwareMD5ByFirmwareVerResponse);

                        // A mismatch is recorded only when the server supplies a non-empty hash
                        // that differs from the local one.
                        if (firmwareMD5.MD5 != null && firmwareMD5.MD5 != "" && firmwareMD5.MD5 != md5)
                        {
                            isCheckSumPassed = false;
                        }
                    }
                }

                if (isCheckSumPassed)
                {

                    var base64String = Convert.ToBase64String(fileBytes);
                    byte[] bytes = Convert.FromBase64String(base64String);
                    // Uses the uploaded file's own name, not the FileName form field, both for the
                    // extension check and in the DA header.
                    var fileName = firmwareDL.FirmwareFile.FileName;
                    // A Timeout of 0 is replaced by 10000 before being passed on as the send
                    // timeout.
                    int timeout = firmwareDL.Timeout == 0 ? 10000 : firmwareDL.Timeout;
                    var strResult = uploadPackage(bytes, fileName, firmwareDL.PrinterInfo, timeout);
                    //for Exception stringResult
                    if (strResult.Contains(CONSTANT.NAK) || strResult.Contains("Exception"))
                    {
                        // uploadPackage reports failures as strings instead of throwing. Text
                        // containing "JsonException", from unreadable printer info JSON, gets
                        // GEN003; NAK or other "Exception" text gets GEN002. In every case the
                        // text is returned in ResponseMessage.
                        if (strResult.Contains("JsonException"))
                        {
                            apiResponse.ResponseCode = "GEN003";
                        }
                        else
                        {
                            apiResponse.ResponseCode = "GEN002";
                        }

                        apiResponse.ResponseMessage = strResult;
                    }
                    else
                    {
                        apiResponse.ResponseCode = "GEN000";
                        apiResponse.ResponseMessage = strResult;
                    }
                }
                else
                {
                    apiResponse.ResponseCode = "FMF002";
                    apiResponse.ResponseMessage = "MD5 error. Firmware file may be corrupted or incomplete download.";
                }

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(InstallPackage)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(InstallPackage)
                );
                apiResponse.ResponseCode = "GEN002";
                apiResponse.ResponseMessage = ex.Message;
            }

            return apiResponse;
        }

        /// <summary>
        /// param1 is a local path to the package, and the version for the hash lookup is its file
        /// name without extension. A hash mismatch is thrown as an exception, and the package is
        /// sent with a 60000 receive timeout. Success returns 200 with no body; any failure returns
        /// 500 with an ErrorCode and a message.
        /// </summary>
        [HttpPost("InstallPackage_Electron")]
        public IActionResult InstallPackage_Electron(CommonSendCommand commonSendCommand)
        {
            string functionName = "InstallPackage_Electron";

            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {functionName}");

                LoggingUtil.EventLogging(
                   ELogInfoType.RawRequest,
                   JsonConvert.SerializeObject(commonSendCommand),
                   $"BuildCommandController: {functionName}");

                string md5;
                string firmwareVer = Path.GetFileNameWithoutExtension(commonSendCommand.param1);
                string filename = Path.GetFileName(commonSendCommand.param1);
                bool isCheckSumPassed = true;
                var isOnline = CommonUtil.IsInternetAvailable();
                var fileBytes = System.IO.File.ReadAllBytes(commonSendCommand.param1);
                FirmwareMD5 firmwareMD5 = new FirmwareMD5();

                using (var md5Hash = MD5.Create())
                {
                    var md5Arr = md5Hash.ComputeHash(fileBytes);
                    md5 = BitConverter.ToString(md5Arr).Replace("-", "").ToLowerInvariant();
                }

                if (isOnline)
                {
                    var response = AIOTWebAPIHelper.GetFirmwareMD5ByFirmwareVerAPI(firmwareVer);

                    // The hashes are compared only when the lookup returns status OK; any other
                    // status skips verification and the install goes ahead.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream webStream = response.GetResponseStream() ?? Stream.Null)
                        using (StreamReader responseReader = new StreamReader(webStream))
                        {
                            string GetFirmwareMD5ByFirmwareVerResponse = responseReader.ReadToEnd();
                            firmwareMD5 = JsonConvert.DeserializeObject<FirmwareMD5>(GetFirmwareMD5ByFirmwareVerResponse);

                            if (!string.IsNullOrEmpty(firmwareMD5.MD5) && firmwareMD5.MD5 != md5)
                            {
                                isCheckSumPassed = false;
                            }
                        }
                    }
                }

                if (!isCheckSumPassed)
                {
                    throw new Exception("MD5 error. Firmware file may be corrupted or incomplete download.");
                }
                else
                {
                    // A NAK reply makes uploadPackage throw "DA Command responded with NAK.",
                    // which the catch below classifies.
                    uploadPackage(commonSendCommand.PrinterModel, fileBytes,filename, 60000);
                }

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {functionName}");
            }
            catch (Exception ex)
            {
                // Combines the exception type and message, for example "[Exception
                // FileNotFoundException]: ..." when the param1 file does not exist.
                string functionMsg = "[Exception " + ex.GetType().Name + "]: " + ex.Message;
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    functionMsg,
                    $"BuildCommandController: {functionName}");
                string errorCode = "M1310";
                // Codes are chosen from the message text: "MD5" is checked first, then
                // CONSTANT.NAK, and anything else maps to M1310. Any exception whose message
                // contains "MD5" therefore maps to M1227.
                if (ex.Message.Contains("MD5"))
                {
                    errorCode = "M1227";
                }
                else if (ex.Message.Contains(CONSTANT.NAK))
                {
                    errorCode = "M3271";
                }
                
                return StatusCode(500, new { ErrorCode = errorCode, Message = functionMsg });
            }

            return Ok();
        }

        /// <summary>
        /// Performs the same hash check as InstallPackage_Electron, then sends the package while
        /// pushing progress to every SignalR client. Progress is tagged with the task ID from
        /// param2 and the sub-task ID from param3. On failure it broadcasts FailedSubTask and
        /// returns 500 with a mapped error code.
        /// </summary>
        [HttpPost("InstallPackageSingleTask")]
        public async Task<IActionResult> InstallPackageSingleTask(CommonSendCommand commonSendCommand, [FromServices] IHubContext<TaskHub> hub)
        {
            var functionName = "InstallPackageSingleTask";
            var taskIdParam = commonSendCommand.param2;
            var subTaskIdParam = commonSendCommand.param3; //subTaskId
            int currentProgress = 0;
            try
            {
                LoggingUtil.EventLogging(
                   ELogInfoType.Step,
                   EValueType.Started,
                   $"BuildCommandController: {functionName}");

                LoggingUtil.EventLogging(
                    ELogInfoType.RawRequest,
                    JsonConvert.SerializeObject(commonSendCommand),
                    $"BuildCommandController: {functionName}"); //fileName, taskId, subTaskId

                string md5;
                string firmwareVer = Path.GetFileNameWithoutExtension(commonSendCommand.param1);
                string fileName = Path.GetFileName(commonSendCommand.param1);
                bool isCheckSumPassed = true;
                var isOnline = CommonUtil.IsInternetAvailable();
                var packageFileBytes = System.IO.File.ReadAllBytes(commonSendCommand.param1);
                FirmwareMD5 firmwareMD5 = new FirmwareMD5();

                using (var md5Hash = MD5.Create())
                {
                    var md5Arr = md5Hash.ComputeHash(packageFileBytes);
                    md5 = BitConverter.ToString(md5Arr).Replace("-", "").ToLowerInvariant();
                }

                if (isOnline)
                {
                    var response = AIOTWebAPIHelper.GetFirmwareMD5ByFirmwareVerAPI(firmwareVer);

                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream webStream = response.GetResponseStream() ?? Stream.Null)
                        using (StreamReader responseReader = new StreamReader(webStream))
                        {
                            string GetFirmwareMD5ByFirmwareVerResponse = responseReader.ReadToEnd();
                            firmwareMD5 = JsonConvert.DeserializeObject<FirmwareMD5>(GetFirmwareMD5ByFirmwareVerResponse);

                            if (!string.IsNullOrEmpty(firmwareMD5.MD5) && firmwareMD5.MD5 != md5)
                            {
                                isCheckSumPassed = false;
                            }
                        }
                    }
                }

                if (!isCheckSumPassed)
                {
                    throw new Exception("MD5 error. Firmware file may be corrupted or incomplete download.");
                }

                // Holds the request for five seconds after the hash check and before anything is
                // sent to the printer.
                await Task.Delay(TimeSpan.FromSeconds(5));

                // SendCommandPrinterProgressAPI invokes this callback with a percentage. Each call
                // broadcasts UpdateSubTaskProgress without awaiting the send and stores the value
                // for the catch block.
                var callback = new Action<int>((perc) =>
                {                    
                    hub.Clients.All.SendAsync("UpdateSubTaskProgress", new
                    {
                        progress = perc,
                        taskId = taskIdParam,
                        subTaskId = subTaskIdParam,
                        ongoing = subTaskIdParam + " at " + perc.ToString() + "%"
                    });
                    currentProgress = perc;
                });

                // Runs synchronously inside the request. A reply containing NAK raises
                // NAKResponseException.
                uploadPackageProgress(commonSendCommand.PrinterModel, callback, packageFileBytes, fileName, 60000);

                LoggingUtil.EventLogging(
                   ELogInfoType.Step,
                   EValueType.Completed,
                   $"BuildCommandController: {functionName}");
            }
            catch (Exception ex)
            {
                // After the callback has reported 100, an exception other than
                // NAKResponseException returns 200 with nothing logged or broadcast. A NAK still
                // goes through the failure path.
                if (!(ex is NAKResponseException) && currentProgress == 100)
                {
                    return Ok();
                }

                string functionMsg = "[Exception " + ex.GetType().Name + "]: " + ex.Message;
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    functionMsg,
                    $"BuildCommandController: {functionName}");
                string errorCode = "M1310";
                if (ex.Message.Contains("MD5"))
                {
                    errorCode = "M1227";
                }
                else if (ex.Message.Contains(CONSTANT.NAK))
                {
                    errorCode = "M3271";
                }

                // Clients receive the raw exception message, while the HTTP response carries the
                // mapped code and the type-prefixed message.
                await hub.Clients.All.SendAsync("FailedSubTask", new
                {
                    taskId = taskIdParam,
                    subTaskId = subTaskIdParam,
                    error = ex.Message
                });
                return StatusCode(500, new { ErrorCode = errorCode, Message = functionMsg });
            }

            return Ok();
        }

        /// <summary>
        /// Simulates InstallPackageSingleTask's SignalR messages without contacting a printer or
        /// checking any file. Missing task IDs fail immediately; otherwise the run either completes
        /// with 200 or fails at 60% with 500.
        /// </summary>
        [HttpPost("DebugInstallPackageSingleTask")]
        public async Task<IActionResult> DebugInstallPackageSingleTask([FromBody] CommonSendCommand commonSendCommand, [FromServices] IHubContext<TaskHub> hub)
        {
            var taskIdDebug = commonSendCommand.param2;
            var subTaskIdDebug = commonSendCommand.param3;
            try
            {
                if (string.IsNullOrEmpty(taskIdDebug))
                {
                    throw new Exception("Task ID is missing.");
                }

                if (string.IsNullOrEmpty(subTaskIdDebug)) 
                {
                    throw new Exception("Sub-task ID is missing.");
                }

                // Random.Shared.Next(0, 2) returns 0 or 1, so about half of the runs are set to
                // fail.
                bool shouldFail = Random.Shared.Next(0, 2) == 0;

                // Sends eleven updates, 0 to 100 in steps of 10, each followed by a 500 ms delay,
                // so a full run takes about 5.5 seconds.
                for (int progress = 0; progress <= 100; progress += 10)
                {
                    await hub.Clients.All.SendAsync("UpdateSubTaskProgress", new
                    {
                        progress = progress,
                        taskId = taskIdDebug,
                        subTaskId = subTaskIdDebug,
                        ongoing = $"{subTaskIdDebug} at {progress}%"
                    });

                    await Task.Delay(500);

                    // A failing run sends 60% and waits out its delay before throwing, so 70 to
                    // 100 are never sent.
                    if (shouldFail && progress == 60)
                    {
                        throw new Exception("Simulated upload error.");
                    }
                }

                return Ok(new { success = true, message = "Debug package upload completed." });
            }
            catch (Exception ex)
            {
                // Missing-ID exceptions also land here, so FailedSubTask can carry a null or empty
                // ID.
                await hub.Clients.All.SendAsync("FailedSubTask", new
                {
                    taskId = taskIdDebug,
                    subTaskId = subTaskIdDebug,
                    error = ex.Message
                });

                return StatusCode(500, new
                {
                    ErrorCode = "M1310",
                    Message = "[Exception " + ex.GetType().Name + "]: " + ex.Message
                });
            }
        }


        /// <summary>
        /// Builds the DA command; fileName "a.pkg" with 1024 bytes gives "\x12DA,a.pkg,1024,"
        /// followed by the 1024 file bytes. The first timeout is 5000 for a USB interface and -1
        /// otherwise, and the receive timeout comes from the caller. A reply containing NAK throws
        /// NAKResponseException; send failures propagate without being logged here.
        /// </summary>
        private void uploadPackageProgress(PrinterModel printerModel, Action<int> callback, byte[] fileBytes, string fileName, int receiveTimeout)
        {
            string functionName = "uploadPackage";
            List<byte> cmdByte = new List<byte>();
            int timeout = printerModel.deviceinterface == "USB" ? 5000 : -1;
            StringBuilder command = new StringBuilder();
            command.Append('\x12');
            command.Append("DA");
            command.Append(',');
            command.Append(fileName);
            command.Append(',');
            command.Append(fileBytes.Length);
            command.Append(',');
            // ASCII encoding turns non-ASCII characters in the file name into '?'. The length
            // field counts only the file bytes, not the header.
            cmdByte.AddRange(Encoding.ASCII.GetBytes(command.ToString()));
            cmdByte.AddRange(fileBytes);

            Stopwatch stopwatch = Stopwatch.StartNew();
            string strResult = "";

            SATOPrinterAPI.BasicPrinter printer = PrinterUtil.ConvertToBasicSATOPrinterAPIInstance(printerModel);
            printer.SetTimeout(timeout, receiveTimeout);
           
            strResult = SendCommandHelper.SendCommandPrinterProgressAPI(printer, cmdByte.ToArray(), true, printerModel.tcpEncryption, callback);
            stopwatch.Stop();

            LoggingUtil.EventLogging(
                ELogInfoType.Step,
                $"{functionName} Time Elapsed: {stopwatch.ElapsedMilliseconds}",
                $"BuildCommandController: {functionName}");

            LoggingUtil.EventLogging(
                ELogInfoType.Step,
                functionName + " Result: " + strResult,
                $"BuildCommandController: {functionName}");
            LoggingUtil.EventLogging(
                ELogInfoType.Step,
                EValueType.Completed,
                $"BuildCommandController: {functionName}");

            if (strResult.Contains(CONSTANT.NAK))
            {
                throw new NAKResponseException();
            }
        }

        /// <summary>
        /// Builds the same DA header as uploadPackageProgress and sends it through a Printer
        /// instance with the first timeout fixed at -1. Send failures are logged under
        /// "uploadPackage" and rethrown. A reply containing NAK throws "DA Command responded with
        /// NAK.", which callers classify by its message.
        /// </summary>
        private void uploadPackage(PrinterModel printerModel, byte[] fileBytes, string fileName, int timeout)
        {
            string functionName = "uploadPackage";

            List<byte> cmdByte = new List<byte>();
            StringBuilder command = new StringBuilder();
            command.Append('\x12');
            command.Append("DA");
            command.Append(',');
            command.Append(fileName);
            command.Append(',');
            command.Append(fileBytes.Length);
            command.Append(',');
            cmdByte.AddRange(Encoding.ASCII.GetBytes(command.ToString()));
            cmdByte.AddRange(fileBytes);

            Stopwatch stopwatch = Stopwatch.StartNew();
            string strResult = "";

            try
            {
                SATOPrinterAPI.Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);
                printer.SetTimeout(-1, timeout);

                strResult = SendCommandHelper.SendCommand(
                    printer,
                    cmdByte.ToArray(),
                    true,
                    printerModel.tcpEncryption
                );
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(),
                    functionName
                );
                // A bare throw keeps the original exception and stack trace for the caller's
                // catch.
                throw;
            }


            stopwatch.Stop();

            LoggingUtil.EventLogging(
                ELogInfoType.Step,
                $"{functionName} Time Elapsed: {stopwatch.ElapsedMilliseconds}",
                $"BuildCommandController: {functionName}");

            LoggingUtil.EventLogging(
                ELogInfoType.Step,
                functionName + " Result: " + strResult,
                $"BuildCommandController: {functionName}");
            LoggingUtil.EventLogging(
                ELogInfoType.Step,
                EValueType.Completed,
                $"BuildCommandController: {functionName}");

            if (strResult.Contains(CONSTANT.NAK))
            {
                throw new Exception("DA Command responded with NAK.");
            }
        }

        /// <summary>
        /// Checks the extension, deserializes the printer details from JSON, and sends the DA
        /// command. Every outcome is reported as a returned string rather than an exception: the
        /// reply text, an extension error, "JsonException: ..." or "Exception: ...". InstallPackage
        /// classifies these strings into response codes.
        /// </summary>
        private string uploadPackage(byte[] bytes, string fileName, string printerInfoInString, int timeout)
        {
            string stringResult = "";
            string functionName = "uploadPackage";
            List<byte> cmdByte;

            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {functionName}");

                cmdByte = new List<byte>();

                // The comparison is case-sensitive, so "FW.PKG" is rejected. The error text
                // contains neither NAK nor "Exception".
                if (Path.GetExtension(fileName) != ".pkg" && Path.GetExtension(fileName) != ".abin")
                {
                    return "Error, invalid file extension.";
                }

                // Newtonsoft.Json throws a JsonException subtype for malformed JSON, and the first
                // catch returns it as "JsonException: ...".
                PrinterModel pmodel = JsonConvert.DeserializeObject<PrinterModel>(printerInfoInString);

                StringBuilder command = new StringBuilder();
                command.Append('\x12');
                command.Append("DA");
                command.Append(",");
                command.Append(fileName);
                command.Append(",");
                command.Append(bytes.Length);
                command.Append(",");
                cmdByte.AddRange(Encoding.ASCII.GetBytes(command.ToString()));
                cmdByte.AddRange(bytes);

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    "Connecting to WebSocket",
                    $"BuildCommandController: {functionName}");

                Stopwatch stopwatch = Stopwatch.StartNew();
                string result = "";
                try
                {
                    result = SendCommandHelper.SendCommandPrinterAPI(pmodel, cmdByte.ToArray(), true, timeout);
                }
                catch (Exception ex)
                {
                    LoggingUtil.Log(
                        ELogLevelType.Error, 
                        ex.ToString(), 
                        "SATOPrinterAPI_SendCommand"
                        );
                    throw;
                }

                stopwatch.Stop();

                LoggingUtil.EventLogging(
                    ELogInfoType.Step, 
                    $"PkgFileDownload Time Elapsed: {stopwatch.ElapsedMilliseconds}",
                    $"BuildCommandController: {functionName}"
                    );

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    "PkgFileDownload Result: " + result,
                    $"BuildCommandController: {functionName}"
                    );

                // A null reply becomes an empty string, so the caller's Contains checks do not
                // throw.
                stringResult = result ?? "";

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {functionName}"
                    );
            }catch(JsonException ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error, 
                    "JsonException: " + ex.ToString(), 
                    functionName
                    );
                return "JsonException: " + ex.Message;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error, 
                    "Exception: " + ex.ToString(), 
                    functionName
                    );
                return "Exception: " + ex.Message;
            }

            return stringResult;
        }

        /// <summary>
        /// Sends byteCommand as is with a 300000 timeout and false as the third argument. It
        /// returns GEN000 with an empty message or GEN002 with "Exception Occurred: ...". The
        /// printer instance is created before the try, so an exception there escapes instead of
        /// becoming a response.
        /// </summary>
        [HttpPost("TestPrintFromFile")]
        public AIOT_API_Response TestPrintFromFile([FromBody] CommonSendCommand commonSendCommand)
        {
            AIOT_API_Response apiResponse = new AIOT_API_Response();
            apiResponse.APIName = nameof(TestPrintFromFile);
            apiResponse.RawRequest = JsonConvert.SerializeObject(commonSendCommand);
            SATOPrinterAPI.Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(commonSendCommand.PrinterModel);

            string errorMessage = "";
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(TestPrintFromFile)}");

                byte[] bytes = commonSendCommand.byteCommand;
                SendCommandHelper.SendCommandPrinterAPI(printer, bytes, false, commonSendCommand.PrinterModel.tcpEncryption, 300000);

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(TestPrintFromFile)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(TestPrintFromFile)
                    );
                errorMessage = "Exception Occurred: " + ex.Message;
            }

            apiResponse.ResponseCode = errorMessage == "" ? "GEN000" : "GEN002";
            apiResponse.ResponseMessage = errorMessage;
            return apiResponse;
        }

        /// <summary>
        /// Fills {0} in the Command template with TestPrintType; "X{0}Y" with "2" gives "X2Y". A
        /// null or malformed template throws, and the method returns an empty string.
        /// </summary>
        [HttpPost("TestPrint")]
        public string TestPrint([FromBody] TestPrint testPrint)
        {
            string command = "";

            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(TestPrint)}");

                LoggingUtil.EventLogging(
                    ELogInfoType.RawRequest,
                    JsonConvert.SerializeObject(testPrint),
                    nameof(TestPrint)
                    );

                command = string.Format(testPrint.Command, testPrint.TestPrintType);

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(TestPrint)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(TestPrint)
                    );
            }


            return command;
        }

        /// <summary>
        /// Builds a fixed label command that prints a sample sentence and the digits in the
        /// requested font and returns its ASCII bytes. It returns null if building throws, for
        /// example when the body is null.
        /// </summary>
        [HttpPost("FontTestPrint")]
        public byte[] FontTestPrint([FromBody] GenericValue fontNameValue)
        {
            byte[] command = null;
            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(FontTestPrint)}");

                // "\x001B" is the escape character. The four-digit form matters because C# \x
                // reads up to four hex digits: "\x1BA" would become the single character U+01BA
                // instead of escape followed by "A".
                string finalCMD = "\x001BA";
                finalCMD = finalCMD + "\x001BV0160";
                finalCMD = finalCMD + "\x001BH0065";
                // Both text commands use the same font name; they differ only in their size
                // fields, "50,50" for the sentence and "P20,P20" for the digits.
                finalCMD = finalCMD + "\x001BRH0," + fontNameValue.value + ",0,50,50,The quick brown fox jumps over the lazy dog.";
                finalCMD = finalCMD + "\x001BV295";
                finalCMD = finalCMD + "\x001BH10";
                finalCMD = finalCMD + "\x001BRH0," + fontNameValue.value + ",0,P20,P20,1234567890.";
                finalCMD = finalCMD + "\x001BQ1\x001BZ";

                // Any non-ASCII character in the font name is sent as '?'.
                command = Encoding.ASCII.GetBytes(finalCMD);

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(FontTestPrint)}");
            }catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(FontTestPrint)
                    );
            }

            return command;
        }

        /// <summary>
        /// Splits entries by identifier into one comma-prefixed BuildConfigCommand segment per
        /// identifier, joins the segments, and wraps them all in a single PA header. PI entries are
        /// collected separately and produce no segment. Any exception, including one from empty
        /// input, is logged and yields an empty string.
        /// </summary>
        public static string BuildMultipleCMD(ConfigValue configValue)
        {
            string commandStr = "";

            try
            {
                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Started,
                    $"BuildCommandController: {nameof(BuildMultipleCMD)}");

                StringBuilder cmdSB = new StringBuilder();
                //have multiple identifier like CA, MM, ER, etc
                List<string> identifierArray = configValue.configValues.Select(e => e.identifier).Distinct().ToList();
                string strEthernetCMD = "";

                // Groups follow the order in which each identifier first appears, and each group
                // holds only the entries with exactly that identifier.
                for (int i = 0; i < identifierArray.Count(); i++)
                {
                    List<ConfigValues> configValuesInidivual = configValue.configValues.Where(data => data.identifier.Equals(identifierArray[i])).ToList();
                    string settingtmp = "";
                    bool isPackageInstall = false;
                    for (int x = 0; x < configValuesInidivual.Count(); x++)
                    {
                        // Within a CA group, GAP_SL and IM_SL with value "0" are written as "0.0";
                        // all other values are written as they are.
                        if (configValuesInidivual[x].identifier == "CA")
                        {
                            isPackageInstall = false;

                            if (configValuesInidivual[x].name == "GAP_SL" && configValuesInidivual[x].value == "0")
                            {
                                settingtmp += configValuesInidivual[x].name + ":" + "0.0" + Environment.NewLine;
                            }
                            else if (configValuesInidivual[x].name == "IM_SL" && configValuesInidivual[x].value == "0")
                            {
                                settingtmp += configValuesInidivual[x].name + ":" + "0.0" + Environment.NewLine;
                            }
                            else
                            {
                                settingtmp += configValuesInidivual[x].name + ":" + configValuesInidivual[x].value.ToString() + Environment.NewLine;
                            }
                        }
                        else if (configValuesInidivual[x].identifier == "PI")
                        {
                            // All entries in a group share one identifier, so a PI group sets this
                            // flag for every entry and is never appended. Its values go to
                            // strEthernetCMD instead, with "0" written as "00".
                            isPackageInstall = true;
                            if (configValuesInidivual[x].value.ToString() != "0")
                            {
                                strEthernetCMD += configValuesInidivual[x].value.ToString() + Environment.NewLine;
                            }
                            else
                            {
                                strEthernetCMD += "00" + Environment.NewLine;
                            }
                            continue;
                        }
                        else
                        {
                            isPackageInstall = false;
                            settingtmp += configValuesInidivual[x].name + ":" + configValuesInidivual[x].value.ToString() + Environment.NewLine;
                        }
                    }

                    if (!isPackageInstall)
                    {
                        // Segments built with isNewCMD false each start with a comma and carry no
                        // outer length.
                        cmdSB.Append(BuildConfigCommand(settingtmp, identifierArray[i].ToString(), false));
                    }

                }

                // Substring(1) drops the first segment's leading comma:
                // ",AA,5,A:1\r\n,BB,5,B:2\r\n" becomes "AA,5,A:1\r\n,BB,5,B:2\r\n". When no
                // segment was built, Substring(1) on the empty string throws, and the catch leaves
                // an empty result.
                string bodyCMD = cmdSB.ToString().Substring(1);
                string completeCMD = "\x0012" + "PA" + "," + "{a}{/a}" + ",";
                // The header length counts the body after the comma was removed, so the example
                // body of 21 bytes gives "\x12PA,21,AA,5,A:1\r\n,BB,5,B:2\r\n".
                completeCMD = completeCMD.Replace("{a}{/a}", System.Text.Encoding.ASCII.GetBytes(bodyCMD).Length.ToString());
                completeCMD += bodyCMD;

                commandStr = completeCMD;

                LoggingUtil.EventLogging(
                    ELogInfoType.Step,
                    EValueType.Completed,
                    $"BuildCommandController: {nameof(BuildMultipleCMD)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log(
                    ELogLevelType.Error,
                    ex.ToString(), nameof(BuildMultipleCMD)
                    );
            }

            return commandStr;
        }
    }
}
