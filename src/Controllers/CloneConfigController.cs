/*
 * Exposes two POST endpoints for working with a printer's clone configuration package.
 * GenerateCloneConfigFile formats a command and sends it to the printer over Ethernet or USB. The
 * printer's ByteAvailable event feeds reply chunks through ReadMsg into _responseList, which the
 * request thread polls until the last chunk ends in ETX or NAK, or a retry limit is reached. The
 * collected bytes after the first 0x2C byte are written to clone.pkg under the temp path.
 * ExportCloneConfigFile then copies that file to a caller-chosen path and deletes it, so it only
 * has something to copy after a successful generate.
 */
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SATOPrinterAPI;
using Printer = SATOPrinterAPI.Printer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    public class CloneConfigController : Controller
    {
        /// <summary>
        /// ASCII end-of-text; a reply whose final chunk ends in this byte counts as complete.
        /// </summary>
        private const byte ETX = 0x03;
        /// <summary>
        /// ASCII negative acknowledge; the printer ending a reply with this byte is reported as a
        /// command error.
        /// </summary>
        private const byte NAK = 0x15;
        /// <summary>
        /// Hex text of byte 0x2C (ASCII comma), compared against the hex strings of the reply to
        /// find where the package data begins.
        /// </summary>
        private const string CLONE_DATA_SEPARATOR = "2C";

        /// <summary>
        /// Reply chunks in arrival order, appended by ReadMsg and read by the polling loop in
        /// GenerateCloneConfigFile.
        /// </summary>
        private readonly List<byte[]> _responseList = new List<byte[]>();

        [HttpPost("GenerateCloneConfigFile")]
        public AIOT_API_Response GenerateCloneConfigFile([FromBody] CommonSendCommand commonSendCommand)
        {
            AIOT_API_Response aiotResponse = new AIOT_API_Response();
            aiotResponse.APIName = "GenerateCloneConfigFile";
            aiotResponse.RawRequest = JsonConvert.SerializeObject(commonSendCommand);
            string ErrorMessage = "";
            Printer _printer = new Printer();

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CloneConfigController: GenerateCloneConfigFile");
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(commonSendCommand), "GenerateCloneConfigFile");
                
                if (!PrinterUtil.IsPrinterConnected(commonSendCommand.PrinterModel))
                {
                    aiotResponse.ResponseCode = ResponseConstant.SBPL_Response_Empty;
                    aiotResponse.ResponseMessage = ErrorMessage = "No Response from Printer";
                    return aiotResponse;
                }

                // The request's command is the format string and param1 fills its {0} placeholder.
                string sendCommandStr = string.Format(commonSendCommand.command, commonSendCommand.param1);
                string[] getStringInArray = null;
                int startingIndexOfRawCommand = 0;
                int loopRunCount = 0;

                _printer.Interface = PrinterUtil.GetInterfaceType(commonSendCommand.PrinterModel);
                if (_printer.Interface == Printer.InterfaceType.Ethernet)
                {
                    _printer.TCPIPAddress = commonSendCommand.PrinterModel.ipaddress;
                    _printer.TCPIPPort = commonSendCommand.PrinterModel.portno;
                }
                else if (_printer.Interface == Printer.InterfaceType.USB)
                {
                    _printer.USBPortID = commonSendCommand.PrinterModel.usbport;
                }

                _printer.PermanentConnect = true;
                // The handler is attached before Connect so that no reply bytes arriving after
                // connection are missed.
                _printer.ByteAvailable += new EventHandler<Printer.ByteAvailableEventArgs>(ReadMsg);
                _printer.Connect(1000, commonSendCommand.PrinterModel.tcpEncryption);

                SendCommandHelper.SendCommandPrinterAPI(_printer, sendCommandStr, false, commonSendCommand.PrinterModel.tcpEncryption, 2500);
                Thread.Sleep(5000);

                // Holds the last byte of the most recent non-empty chunk; an empty chunk leaves
                // the previous value in place.
                byte validCommand = 0;
                // Timing: 5 s before the loop, then 10 s per pass. With no data at all, the break
                // fires on the pass where loopRunCount is 11, about 115 s in total. Once data has
                // arrived but never ends in ETX, it stops when loopRunCount passes 30.
                while (_responseList.Count == 0 || validCommand != ETX) 
                {
                    if (_responseList.Count > 0)
                    {
                        byte[] lastResponse = _responseList[_responseList.Count - 1];
                        if (lastResponse.Length > 0)
                        {
                            validCommand = lastResponse[lastResponse.Length - 1];
                        }
                        if (loopRunCount > 30 && validCommand != ETX)
                        {
                            break;
                        }
                        if (validCommand == ETX || validCommand == NAK)
                        {
                            break;
                        }
                    }
                    
                    if (loopRunCount > 10 && _responseList.Count == 0)
                    {
                        break;
                    }
                    Thread.Sleep(10000);
                    loopRunCount += 1;
                }

                // Each of these early returns sets ResponseMessage itself and skips the
                // ErrorMessage check at the end of the method.
                if (_responseList.Count == 0)
                {
                    _printer.Disconnect();
                    aiotResponse.ResponseCode = ResponseConstant.SBPL_Response_Empty;
                    aiotResponse.ResponseMessage = ErrorMessage = "No Response from Printer";
                    return aiotResponse;
                }
                
                if (validCommand == NAK)
                {
                    _printer.Disconnect();
                    aiotResponse.ResponseCode = ResponseConstant.SBPL_Response_Error;
                    aiotResponse.ResponseMessage = ErrorMessage = "SBPL Command Error (NAK)";
                    return aiotResponse;
                }
                if (validCommand != ETX)
                {
                    _printer.Disconnect();
                    aiotResponse.ResponseCode = ResponseConstant.SBPL_Response_Incomplete;
                    aiotResponse.ResponseMessage = ErrorMessage = "Incomplete Response from Printer";
                    return aiotResponse;
                }

                // Chunks are joined in arrival order into one buffer before conversion to hex
                // text.
                byte[] res = new byte[] { };
                for (int i = 0; i < _responseList.Count; i++)
                {
                    res = res.Concat(_responseList[i]).ToArray();
                }
                // The separator test below only matches if each entry has the two-character
                // uppercase form of "2C".
                string[] hexString = CommonUtil.ByteArrayToHexStringArray(res);
                
                Thread.Sleep(200);
                if (hexString != null && hexString.Length > 0)
                {
                    //Parsing Response String List.
                    for (int i = 0; i < hexString.Length; i++)
                    {
                        // Only the first 0x2C counts. For hex {"41","2C","0A","03"}, start becomes
                        // 2 and the package is bytes 0x0A 0x03, so the trailing ETX stays in the
                        // file. If no 0x2C appears, start stays 0 and every byte is kept.
                        if (hexString[i] == CLONE_DATA_SEPARATOR)
                        {
                            startingIndexOfRawCommand = i + 1;
                            break;
                        }
                    }
                    
                    getStringInArray = new string[hexString.Length - startingIndexOfRawCommand];
                    Array.Copy(hexString, startingIndexOfRawCommand, getStringInArray, 0, hexString.Length - startingIndexOfRawCommand);
                    // Turns the hex strings back into raw bytes for the package file.
                    byte[] packageBytes = Array.ConvertAll(getStringInArray, s => Convert.ToByte(s, 16));
                    
                    string clone_Path = FilePathConstant.CLONE_CONFIG_PATH;
                    string temp_Path = FilePathConstant.TEMP_PATH;
                    string tempFile_Path = Path.Combine(temp_Path, "clone.pkg");
                    
                    // CreateDirectory does nothing if the directory already exists, so these calls
                    // are safe to repeat.
                    Directory.CreateDirectory(temp_Path);
                    Directory.CreateDirectory(clone_Path);
                    
                    // Any clone.pkg left from an earlier run is removed before the new package is
                    // written.
                    if (System.IO.File.Exists(tempFile_Path))
                    {
                        System.IO.File.Delete(tempFile_Path);
                    }

                    System.IO.File.WriteAllBytes(Path.GetFullPath(tempFile_Path), packageBytes);
                }
                else
                {
                    // The message set here is moved into ResponseMessage by the final block, which
                    // also keeps the code from being overwritten with success.
                    aiotResponse.ResponseCode = ResponseConstant.SBPL_Response_Empty;
                    ErrorMessage = "SBPL Command no response from Printer";
                }
                
                _printer.Disconnect();

                LoggingUtil.EventLogging("Step", "Completed", "CloneConfigController: GenerateCloneConfigFile");
            }
            catch (Exception ex)
            {
                // Reached on any exception after the Printer object is built, including failures
                // in Connect, parsing or file writes.
                _printer.Disconnect();
                LoggingUtil.Log("Error", ex.ToString(), "GenerateCloneConfigFile");
                aiotResponse.ResponseCode = ResponseConstant.CSharp_Exception;
                ErrorMessage = ex.Message;
            }

            // Success is only reported when no branch set an error message; the early returns
            // never reach this point.
            if(ErrorMessage == "")
            {
                aiotResponse.ResponseCode = ResponseConstant.Generic_Success;
            }
            else
            {
                aiotResponse.ResponseMessage = ErrorMessage;
            }

            return aiotResponse;
        }

        [HttpPost("ExportCloneConfigFile")]
        public AIOT_API_Response ExportCloneConfigFile([FromBody] GenericValue exportFilePath)
        {
            AIOT_API_Response aiotResponse = new AIOT_API_Response();
            aiotResponse.APIName = "ExportNFCFile";
            aiotResponse.RawRequest = JsonConvert.SerializeObject(exportFilePath);
            string ErrorMessage = "";

            try
            {
                // An empty path skips the export but still returns Generic_Success, since
                // ErrorMessage stays empty.
                if (exportFilePath.value != "")
                {
                    LoggingUtil.EventLogging("Step", "Started", "CloneConfigController: ExportCloneConfigFile");
                    string tempFile_Path = Path.Combine(FilePathConstant.TEMP_PATH, "clone.pkg");
                    // A plain string comparison: a request naming the exact temp path string skips
                    // both the copy and the deletion.
                    if (tempFile_Path != exportFilePath.value)
                    {
                        // Overwrites any existing file at the target. If clone.pkg is missing, for
                        // example after an earlier export deleted it, this throws and the catch
                        // reports the exception.
                        System.IO.File.Copy(tempFile_Path, Path.GetFullPath(exportFilePath.value), true);
                        LoggingUtil.EventLogging("Step", "Success saving clone file", "CloneConfigController: ExportCloneConfigFile");
                        Thread.Sleep(500);
                        // The temp package is removed after copying, so each generated file can be
                        // exported once.
                        if (System.IO.File.Exists(tempFile_Path))
                        {
                            System.IO.File.Delete(tempFile_Path);
                        }
                    }
                    LoggingUtil.EventLogging("Step", "Completed", "CloneConfigController: ExportCloneConfigFile");
                }
                else
                {
                    LoggingUtil.EventLogging("Step", "Saving clone file is aborted as path is empty", "CloneConfigController: ExportCloneConfigFile");
                }
                
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ExportCloneConfigFile");
                aiotResponse.ResponseCode = ResponseConstant.CSharp_Exception;
                ErrorMessage = "Exception Occurred: " + ex.Message;
            }

            if (ErrorMessage == "")
            {
                aiotResponse.ResponseCode = ResponseConstant.Generic_Success;
            }
            else
            {
                aiotResponse.ResponseMessage = ErrorMessage;
            }

            return aiotResponse;
        }
        
        /// <summary>
        /// Runs on the printer's event and stores each chunk as delivered; chunk boundaries are
        /// kept so the caller can check the last byte of the latest chunk.
        /// </summary>
        private void ReadMsg(object sender, Printer.ByteAvailableEventArgs e)
        {
            byte[] tempByteArray = e.Data;
            _responseList.Add(tempByteArray);
        }
    }
}
