/*
 * Translates between the application's PrinterModel and SATOPrinterAPI printer objects, and turns
 * raw printer status replies into a PrinterStatus. A status query sends DC2 followed by "PG"
 * through SendCommandHelper, checks that the reply is framed by STX and ETX and holds the required
 * keys, then hands it to GetPrinterStatusFromPGData. That method splits the reply into
 * comma-separated fields and feeds each key and value to SetPrinterStatus. SetPrinterStatus maps
 * each printer code to an M-prefixed code or to a PrinterStatusConstant value, and the lock and
 * login checks read those constant values back. All members are static and share no state, so they
 * can be called in any order.
 */
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Helper;
using AIOTV2.Models;
using DataConversion;
using SATOPrinterAPI;
using Printer = SATOPrinterAPI.Printer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using static System.Net.Mime.MediaTypeNames;

namespace AIOTV2.Classes.Utils
{
    /// <summary>
    /// Holds no fields; each method works only on its arguments and on the printer it reaches
    /// through SendCommandHelper.
    /// </summary>
    public class PrinterUtil
    {
        /// <summary>
        /// Builds a Printer whose interface comes from GetInterfaceType. Only TCPIP copies
        /// ipaddress and portno, and only USB copies usbport. A COM or LPT model therefore yields a
        /// Printer with just its interface set, and an unrecognised deviceinterface gives a null
        /// interface and no connection fields.
        /// </summary>
        public static Printer ConvertToSATOPrinterAPIInstance(PrinterModel PrinterModel)
        {
            Printer Printer = new Printer
            {
                Interface = GetInterfaceType(PrinterModel),
            };
            if (Printer.Interface == Printer.InterfaceType.TCPIP)
            {
                Printer.TCPIPAddress = PrinterModel.ipaddress;
                Printer.TCPIPPort = PrinterModel.portno;
            }
            else if (Printer.Interface == Printer.InterfaceType.USB)
            {
                Printer.USBPortID = PrinterModel.usbport;
            }
            return Printer;
        }

        /// <summary>
        /// Same mapping as ConvertToSATOPrinterAPIInstance, but producing a BasicPrinter. The local
        /// variable named Printer is a BasicPrinter here, so the enum is reached through its full
        /// name SATOPrinterAPI.Printer.
        /// </summary>
        public static BasicPrinter ConvertToBasicSATOPrinterAPIInstance(PrinterModel PrinterModel)
        {
            BasicPrinter Printer = new BasicPrinter
            {
                Interface = GetInterfaceType(PrinterModel),
            };
            if (Printer.Interface == SATOPrinterAPI.Printer.InterfaceType.TCPIP)
            {
                Printer.TCPIPAddress = PrinterModel.ipaddress;
                Printer.TCPIPPort = PrinterModel.portno;
            }
            else if (Printer.Interface == SATOPrinterAPI.Printer.InterfaceType.USB)
            {
                Printer.USBPortID = PrinterModel.usbport;
            }
            return Printer;
        }

        /// <summary>
        /// Treats any non-empty reply to the PG command as proof of a connection. Unlike
        /// GetPrinterStatusByPGCommand, it does not check the STX/ETX framing or any keys.
        /// </summary>
        public static bool IsPrinterConnected(PrinterModel printerModel)
        {

            string command = $"{ASCIIConstants.DC2}PG"; //PG command will always be available

            string response = SendCommandHelper.SendCommandPrinterAPI(printerModel, command, true, 2500);

            // A null reply and an empty reply both count as not connected.
            return !string.IsNullOrEmpty(response);
        }

        /// <summary>
        /// Queries the printer and parses the reply. It throws, rather than returning a partial
        /// status, when the reply is not framed by STX and ETX or lacks any of the listed keys.
        /// </summary>
        public static PrinterStatus GetPrinterStatusByPGCommand(PrinterModel printerModel)
        {

            string command = $"{ASCIIConstants.DC2}PG"; //PG command will always be available

            string response = SendCommandHelper.SendCommandPrinterAPI(printerModel, command, true, 2500);

            if (!response.StartsWith(ASCIIConstants.STX) || !response.EndsWith(ASCIIConstants.ETX))
            {
                throw new Exception("Invalid Printer Response for " + command + " Command.");
            }

            // Each key is tested with Contains, so it only has to appear somewhere in the reply,
            // not as a field name. BT, which ProcessPGData also requires, is not required here.
            string[] responseNecessaryKeys = { "PS", "RS", "RE", "PE", "EN", "Q" };

            foreach (var key in responseNecessaryKeys)
            {
                if (!response.Contains(key))
                {
                    throw new Exception("Invalid Printer Response for " + command + " Command.");
                }
            }

            // GetPrinterStatusFromPGData returns null if its own parsing throws. Callers therefore
            // see either an exception from the checks above or a null from the parser.
            PrinterStatus status = GetPrinterStatusFromPGData(response);

            return status;
        }

        /// <summary>
        /// True only for the exact value AUTHENTICATION_ENABLED, which SetPrinterStatus stores for
        /// a CS value of 1; a disabled, empty or null value gives false.
        /// </summary>
        public static bool CheckIfPrinterIsUsingRED(string status)
        {
            return status == PrinterStatusConstant.AUTHENTICATION_ENABLED;
        }

        /// <summary>
        /// Manager, service and factory logins count as authenticated; LOGGED_OUT, an empty string
        /// and null do not.
        /// </summary>
        public static bool CheckIfPrinterIsAuthenticated(string status)
        {
            if (status == PrinterStatusConstant.LOGGED_IN_FACTORY || status == PrinterStatusConstant.LOGGED_IN_MANAGER || status == PrinterStatusConstant.LOGGED_IN_SERVICE)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Locked means authentication is on but nobody is logged in. For example, CS1 with LG0
        /// gives AUTHENTICATION_ENABLED and LOGGED_OUT, so this returns true. CS1 with LG1 returns
        /// false, and CS0 returns false whatever LG says. A CS value other than 0 or 1 stores an
        /// empty string, which also reads as not locked.
        /// </summary>
        public static bool CheckIfPrinterIsLocked(PrinterStatus status)
        {
            return CheckIfPrinterIsUsingRED(status.authenticationEnabled) && !CheckIfPrinterIsAuthenticated(status.authenticationStatus);
        }

        /// <summary>
        /// Matches the model's deviceinterface exactly and case-sensitively: "COM" becomes RS232.
        /// Any other text, such as "tcpip" or null, falls to the discard arm and gives null.
        /// </summary>
        public static Printer.InterfaceType? GetInterfaceType(PrinterModel printerModel)
        {
            return printerModel.deviceinterface switch
            {
                "TCPIP" => Printer.InterfaceType.TCPIP,
                "USB" => Printer.InterfaceType.USB,
                "COM" => Printer.InterfaceType.RS232,
                "LPT" => Printer.InterfaceType.LPT,
                _ => null,
            };
        }

        /// <summary>
        /// Encodes each character as the hex form of 255 minus its code and lowercases the whole
        /// string. For example, 'A' (65) becomes 190, whose hex form BE is lowercased to "be".
        /// CL4NXDecode reads the result back two hex digits at a time.
        /// </summary>
        public static string CL4NXEncode(string value)
        {
            string result = "";
            string input = value;
            foreach (char c in input)
            {
                result += Conversion.IntToHex(255 - c);
            }
            return result.ToLower();
        }

        /// <summary>
        /// Reverses CL4NXEncode by reading two hex digits at a time and taking 255 minus their
        /// value. For example, "be" (190) gives 65, which is 'A'. The 255 mask keeps each character
        /// code within 0 to 255.
        /// </summary>
        public static string CL4NXDecode(string value)
        {

            string result = "";
            for (int i = 0; i < value.Length; i += 2)
            {

                // A string of odd length makes Substring throw when only a single digit is left at
                // the end.
                string hexVal = value.Substring(i, 2);
                result += ((char)(255 & (255 - Conversion.HexToInt(hexVal)))).ToString();

            }
            // The decoded text is lowercased, so "A" comes back as "a".
            return result.ToLower();

        }

        /// <summary>
        /// Turns a newline-separated reply into a dictionary. A line with a colon is split at its
        /// first colon only, so "Time: 10:30" gives key "Time" and value "10:30". A line with no
        /// colon becomes a key with an empty value.
        /// </summary>
        public static Dictionary<string, string> ProcessStandardPrinterReply(string response)
        {

            Dictionary<string, string> keyValuePair = new Dictionary<string, string>();

            string[] responseValues = response.Split('\n');
            foreach (string value in responseValues)
            {
                if (value.Contains(":"))
                {
                    var keyVal = value.Split(new char[] { ':' }, 2);
                    if (keyVal.Length == 2)
                    {
                        var key = keyVal[0].Trim();
                        var val = keyVal[1].Trim();

                        // Uses indexer assignment rather than Add, so a repeated key keeps its
                        // last value instead of throwing.
                        keyValuePair[key] = val;
                    }
                }
                else
                {
                    // Blank lines, including the one after a trailing newline, become the
                    // empty-string key. Trim also removes a carriage return left by CRLF line
                    // endings.
                    keyValuePair[value.Trim()] = "";
                }
            }

            return keyValuePair;
        }

        /// <summary>
        /// Strips the framing and reports whether the remaining text looks like a PG reply. The
        /// stripped text is returned even when the check fails.
        /// </summary>
        public static (bool, string) ProcessPGData(string pgResponse)
        {
            if (pgResponse.Contains(ASCIIConstants.STX))
            {
                // Keeps only what follows the first STX.
                pgResponse = pgResponse.Substring(pgResponse.IndexOf(ASCIIConstants.STX) + 1);
            }

            if (pgResponse.Contains(ASCIIConstants.ETX))
            {
                // Then cuts at the first remaining ETX, so text before STX and after ETX is both
                // dropped.
                pgResponse = pgResponse.Substring(0, pgResponse.IndexOf(ASCIIConstants.ETX));
            }

            bool isValidPGResult = false;

            // && binds tighter than ||, so the reply is valid if it holds all of PS, RS, RE, PE,
            // EN, BT and Q, or else both STATUS and WARNING. Each test is a substring match.
            if (pgResponse.Contains("PS") && pgResponse.Contains("RS") && pgResponse.Contains("RE") && pgResponse.Contains("PE") && pgResponse.Contains("EN") && pgResponse.Contains("BT") && pgResponse.Contains("Q")
                || pgResponse.Contains("STATUS") && pgResponse.Contains("WARNING"))
                isValidPGResult = true;

            return (isValidPGResult, pgResponse);
        }

        /// <summary>
        /// Sets Raw to the untouched input, removes every STX and ETX, and splits on commas. The
        /// fields are parsed only when the second field contains PS; otherwise the status is set to
        /// unknown through the "99" key.
        /// </summary>
        public static PrinterStatus GetPrinterStatusFromPGData(string pgData)
        {
            PrinterStatus status = new PrinterStatus();

            try
            {
                status.Raw = pgData;
                string data = pgData.Replace(ASCIIConstants.STX.ToString(), "").Replace(ASCIIConstants.ETX.ToString(), "");
                string[] dataList = data.Split(',');
                // Only the second field is tested: "X,PS0,RS0" is parsed field by field, while a
                // reply with a single field goes to the unknown branch.
                if (dataList.Length > 1 && dataList[1].Contains("PS"))
                {
                    foreach (string detail in dataList)
                    {
                        //arrange regex
                        string key = "";
                        string value = "";
                        // The key is every uppercase letter in the field joined together, so "PS0"
                        // gives "PS" and "EN02" gives "EN". Digits, colons and lowercase letters
                        // are dropped.
                        key = Regex.Replace(detail, "[^A-Z]+", String.Empty);

                        // Fields with no uppercase letters, such as a bare number, are skipped.
                        if (!key.Equals(String.Empty))
                        {
                            // The value is whatever follows the first key-length characters. This
                            // matches the field only when its letters come first: "EN02" gives
                            // "02", and "STATUS:16" gives ":16".
                            value = detail.Substring(key.Length);
                            status = SetPrinterStatus(status, key, value);
                        }
                    }
                }
                else
                {
                    status = SetPrinterStatus(status, "99", "");
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null pgData, is logged and turned into a null
                // return, discarding any fields already parsed.
                LoggingUtil.Log("Error", ex.ToString(), System.Reflection.MethodBase.GetCurrentMethod().Name);
                return null;
            }

            return status;
        }

        /// <summary>
        /// Sets the one field that key selects on printerStatus and returns the same object;
        /// unknown keys leave it untouched. Values are compared as exact strings, so the EN value
        /// must arrive as "02", not "2".
        /// </summary>
        public static PrinterStatus SetPrinterStatus(PrinterStatus printerStatus, string key, string value)
        {
            switch (key)
            {
                case "PS":
                    // An unlisted PS value falls back to the unknown code M0035, while RS, RE, PE,
                    // EN, BT, CS and LG fall back to an empty string.
                    printerStatus.printerStatus = value switch
                    {
                        "0" => "M0036", //StatusReady
                        "1" => "M0979", //StatusRestoringData
                        "2" => "M0980", //StatusInitialLoading
                        "3" => "M0600",//Head Cleaning
                        "4" => "M0037", //StatusPaused
                        "5" => "M0038",//StatusSuspend
                        _ => "M0035",//StatusUnknown
                    };
                    break;
                case "RS":
                    printerStatus.bufferStatus = value switch
                    {
                        "0" => "M0981", //BufferStatusOK
                        "1" => "M0982",//BufferStatusBusy
                        "2" => "M0983",//BufferStatusFull
                        _ => "",
                    };
                    break;
                case "RE":
                    printerStatus.ribbonStatus = value switch
                    {
                        "0" => "M1253",//RibbonStatusPrinting
                        "1" => "M0641",//RibbonStatusNormal
                        "2" => "M0984",// RibbonStatusSeriousError
                        _ => "",
                    };
                    break;
                case "PE":
                    printerStatus.mediaStatus = value switch
                    {
                        "0" => "M0985",//MediaStatusPrinting
                        "1" => "M1255",//MediaStatusNormal
                        "2" => "M0986",//MediaStatusSeriousError
                        _ => "",
                    };
                    break;
                case "EN":
                    // Error numbers with no entry, such as 01, 52 or 82 through 114, store an
                    // empty string.
                    printerStatus.errorNo = value switch
                    {
                        "02" => "M1256",//CURenewError
                        "03" => "M0987",//CURenewBlockError
                        "04" => "M0988",//RFIDTagCommunicationError
                        "05" => "M0989",//RFIDTagWriteError
                        "06" => "M0990",//MEReadError
                        "07" => "M0991",//MEWriteError
                        "08" => "M0992",//DRAMEmpty
                        "09" => "M0993",//RTCReadFailed
                        "10" => "M0994",//PrintheadExcessiveTemp
                        "11" => "M0995",//PrintheadCommunicationStopped
                        "12" => "M0996",//PrintheadError
                        "13" => "M0997",//PrintheadResistorValueUnmatched
                        "14" => "M0998",//PrintheadNotConnected
                        "15" => "M0999",//PrintheadOverHeat
                        "16" => "M1000",//BarcodeSymbolError
                        "17" => "M1001",//RedundantData
                        "18" => "M1002",//RibbonMotorSpeedError
                        "19" => "M1003",//RibbonMotorFailed
                        "20" => "M1004",//EEPROMReadError
                        "21" => "M1005",//EEPROMWriteError
                        "22" => "M1006",//EEPROMBlockError
                        "23" => "M1007",//CPUError
                        "24" => "M1008",//BatteryCheckerCommunicationFailed
                        "25" => "M1009",//BatteryCheckerError
                        "26" => "M1010",//BatteryTemperatureOutOfRange
                        "27" => "M1011",//BatteryCheckerReadError
                        "28" => "M1012",//BatteryNotConnected
                        "29" => "M1013",//BatteryStopCharged
                        "30" => "M1014",//BatteryPowerOffCaused
                        "31" => "M1015",//BatteryCheckerNotConnect
                        "32" => "M1016",//BatteryChargerShort
                        "33" => "M1017",//BatteryCommunicationError
                        "34" => "M1018",//BatteryOverVoltage
                        "35" => "M1019",//MoveFileError
                        "36" => "M1020",//GCReadError
                        "37" => "M1021",//LCDCommunicationError
                        "38" => "M1022",//Print function error
                        "39" => "M1023",//Serial Interface Error
                        "40" => "M1024",//USB Interface Error
                        "41" => "M1025",//Ethernet Interface Error
                        "42" => "M1026",//Flash ROM Module Error
                        "43" => "M1027",//Title Error
                        "44" => "M1028",//Graphic Error
                        "45" => "M1029",//Battery F.G IC Error
                        "46" => "M1030",//Cutter action failed
                        "47" => "M1031",//Clock IC Error
                        "48" => "M1032",//IPADDR File Not Found
                        "49" => "M1033",//Battery Communication Error
                        "50" => "M1034",//Printhead Error
                        "51" => "M1035",//Ethernet Hardware Error
                        "53" => "M1036",// RAM Error
                        "54" => "M1037",// CU Comm. Error
                        "55" => "M1038",// CU Leakage Error
                        "56" => "M1039",// CU Time Out Error
                        "57" => "M1040",// Interface In process-Error
                        "58" => "M1041",// DRAM Capacity over Error
                        "59" => "M1042",// R/I Ribbon command Error
                        "60" => "M1043",// R/I Ribbon I/F failed
                        "61" => "M1044",// Defective FONT Error
                        "62" => "M1045",// EX Font Error
                        "63" => "M1046",// DP-2100 Print Error
                        "64" => "M1047",// User FlashROM Error
                        "65" => "M1048",// Regist Error
                        "66" => "M1049",// Printer EEPROM Error
                        "67" => "M1050",// Printer ROM Error
                        "68" => "M1051",// Printhead Voltage Error
                        "69" => "M1052",// Printhead Temperature Error
                        "70" => "M1053",// Tag Temperature Error
                        "71" => "M1054",// Ambient Temperature Error
                        "72" => "M1055",// BCK Select Error
                        "73" => "M1056",// FORM CHK Error
                        "74" => "M1057",// ROM CHK Error
                        "75" => "M1058",// RAM CHK Error
                        "76" => "M1059",// FlashROM CHK Error
                        "77" => "M1060",// FlashROM Isp IC Error
                        "78" => "M1061",// FlashROM Wait State Error
                        "79" => "M1062",// FlashROM Erase Error
                        "80" => "M1063",// FlashROM Write Error
                        "81" => "M1064",// External FlashROM Error
                        "115" => "M1935",//Kanji
                        "116" => "M1936",// ColorDotLineFault
                        "117" => "M1937",//ColorLowLevelDefect
                        "118" => "M1938",//InkOverFlow
                        "119" => "M1939",//InkCollectionFull
                        "120" => "M1940",//CutPosError
                        "121" => "M1941",//MultiFeedErr
                        "122" => "M1942",//PaperJam
                        "123" => "M1943",//NoRibbon
                        "124" => "M1944",//AutoMedia
                        "125" => "M1945",//uiRCCheckFail
                        "126" => "M1946",//FeedRollerTimingErr
                        "127" => "M1947",//HeadLifterErr
                        "128" => "M1948",//uiBrushSolenoid
                        "129" => "M1949",//NonOrigonalInkBottle
                        "130" => "M1950",//OverTimeDryerFail
                        "131" => "M1951",//InkSupplyTubeNotConnected
                        "132" => "M1952",//InkCollectionTubeNotConnected
                        "133" => "M1953",//CutterMoveTimeOut
                        "134" => "M1954",//AirPump OverCurrent

                        _ => "",
                    };
                    break;
                case "BT":
                    printerStatus.batteryStatus = value switch
                    {
                        "0" => "M1065",//BatteryStatusStopCharging
                        "1" => "M1066",//BatteryStatusCharging
                        "2" => "M1067",//BatteryStatusUnknown
                        _ => "",
                    };
                    break;
                case "CS":
                    // CS and LG store PrinterStatusConstant values rather than M codes; these are
                    // what CheckIfPrinterIsLocked and the login checks compare against.
                    printerStatus.authenticationEnabled = value switch
                    {
                        "0" => PrinterStatusConstant.AUTHENTICATION_DISABLED,
                        "1" => PrinterStatusConstant.AUTHENTICATION_ENABLED,
                        _ => "",
                    };
                    break;
                case "LG":
                    printerStatus.authenticationStatus = value switch
                    {
                        "0" => PrinterStatusConstant.LOGGED_OUT,
                        "1" => PrinterStatusConstant.LOGGED_IN_MANAGER,
                        "2" => PrinterStatusConstant.LOGGED_IN_SERVICE,
                        "3" => PrinterStatusConstant.LOGGED_IN_FACTORY,
                        _ => "",
                    };
                    break;
                case "STATUS":
                    // Every colon is removed, so ":16" and "16" both map to M0036. Unlisted
                    // numbers give an empty string rather than the unknown code.
                    var newvalue = value.Replace(":", "");
                    printerStatus.printerStatus = newvalue switch
                    {
                        "3" => "M3310",
                        "16" => "M0036",
                        "17" => "M0037",
                        "19" => "M0038",
                        "21" => "M3305",
                        "22" => "M3306",
                        "23" => "M3307",
                        "32" => "M0600",
                        "33" => "M3308",
                        "36" => "M3309",
                        "37" => "M3301",
                        _ => "",
                    };
                    break;
                case "WARNING":
                    // Only leading colons are trimmed before splitting on commas, so ":05,06"
                    // gives two entries. Each entry is matched exactly, so " 06" with a space
                    // matches nothing.
                    var values = value.TrimStart(':').Split(',');
                    var warningStatusList = new List<string>();
                    foreach (var val in values)
                    {
                        var status = val switch
                        {
                            "00" => "M3887",//DO_NOT_USED_00,
                            "01" => "M3888",//BUFFER_FULL_01
                            "02" => "M3889",//EXTERNAL_OUTPUT_SIGNAL_WARNING_02,
                            "03" => "M3890",//USB_MEMORY_WARNING_03,
                            "04" => "M3891",//DO_NOT_USED_04,
                            "05" => "M3892",//LOW_INK_05,
                            "06" => "M3893",//MAINT_BOX_FULL_06,
                            "07" => "M3894",//MAINT_BOX_DETECTION_07,
                            "08" => "M3895",//SHORT_MEDIA_08,
                            "09" => "M3896",//NO_RIBBON_09,
                            "10" => "M3897",//DO_NOT_USED_10,
                            "11" => "M3898",//BATTERY_LOW_11,
                            "12" => "M3899",//RFID_WARNING_12,
                            "13" => "M3900",//DO_NOT_USED_13,
                            "No Warnings" => "",
                            _ => "",
                        };

                        // Empty results, from "No Warnings" or an unlisted code, are dropped, so a
                        // reply with no warnings leaves an empty list rather than null.
                        if (!string.IsNullOrEmpty(status))
                        {
                            warningStatusList.Add(status);
                        }
                    }
                    // The new list replaces any earlier warningStatusList instead of being
                    // appended to it.
                    printerStatus.warningStatusList = warningStatusList;
                    break;
                case "ERROR":
                    // Parsed the same way as WARNING: leading colons are trimmed, the text is
                    // split on commas, each entry is matched exactly, and unlisted or "No Errors"
                    // entries are dropped.
                    var errors = value.TrimStart(':').Split(',');
                    var errorStatusList = new List<string>();
                    foreach (var val in errors)
                    {
                        var status = val switch
                        {
                            "00" => "M3901", //DO_NOT_USED_00,
                            "01" => "M3902",//MEDIA_CLOSE_ERROR_01,
                            "02" => "M3903",//MEDIA_NEAR_END_ERROR_02,
                            "03" => "M3904",//MEDIA_NO_JAM_03,
                            "04" => "M3905",//MULTIPLE_FEED_ERROR_04,
                            "05" => "M3906",//OUT_OF_MEDIA_05,
                            "06" => "M3907",//BUFFER_FULL_Error_06,
                            "07" => "M3908",//DO_NOT_USED_07,
                            "08" => "M3909",//RIBBON_CLOSE_ERROR_08,
                            "09" => "M3910",//RIBBON_NO_JAM_09,
                            "10" => "M3911",//PRINTHEAD_OVERHEAT_10,
                            "11" => "M3912",//FLASH_ROM_ERROR_11,
                            "12" => "M3913",//HARDWARE_ERROR_12,
                            "13" => "M3914",//CUTTER_ERROR_13,
                            "14" => "M3915",//MEMORY_SWITCH_ERROR_14,
                            "15" => "M3916",//EXTERNAL_MEMORY_ERROR_15,
                            "16" => "M3917",//PRINTER_BATTERY_ERROR_16,
                            "17" => "M3918",//PRINT_HEAD_BATTERY_ERROR_17,
                            "18" => "M3919",//PAPER_INK_STATION_INTERFERENCE_ERROR_18,
                            "19" => "M3920",//KIT_SENSING_ERROR_19,
                            "20" => "M3921",//NO_MEDIA_20,
                            "21" => "M3922",//CARRIER_DEVICE_ERROR_21,
                            "22" => "M3923",//PRINT_HEAD_LIFT_ERROR_22,
                            "23" => "M3924",//SHORT_MEDIA_ERROR_23,
                            "24" => "M3925",//INCORRECT_INK_DETECTION_ERROR_24,
                            "25" => "M3926",//RC_CHECK_FAIL_ERROR_25,
                            "26" => "M3927",//INK_BOTTLE_ASSEMBLY_TIMEOUT_ERROR_26,
                            "27" => "M3928",//BRUSH_ACTION_FAIL_ERROR_27,
                            "28" => "M3929",//SAFETY_SENSOR_ACTIVATED_ERROR_28,
                            "29" => "M3930",//MAINT_BOX_PRESENCE_ERROR_29,
                            "30" => "M3931",//MAINT_BOX_FULL_ERROR_30,
                            "31" => "M3932",//PAPER_FEED_ROLLER_TIMING_ERROR_31,
                            "No Errors" => "",
                            _ => "",
                        };

                        if (!string.IsNullOrEmpty(status))
                        {
                            errorStatusList.Add(status);
                        }
                    }

                    // The new list replaces any earlier errorStatusList instead of being appended
                    // to it.
                    printerStatus.errorStatusList = errorStatusList;
                    break;
                // The key GetPrinterStatusFromPGData passes when the second field of the reply
                // does not contain PS.
                case "99":
                    printerStatus.printerStatus = "M0035";//StatusUnknown
                    break;
                default:
                    break;
            }
            return printerStatus;
        }


        /// <summary>
        /// Overload that reads authenticationEnabled from a status; a null printerStatus throws on
        /// the member access.
        /// </summary>
        public static bool CheckIfPrinterIsUsingRED(PrinterStatus printerStatus)
        {
            if (CheckIfPrinterIsUsingRED(printerStatus.authenticationEnabled))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives the same answer as CheckIfPrinterIsAuthenticated on authenticationStatus; the null
        /// and empty check only makes those two cases return false early.
        /// </summary>
        public static bool CheckIfPrinterIsLoggedIn(PrinterStatus printerStatus)
        {
            if (printerStatus.authenticationStatus != null && printerStatus.authenticationStatus != "")
            {

                if (printerStatus.authenticationStatus == PrinterStatusConstant.LOGGED_IN_MANAGER ||
                    printerStatus.authenticationStatus == PrinterStatusConstant.LOGGED_IN_FACTORY ||
                    printerStatus.authenticationStatus == PrinterStatusConstant.LOGGED_IN_SERVICE)
                {
                    return true;
                }

            }
            return false;
        }
    }
}
