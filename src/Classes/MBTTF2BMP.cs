/*
 * Renders TrueType glyphs to monochrome bitmaps and packs them, behind a header built from the
 * font's text metrics, into byte records for downloading the font to a printer.
 * GeneratePWTTFBMPSel stores the target printer in a static field. GetFont reads that field to
 * scale the point size to the printer's dots. The method then sets up an MBTTFDownloadCMD, takes
 * its header, and renders and packs each selected code point in turn. GenerateFontPreview instead
 * saves an antialiased sample BMP. It reuses whichever printer the last download call stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using AIOTV2.Classes.Constants;
using AIOTV2.Models;
using ICSharpCode.SharpZipLib.Zip;
using LiteDB;

namespace AIOTV2.Classes
{
    public class MBTTF2BMP
    {
        /// <summary>
        /// Shared by all calls. It holds a default PrinterModel until GeneratePWTTFBMPSel replaces
        /// it, and GetFont reads it on every call.
        /// </summary>
        private static PrinterModel printer = new PrinterModel();
        private static Font GetFont(string fontname, int pt, bool bold, bool italic)
        {
            // The name is cut at its first dot, so "Arial.ttf" becomes "Arial". The match on
            // ".TTF" ignores case.
            if (fontname.ToUpper().Contains(".TTF"))
            {
                string[] tmp = fontname.Split('.');
                fontname = tmp[0];
            }

            // Zero is Regular; bold and italic flags are OR-ed in.
            FontStyle f = 0;
            if (bold) f |= FontStyle.Bold;
            if (italic) f |= FontStyle.Italic;
            Font font = null;

            // For these series the dots per inch come from the model text. The first match of
            // "203", "305" or "609" wins, and 204 is used otherwise or for any other series. The
            // size is truncated to a whole number of world units: 10 pt gives 10*204/72 = 28.33 →
            // 28, 10*305/72 → 42, or 10*609/72 → 84.
            if (printer.series == SATOPrinterSeries.CL4NXSeries || printer.series == SATOPrinterSeries.CL4NXJSeries || printer.series == SATOPrinterSeries.CL6NXSeries || printer.series == SATOPrinterSeries.CL6NXJSeries || printer.series == SATOPrinterSeries.FX3LXLnSeries || printer.series == SATOPrinterSeries.CT4LXSeries || printer.series == SATOPrinterSeries.HC4LXSeries || printer.series == SATOPrinterSeries.CL4NXPlusSeries || printer.series == SATOPrinterSeries.CT4LXHCSeries || printer.series == SATOPrinterSeries.CL4NXJPlusSeries || printer.series == SATOPrinterSeries.CL6NXJPlusSeries || printer.series == SATOPrinterSeries.CL6NXPlusSeries)
            {
                if (printer.model.Contains("203"))
                {
                    font = new Font(
                                fontname,
                                (int)(pt * 204.0 / 72.0),
                                f,
                                GraphicsUnit.World);
                }
                else if (printer.model.Contains("305"))
                {
                    font = new Font(
                                fontname,
                                (int)(pt * 305.0 / 72.0),
                                f,
                                GraphicsUnit.World);
                }
                else if (printer.model.Contains("609"))
                {
                    font = new Font(
                                fontname,
                                (int)(pt * 609.0 / 72.0),
                                f,
                                GraphicsUnit.World);
                }
                else
                {
                    font = new Font(
                                fontname,
                                (int)(pt * 204.0 / 72.0),
                                f,
                                GraphicsUnit.World);
                }
            }
            else
                font = new Font(
                                fontname,
                                (int)(pt * 204.0 / 72.0),
                                f,
                                GraphicsUnit.World);

            return font;
        }
        /// <summary>
        /// Returns a new glyph bitmap that the caller must dispose. The out size is the source
        /// rectangle's size, and the caller sends it as the glyph's effective size.
        /// </summary>
        private static Bitmap CreateFontBitmap(Font font, Char ch, staticsMBTTFDownload.TEXTMETRIC tm, out Size size)
        {
            // The glyph sits between two spaces. Only index 1, the glyph itself, is measured
            // below.
            string str = " " + ch + " ";
            Bitmap btm = new Bitmap(1000, 1000);
            Graphics g = Graphics.FromImage(btm);
            // Single-bit grid fitting with no smoothing draws only fully on or off pixels. White
            // on black therefore marks the ink for the later 1-bit conversion.
            g.SmoothingMode =
                System.Drawing.Drawing2D.SmoothingMode.None;
            g.TextRenderingHint =
                System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            g.FillRectangle(Brushes.Black, 0, 0, btm.Width, btm.Height);
            g.DrawString(str, font, Brushes.White, 0, 0);

            CharacterRange[] r = { new CharacterRange(1, 1) };
            StringFormat sf = new StringFormat();
            sf.SetMeasurableCharacterRanges(r);
            Region[] reg = g.MeasureCharacterRanges(str, font, new RectangleF(0, 0, 1000, 1000), sf);
            RectangleF cr = reg[0].GetBounds(g);

            int ofs = 0;
            // Italic glyphs get extra width of about a quarter of the cell height for their slant;
            // a tmHeight of 40 gives ofs = 9.
            if (font.Italic) ofs = (int)(tm.tmHeight * 0.24933);
            // Every glyph bitmap has the same cell size, which matches the per-character byte size
            // computed in GeneratePWTTFBMPSel.
            Bitmap mbtm = new Bitmap(tm.tmMaxCharWidth + ofs, tm.tmHeight);
            Graphics gm = Graphics.FromImage(mbtm);
            gm.SmoothingMode =
                System.Drawing.Drawing2D.SmoothingMode.None;
            gm.TextRenderingHint =
                System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            gm.FillRectangle(Brushes.Black, 0, 0, mbtm.Width, mbtm.Height);
            // The source rectangle starts ofs/2 left of the measured glyph and is ofs wider, so
            // slanted overhang on both sides is kept; with ofs 9 it shifts 4 px left and widens by
            // 9.
            RectangleF mCr = new RectangleF(cr.X - (int)(ofs / 2.0), cr.Y, cr.Width + ofs, cr.Height);
            gm.DrawImage(btm, 0, 0, mCr, GraphicsUnit.Pixel);
            size = new Size((int)mCr.Width, (int)mCr.Height);
            g.Dispose();
            gm.Dispose();
            btm.Dispose();
            sf.Dispose();
            foreach (Region region in reg) region.Dispose();

            return mbtm;
        }

        /// <summary>
        /// Unlike the glyph path, this draws antialiased black text on white, because the image is
        /// only viewed. It writes previewFileName + ".bmp", overwriting any earlier file.
        /// </summary>
        private static void CreateFontBitmapPreview(Font font, staticsMBTTFDownload.TEXTMETRIC tm, string previewContent, string previewFileName)
        {
            string str = previewContent;
            Bitmap btm = new Bitmap(1000, 1000);
            Graphics g = Graphics.FromImage(btm);

            string folderBitmap = "";
            // Only the exact name "Font_Preview" goes to the image folder; every other name goes
            // to the font profile preview folder, which is created if absent.
            if (previewFileName == "Font_Preview")
            {
                folderBitmap = FilePathConstant.IMAGE_FILE_PATH;
            }
            else {
                folderBitmap = FilePathConstant.FONT_PROFILE_PREVIEW_PATH;
            }
            if (!Directory.Exists(folderBitmap))
            {
                Directory.CreateDirectory(folderBitmap);
            }

            string fileOutBmp = previewFileName + ".bmp";
            string pathBitmap = Path.Combine(folderBitmap, fileOutBmp);

            g.SmoothingMode =
                System.Drawing.Drawing2D.SmoothingMode.Default;
            g.TextRenderingHint =
                System.Drawing.Text.TextRenderingHint.SystemDefault;
            g.FillRectangle(Brushes.White, 0, 0, btm.Width, btm.Height);
            g.DrawString(str, font, Brushes.Black, 0, 0);

            // The whole string is measured as one range, so cr bounds all of the sample text.
            CharacterRange[] r = { new CharacterRange(0, str.Length) };
            StringFormat sf = new StringFormat();
            sf.SetMeasurableCharacterRanges(r);
            Region[] reg = g.MeasureCharacterRanges(str, font, new RectangleF(0, 0, 1000, 1000), sf);
            RectangleF cr = reg[0].GetBounds(g);

            int ofs = 0;
            if (font.Italic) ofs = (int)(tm.tmHeight * 0.24933);

            // The 500 extra pixels of width and the 300 added to the source width below leave room
            // for a multi-character sample wider than one glyph cell.
            Bitmap mbtm = new Bitmap(tm.tmMaxCharWidth + ofs + 500, tm.tmHeight);
            Graphics gm = Graphics.FromImage(mbtm);

            gm.SmoothingMode =
                SmoothingMode.Default;
            gm.TextRenderingHint =
                System.Drawing.Text.TextRenderingHint.SystemDefault;
            gm.FillRectangle(Brushes.White, 0, 0, mbtm.Width, mbtm.Height);
            RectangleF mCr = new RectangleF(cr.X - (int)(ofs / 2.0), cr.Y, cr.Width + ofs + 300, cr.Height);
            gm.DrawImage(btm, 0, 0, mCr, GraphicsUnit.Pixel);
            Size size = new Size((int)mCr.Width, (int)mCr.Height);

            g.Dispose();
            gm.Dispose();
            btm.Dispose();
            sf.Dispose();
            foreach (Region region in reg) region.Dispose();


            mbtm.Save(pathBitmap);
            mbtm.Dispose();
        }

        /// <summary>
        /// Returns numChar + 1 arrays: index 0 is the header, and index i holds the glyph of
        /// SelectedUnicodes[i-1] in the given order. It also replaces the shared printer, which
        /// later GetFont and GenerateFontPreview calls use.
        /// </summary>
        public static byte[][] GeneratePWTTFBMPSel(string FontName, int SizePt, bool Bold, bool Italic, int StartChar, int EndChar, int DwnFontID, string DwnFontName, string DwnFontStyle, int[] SelectedUnicodes, PrinterModel dPrinter)
        {
            printer = dPrinter;
             Font font = null;
            MBTTFDownloadCMD dwncmd = null;
            byte[][] FontData = null;
            int numChar = SelectedUnicodes.Length;



            font = GetFont(FontName, SizePt, Bold, Italic);
            if (font == null)
            {
                return null;
            }
            dwncmd = new MBTTFDownloadCMD();
            dwncmd.SetFontInfo(DwnFontName, DwnFontStyle, SizePt);
            dwncmd.SetFontID(DwnFontID);
            dwncmd.SetStorageNumber(numChar);
            staticsMBTTFDownload.TEXTMETRIC tm = staticsMBTTFDownload.GetTextMetrics(font);

            int ofs = 0;
            if (Italic) ofs = (int)(tm.tmHeight * 0.24933);
            // Each row is rounded up to whole bytes, then multiplied by the row count: width 30
            // with no italic gives (30+7)/8 = 4 bytes per row, times 40 rows = 160 bytes.
            int charbytesize = (tm.tmMaxCharWidth + ofs + 7) / 8;
            charbytesize *= tm.tmHeight;
            dwncmd.SetCharInfo(tm.tmMaxCharWidth + ofs, tm.tmHeight, charbytesize, StartChar, EndChar);
            dwncmd.SetFontParam(tm.tmWeight, tm.tmAveCharWidth + ofs, tm.tmAscent, 0);
            dwncmd.SetFontFlags(tm.tmItalic, (byte)(tm.tmPitchAndFamily & 0x0f), (byte)(tm.tmPitchAndFamily & 0xf0), tm.tmCharSet);

                // For these MB series the total counts glyph bytes only. Other series add 10 bytes
                // per character, matching the 2-byte code and four 2-byte size fields that
                // GetPWFontData writes before each bitmap.
                if (dPrinter.series.Equals(SATOPrinterSeries.MB200I) || dPrinter.series.Equals(SATOPrinterSeries.MB400I) || dPrinter.series.Equals(SATOPrinterSeries.MB410I))
                {
                    dwncmd.SetTotalSize(numChar * charbytesize);
                }
            else
                dwncmd.SetTotalSize(numChar * (charbytesize + 10));

            FontData = new byte[numChar + 1][];
            FontData[0] = dwncmd.GetPWFontCmdHeader();
            int ic = 1;

            for(int j = 0; j < SelectedUnicodes.Length; j++)
            {
                Size size;
                    // The cast keeps only the low 16 bits, so code points above 0xFFFF do not map
                    // to their own glyph.
                    Bitmap bmp = CreateFontBitmap(font, (char)SelectedUnicodes[j], tm, out size);
                    // The command keeps only the latest effective size, so this must be set before
                    // each GetPWFontData call.
                    dwncmd.SetCharEffectiveSize(size.Width, size.Height, 0, 0);
                    // Swaps the two low bytes: 0x0041 becomes 0x4100. Int2BALE then writes the low
                    // byte first, so the record holds 0x00, 0x41, the original code in big-endian
                    // order.
                    int n_code = (SelectedUnicodes[j] & 0xff) << 8 | ((SelectedUnicodes[j] >> 8)) & 0xff;
                    FontData[ic] = dwncmd.GetPWFontData(n_code, bmp);
                    bmp.Dispose();
                    ic++;
            }

            font.Dispose();
            return FontData;
        }

        /// <summary>
        /// The default arguments write the ABCabc123 sample to the image folder. Scaling depends on
        /// whichever printer the shared field holds.
        /// </summary>
        public static void GenerateFontPreview(string FontName, int SizePt, bool Bold, bool Italic, string previewContent= "ABCabc123", string previewFileName = "Font_Preview")
        {
            Font font = GetFont(FontName, SizePt, Bold, Italic);
            staticsMBTTFDownload.TEXTMETRIC tm = staticsMBTTFDownload.GetTextMetrics(font);
            CreateFontBitmapPreview(font, tm, previewContent, previewFileName);
            font.Dispose();
        }
    }

        /// <summary>
        /// A mutable builder: the setters store font and glyph parameters, and the Get methods
        /// serialize them. Int2BA and Long2BA write big-endian 16- and 32-bit values, while
        /// Int2BALE writes little-endian.
        /// </summary>
        class MBTTFDownloadCMD
        {
            int FontID;
            int Fontsize;
            string Fontname, Fontstyle;
            int Charwidth, Charheight, CharByteSize;
            int StorageNum, TopAddr, TotalSize;
            int StartCode, EndCode;
            int FontWeight, FontAvgCharWidth, FontAscent, FontVerticalFlag;
            byte FontItalic, FontCharPitch, FontFamily, FontCharSet;
            int OffsetL, OffsetT, Hsize, Vsize;

            public void SetFontID(int id)
            {
                FontID = id;
            }
            public void SetFontInfo(string fontname, string fontstyle, int fontsize)
            {
                // Pads short names with NUL characters to 32 and the style to 12, giving
                // fixed-width header fields; longer text is not cut here.
                Fontname = fontname.PadRight(32, '\0');
                Fontstyle = fontstyle.PadRight(12, '\0');
                Fontsize = fontsize;
            }
            public void SetCharInfo(int charwidth, int charheight, int charbytesize, int startcode, int endcode)
            {
                Charwidth = charwidth;
                Charheight = charheight;
                CharByteSize = charbytesize;
                StartCode = startcode;
                EndCode = endcode;
            }
            public void SetTotalSize(int value)
            {
                TotalSize = value;
            }
            public void SetStorageNumber(int idx)
            {
                StorageNum = idx;
                // The top address is reset to zero here; GetPWFontCmdHeader later sets it to the
                // header length.
                TopAddr = 0;
            }
            public void SetFontParam(int fontweight, int avgcharwidth, int fontascent, int VerticalFlag)
            {
                FontWeight = fontweight;
                FontAvgCharWidth = avgcharwidth;
                FontAscent = fontascent;
                FontVerticalFlag = VerticalFlag;
            }
            public void SetFontFlags(byte isItalic, byte charpitch, byte fontfamily, byte charset)
            {
                FontItalic = isItalic;
                FontCharPitch = charpitch;
                FontFamily = fontfamily;
                FontCharSet = charset;
            }
            /// <summary>
            /// The layout is the leading command bytes, the ID as at least two ASCII digits, two
            /// zero bytes, the name, style and size fields, the sizes and counts, the flags and
            /// metrics, the code range, 12 zero bytes, and the closing bytes.
            /// </summary>
            public byte[] GetFontCmdHeader()
            {
                List<byte> rs = new List<byte>();
                byte[] cm_fontdownload = { 0x02, 0x1b, 0x41, 0x1b, 0x46, 0x44 }; //start font download
                byte[] cm_end = { 0x1b, 0x5a, 0x03 };
                rs.AddRange(cm_fontdownload);
                rs.AddRange(Str2BA(FontID.ToString("D2")));
                rs.AddRange(new byte[] { 0, 0 });
                rs.AddRange(Str2BA(Fontname));
                rs.AddRange(Str2BA(Fontstyle));
                rs.AddRange(Str2BA(Fontsize.ToString().PadRight(4, '\0')));
                rs.AddRange(Int2BA(Charwidth));
                rs.AddRange(Int2BA(Charheight));
                rs.AddRange(Long2BA(CharByteSize));
                rs.AddRange(Long2BA(StorageNum));
                rs.AddRange(Long2BA(TopAddr));
                rs.AddRange(Long2BA(TotalSize));
                rs.AddRange(Int2BA(FontVerticalFlag));
                rs.Add(FontCharPitch);
                rs.Add(FontFamily);
                rs.Add(FontCharSet);
                rs.Add(FontItalic);
                rs.AddRange(Int2BA(FontWeight));
                rs.AddRange(Int2BA(FontAvgCharWidth));
                rs.AddRange(Int2BA(FontAscent));
                rs.AddRange(Int2BA(StartCode));
                rs.AddRange(Int2BA(EndCode));
                rs.AddRange(new byte[12]);
                rs.AddRange(cm_end);
                return rs.ToArray();
            }
            /// <summary>
            /// For a one- or two-digit ID and a size of up to four digits, the header is exactly 76
            /// bytes. That is 6 bytes of bank, region, ID and spare, 32 of name, 12 of style, 4 of
            /// size, 2 each for width and height, 4 each for the four 32-bit fields, and 2 for the
            /// vertical flag.
            /// </summary>
            public byte[] GetPWFontCmdHeader()
            {
                List<byte> rs = new List<byte>();
                rs.AddRange(Str2BA("\0")); //bank number : Flash
                rs.AddRange(Str2BA("\x01")); //UserRegion: 1
                
                string id = FontID.ToString().PadLeft(2, '0');
                
                // Each digit becomes a byte holding its numeric value, not its ASCII code: ID 7 →
                // "07" → bytes 0, 7.
                foreach (var c in id)
                {
                    rs.AddRange(new byte[] { BitConverter.GetBytes((int)Char.GetNumericValue(c))[0] });
                }

                rs.AddRange(Str2BA("\0"));
                rs.AddRange(Str2BA("\0")); //unused

                string fontname = Fontname;
                if (fontname.Length < 32)
                    fontname = fontname.PadRight(32, '\0');
                else
                    fontname = fontname.Substring(0, 32);
                rs.AddRange(Str2BA(fontname));

                // The style field is always the fixed text, whatever was passed to SetFontInfo.
                string fontstyle = "Normal";
                fontstyle = fontstyle.PadRight(12, '\0');
                rs.AddRange(Str2BA(fontstyle));
                rs.AddRange(Str2BA(Fontsize.ToString().PadRight(4, '\0')));//fontsize
                rs.AddRange(Int2BA(Charwidth)); 
                rs.AddRange(Int2BA(Charheight)); 
                rs.AddRange(Long2BA(CharByteSize)); 
                rs.AddRange(Long2BA(StorageNum)); 
                // Glyph data starts right after the 76-byte header, so the top address and the
                // total size both include it.
                TopAddr = 76; 
                
                rs.AddRange(Long2BA(TopAddr)); 
                
                rs.AddRange(Long2BA(TotalSize + 76)); 
                rs.AddRange(Int2BA(FontVerticalFlag)); 
                return rs.ToArray();
            }
            public void SetCharEffectiveSize(int width, int height, int leftoffset, int topoffset)
            {
                Hsize = width;
                Vsize = height;
                OffsetL = leftoffset;
                OffsetT = topoffset;
            }
            /// <summary>
            /// Each record is wrapped in a single leading and trailing byte. In between come the
            /// code, left offset, width, top offset and height, each as a 16-bit big-endian value,
            /// then the packed bitmap.
            /// </summary>
            public byte[] GetFontData(int code, Bitmap bmp)
            {
                List<byte> rs = new List<byte>();
                rs.Add(0x02);
                rs.AddRange(Int2BA(code));
                rs.AddRange(Int2BA(OffsetL));
                rs.AddRange(Int2BA(Hsize));
                rs.AddRange(Int2BA(OffsetT));
                rs.AddRange(Int2BA(Vsize));
                rs.AddRange(staticsMBTTFDownload.BitmapTo1BppData(bmp));
                rs.Add(0x03);
                return rs.ToArray();
            }
            /// <summary>
            /// Same as GetFontData but without the wrapping bytes and with the code in
            /// little-endian order, giving 10 bytes before the bitmap.
            /// </summary>
            public byte[] GetPWFontData(int code, Bitmap bmp)
            {
                List<byte> rs = new List<byte>();
                rs.AddRange(Int2BALE(code));
                rs.AddRange(Int2BA(OffsetL));
                rs.AddRange(Int2BA(Hsize));
                rs.AddRange(Int2BA(OffsetT));
                rs.AddRange(Int2BA(Vsize));
                rs.AddRange(staticsMBTTFDownload.BitmapTo1BppData(bmp));
                return rs.ToArray();
            }
            /// <summary>
            /// ASCII gives one byte per character, which the fixed-width name and style fields rely
            /// on.
            /// </summary>
            byte[] Str2BA(string str)
            {
                return System.Text.Encoding.ASCII.GetBytes(str);
            }

            byte[] Int2BA(int value)
            {
                // Only the low 16 bits are kept: 300 → 0x01, 0x2C, and 70000 would lose its top
                // bits.
                return new byte[] { (byte)((value >> 8) & 0xff), (byte)(value & 0xff) };

            }
            byte[] Int2BALE(int value)
            {
                return new byte[] {(byte)(value & 0xff), (byte)((value >> 8) & 0xff) };

            }

            byte[] Long2BA(int value)
            {
                // Most significant byte first: 160 → 0x00, 0x00, 0x00, 0xA0.
                return new byte[] { (byte)((value >> (3 * 8)) & 0xff), (byte)((value >> (2 * 8)) & 0xff), (byte)((value >> 8) & 0xff), (byte)(value & 0xff) };

            }

        }
    }
