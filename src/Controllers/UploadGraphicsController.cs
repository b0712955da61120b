/*
 * Exposes HTTP POST endpoints that upload, list, preview, test-print and delete graphics and logo
 * files in a label printer's internal flash. They do this by building SBPL command bytes and
 * sending them through SendCommandHelper. An upload dithers the image file named in the request to
 * one bit per pixel, encodes it for its graphic type (converter output, BMP, PCX, or a logo file
 * with a binary header) and frames it with a slot number and ID. Listing reads the per-slot ID
 * fields of the printer's PC reply and the file names of its DF reply. Validating a logo opens a
 * permanent connection, and ReadMsg appends each ByteAvailable chunk to the static list that
 * checkIsLogo polls. Actions returning AIOT_API_Response log start and completion, turn exceptions
 * into GEN002 and turn an empty result text into GEN000.
 */
using static AIOTV2.Models.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using SATOPrinterAPI;
using Printer = SATOPrinterAPI.Printer;
using System;
using System.Collections;
using System.Threading;
using SbplConverter = Sato.Graphics.SbplConverter;
using AIOTV2.Classes.Utils;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using AIOTV2.Models;
using System.Collections.Generic;
using AIOTV2.Classes.Helper;

using System.Linq;
using ImageMagick;
using AIOTV2.Classes.Constants;
using SendCommandHelper = AIOTV2.Classes.Helper.SendCommandHelper;
using Sato.Graphics;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Success/data wrapper that GetPrinterGraphicsList returns on success; the lowercase property
    /// names become the JSON keys.
    /// </summary>
    public class ApiResult<TSuccess, TData>
    {
        public TSuccess success { get; set; }
        public TData data { get; set; }

        public ApiResult(TSuccess success, TData data)
        {
            this.success = success;
            this.data = data;
        }
    }

    /// <summary>
    /// Wrapper with an added message, used by GetPrinterGraphicsList on failure to return the
    /// exception message together with whatever entries were listed before the failure.
    /// </summary>
    public class ApiMessageResult<TSuccess, TMessage, TData>
    {
        public TSuccess success { get; set; }
        public TMessage message { get; set; }
        public TData data { get; set; }

        public ApiMessageResult(TSuccess success, TMessage message, TData data)
        {
            this.success = success;
            this.message = message;
            this.data = data;
        }
    }

    [Route("api/[controller]")]

    [ApiController]
    public class UploadGraphicsController : ControllerBase
    {
        private const string ControllerName = "UploadGraphicsController";
        /// <summary>
        /// Process-wide buffer of raw reply chunks shared across requests: ReadMsg appends each
        /// ByteAvailable chunk, and checkIsLogo clears, polls and concatenates it, so its contents
        /// belong to whichever logo check is running.
        /// </summary>
        public static readonly List<byte[]> list = new List<byte[]>();


        /// <summary>
        /// Prints a graphic already stored in the printer through PrintGraphic, at position
        /// (300,300). The request's slot text and type name are first mapped to the numbers
        /// PrintGraphic expects.
        /// </summary>
        [HttpPost("GraphicsTestPrint")]
        public AIOT_API_Response GraphicsTestPrint(UploadGraphics uploadGraphics)
        {
            AIOT_API_Response aIOT_API_Response = new AIOT_API_Response();
            aIOT_API_Response.APIName = "DeleteGraphics";
            aIOT_API_Response.RawRequest = Newtonsoft.Json.JsonConvert.SerializeObject(uploadGraphics);
            string result = "";
            // Any MemorySlot text containing "2", such as "Internal Flash (CC2)", selects slot 2;
            // every other text selects slot 1.
            int memPos = 1;
            if (uploadGraphics.PrinterGraphics.MemorySlot.Contains("2"))
            {
                memPos = 2;
            }
            // Type index shared with PrintGraphic and DeleteGraphic: 0 for SATOGraphic and for any
            // unrecognised name, 1 for BMP, 2 for PCX and 3 for Logo.
            int typeidx = 0;//SATOGraphic
            if (uploadGraphics.PrinterGraphics.GraphicType == "BMP")
            {
                typeidx = 1;
            }
            else if (uploadGraphics.PrinterGraphics.GraphicType == "PCX")
            {
                typeidx = 2;
            }
            else if (uploadGraphics.PrinterGraphics.GraphicType == "Logo")
            {
                typeidx = 3;
            }
            // PrintGraphic replaces this position with (0,30) for the PW208 series.
            Point pos = new Point(300, 300);

            try
            {
                LoggingUtil.EventLogging("Step", "Started", ControllerName + ": GraphicsTestPrint");
                LoggingUtil.EventLogging("RawRequest", Newtonsoft.Json.JsonConvert.SerializeObject(uploadGraphics), "GraphicsTestPrint");

                // PrintGraphic sends without reading a reply, so success here only means the bytes
                // reached SendCommandHelper without an exception.
                UploadGraphicsController.PrintGraphic(memPos, uploadGraphics.PrinterGraphics.GraphicID, uploadGraphics.PrinterModel, pos, typeidx);

                LoggingUtil.EventLogging("Step", "Completed", ControllerName + ": GraphicsTestPrint");
            }
            catch (Exception ex)
            {
                aIOT_API_Response.ResponseCode = "GEN002";
                result = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log("Error", ex.ToString(), "GraphicsTestPrint");
            }

            // result is set only by the catch, so any send that raised no exception reports
            // GEN000.
            if (result == "")
            {
                aIOT_API_Response.ResponseCode = "GEN000";
            }
            else
            {
                aIOT_API_Response.ResponseMessage = result;
            }
            return aIOT_API_Response;
        }

        /// <summary>
        /// Deletes one graphic or logo when PrinterGraphics is given. When PrinterGraphics is null,
        /// it deletes every SATOGraphic, BMP and PCX graphic in both slots and every logo file that
        /// checkIsLogo accepts.
        /// </summary>
        [HttpPost("DeleteGraphics")]
        public AIOT_API_Response DeleteGraphics(UploadGraphics uploadGraphics)
        {
            AIOT_API_Response aIOT_API_Response = new AIOT_API_Response();
            aIOT_API_Response.APIName = "DeleteGraphics";
            aIOT_API_Response.RawRequest = Newtonsoft.Json.JsonConvert.SerializeObject(uploadGraphics);
            SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(uploadGraphics.PrinterModel);


 string result = "";


            try
            {
                LoggingUtil.EventLogging("Step", "Started", ControllerName + ": DeleteGraphics");
                LoggingUtil.EventLogging("RawRequest", Newtonsoft.Json.JsonConvert.SerializeObject(uploadGraphics), "DeleteGraphics");

               if (uploadGraphics.PrinterGraphics != null)
               {
                        int memPos = 1;
                if (uploadGraphics.PrinterGraphics.MemorySlot.Contains("2"))
                {
                    memPos = 2;
                }
                int typeidx = 0;//SATOGraphic
                if (uploadGraphics.PrinterGraphics.GraphicType == "BMP")
                {
                    typeidx = 1;
                }
                else if (uploadGraphics.PrinterGraphics.GraphicType == "PCX")
                {
                    typeidx = 2;
                }
                else if (uploadGraphics.PrinterGraphics.GraphicType == "Logo")
                {
                    typeidx = 3;
                }

                    // Logos are stored as flash files and are removed with the DH file command
                    // instead of the slot-based delete frame DeleteGraphic builds.
                    if (uploadGraphics.PrinterGraphics.GraphicType == "Logo")
                    {
                        // Builds the file name the same way SendGraphicDE does when uploading,
                        // e.g. ID "7" gives "sbpl0007.DLF", so the delete targets that file.
                        string lfp = "sbpl00" + uploadGraphics.PrinterGraphics.GraphicID.PadLeft(2, '0') + ".DLF";

                        string command = "";
                        // BackSpace
                        command += "\u0012";

                        // DH
                        command += "DH";

                        // comma
                        command += ",";

                        // Internal Flash
                        command += "SB";

                        // comma
                        command += ",";

                        // NULL
                        command += "0";

                        // comma
                        command += ",";

                        // Flag
                        command += "0";

                        // comma
                        command += ",";

                        // char length of label
                        command += lfp.Length.ToString();

                        // comma
                        command += ",";

                        // label file name
                        command += lfp;

                        // This reply is checked: a single ACK character (0x06) means success, any
                        // other single character is reported as SBP003, and an empty reply as
                        // SBP002.
                        string reply2 = SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, command, true, uploadGraphics.PrinterModel.tcpEncryption);
                        if (reply2.Length > 0)
                        {
                            // char.Parse throws on a reply longer than one character, which ends
                            // in the catch as GEN002 instead of SBP003.
                            if (char.Parse(reply2) != '\u0006')
                            {
                                aIOT_API_Response.ResponseCode = "SBP003";
                                result = "SBPL Command Response Error (NAK)";
                            }
                        }
                        else
                        {
                            aIOT_API_Response.ResponseCode = "SBP002";
                            result = "SBPL Command no Response from Printer";
                        }

                    }
                    else
                    {
                        // typeidx 3 is handled above, so DeleteGraphic only receives 0, 1 or 2
                        // here.
                        DeleteGraphic(memPos, uploadGraphics.PrinterGraphics.GraphicID, uploadGraphics.PrinterModel, typeidx);
                    }


                }
                else
                {

                    // Six DeleteGraphic calls, one per slot and type, each with a null ID; logo
                    // files are not slot-based and are handled next.
                    int[] memPos = new int[] {1,2};
                    int[] graphicTypes = new int[] {0,1,2}; //SATOGraphic, BMP,PCX

                    foreach(int mem in memPos)
                    {
                        foreach(int graphicType in graphicTypes)
                        {
                            DeleteGraphic(mem, null, uploadGraphics.PrinterModel, graphicType);
                        }
                    }

                     // With getFullList false, every .dlf file goes through its own checkIsLogo
                     // exchange, so this step waits several seconds per file in flash.
                     string[] logoList= UploadGraphicsController.getLogoList(uploadGraphics.PrinterModel, false);

                    for (int i = 0; i < logoList.Length; i++)
                    {
                        // The "No Reply" marker getLogoList returns on an empty DF reply contains
                        // no ".dlf" and is skipped. The replies to these DH commands are ignored,
                        // so one failing file does not stop the others.
                        if (logoList[i].Contains(".dlf", StringComparison.OrdinalIgnoreCase))
                        {
                            string command = "";
                            // BackSpace
                            command += "\u0012";

                            // DH
                            command += "DH";

                            // comma
                            command += ",";

                            // Internal Flash
                            command += "SB";

                            // comma
                            command += ",";

                            // NULL
                            command += "0";

                            // comma
                            command += ",";

                            // Flag
                            command += "0";

                            // comma
                            command += ",";

                            // char length of label
                            command += logoList[i].Length.ToString();

                            // comma
                            command += ",";

                            // label file name
                            command += logoList[i];
                            SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, command, true, uploadGraphics.PrinterModel.tcpEncryption);
                        }
                    }
                }

                // Reached only when no step threw; the bulk path sets no error code of its own.
                LoggingUtil.EventLogging("Step", "Completed", ControllerName + ": DeleteGraphics");


            }
            catch (Exception ex)
            {
                aIOT_API_Response.ResponseCode = "GEN002";
                result = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log("Error", ex.ToString(), "DeleteGraphics");
            }



            // SBP002 or SBP003 set above survive because result is then non-empty; only an empty
            // result is turned into GEN000.
            if (result == "")
            {
                aIOT_API_Response.ResponseCode = "GEN000";
            }
            else
            {
                aIOT_API_Response.ResponseMessage = result;
            }
            return aIOT_API_Response;
        }
        
       

        #region GetPreviewImage

        /// <summary>
        /// Returns the image at GraphicPath, dithered to one bit per pixel, as a PNG data URI in
        /// ResponseMessage.
        /// </summary>
        [HttpPost("GetPreviewImage")]
        public AIOT_API_Response GetPreviewImage(PrinterGraphics printerGraphics)
        {

            AIOT_API_Response aIOT_API_Response = new AIOT_API_Response
            {
                APIName = "GetPreviewImage",
                RawRequest = Newtonsoft.Json.JsonConvert.SerializeObject(printerGraphics)
            };
            string result = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", ControllerName + ": GetPreviewImage");

                // ImageData is cleared before the request is logged, so the log holds no image
                // payload. The preview is rendered from GraphicPath, so clearing ImageData does
                // not change it.
                if (printerGraphics.ImageData != null) { printerGraphics.ImageData = null; }
                LoggingUtil.EventLogging("RawRequest", Newtonsoft.Json.JsonConvert.SerializeObject(printerGraphics), $"{ControllerName}: GetPreviewImage");
                UploadGraphicsController.ProcessPreviewImage(printerGraphics, aIOT_API_Response, ref result);

                LoggingUtil.EventLogging("Step", "Completed", ControllerName + ": GetPreviewImage");
            }
            catch (Exception ex)
            {
                aIOT_API_Response.ResponseCode = "GEN002";
                result = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log("Error", ex.ToString(), $"{ControllerName}: GetPreviewImage");
            }

            // ??= keeps a FMF001 that ProcessPreviewImage set for an oversized SATOGraphic, while
            // the preview image is still returned in ResponseMessage.
            if (string.IsNullOrEmpty(result))
            {
                aIOT_API_Response.ResponseCode ??= "GEN000";
            }
            else
            {
                aIOT_API_Response.ResponseMessage = result;
            }

            return aIOT_API_Response;
        }
        /// <summary>
        /// Builds the preview into apiResponse. result is set only when dithering yields no bitmap;
        /// the SATOGraphic size check sets FMF001 but does not stop the preview.
        /// </summary>
        public static void ProcessPreviewImage(PrinterGraphics printerGraphics, AIOT_API_Response apiResponse, ref string result)
        {
            Bitmap processedBitmap = null;
            // SATOGraphic always dithers with mode 4; every other type uses the requested
            // DitherMode.
            if (printerGraphics.GraphicType == "SATOGraphic")
            {
                processedBitmap = GraphicsHelper.DitherImage(printerGraphics.GraphicPath, 4, GraphicsHelper.BitsPerPixel.OneBpp);
            }
            else
            {
                processedBitmap = GraphicsHelper.DitherImage(printerGraphics.GraphicPath, printerGraphics.DitherMode, GraphicsHelper.BitsPerPixel.OneBpp);
            }

            if (processedBitmap != null)
            {



                if (printerGraphics.GraphicType == "SATOGraphic")
                {
                    // Runs the same converter UploadGraphics uses, here only to read the size the
                    // converted data declares.
                    string tempPath = FilePathConstant.TEMP_PATH;
                    Directory.CreateDirectory(tempPath);

                    string convertFilePath = Path.Combine(tempPath, "temp.txt");
                    SbplConverter.Convert(printerGraphics.GraphicPath, convertFilePath, true);

                    // Only the first nine bytes are read. Bytes 3–5 and 6–8 hold the width and
                    // height as three ASCII digits each.
                    byte[] bytes = new byte[9];

                    using (FileStream fileStream = new FileStream(convertFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        fileStream.Read(bytes, 0, 9);
                    }
                    System.IO.File.Delete(convertFilePath);

                    // For example, bytes 3–8 "080120" give width 80 and height 120. A non-digit
                    // there makes Convert.ToInt32 throw, which GetPreviewImage reports as GEN002.
                    int width = Convert.ToInt32($"{(char)bytes[3]}{(char)bytes[4]}{(char)bytes[5]}");
                    int height = Convert.ToInt32($"{(char)bytes[6]}{(char)bytes[7]}{(char)bytes[8]}");
                    // A width above 156 or a height above 600 flags the response with FMF001 and
                    // logs both values; the bitmap is still encoded below.
                    if (width > 156 || height > 600)
                    {
                        apiResponse.ResponseCode = "FMF001";
                        LoggingUtil.EventLogging("Step", $"Fail to load preview, File_Size_Exceeded: x={width}, y={height}", ControllerName + ": GetPreviewImage");
                    
                    }

                }
                //convert the bitmap image to Base64
                using (var stream = new MemoryStream())
                {
                    processedBitmap.Save(stream, ImageFormat.Png);
                    // The "data:image/png;base64," prefix makes the string usable as an image
                    // source as it stands.
                    var b64ImageString = "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
                    apiResponse.ResponseMessage = b64ImageString;
                }
                // Disposed here because the bitmap is created inside this method and not handed
                // on.
                processedBitmap.Dispose();
            }
            else
            {
                // GHU002 together with result text, which GetPreviewImage copies into
                // ResponseMessage.
                apiResponse.ResponseCode = "GHU002";
                result = "Bitmap failed to convert";
                LoggingUtil.EventLogging("Step", "Fail to load preview, image file is empty", ControllerName + ": GetPreviewImage");
            }
        }
        #endregion

        #region UploadGraphics

        /// <summary>
        /// Uploads the image file at GraphicPath into the printer under GraphicID and the chosen
        /// slot, encoding it according to GraphicType.
        /// </summary>
        [HttpPost("UploadGraphics")]

        public AIOT_API_Response UploadGraphics(UploadGraphics uploadGraphics)
        {
            AIOT_API_Response aIOT_API_Response = new AIOT_API_Response();
            aIOT_API_Response.APIName = "UploadGraphics";
            aIOT_API_Response.RawRequest = Newtonsoft.Json.JsonConvert.SerializeObject(uploadGraphics);
            string result = "";
            // Uses the same slot rule as GraphicsTestPrint: slot text containing "2" means slot 2,
            // anything else slot 1.
            int memPos = 1;
            if (uploadGraphics.PrinterGraphics.MemorySlot.Contains("2"))
            {
                memPos = 2;
            }
            try
            {
                LoggingUtil.EventLogging("Step", "Started", ControllerName + ": UploadGraphics");
                LoggingUtil.EventLogging("RawRequest", Newtonsoft.Json.JsonConvert.SerializeObject(uploadGraphics), $"{ControllerName}: UploadGraphics");


                // Both this check and the one below return early with their own code and message,
                // so the GEN000 mapping at the end does not run for them.
                if (!System.IO.File.Exists(uploadGraphics.PrinterGraphics.GraphicPath))
                {
                    aIOT_API_Response.ResponseCode = "FMF004";
                    aIOT_API_Response.ResponseMessage = "File is not found in the local drive";
                    LoggingUtil.EventLogging("Step", "Fail to upload - File is not found in the local drive" + uploadGraphics.PrinterGraphics.GraphicPath, $"{ControllerName}: UploadGraphics");

                    return aIOT_API_Response;
                }

                // An existing ID is refused instead of overwritten. The check costs one printer
                // round trip: a PC query for slot graphics, or a DF listing for logos.
                if (GraphicIDIsExist(uploadGraphics.PrinterGraphics.GraphicID, uploadGraphics.PrinterGraphics.GraphicType, uploadGraphics.PrinterModel, memPos))
                {
                    aIOT_API_Response.ResponseCode = "GHU001";
                    aIOT_API_Response.ResponseMessage = "Graphic ID is already exist in printer.";
                    LoggingUtil.EventLogging("Step", "Fail to upload - Graphic ID is already exist in printer " + uploadGraphics.PrinterGraphics.GraphicID, $"{ControllerName}: UploadGraphics");


                    return aIOT_API_Response;
                }
                // GraphicType selects the encoding. A value matching none of the four branches
                // uploads nothing and still reports GEN000.
                if (uploadGraphics.PrinterGraphics.GraphicType == "SATOGraphic")
                {

                    string tempPath = FilePathConstant.TEMP_PATH;
                    Directory.CreateDirectory(tempPath);
                    // The converter writes temp.txt, which is read whole and deleted before
                    // sending. SendGraphics reuses its bytes 3–8 and everything from byte 9 on.
                    SbplConverter.Convert(uploadGraphics.PrinterGraphics.GraphicPath, Path.Combine(tempPath, "temp.txt"),
                            true);
                            byte[] bytes2 = System.IO.File.ReadAllBytes(Path.Combine(tempPath, "temp.txt"));
                            System.IO.File.Delete(Path.Combine(tempPath, "temp.txt"));

                            UploadGraphicsController.SendGraphics(bytes2, memPos, uploadGraphics.PrinterGraphics.GraphicID, uploadGraphics.PrinterModel);
                        }
                        else if (uploadGraphics.PrinterGraphics.GraphicType == "BMP")
                        {
                            // BMP and PCX are both dithered to one bit per pixel and then
                            // converted by MagickConvertBitmapIntoByteArray into the named format
                            // before SendGraphicPCXBMP frames them.
                            Bitmap ditheredBmp = GraphicsHelper.DitherImage(uploadGraphics.PrinterGraphics.GraphicPath,
                                uploadGraphics.PrinterGraphics.DitherMode
                                , GraphicsHelper.BitsPerPixel.OneBpp);
                            byte[] bytes = GraphicsHelper.MagickConvertBitmapIntoByteArray(ditheredBmp, "BMP");
                            ditheredBmp.Dispose();

                            UploadGraphicsController.SendGraphicPCXBMP(bytes, memPos, uploadGraphics.PrinterGraphics.GraphicID, uploadGraphics.PrinterModel, "BMP");

                        }
                        else if (uploadGraphics.PrinterGraphics.GraphicType == "PCX")
                {
                    Bitmap ditheredPcx = GraphicsHelper.DitherImage(uploadGraphics.PrinterGraphics.GraphicPath,
                        uploadGraphics.PrinterGraphics.DitherMode
                        , GraphicsHelper.BitsPerPixel.OneBpp);
                    byte[] bytesPcx = GraphicsHelper.MagickConvertBitmapIntoByteArray(ditheredPcx, "PCX");
                    ditheredPcx.Dispose();

                    UploadGraphicsController.SendGraphicPCXBMP(bytesPcx, memPos, uploadGraphics.PrinterGraphics.GraphicID, uploadGraphics.PrinterModel, "PCX");
                }
                else if (uploadGraphics.PrinterGraphics.GraphicType == "Logo")
                {
                            // Logo path: dither the image, keep its size for SendGraphicDE's
                            // header, write the bitmap out as a GIF file, reload it through
                            // MagickImage and convert it to the "Logo" byte form.
                            byte[] bytes;

                            Bitmap ditheredLogo = GraphicsHelper.DitherImage(uploadGraphics.PrinterGraphics.GraphicPath, uploadGraphics.PrinterGraphics.DitherMode, GraphicsHelper.BitsPerPixel.OneBpp);
                            
                            int logoWidth = ditheredLogo.Width;
                            int logoHeight = ditheredLogo.Height;

                            string tempPath = FilePathConstant.TEMP_PATH;
                           

                            Directory.CreateDirectory(tempPath);

                            // Fixed temporary file name; the file is deleted again below once its
                            // bytes have been taken.
                            string logoImagePath = Path.Combine(tempPath, "temporaryImageForosdm3763462.gif");

                            byte[] arr;
                            // The GIF bytes from the dithered bitmap are read back with
                            // Image.FromStream and saved to disk, so that MagickImage can load
                            // them as a file.
                            using (MemoryStream ms = new MemoryStream())
                            {
                                ditheredLogo.Save(ms, ImageFormat.Gif);
                                arr = ms.ToArray();
                            }

                            using (MemoryStream mm = new MemoryStream(arr))
                            {
                                Image image = Image.FromStream(mm);
                                image.Save(logoImagePath);
                            }

                            
                            MagickImage magickFile = new MagickImage(logoImagePath);

                            bytes = GraphicsHelper.MagickConvertBitmapIntoByteArray(magickFile.ToBitmap(), "Logo");

                            // The two pauses add 800 ms to every logo upload, around the deletion
                            // of the temporary GIF.
                            Thread.Sleep(300);
                            if (System.IO.File.Exists(logoImagePath))
                            {
                                System.IO.File.Delete(logoImagePath);
                            }
                            Thread.Sleep(500);

                        ditheredLogo.Dispose();
                        // SendGraphicDE returns "" on success or an "Error: ..." text. A non-empty
                        // text goes into ResponseMessage below, and no ResponseCode is assigned on
                        // that path.
                        result = SendGraphicDE(bytes, uploadGraphics.PrinterGraphics.GraphicID, logoWidth, logoHeight, bytes.Length, uploadGraphics.PrinterModel, "SB", uploadGraphics.PrinterGraphics.GraphicName);


                    }

                // Clears IMAGES_TEMP_PATH, a different folder from the TEMP_PATH used above. It
                // runs only when the upload raised no exception.
                DeleteTempImageFiles();
        LoggingUtil.EventLogging("Step", "Completed", ControllerName + ": UploadGraphics");
    }
    catch (Exception ex)
    {
        aIOT_API_Response.ResponseCode = "GEN002";
        result = "Exception Occurred: " + ex.Message;
        LoggingUtil.Log("Error", ex.ToString(), "UploadGraphicsController: UploadGraphics");
    }


    if (result == "")
    {
        aIOT_API_Response.ResponseCode = "GEN000";
    }
    else
    {
        aIOT_API_Response.ResponseMessage = result;
    }

    return aIOT_API_Response;
}
        #endregion

 



        #region GetPrinterGraphicsList

       /// <summary>
       /// Lists every graphic ID in both slots for SATOGraphic, BMP and PCX, plus the logo files,
       /// as PrinterGraphics entries. Success returns ApiResult(true, list). Any failure returns
       /// ApiMessageResult(false, message, entries gathered so far).
       /// </summary>
       [HttpPost("GetPrinterGraphicsList")]
public IActionResult GetPrinterGraphicsList(CommonSendCommand commonSendCommand)
{
    PrinterGraphicsList printerGraphicsList = new PrinterGraphicsList();
    List<PrinterGraphics> pgArrayList = new List<PrinterGraphics>();

        SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(commonSendCommand.PrinterModel);

    try
    {
        LoggingUtil.EventLogging("Step", "Started", ControllerName + ": GetPrinterGraphicsList");
        LoggingUtil.EventLogging("RawRequest", Newtonsoft.Json.JsonConvert.SerializeObject(commonSendCommand), $"{ControllerName}: GetPrinterGraphicsList");

        // PC query; its reply holds the per-slot ID fields that getGraphicsList extracts. The
        // method waits one second before sending and passes 2500 as the final argument.
        string sendcommand = "\u0012PC";
                Thread.Sleep(1000);

                string reply1 = SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, sendcommand, true, commonSendCommand.PrinterModel.tcpEncryption, 2500);
        // An empty reply aborts with a bare exception, so the failure response carries the default
        // exception message.
        if (reply1 != "")
        {
            // Three field families are read, GRA for SATOGraphic plus BMP and PCX; each yields one
            // entry per slot.
            string[] satoGraphicList = getGraphicsList(reply1, "GRA");
            string[] bitmapLogoList = getGraphicsList(reply1, "BMP");
            string[] pcxLogoList = getGraphicsList(reply1, "PCX");

            ProcessGraphicsList(satoGraphicList, pgArrayList, "SATOGraphic");
            ProcessGraphicsList(bitmapLogoList, pgArrayList, "BMP");
            ProcessGraphicsList(pcxLogoList, pgArrayList, "PCX");
        }
        else
        {
            throw new Exception();
        }

       

      
        Thread.Sleep(500);
        // param5 is passed as getFullList: true lists every .dlf file, and false keeps only the
        // files checkIsLogo accepts, at one printer exchange per file.
        string[] listlogoList = getLogoList(commonSendCommand.PrinterModel, commonSendCommand.param5);
        if (listlogoList.Length>0)
        {
            // "No Reply" is getLogoList's marker for an unanswered DF query. The failure response
            // still carries the slot graphics listed above.
            if (listlogoList[0] != "No Reply")
            {
                for (int i = 0; i < listlogoList.Length; i++)
                {
                    if (listlogoList[i].Contains(".dlf", StringComparison.OrdinalIgnoreCase))
                    {
                        PrinterGraphics pg = new PrinterGraphics();
                                // Turns a file name back into a numeric ID: "sbpl0007.DLF" becomes
                                // "sbpl0007", then "07", then 7, then "7".
                                string graphicIdText = listlogoList[i].Replace(".DLF", "").Replace("sbpl00", "").PadLeft(2, '0');
                        int gid = System.Convert.ToInt16(graphicIdText);
                        pg.GraphicID = gid.ToString();
                        pg.GraphicType = "Logo";
                        // Logo files are always reported in slot CC1.
                        pg.MemorySlot = "Internal Flash (CC1)";
                        pgArrayList.Add(pg);
                    }
                }
            }
            else
            {
                throw new Exception();
            }
        }

        LoggingUtil.EventLogging("Step", "Completed", ControllerName + ": GetPrinterGraphicsList");
    }
    catch (Exception ex)
    {
        LoggingUtil.Log("Error", ex.ToString(), $"{ControllerName}: GetPrinterGraphicsList");
                // Building the failure response is itself guarded; if that fails too, an empty
                // PrinterGraphics is returned as the data.
                try
                {
                    printerGraphicsList.printerGraphicsList = pgArrayList.Cast<PrinterGraphics>().ToArray();
                    return new JsonResult(new ApiMessageResult<bool, string, PrinterGraphicsList>(false, ex.Message, printerGraphicsList));
                }
                catch
                {
                    return new JsonResult(new ApiMessageResult<bool, string, PrinterGraphics>(false, ex.Message, new PrinterGraphics { }));
                }

            }

    // On success, entries come in the order SATOGraphic, BMP, PCX (each slot 1 then slot 2),
    // followed by logos.
    printerGraphicsList.printerGraphicsList = pgArrayList.Cast<PrinterGraphics>().ToArray();




    return new JsonResult(new ApiResult<bool, PrinterGraphicsList>(true, printerGraphicsList));
   
}

        

        /// <summary>
        /// Expands getGraphicsList entries of the form "&lt;slot&gt;:&lt;id&gt;,&lt;id&gt;..." into
        /// one PrinterGraphics per ID. For example, "2:001,005" with GraphicType "BMP" gives IDs
        /// 001 and 005 in "Internal Flash (CC2)". An entry with nothing after the colon adds none.
        /// </summary>
        private void ProcessGraphicsList(string[] GraphicList, List<PrinterGraphics> pgArrayList, string GraphicType)
        {
            if (GraphicList.Length > 0)
            {
                for (int i = 0; i < GraphicList.Length; i++)
                {
                    // The text after the first colon is the ID list; the slot number before it is
                    // read again below for MemorySlot.
                    string currentItem = GraphicList[i].Split(':')[1];
                    if (currentItem != "" && currentItem.Length > 0)
                    {
                        string[] cItems = currentItem.Split(',');
                        for (int m = 0; m < cItems.Length; m++)
                        {
                            PrinterGraphics pg = new PrinterGraphics();
                            pg.GraphicID = cItems[m];
                            pg.GraphicType = GraphicType;
                            pg.MemorySlot = string.Format("Internal Flash (CC{0})", GraphicList[i].Split(':')[0]);
                            pgArrayList.Add(pg);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always returns exactly two entries, "1:&lt;value&gt;" and "2:&lt;value&gt;", read from
        /// the fields SBPL_&lt;type&gt;_SLOT1_No: and SBPL_&lt;type&gt;_SLOT2_No: of the PC reply.
        /// GraphicIDIsExist indexes them by slot minus one. The local list here shadows the static
        /// reply buffer of the same name.
        /// </summary>
        private string[] getGraphicsList(string PCReply, string graphType)
        {
            List<string> list = new List<string>();

            string[] graphicFields = new string[2] { "SBPL_" + graphType + "_SLOT1_No:", "SBPL_" + graphType + "_SLOT2_No:" };
            int graphicSlotCounter = 0;

            foreach (string type in graphicFields)
            {
                graphicSlotCounter++;
                string graphics = CommandUtil.GetFieldValueFromSBPL(PCReply, type);
                string outItem = graphicSlotCounter.ToString() + ":" + graphics;

                list.Add(outItem);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns the .dlf file names in the printer's flash from a DF listing, with ETX (0x03)
        /// characters removed. An empty reply yields the single entry "No Reply", which callers
        /// test for or skip.
        /// </summary>
        public static string[] getLogoList(PrinterModel printerModel, bool getFullList)
        {
            List<string> list = new List<string>();
            SATOPrinterAPI.Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);

            // The DF query passes 10000 as the final argument, the largest value any command in
            // this file passes there.
            string dfCommand = "\u0012DF,SB,0";
            string reply1 = SendCommandHelper.SendCommandPrinterAPI(printer, dfCommand, true, printerModel.tcpEncryption, 10000);

            if (reply1 != "")
            {
                // Names are picked from the comma-separated reply by a case-insensitive ".dlf"
                // match, so every other field is dropped.
                string[] replyList = reply1.Split(',');
                if (replyList.Length > 0)
                {
                    for (int i = 0; i < replyList.Length; i++)
                    {
                        if (replyList[i].Contains(".dlf", StringComparison.OrdinalIgnoreCase))
                        {
                            string formattedLogoFile = replyList[i].Replace(((char)(byte)3).ToString(), "");
                            if (getFullList)
                            {
                                list.Add(formattedLogoFile);
                            }
                            else
                            {
                                // Each candidate costs a separate checkIsLogo exchange. Those
                                // exchanges run one at a time and each waits at least a few
                                // seconds.
                                if (UploadGraphicsController.checkIsLogo(printerModel, formattedLogoFile))
                                {
                                    list.Add(formattedLogoFile);
                                }
                            }
                            //adding condition to return only the logos that exit in the printer. 
                        }
                    }
                }
            }
            else
            {
                list.Add("No Reply");
            }

            return list.ToArray();
        }
                // One check at a time, as every check collects its reply in the one static list.
                [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
                public static bool checkIsLogo(PrinterModel printerModel, string logoFile)
                {
                    bool result = false;
                    // Builds a printer instance of its own for this check; the ReadMsg handler is
                    // attached to it below.
                    SATOPrinterAPI.Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);
                    byte checkByte = 0;
                    int byteCounter = 0;
                    int checkCounter = 0;
                    int connectionChecker = 0;

                    // waiting time
                    int sleepTime;
                    // TCP/IP waits 1.5 s and every other interface 5 s. The same wait is used
                    // before connecting, after sending and between polls.
                    if (printer.Interface == SATOPrinterAPI.Printer.InterfaceType.TCPIP)
                    {
                        sleepTime = 1500;
                    }
                    else
                    {
                        sleepTime = 5000;
                    }

                    byte[] dummyArray = null;
                    string returnCheckText = "";
                    // Clears chunks left over from an earlier check before this one starts
                    // collecting.
                    list.Clear();

                    string command1 = "";
                    // BackSpace
                    command1 += "\u0012";

                    // DG
                    command1 += "DG";

                    // comma
                    command1 += ",";

                    // Internal Flash
                    command1 += "SB";

                    // comma
                    command1 += ",";

                    // NULL
                    command1 += 0.ToString();

                    // comma
                    command1 += ",";

                    // char length of label
                    command1 += logoFile.Length.ToString();

                    // comma
                    command1 += ",";

                    // label file name
                    command1 += logoFile;

                    //! Set time out a bit due to large data
                    Thread.Sleep(sleepTime);

                    // The permanent connection stays open while the reply streams in through
                    // ByteAvailable. The send passes false, and its reply is read from the list,
                    // not from the send's return value.
                    printer.PermanentConnect = true;
                    printer.ByteAvailable += new EventHandler<Printer.ByteAvailableEventArgs>(ReadMsg);
                    printer.Connect(1000, printerModel.tcpEncryption);
                    SendCommandHelper.SendCommandPrinterAPI(printer, command1, false, printerModel.tcpEncryption, 2500);

                    Thread.Sleep(sleepTime);

                    // Polls until the last byte of the newest chunk is ETX (0x03) or NAK (0x15). A
                    // chunk ending in 0x03 ends the loop on the next pass.
                    while (checkByte != 0x03 && checkByte != 0x15)
                    {
                        if (list.Count > 0)
                        {
                            if (list[list.Count - 1].Length > 0)
                                checkByte = list[list.Count - 1][list[list.Count - 1].Length - 1];
                        }

                        // A pass whose chunk count has not changed counts as idle. checkCounter is
                        // not reset when new chunks arrive, so idle passes add up from the last
                        // send.
                        if (byteCounter != list.Count)
                        {
                            byteCounter = list.Count;
                        }
                        else
                        {
                            // On the fourth idle pass, the loop ends if nothing has arrived. On
                            // TCP/IP that is 1.5 s before connecting, 1.5 s after sending and
                            // three 1.5 s polls, about 7.5 s; on other interfaces it is about 25
                            // s.
                            checkCounter++;
                            // Check if there is a complete sequence
                            if (checkCounter > 3)
                            {
                                // Check as are there data back from printer
                                if (list.Count == 0)
                                    break;

                                // With partial data, the command is resent on a fresh connection
                                // up to three times; the fourth stall ends the loop.
                                connectionChecker++;
                                if (connectionChecker > 3)
                                {
                                    break;
                                }
                                // Retry again
                                checkCounter = 0;
                                // Counters, last byte and buffer are reset so the reply to the
                                // resent command is judged on its own.
                                byteCounter = 0;
                                checkByte = 0;
                                list.Clear();
                                printer.Disconnect();
                                Thread.Sleep(500);
                                printer.Connect(1000, printerModel.tcpEncryption);
                                SendCommandHelper.SendCommandPrinterAPI(printer, command1, false, printerModel.tcpEncryption, 2500);
                            }
                        }

                        Thread.Sleep(sleepTime);
                    }

                    printer.Disconnect(); //! close the connection after the communication

                    // Any of these three texts makes the method return false; the text itself is
                    // neither returned nor logged.
                    if (list.Count == 0)
                    {
                        returnCheckText = "No Response from Printer";
                    }
                    else if (checkByte == 0x15)
                    {
                        returnCheckText = "SBPL Command Error (NAK)";
                    }
                    else if (checkByte != 0x03)
                    {
                        returnCheckText = "Incomplete Response from Printer";
                    }

                    if (returnCheckText == "")
                    {
                        string receivedData = "";
                        // Chunks are joined under the same lock ReadMsg uses and then decoded as
                        // ASCII.
                        lock (list) dummyArray = list.SelectMany(array => array).ToArray<byte>();

                        receivedData = Encoding.ASCII.GetString(dummyArray);
                        if (receivedData != "")
                        {

                            string[] arr = Array.ConvertAll(receivedData.Split(','), Convert.ToString);

                            // Only the second comma-separated field is inspected, and only if it
                            // is longer than five characters; otherwise result stays false.
                            int iCount = 0;
                            foreach (var item in arr)
                            {

                                if (iCount == 1 && item.Length > 5)
                                {
                                    //In SBPL Manual
                                    //41072-1-1-5-1 SB,[File name],[Print format],[Applicable model],[byte count] FeedBack
                                    //41072-1-1-5-2 SB Example: SB,sbpl000001.dlf,0,CL4NX,1875 <CR> (In the case of validity) [\0][\0] <CR> (In the case of non validity)
                                    string logoValidity = item.Substring(4, 1).Trim().Replace("\0", "0") + item.Substring(5, 1).Trim().Replace("\0", "0");


                                    // The characters at indexes 4 and 5 of that field decide the
                                    // result; each is trimmed and NUL is mapped to '0'. Both NUL
                                    // gives "00" and false, both whitespace gives "" and false,
                                    // and anything else gives true.
                                    if (logoValidity.Equals("") || logoValidity.Equals("00"))
                                    {
                                        //logo data not valid  
                                        break;
                                    }
                                    else
                                    {
                                        //logo data valid
                                        result = true;
                                        break;
                                    }
                                }
                                iCount++;
                            }
                        }
                        return result;
                    }
                    else
                    {
                        return result;
                    }
                }



        /// <summary>
        /// ByteAvailable handler. It appends each incoming chunk to the static list under its lock;
        /// any exception is logged and the chunk is dropped.
        /// </summary>
        private static void ReadMsg(object sender, Printer.ByteAvailableEventArgs e)
        {
            try
            {
                byte[] buffer = e.Data;

                lock (list) list.Add(buffer);

            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ReadMsg");
            }
        }

        #endregion

        #region extra functions
        /// <summary>
        /// Checks whether an ID already exists. Logos are matched by exact file name in the full DF
        /// listing; other types are matched against the ID list of the chosen slot in the PC reply.
        /// </summary>
        private bool GraphicIDIsExist(string graphicID, string graphicType, PrinterModel printer, int memSlot)
        {
            SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(printer);
            if (graphicType == "Logo")
            {
                string[] logoList = UploadGraphicsController.getLogoList(printer, true);
                // "sbpl" plus the ID padded to four characters gives "sbpl0007.DLF" for ID "7",
                // the name SendGraphicDE creates. Contains compares whole names, case-sensitively.
                string newlogoFileName = "sbpl" + graphicID.PadLeft(4, '0') + ".DLF";
                if (logoList.Length > 0 && logoList.Contains(newlogoFileName))
                {
                    return true;
                }

            }
            else
            {
                string sendcommand = "\u0012PC";
                string reply1 = SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, sendcommand, true, printer.tcpEncryption, 1500);

                // The PC reply uses the field name GRA for SATOGraphic, while BMP and PCX use
                // their own names.
                if (graphicType == "SATOGraphic") graphicType = "GRA";

                string[] graphList = getGraphicsList(reply1, graphicType);

                // memSlot must be 1 or 2, matching the two entries getGraphicsList returns. IDs
                // are compared as exact strings.
                string s = graphList[memSlot - 1].Split(':')[1];
                if (s != "" && s.Length > 0)
                {
                    string[] s1 = s.Split(',');
                    if (s1.Contains(graphicID))
                    {
                        return true;
                    }
                }


            }

            return false;
        }

        #endregion

        #region SendGraphicPCXBMP
        /// <summary>
        /// Uploads BMP or PCX bytes to a slot in one frame: STX, ESC A, ESC CC&lt;slot&gt;, then
        /// ESC PI for "PCX" or ESC GT for any other type. After that come a three-digit ID, ',', a
        /// five-digit length, ',', the data, ESC Z and ETX. The reply is not read.
        /// </summary>
        public static void SendGraphicPCXBMP(byte[] imgBytes, int slotIdx, string regid, PrinterModel printer, string graphicType)
        {
            int length = 24 + imgBytes.Length;
            byte[] dst = new byte[length]; // Array Declare
            int n = 0;

            // ! image SEND

            SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(printer);

            // CG4Series gets a literal ESC (27); other series get the byte
            // CommandUtil.ChangeCharSBPLNonStd returns. STX and ETX always go through that call.
            dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u0002', printer); // [STX] (0x02)

            if (printer.series== SATOPrinterSeries.CG4Series)
            {
                dst[n++] = (byte)27; // [ESC] (0x1B)
            }
            else
            {
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001b', printer); 
            }

            dst[n++] = 0x41; // 'A'

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                dst[n++] = (byte)27; // [ESC] (0x1B)
            }
            else
            {
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001b', printer);
            }

            dst[n++] = 0x43; // 'C'
            dst[n++] = 0x43; // 'C'

            // Only the first character of the slot number is written, so slot numbers are single
            // digits.
            dst[n++] = (byte)string.Format("{0}", slotIdx)[0];

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                dst[n++] = (byte)27; // [ESC] (0x1B)
            }
            else
            {
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001b', printer);
            }
            if (graphicType == "PCX")
            {
                dst[n++] = (byte)0x50; // 'P'
                dst[n++] = (byte)0x49; // 'I'
            }
            else
            {
                dst[n++] = (byte)0x47; // 'G'
                dst[n++] = (byte)0x54; // 'T'

            }


            // PadLeft never shortens: "5" becomes "005", and for "1234" only "123" is written.
            string s1 = regid.PadLeft(3, '0');
            dst[n++] = (byte)s1[0];
            dst[n++] = (byte)s1[1];
            dst[n++] = (byte)s1[2];

            dst[n++] = (byte)0x2C; // ','


            // D5 pads to at least five digits, e.g. 1234 bytes becomes "01234".
            s1 = imgBytes.Length.ToString("D5");
            {

                string s = s1;
                for (int i = 0; i < s.Length; i++)
                {
                    char c = s[i];
                    dst[n++] = (byte)c;
                }

                dst[n++] = (byte)0x2C; // ','

                for (int i = 0; i < imgBytes.Length; i++)
                {
                    dst[n++] = imgBytes[i];
                }

                if (printer.series == SATOPrinterSeries.CG4Series)
                {
                    dst[n++] = (byte)27; // [ESC] (0x1B)
                }
                else
                {
                    dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer);
            }

                dst[n++] = 0x5A; // 'Z'
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u0003', printer); // [ETX] 0x03

            // Passes 35000 as the final argument, the same value as the other image uploads.
            SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, dst, false, printer.tcpEncryption, 35000);
        }
    }
    #endregion

    #region SendGraphics
    /// <summary>
    /// Uploads SbplConverter output to a slot: STX, ESC A, ESC CC&lt;slot&gt;, ESC GIB, the six
    /// size digits from imgBytes[3..8] and a three-digit ID. Then come imgBytes from index 9 on,
    /// ESC Z and ETX. The converter's first three bytes are not sent.
    /// </summary>
    public static void SendGraphics(byte[] imgBytes, int slotIdx, string regid, PrinterModel printer)
        {
            // 23 is the count of bytes written around the data: 11 before the size digits, 6
            // digits, 3 of ID and 3 of trailer. imgBytes must hold at least nine bytes; for
            // example, 100 converter bytes give a 114-byte frame.
            int length = 23 + imgBytes.Length - 9;
            byte[] dst = new byte[length]; // Array Declare
            int n = 0;
            string s1 = "";
            // ! image SEND

           SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(printer);

            dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u0002', printer); // [STX] (0x02)

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                dst[n++] = (byte)27; // [ESC] (0x1B)
            }
            else
            {
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001b', printer);
            }

            dst[n++] = 0x41; // 'A'

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                dst[n++] = (byte)27; // [ESC] (0x1B)
            }
            else
            {
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001b', printer);
            }

            dst[n++] = 0x43; // 'C'
            dst[n++] = 0x43; // 'C'

            dst[n++] = (byte)string.Format("{0}", slotIdx)[0];

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                dst[n++] = (byte)27; // [ESC] (0x1B)
            }
            else
            {
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001b', printer);
            }
            dst[n++] = 0x47; // 'G'
            dst[n++] = 0x49; // 'I'
            dst[n++] = 0x42; // 'B'

            // These are the same six digits ProcessPreviewImage reads as width and height.
            for (int i = 3; i < 9; i++)
            {
                dst[n++] = imgBytes[i];
            }

            s1 = regid.PadLeft(3, '0');
            dst[n++] = (byte)s1[0];
            dst[n++] = (byte)s1[1];
            dst[n++] = (byte)s1[2];

            // Copies the rest of the converter output unchanged; n then points at the trailer.
            Array.Copy(imgBytes, 9, dst, n, imgBytes.Length - 9);
            n += imgBytes.Length - 9;

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                dst[n++] = (byte)27; // [ESC] (0x1B)
            }
            else
            {
                dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u001b', printer);
            }

            dst[n++] = 0x5A; // 'Z'
            dst[n++] = (byte)CommandUtil.ChangeCharSBPLNonStd('\u0003', printer); // [ETX] 

            

            SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, dst, false, printer.tcpEncryption, 35000);
        }

        public static string SendGraphicDE(byte[] imgBytes, string regid, int width,
            int height, int size, PrinterModel printer, string appmode, string imageFileName)
        {
            try
            {
                List<byte> src = new List<byte>();
                char[] afterFilename = imageFileName.ToCharArray();

                src.Add(0x00);
                src.Add(0x01);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x01);

                // The name field holds 32 bytes; a longer name is cut to fit.
                for (int i = 0; i < afterFilename.Length && i < 32; i++)
                {
                    src.Add((byte)afterFilename[i]);
                }

                // Zero bytes fill the name field to 32 bytes; for a name of 32 or more characters
                // zeroLength is not positive and nothing is added.
                int zeroLength = 32 - afterFilename.Length;
                for (int k = 0; k < zeroLength; k++)
                {
                    src.Add(0x00);
                }

                src.Add(0x83);
                src.Add(0x8D);
                src.Add(0x83);
                src.Add(0x53);

                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);

                src.Add(0x31);
                src.Add(0x30);
                src.Add(0x00);
                src.Add(0x00);

                // Width and height are written as 16-bit big-endian values, e.g. width 200 gives
                // 0x00, 0xC8; values above 65535 lose their high bits.
                src.Add((byte)((width >> 8) & 0xff));
                src.Add((byte)((width) & 0xff));
                src.Add((byte)((height >> 8) & 0xff));
                src.Add((byte)((height) & 0xff));

                // size (the caller passes imgBytes.Length) is written as a 32-bit big-endian
                // value, e.g. 1875 gives 0x00, 0x00, 0x07, 0x53. Size, width and height each
                // appear again further down.
                src.Add((byte)((size >> 24) & 0xff));
                src.Add((byte)((size >> 16) & 0xff));
                src.Add((byte)((size >> 8) & 0xff));
                src.Add((byte)((size) & 0xff));

                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x01);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x4C);

                src.Add((byte)((size >> 24) & 0xff));
                src.Add((byte)((size >> 16) & 0xff));
                src.Add((byte)((size >> 8) & 0xff));
                src.Add((byte)((size) & 0xff));

                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add(0x00);
                src.Add((byte)((width >> 8) & 0xff));
                src.Add((byte)((width) & 0xff));
                src.Add(0x00);
                src.Add(0x00);
                src.Add((byte)((height >> 8) & 0xff));
                src.Add((byte)((height) & 0xff));

                string s1 = "";
                // A one-character ID gets a leading zero so the name matches the rest of the logo
                // code: "7" gives "sbpl0007.DLF" and "12" gives "sbpl0012.DLF".
                if (regid.Length == 1)
                {
                    s1 = "0";
                }
                src.AddRange(imgBytes);

                List<byte> dst = new List<byte>();

                StringBuilder stringBuilder = new StringBuilder();

                // BackSpace
                stringBuilder.Append("\u0012");

                // DE
                stringBuilder.Append("DE");

                // Comma
                stringBuilder.Append(",");

                // Internal Flash
                stringBuilder.Append(appmode);

                // comma
                stringBuilder.Append(",");

                // NULL
                stringBuilder.Append("0");

                // comma
                stringBuilder.Append(",");

                // label file name
                stringBuilder.Append("sbpl00" + s1 + regid + ".DLF");

                // comma
                stringBuilder.Append(",");

                // data length
                stringBuilder.Append(src.Count.ToString());

                // comma
                stringBuilder.Append(",");

                // The ASCII command text, then the binary header and image, go out as one byte
                // array. The length field counts only src, e.g. 86 + 1000 image bytes gives
                // "1086".
                dst.AddRange(Encoding.ASCII.GetBytes(stringBuilder.ToString()));

                dst.AddRange(src.ToArray());

                string err = "";
                // Connect to printer
                SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(printer);

                LoggingUtil.EventLogging("Step", "Send command to printer", $"{ControllerName}: SendGraphicDE");
                // This send passes true, and the string it returns is compared below.
                err = SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, dst.ToArray(), true, printer.tcpEncryption, 35000);

                // Reply mapping: an empty reply means no reply, "31" means duplicate ID and "15"
                // means a download error. Any other reply falls through to "" and counts as
                // success.
                if (err == "")
                {
                    return "Error: No reply from printer for command";
                }
                else if (err == "31")
                {
                    return "Error: Duplicate ID";
                }
                else if (err == "15")
                {
                    return "Error: Error downloading the Logo";
                }
            }
            catch (Exception)
            {
                // Any exception, including one raised while building the header, is reported as no
                // reply.
                return "Error: No reply from printer for command";
            }

            return "";
        }

        #endregion

        #region PrintGraphic

        /// <summary>
        /// Sends a print job for a stored graphic at pos as ESC A … ESC Q1 ESC Z, without STX/ETX
        /// framing and without reading a reply. For example, for a series outside every list here
        /// (not CG4Series), with type 1, slot 2, ID "5" and pos (300,300), it sends ESC A ESC H300
        /// ESC V300 ESC CC2 ESC GC005 ESC Q1 ESC Z.
        /// </summary>
        public static void PrintGraphic(int slotIdx, string regid, PrinterModel printer, Point pos, int typeidx)
        {
            SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(printer);
            // ! 3-Inch
            if (printer.series.Equals(SATOPrinterSeries.PW208Series) || printer.series.Equals(SATOPrinterSeries.PW208mSeries) || printer.series.Equals(SATOPrinterSeries.PW208NXSeries) || printer.series.Equals(SATOPrinterSeries.PW208mNXSeries))
            {
                // The PW208 family ignores the requested position and always prints at (0,30).
                pos = new Point(0, 30);
            }

            // ! image SEND

            string s1;
            // The ArrayList holds boxed bytes and ints (bytes such as 0x48 are added as int). The
            // final Convert.ToByte pass turns every element into a byte.
            ArrayList byteArray = new ArrayList();
            
            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                byteArray.Add((byte)27); // [ESC] (0x1B)
            }
            else
            {
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            }
            byteArray.Add((byte)0x41); // 'A'
            // Series are matched with Equals, except HC4LXSeries, which uses Contains, so any
            // series value containing that text also qualifies. Series in this list get two text
            // lines before the graphic.
            if (printer.series.Equals(SATOPrinterSeries.CL4NXSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXJSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXJSeries) || printer.series.Equals(SATOPrinterSeries.PW208Series) || printer.series.Equals(SATOPrinterSeries.PW208mSeries) || printer.series.Equals(SATOPrinterSeries.PW208NXSeries) || printer.series.Equals(SATOPrinterSeries.PW208mNXSeries) || printer.series.Equals(SATOPrinterSeries.FX3LXLnSeries) || printer.series.Equals(SATOPrinterSeries.CT4LXSeries) || printer.series.Contains(SATOPrinterSeries.HC4LXSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXPlusSeries) || printer.series.Equals(SATOPrinterSeries.CT4LXHCSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXJPlusSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXJPlusSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXPlusSeries) || printer.series.Equals(SATOPrinterSeries.PW4NXSeries) || printer.series.Equals(SATOPrinterSeries.S84NXSeries) || printer.series.Equals(SATOPrinterSeries.S86NXSeries) || printer.series.Equals(SATOPrinterSeries.WT4Series) || printer.series.Equals(SATOPrinterSeries.CL4SXRSeries) || printer.series.Equals(SATOPrinterSeries.CL6SXRSeries))
            {
                string param5 = "";
                string param6 = "";
                string param7 = "";
                // typeidx 3 adds the param5 suffix and a two-digit ID; 0–2 use three digits; any
                // other value leaves the description without a command.
                switch (typeidx)
                {
                    case 0:
                        {
                            param7 = "GR";
                            param6 = regid.PadLeft(3, '0');
                            break;
                        }
                    case 1:
                        {
                            param7 = "GC";
                            param6 = regid.PadLeft(3, '0');
                            break;
                        }
                    case 2:
                        {
                            param7 = "PY";
                            param6 = regid.PadLeft(3, '0');
                            break;
                        }
                    case 3:
                        {
                            param7 = "RF";
                            param5 = "0002,‚k";
                            param6 = regid.PadLeft(2, '0');
                            break;
                        }
                }
                // For the PW208 family both text lines are emptied, so only their position and
                // text commands remain.
                string ReverseText = "Graphic ID" + regid.ToString();
                string str1 = "Print with <Esc>CC" + slotIdx.ToString() + "<Esc> " + param7 + param6 + param5;
                if (printer.series.Equals(SATOPrinterSeries.PW208Series) || printer.series.Equals(SATOPrinterSeries.PW208mSeries) || printer.series.Equals(SATOPrinterSeries.PW208NXSeries) || printer.series.Equals(SATOPrinterSeries.PW208mNXSeries))
                {
                    ReverseText = "";
                    str1 = "";
                }
                // The position ESC H20 ESC V30 is sent twice before the first text line, which is
                // ESC XS followed by "Graphic ID<regid>".
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                byteArray.Add(0x48);
                s1 = 20.ToString();
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                byteArray.Add(0x56);
                s1 = 30.ToString();
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                byteArray.Add(0x48);
                s1 = 20.ToString();
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                byteArray.Add(0x56);
                s1 = 30.ToString();
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                byteArray.Add(0x58);
                byteArray.Add(0x53);

                s1 = ReverseText;
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }


                // The second text line goes at H20 V45 and describes the command, e.g. "Print with
                // <Esc>CC2<Esc> GC005".
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                byteArray.Add(0x48);
                s1 = 20.ToString();
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));

                byteArray.Add(0x56);
                s1 = 45.ToString();
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                byteArray.Add(0x58);
                byteArray.Add(0x53);

                s1 = str1;
                for (int i = 0; i < s1.Length; i++)
                {
                    char c = s1[i];
                    byteArray.Add((byte)c);
                }

                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));


            }

            // print GRa
            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                // Graphic position: ESC H<x>, then ESC V<y>; SG112EXSeries always gets V150
                // whatever pos says.
                byteArray.Add((byte)27); // [ESC] (0x1B)
            }
            else
            {
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            }
            
            byteArray.Add(0x48);

            s1 = pos.X.ToString();
            for (int i = 0; i < s1.Length; i++)
            {
                char c = s1[i];
                byteArray.Add((byte)c);
            }

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                byteArray.Add((byte)27); // [ESC] (0x1B)
            }
            else
            {
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            }

            byteArray.Add(0x56);

            s1 = pos.Y.ToString();
            if (printer.series.Equals(SATOPrinterSeries.SG112EXSeries))
            {
                s1 = "150";
            }
            for (int i = 0; i < s1.Length; i++)
            {
                char c = s1[i];
                byteArray.Add((byte)c);
            }

            // Logo only shows A- slot and don't need this line
            if (typeidx != 3)
            {
                // CC slot

                if (printer.series == SATOPrinterSeries.CG4Series)
                {
                    byteArray.Add((byte)27); // [ESC] (0x1B)
                }
                else
                {
                    byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
                }

                // ESC CC selects the slot using only the first digit of slotIdx.
                byteArray.Add(0x43);
                byteArray.Add(0x43);
                byteArray.Add((byte)string.Format("{0}", slotIdx)[0]);
            }

            // GRa
            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                byteArray.Add((byte)27); // [ESC] (0x1B)
            }
            else
            {
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            }

            // The command letters follow the typeidx mapping: GR, GC, PY and RF; any other typeidx
            // adds none.
            if (typeidx == 0)
            {
                byteArray.Add(0x47);
                byteArray.Add(0x52);
            }
            else if (typeidx == 1)
            {
                byteArray.Add(0x47);
                byteArray.Add(0x43);
            }
            else if (typeidx == 2)
            {
                byteArray.Add(0x50);
                byteArray.Add(0x59);
            }
            else if (typeidx == 3)
            {
                byteArray.Add(0x52);
                byteArray.Add(0x46);
            }

            // DR308e prints SATOGraphic with the ID unpadded; logos use two digits and every other
            // case uses three.
            if (typeidx == 0 && printer.series == SATOPrinterSeries.DR308e)
            {
                s1 = regid.ToString();
            }
            else if (typeidx == 3)
            {
                s1 = regid.PadLeft(2, '0');
            }
            else
            {
                s1 = regid.PadLeft(3, '0');
            }
            for (int i = 0; i < s1.Length; i++)
            {
                char c = s1[i];
                byteArray.Add((byte)c);
            }

            // Logos add a four-digit value: "0002" for the first series list and "0001" for any
            // other series. Then the text-area list adds ',' and two more bytes, CG2, CG4, CL and
            // LC series add ',' alone, and any other series adds nothing.
            if (typeidx == 3)
            {
                // slot number
                if (printer.series.Equals(SATOPrinterSeries.CL4NXSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXJSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXJSeries) || printer.series.Equals(SATOPrinterSeries.PW208Series) || printer.series.Equals(SATOPrinterSeries.PW208mSeries) || printer.series.Equals(SATOPrinterSeries.PW208NXSeries) || printer.series.Equals(SATOPrinterSeries.PW208mNXSeries) || printer.series.Equals(SATOPrinterSeries.FX3LXLnSeries) || printer.series.Equals(SATOPrinterSeries.CT4LXSeries) || printer.series.Contains(SATOPrinterSeries.HC4LXSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXPlusSeries) || printer.series.Equals(SATOPrinterSeries.CT4LXHCSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXJPlusSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXJPlusSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXPlusSeries) || printer.series.Equals(SATOPrinterSeries.PW4NXSeries) || printer.series.Equals(SATOPrinterSeries.S84NXSeries) || printer.series.Equals(SATOPrinterSeries.S86NXSeries) || printer.series.Equals(SATOPrinterSeries.WT4Series) || printer.series.Equals(SATOPrinterSeries.CL4SXRSeries) || printer.series.Equals(SATOPrinterSeries.CL6SXRSeries))
                {
                    byteArray.Add((byte)0x30);
                    byteArray.Add((byte)0x30);
                    byteArray.Add((byte)0x30);
                    byteArray.Add((byte)0x32);
                }
                else
                {
                    byteArray.Add((byte)0x30);
                    byteArray.Add((byte)0x30);
                    byteArray.Add((byte)0x30);
                    byteArray.Add((byte)0x31);
                }

                //Text Area Property    
                if (printer.series.Equals(SATOPrinterSeries.S84EXSeries) || printer.series.Equals(SATOPrinterSeries.S86EXSeries) || printer.series.Equals(SATOPrinterSeries.SG112EXSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXJSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXJSeries) || printer.series.Equals(SATOPrinterSeries.PW208Series) || printer.series.Equals(SATOPrinterSeries.PW208mSeries) || printer.series.Equals(SATOPrinterSeries.PW208NXSeries) || printer.series.Equals(SATOPrinterSeries.PW208mNXSeries) || printer.series.Equals(SATOPrinterSeries.FX3LXLnSeries) || printer.series.Equals(SATOPrinterSeries.CT4LXSeries) || printer.series.Contains(SATOPrinterSeries.HC4LXSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXPlusSeries) || printer.series.Equals(SATOPrinterSeries.CT4LXHCSeries) || printer.series.Equals(SATOPrinterSeries.CL4NXJPlusSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXJPlusSeries) || printer.series.Equals(SATOPrinterSeries.CL6NXPlusSeries) || printer.series.Equals(SATOPrinterSeries.PW4NXSeries) || printer.series.Equals(SATOPrinterSeries.S84NXSeries) || printer.series.Equals(SATOPrinterSeries.S86NXSeries) || printer.series.Equals(SATOPrinterSeries.WT4Series) || printer.series.Equals(SATOPrinterSeries.CL4SXRSeries) || printer.series.Equals(SATOPrinterSeries.CL6SXRSeries))
                {
                    byteArray.Add((byte)0x2C);
                    //BgRoll Valid
                    byteArray.Add((byte)0x82);
                    byteArray.Add((byte)0x6B);
                }
                else if (printer.series.Equals(SATOPrinterSeries.CG2Series) || printer.series.Equals(SATOPrinterSeries.CG4Series) || printer.series.Equals(SATOPrinterSeries.CLSERIES) || printer.series.Equals(SATOPrinterSeries.LCSERIES))
                {
                    //VJ,4ACG etc normal model
                    byteArray.Add((byte)0x2C);
                }
            }

            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                byteArray.Add((byte)27); // [ESC] (0x1B)
            }
            else
            {
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            }
            

            // ESC Q1, then ESC Z, close the job.
            byteArray.Add(0x51);
            byteArray.Add(0x31);

            // ^[Z
            if (printer.series == SATOPrinterSeries.CG4Series)
            {
                byteArray.Add((byte)27); // [ESC] (0x1B)
            }
            else
            {
                byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            }
            byteArray.Add(0x5A);

            //Print...

            SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, byteArray.Cast<object>().Select(Convert.ToByte).ToArray(), false, printer.tcpEncryption);
        }

        #endregion

        #region DeleteGraphic

        /// <summary>
        /// Sends ESC A ESC CC&lt;slot&gt; ESC *&lt;letter&gt;[,&lt;id&gt;] ESC Z without reading
        /// the reply. The letter is G for 0, M for 1 and P for 2; typeidx 3 adds no letter.
        /// </summary>
        public static void DeleteGraphic(int slotIdx, string regid, PrinterModel printer, int typeidx)
        {
            SATOPrinterAPI.Printer sATOPrinterAPIInstance = PrinterUtil.ConvertToSATOPrinterAPIInstance(printer);
            // The ArrayList mixes boxed bytes and ints; the final Convert.ToByte pass turns every
            // element into a byte.
            ArrayList byteArray = new ArrayList();
            byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            byteArray.Add(0x41); // 'A'

            byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            byteArray.Add(0x43);
            byteArray.Add(0x43);
            byteArray.Add((byte)string.Format("{0}", slotIdx)[0]);

            // [ESC]*
            byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));
            byteArray.Add(0x2A); // '*'

            if (typeidx == 0)
            {
                byteArray.Add(0x47); // 'G'
            }
            else if (typeidx == 1)
            {
                byteArray.Add(0x4D); // 'M'
            }
            else if (typeidx == 2)
            {
                byteArray.Add(0x50); // 'P'
            }

            // A null regid omits the ID part, giving e.g. ESC A ESC CC1 ESC *G ESC Z. That is the
            // form the bulk path of DeleteGraphics sends for each slot and type.
            if (regid != null)
            {
                byteArray.Add(0x2C);
                // Same padding as upload: "5" becomes "005", and longer IDs are cut to their first
                // three characters.
                string s = regid.PadLeft(3, '0');
                byteArray.Add((byte)s[0]);
                byteArray.Add((byte)s[1]);
                byteArray.Add((byte)s[2]);
            }

            byteArray.Add((byte)CommandUtil.ChangeCharSBPLNonStd('\u001B', printer));

            byteArray.Add(0x5A); // 'Z'

            //Delete Command
            SendCommandHelper.SendCommandPrinterAPI(sATOPrinterAPIInstance, byteArray.Cast<object>().Select(Convert.ToByte).ToArray(), false, printer.tcpEncryption);
        }


        #endregion


        #region DeleteTempImageFiles

        /// <summary>
        /// Deletes every file directly in IMAGES_TEMP_PATH, leaving subfolders alone. A file that
        /// fails to delete is logged and skipped, so the rest are still tried.
        /// </summary>
        public void DeleteTempImageFiles()
        {
            string path = FilePathConstant.IMAGES_TEMP_PATH;
            if (Directory.Exists(path))
            {
                string[] Filelist = Directory.GetFiles(path);
                foreach (string file in Filelist)
                {
                    try
                    {
                        System.IO.File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        LoggingUtil.Log("Error", e.ToString(), "UploadGraphicsController: DeleteTempImageFiles");
                    }
                }
            }
        }

        #endregion
    }
}
