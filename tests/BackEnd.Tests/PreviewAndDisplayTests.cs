/*
 * Drives the label preview, display-file and configuration-list routes against a StandInPrinter
 * that each test starts on a free port and disposes afterwards. Model builds the printer
 * description every request sends, pointing at that printer unless another address and port are
 * given. Previews come back as base64 image data URLs, which Ink decodes and measures.
 * exportPreviewAsImage is sent no image and saves the preview that the getPreviewImage call before
 * it produced, so the two calls must stay in that order.
 */
using System.Drawing;
using Newtonsoft.Json.Linq;
using PrinterStandIn;

namespace BackEnd.Tests
{
    /// <summary>Label preview, the printer's display files and its configuration list.</summary>
    [Collection("host")]
    public sealed class PreviewAndDisplayTests : IDisposable
    {
        /// <summary>
        /// An SBPL job written with bracketed [ESC] markers instead of escape bytes.
        /// </summary>
        private const string Label = "[ESC]A[ESC]H0100[ESC]V0100[ESC]XMHELLO LABEL[ESC]Q1[ESC]Z";
        private readonly BackEndHost _host;
        /// <summary>
        /// Port 0 lets the printer take a free port, which is read back through _printer.Port after
        /// Start.
        /// </summary>
        private readonly StandInPrinter _printer = new StandInPrinter(new StandInPrinter.Options { Port = 0 });

        public PreviewAndDisplayTests(BackEndHost host)
        {
            _host = host;
            _printer.Start();
        }

        public void Dispose() => _printer.Dispose();

        /// <summary>
        /// The model name is the series without " Series" plus " 203dpi", so "CL4NX Series" gives
        /// "CL4NX 203dpi"; the port defaults to this test's printer.
        /// </summary>
        private object Model(string series, string address = "127.0.0.1", int? port = null) => new
        {
            printername = "P", model = series.Replace(" Series", "") + " 203dpi", series, deviceinterface = "TCPIP",
            ipaddress = address, portno = (port ?? _printer.Port).ToString(), SBPLProtocol = "0",
        };

        /// <summary>
        /// The share of dark pixels in the preview, which the drawn text makes more than none; the
        /// label's bottom edge must be there too, so a preview cut short fails.
        /// </summary>
        private static double Ink(string dataUrl)
        {
            // Everything after the first comma is the base64 payload of the data URL.
            using var image = new Bitmap(new MemoryStream(Convert.FromBase64String(dataUrl.Substring(dataUrl.IndexOf(',') + 1))));
            // The bottom-centre pixel must be dark, so a preview whose lower edge is missing fails
            // here before any counting.
            Assert.True(image.GetPixel(image.Width / 2, image.Height - 1).GetBrightness() < 0.5f);
            int dark = 0;
            // Every second row and column is sampled, a quarter of the pixels, hence the divisor
            // of width times height over four; an 800 by 400 image samples 80,000 pixels, and 800
            // dark ones give 0.01.
            for (int y = 0; y < image.Height; y += 2)
            {
                for (int x = 0; x < image.Width; x += 2)
                {
                    Color c = image.GetPixel(x, y);
                    // Transparent pixels are not counted, whatever their colour.
                    if (c.A > 0 && c.GetBrightness() < 0.5f) dark++;
                }
            }
            return dark / (image.Width * image.Height / 4.0);
        }

        [Theory]
        [InlineData("CL4NX Series")]
        [InlineData("CL4-SXR Series")]
        public async Task GetPreviewImage_answers_the_printers_preview_and_exportPreviewAsImage_saves_it(string series)
        {
            JToken preview = await _host.PostJson("api/SBPLPreview/getPreviewImage", new { PrinterModel = Model(series), command = Label });
            Assert.Equal("GEN000", (string)preview.Get("responseCode"));
            // A share between 0.001 and 0.5 means some ink was drawn but the image is not mostly
            // dark.
            Assert.InRange(Ink((string)preview.Get("responseMessage")), 0.001, 0.5);

            string exported = Path.Combine(BackEndHost.Home, "Documents", "preview.jpg");
            JToken export = await _host.PostJson("api/SBPLPreview/exportPreviewAsImage", new { filePath = exported, fileExtension = "jpg" });
            Assert.Equal("GEN000", (string)export.Get("responseCode"));
            using var saved = new Bitmap(exported);
            // The exported image is 832 pixels wide for both series.
            Assert.Equal(832, saved.Width);
        }

        [Fact]
        public async Task GetPreviewImage_refuses_a_printer_that_is_printing()
        {
            // With one job queued, the preview is refused with GEN007 instead of being drawn.
            _printer.Queued = 1;
            JToken busy = await _host.PostJson("api/SBPLPreview/getPreviewImage", new { PrinterModel = Model("CL4NX Series"), command = Label });
            Assert.Equal("GEN007", (string)busy.Get("responseCode"));
        }

        [Fact]
        public async Task Display_files_download_show_and_delete()
        {
            JToken before = await _host.PostJson("api/PrinterConfig/GetPrinterDisplayCustomization", Model("CL4NX Series"));
            // Before any download the first image row reports M1079; after one it reports M1078.
            Assert.Equal("M1079", (string)before.Get("images")[0].Get("Downloaded"));

            string png = Convert.ToBase64String(File.ReadAllBytes(WriteSplash()));
            // The download names row 1 and the delete below empties the folder through row 0;
            // isOverride false makes a second download of the same image answer M1588.
            JToken downloaded = await _host.PostJson("api/PrinterConfig/DownloadForImage", new { row = 1, fileContent = png, printerModel = Model("CL4NX Series"), isOverride = false });
            Assert.True((bool)downloaded.Get("isSuccess"));
            // The file lands in the printer's CA/8 folder.
            Assert.Single(_printer.Files["CA/8"]);

            JToken after = await _host.PostJson("api/PrinterConfig/GetPrinterDisplayCustomization", Model("CL4NX Series"));
            Assert.Equal("M1078", (string)after.Get("images")[0].Get("Downloaded"));
            JToken again = await _host.PostJson("api/PrinterConfig/DownloadForImage", new { row = 1, fileContent = png, printerModel = Model("CL4NX Series"), isOverride = false });
            Assert.Equal("M1588", (string)again.Get("message"));

            HttpResponseMessage deleted = await _host.Send(HttpMethod.Post, "api/PrinterConfig/DeletePrinterDisplayCustomization", new { printerModel = Model("CL4NX Series"), row = 0, isDeleteAll = false });
            Assert.Equal(200, (int)deleted.StatusCode);
            Assert.Empty(_printer.Files["CA/8"]);
            // The left-hand S84 model's seventh file is its own paper video.
            _printer.Files["CA/9"] = new Dictionary<string, byte[]> { ["S84NX_LH_replacePaper.webm"] = new byte[1] };
            // The left-hand model keeps its files in CA/9 rather than CA/8.
            HttpResponseMessage leftHand = await _host.Send(HttpMethod.Post, "api/PrinterConfig/DeletePrinterDisplayCustomization", new { printerModel = Model("S84-ex LH Series"), row = 6, isDeleteAll = false });
            Assert.Equal(200, (int)leftHand.StatusCode);
            Assert.Empty(_printer.Files["CA/9"]);
            // Delete-all with no file list is answered with status 500.
            HttpResponseMessage noList = await _host.Send(HttpMethod.Post, "api/PrinterConfig/DeletePrinterDisplayCustomization", new { printerModel = Model("CL4NX Series"), isDeleteAll = true });
            Assert.Equal(500, (int)noList.StatusCode);
        }

        private static string WriteSplash()
        {
            string path = Path.Combine(BackEndHost.Home, "Documents", "splash.png");
            // A blank 32 by 32 PNG is enough for the download route.
            using var image = new Bitmap(32, 32);
            image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
            return path;
        }

        [Fact]
        public async Task GetNexusConfigList_reads_the_printers_list_and_names_the_next_free_number()
        {
            using var nexus = new StandInPrinter(new StandInPrinter.Options { Port = 0, Address = "127.0.0.2", Https = true, Model = "EP18-CXP" });
            nexus.Start();
            // One entry numbered 001 is added; the answer names 002 as the next free number and
            // lists two entries.
            nexus.ConfigList.Add("001 Warehouse");
            // Waits 200 ms before the request.
            await Task.Delay(200);
            JToken list = await _host.PostJson("api/PrinterConfig/GetNexusConfigList", new { PrinterModel = Model("EP18-CXP Series", "127.0.0.2", nexus.Port) });
            Assert.Equal("002", (string)list.Get("responseMessage"));
            Assert.Equal(2, list.Get("responseObj").Get("ConfigList").Count());
        }
    }
}
