/*
 * Serves HTTP endpoints that find fonts on the host, list, upload and delete fonts on a printer
 * reached through SATOPrinterAPI, and render previews and test prints. Printer actions turn the
 * request's PrinterModel into a Printer, build SBPL command strings and send them through
 * SendCommandHelper. They then map a one-character ACK reply, another reply or no reply into
 * response codes. Host fonts are found by walking the system and user font folders and reading
 * each file's name table through the TT_* structs, while getBitmapFontName collects reply chunks
 * through the ReadMsg event into the shared list field and polls it. Most endpoints catch and log
 * errors and return an object rather than throw.
 */
using AIOTV2.Classes;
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
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Attribute routing puts every action under api/UploadFont/ plus its template. Because of
    /// [ApiController], complex parameters bind from the JSON body even without [FromBody], as with
    /// FontTestPrint and getPrinterBitmapList, and an invalid model gets a 400 before the action
    /// runs.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class UploadFontController : ControllerBase
    {
        // for font information parameter
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TT_OFFSET_TABLE
        {
            /// <summary>
            /// These are the two 16-bit halves of the font's version word. GetFontName accepts only
            /// 1 and 0, the 00 01 00 00 header of a TrueType file, so a collection starting with
            /// ttcf or a file starting with OTTO yields an empty name.
            /// </summary>
            public ushort uMajorVersion;
            public ushort uMinorVersion;
            /// <summary>
            /// This is the number of 16-byte directory records that follow the header, and it
            /// bounds the search for the name table.
            /// </summary>
            public ushort uNumOfTables;
            public ushort uSearchRange;
            public ushort uEntrySelector;
            public ushort uRangeShift;
        }

        /// <summary>
        /// One 16-byte table directory record. Under the default Ansi charset each char field
        /// marshals as a single byte, so the four tags plus three uints come to 16 bytes, and Pack
        /// = 1 keeps them free of padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TT_TABLE_DIRECTORY
        {
            /// <summary>
            /// These records are not passed through BigEndian, so the tag bytes keep file order and
            /// spell the table name directly, as n, a, m, e.
            /// </summary>
            public char szTag1;
            public char szTag2;
            public char szTag3;
            public char szTag4;
            /// <summary>
            /// This value stays in file byte order after marshalling. Only uOffset and uLength are
            /// reversed, and only for the name table's record; the checksum is never used.
            /// </summary>
            public uint uCheckSum;
            public uint uOffset;
            public uint uLength;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TT_NAME_TABLE_HEADER
        {
            public ushort uFSelector;
            public ushort uNRCount;
            /// <summary>
            /// The storage offset is measured from the start of the name table, not from the start
            /// of the file. GetFontName adds it to the table offset and to the record's string
            /// offset.
            /// </summary>
            public ushort uStorageOffset;
        }

        /// <summary>
        /// One 12-byte name record. All six fields are ushorts, which is why the pairwise swap in
        /// BigEndian converts the whole record correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct TT_NAME_RECORD
        {
            public ushort uPlatformID;
            public ushort uEncodingID;
            public ushort uLanguageID;
            /// <summary>
            /// GetFontName stops at the first record with ID 4, the full font name in the name
            /// table standard, whatever its platform or language.
            /// </summary>
            public ushort uNameID;
            public ushort uStringLength;
            /// <summary>
            /// The string length is in bytes but is read back as a character count, so the two
            /// agree only for single-byte text.
            /// </summary>
            public ushort uStringOffset;
        }
        // One copy per thread, so requests that parse fonts at the same time keep their own state.
        [ThreadStatic] private static TT_OFFSET_TABLE ttResult;
        /// <summary>
        /// After the directory search, tbName holds the name table's record with its offset and
        /// length already swapped. The name-record step reuses that offset, so tbName must be set
        /// before ttNTResult is read.
        /// </summary>
        [ThreadStatic] private static TT_TABLE_DIRECTORY tbName;
        [ThreadStatic] private static TT_NAME_TABLE_HEADER ttNTResult;
        [ThreadStatic] private static TT_NAME_RECORD ttNMResult;

        /// <summary>
        /// This buffer holds reply chunks delivered by ReadMsg while getBitmapFontName waits.
        /// getBitmapFontName clears it before each query and before each resend, so its contents
        /// belong to the latest command only.
        /// </summary>
        readonly List<byte[]> list = new List<byte[]>();

        private const string ControllerName = nameof(UploadFontController);

        #region API Functionality
        /// <summary>
        /// Returns the raw bytes of a host font file, but only for a non-empty path that resolves
        /// inside the system or user font folder. Any other path, or a read error, gives back an
        /// empty array rather than an error status.
        /// </summary>
        [HttpPost("GetFontByteArray")]
        public byte[] GetFontByteArray([FromBody] SystemFont systemFont)
        {
            byte[] fontArray = new byte[] { };
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(GetFontByteArray));
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(systemFont), nameof(GetFontByteArray));
                // The null and empty checks run first because Path.GetFullPath inside
                // IsInFontDirectory throws on a null or empty path, and the && short-circuit keeps
                // that call from being reached.
                if (systemFont.FontPath != null && systemFont.FontPath != "" && IsInFontDirectory(systemFont.FontPath))
                {
                    fontArray = System.IO.File.ReadAllBytes(systemFont.FontPath);
                }
                LoggingUtil.EventLogging("Step", "Completed", nameof(GetFontByteArray));
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(GetFontByteArray));
            }

            return fontArray;
        }

        /// <summary>
        /// Lists every character the named font covers, using FontGlyphSet over a 12-point
        /// System.Drawing font. Each entry carries the character, its code, a 1-based position and
        /// the code as four upper-case hex digits.
        /// </summary>
        [HttpPost("GetFontGlyph")]
        public List<FontGlyph> GetFontGlyph([FromBody] SystemFont systemFont)
        {
            List<FontGlyph> fontGlyphList = new List<FontGlyph>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(GetFontGlyph));
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(systemFont), nameof(GetFontGlyph));

                using System.Drawing.Font myFont = new System.Drawing.Font(systemFont.FontName, 12);

                var glyphSet = new Classes.Utils.FontGlyphSet(myFont);
                glyphSet.IsFastContains = true;

                for (var i = 0; i < glyphSet.AvailableChars.Length; i++)
                {
                    // The code is held in a ushort, so it stays within 0 to FFFF; the letter A
                    // gives 65 and Unicode_HEX "0041". char.ConvertFromUtf32 throws on a value
                    // from D800 to DFFF, and the catch then returns only the glyphs gathered
                    // before it.
                    ushort unicode = glyphSet.AvailableChars[i];
                    FontGlyph fontGlyph = new FontGlyph()
                    {
                        Glyph = char.ConvertFromUtf32(glyphSet.AvailableChars[i]),
                        FontFamily = systemFont.FontName,
                        index = i + 1,
                        Unicode = unicode,
                        Unicode_HEX = unicode.ToString("X4"),
                    };
                    fontGlyphList.Add(fontGlyph);
                }

                LoggingUtil.EventLogging("Step", "Completed", nameof(GetFontGlyph));

            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(GetFontByteArray));
            }

            return fontGlyphList;
        }

        /// <summary>
        /// Deletes one named font or, when no PrinterFont is given, every bitmap font the printer
        /// lists. The single delete reports SBP002 on no reply and SBP003 on a non-ACK reply, while
        /// the bulk path checks only its first reply.
        /// </summary>
        [HttpPost("DeleteFont")]
        public AIOT_API_Response DeleteFont([FromBody] DeleteFont deleteFont)
        {
            AIOT_API_Response aiotResp = new AIOT_API_Response();

            aiotResp.APIName = "DeleteFont";
            aiotResp.RawRequest = JsonConvert.SerializeObject(deleteFont);

            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(deleteFont.PrinterModel);

            string responseError = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(DeleteFont)}");
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(deleteFont), nameof(DeleteFont));

                if (deleteFont.PrinterFont != null)
                {
                    string fontName = deleteFont.PrinterFont.FontName;

                    if (deleteFont.PrinterFont.IsFullCharacters == false)
                    {
                        // A bitmap font is addressed by its printer file name, rebuilt from the
                        // two-digit ID that GetPrinterFontList hands out. ID "07" becomes
                        // sbpl0007.DLF, the same name UploadBitmapFont gives ID 7, while a TTF
                        // font uses FontName as given.
                        fontName = "sbpl00" + deleteFont.PrinterFont.FontID + ".DLF";
                    }

                    string cmd = "";
                    //DH,<memsw>,f:<resident>,*[,<mode>],[<id length>],[<id>]
                    //  f: (0: resident file to be erased); [no .TTF/DLF ext]
                    //  resident (SB: Bitmap Font files)
                    //  Mode Value
                    //          Description
                    //  0 OTF List Font Files
                    //  1 OTF List TrueType Files
                    //  <id length> List Length of Specific File Name Strings
                    //  <id> Include file Name Parameter

                    cmd = "\x12";
                    cmd += "DH";
                    cmd += ",";
                    cmd += "SB";
                    cmd += ",";
                    // This is the same file-kind field as in the DF list commands: 0 targets .dlf
                    // bitmap files, as listed by getPrinterBitmapList, and 1 targets .ttf files,
                    // as listed by getPrinterTTFList.
                    cmd += (deleteFont.PrinterFont.IsFullCharacters == false) ? "0" : "1";
                    cmd += ",";
                    cmd += "0";
                    cmd += ",";
                    // The length field counts the characters of the file name. For sbpl0007.DLF
                    // the finished command is DC2 followed by DH,SB,0,0,12,sbpl0007.DLF, and the
                    // code then waits up to 15 seconds for a reply.
                    cmd += (fontName.Length).ToString();
                    cmd += ",";
                    cmd += (fontName);

                    string resp = SendCommandHelper.SendCommandPrinterAPI(printer, cmd, true, deleteFont.PrinterModel.tcpEncryption, 15000);
                    if (resp.Length > 0)
                    {
                        // char.Parse accepts only a one-character string, so a longer reply throws
                        // FormatException and ends in the catch as GEN002. A single ACK (0x06)
                        // means success, and any other single character maps to SBP003.
                        if (char.Parse(resp) != Convert.ToChar(0x06))
                        {
                            aiotResp.ResponseCode = "SBP003";
                            responseError = "SBPL Command Response Error (NAK)";
                        }
                    }
                    else
                    {
                        aiotResp.ResponseCode = "SBP002";
                        responseError = "SBPL Command no Response from Printer";
                    }
                }
                else
                {
                    // The bulk path's first command uses the .ttf file-kind value and no file
                    // name. Its reply only decides whether the code goes on to the bitmap deletes.
                    string cmd = "\x12" + "DH,SB,1,1";
                    //DH,<memsw>,f:<resident>,*[,<mode>],[<id length>],[<id>]
                    //  f: (0: resident file to be erased); [no .TTF/DLF ext]
                    //  resident (SB: Bitmap Font files)
                    //  Mode Value
                    //          Description
                    //  0 OTF List Font Files
                    //  1 OTF List TrueType Files
                    //  <id length> List Length of Specific File Name Strings
                    //  <id> Include file Name Parameter

                    if (deleteFont.PrinterModel.series == SATOPrinterSeries.WT4Series)
                    {
                        cmd = "\x12" + "DH,SB,1,1" + Convert.ToChar(0x04);
                    }

                    string resp = SendCommandHelper.SendCommandPrinterAPI(printer, cmd, true, deleteFont.PrinterModel.tcpEncryption, 30000);
                    // An empty reply returns at once. ResponseMessage is set directly here because
                    // the early return skips the responseError mapping at the end.
                    if (resp == "")
                    {
                        aiotResp.ResponseCode = "SBP002";
                        aiotResp.ResponseMessage = "SBPL Command no Response from Printer";
                        return aiotResp;
                    }
                    else
                    {
                        // If the list query gets no reply, the "No Reply" sentinel leaves nothing
                        // deleted, yet the response still ends as GEN000.
                        string[] printerFontArr = getPrinterBitmapList(deleteFont.PrinterModel);

                        // delete bitmap font
                        if (printerFontArr.Length != 0 && printerFontArr[0] != "No Reply")
                        {
                            for (int j = 0; j < printerFontArr.Length; j++)
                            {
                                if (printerFontArr[j].Contains(".dlf", StringComparison.OrdinalIgnoreCase))
                                {
                                    // A file is deleted only when its DG property query returns a
                                    // name, so files whose reply fails or does not parse are kept.
                                    // Each query waits at least three polling delays: 4.5 seconds
                                    // over TCP/IP and 15 seconds otherwise.
                                    string bitmapFontName = getBitmapFontName(deleteFont.PrinterModel, printerFontArr[j]);
                                    if (bitmapFontName != "")
                                    {
                                        string delcmd = "";

                                        delcmd = "\x12";
                                        delcmd += "DH";
                                        delcmd += ",";
                                        delcmd += "SB";
                                        delcmd += ",";
                                        delcmd += "0";
                                        delcmd += ",";
                                        delcmd += "0";
                                        delcmd += ",";
                                        delcmd += (printerFontArr[j].Length).ToString();
                                        delcmd += ",";
                                        delcmd += (printerFontArr[j]);

                                        // The delete reply is not examined, so one failed delete
                                        // neither stops the loop nor changes the result code.
                                        SendCommandHelper.SendCommandPrinterAPI(printer, delcmd, true, deleteFont.PrinterModel.tcpEncryption, 30000);
                                    }
                                }
                            }
                        }
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", $"{ControllerName}: {nameof(DeleteFont)}");
            }
            catch (Exception ex)
            {
                aiotResp.ResponseCode = "GEN002";
                responseError = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log("Error", ex.ToString(), nameof(DeleteFont));
            }

            // A blank responseError overwrites any code with GEN000. Every error path above must
            // therefore fill responseError, not only ResponseCode, for its code to survive.
            if (responseError == "")
            {
                aiotResp.ResponseCode = "GEN000";
            }
            else
            {
                aiotResp.ResponseMessage = responseError;
            }

            return aiotResp;
        }

        /// <summary>
        /// Sends one TrueType file to the printer, read from the host font folder when
        /// FontDirectory is "default" and taken from AttachedFont otherwise. The file must have a
        /// .ttf extension and must not already be listed on the printer; failing either check
        /// returns FMF003 or FTU001 without sending.
        /// </summary>
        [HttpPost("UploadTTFFont")]
        public AIOT_API_Response UploadTTFFont([FromBody] UploadTTFFont uploadTTFFont)
        {
            AIOT_API_Response aiotResp = new AIOT_API_Response();

            aiotResp.APIName = "UploadTTFFont";
            aiotResp.RawRequest = JsonConvert.SerializeObject(uploadTTFFont);

            string responseError = "";

            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(uploadTTFFont.PrinterModel);

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(UploadTTFFont)}");

                // The printer list is fetched before any validation. With no printer reply the
                // list holds only "No Reply", which never equals a .ttf file name, so the upload
                // still goes ahead.
                string[] PrinterFontArr = getPrinterTTFList(uploadTTFFont.PrinterModel);

                string strCommand = "\u0012DE,{0},{1},{2},{3},"; //* f:b ,SB,0,w,btfsize,[len f, {font file path/font file name}];Download code example for Outline Fonts;

                byte[] outArry = null;
                string fileName = "";
                // Only the exact string "default" reads a host file. Any other value, including
                // null, uses the attached font's name and bytes from the request.
                if (uploadTTFFont.FontDirectory == "default")
                {
                    string fontPath = uploadTTFFont.SystemFont.FontPath;
                    if (!IsInFontDirectory(fontPath))
                    {
                        // A path outside the font folders throws here, and the catch reports it as
                        // GEN002 with this message; nothing is read or sent.
                        throw new UnauthorizedAccessException("Font path is outside the font folders");
                    }
                    // This takes the text after the last separator. With no separator LastIndexOf
                    // gives -1, so startIndex is 0 and the whole path is the name;
                    // C:\Fonts\arial.ttf on Windows gives arial.ttf.
                    int startIndex = fontPath.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                    fileName = fontPath.Substring(startIndex, fontPath.Length - startIndex);
                    outArry = System.IO.File.ReadAllBytes(fontPath);
                }
                else
                {
                    fileName = uploadTTFFont.AttachedFont.FontName;
                    outArry = uploadTTFFont.AttachedFont.FontContent;
                }

                // Blanking the font bytes keeps them out of the logged request, though RawRequest
                // on the response was serialized earlier and still holds them. AttachedFont must
                // be present even in the "default" case, or this line throws and the call ends as
                // GEN002.
                uploadTTFFont.AttachedFont.FontContent = new byte[] { };
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(uploadTTFFont), nameof(UploadTTFFont));

                // GetExtension returns the dot plus the extension, so .ttf in any letter case
                // passes. A .ttc, an .otf or a missing extension returns FMF003, after the font
                // bytes have already been read.
                if (Path.GetExtension(fileName).IndexOf(".ttf", StringComparison.OrdinalIgnoreCase) == -1)
                {
                    aiotResp.ResponseCode = "FMF003";
                    aiotResp.ResponseMessage = "Invalid File Extension";
                    return aiotResp;
                }

                if (PrinterFontArr.Length != 0)
                {
                    // The duplicate check is an exact, case-insensitive match on the whole file
                    // name, so Arial.TTF on the printer blocks arial.ttf.
                    if (PrinterFontArr.Contains(fileName, StringComparer.OrdinalIgnoreCase))
                    {
                        aiotResp.ResponseCode = "FTU001";
                        aiotResp.ResponseMessage = "TTF Font Exist in Printer";
                        return aiotResp;
                    }
                }

                // The file-kind argument is 1 here and 0 in UploadBitmapFont, matching the values
                // the DF and DH commands use for .ttf and .dlf files. The send below then allows
                // 100 seconds for the acknowledgement.
                byte[] command = BuildCommandController.BuildFileDLCommand(
                    outArry
                    , fileName
                    , 1
                    , "SB"
                    , strCommand
                    , ""
                );

                string responseMsg = SendCommandHelper.SendCommandPrinterAPI(printer, command, true, uploadTTFFont.PrinterModel.tcpEncryption, 100000);

                if (responseMsg.Length > 0)
                {
                    // The reply follows the same one-character rule as in DeleteFont: ACK is
                    // success, another single character gives SBP003, and a longer reply throws
                    // into the catch.
                    if (char.Parse(responseMsg) != Convert.ToChar(0x06))
                    {
                        aiotResp.ResponseCode = "SBP003";
                        responseError = "SBPL Command Response Error (NAK)";
                    }
                }
                else
                {
                    aiotResp.ResponseCode = "SBP002";
                    responseError = "SBPL Command no Response from Printer";
                }

                LoggingUtil.EventLogging("DE_Command Printer Response", responseMsg, nameof(UploadTTFFont));

                LoggingUtil.EventLogging("Step", "Completed", $"{ControllerName}: {nameof(UploadTTFFont)}");
            }
            catch (Exception ex)
            {
                aiotResp.ResponseCode = "GEN002";
                responseError = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log("Error", ex.ToString(), nameof(UploadTTFFont));
            }

            if (responseError == "")
            {
                aiotResp.ResponseCode = "GEN000";
            }
            else
            {
                aiotResp.ResponseMessage = responseError;
            }

            return aiotResp;
        }

        /// <summary>
        /// Renders a font family into bitmap font data through MBTTF2BMP and stores it on the
        /// printer as a .DLF file named from the ID. An ID already present returns FTU001 before
        /// any rendering.
        /// </summary>
        [HttpPost("UploadBitmapFont")]
        public AIOT_API_Response UploadBitmapFont([FromBody] UploadBitmapFont uploadBitmapFont)
        {
            AIOT_API_Response aiotResp = new AIOT_API_Response();

            aiotResp.APIName = "UploadTTFFont";
            aiotResp.RawRequest = JsonConvert.SerializeObject(uploadBitmapFont);

            string responseError = "";

            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(uploadBitmapFont.PrinterModel);

            try
            {
                string[] PrinterFontArr = getPrinterBitmapList(uploadBitmapFont.PrinterModel);

                string strCommand = "\u0012DE,{0},{1},{2},{3},"; //* f:b ,SB,0,w,btfsize,[len f, {font file path/font file name}];Download code example for Outline Fonts;

                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(UploadBitmapFont)}");
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(uploadBitmapFont), nameof(UploadBitmapFont));

                // PadLeft only widens and never cuts: ID 7 gives sbpl0007.DLF, ID 123 gives
                // sbpl0123.DLF and ID 12345 gives sbpl12345.DLF.
                string fileNo = "sbpl" + uploadBitmapFont.BitmapFontId.ToString().PadLeft(4, '0') + ".DLF";

                if (PrinterFontArr.Length != 0)
                {
                    if (PrinterFontArr.Contains(fileNo, StringComparer.OrdinalIgnoreCase))
                    {
                        aiotResp.ResponseCode = "FTU001";
                        aiotResp.ResponseMessage = "Bitmap Font ID Exist in Printer";
                        return aiotResp;
                    }
                }

                // The renderer returns the font as several byte arrays, which are joined in order
                // into one buffer before download.
                byte[][] fontBMPlist = MBTTF2BMP.GeneratePWTTFBMPSel
                (uploadBitmapFont.FontFamilyName,
                uploadBitmapFont.FontSize,
                uploadBitmapFont.isBold,
                uploadBitmapFont.isItalic,
                uploadBitmapFont.StartIndex,
                uploadBitmapFont.EndIndex,
                uploadBitmapFont.BitmapFontId,
                uploadBitmapFont.BitmapFontName,
                uploadBitmapFont.BitmapFontStyle,
                uploadBitmapFont.SelectedUnicodes,
                uploadBitmapFont.PrinterModel);

                // numLength is the total size of all the parts. It only sizes the first outArry,
                // which the first Combine call throws away.
                int numLength = 0;
                foreach (var item in fontBMPlist)
                {
                    numLength += item.Length;
                }

                byte[] outArry = new byte[numLength];
                bool isfirstInt = true;
                foreach (byte[] byted in fontBMPlist)
                {
                    // The first call returns the first part unchanged, and each later call
                    // allocates a copy of both, so chunks of 3 and 5 bytes end as one 8-byte
                    // array. With no parts at all, the zero-length array stays.
                    outArry = Combine(outArry, byted, isfirstInt);
                    isfirstInt = false;
                }

                byte[] command = BuildCommandController.BuildFileDLCommand(
                    outArry
                    , fileNo
                    , 0
                    , "SB"
                    , strCommand
                    , ""
                );

                string responseMsg = SendCommandHelper.SendCommandPrinterAPI(printer, command, true, uploadBitmapFont.PrinterModel.tcpEncryption, 100000);
                if (responseMsg.Length > 0)
                {
                    if (char.Parse(responseMsg) != Convert.ToChar(0x06))
                    {
                        aiotResp.ResponseCode = "SBP003";
                        responseError = "SBPL Command Response Error (NAK)";
                    }
                }
                else
                {
                    aiotResp.ResponseCode = "SBP002";
                    responseError = "SBPL Command no Response from Printer";
                }

                LoggingUtil.EventLogging("DE_Command Printer Response", responseMsg, nameof(UploadBitmapFont));
                LoggingUtil.EventLogging("Step", "Completed", nameof(UploadBitmapFont));
            }
            catch (Exception ex)
            {
                aiotResp.ResponseCode = "GEN002";
                responseError = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log("Error", ex.ToString(), $"{ControllerName}: {nameof(UploadBitmapFont)}");
            }

            if (responseError == "")
            {
                aiotResp.ResponseCode = "GEN000";
            }
            else
            {
                aiotResp.ResponseMessage = responseError;
            }

            return aiotResp;
        }

        /// <summary>
        /// Renders the sample text ABCabc123 in the requested family, size and style, then returns
        /// the image in ResponseMessage as a PNG data URI. On failure ResponseMessage holds the
        /// error text instead.
        /// </summary>
        [HttpPost("LoadFontPreview")]
        public AIOT_API_Response LoadFontPreview([FromBody] UploadBitmapFont uploadBitmapFont)
        {
            AIOT_API_Response aiotResp = new AIOT_API_Response();

            aiotResp.APIName = "LoadFontPreview";
            aiotResp.RawRequest = JsonConvert.SerializeObject(uploadBitmapFont);

            string responseError = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(LoadFontPreview)}");

                // The block below opens Font_Preview.bmp in IMAGE_FILE_PATH, so this call has to
                // leave the bitmap there under the name passed here.
                MBTTF2BMP.GenerateFontPreview(
                uploadBitmapFont.FontFamilyName,
                uploadBitmapFont.FontSize,
                uploadBitmapFont.isBold,
                uploadBitmapFont.isItalic,
                "ABCabc123",
                "Font_Preview");

                using (MemoryStream m = new MemoryStream())
                {
                    string FilePath = Path.Combine(FilePathConstant.IMAGE_FILE_PATH, "Font_Preview.bmp");
                    // Bitmap.FromFile keeps the file open until the image is disposed. The image
                    // is re-encoded as PNG into memory and Base64 encoded into a
                    // data:image/png;base64,... string.
                    Bitmap image = (Bitmap)Bitmap.FromFile(FilePath);
                    image.Save(m, System.Drawing.Imaging.ImageFormat.Png);
                    byte[] imageBytes = m.ToArray();
                    string base64String = Convert.ToBase64String(imageBytes);
                    string bmpPath = string.Format("data:image/png;base64,{0}", base64String);
                    image.Dispose();

                    aiotResp.ResponseMessage = bmpPath;
                }

                LoggingUtil.EventLogging("Step", "Completed", nameof(LoadFontPreview));
            }
            catch (Exception ex)
            {
                aiotResp.ResponseCode = "GEN002";
                responseError = "Exception Occurred: " + ex.Message;
                LoggingUtil.Log("Error", ex.ToString(), $"{ControllerName}: {nameof(LoadFontPreview)}");
            }

            if (responseError == "")
            {
                aiotResp.ResponseCode = "GEN000";
            }
            else
            {
                aiotResp.ResponseMessage = responseError;
            }

            return aiotResp;
        }

        /// <summary>
        /// Returns success plus the printer's TTF and bitmap fonts in one list, TTF first. TTF
        /// entries use the file name as both ID and name, and bitmap entries a two-digit ID and the
        /// name read from the file's properties; any exception returns only success false.
        /// </summary>
        [HttpPost("GetPrinterFontList")]
        public IActionResult GetPrinterFontList([FromBody] CommonSendCommand commonSendCommand)
        {
            PrinterFontList result = new PrinterFontList();

            List<PrinterFont> printerFontArrList = new List<PrinterFont>();

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(GetPrinterFontList)}");
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(commonSendCommand), nameof(GetPrinterFontList));

                // Location of TTF Fonts
                Thread.Sleep(500);
                // A 500 ms pause comes before each of the two list queries, so the call spends at
                // least one second before any printer time.
                string[] TTFFontsArr = getPrinterTTFList(commonSendCommand.PrinterModel);

                // Location of Bitmap Fonts
                Thread.Sleep(500);
                string[] BitmapFontsArr = getPrinterBitmapList(commonSendCommand.PrinterModel);

                if (TTFFontsArr.Length != 0 && TTFFontsArr[0] != "No Reply")
                {
                    for (int j = 0; j < TTFFontsArr.Length; j++)
                    {
                        if (TTFFontsArr[j].Contains(".ttf", StringComparison.OrdinalIgnoreCase))
                        {
                            var fontObj = new PrinterFont();
                            fontObj.FontID = TTFFontsArr[j].ToString();
                            fontObj.FontName = TTFFontsArr[j].ToString();
                            fontObj.IsFullCharacters = true;
                            printerFontArrList.Add(fontObj);
                        }
                    }
                }

                if (BitmapFontsArr.Length != 0 && BitmapFontsArr[0] != "No Reply")
                {
                    for (int j = 0; j < BitmapFontsArr.Length; j++)
                    {
                        if (BitmapFontsArr[j].Contains(".dlf", StringComparison.OrdinalIgnoreCase))
                        {
                            var fontObj = new PrinterFont();
                            // The code strips ".DLF" and "sbpl00" case-sensitively and pads to two
                            // digits, so sbpl0007.DLF becomes 07, which DeleteFont turns back into
                            // sbpl0007.DLF. A lowercase .dlf suffix survives the Replace.
                            fontObj.FontID = BitmapFontsArr[j].Replace(".DLF", "").Replace("sbpl00", "").PadLeft(2, '0');
                            // Each bitmap font costs one DG property query of several polling
                            // delays. Fonts whose name comes back empty are left out of the list.
                            fontObj.FontName = getBitmapFontName(commonSendCommand.PrinterModel, BitmapFontsArr[j]);
                            fontObj.IsFullCharacters = false;
                            if (fontObj.FontName != "")
                            {
                                printerFontArrList.Add(fontObj);
                            }
                        }
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", $"{ControllerName}: {nameof(GetPrinterFontList)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(GetPrinterFontList));
                // Anything gathered so far is dropped; the caller sees only success false, and the
                // detail goes to the log.
                return new JsonResult(new
                {
                    success = false
                });
            }

            result.printerFontList = printerFontArrList.Cast<PrinterFont>().ToArray();

            return new JsonResult(new
            {
                success = true,
                result = result
            });
        }

        /// <summary>
        /// Collects fonts recursively from the system font folder and, when it exists, the user
        /// font folder. systemFontList holds each distinct family name found and TTF_systemFontList
        /// the TrueType entries. An exception leaves both arrays null, because they are assigned
        /// only after every folder is searched.
        /// </summary>
        [HttpGet("GetSystemFontList")]
        public SystemFontList GetSystemFontList()
        {
            SystemFontList result = new SystemFontList();

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(GetSystemFontList)}");

                // Folder order decides which file wins when names repeat. AddFontToList keeps the
                // first entry with a given name, and system fonts are searched first.
                List<string> systemFontDirs = new List<string>() { FilePathConstant.SYSTEM_FONTS };
                string userFontPath = AIOTV2.Classes.Constants.FilePathConstant.USER_FONT_PATH;
                if (System.IO.Directory.Exists(userFontPath))
                {
                    systemFontDirs.Add(userFontPath);
                }

                List<SystemFont> fontArrList = new List<SystemFont>();
                List<SystemFont> TTF_fontArrList = new List<SystemFont>();

                foreach (string systemFontDir in systemFontDirs)
                {
                    SearchForFontFiles(systemFontDir, fontArrList, TTF_fontArrList);
                }

                result.systemFontList = fontArrList.Cast<SystemFont>().ToArray();
                result.TTF_systemFontList = TTF_fontArrList.Cast<SystemFont>().ToArray();

                // These counts feed only the log line below. ttfCount counts entries in the TTF
                // list, while the OTF and TTC counts use distinct file paths, so a .ttc with three
                // families counts once.
                int ttfCount = TTF_fontArrList.Count();
                int otfCount = fontArrList.FindAll(installedFont => installedFont.FontPath.Contains(".OTF", StringComparison.OrdinalIgnoreCase)).DistinctBy(installedFont => installedFont.FontPath).Count();
                int ttcCount = fontArrList.FindAll(installedFont => installedFont.FontPath.Contains(".TTC", StringComparison.OrdinalIgnoreCase)).DistinctBy(installedFont => installedFont.FontPath).Count();

                LoggingUtil.EventLogging("SystemFontList Length", result.systemFontList.Length.ToString(), nameof(GetSystemFontList));
                LoggingUtil.EventLogging("SystemFontList Items", $"TTF: {ttfCount}, OTF: {otfCount}, TTC: {ttcCount}", nameof(GetSystemFontList));

                LoggingUtil.EventLogging("Step", "Completed", $"{ControllerName}: {nameof(GetSystemFontList)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(GetSystemFontList));
            }

            return result;
        }

        /// <summary>
        /// Prints sample text with a font already on the printer. "ttf" prints two lines in the
        /// named TrueType font, and any other value prints a bitmap font's characters in rows of
        /// four. The printer reply is only logged, so GEN000 means the command was sent without an
        /// exception.
        /// </summary>
        [HttpPost("FontTestPrint")]
        public AIOT_API_Response FontTestPrint(FontTestPrint fontTestPrint)
        {
            AIOT_API_Response aiotResp = new AIOT_API_Response();

            aiotResp.APIName = "FontTestPrint";
            aiotResp.RawRequest = JsonConvert.SerializeObject(fontTestPrint);

            PrinterModel printerModel = fontTestPrint.PrinterModel;

            string responseError = "";

            string cmd = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(FontTestPrint)}");
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(fontTestPrint), nameof(FontTestPrint));

                // TestPrintType is compared exactly and case-sensitively, so "TTF" takes the
                // bitmap branch.
                if (fontTestPrint.TestPrintType == "ttf")
                {
                    // WT4 printers select the font once with CWZ and print through RDZ fields,
                    // while other series name the font inside each RH field. In both, V and H set
                    // a line's vertical and horizontal position before its text.
                    if (printerModel.series.Equals(SATOPrinterSeries.WT4Series))
                    {
                        cmd = "\u001BA";
                        cmd += "\u001BCWZ:" + fontTestPrint.FontName;
                        cmd += "\x1bV100";
                        cmd += "\x1bH400";
                        cmd += "\x1bP1";
                        cmd += "\x1bRDZ@0,P10,P10,The quick brown fox jumps over the lazy dog.";
                        cmd += "\x1bV200";
                        cmd += "\x1bH400";
                        cmd += "\x1bP1";
                        cmd += "\x1bRDZ@0,P10,P10,1234567890";
                        cmd += "\x1bQ1\x1bZ";
                    }
                    else
                    {
                        cmd = "\u001BA";
                        cmd += "\x1bV0160";
                        cmd += "\x1bH0065";
                        cmd += "\x1bRH0," + fontTestPrint.FontName;
                        cmd += ",0,50,50,The quick brown fox jumps over the lazy dog.";
                        cmd += "\x1bV295";
                        cmd += "\x1bH10";
                        cmd += "\x1bRH0," + fontTestPrint.FontName;
                        cmd += ",0,P20,P20,1234567890.";
                        cmd += "\x1bQ1\x1bZ";
                    }
                }
                else
                {
                    // A row starts at horizontal 50 and vertical 20, and cnt counts the characters
                    // in the current row. bNeed_dword_align stays false, so only the series
                    // decides byte order.
                    int hCoord = 50, vCoord = 20, cnt = 0;
                    bool bNeed_dword_align = false;
                    string CharRange = "-", FontName = fontTestPrint.FontName;

                    // CharRange is fixed, so the range is always 32 to 126: 95 characters, which
                    // sends the code into the multi-row branch below.
                    if (CharRange.Equals("-"))
                        CharRange = "32-126";

                    // Later assignments win. A model containing 609 moves to 250, but a PW or MB
                    // series resets it to 50, and M10E sets 1500 after the range is parsed.
                    if (printerModel.model.Contains("609"))
                        hCoord += 200;

                    if (printerModel.series.Equals(SATOPrinterSeries.PW4NXSeries) || printerModel.series.Equals(SATOPrinterSeries.PW208Series) || printerModel.series.Equals(SATOPrinterSeries.PW208mSeries) || printerModel.series.Equals(SATOPrinterSeries.PW208NXSeries) || printerModel.series.Equals(SATOPrinterSeries.PW208mNXSeries))
                        hCoord = 50;

                    if (printerModel.series.Equals(SATOPrinterSeries.MB200I) || printerModel.series.Equals(SATOPrinterSeries.MB400I))
                        hCoord = 50;

                    string[] sp = CharRange.Split('-');
                    int head = int.Parse(sp[0]);
                    int tail = int.Parse(sp[1]);
                    int counter = tail - head + 1;

                    if (printerModel.series.Equals(SATOPrinterSeries.M10ESeries))
                        hCoord = 1500;

                    cmd = "\u001BA";
                    cmd += "\x1bPS";
                    cmd += "\x1bV" + vCoord.ToString();
                    cmd += "\x1bH" + hCoord.ToString();
                    cmd += "\x1bL0101";

                    int charIndex = 0;

                    // This branch handles ranges under four characters, all on one row. Its field
                    // length is two bytes per character, so 3 characters give 0006.
                    if (counter < 4)
                    {
                        int burstX2 = counter * 2;
                        cmd += "\x1bRF" + FontName + "000" + burstX2.ToString() + ",";

                        for (int i = head; i < tail + 1; i++)
                        {
                            if (printerModel.series.Equals(SATOPrinterSeries.MB200I) || printerModel.series.Equals(SATOPrinterSeries.MB400I) || printerModel.series.Equals(SATOPrinterSeries.MB410I) || bNeed_dword_align)
                            {
                                charIndex = i;
                            }
                            else
                            {
                                // Swaps the two bytes of the code, so 65 (0x0041) becomes 0x4100.
                                // With the emit order below, A goes out as 00 41 on most series.
                                // MB series skip the swap and send low byte first, and HR2 swaps
                                // and sends high byte first, so both give 41 00.
                                charIndex = (i >> 8 & 0x00ff) | (i << 8 & 0xff00);
                            }

                            if (printerModel.series.Equals(SATOPrinterSeries.HR2Series))
                            {
                                cmd += Convert.ToChar(((charIndex >> 8) & 0xff)).ToString();
                                cmd += Convert.ToChar((charIndex) & 0xff).ToString();
                            }
                            else
                            {
                                cmd += Convert.ToChar((charIndex) & 0xff).ToString();
                                cmd += Convert.ToChar(((charIndex >> 8) & 0xff)).ToString();
                            }
                        }
                    }
                    else
                    {
                        // A full row holds four characters of two bytes each, hence the 0008
                        // length.
                        cmd += "\x1bRF" + FontName + "0008,";

                        for (int i = head; i < tail + 1; i++)
                        {
                            cnt++;
                            if (printerModel.series.Equals(SATOPrinterSeries.MB200I) || printerModel.series.Equals(SATOPrinterSeries.MB400I) || printerModel.series.Equals(SATOPrinterSeries.MB410I) || bNeed_dword_align)
                            {
                                charIndex = i;
                            }
                            else
                            {
                                charIndex = (i >> 8 & 0x00ff) | (i << 8 & 0xff00);
                            }

                            if (printerModel.series.Equals(SATOPrinterSeries.HR2Series))
                            {
                                cmd += Convert.ToChar(((charIndex >> 8) & 0xff)).ToString();
                                cmd += Convert.ToChar((charIndex) & 0xff).ToString();
                            }
                            else
                            {
                                cmd += Convert.ToChar((charIndex) & 0xff).ToString();
                                cmd += Convert.ToChar(((charIndex >> 8) & 0xff)).ToString();
                            }

                            // After every fourth character, unless it is the last, a new row
                            // starts. vCoord steps by an amount chosen from the model or series,
                            // the position is sent again, and a new RF header sized for what is
                            // left follows.
                            if (cnt == 4 && i != tail)
                            {
                                // Model substrings are tested before the series, so a PW model
                                // whose name contains 305 or 203 steps only vertically.
                                if (printerModel.model.Contains("305"))
                                    vCoord += 30;
                                else if (printerModel.model.Contains("203"))
                                    vCoord += 22;
                                else if (printerModel.series.Equals(SATOPrinterSeries.PW4NXSeries) || printerModel.series.Equals(SATOPrinterSeries.PW208Series) || printerModel.series.Equals(SATOPrinterSeries.PW208mSeries) || printerModel.series.Equals(SATOPrinterSeries.PW208NXSeries) || printerModel.series.Equals(SATOPrinterSeries.PW208mNXSeries))
                                {
                                    vCoord += 20;
                                    hCoord += 20;
                                }
                                else
                                    vCoord += 50;

                                cnt = 0;

                                cmd += "\x1bPS";
                                cmd += "\x1bV" + vCoord.ToString();
                                cmd += "\x1bH" + hCoord.ToString();
                                cmd += "\x1bL0101";

                                // tail - i counts the characters still to come. For 32 to 126 the
                                // last full row ends at 123, leaving 3, so the final header reads
                                // 0006 and carries 124 to 126.
                                if ((tail - i) < 4)
                                {
                                    int x = tail - i;
                                    cmd += "\x1bRF" + FontName + "000" + (x * 2).ToString() + ",";
                                }
                                else
                                {
                                    cmd += "\x1bRF" + FontName + "0008,";
                                }
                            }
                        }
                    }
                    // No Q command is added on this branch; the job closes with Z right after the
                    // last row.
                    cmd += "\x1bZ";
                }

                Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(fontTestPrint.PrinterModel);
                string resp = SendCommandHelper.SendCommandPrinterAPI(printer, cmd, true, fontTestPrint.PrinterModel.tcpEncryption, 5000);

                LoggingUtil.EventLogging("Font Test Print Printer Response", resp, nameof(FontTestPrint));

                LoggingUtil.EventLogging("Step", "Completed", $"{ControllerName}: {nameof(FontTestPrint)}");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(FontTestPrint));
                responseError = "Exception Occurred: " + ex.Message;
            }

            if (responseError == "")
            {
                aiotResp.ResponseCode = "GEN000";
            }
            else
            {
                aiotResp.ResponseMessage = responseError;
            }

            return aiotResp;
        }
        #endregion
        #region Helper

        /// <summary>
        /// When bol is false, this joins two arrays into a new one. When bol is true it returns
        /// second itself and ignores first, so a loop can start from its first chunk without
        /// copying a placeholder.
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second, bool bol)
        {
            if (!bol)
            {
                var ret = new byte[first.Length + second.Length];
                Buffer.BlockCopy(first, 0, ret, 0, first.Length);
                Buffer.BlockCopy(second, 0, ret, first.Length, second.Length);
                return ret;
            }
            return second;
        }

        /// <summary>
        /// Reads a TrueType file's full font name from the binary in this order: offset table,
        /// table directory, name table header, name records, then the string. It returns an empty
        /// string when the version isn't 1.0, the name table is missing, no non-empty record has ID
        /// 4, or an exception occurs.
        /// </summary>
        private static string GetFontName(string fontPath)
        {
            string name = "";
            try
            {
                using FileStream fs = new FileStream(fontPath, FileMode.Open, FileAccess.Read);
                using BinaryReader br = new BinaryReader(fs, System.Text.Encoding.UTF8);

                // The 12 header bytes are big-endian in the file. BigEndian swaps each pair so
                // PtrToStructure on a little-endian host yields the right ushorts; 00 0A becomes
                // numTables 10. The unmanaged buffer only feeds PtrToStructure and is freed
                // straight after.
                byte[] tmpTT = br.ReadBytes(Marshal.SizeOf(ttResult));
                tmpTT = BigEndian(tmpTT);
                IntPtr ptrOT = Marshal.AllocHGlobal(tmpTT.Length);
                Marshal.Copy(tmpTT, 0, ptrOT, tmpTT.Length);
                ttResult = (TT_OFFSET_TABLE)Marshal.PtrToStructure(ptrOT, typeof(TT_OFFSET_TABLE));
                Marshal.FreeHGlobal(ptrOT);

                if (ttResult.uMajorVersion != 1 || ttResult.uMinorVersion != 0)
                    return "";

                bool find = false;
                tbName = new TT_TABLE_DIRECTORY();
                // Directory records start right after the header, at offset 12, where the reader
                // already stands. They are read in sequence until the name table is found.
                for (int i = 0; i < ttResult.uNumOfTables; i++)
                {
                    byte[] tmpTD = br.ReadBytes(Marshal.SizeOf(tbName));
                    IntPtr ptrTD = Marshal.AllocHGlobal(tmpTD.Length);
                    Marshal.Copy(tmpTD, 0, ptrTD, tmpTD.Length);
                    tbName = (TT_TABLE_DIRECTORY)Marshal.PtrToStructure(ptrTD, typeof(TT_TABLE_DIRECTORY));
                    Marshal.FreeHGlobal(ptrTD);
                    string TableDirectory = tbName.szTag1.ToString() + tbName.szTag2 + tbName.szTag3 + tbName.szTag4;
                    if (TableDirectory != null)
                    {
                        if (TableDirectory.ToString() == "name")
                        {
                            find = true;
                            // Each uint is reversed as a whole 4-byte value. File bytes 00 00 01
                            // 2C, first read as 0x2C010000, become 0x0000012C, so the table starts
                            // at byte 300.
                            byte[] bLength = BitConverter.GetBytes(tbName.uLength);
                            byte[] bOffset = BitConverter.GetBytes(tbName.uOffset);
                            Array.Reverse(bLength);
                            Array.Reverse(bOffset);
                            tbName.uLength = BitConverter.ToUInt32(bLength, 0);
                            tbName.uOffset = BitConverter.ToUInt32(bOffset, 0);
                            break;
                        }
                    }
                }

                if (find)
                {
                    // Jumps to the name table and reads its header. The records follow it
                    // directly, so the loop needs no further seek.
                    fs.Position = (long)tbName.uOffset;
                    byte[] tmpTT_H = br.ReadBytes(Marshal.SizeOf(ttNTResult));
                    tmpTT_H = BigEndian(tmpTT_H);
                    IntPtr ptrOT_H = Marshal.AllocHGlobal(tmpTT_H.Length);
                    Marshal.Copy(tmpTT_H, 0, ptrOT_H, tmpTT_H.Length);
                    ttNTResult = (TT_NAME_TABLE_HEADER)Marshal.PtrToStructure(ptrOT_H, typeof(TT_NAME_TABLE_HEADER));
                    Marshal.FreeHGlobal(ptrOT_H);

                    find = false;
                    for (int i = 0; i < ttNTResult.uNRCount; i++)
                    {
                        byte[] tmpTNT = br.ReadBytes(Marshal.SizeOf(ttNMResult));
                        tmpTNT = BigEndian(tmpTNT);
                        IntPtr ptrTNT = Marshal.AllocHGlobal(tmpTNT.Length);
                        Marshal.Copy(tmpTNT, 0, ptrTNT, tmpTNT.Length);
                        ttNMResult = (TT_NAME_RECORD)Marshal.PtrToStructure(ptrTNT, typeof(TT_NAME_RECORD));
                        Marshal.FreeHGlobal(ptrTNT);

                        if (ttNMResult.uNameID == 4)
                        {
                            long defPos = fs.Position;
                            // The absolute string position is table offset plus storage offset
                            // plus string offset. With the table at 300, storage at 70 and the
                            // string at 20, reading starts at byte 390.
                            fs.Position = (long)(tbName.uOffset + ttNMResult.uStringOffset + ttNTResult.uStorageOffset);
                            // The reader decodes as UTF-8, so ASCII text stored as 2-byte
                            // big-endian characters arrives as a NUL before each letter.
                            char[] Value = br.ReadChars((int)ttNMResult.uStringLength);
                            if (Value.Length > 0)
                            {
                                // A leading NUL marks that 2-byte form, and only every second
                                // character is kept: \0A\0r\0i\0a\0l (10 chars) becomes Arial (5).
                                // Single-byte records are used as read.
                                if (Value[0] == Convert.ToChar(0))
                                {
                                    int k = 0;
                                    char[] tmpValue = new char[Value.Length / 2];
                                    for (int j = 1; j < Value.Length; j += 2)
                                    {
                                        tmpValue[k++] = Value[j];
                                    }
                                    Value = tmpValue;
                                }
                                name = new string(Value);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the name set so far, normally empty, is returned, so
                // callers never see the failure.
                LoggingUtil.Log("Error", ex.ToString(), nameof(GetFontName));
            }
            return name;
        }

        /// <summary>
        /// Tells whether a path falls inside the system or user font folder. Folders whose constant
        /// is null or empty are skipped.
        /// </summary>
        private static bool IsInFontDirectory(string path)
        {
            // GetFullPath resolves segments such as .., so a path that climbs out of a font folder
            // is judged by where it really points.
            string fullPath = Path.GetFullPath(path);
            foreach (string dir in new[] { FilePathConstant.SYSTEM_FONTS, FilePathConstant.USER_FONT_PATH })
            {
                if (string.IsNullOrEmpty(dir))
                    continue;
                string baseDir = Path.GetFullPath(dir);
                // The trailing separator stops sibling folders from matching: C:\Fonts\ is not a
                // prefix of C:\FontsOld\x.ttf, although C:\Fonts is. The comparison ignores case.
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar))
                    baseDir += Path.DirectorySeparatorChar;
                if (fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reverses the bytes within each 2-byte pair into a new array, turning big-endian ushorts
        /// into host order. An odd final byte is not copied and stays 0, so 01 02 03 becomes 02 01
        /// 00.
        /// </summary>
        private static byte[] BigEndian(byte[] bLittle)
        {
            byte[] b = new byte[bLittle.Length];
            try
            {
                for (int i = 0; i < bLittle.Length - 1; i += 2)
                {
                    byte b1 = bLittle[i];    // Must store this
                    byte b2 = bLittle[i + 1];    // one of the bytes to
                                                 // successfully swap them
                    b[i] = b2;
                    b[i + 1] = b1;
                }

            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(BigEndian));
            }

            return b;
        }

        /// <summary>
        /// Walks one folder and its subfolders depth first, adding each font file to fontArrList
        /// and TrueType files also to TTF_fontArrList. An UnauthorizedAccessException quietly ends
        /// the scan of that folder, and other exceptions reach the caller.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private void SearchForFontFiles(string directory, List<SystemFont> fontArrList, List<SystemFont> TTF_fontArrList)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{ControllerName}: {nameof(SearchForFontFiles)}");

                DirectoryInfo dir = new DirectoryInfo(directory);

                FileInfo[] files = dir.GetFiles();

                foreach (FileInfo file in files)
                {
                    // The test matches the extension text anywhere in the full path, in any case,
                    // so a file inside a folder whose name contains .ttf also qualifies.
                    if (file.FullName.Contains(".TTF", StringComparison.OrdinalIgnoreCase) || file.FullName.Contains(".OTF", StringComparison.OrdinalIgnoreCase) || file.FullName.Contains(".TTC", StringComparison.OrdinalIgnoreCase))
                    {
                        string fontName = GetFontName(file.FullName);
                        using (System.Drawing.Text.PrivateFontCollection privateFontCollection = new System.Drawing.Text.PrivateFontCollection())
                        {
                            privateFontCollection.AddFontFile(file.FullName);
                            // Create a font family using the newly added font file
                            var family = privateFontCollection.Families[0];
                            string fontFamily = family.Name;
                            // More than one family means a collection file. Each family becomes
                            // its own entry, marked TTF_fontCol or TTC_fontCol, and .otf files get
                            // no mark.
                            if (privateFontCollection.Families.Length > 1)
                            {
                                foreach (var privatefont in privateFontCollection.Families)
                                {
                                    // 0x409 is for "en-us" culture/locale
                                    int lcid = System.Globalization.CultureInfo.GetCultureInfo("en-us").LCID;

                                    string fontName_En = privatefont.Name;
                                    string fontName_TC = privatefont.GetName(lcid);

                                    string fontremark = "";

                                    if (file.FullName.Contains(".TTF", StringComparison.OrdinalIgnoreCase))
                                    {
                                        fontremark = "TTF_fontCol";
                                    }
                                    else if (file.FullName.Contains(".TTC", StringComparison.OrdinalIgnoreCase))
                                    {
                                        fontremark = "TTC_fontCol";
                                    }

                                    // Name fills FontName and the name for the en-us LCID fills
                                    // FontName_EN, following the order of AddFontToList's
                                    // parameters.
                                    AddFontToList(fontArrList, file, fontName_En, fontName_TC, fontFamily, fontremark);

                                }

                            }
                            else
                            {
                                //在非 windows 上，PrivateFontCollection().Families 無法取得正確的原始名稱，需要自行取得。
                                //跑 windows 可以先回傳一個原本的名詞，但跑 M1 mac 上會是亂碼
                                string fontName_En = "";
                                string fontName_TC = "";

                                // .otf files take the collection's family name. .ttf and
                                // single-family .ttc files go through GetFontName, and because a
                                // .ttc begins with a ttcf header that fails the version check, it
                                // gets an empty name here.
                                if (file.FullName.Contains(".OTF", StringComparison.OrdinalIgnoreCase))
                                {
                                    fontName_En = privateFontCollection.Families[0].Name;
                                }
                                else
                                {
                                    fontName_En = GetFontName(file.FullName);
                                }
                                fontName_TC = fontName_En;

                                AddFontToList(fontArrList, file, fontName_En, fontName_TC, fontFamily);
                            }

                            // TrueType files also enter the second list, with the header name in
                            // FontName and the language-neutral family name from GetName(0) in
                            // FontName_EN. This holds for .ttf collections as well as single
                            // fonts.
                            if (file.FullName.Contains(".TTF", StringComparison.OrdinalIgnoreCase))
                            {
                                string fontName_TC = privateFontCollection.Families[0].GetName(0);
                                string fontName_En = GetFontName(file.FullName);
                                AddFontToList(TTF_fontArrList, file, fontName_En, fontName_TC, fontFamily, "");
                            }
                        }
                    }
                }

                string[] subDirs = Directory.GetDirectories(directory);

                foreach (string subDir in subDirs)
                {
                    SearchForFontFiles(subDir, fontArrList, TTF_fontArrList);
                }

                LoggingUtil.EventLogging("Step", "Completed", $"{ControllerName}: {nameof(SearchForFontFiles)}");
            }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Adds a SystemFont unless one with the same FontName is already there, so the first file
        /// seen for a name is kept. In the Sitka case, every entry whose name contains sitka, not
        /// only the matched one, takes this file's path and size.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private void AddFontToList(List<SystemFont> fontArrList, FileInfo fontFile, string fontName, string fontName_EN, string fontFamily, string fontRemark = "")
        {
            try
            {
                bool fontexist = false;
                bool _isSitka = false;

                // The name comparison is exact and case-sensitive, and the loop stops at the first
                // match.
                foreach (SystemFont font in fontArrList)
                {
                    if (font.FontName == fontName)
                    {
                        //有 Family 重複名稱，已知是 Sitka
                        if (font.FontName.ToLower().Contains("sitka"))
                        {
                            _isSitka = true;
                        }
                        fontexist = true;
                        break;
                    }
                }

                SystemFont systemFont = new SystemFont();
                systemFont.FontName = fontName;
                systemFont.FontName_EN = fontName_EN;
                systemFont.FontFamily = fontFamily;
                systemFont.FontPath = fontFile.FullName;
                systemFont.FontBytes = fontFile.Length;
                systemFont.FontRemark = fontRemark;

                if (!fontexist)
                {
                    fontArrList.Add(systemFont);
                }

                //SITKA 要把路徑與大小覆蓋掉原本的字型
                if (_isSitka)
                {
                    foreach (SystemFont font in fontArrList)
                    {
                        if (font.FontName.ToLower().Contains("sitka"))
                        {
                            font.FontPath = systemFont.FontPath;
                            font.FontBytes = systemFont.FontBytes;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), $"{ControllerName}: {nameof(AddFontToList)}0");
            }
        }

        /// <summary>
        /// Asks the printer for one bitmap file's properties with a DG command and reads the font
        /// name from the reply. It returns an empty string on no reply, a NAK, an incomplete reply,
        /// or a second field that doesn't match the expected layout. It reads the answer through
        /// ReadMsg and the list field, not from SendCommandHelper's return value.
        /// </summary>
        private string getBitmapFontName(PrinterModel printerModel, string BitmapFont)
        {
            string result = "";

            //check Printer
            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);
            // Leftover ETX characters from the DF list reply are removed first, so the length sent
            // matches the bare file name.
            BitmapFont = BitmapFont.Replace(Convert.ToChar(0x03).ToString(), "");
            //end check Printer

            byte last = 0x00;
            int newCount = 0, oldCount = 0;
            int limit = 0;
            // The polling interval is 1500 ms over TCP/IP and 5000 ms on other interfaces. It is
            // used before sending, after sending and between checks.
            int delay = 5000;
            if (printer.Interface == Printer.InterfaceType.TCPIP)
            {
                delay = 1500;
            }
            byte[] msg = null;
            string errMessage = "";
            string cmd = "";
            //File property display command

            list.Clear();
            // For sbpl0007.DLF the command is DC2 followed by DG,SB,0,12,sbpl0007.DLF, with the
            // same file-kind value 0 as the bitmap list.
            cmd = "\x12";
            cmd += "DG";
            cmd += ",";
            cmd += "SB";
            cmd += ",";
            cmd += (0).ToString();
            cmd += ",";
            cmd += (BitmapFont.Length).ToString();
            cmd += ",";
            cmd += (BitmapFont);
            Thread.Sleep(delay);
            // The connection is held open and ReadMsg is subscribed before sending, so reply bytes
            // that arrive later still land in list.
            printer.PermanentConnect = true;
            printer.ByteAvailable += (ReadMsg);
            printer.Connect(1000, printerModel.tcpEncryption);
            SendCommandHelper.SendCommandPrinterAPI(printer, cmd, false, printerModel.tcpEncryption, 2500);
            Thread.Sleep(delay);
            // The loop ends when the latest chunk ends in ETX (0x03) or NAK (0x15). If no new
            // chunks come for more than three checks, it gives up when nothing arrived and
            // otherwise resends on a fresh connection.
            while (last != 0x03)
            {
                if (last == 0x15)
                {
                    break;
                }
                else
                {
                    // Only the last byte of the most recent non-empty chunk is examined, so an ETX
                    // inside an earlier chunk does not end the wait.
                    if (list.Count > 0 && list.Last().Length > 0)
                    {
                        last = list.Last()[list.Last().Length - 1];
                    }

                    if (newCount != list.Count)
                    {
                        newCount = list.Count;
                    }
                    else
                    {
                        //read multi times until Max,if => Max time then return not Completed response
                        oldCount++;
                        // oldCount is not reset when data arrives, so the four stale checks add up
                        // over the whole wait rather than having to be consecutive.
                        if (oldCount > 3)
                        {
                            if (list.Count == 0) // nothing receive
                            {
                                break;
                            }
                            else
                            {
                                // limit counts resends, and the fourth stall after data ends the
                                // loop, so the command goes out at most four times in all.
                                limit++;
                                if (limit > 3)
                                {
                                    break;
                                }
                                //reset
                                oldCount = 0; newCount = 0; last = 0x00;
                                list.Clear();
                                //new send command
                                printer.Disconnect();
                                Thread.Sleep(500);
                                printer.Connect(1000, printerModel.tcpEncryption);
                                SendCommandHelper.SendCommandPrinterAPI(printer, cmd, false, printerModel.tcpEncryption, 2500);
                            }
                        }
                    }
                    Thread.Sleep(delay);
                }
            }

            printer.Disconnect();
            // Classifies the outcome. Any message set here leaves result empty, since only the
            // error-free path parses the reply.
            if (list.Count == 0)
            {
                errMessage = "No Response from Printer";
            }
            else if (last == 0x15)
            {
                errMessage = "SBPL Command Error (NAK)";
            }
            else if (last != 0x03)
            {
                errMessage = "Incomplete Response from Printer";
            }

            if (errMessage == "")
            {
                string str = "";
                msg = list.SelectMany(array => array).ToArray();
                str = System.Text.Encoding.ASCII.GetString(msg);
                if (str != "")
                {
                    string[] values = Array.ConvertAll(str.Split(','), Convert.ToString);
                    int i = 0;
                    foreach (string item in values)
                    {
                        // Only the second comma field counts, and only when it is longer than 38
                        // characters, which covers the 6 leading characters plus the 32-character
                        // name slot.
                        if (i == 1 && item.Length > 38)
                        {
                            // Characters 4 and 5 must both read 0, with NUL counted as 0 because
                            // Trim does not strip NUL. A field with two NULs there passes as "00",
                            // and its name is the next 32 characters with NUL padding removed.
                            string indexnumber = item.Substring(4, 1).Trim().Replace("\0", "0") + item.Substring(5, 1).Trim().Replace("\0", "0");
                            if (indexnumber == "00")
                            {
                                result = item.Substring(6, 32).Replace("\0", "");
                                break;
                            }
                        }

                        i++;
                    }
                }
            }

            return result;
        }

        //method for Upload TTF
        public string[] getPrinterTTFList(PrinterModel printerModel)
        {
            // Lists the printer's .ttf files with DF,SB,1, keeping comma fields that contain .ttf
            // and stripping ETX. An empty reply gives the single entry "No Reply", which callers
            // test at index 0. A reply with no TrueType files gives an empty array.
            List<string> printerFontArr = new List<string>();

            //check Printer
            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);

            string cmd = "\u0012DF,SB,1";

            string res = SendCommandHelper.SendCommandPrinterAPI(printer, cmd, true, printerModel.tcpEncryption, 10000);

            if (res != "")
            {
                string[] values = res.Split(',');
                if (values.Length != 0)
                {
                    for (int j = 0; j < values.Length; j++)
                    {
                        if (values[j].Contains(".ttf", StringComparison.OrdinalIgnoreCase))
                        {
                            printerFontArr.Add(values[j].Replace(Convert.ToChar(0x03).ToString(), ""));
                        }
                    }
                }
            }
            else
            {
                printerFontArr.Add("No Reply");
            }

            return printerFontArr.ToArray();
        }
        //method for Upload Bitmap Font

        [HttpPost("getPrinterBitmapList")]
        public string[] getPrinterBitmapList(PrinterModel printerModel)
        {
            // The bitmap counterpart uses DF,SB,0 and .dlf fields, with the same "No Reply"
            // sentinel. It is also exposed as a POST action that binds PrinterModel from the body.
            List<string> printerFontArr = new List<string>();

            //check Printer
            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);

            string command = "\x12" + "DF,SB,0";

            string res = SendCommandHelper.SendCommandPrinterAPI(printer, command, true, printerModel.tcpEncryption, 10000);
            if (res != "")
            {
                string[] values = res.Split(',');
                if (values.Length != 0)
                {
                    for (int j = 0; j < values.Length; j++)
                    {
                        if (values[j].Contains(".dlf", StringComparison.OrdinalIgnoreCase))
                        {
                            printerFontArr.Add(values[j].Replace(Convert.ToChar(0x03).ToString(), ""));
                        }
                    }
                }
            }
            else
            {
                printerFontArr.Add("No Reply");
            }

            return printerFontArr.ToArray();
        }

        private void ReadMsg(object sender, Printer.ByteAvailableEventArgs e)
        {
            try
            {
                byte[] byteArray = e.Data;
                // Appends each chunk in the order it is delivered. getBitmapFontName reads and
                // clears the list, and a failure here is only logged.
                list.Add(byteArray);
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(ReadMsg));
            }
        }
        #endregion
    }
}
