/*
 * Drives the UploadFont and UploadGraphics endpoints of the BackEndHost fixture and checks what
 * reaches a per-test StandInPrinter: its Files map keyed by folders such as "SB/0" and "SB/1", its
 * Graphics map keyed by a number, a kind and an id, and its Jobs. Fonts come from DejaVuSans.ttf
 * under the host's .fonts folder, while images are drawn here with System.Drawing and saved as PNG
 * under Documents. Previews come back as PNG data URLs that DataUrlImage decodes, so single pixels
 * can be checked. The upload tests go through upload, list, test print and delete in that order,
 * since each step reads the printer state the last one left.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using Newtonsoft.Json.Linq;
using PrinterStandIn;

namespace BackEnd.Tests
{
    /// <summary>Fonts, graphics, label preview and display files, against the stand-in printer.</summary>
    [Collection("host")]
    public sealed class GraphicsTests : IDisposable
    {
        /// <summary>
        /// The system font list has to report exactly this path for the first test to pass.
        /// </summary>
        private static readonly string FontPath = Path.Combine(BackEndHost.Home, ".fonts", "DejaVuSans.ttf");
        private readonly BackEndHost _host;
        /// <summary>
        /// Port 0 leaves the choice of port to the system; Model() reads the real one from
        /// _printer.Port.
        /// </summary>
        private readonly StandInPrinter _printer = new StandInPrinter(new StandInPrinter.Options { Port = 0 });

        public GraphicsTests(BackEndHost host)
        {
            _host = host;
            _printer.Start();
        }

        public void Dispose() => _printer.Dispose();

        /// <summary>
        /// Series and model can be overridden; printername is set to the model name, and
        /// SBPLProtocol is sent as the string "0".
        /// </summary>
        private object Model(string series = "CL4NX Series", string model = "CL4NX 203dpi") => new
        {
            printername = model, model, series, deviceinterface = "TCPIP", ipaddress = "127.0.0.1", portno = _printer.Port.ToString(), SBPLProtocol = "0",
        };

        /// <summary>A black ellipse on white, with a grey band down the right edge.</summary>
        private static string WriteImage(string name, int width = 64)
        {
            string path = Path.Combine(BackEndHost.Home, "Documents", name);
            // The height is fixed at 48, and only the width varies, so the wide test can exceed a
            // row limit.
            using var image = new Bitmap(width, 48);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.Clear(Color.White);
                g.FillEllipse(Brushes.Black, 8, 8, 40, 30);
                // The band covers the last 12 columns, x from width - 12; for width 64 that is
                // columns 52 to 63, the ones the dithering test reads.
                g.FillRectangle(Brushes.Gray, width - 12, 0, 12, 48);
            }
            // Saved to disk because the preview and upload endpoints take a path.
            image.Save(path, ImageFormat.Png);
            return path;
        }

        private static Bitmap DataUrlImage(string dataUrl)
        {
            // The prefix is checked first, then its 22 characters are cut off and the rest is
            // decoded from base64.
            Assert.StartsWith("data:image/png;base64,", dataUrl);
            // The MemoryStream stays open because a Bitmap reads from its stream for as long as it
            // lives.
            return new Bitmap(new MemoryStream(Convert.FromBase64String(dataUrl.Substring("data:image/png;base64,".Length))));
        }

        [Fact]
        public async Task System_fonts_are_listed_read_and_their_glyphs_and_preview_drawn()
        {
            JToken fonts = await _host.GetJson("api/UploadFont/GetSystemFontList");
            // Get is the lookup these tests use on JSON tokens; the list must contain an entry
            // whose FontPath equals FontPath.
            Assert.Contains(fonts.Get("TTF_systemFontList"), f => (string)f.Get("FontPath") == FontPath);

            string bytes = (string)await _host.PostJson("api/UploadFont/GetFontByteArray", new { FontPath });
            Assert.Equal(File.ReadAllBytes(FontPath), Convert.FromBase64String(bytes));
            // A file that is not a font gives an empty byte array rather than an error.
            Assert.Empty(Convert.FromBase64String((string)await _host.PostJson("api/UploadFont/GetFontByteArray", new { FontPath = "/etc/hostname" })));

            JToken glyphs = await _host.PostJson("api/UploadFont/GetFontGlyph", new { FontName = "DejaVu Sans" });
            // The Unicode field is compared as an int, so 'A' stands for 65.
            Assert.Contains(glyphs, g => (int)g.Get("Unicode") == 'A' && (string)g.Get("Glyph") == "A");

            JToken preview = await _host.PostJson("api/UploadFont/LoadFontPreview", new { FontFamilyName = "DejaVu Sans", FontSize = 12 });
            using Bitmap image = DataUrlImage((string)preview.Get("responseMessage"));
            Assert.True(image.Width > 0);
        }

        [Fact]
        public async Task TrueType_and_bitmap_fonts_upload_list_print_and_delete()
        {
            // An empty AttachedFont leaves SystemFont as the only font source.
            var ttf = new { PrinterModel = Model(), FontDirectory = "default", SystemFont = new { FontPath }, AttachedFont = new { } };
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadFont/UploadTTFFont", ttf)).Get("responseCode"));
            // The TrueType font lands in folder SB/1 under its own file name.
            Assert.True(_printer.Files["SB/1"].ContainsKey("DejaVuSans.ttf"));
            // Uploading the same font a second time gives FTU001 instead of GEN000.
            Assert.Equal("FTU001", (string)(await _host.PostJson("api/UploadFont/UploadTTFFont", ttf)).Get("responseCode"));

            // Bitmap font 5 covering code points 65 and 66, that is 'A' and 'B'.
            var bitmap = new { PrinterModel = Model(), BitmapFontId = 5, BitmapFontName = "DejaVu", BitmapFontStyle = "Normal", FontFamilyName = "DejaVu Sans", FontSize = 10, StartIndex = 65, EndIndex = 66, SelectedUnicodes = new[] { 65, 66 } };
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadFont/UploadBitmapFont", bitmap)).Get("responseCode"));
            // The id is padded to four digits in the file name: 5 gives sbpl0005.DLF.
            Assert.Equal(new[] { "sbpl0005.DLF" }, (await _host.PostJson("api/UploadFont/getPrinterBitmapList", Model())).Select(f => (string)f));

            JToken list = await _host.PostJson("api/UploadFont/GetPrinterFontList", new { PrinterModel = Model() });
            // The printer list holds both kinds: the TrueType file with IsFullCharacters set, and
            // the bitmap font under the two-digit FontID "05".
            Assert.Contains(list.Get("result")["printerFontList"], f => (string)f.Get("FontName") == "DejaVuSans.ttf" && (bool)f.Get("IsFullCharacters"));
            Assert.Contains(list.Get("result")["printerFontList"], f => (string)f.Get("FontID") == "05" && ((string)f.Get("FontName")).StartsWith("DejaVu"));

            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadFont/FontTestPrint", new { PrinterModel = Model(), FontName = "DejaVuSans.ttf", TestPrintType = "ttf" })).Get("responseCode"));
            Assert.Contains("\u001bRH0,DejaVuSans.ttf,0,50,50,The quick brown fox", _printer.Jobs.Last());

            var one = new { PrinterModel = Model(), PrinterFont = new { FontName = "DejaVuSans.ttf", IsFullCharacters = true } };
            // Deleting one named font empties SB/1 again.
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadFont/DeleteFont", one)).Get("responseCode"));
            Assert.Empty(_printer.Files["SB/1"]);
            // A request with no PrinterFont removes the remaining fonts, and SB/0 is empty
            // afterwards as well.
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadFont/DeleteFont", new { PrinterModel = Model() })).Get("responseCode"));
            Assert.Empty(_printer.Files["SB/0"]);
        }

        [Fact]
        public async Task GetPreviewImage_dithers_the_image_for_each_graphic_type()
        {
            string image = WriteImage("preview.png");
            foreach (string type in new[] { "BMP", "SATOGraphic" })
            {
                // Dither mode 7 is used for both graphic types.
                JToken preview = await _host.PostJson("api/UploadGraphics/GetPreviewImage", new { GraphicPath = image, GraphicType = type, DitherMode = 7 });
                Assert.Equal("GEN000", (string)preview.Get("responseCode"));
                using Bitmap bitmap = DataUrlImage((string)preview.Get("responseMessage"));
                Assert.Equal(64, bitmap.Width);
                // Pixel index i maps to column i % 64 and row i / 64; for example i = 65 is (1,
                // 1).
                var pixels = Enumerable.Range(0, 64 * 48).Select(i => bitmap.GetPixel(i % 64, i / 64).ToArgb()).ToList();
                Assert.All(pixels, p => Assert.True(p == Color.Black.ToArgb() || p == Color.White.ToArgb()));
                // The grey band must come out as a mix of black and white; a single colour there
                // would mean the grey was thresholded rather than dithered.
                var grey = Enumerable.Range(0, 12 * 48).Select(i => bitmap.GetPixel(52 + i % 12, i / 12).ToArgb()).Distinct();
                Assert.Equal(2, grey.Count());
            }

            // A SATOGraphic wider than 156 bytes a row is refused.
            JToken wide = await _host.PostJson("api/UploadGraphics/GetPreviewImage", new { GraphicPath = WriteImage("wide.png", 1300), GraphicType = "SATOGraphic", DitherMode = 7 });
            Assert.Equal("FMF001", (string)wide.Get("responseCode"));
        }

        [Fact]
        public async Task GetPreviewImage_error_diffusion_keeps_the_grey_level_of_the_image()
        {
            string path = Path.Combine(BackEndHost.Home, "Documents", "dark-grey.png");
            using (var image = new Bitmap(64, 48))
            {
                // A uniform grey of level 64 in each channel.
                using (Graphics g = Graphics.FromImage(image)) g.Clear(Color.FromArgb(64, 64, 64));
                image.Save(path, ImageFormat.Png);
            }
            // Floyd-Steinberg, Burkes, Stucki, Jarvis-Judice-Ninke, Sierra and Stevenson-Arce: the
            // share of white pixels stays near 64 of 255.
            foreach (int mode in new[] { 0, 2, 3, 4, 5, 6 })
            {
                JToken preview = await _host.PostJson("api/UploadGraphics/GetPreviewImage", new { GraphicPath = path, GraphicType = "BMP", DitherMode = mode });
                using Bitmap bitmap = DataUrlImage((string)preview.Get("responseMessage"));
                int white = Enumerable.Range(0, 64 * 48).Count(i => bitmap.GetPixel(i % 64, i / 64).ToArgb() == Color.White.ToArgb());
                // The white share is scaled to 0..255 over 64 * 48 = 3072 pixels; the range 56 to
                // 72 allows about 675 to 867 white pixels.
                Assert.InRange(white * 255.0 / (64 * 48), 56, 72);
            }
        }

        [Fact]
        public async Task Graphics_of_each_type_upload_list_print_and_delete()
        {
            string image = WriteImage("logo.png");
            // One upload for each of the four graphic types, with ids 1 to 4, all into the same
            // memory slot.
            foreach (var (type, id) in new[] { ("SATOGraphic", "1"), ("BMP", "2"), ("PCX", "3"), ("Logo", "4") })
            {
                var upload = new { PrinterModel = Model(), PrinterGraphics = new { GraphicID = id, GraphicName = "logo.png", GraphicType = type, MemorySlot = "Internal Flash (CC1)", GraphicPath = image, DitherMode = 0 } };
                JToken response = await _host.PostJson("api/UploadGraphics/UploadGraphics", upload);
                Assert.Equal("GEN000", (string)response.Get("responseCode"));
            }
            // The printer stores the uploads after the replies have been sent, so the test waits
            // before reading them.
            await Task.Delay(300);
            byte[] raster = _printer.Graphics[(1, "GRA", "1")];
            // The SATOGraphic raster is stored under kind "GRA": 64 pixels pack into 8 bytes a
            // row, and 48 rows give 384 bytes.
            Assert.Equal(8 * 6 * 8, raster.Length);
            // Latin1 maps each byte to one character, so the "BM" signature of a BMP file can be
            // read as text.
            Assert.StartsWith("BM", Encoding.Latin1.GetString(_printer.Graphics[(1, "BMP", "2")]));
            // A PCX file begins with the byte 0x0A.
            Assert.Equal(0x0A, _printer.Graphics[(1, "PCX", "3")][0]);
            // The Logo type is stored as a file in SB/0 rather than in Graphics, named from id 4
            // padded to four digits.
            Assert.True(_printer.Files["SB/0"].ContainsKey("sbpl0004.DLF"));

            JToken list = await _host.PostJson("api/UploadGraphics/GetPrinterGraphicsList", new { PrinterModel = Model(), param5 = false });
            var listed = list.Get("data")["printerGraphicsList"].Select(g => ((string)g.Get("GraphicType"), (string)g.Get("GraphicID"))).ToList();
            // The list comes back in upload order, with each type paired with its id.
            Assert.Equal(new[] { ("SATOGraphic", "1"), ("BMP", "2"), ("PCX", "3"), ("Logo", "4") }, listed);

            var printed = new { PrinterModel = Model(), PrinterGraphics = new { GraphicID = "2", GraphicType = "BMP", MemorySlot = "Internal Flash (CC1)" } };
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadGraphics/GraphicsTestPrint", printed)).Get("responseCode"));
            // The test print job refers to the graphic by the name GC002, built from its id 2.
            Assert.Contains("GC002", _printer.Jobs.Last());

            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadGraphics/DeleteGraphics", printed)).Get("responseCode"));
            await Task.Delay(300);
            Assert.False(_printer.Graphics.ContainsKey((1, "BMP", "2")));
            // A request with no PrinterGraphics removes every remaining graphic and the logo file.
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UploadGraphics/DeleteGraphics", new { PrinterModel = Model() })).Get("responseCode"));
            await Task.Delay(300);
            Assert.Empty(_printer.Graphics);
            Assert.Empty(_printer.Files["SB/0"]);
        }
    }
}
