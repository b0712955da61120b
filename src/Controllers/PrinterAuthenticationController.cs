/*
 * Exposes POST endpoints for printer authentication. GetPrinterPasswords passes a device serial to
 * DALVAFENAuthHelper.RequestSATOAPI_P003 and reshapes the first entry of the JSON "results" array
 * into a password payload. GetDeviceSerial sends a command through SendCommandHelper and returns
 * the USB_SN value from the parsed reply. AuthenticatePrinter and LogoutPrinter build "PS"
 * commands and map the printer's reply to a result and a description. Both then store the outcome
 * as a PrinterAuthEvents record through GetPrinterAuthEvents and LiteDBHelper before responding.
 * Exceptions raised inside the try blocks become responses with success set to false instead of
 * propagating.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// By ASP.NET Core convention the route resolves to api/PrinterAuthentication, with each
    /// action's template appended.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PrinterAuthenticationController : Controller
    {
        /// <summary>
        /// The body binds as a bare JSON string, so the client posts a quoted serial rather than an
        /// object.
        /// </summary>
        [HttpPost("GetPrinterPasswords")]
        public IActionResult GetPrinterPasswords([FromBody] string deviceSerial)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "GetPrinterPasswords");
                LoggingUtil.EventLogging("RawRequest", deviceSerial, "GetPrinterPasswords");

                // A non-success HTTP status surfaces as a WebException, handled in the first catch
                // below.
                HttpWebResponse httpWebResponse = DALVAFENAuthHelper.RequestSATOAPI_P003(deviceSerial);

                // With no stream the reader yields an empty string, and JObject.Parse then throws,
                // so the general catch reports the parse error.
                using (Stream stream = httpWebResponse.GetResponseStream() ?? Stream.Null)
                using (StreamReader readStream = new StreamReader(stream))
                {
                    string json = readStream.ReadToEnd();
                    JObject response = JObject.Parse(json);
                    // The cast yields null when "results" is missing or is not an array, and both
                    // cases are reported as NO_DATA.
                    JArray? resultsInArray = response["results"] as JArray;

                    if (resultsInArray == null || resultsInArray.Count == 0)
                    {
                        throw new Exception("NO_DATA");
                    }

                    // Only the first entry is read, and any further entries are ignored.
                    JToken results = resultsInArray[0];
                    // This per-entry status is separate from the transport status. For example, an
                    // entry status of 404 inside an HTTP 200 reply is thrown as HTTP_ERROR_404 and
                    // comes back as that message through the general catch.
                    int resultStatus = (int)results["status"];

                    if (resultStatus != 200)
                    {
                        throw new Exception($"HTTP_ERROR_{resultStatus}");
                    }

                    LoggingUtil.EventLogging("Step", "Completed", "GetPrinterPasswords");
                    // Missing printer serial or password fields become empty strings.
                    // usb_serial_number has no fallback, so it is null when absent.
                    return new JsonResult(new
                    {
                        success = true,
                        data = new
                        {
                            usb_serial_number = (string)results["usb_serial_number"],
                            printer_serial_number = (string)(results["printer_serial_number"] ?? ""),
                            manager_password = (string)(results["manager_password"] ?? ""),
                            service_password = (string)(results["service_password"] ?? ""),
                            factory_password = (string)(results["factory_password"] ?? "")
                        }
                    });
                }
            }
            catch (WebException wex)
            {
                string error = "CONNECTION_ERROR";
                // Only protocol errors carry a server response. Timeouts, refused connections and
                // similar failures keep the CONNECTION_ERROR code.
                if (wex.Status == WebExceptionStatus.ProtocolError)
                {
                    HttpWebResponse? errorResponse = wex.Response as HttpWebResponse;
                    if (errorResponse != null)
                    {
                        int s = (int)errorResponse.StatusCode;
                        error = $"HTTP_ERROR_{s}";
                    }
                }
                LoggingUtil.Log("Error", "[WebException] Code: " + error + ", Message: " + wex.Message, "GetPrinterPasswords");
                return new JsonResult(new
                {
                    success = false,
                    message = error
                });
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // Only messages mentioning UserLocal are replaced. NO_DATA, HTTP_ERROR_n and parse
                // messages reach the client unchanged.
                if (ex.Message.Contains("UserLocal"))
                {
                    message = "UserLocal_NotFound";
                }
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", "GetPrinterPasswords");
                return new JsonResult(new
                {
                    success = false,
                    message = message
                });
            }
        }

        [HttpPost("GetDeviceSerial")]
        public JsonResult GetDeviceSerial(CommonSendCommand data)
        {
            LoggingUtil.EventLogging("Step", "Started", "GetDeviceSerial");
            LoggingUtil.EventLogging("RawRequest", Newtonsoft.Json.JsonConvert.SerializeObject(data), "GetDeviceSerial");

            try
            {
                // The command is the control character 0x12 followed by "DU".
                string cmd = '\x12' + "DU";
                string response = SendCommandHelper.SendCommandPrinterAPI(data.PrinterModel, cmd, true);
                // The reply is split into key/value pairs, and only USB_SN is used here.
                Dictionary<string, string> replyData = PrinterUtil.ProcessStandardPrinterReply(response);

                if (replyData.ContainsKey("USB_SN"))
                {
                    string usbSerial = replyData["USB_SN"];
                    return new JsonResult(new
                    {
                        success = true,
                        data = usbSerial
                    });
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", "GetDeviceSerial");
            }

            // This is reached when USB_SN is absent or an exception was caught, and the client
            // gets no reason.
            return new JsonResult(new
            {
                success = false
            });
        }

        [HttpPost("AuthenticatePrinter")]
        public JsonResult AuthenticatePrinter(CommonSendCommand data)
        {
            LoggingUtil.EventLogging("Step", "Started", "AuthenticatePrinter");
            // The logged copy is built from the request, so masking param2 and param3 leaves data
            // itself untouched for the command and the event record.
            JObject rawRequest = data == null ? new JObject() : JObject.FromObject(data);
            if (rawRequest.ContainsKey("param2")) rawRequest["param2"] = "***";
            if (rawRequest.ContainsKey("param3")) rawRequest["param3"] = "***";
            LoggingUtil.EventLogging("RawRequest", rawRequest.ToString(Newtonsoft.Json.Formatting.None), "AuthenticatePrinter");

            PrinterModel printerModel = data.PrinterModel;
            string authenticationRole = data.param1;
            string password1 = data.param2;
            string password2 = data.param3;
            string printerLoginTarget = data.param6;
            // Example: role "1", password1 "abc" and an empty password2 give "1,abc". A second
            // password adds a third field.
            string cmdData = string.IsNullOrEmpty(password2) ? $"{authenticationRole},{password1}" : $"{authenticationRole},{password1},{password2}";
            // The length field counts only cmdData. With target "0" the example above becomes 0x12
            // + "PS,1,0,5,1,abc".
            string cmd = '\x12' + $"PS,1,{printerLoginTarget},{cmdData.Length}," + cmdData;

            string action = "login";
            string authResult = "failed";
            string authResultDescription = "unknown_error";
            string response = string.Empty;

            try
            {
                // The third argument is true only for target "0". For target "1" the reply is not
                // inspected at all and the result counts as success.
                response = SendCommandHelper.SendCommandPrinterAPI(printerModel, cmd, printerLoginTarget == "0");
                if (printerLoginTarget == "1")
                {
                    authResult = "success";
                    authResultDescription = "unlock_lcd";
                }
                else if (response == '\x15'.ToString())
                {
                    // A reply consisting of the single character 0x15 is treated as a rejected
                    // command.
                    authResult = "failed";
                    authResultDescription = "invalid_command";
                }
                else if (response.StartsWith('\x02') && response.EndsWith('\x03'))
                {
                    // This strips the leading 0x02 and trailing 0x03. For example, 0x02 "03" 0x03
                    // leaves "03", which maps to success with already_logged_in.
                    response = response.Substring(1, response.Length - 2);
                    switch (response)
                    {
                        case "00": authResult = "success"; authResultDescription = "login_success"; break;
                        case "01": authResult = "failed"; authResultDescription = "login_failed"; break;
                        case "02": authResult = "failed"; authResultDescription = "login_restricted"; break;
                        case "03": authResult = "success"; authResultDescription = "already_logged_in"; break;
                        default: authResult = "failed"; authResultDescription = "invalid_response"; break;
                    }
                }
                else
                {
                    authResult = "failed";
                    authResultDescription = "invalid_response";
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", "AuthenticatePrinter");
                authResult = "failed";
                authResultDescription = "general_exception";
            }

            // An event is stored for every outcome that reaches this point, caught exceptions
            // included, with action "login".
            PrinterAuthEvents paEvents = GetPrinterAuthEvents(data, action, authResult, authResultDescription);
            LiteDBHelper.SafeInsertPrinterAuthEvent(paEvents);
            LoggingUtil.EventLogging("Step", "Completed", "AuthenticatePrinter");
            // token holds the raw reply for target "1", the stripped code for framed replies, the
            // unchanged reply otherwise, and an empty string if sending threw.
            return new JsonResult(new
            {
                success = authResult.Equals("success", StringComparison.OrdinalIgnoreCase),
                message = authResultDescription,
                token = response
            });
        }

        [HttpPost("LogoutPrinter")]
        public IActionResult LogoutPrinter(CommonSendCommand data)
        {
            LoggingUtil.EventLogging("Step", "Started", "LogoutPrinter");
            LoggingUtil.EventLogging("RawRequest", Newtonsoft.Json.JsonConvert.SerializeObject(data), "LogoutPrinter");

            PrinterModel printerModel = data.PrinterModel;

            // Logout sends "PS,0" after the 0x12 prefix, with no length or payload fields.
            string cmd = '\x12' + "PS,0";

            string action = "logout";
            string authResult = "failed";
            string authResultDescription = "unknown_error";

            try
            {
                string response = SendCommandHelper.SendCommandPrinterAPI(printerModel, cmd, true);
                if (response.StartsWith('\x02') && response.EndsWith('\x03'))
                {
                    response = response.Substring(1, response.Length - 2);
                    // Only "00" counts as success. Any other code is thrown with the code in the
                    // logged message, but the client sees only general_exception.
                    if(response == "00")
                    {
                        authResult = "success";
                        authResultDescription = "logout_success";
                    }
                    else
                    {
                        throw new Exception($"invalid_response [{response}]");
                    }
                }
                else
                {
                    throw new Exception($"invalid_response [{response}]");
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", "LogoutPrinter");
                authResult = "failed";
                authResultDescription = "general_exception";
            }

            // The event's action is "logout", and it is stored whether or not the printer
            // confirmed.
            PrinterAuthEvents paEvents = GetPrinterAuthEvents(data, action, authResult, authResultDescription);
            LiteDBHelper.SafeInsertPrinterAuthEvent(paEvents);
            LoggingUtil.EventLogging("Step", "Completed", "LogoutPrinter");

            // Failure returns HTTP 500 with the same JSON shape as success, unlike the other
            // endpoints, which reply 200 in both cases.
            if (authResult.Equals("failed", StringComparison.OrdinalIgnoreCase)) 
            {
                return StatusCode(500, new
                {
                    success = false,
                    message = authResultDescription
                });
            }
            return Ok(new
            {
                success = true,
                message = authResultDescription
            });
        }

        /// <summary>
        /// Builds the audit record from the request. Model, series and serial come from
        /// PrinterModel, Role from param1, UsbSerial from param3 and LoginTarget from param6. The
        /// timestamp is local time, and IsReadyToSync is set to true on every record.
        /// </summary>
        private PrinterAuthEvents GetPrinterAuthEvents(CommonSendCommand data, string action, string authResult, string authResultDescription)
        {
            return new PrinterAuthEvents
            {
                CreatedDateTime = DateTime.Now,
                CreatedBy = CommonHelper.GetCurrentLoggedInUserEmail(),
                ComputerId = CommonHelper.GetComputerId(),
                FunctionKey = "PrinterAuthentication",
                Model = data.PrinterModel.model,
                Series = data.PrinterModel.series,
                PrinterSerial = data.PrinterModel.sn,
                UsbSerial = data.param3,
                Role = data.param1,
                LoginTarget = data.param6,
                AuthResult = authResult,
                AuthResultDescription = authResultDescription,
                Action = action,
                IsReadyToSync = true
            };
        }
    }
}
