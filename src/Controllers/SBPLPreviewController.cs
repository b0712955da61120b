/*
 * Renders a preview of an SBPL print job by sending it to a connected printer and turning the
 * printer's reply into a PNG data URL, and exports the last preview to a JPG or PNG file.
 * getPreviewImage first checks printer status. For the CL4SXR and CL6SXR series it hands off to
 * RunPOProcessing, where the reply already holds an encoded image. For other series it drives a
 * file-listing exchange and rewraps the reply as a GB command that LoadGBH parses. Replies arrive
 * asynchronously through ReadMsg into two parallel instance lists, which the request code reads
 * after fixed sleeps sized by GetGraphicTimeout. Both preview paths can write testpic.png under
 * TEMP_PATH, which exportPreviewAsImage later reads.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using SATOPrinterAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using static SATOPrinterAPI.Printer;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    public partial class SBPLPreviewController : Controller
    {
        /// <summary>
        /// Raw reply chunks from ReadMsg, in arrival order; both preview paths concatenate them to
        /// rebuild the printer's full reply and clear the list when done.
        /// </summary>
        List<byte[]> list = new List<byte[]>();
        /// <summary>
        /// Text form of each chunk in list, added in the same ReadMsg call, so an index found here
        /// points at the matching chunk in list.
        /// </summary>
        List<string> listStr = new List<string>();

        /// <summary>
        /// Formats exportPreviewAsImage accepts; the request's fileExtension is parsed against
        /// these names.
        /// </summary>
        private enum ImageExtension
        {
            JPG,
            PNG,
        }

        [HttpPost("getPreviewImage")]
        public Models.Response.AIOT_API_Response getPreviewImage([FromBody] Models.CommonSendCommand commonSendCommand)
        {
            Classes.Utils.LoggingUtil.EventLogging("Step", "Started", "SBPLPreviewController: getPreviewImage");

            Models.Response.AIOT_API_Response apiResponse = new Models.Response.AIOT_API_Response();
            apiResponse.APIName = "getPreviewImage";
            apiResponse.RawRequest = JsonConvert.SerializeObject(commonSendCommand);

            // This one printer instance carries every command below, and the catch disconnects it
            // if anything throws.
            SATOPrinterAPI.Printer SATOPrinter = Classes.Utils.PrinterUtil.ConvertToSATOPrinterAPIInstance(commonSendCommand.PrinterModel);

            String errorMessage = "";
            try
            {
                int ImageFound = -1;
                int numOfTry = 0;

                // Control characters are replaced before encoding with code page 1252, and the
                // resulting byte count sizes the waits after each send.
                commonSendCommand.command = Classes.Helper.CommandHelper.ControlCharReplace(commonSendCommand.command);
                Encoding CodePage1252 = Classes.Utils.CommonUtil.GetCustomEncoding(1252);
                byte[] cmdBytes = CodePage1252.GetBytes(commonSendCommand.command);

                // The file name given in the setup command below; a reply chunk containing it
                // marks where the image data begins in list.
                string targetFileName = "FileNamexyz123_Remain1.img";

                bool printerStandby = false;
                // Status query, sent before ReadMsg is attached, so its reply comes back as the
                // return value and never lands in list.
                string SB_cmd = "\x12" + "PG";
                string SBValue = Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, SB_cmd, true,
                    commonSendCommand.PrinterModel.tcpEncryption, 5000);

                if (SBValue != "")
                {
                    // The second comma-separated field is the status code, and only PS0 or PS4
                    // count as standby. For example "x,PS0" gives standby, while "PS0" alone or an
                    // empty reply leaves printerStandby false.
                    string[] SBValueSplit = SBValue.Split(",");
                    if (SBValueSplit.Length > 1)
                    {
                        if (SBValueSplit[1] == "PS0" || SBValueSplit[1] == "PS4")
                        {
                            printerStandby = true;
                        }
                    }
                }

                // Only these two series take the PO path; any other series on standby uses the
                // file-listing exchange below.
                List<string> supportedSeries = new List<string>() { Classes.Constants.SATOPrinterSeries.CL4SXRSeries, Classes.Constants.SATOPrinterSeries.CL6SXRSeries };
                bool isSupportedPrinterSeries = supportedSeries.Contains(commonSendCommand.PrinterModel.series);

                if (printerStandby && isSupportedPrinterSeries)
                {
                    // RunPOProcessing sets ResponseCode itself, so the response is returned at
                    // once and the GEN000 step at the end is skipped.
                    RunPOProcessing(apiResponse, SATOPrinter, cmdBytes, commonSendCommand.PrinterModel.tcpEncryption);
                    return apiResponse;
                }
                else if (printerStandby)
                {
                    bool TCPEncryption = commonSendCommand.PrinterModel.tcpEncryption;

                    // ReadMsg is subscribed before Connect so that chunks arriving as soon as the
                    // link opens are captured in list and listStr.
                    SATOPrinter.PermanentConnect = true;
                    SATOPrinter.ByteAvailable += new System.EventHandler<SATOPrinterAPI.Printer.ByteAvailableEventArgs>(this.ReadMsg);
                    SATOPrinter.Connect(1000, TCPEncryption);
                    // Fixed setup command sent before the job; the matching sa0 string below is
                    // sent on both the no-image exit and the success path.
                    Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\u001BA\u001Bsa1\u001BZ\u001BA\u001BsbFileNamexyz123\u001BZ", false, TCPEncryption, 2500);

                    Thread.Sleep(500);

                    Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, cmdBytes, false, TCPEncryption, 2500);
                    // The wait grows with job size: for example a 600000-byte job waits 10000 ms
                    // before the file listing is requested.
                    Thread.Sleep(GetGraphicTimeout(cmdBytes.Length));

                    // Requests the listing whose reply should name targetFileName; that reply
                    // arrives through ReadMsg.
                    Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\x12" + "DF,im,f", false, TCPEncryption, 2500);

                    Thread.Sleep(500);

                    // Polls at most three times, 5000 ms apart. It stops early when a chunk names
                    // the target file, or when a chunk holds STX "0" ETX, in which case ImageFound
                    // stays -1.
                    for (; numOfTry < 3; numOfTry++)
                    {
                        ImageFound = listStr.FindIndex(i => i.Contains(targetFileName));
                        bool isNothingThere = listStr.Any(j => j.Contains('\x02' + "0" + '\x03'));
                        if (ImageFound != -1 || isNothingThere)
                        {
                            break;
                        }
                        else
                        {
                            Thread.Sleep(5000);
                        }
                    }

                    // -1 means the file never appeared, whether the retries ran out or the STX 0
                    // ETX reply ended them, so setup is undone before disconnecting.
                    if (ImageFound == -1)
                    {
                        Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\u001BA\u001Bsa0\u001BZ", false, TCPEncryption, 2500);
                        SATOPrinter.Disconnect();
                        apiResponse.ResponseCode = "SBP002";
                        apiResponse.ResponseMessage = "No response from printer.";
                        return apiResponse;
                    }



                    // Requests the file by name, prefixed by its character count, which is 26 for
                    // this name.
                    Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\x12" + "DG,im,f,"+ targetFileName.Length.ToString() + "," + targetFileName, false, TCPEncryption, 2500);
                    Thread.Sleep(500);

                    // Only chunks after the one that named the file are joined, because the
                    // listing chunk is not image data. The two lists share indexes because ReadMsg
                    // adds to both together.
                    int listLength = list.Count;
                    byte[] result = new byte[0];
                    for (int i = ImageFound + 1; i < listLength; i++)
                    {
                        result = result.Concat(list[i]).ToArray();
                    }

                    // Setup is reversed as soon as the reply is in result, before any parsing.
                    Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\u001BA\u001Bsa0\u001BZ", false, TCPEncryption, 2500);

                    // A trailing ETX (0x03) is dropped so it is not copied into the image data.
                    if (result[result.Length - 1] == 3)
                    {
                        result = result.Take(result.Length - 1).ToArray();
                    }

                    Image bmpTest = null;
                    byte[] bytesTest;
                    byte[] imageBytesTest;

                    // list is emptied once result holds its contents, so later chunks start from
                    // an empty list.
                    list.Clear();
                    // The payload starts after the first comma (byte 44). Only that first comma is
                    // used, because the loop breaks after building the image.
                    for (int i = 0; i < result.Length; i++)
                    {
                        if (result[i] == 44)
                        {
                            bytesTest = new byte[result.Length - i - 1];
                            Array.Copy(result, i + 1, bytesTest, 0, result.Length - i - 1);
                            // The first 154 bytes after the comma are treated as a header; only
                            // the bytes from offset 154 on are copied as pixel data.
                            imageBytesTest = new byte[bytesTest.Length - 154];

                            // Bytes 7 and 8 form a little-endian 16-bit value that is divided by
                            // 8; bytes 11 and 12 give the height the same way. For example
                            // bytes[7]=0x20 and bytes[8]=0x03 give 0x0320 = 800, then 100, and
                            // bytes[11]=0x58 with bytes[12]=0x02 give 600.
                            int filesize = int.Parse(bytesTest[8].ToString("X2") + bytesTest[7].ToString("X2"), System.Globalization.NumberStyles.HexNumber) / 8;
                            int height = int.Parse(bytesTest[12].ToString("X2") + bytesTest[11].ToString("X2"), System.Globalization.NumberStyles.HexNumber); ;

                            for (int j = 154; j < bytesTest.Length; j++)
                            {
                                imageBytesTest[j - 154] = bytesTest[j];
                            }

                            // Wraps the pixel data in a GB command that LoadGBH can parse. Both
                            // sizes are written as four digits to match the four bytes LoadGBH
                            // reads, so 100 and 600 become "01000600"; a value above 9999 would
                            // print more digits.
                            string GBHHeader_cmd = "\x2" + "\x1B" + "A" + "\x1B" + "PS" + "\x1B" + "WKdocument" + "\x1B" + "%0" + "\x1B" + "H0000" + "\x1B" + "V0000" + "\x1B" + "GB" + filesize.ToString("0000") + height.ToString("0000");
                            string GBHHFooter_cmd = "Q1" + "\x1B" + "Z" + '\x3';
                            byte[] GBHHeaderBytes = System.Text.Encoding.ASCII.GetBytes(GBHHeader_cmd);
                            byte[] GBHFooterBytes = System.Text.Encoding.ASCII.GetBytes(GBHHFooter_cmd);


                            byte[] finalBytes_test = new byte[GBHHeaderBytes.Length + imageBytesTest.Length + GBHFooterBytes.Length];
                            Array.Copy(GBHHeaderBytes, 0, finalBytes_test, 0, GBHHeaderBytes.Length);
                            Array.Copy(imageBytesTest, 0, finalBytes_test, GBHHeaderBytes.Length, imageBytesTest.Length);
                            Array.Copy(GBHFooterBytes, 0, finalBytes_test, GBHHeaderBytes.Length + imageBytesTest.Length, GBHFooterBytes.Length);
                            // With pagenumber -1, LoadGBH takes the first GB bitmap seen while its
                            // label count is at most 0; it returns null if none matches or parsing
                            // fails.
                            bmpTest = LoadGBH(finalBytes_test, true, -1);

                            break;
                        }
                    }

                    // The connection is closed before PNG encoding, since no more replies are
                    // needed.
                    SATOPrinter.Disconnect();
                    // The PNG bytes become a data URL in ResponseMessage; ResponseCode is set to
                    // GEN000 after the try block.
                    using (MemoryStream stImage = new MemoryStream())
                    {
                        bmpTest.Save(stImage, ImageFormat.Png);

                        var imageBytes = stImage.ToArray();
                        string base64String = Convert.ToBase64String(imageBytes);

                        string imageDataUrl = string.Format("data:image/png;base64,{0}", base64String);

                        apiResponse.ResponseMessage = imageDataUrl;
                    }

                    Classes.Utils.LoggingUtil.EventLogging("Step", "Completed", "SBPLPreviewController: getPreviewImage");
                }
                else
                {
                    apiResponse.ResponseCode = "GEN007";
                    apiResponse.ResponseMessage = "Printer is not on standby or offline mode.";
                    return apiResponse;
                }
            }
            catch (Exception e)
            {
                // Any failure, including in the parsing above, disconnects the printer and reports
                // GEN002 with the exception message.
                Classes.Utils.LoggingUtil.Log("Error", e.ToString(), "getPreviewImage");
                SATOPrinter.Disconnect();
                apiResponse.ResponseCode = "GEN002";
                errorMessage = e.Message;
            }

            // errorMessage stays empty on every path that reaches here without an exception.
            if (errorMessage == "")
            {
                apiResponse.ResponseCode = "GEN000";
            }
            else
            {
                apiResponse.ResponseMessage = errorMessage;
            }

            return apiResponse;
        }

        /// <summary>
        /// Runs the preview in PO mode: it starts the mode, sends the job, waits, and takes the
        /// bytes after the second comma of the whole joined reply as an encoded image. It also
        /// saves a white-transparent copy as testpic.png. It returns the same apiResponse object it
        /// was given, with ResponseCode GEN000 or GEN002.
        /// </summary>
        private AIOTV2.Models.Response.AIOT_API_Response RunPOProcessing(AIOTV2.Models.Response.AIOT_API_Response apiResponse, Printer SATOPrinter, byte[] cmdBytes, bool TCPEncryption)
        {
            // True only between sending PO,0 and sending PO,2, so the catch knows whether PO mode
            // must be ended.
            bool Sent_PO_Flag = false;
            try
            {
                Bitmap bmp = null;
                // Open printer port
                SATOPrinter.PermanentConnect = true;
                SATOPrinter.ByteAvailable += new System.EventHandler<SATOPrinterAPI.Printer.ByteAvailableEventArgs>(this.ReadMsg);
                SATOPrinter.Connect(1000, TCPEncryption);

                // Start PO Mode
                Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\x12" + "PO,0", false, TCPEncryption, 2500);
                Thread.Sleep(500);
                // Set only after PO,0 and its wait, so an exception in Connect or in that send
                // leaves it false and the catch sends nothing.
                Sent_PO_Flag = true;

                // Send Prt Attribut
                Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, cmdBytes, false, TCPEncryption, 2500);
                Thread.Sleep(GetGraphicTimeout(cmdBytes.Length));

                int listLength = list.Count;
                byte[] result = new byte[0];
                // All chunks received since connecting are joined; unlike the file path, none are
                // skipped.
                for (int i = 0; i < listLength; i++)
                {
                    result = result.Concat(list[i]).ToArray();
                }

                // Find index of 2 commas
                int firstCommaIndex = Array.IndexOf(result, (byte)44);
                // With no comma at all, firstCommaIndex + 1 is 0 and this search also returns -1,
                // so the check below fails.
                int secondCommaIndex = Array.IndexOf(result, (byte)44, firstCommaIndex + 1);

                if (firstCommaIndex != -1 && secondCommaIndex != -1)
                {
                    // Take the part until the index of comma
                    byte[] bytes = new byte[result.Length - secondCommaIndex - 1];
                    // For example, with a reply "a,b,XYZ" the commas are at 1 and 3, giving 7 - 3
                    // - 1 = 3 bytes, "XYZ".
                    Array.Copy(result, secondCommaIndex + 1, bytes, 0, bytes.Length);

                    // The Bitmap stream constructor detects the format from the bytes themselves,
                    // so the payload must be a complete encoded image.
                    bmp = new Bitmap(new MemoryStream(bytes));

                    using (MemoryStream stImage = new MemoryStream())
                    {
                        bmp.Save(stImage, ImageFormat.Png);

                        var imageBytes = stImage.ToArray();
                        string base64String = Convert.ToBase64String(imageBytes);

                        string imageDataUrl = string.Format("data:image/png;base64,{0}", base64String);

                        // The data URL is captured before MakeTransparent below, so the response
                        // keeps its white background while the saved file does not.
                        apiResponse.ResponseMessage = imageDataUrl;
                    }
                }

                // Cleared before PO,2 is sent, so if that send throws, the catch does not try PO,2
                // again.
                Sent_PO_Flag = false;
                Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\x12" + "PO,2", false, TCPEncryption, 2500);
                Thread.Sleep(500);

                using (MemoryStream test = new MemoryStream())
                {
                    string directory = AIOTV2.Classes.Constants.FilePathConstant.TEMP_PATH;
                    Directory.CreateDirectory(directory);
                    // White becomes transparent only in the saved file; exportPreviewAsImage draws
                    // it over white again for JPG.
                    bmp.MakeTransparent(System.Drawing.Color.White);
                    bmp.Save(Path.Combine(directory, "testpic.png"), ImageFormat.Png);
                }

                Classes.Utils.LoggingUtil.EventLogging("Step", "Completed", "SBPLPreviewController: getPreviewImage");
                apiResponse.ResponseCode = "GEN000";
            }
            catch (Exception e)
            {
                // Ending PO mode here is best effort: any exception from it is swallowed, so the
                // original exception is the one logged and returned.
                try
                {
                    if (Sent_PO_Flag)
                    {
                        Sent_PO_Flag = false;
                        Classes.Helper.SendCommandHelper.SendCommandPrinterAPI(SATOPrinter, "\x12" + "PO,2", false, TCPEncryption, 2500);
                        Thread.Sleep(500);
                    }
                }
                catch { }
                Classes.Utils.LoggingUtil.Log("Error", e.ToString(), "getPreviewImage");
                apiResponse.ResponseCode = "GEN002";
                apiResponse.ResponseMessage = e.Message;
            }
            finally
            {
                // finally runs on success and on error, so the connection is always closed and
                // list emptied before returning.
                SATOPrinter.Disconnect();
                list.Clear();
            }
            return apiResponse;
        }

        /// <summary>
        /// Writes testpic.png from TEMP_PATH, saved by the last preview, to the requested path. A
        /// missing file, an unreadable image or an unknown extension ends in GEN002 with the
        /// exception message.
        /// </summary>
        [HttpPost("exportPreviewAsImage")]
        public Models.Response.AIOT_API_Response exportPreviewAsImage([FromBody] Models.CommonSaveFile commonSaveFile)
        {
            Models.Response.AIOT_API_Response apiResponse = new Models.Response.AIOT_API_Response();
            apiResponse.APIName = "exportPreviewAsImage";
            apiResponse.RawRequest = JsonConvert.SerializeObject(commonSaveFile);

            string imageSource = System.IO.Path.Combine(Classes.Constants.FilePathConstant.TEMP_PATH, "testpic.png");
            String errorMessage = "";

            try
            {
                Classes.Utils.LoggingUtil.EventLogging("Step", "Started", "SBPLPreviewController: exportPreviewAsImage");

                // ignoreCase is true, so "jpg" and "Png" both match; a value that does not parse
                // throws below and is reported like any other failure.
                if (Enum.TryParse(commonSaveFile.fileExtension, true, out ImageExtension extension))
                {
                    // The source bitmap is opened even for PNG, so an unreadable testpic.png fails
                    // here before any copy.
                    using (Bitmap tempBmp = new Bitmap(imageSource))
                    {
                        if (extension == ImageExtension.JPG)
                        {
                            //PNG 2 JPG conversion
                            using (Bitmap newBitmap = new Bitmap(tempBmp.Width, tempBmp.Height))
                            {
                                using (Graphics g = Graphics.FromImage(newBitmap))
                                {
                                    // JPEG has no alpha channel, so the image is drawn over white;
                                    // the areas RunPOProcessing made transparent come back as
                                    // white.
                                    g.Clear(Color.White);
                                    g.DrawImage(tempBmp, 0, 0);
                                    newBitmap.Save(commonSaveFile.filePath, ImageFormat.Jpeg);
                                }
                            }
                        }
                        else
                        {
                            // Any other parsed value copies the PNG unchanged, overwriting an
                            // existing file at the destination.
                            System.IO.File.Copy(imageSource, Path.GetFullPath(commonSaveFile.filePath), true);
                        }
                    }
                }
                else
                {
                    throw new ArgumentOutOfRangeException("commonSaveFile.fileExtension", "Only JPG and PNG are supported.");
                }

                Classes.Utils.LoggingUtil.EventLogging("Step", "Completed", "SBPLPreviewController: exportPreviewAsImage");
            }
            catch (Exception e)
            {
                Classes.Utils.LoggingUtil.Log("Error", e.ToString(), "exportPreviewAsImage");
                apiResponse.ResponseCode = "GEN002";
                errorMessage = e.Message;
            }

            if (errorMessage == "")
            {
                apiResponse.ResponseCode = "GEN000";
            }
            else
            {
                apiResponse.ResponseMessage = errorMessage;
            }

            return apiResponse;
        }

        /// <summary>
        /// Handles each ByteAvailable chunk while connected. The text conversion runs before either
        /// Add, so a failing conversion adds nothing and the two lists keep equal length; errors
        /// are logged, not rethrown.
        /// </summary>
        private void ReadMsg(object sender, ByteAvailableEventArgs e)
        {
            try
            {
                byte[] data = e.Data; // this is the data received
                string strData = SATOPrinterAPI.Utils.ByteArrayToString(data, "ansi");
                list.Add(data);
                listStr.Add(strData);
            }
            catch (Exception ex)
            {
                Classes.Utils.LoggingUtil.Log("Error", ex.ToString(), "ReadMsg");
            }
        }

        //=============  SBPL BMP OPERATIONS ==============

        private System.Drawing.Bitmap LoadGBH(byte[] bytes, bool HalfSize, int pagenumber)
        {
            // result counts label starts: it begins at -1 and rises on the first ESC A directly
            // followed by ESC, and on each ESC Z. LoadGBH returns the first GB bitmap that
            // pagenumber allows, also saving it as testpic.png; otherwise it returns null.
            int result = -1;
            int page = 0;
            int bep = 0;
            Point Location = new Point();
            Bitmap bmp;


            MemoryStream ms = null;
            try
            {
                Classes.Utils.LoggingUtil.EventLogging("Step", "Started", "SBPLPreviewController: LoadGBH");

                try
                {
                    ms = new MemoryStream();
                    ms.Write(bytes, 0, bytes.Length);
                    ms.Position = 0;
                    byte byVal = 0;
                    int iRot = 0;
                    Point bc = new Point(1, 1);

                    // Each pass skips to the next ESC (0x1B), then branches on the letter after
                    // it. Branches that stop on an ESC leave byVal at 0x1B, so the next pass skips
                    // the search and reads the letter directly.
                    while (ms.Position < ms.Length - 1)
                    {

                        // A zero byte also ends the search, and the byte after it is then taken as
                        // a command letter.
                        while (byVal != 0x1B)
                        {
                            byVal = (byte)ms.ReadByte();
                            if (byVal == 0)
                            {
                                break;
                            }
                            else
                            if (ms.Position >= ms.Length)
                            {
                                page = result;
                            }
                        }

                        byVal = (byte)ms.ReadByte();
                        //--check for H, V
                        if (byVal == 'H' || byVal == 'V')
                        {
                            // H sets Location.X and V sets Location.Y.
                            bool byH = byVal == 'H';

                            //--H value - could have 1 to 10 numbers after H
                            var vals = new List<byte>();
                            int index = 0;

                            // Digits are gathered until the first non-digit, which is consumed.
                            // For example "H0120" then ESC gives Location.X = 120 and leaves byVal
                            // at ESC. Eleven or more digits throw, and the catch below ends the
                            // scan with null.
                            do
                            {
                                byVal = (byte)ms.ReadByte();
                                if (Char.IsDigit((char)byVal))
                                {
                                    vals.Add(byVal);
                                    index++;
                                }
                                else
                                {
                                    if (!byH)
                                        Location.Y = byteToInt(vals.ToArray());
                                    else
                                    {
                                        Location.X = byteToInt(vals.ToArray());
                                    }
                                    break;
                                }
                            } while (index <= 10);

                            if (index > 10)
                                throw new Exception("Error: Invalid H/V value in data");

                            continue;
                        }
                        else
                        //--Rotation (single char)
                        if ((byVal == '%'))
                        {
                            // 0 to 3 select 0, 90, 180 or 270 degrees; any other character keeps
                            // the previous rotation.
                            byVal = (byte)ms.ReadByte();
                            switch (Convert.ToChar(byVal))
                            {
                                case '0':
                                    iRot = 0;
                                    continue;
                                case '1':
                                    iRot = 90;
                                    continue;
                                case '2':
                                    iRot = 180;
                                    continue;
                                case '3':
                                    iRot = 270;
                                    continue;
                                default:
                                    continue;
                            }
                        }
                        else
                        //--Single Char commands	
                        if (byVal == 'A')///:--Font Select
                        {
                            // Font letters 1, 3 and R just continue. When the byte after A is ESC
                            // itself, result goes from -1 to 0 the first time, and byVal stays
                            // 0x1B so that ESC starts the next command.
                            byVal = (byte)ms.ReadByte();
                            switch (Convert.ToChar(byVal))
                            {
                                case '1':
                                case '3':
                                case 'R':
                                    continue;
                            }

                            if (byVal == 27 && result == -1)
                                result++;
                        }
                        else
                        if (byVal == 'Z') //: --Start of Label
                        {
                            // Each Z counts a label; with pagenumber -1, a bitmap is only taken
                            // while result is at most 0.
                            result++;
                            continue;
                        }
                        else
                        if (byVal == 'L') //:  --Select Line Thickness
                        {
                            // Reads two two-digit numbers into bc, so "L0203" gives (2,3). A
                            // non-digit right after L leaves bc unchanged, while a non-digit in
                            // the later places makes int.Parse throw and ends the scan.
                            byVal = (byte)ms.ReadByte();
                            if (Char.IsDigit((char)byVal))
                            {
                                StringBuilder sbTemp = new StringBuilder();

                                sbTemp.Append((char)byVal);
                                byVal = (byte)ms.ReadByte();
                                sbTemp.Append((char)byVal);
                                bc.X = int.Parse(sbTemp.ToString());
                                sbTemp.Remove(0, sbTemp.Length);

                                byVal = (byte)ms.ReadByte();
                                sbTemp.Append((char)byVal);
                                byVal = (byte)ms.ReadByte();
                                sbTemp.Append((char)byVal);
                                bc.Y = int.Parse(sbTemp.ToString());
                            }
                            continue;
                        }
                        else
                        if (byVal == 'X')
                        {
                            byVal = (byte)ms.ReadByte();
                            // Field text after XS is read up to the next ESC, which leaves byVal
                            // at 0x1B so the next command is read directly.
                            if (byVal == 'S')
                            {
                                //--Upon Detect Field Start, Read All till field end.
                                //--Extract String Content
                                StringBuilder sbData = new StringBuilder();

                                while (byVal != 0x1b)
                                {
                                    sbData.Append((char)byVal);
                                    byVal = (byte)ms.ReadByte();
                                }

                                string strData = sbData.ToString().Replace("\r\n", "");
                                continue;
                            }

                        }
                        else
                        //--GBH command
                        if (byVal == 'G')
                        {
                            //--Image Attribute
                            byte attribute = (byte)ms.ReadByte();

                            //--iImage Data Size (4 Byte)
                            byte[] Size = new byte[4];
                            // After the attribute byte come two four-digit ASCII numbers, a width
                            // count and a height. For attributes other than B, only these are
                            // read, and their data is then scanned as ordinary bytes.
                            ms.Read(Size, 0, Size.Length);
                            int BitMapSize = byteToInt(Size);

                            //--Read Height (4 Byte)
                            ms.Read(Size, 0, Size.Length);
                            int iPageSize = byteToInt(Size);

                            if (attribute != 'B') //-B->Bitmap
                            {
                                bep = bep + 1;
                                continue;
                            }

                            // The data length is the first number times the height, for example
                            // 100 × 600 = 60000 bytes. The byte after the data is also consumed,
                            // which is the Q of the footer getPreviewImage builds.
                            byte[] image = new byte[BitMapSize * iPageSize];

                            ms.Read(image, 0, image.Length);
                            byVal = (byte)ms.ReadByte();

                            // With pagenumber -1 this reduces to result <= 0; with a page number
                            // it reduces to result == pagenumber. In getPreviewImage's header, ESC
                            // A ESC sets result to 0, so the GB that follows is accepted.
                            if ((pagenumber != -1 || result <= 0) && (pagenumber == -1 || result == pagenumber))
                            {
                                Bitmap newimage = CreateBmpFromBuffer(image, BitMapSize, iPageSize);
                                string directory = AIOTV2.Classes.Constants.FilePathConstant.TEMP_PATH;
                                Directory.CreateDirectory(directory);
                                // Also saved as testpic.png so exportPreviewAsImage can export it.
                                newimage.Save(Path.Combine(directory, "testpic.png"), ImageFormat.Png);
                                return newimage;
                            }
                        }
                    } //: --outer while!!
                }
                catch (Exception)
                {
                    // Parsing errors, including the H/V length check, are absorbed here, and the
                    // method falls through to return null.
                    result = -1;
                }

                Classes.Utils.LoggingUtil.EventLogging("Step", "Completed", "SBPLPreviewController: LoadGBH");
            }
            catch (Exception e)
            {
                Classes.Utils.LoggingUtil.Log("Error", e.ToString(), "LoadGBH");
            }
            finally
            {
                if (ms != null)
                {
                    ms.Close();
                }
            }
            // Reached only when no bitmap was returned from inside the loop.
            bmp = null;
            return bmp;
        }

        /// <summary>
        /// Parses ASCII digits as a decimal int, so "0120" gives 120; empty or non-numeric input is
        /// logged and gives -1.
        /// </summary>
        private int byteToInt(byte[] bytes)
        {
            int result = -1;
            try
            {
                Classes.Utils.LoggingUtil.EventLogging("Step", "Started", "SBPLPreviewController: byteToInt");

                result = int.Parse(System.Text.Encoding.ASCII.GetString(bytes));

                Classes.Utils.LoggingUtil.EventLogging("Step", "Completed", "SBPLPreviewController: byteToInt");
            }
            catch (Exception e)
            {
                Classes.Utils.LoggingUtil.Log("Error", e.ToString(), "byteToInt");
            }
            return result;
        }

        /// <summary>
        /// Picks a wait in ms from the job size in bytes. Bounds are exclusive, so 0 and exact
        /// values such as 500000 or 1000000 fall through to 60000, as does anything of 10000000 or
        /// more; for example 3000000 gives 20000.
        /// </summary>
        private int GetGraphicTimeout(int fileSize)
        {
            if (fileSize > 0 && fileSize < 500000)
            {
                return 5000;
            }
            if (fileSize > 500000 && fileSize < 1000000)
            {
                return 10000;
            }
            if (fileSize > 1000000 && fileSize < 2500000)
            {
                return 15000;
            }
            if (fileSize > 2500000 && fileSize < 5000000)
            {
                return 20000;
            }
            if (fileSize > 5000000 && fileSize < 7500000)
            {
                return 25000;
            }
            if (fileSize > 7500000 && fileSize < 10000000)
            {
                return 30000;
            }

            return 60000;
        }
    }
}
