/*
 * Builds a printer configuration package and serves it through two POST endpoints. GenerateNFCFile
 * calls ValidateExportNFC, which maps the requested interface and application to section
 * identifiers, queries the printer for the common, interface and application sections, and keeps
 * the replies in instance fields. GetMergedString then takes the wanted setting lines from those
 * replies through GetCommandStr and its helpers, and calculateConfg wraps each section into
 * completeSBPLCmd. That text goes into a temporary .txt file, which is zipped into a temporary
 * .AIOTNFC file and checked against an 888-byte limit. ExportNFCFile relies on that temporary
 * .AIOTNFC file being present and copies it to the caller's path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SATOPrinterAPI;
using System.Linq;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Reached under api/ExportNFC. The identifier, reply and builder fields below carry state from
    /// ValidateExportNFC into GetMergedString on the same instance, so those two must run in that
    /// order.
    /// </summary>
    [Route("api/[controller]")]
    public class ExportNFCController : Controller
    {
        /// <summary>
        /// Starts as a new default instance and is replaced by the configured settings in the
        /// constructor. If loading fails, the default instance stays.
        /// </summary>
        AppSettings appSettings = new AppSettings();

        /// <summary>
        /// Section identifier for the common settings. It is sent in the first printer query and
        /// labels the common section of the output.
        /// </summary>
        private string CommonIdentifier = "CA";

        /// <summary>
        /// Set by ValidateExportNFC from the requested interface. It holds either a single
        /// identifier or the marker "IW/IL" for Wi-Fi. The marker is not sent as-is; it selects the
        /// path that queries IW and, except on the PW208NX, PW208mNX and PW4NX series, IL as well.
        /// </summary>
        private string InterfaceIdentifier = "";

        /// <summary>
        /// Set by ValidateExportNFC from the requested application; unknown names fall back to
        /// "SB".
        /// </summary>
        private string ApplicationIdentifier = "";

        /// <summary>
        /// Printer reply to the common-settings query; stays empty until ValidateExportNFC runs.
        /// </summary>
        private string cmdReply_Common = "";

        /// <summary>
        /// Reply to the single interface query, or to the IL query on the Wi-Fi path. It stays
        /// empty on the Wi-Fi path for the PW208NX, PW208mNX and PW4NX series, which are not asked
        /// for IL.
        /// </summary>
        private string cmdReply_Interface = "";

        /// <summary>
        /// Reply to the IW query; filled only on the Wi-Fi path.
        /// </summary>
        private string cmdReply_InterfaceIW = "";

        /// <summary>
        /// Reply to the application query.
        /// </summary>
        private string cmdReply_Application = "";

        /// <summary>
        /// Copied from the request only for the LAN and Wi-Fi interfaces. When it is true,
        /// GetMergedString also takes the interface's own IP address line.
        /// </summary>
        private bool? InclIPSettings = false;

        /// <summary>
        /// Collects every wrapped section built by calculateConfg, and GenerateNFCFile writes all
        /// of its content to the text file. It starts empty with each instance and is only appended
        /// to, apart from the prefix that GetMergedString inserts for merged output.
        /// </summary>
        private StringBuilder completeSBPLCmd = new StringBuilder();

        private Regex reg = new Regex("^[a-zA-Z0-9]*$");

        /// <summary>
        /// Loads the configured settings. An exception from loading is logged and swallowed, and
        /// appSettings then keeps its default instance.
        /// </summary>
        public ExportNFCController()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "ExportNFCController");
                appSettings = ConfigurationHelper.AppSettings;
                LoggingUtil.EventLogging("Step", "Completed", "ExportNFCController");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ExportNFCController");
            }
        }


        /// <summary>
        /// Copies the package left by GenerateNFCFile from the fixed temp path to ExportPath,
        /// overwriting any file already there, and then removes the temp copy. The paths are
        /// compared as plain strings, so only an identical string skips the copy, and that request
        /// still reports success. A missing temp file makes File.Copy throw, which results in
        /// GEN002 with the exception message.
        /// </summary>
        [Route("ExportNFCFile")]
        [HttpPost]
        public AIOT_API_Response ExportNFCFile([FromBody] ExportNFCPath exportNFCPath)
        {
            AIOT_API_Response apiResp = new AIOT_API_Response();

            apiResp.APIName = "ExportNFCFile";
            // Echoes the request as JSON so the response shows what was asked.
            apiResp.RawRequest = JsonConvert.SerializeObject(exportNFCPath);

            string TempPath = FilePathConstant.TEMP_PATH;
            // The file name is fixed, so every request works on the same temp package; a newer
            // GenerateNFCFile call replaces whatever an earlier one left.
            string TempFile = Path.Combine(TempPath, "YourFile.AIOTNFC");
            string errorMessage = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "ExportNFCController: ExportNFCFile");
                

                    if (TempFile != exportNFCPath.ExportPath)
                    {
                       
                        System.IO.File.Copy(TempFile, System.IO.Path.GetFullPath(exportNFCPath.ExportPath), true);
                        Thread.Sleep(500);
                        // The temp package is deleted after a copy, so a second export needs a new
                        // GenerateNFCFile call first or File.Copy finds no source.
                        if (System.IO.File.Exists(TempFile))
                            System.IO.File.Delete(TempFile);
                    }
              

                
                LoggingUtil.EventLogging("Step", "Completed", "ExportNFCController: ExportNFCFile");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ExportNFCFile");
                apiResp.ResponseCode = "GEN002";
                errorMessage = "Exception Occurred: " + ex.Message;
            }
            // An empty message means no exception occurred, so the success code is set. Otherwise
            // the GEN002 set in the catch stays and the message is attached.
            if (errorMessage == "")
            {
                apiResp.ResponseCode = "GEN000";
            }
            else
            {
                apiResp.ResponseMessage = errorMessage;
            }
            return apiResp;
        }

        /// <summary>
        /// Queries the printer, builds the command text, writes it to a temp .txt file and zips
        /// that file into the temp .AIOTNFC package that ExportNFCFile copies. A package over the
        /// size limit is still left in place; only the FMF001 code and its message report the
        /// overrun. Any exception deletes both temp files and returns GEN002 with the exception
        /// message.
        /// </summary>
        [Route("GenerateNFCFile")]
        [HttpPost]
        public AIOT_API_Response GenerateNFCFile([FromBody] ExportNFC exportNFC)
        {
            AIOT_API_Response apiResp = new AIOT_API_Response();

            apiResp.APIName = "GenerateNFCFile";
            apiResp.RawRequest = JsonConvert.SerializeObject(exportNFC);

            string errorMessage = "";
            string NFCConfigFolderPath = FilePathConstant.NFC_CONFIG_PATH;
            string TempFolderPath = FilePathConstant.TEMP_PATH;
            string TempTXTFile = Path.Combine(TempFolderPath, "YourFile.txt");
            string TempNFCFile = Path.Combine(TempFolderPath, "YourFile.AIOTNFC");
            // Declared outside the try so the catch can close whichever of them was opened before
            // a failure.
            StreamWriter writer = null;
            ZipOutputStream zipStream = null;
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "ExportNFCController: GenerateNFCFile");
                // ValidateExportNFC fills the reply fields that GetMergedString reads, so it must
                // run first. A false result returns at once, before any file is created or
                // touched.
                if (ValidateExportNFC(exportNFC))
                {
                    // Appends every section to completeSBPLCmd. Errors inside are rethrown, so
                    // they reach the catch below.
                    GetMergedString(exportNFC);

                    
                    // CreateDirectory does nothing when a folder already exists, so both calls can
                    // run on every request.
                    Directory.CreateDirectory(TempFolderPath);
                    Directory.CreateDirectory(NFCConfigFolderPath);

                    // The file is opened below in Append mode, so an old file is removed first;
                    // without that, the new commands would follow the old ones.
                    if (System.IO.File.Exists(TempTXTFile))
                    {
                        System.IO.File.Delete(TempTXTFile);
                    }
                    //write the txt file
                    using (writer = new StreamWriter(System.IO.File.Open(TempTXTFile, FileMode.Append)))
                    {
                        writer.Write(completeSBPLCmd.ToString());
                        Thread.Sleep(15);
                        writer.Close();
                    }

                   

                    // Makes the code-page encodings available to the process before the zip
                    // library is used.
                    System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                    using (zipStream = new ZipOutputStream(System.IO.File.Create(TempNFCFile)))
                    {
                        // Zip64 is switched off so the archive uses the plain zip format, and
                        // level 4 sits between the fastest and the strongest compression.
                        zipStream.UseZip64 = UseZip64.Off;
                        zipStream.SetLevel(4);

                        byte[] buffer = new byte[4096];

                        // The archive holds one entry named after the text file, YourFile.txt.
                        ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(Path.GetFileName(TempTXTFile));

                        // Crc and size are handled by the library for seakable streams
                        // so no need to do them here.

                        entry.DateTime = DateTime.Now;
                        zipStream.PutNextEntry(entry);

                        using (FileStream fs = System.IO.File.OpenRead(TempTXTFile))
                        {

                            // Copies in 4096-byte chunks. The last Read returns 0, the matching
                            // Write adds nothing, and the loop ends. An empty command text gives
                            // an entry with no data.
                            int sourceBytes;
                            do
                            {
                                sourceBytes = fs.Read(buffer, 0, buffer.Length);
                                zipStream.Write(buffer, 0, sourceBytes);
                            } while (sourceBytes > 0);
                        }


                        // Finish writes the end of the archive, so the length read next is the
                        // full package size that the limit is checked against. It is read before
                        // Close, while the stream is still open.
                        zipStream.Finish();
                        long zipFileLength = zipStream.Length;
                        zipStream.Close();
                        // The text file is only an intermediate step; once it is zipped it is
                        // removed, and the package is the only output.
                        if (System.IO.File.Exists(TempTXTFile))
                        {
                            System.IO.File.Delete(TempTXTFile);
                        }
                        // The check leaves the .AIOTNFC file in place. For example, a 900-byte
                        // package sets FMF001 and a message, and the code after the try keeps
                        // FMF001 because the message is not empty.
                        if(zipFileLength > 888)
                        {
                            apiResp.ResponseCode = "FMF001";
                            errorMessage = "AIOTNFC File Size Exceeded Maximum File Size (888 bytes)";
                        }
                    }

                }
                else
                {
                    // A failed validation returns here, before the code after the try, with a
                    // fixed message; the details are only in the log.
                    apiResp.ResponseCode = "GEN002";
                    apiResp.ResponseMessage = "Exception Occurred in the sub functions, please check log for more info.";
                    return apiResp;
                }

               


                LoggingUtil.EventLogging("Step", "Completed", "ExportNFCController: GenerateNFCFile");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GenerateNFCFile");
                // Either may not have been made yet; Close finishes a zip that is still open.
                zipStream?.Close();
                writer?.Close();
                // Both temp files are removed so a later ExportNFCFile call cannot copy a partly
                // written package.
                if (System.IO.File.Exists(TempTXTFile))
                {
                    System.IO.File.Delete(TempTXTFile);
                }
                if (System.IO.File.Exists(TempNFCFile))
                {
                    System.IO.File.Delete(TempNFCFile);
                }
                apiResp.ResponseCode = "GEN002";
                errorMessage = "Exception Occurred: " + ex.Message;
            }
            // An empty message means success; otherwise FMF001 or GEN002 keeps its code and gets
            // the message.
            if (errorMessage == "")
            {
                apiResp.ResponseCode = "GEN000";
            }
            else
            {
                apiResp.ResponseMessage = errorMessage;
            }
            return apiResp;
        }

        /// <summary>
        /// Maps the requested interface and application to identifiers, then queries the printer
        /// for the common, interface and application sections and stores each reply for
        /// GetMergedString. It returns true only when no reply contains the text "Exception", the
        /// common and application replies are not empty, and at least one of the two interface
        /// replies is not empty. Exceptions are logged and give false.
        /// </summary>
        private Boolean ValidateExportNFC(ExportNFC exportNFC)
        {
            

            try
            {

                LoggingUtil.EventLogging("Step", "Started", "ExportNFCController: ValidateExportNFC");
                // The IPv4 and IPv6 variants of each medium share one identifier; the IP version
                // only matters later, when GetMergedString picks setting names. Unknown names fall
                // back to IL.
                switch (exportNFC.ExportNFCData.Interface)
                {
                    case "LAN_ipv4":
                        InterfaceIdentifier = "IL";
                        // Only the LAN and Wi-Fi cases copy InclIPAddress. For the other
                        // interfaces InclIPSettings keeps its current value, which starts as
                        // false.
                        InclIPSettings = exportNFC.ExportNFCData.InclIPAddress;
                        break;
                    case "LAN_ipv6":
                        InterfaceIdentifier = "IL";
                        InclIPSettings = exportNFC.ExportNFCData.InclIPAddress;
                        break;
                    case "WIFI_ipv4":
                        // IW/IL is a marker, not an identifier sent to the printer; it selects the
                        // two-query path below.
                        InterfaceIdentifier = "IW/IL";
                        InclIPSettings = exportNFC.ExportNFCData.InclIPAddress;
                        break;
                    case "WIFI_ipv6":
                        InterfaceIdentifier = "IW/IL";
                        InclIPSettings = exportNFC.ExportNFCData.InclIPAddress;
                        break;
                    case "IEEE_1284":
                        InterfaceIdentifier = "II";
                        break;
                    case "rs232c":
                        InterfaceIdentifier = "IR";
                        break;
                    case "usb":
                        InterfaceIdentifier = "IU";
                        break;
                    case "bluetooth":
                        InterfaceIdentifier = "IB";
                        break;
                    default:
                        InterfaceIdentifier = "IL";
                        break;
                }

                // An unknown application falls back to SB, but GetMergedString finds no setting
                // names for that unknown name, so its section stays empty.
                switch (exportNFC.ExportNFCData.Application)
                {
                    case "SBPL":
                        ApplicationIdentifier = "SB";
                        break;
                    case "SZPL":
                        ApplicationIdentifier = "SZ";
                        break;
                    case "SIPL":
                        ApplicationIdentifier = "SI";
                        break;
                    case "SDPL":
                        ApplicationIdentifier = "SD";
                        break;
                    case "STCL":
                        ApplicationIdentifier = "ST";
                        break;
                    case "SMGL":
                        ApplicationIdentifier = "SM";
                        break;
                    case "SPGL":
                        ApplicationIdentifier = "SG";
                        break;
                    case "DIRECT PRINT":
                        ApplicationIdentifier = "SQ";
                        break;
                    default:
                        ApplicationIdentifier = "SB";
                        break;
                }

                // Each query is an identifier framed by the same control characters, and the
                // common section is always queried first.
                string printCmdReplyCommon = "\u0012PB," + CommonIdentifier + "\u0004";

                cmdReply_Common = SendCommandHelper.SendCommandPrinterAPI(exportNFC.PrinterModel, printCmdReplyCommon, true);
                ////Sleep added to avoid comms error(unable to execute) 
                Thread.Sleep(200);

                // Non-Wi-Fi interfaces need one query; the Wi-Fi marker instead sends IL and then
                // IW.
                if (!InterfaceIdentifier.Equals("IW/IL"))
                {
                    string printCmdReplyInterface = "\u0012PB," + InterfaceIdentifier + "\u0004";
                    cmdReply_Interface = SendCommandHelper.SendCommandPrinterAPI(exportNFC.PrinterModel, printCmdReplyInterface, true);
                }

                else
                {
                    string printCmdReplyInterfaceIW = "";
                    // The PW208NX, PW208mNX and PW4NX series are not asked for IL, so
                    // cmdReply_Interface stays empty for them and only the IW reply counts.
                    if (!(exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208NXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208mNXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW4NXSeries)))
                    {
                        printCmdReplyInterfaceIW = "\u0012PB,IL\u0004";
                        cmdReply_Interface = SendCommandHelper.SendCommandPrinterAPI(exportNFC.PrinterModel, printCmdReplyInterfaceIW, true);
                        //Sleep added to avoid comms error(unable to execute) 
                        Thread.Sleep(200);
                    }
                        
                    printCmdReplyInterfaceIW = "\u0012PB,IW\u0004";
                    cmdReply_InterfaceIW = SendCommandHelper.SendCommandPrinterAPI(exportNFC.PrinterModel, printCmdReplyInterfaceIW, true);
                }

                ////Sleep added to avoid comms error(unable to execute) 
                Thread.Sleep(200);

                string printCmdReplyApplication = "\u0012PB," + ApplicationIdentifier + "\u0004";
                cmdReply_Application = SendCommandHelper.SendCommandPrinterAPI(exportNFC.PrinterModel, printCmdReplyApplication, true);

                // cmdReply_InterfaceIW stays empty outside the Wi-Fi path, so the interface test
                // accepts either reply. For example, a USB request passes with only
                // cmdReply_Interface filled, and a PW4NX Wi-Fi request passes with only
                // cmdReply_InterfaceIW filled.
                if (
                    cmdReply_Common.Contains("Exception") == false &&
                    cmdReply_Interface.Contains("Exception") == false &&
                    cmdReply_InterfaceIW.Contains("Exception") == false &&
                    cmdReply_Application.Contains("Exception") == false &&
                    cmdReply_Common != "" &&
                    ((cmdReply_Interface != "" || cmdReply_InterfaceIW != "") &&
                    cmdReply_Application != "")
                    )
                {
                    LoggingUtil.EventLogging("Step", "Completed", "ExportNFCController: ValidateExportNFC");
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ValidateExportNFC");
                return false;
            }
        }

        /// <summary>
        /// Turns each stored reply into a set of setting lines and appends one wrapped section per
        /// reply to completeSBPLCmd: common first, then interface (IL before IW on Wi-Fi), then
        /// application. The setting names depend on the interface, IP version, Wi-Fi mode,
        /// application and printer series. For series in AllZeusPrinters, the sections are joined
        /// into one command with a single prefix added at the end; otherwise each section carries
        /// its own prefix. Errors are logged and rethrown to GenerateNFCFile.
        /// </summary>
        private void GetMergedString(ExportNFC exportNFC)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "ExportNFCController: GetMergedString");

                List<string> zeusList = new();
                zeusList.AddRange(SATOPrinterSeries.AllZeusPrinters);
               

                // Decides the wrapping style for every calculateConfg call below and whether the
                // final prefix is added.
                bool shouldMergeIntoOneCommand = zeusList.Contains(exportNFC.PrinterModel.series);

                // An empty reply is skipped, which leaves its section out of the package.
                if (String.IsNullOrEmpty(cmdReply_Common) == false)
                {
                    var formattedStrCMDReplyCommon = FormatStringCommand(cmdReply_Common);
                   
                    var SBPLCmdContentCommon = new StringBuilder();
                    
                    // Only these names are copied from the common reply; any other lines in the
                    // reply are dropped.
                    List<string> sbplCmdListCommon = new List<string> { "SPEED", "LEVEL", "LABELV", "LABELH", "BASEV", "BASEH", "TYPE", "SENSOR", "LANGUAGE", "TIMEZONE", "AUTO_POWER_OFF", "POWER_SAVE", "ADJUSTPITCH", "ADJUSTOFFSET", "RB_NEND", "PRIORITY", "LB_NEND", "UNIT"};
                    
                    GetCommandStr(sbplCmdListCommon, formattedStrCMDReplyCommon, SBPLCmdContentCommon, "CA", exportNFC);

                    calculateConfg(SBPLCmdContentCommon, completeSBPLCmd, "CA", shouldMergeIntoOneCommand);
                }

                if (String.IsNullOrEmpty(cmdReply_Interface) == false || String.IsNullOrEmpty(cmdReply_InterfaceIW) == false)
                {
                    // On the Wi-Fi path this is the IL reply, or an empty string for the three
                    // series that skip IL.
                    var formattedStrCMDReplyInterface = FormatStringCommand(cmdReply_Interface);
                    var SBPLCmdContentInterface = new StringBuilder();
                    var SBPLCmdContentIW = new StringBuilder();
                    string[] sbplcmdsinter = new string[] { };
                    // Non-Wi-Fi interfaces build one section under InterfaceIdentifier. An
                    // interface name that matches none of the cases below leaves the list empty,
                    // so no section is added.
                    if (exportNFC.ExportNFCData.Interface != "WIFI_ipv6" && exportNFC.ExportNFCData.Interface != "WIFI_ipv4")
                    {
                        if (exportNFC.ExportNFCData.Interface == "LAN_ipv4")
                        {
                            sbplcmdsinter = new string[] { "DHCPv4_LAN", "IPv4_SUBNETMASK_LAN", "IPv4_DEFGATEWAY_LAN", "IPv4_DNSPrimaryIPAddress_LAN", "IPv4_DNSSecondaryIPAddress_LAN", "PROTOCOL", "STATUS5_BCC", "SNTP_ENABLED", "NTP_IPv4_ADD", "SNTP_ERROR", "SNMP_SYSCONTACT", "SNMP_SYSNAME", "SNMP_SYSLOCATION", "SNMP", "LPD", "FTP", "SELECT_NETWORK" };
                        }
                        if (exportNFC.ExportNFCData.Interface == "LAN_ipv6")
                        {
                            sbplcmdsinter = new string[] { "IPv6_ADDSET_LAN", "IPv6_ROUTER_LAN", "IPv6_PREFIX_LAN", "IPv6_DNSPrimaryIPAddress_LAN", "PROTOCOL", "STATUS5_BCC", "SNTP_ENABLED", "NTP_IPv4_ADD", "SNTP_ERROR", "SNMP_SYSCONTACT", "SNMP_SYSNAME", "SNMP_SYSLOCATION", "SNMP", "LPD", "FTP", "SELECT_NETWORK" };
                        }
                        //this only applies to Zeus
                        if (SATOPrinterSeries.AllZeusPrinters.Contains(exportNFC.PrinterModel.series))
                        {
                            // The Zeus filter runs before the IEEE_1284, rs232c, usb and bluetooth
                            // lists are assigned. None of those lists contains SELECT_NETWORK, so
                            // the order does not change the result.
                            sbplcmdsinter = sbplcmdsinter.Where(s => s != "SELECT_NETWORK").ToArray();
                        }
                            
                        if (exportNFC.ExportNFCData.Interface == "IEEE_1284")
                        {
                            sbplcmdsinter = new string[] { "PROTOCOL", "STATUS5_BCC" };
                        }
                        if (exportNFC.ExportNFCData.Interface == "rs232c")
                        {
                            sbplcmdsinter = new string[] { "BOURATE", "DATABIT", "PARITYBIT", "STOPBIT", "CONTROL", "STATUS5_BCC" };
                            // Append returns a new sequence, so the result is stored back; Zeus
                            // series get an RS232C line at the end of the list.
                            if(SATOPrinterSeries.AllZeusPrinters.Contains(exportNFC.PrinterModel.series))
                                sbplcmdsinter = sbplcmdsinter.Append("RS232C").ToArray();
                        }
                            
                        if (exportNFC.ExportNFCData.Interface == "usb")
                        {
                            sbplcmdsinter = new string[] { "PROTOCOL", "STATUS5_BCC" };
                            if (SATOPrinterSeries.AllZeusPrinters.Contains(exportNFC.PrinterModel.series))
                                sbplcmdsinter = sbplcmdsinter.Append("USB").ToArray();
                        }
                            
                        if (exportNFC.ExportNFCData.Interface == "bluetooth")
                        {
                            sbplcmdsinter = new string[] { "BLUETOOTH", "PROTOCOL", "BLUELEVEL", "PINCODE", "CRC" };
                        }

                        var sbplCmdListInterface = new List<string>(sbplcmdsinter);
                        // InclIPSettings is nullable, so only an explicit true adds the address
                        // line; false or null leave it out.
                        if (InclIPSettings == true)
                        {
                            if (exportNFC.ExportNFCData.Interface == "LAN_ipv6")
                            {
                                sbplCmdListInterface.Add("IPv6_ADDRESS_LAN");
                            }
                            if (exportNFC.ExportNFCData.Interface == "LAN_ipv4")
                            {
                                sbplCmdListInterface.Add("IPv4_ADDRESS_LAN");
                            }
                        }
                        // The identifier passed here also decides which post-processing
                        // GetCommandStr applies, such as the IL address defaults.
                        GetCommandStr(sbplCmdListInterface, formattedStrCMDReplyInterface, SBPLCmdContentInterface, InterfaceIdentifier, exportNFC);

                        calculateConfg(SBPLCmdContentInterface, completeSBPLCmd, InterfaceIdentifier, shouldMergeIntoOneCommand);
                    }
                    else
                    {
                        var formattedStrCMDReplyInterfaceIW = FormatStringCommand(cmdReply_InterfaceIW);
                        
                        
                        string[] sbplcmdsinterIL = new string[] { };
                        List<string> sbplCmdListInterfaceIL = new();
                        // For the three series that skip IL, sbplCmdListInterfaceIL stays empty,
                        // and the check before the IL call below keeps that section from being
                        // built.
                        if (!(exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208NXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208mNXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW4NXSeries)))
                        {
                            sbplcmdsinterIL = new string[] { "PROTOCOL", "SNTP_ENABLED", "NTP_IPv4_ADD", "SNTP_ERROR", "SNMP_SYSCONTACT", "SNMP_SYSNAME", "SNMP_SYSLOCATION", "SNMP", "LPD", "FTP", "SELECT_NETWORK" };
                            //this only applies to Zeus
                            if (SATOPrinterSeries.AllZeusPrinters.Contains(exportNFC.PrinterModel.series))
                            {
                                sbplcmdsinterIL = sbplcmdsinterIL.Where(s => s != "SELECT_NETWORK").ToArray();
                            }
                            sbplCmdListInterfaceIL = new List<string>(sbplcmdsinterIL);
                        }
                        // WLANMODE is read from the IW reply. The value "1" adds CHANNEL to the IW
                        // list; any other value leaves it out.
                        string wifiType = CommandUtil.GetFieldValueFromSBPL(formattedStrCMDReplyInterfaceIW, "WLANMODE");
                        string[] sbplcmdsinterIW = new string[] { };
                        if (exportNFC.ExportNFCData.Interface == "WIFI_ipv4")
                        {
                            if (wifiType == "1")
                            {
                                sbplcmdsinterIW = new string[] { "DHCPv4_WLAN", "IPv4_SUBNETMASK_WLAN", "IPv4_DEFGATEWAY_WLAN", "IPv4_DNSPrimaryIPAddress_WLAN", "IPv4_DNSSecondaryIPAddress_WLAN", "WLANMODE", "ESSID", "HIDEESSID", "CHANNEL", "WLANNETWORKSECINF", "WLANNETWORKSECAD", "WEPAUTH", "WEPKEYINDEX", "WPAAUTH", "WIFI_DEVICE_NAME" };
                            }

                            else
                            {
                                sbplcmdsinterIW = new string[] { "DHCPv4_WLAN", "IPv4_SUBNETMASK_WLAN", "IPv4_DEFGATEWAY_WLAN", "IPv4_DNSPrimaryIPAddress_WLAN", "IPv4_DNSSecondaryIPAddress_WLAN", "WLANMODE", "ESSID", "HIDEESSID", "WLANNETWORKSECINF", "WLANNETWORKSECAD", "WEPAUTH", "WEPKEYINDEX", "WPAAUTH", "WIFI_DEVICE_NAME" };
                                
                            }
                            
                        }
                        if (exportNFC.ExportNFCData.Interface == "WIFI_ipv6")
                        {
                            if (wifiType == "1")
                            {
                                sbplcmdsinterIW = new string[] { "IPv6_ADDSET_WLAN", "IPv6_ROUTER_WLAN", "IPv6_PREFIX_WLAN", "IPv6_DNSPrimaryIPAddress_WLAN", "WLANMODE", "ESSID", "HIDEESSID", "CHANNEL", "WLANNETWORKSECINF", "WLANNETWORKSECAD", "WEPAUTH", "WEPKEYINDEX", "WPAAUTH", "WIFI_DEVICE_NAME" };
                            }

                            else
                            {
                                sbplcmdsinterIW = new string[] { "IPv6_ADDSET_WLAN", "IPv6_ROUTER_WLAN", "IPv6_PREFIX_WLAN", "IPv6_DNSPrimaryIPAddress_WLAN", "WLANMODE", "ESSID", "HIDEESSID", "WLANNETWORKSECINF", "WLANNETWORKSECAD", "WEPAUTH", "WEPKEYINDEX", "WPAAUTH", "WIFI_DEVICE_NAME" };
                            }
                        }
                        // WLAN_ENABLED is appended for Zeus series after the IPv4 or IPv6 list has
                        // been chosen.
                        if (SATOPrinterSeries.AllZeusPrinters.Contains(exportNFC.PrinterModel.series))
                        {
                            sbplcmdsinterIW = sbplcmdsinterIW.Append("WLAN_ENABLED").ToArray();
                        }

                        var sbplCmdListInterfaceIW = new List<string>(sbplcmdsinterIW);
                        if (InclIPSettings == true)
                        {
                            if (exportNFC.ExportNFCData.Interface == "WIFI_ipv6")
                            {
                                sbplCmdListInterfaceIW.Add("IPv6_ADDRESS_WLAN");
                            }
                            if (exportNFC.ExportNFCData.Interface == "WIFI_ipv4")
                            {
                                sbplCmdListInterfaceIW.Add("IPv4_ADDRESS_WLAN");
                            }
                        }
                        // The IL section is built before IW, so IL comes first in the output; both
                        // sections use the same wrapping mode.
                        if (!(exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208NXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208mNXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW4NXSeries)))
                        {
                            GetCommandStr(sbplCmdListInterfaceIL, formattedStrCMDReplyInterface, SBPLCmdContentInterface, "IL", exportNFC);
                            calculateConfg(SBPLCmdContentInterface, completeSBPLCmd, "IL", shouldMergeIntoOneCommand);
                        }

                        // Passing "IW" makes GetCommandStr add the Wi-Fi key lines from the
                        // request after the lines taken from the reply.
                        GetCommandStr(sbplCmdListInterfaceIW, formattedStrCMDReplyInterfaceIW, SBPLCmdContentIW, "IW", exportNFC);
                        calculateConfg(SBPLCmdContentIW, completeSBPLCmd, "IW", shouldMergeIntoOneCommand);

                    }
                    
                }

                if (String.IsNullOrEmpty(cmdReply_Application) == false)
                {
                    var formattedStrCMDReplyApplication = FormatStringCommand(cmdReply_Application);
                    var SBPLCmdContentApplication = new StringBuilder();
                    string[] sbplcmds = new string[] { };
                    // Each application has its own list. A name with no list keeps the empty array
                    // and produces no section.
                    if (exportNFC.ExportNFCData.Application == "SBPL")
                    {
                        sbplcmds = new string[] { "ZEROSLASH", "SHOTAI", "PROPORTIONAL", "EUROCODE", "KANJI", "KNJ_MODE", "CODE_PAGE" };
                    }
                    if (exportNFC.ExportNFCData.Application == "SZPL")
                    {
                        sbplcmds = new string[] { "PITCH_OFFSET", "SHIFT_OFFSET", "CMD_HEAD", "CTR_HEAD", "DELIMITER", "DATE_FORM" };
                    }
                    if (exportNFC.ExportNFCData.Application == "SIPL")
                    {
                        sbplcmds = new string[] { "ZEROSLASH", "EUROCODE", "CODE_PAGE", "PROPORTIONAL" };
                    }
                    if (exportNFC.ExportNFCData.Application == "SDPL")
                    {
                        sbplcmds = new string[] { "CONTROL_CODE", "SOHCODE", "STXCODE", "CRCODE", "CNTCODE", "LABEL_ROTATION", "FORMAT_ATTRIBUTE", "PAUSE_MODE", "SOP_EMULATION", "1BYTE_CODEPAGE", "COMPATIBLE_TTF", "UNIT" };
                    }
                    if (exportNFC.ExportNFCData.Application == "STCL")
                    {
                        sbplcmds = new string[] { "CONTROL_CODE", "CMD_HEAD1", "CMD_HEAD2", "CMD_HEAD3", "EUROCODE", "ZEROSLASH" };
                    }
                    if (exportNFC.ExportNFCData.Application == "SMGL")
                    {
                        sbplcmds = new string[] { "ADJ_MARGIN", "ADJ_PRINT", "ZEROSLASH", "REPLY_ENQ" };
                    }
                    if (exportNFC.ExportNFCData.Application == "SPGL")
                    {
                        sbplcmds = new string[] { "ROTATION", "SFCC", "ZEROSLASH" };
                    }

                    if (exportNFC.ExportNFCData.Application == "DIRECT PRINT")
                    {
                        sbplcmds = new string[] { "ROTATION", "FIT_PAGE", "SKIP_LINE" };
                    }

                    var sbplCmdListApplication = new List<string>(sbplcmds);
                    GetCommandStr(sbplCmdListApplication, formattedStrCMDReplyApplication, SBPLCmdContentApplication, ApplicationIdentifier, exportNFC);
                    calculateConfg(SBPLCmdContentApplication, completeSBPLCmd, ApplicationIdentifier, shouldMergeIntoOneCommand);
                }

                // Zeus sections were appended as ",ID,length,data", and the prefix counts
                // everything after the leading comma. For example, ",CA,5,abcde" has length 11, so
                // the prefix carries 10, and the result is the control character followed by
                // PA,10,CA,5,abcde.
                if (shouldMergeIntoOneCommand)
                {
                    string preString = "\u0012" + $"PA,{completeSBPLCmd.Length - 1}";
                    completeSBPLCmd.Insert(0, preString);
                }

                LoggingUtil.EventLogging("Step", "Completed", "ExportNFCController: GetMergedString");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetMergedString");
                throw;
            }

        }

        private void GetCommandStr(List<string> SettingList, string returnedSBPLCmd, StringBuilder stringToMerge, string identifier, ExportNFC exportNFC)
        {
            foreach (var cmd in SettingList)
            {
                Match cmdStartsFound = Regex.Match(returnedSBPLCmd, $@"\b{cmd}\b.*?\r\n");
                

                if (cmdStartsFound.Success)
                {
                    string val = cmdStartsFound.Value;
                    //Need to check for these 3 commands if the value is empty or not
                    //If empty Then remove the line from the string
                    if (SATOPrinterSeries.AllZeusPrinters.Contains(exportNFC.PrinterModel.series))
                    {
                        // On Zeus series these three SNMP text settings are dropped when empty.
                        // The value is the text after the first colon up to the line end, so
                        // "SNMP_SYSNAME:\r\n" is skipped and "SNMP_SYSNAME:lab\r\n" is kept. A
                        // line with no colon also counts as empty.
                        List<string> emptyChecking = new()
                        {
                            "SNMP_SYSCONTACT",
                            "SNMP_SYSNAME",
                            "SNMP_SYSLOCATION"
                        };
                        if (emptyChecking.Contains(cmd))
                        {
                            string result = "";
                            Match cmdStartsAfterFound = Regex.Match(val, @":([^\r\n]*)");
                            if (cmdStartsAfterFound.Success)
                            {
                                result = cmdStartsAfterFound.Groups[1].Value;
                            }

                            if (String.IsNullOrEmpty(result))
                            {
                                continue;
                            }
                        }

                    }

                    stringToMerge.Append(val);
                }
            }
            // Only empty values are replaced. Each line copied above ends in CRLF, which
            // updateSBContent uses to find where a value ends.
            if (identifier == "IL")
            {
                ////If for IP Address has not selected update the Ip address to 0.0.0.0 
                updateSBContent(stringToMerge, "IPv4_DNSPrimaryIPAddress_LAN:", "0.0.0.0");
                updateSBContent(stringToMerge, "IPv4_DNSSecondaryIPAddress_LAN:", "0.0.0.0");
                updateSBContent(stringToMerge, "IPv4_DEFGATEWAY_LAN:", "0.0.0.0");

            }
            if (identifier == "IW")
            {
                ////If for IP Address has not selected update the Ip address to 0.0.0.0 
                updateSBContent(stringToMerge, "IPv4_DNSPrimaryIPAddress_WLAN:", "0.0.0.0");
                updateSBContent(stringToMerge, "IPv4_DNSSecondaryIPAddress_WLAN:", "0.0.0.0");

                // Keys and PSK come from the request, not from the printer reply. Each is trimmed,
                // encoded, and added only when it is not blank.
                if (exportNFC.ExportNFCData.WEPKey1.Trim() != "")
                {
                    insertNewSetting(stringToMerge, "WEPKEY1:", PrinterUtil.CL4NXEncode(exportNFC.ExportNFCData.WEPKey1.Trim()));
                }
                if (exportNFC.ExportNFCData.WEPKey2.Trim() != "")
                {
                    insertNewSetting(stringToMerge, "WEPKEY2:", PrinterUtil.CL4NXEncode(exportNFC.ExportNFCData.WEPKey2.Trim()));
                }
                if (exportNFC.ExportNFCData.WEPKey3.Trim() != "")
                {
                    insertNewSetting(stringToMerge, "WEPKEY3:", PrinterUtil.CL4NXEncode(exportNFC.ExportNFCData.WEPKey3.Trim()));
                }
                if (exportNFC.ExportNFCData.WEPKey4.Trim() != "")
                {
                    insertNewSetting(stringToMerge, "WEPKEY4:", PrinterUtil.CL4NXEncode(exportNFC.ExportNFCData.WEPKey4.Trim()));
                }
                if (exportNFC.ExportNFCData.WPAPSK.Trim() != "")
                {
                    insertNewSetting(stringToMerge, "PSK:", PrinterUtil.CL4NXEncode(exportNFC.ExportNFCData.WPAPSK.Trim()));
                }

            }

            // For the PW208NX and PW208mNX series, a section that contains WLANMODE:0 has
            // CHANNEL:0 turned into CHANNEL:1. The call runs for every identifier, but only the IW
            // list asks for these names.
            if (exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208NXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208mNXSeries))
            {
                replaceSBContent(stringToMerge, "CHANNEL:0", "CHANNEL:1", exportNFC);
            }
        }

        //insert line
        static void insertNewSetting(StringBuilder stringToMerge, string newSetting, string newValue)
        {
            // Appends a name:value line ending in Environment.NewLine. The value is not checked,
            // and an existing line with the same name is not replaced.
            stringToMerge.Append(newSetting + newValue + Environment.NewLine);
        }

        //update line void
        static void updateSBContent(StringBuilder stringToMerge, string findSetting, string newValue)
        {
            string oldValue = "";
            if (stringToMerge.ToString().IndexOf(findSetting) >= 0)
            {
                oldValue = stringToMerge.ToString().Substring(stringToMerge.ToString().IndexOf(findSetting), stringToMerge.ToString().Substring(stringToMerge.ToString().IndexOf(findSetting) + findSetting.Length).IndexOf("\r\n"));
                if (oldValue == "")
                    stringToMerge.Insert(stringToMerge.ToString().IndexOf(findSetting) + findSetting.Length, newValue);
            }

        }
        /// <summary>
        /// Replaces every occurrence of replaceSetting. For the PW208NX and PW208mNX series it does
        /// so only when the section also contains WLANMODE:0; for other series any occurrence is
        /// replaced.
        /// </summary>
        static void replaceSBContent(StringBuilder stringToMerge, string replaceSetting, string newSetting, ExportNFC exportNFC)
        {

            if (exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208NXSeries) || exportNFC.PrinterModel.series.Equals(SATOPrinterSeries.PW208mNXSeries))
            {
                if (stringToMerge.ToString().IndexOf("WLANMODE:0") >= 0 && stringToMerge.ToString().IndexOf(replaceSetting) >= 0)
                    stringToMerge.Replace(replaceSetting, newSetting);
            }
            else
            {
                if (stringToMerge.ToString().IndexOf(replaceSetting) >= 0)
                    stringToMerge.Replace(replaceSetting, newSetting);
            }
        }

        /// <summary>
        /// Wraps one section with its identifier and character length; an empty section adds
        /// nothing. In merge mode it appends ",ID,length,data" for GetMergedString to prefix later.
        /// Otherwise each section gets its own prefix carrying the length of "ID,length,data". For
        /// example, SB with "ZEROSLASH:1\r\n" (13 characters) becomes "SB,13,ZEROSLASH:1\r\n",
        /// which is 19 characters, so the prefix reads PA,19. Lengths count UTF-16 characters, not
        /// bytes.
        /// </summary>
        private static void calculateConfg(StringBuilder mergeConf, StringBuilder completeSBPLCmd, string identifier, Boolean shouldMergeIntoOneCommand = false)
        {
            int SBDataLength = mergeConf.Length;
            string SBDataToPrint = mergeConf.ToString();
            StringBuilder buildCmd = new StringBuilder();
            if (SBDataLength > 0)
            {
                if (shouldMergeIntoOneCommand)
                {
                    string formattedCmd = buildCmd.AppendFormat("{0},{1},{2}", identifier, SBDataLength, SBDataToPrint).ToString();
                    completeSBPLCmd.AppendFormat(",{0}", formattedCmd);
                }
                else
                {
                    string formattedCmd = buildCmd.AppendFormat("{0},{1},{2}", identifier, SBDataLength, SBDataToPrint).ToString();
                    int formattedCmdLength = formattedCmd.Length;
                    String printCmdHead = "\u0012PA";
                    completeSBPLCmd.AppendFormat("{0},{1},{2}", printCmdHead, formattedCmdLength, formattedCmd.ToString());
                }
                
            }
        }
        private string FormatStringCommand(string command)
        {
            string output = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "ExportNFCController: FormatStringCommand");
                string preString = "\u0012PA,";
                output = command.Replace("\u0002", preString).Replace("\u0003", string.Empty);
                LoggingUtil.EventLogging("Step", "Completed", "ExportNFCController: FormatStringCommand");
                return output;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "FormatStringCommand");
                return output;
            }
        }
    }
}
