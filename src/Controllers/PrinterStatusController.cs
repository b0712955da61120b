/*
 * Turns raw printer status replies into PrinterStatus objects and switches printers between online
 * and offline. Three POST actions take the reply in different shapes: PG data passed to
 * PrinterUtil.GetPrinterStatusFromPGData, a JSON array of key/value pairs, and STX/ETX-framed
 * NEXUS text fed to PrinterUtil.SetPrinterStatus. Parsing failures are logged and answered with a
 * PrinterStatus rather than an error response. The switch action sends a series- and
 * protocol-specific command, then checks the printer's reply to confirm the change.
 */
using AIOTV2.Classes;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SATOPrinterAPI;
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PrinterStatusController : ControllerBase
    {
        /// <summary>
        /// Any failure, including a null result from the parser (turned into an exception), yields
        /// a new empty PrinterStatus.
        /// </summary>
        [HttpPost("GetPrinterStatus")]
        public PrinterStatus GetPrinterStatus([FromBody] GenericValue command)
        {
            PrinterStatus printerStatus = new PrinterStatus();
            try
            {
                printerStatus = PrinterUtil.GetPrinterStatusFromPGData(command.value);

                if (printerStatus == null)
                {
                    throw new Exception();
                }
                return printerStatus;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(GetPrinterStatus)}");
                return new PrinterStatus();
            }
        }

        [HttpPost("GetPrinterStatusFromCommand")]
        public PrinterStatus GetPrinterStatusFromCommand([FromBody] JObject command)
        {
            PrinterStatus printerStatus = new PrinterStatus();
            try
            {
                // The body's value property holds a string that is itself a JSON array of
                // key/value objects. If the property is missing, this line throws and the catch
                // returns the status with nothing set.
                string commandValue = command["value"].ToString();
                StatusKVP[] items = JsonConvert.DeserializeObject<StatusKVP[]>(commandValue);
                // Raw is set only after deserialization succeeds, so a malformed array leaves it
                // unset.
                printerStatus.Raw = commandValue;
                // Pairs are applied in order only when the first key is PS. An empty array or any
                // other first key sets the fallback code 99 instead.
                if (items.Length != 0 && items[0].key == "PS")
                {
                    foreach (var item in items)
                    {
                        PrinterUtil.SetPrinterStatus(printerStatus, item.key, item.value);
                    }
                }
                else
                {
                    PrinterUtil.SetPrinterStatus(printerStatus, "99", "");
                }
                LoggingUtil.EventLogging("Step", "Completed", $"{nameof(GetPrinterStatus)}");
            }
            catch(Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(GetPrinterStatus)}");
            }
            return printerStatus;
        }

        /// <summary>
        /// Parses NEXUS status text, which arrives as frames wrapped in STX (0x02) and ETX (0x03)
        /// characters. Frames are handled in order, so later frames pass the same keys to
        /// SetPrinterStatus again.
        /// </summary>
        [HttpPost("GetPrinterStatusNexus")]
        public PrinterStatus GetPrinterStatusNexus([FromBody] GenericValue command)
        {
            PrinterStatus printerStatus = new PrinterStatus();
            try
            {
                // Split by STX and ETX
                // Example:
                // Row 0: STX + "\r\nPD0: \r\n                                      \r\nSTATUS:PS0,1,\r\nSTATUS:10,READY,\r\nSTATUS:44,PAUSE,Not paused,\r\nSTATUS:A6,0.0.0.0,\r\nSTATUS:ES0,1,\r\nSTATUS:EU0,1,\r\nSTATUS:LB0,0,\r\nSTATUS:MC0,1,\r\nSTATUS:PH0,0,\r\nSTATUS:PB1,Ready,\r\nSTATUS:PB10,0,\r\nSTATUS:PB2,Ready,\r\nSTATUS:PB20,0,\r\nSTATUS:PB3,Ready,\r\nSTATUS:PB30,0,,\r\nSTATUS:A4,0,\r\nWARNING:W100,Overheat,\r\n" + ETX
                // Row 1: STX + "!!!Send a command of EA(print stop) or CA(cutter stop) after warning and error recovery.!!!,\r\nTYPE:EA,JOB:0\r\n" + ETX
                // Row 2: STX  + ",\r\nWARNING:W90,Overheat (Sensor),\r\nTYPE:W0,Sensor value:122%,WakeUp,\r\n\r\n\r\n\r\n" + ETX
                // Row 3: STX + "\r\nPD0: \r\n                                      \r\nSTATUS:PS0,1,\r\nSTATUS:10,READY,\r\nSTATUS:44,PAUSE,Not paused,\r\nSTATUS:A6,0.0.0.0,\r\nSTATUS:ES0,1,\r\nSTATUS:EU0,1,\r\nSTATUS:LB0,0,\r\nSTATUS:MC0,1,\r\nSTATUS:PH0,0,\r\nSTATUS:PB1,Ready,\r\nSTATUS:PB10,0,\r\nSTATUS:PB2,Ready,\r\nSTATUS:PB20,0,\r\nSTATUS:PB3,Ready,\r\nSTATUS:PB30,0,,\r\nSTATUS:A4,0,\r\nWARNING:W100,Overheat,\r\n" + ETX
                // Row 4: STX + "!!!Send a command of EA(print stop) or CA(cutter stop) after warning and error recovery.!!!,\r\nTYPE:EA,JOB:0\r\n" + ETX
                // Row 5: STX  + ",\r\nWARNING:W90,Overheat (Sensor),\r\nTYPE:W0,Sensor value:122%,WakeUp,\r\n\r\n\r\n\r\n" + ETX
                string[] printerStatusKVPsArray = command.value.Split(new[] { '\x02', '\x03' }, StringSplitOptions.RemoveEmptyEntries);
                
                // Raw holds the whole input before any frame is parsed, so it survives later parse
                // failures. A null value instead throws at the Split above, and Raw stays unset.
                printerStatus.Raw = command.value;
                if (printerStatusKVPsArray.Length != 0)
                {
                    for (int i = 0; i < printerStatusKVPsArray.Length; i++)
                    {
                        // Splitting on commas and line breaks turns "STATUS:PS0,1," into
                        // "STATUS:PS0" and "1". Whitespace-only tokens such as the padding line
                        // are kept, because only empty entries are dropped.
                        string[] printerStatusKVPs = printerStatusKVPsArray[i].Split(new[] { ",", "\r\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

                        string currentKey = null;
                        string currentValue = null;

                        foreach (string kvp in printerStatusKVPs)
                        {
                            // A token starting with STATUS:, WARNING: or ERROR: opens a pair whose
                            // key is that word and whose value is the rest. Tokens before the
                            // first such token in a frame, like "PD0: ", the "!!!" notice or
                            // "TYPE:EA", are ignored.
                            Match match = Regex.Match(kvp, @"^(STATUS|WARNING|ERROR):(.+)$");
                            if (match.Success)
                            {
                                // If we have a complete KVP pair, set the printerStatus properties
                                if (currentKey != null)
                                {
                                    // Opening a new pair flushes the previous one, so each pair
                                    // reaches SetPrinterStatus once, with all its tokens.
                                    PrinterUtil.SetPrinterStatus(printerStatus, currentKey, currentValue);
                                }

                                // Start a new KVP pair
                                currentKey = match.Groups[1].Value;
                                // Row 2 of the example gives key WARNING and value "W90,Overheat
                                // (Sensor),TYPE:W0,Sensor value:122%,WakeUp", since each token
                                // after WARNING:W90 is appended with a comma.
                                currentValue = match.Groups[2].Value;
                            }
                            else if (currentKey != null) //Extract Warning or Error message
                            {
                                // Multi-line value, append to the current value
                                currentValue += "," + kvp;
                            }
                        }
                        // If we have a complete KVP pair, set the printerStatus properties
                        if (currentKey != null)
                        {
                            // Flushes the frame's last pair. currentKey is reset for each frame,
                            // so a pair never spans two frames.
                            PrinterUtil.SetPrinterStatus(printerStatus, currentKey, currentValue);
                        }
                    }
                }
                else
                {
                    // Input with no frames at all, such as an empty string or only STX/ETX
                    // characters, gets the fallback code 99.
                    PrinterUtil.SetPrinterStatus(printerStatus, "99", "");
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(GetPrinterStatus)}");
            }
            return printerStatus;
        }

        /// <summary>
        /// The route template is a single parameter, so any one-segment POST under
        /// api/PrinterStatus that no literal route above claims reaches this action, and
        /// [ApiController] binds PrinterModel from the body. A current status of M0036 sends the
        /// offline command and M0037 the online one. Any other status sends nothing and returns the
        /// response as constructed.
        /// </summary>
        [HttpPost("{setPrinterOnlineOffline}")]
        public AIOT_API_Response setPrinterOnlineOffline(PrinterModel printer)
        {
            AIOT_API_Response aiotResponse = new AIOT_API_Response();

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterController)}: setPrinterOnlineOffline");

                if (printer.status == "M0036") //Online
                {
                    LoggingUtil.EventLogging("Step", "Set Offline", $"{nameof(setPrinterOnlineOffline)}");
                    if (printer.series.Contains(Classes.Constants.SATOPrinterSeries.NEXUSSeries))
                    {

                        // NEXUS Offline command:
                        // DC2 + "PA,23,CA,17,CURRENTSTATUS:0" + CR + LF
                        string command = "\x12" + "PA,23,CA,17,CURRENTSTATUS:0" + "\r\n";
                        // NEXUS printers confirm with an ACK (0x06) character in the reply;
                        // without it, the response keeps its constructed values.
                        string responseMsg = SendCommandHelper.SendCommandPrinterAPI(printer, command, true, 2500);
                        if (responseMsg.Contains('\x06'))
                        {
                            aiotResponse.ResponseCode = "GEN000";
                            aiotResponse.ResponseMessage = "Printer status is set to Offline.";
                        }
                    }
                    else
                    {
                        // Other series get the ESC-delimited SBPL form when SBPLProtocol is "0"
                        // and the caret form otherwise; this reply is not examined.
                        if (printer.SBPLProtocol == "0") // 0; SBPL
                        {
                            SendCommandHelper.SendCommandPrinterAPI(printer, "\x1b" + "A" + "\x1b" + "@" + "\x1b" + "Z", false, 1000);
                        }
                        else //1; SBPL2
                        {
                            SendCommandHelper.SendCommandPrinterAPI(printer, "^A^]^Z", false, 1000);
                        }
                        // Waits 2.5 seconds between the command and the DC2 PG status query, so
                        // the query reads the state after the switch. A reply containing PS4
                        // counts as offline.
                        Thread.Sleep(2500);
                        string responseMsg = SendCommandHelper.SendCommandPrinterAPI(printer, "\x12" + "PG", true, 2500);
                        if (responseMsg.Contains("PS4"))
                        {
                            aiotResponse.ResponseCode = "GEN000";
                            aiotResponse.ResponseMessage = "Printer status is set to Offline.";
                        }
                    }
                }
                else if (printer.status == "M0037") //Offline
                {
                    LoggingUtil.EventLogging("Step", "Set Online", $"{nameof(setPrinterOnlineOffline)}");
                    if (printer.series.Contains(Classes.Constants.SATOPrinterSeries.NEXUSSeries))
                    {
                        // NEXUS Online command:
                        // DC2 + "PA,23,CA,17,CURRENTSTATUS:1" + CR + LF
                        string command = "\x12" + "PA,23,CA,17,CURRENTSTATUS:1" + "\r\n";
                        string responseMsg = SendCommandHelper.SendCommandPrinterAPI(printer, command, true, 2500);
                        if (responseMsg.Contains('\x06'))
                        {
                            aiotResponse.ResponseCode = "GEN000";
                            aiotResponse.ResponseMessage = "Printer status is set to Online.";
                        }
                    }
                    else
                    {
                        if (printer.SBPLProtocol == "0") // 0; SBPL
                        {
                            SendCommandHelper.SendCommandPrinterAPI(printer, "\x1b" + "A" + "\x1b" + "OL" + "\x1b" + "Z", false, 1000);
                        }
                        else //1; SBPL2
                        {
                            SendCommandHelper.SendCommandPrinterAPI(printer, "^A^OL^Z", false, 1000);
                        }
                        Thread.Sleep(2500);
                        string responseMsg = SendCommandHelper.SendCommandPrinterAPI(printer, "\x12" + "PG", true, 2500);
                        // Here PS0 in the PG reply confirms online, mirroring the PS4 check in the
                        // offline branch.
                        if (responseMsg.Contains("PS0"))
                        {
                            aiotResponse.ResponseCode = "GEN000";
                            aiotResponse.ResponseMessage = "Printer status is set to Online.";
                        }
                    }
                }
                LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterController)}: setPrinterOnlineOffline");
            }
            catch (Exception ex)
            {
                // A null reply makes Contains throw, which ends up here as SBP003 with the
                // exception message.
                LoggingUtil.Log("Error", ex.ToString(), $"{nameof(setPrinterOnlineOffline)}");
                aiotResponse.ResponseCode = "SBP003";
                aiotResponse.ResponseMessage = "Exception Occurred: " + ex.Message;
            }

            return aiotResponse;
        }


        /// <summary>
        /// Target type for the JSON array in GetPrinterStatusFromCommand; Newtonsoft fills the
        /// public key and value fields from the matching property names.
        /// </summary>
        private struct StatusKVP
        {
            public string key;
            public string value;
        }
    }
}
