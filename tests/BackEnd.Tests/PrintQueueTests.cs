/*
 * Checks the print-queue routes against queue folders under the host's PrintQueues directory,
 * where each folder is one queue and its driver file holds the driver name. AddQueue creates such
 * a folder, and documents the backend submits appear in it as further files.
 */
namespace BackEnd.Tests
{
    [Collection("host")]
    public class PrintQueueTests
    {
        private readonly BackEndHost _host;
        private readonly string _queues = Path.Combine(BackEndHost.Home, "PrintQueues");

        public PrintQueueTests(BackEndHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Returns the queue folder so a test can count the documents written into it.
        /// </summary>
        private string AddQueue(string name, string driver)
        {
            string dir = Path.Combine(_queues, name);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "driver"), driver);
            return dir;
        }

        [Fact]
        public async Task GetPrinterDriverList_keeps_the_makers_queues()
        {
            AddQueue("CL4NX-203", "SATO CL4NX 203dpi");
            AddQueue("Office", "Generic PostScript");

            var response = await _host.PostJson("api/Common/GetPrinterDriverList");
            var drivers = response["driverList"];
            // A kept queue's display name is its folder name followed by the driver name in
            // brackets.
            Assert.Contains(drivers, d => (string)d["deviceID"] == "CL4NX-203" && (string)d["displayName"] == "CL4NX-203 (SATO CL4NX 203dpi)");
            // The queue with the generic driver is left out.
            Assert.DoesNotContain(drivers, d => (string)d["deviceID"] == "Office");
        }

        [Fact]
        public async Task SendSBPLToPrinterDriver_writes_each_copy_into_the_queue()
        {
            string dir = AddQueue("Label", "SATO Label");
            byte[] job = { 0x1B, (byte)'A', 0x1B, (byte)'Q', (byte)'1', 0x1B, (byte)'Z' };
            // quantity 2 with the interval box ticked asks for the job twice with an interval of
            // 10.
            var request = new { selectedPrinter = "Label", fileName = "job.txt", base64 = Convert.ToBase64String(job), quantity = 2, interval = 10, intervalChecked = true };

            var response = await _host.PostJson("api/Common/SendSBPLToPrinterDriver", request);
            Assert.Equal("GEN000", (string)response["responseCode"]);
            // The driver file is skipped so only submitted documents are counted; each must hold
            // the job bytes unchanged.
            string[] documents = Directory.GetFiles(dir).Where(f => Path.GetFileName(f) != "driver").ToArray();
            Assert.Equal(2, documents.Length);
            Assert.All(documents, d => Assert.Equal(job, File.ReadAllBytes(d)));

            // An unknown queue writes nothing, and the job still answers as it always does.
            var unknown = await _host.PostJson("api/Common/SendSBPLToPrinterDriver", new { selectedPrinter = "Nowhere", fileName = "job.txt", base64 = request.base64, quantity = 1 });
            Assert.Equal("GEN000", (string)unknown["responseCode"]);
            // No folder is created for the unknown queue.
            Assert.False(Directory.Exists(Path.Combine(_queues, "Nowhere")));
        }
    }
}
