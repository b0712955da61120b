/*
 * Exercises the BuildCommandController endpoints over HTTP through the shared BackEndHost fixture.
 * Model() describes a TCPIP printer on loopback at the port of this test's StandInPrinter, so the
 * controller's traffic reaches a listener whose Jobs and Packages lists the assertions then read.
 * Package files are first written into the host's Documents folder, because several endpoints take
 * a file path rather than the bytes. The task-hub tests join a SignalR group before posting, so
 * progress and failure messages for that task are already being collected when the upload starts.
 */
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PrinterStandIn;

namespace BackEnd.Tests
{
    /// <summary>Command and firmware jobs of BuildCommandController, against the stand-in printer.</summary>
    [Collection("host")]
    public sealed class FirmwareTests : IDisposable
    {
        /// <summary>
        /// The collection fixture, shared with every class in the "host" collection; xUnit runs the
        /// tests of that collection one after another.
        /// </summary>
        private readonly BackEndHost _host;
        /// <summary>
        /// Port 0 leaves the choice of port to the system; Model() reads the real one back from
        /// _printer.Port.
        /// </summary>
        private readonly StandInPrinter _printer = new StandInPrinter(new StandInPrinter.Options { Port = 0 });

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own printer, started
        /// here and stopped in Dispose.
        /// </summary>
        public FirmwareTests(BackEndHost host)
        {
            _host = host;
            _printer.Start();
        }

        /// <summary>
        /// Also called early by the unreachable-printer test, so in that test it runs a second time
        /// when xUnit disposes the class.
        /// </summary>
        public void Dispose() => _printer.Dispose();

        /// <summary>
        /// Serialised as JSON into each request; portno is sent as a string, and the loopback
        /// address points the controller at this test's printer.
        /// </summary>
        private object Model() => new { printername = "CL4NX 203dpi", model = "CL4NX 203dpi", series = "CL4NX Series", deviceinterface = "TCPIP", ipaddress = "127.0.0.1", portno = _printer.Port.ToString() };

        private static string WritePackage(string name, string content)
        {
            // Files with the same name are overwritten, and the returned full path is what the
            // controller opens, since the host and the tests share one file system.
            string path = Path.Combine(BackEndHost.Home, "Documents", name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public async Task SendQueryCommand_queries_with_text_and_sends_a_file()
        {
            // With param1 "query" the command text is sent and the printer's reply comes back in
            // responseMessage, written with the same bracketed control-code names.
            JToken query = await _host.PostJson("api/BuildCommand/SendQueryCommand", new { PrinterModel = Model(), command = "[DC2]PB,PR[EOT]", param1 = "query" });
            Assert.Equal("GEN000", (string)query["responseCode"]);
            Assert.StartsWith("[STX]PR,", (string)query["responseMessage"]);

            string file = WritePackage("job.txt", "\u001bA\u001bXMFILEJOB\u001bQ1\u001bZ");
            // With param1 "send" the command is left empty and param2 names a file whose content
            // goes to the printer as a job.
            JToken sent = await _host.PostJson("api/BuildCommand/SendQueryCommand", new { PrinterModel = Model(), command = "", param1 = "send", param2 = file });
            Assert.Equal("GEN000", (string)sent["responseCode"]);
            // The reply can come back before the printer has recorded the job, so the test waits
            // before reading Jobs.Last().
            await Task.Delay(300);
            Assert.Contains("FILEJOB", _printer.Jobs.Last());

            // A path that does not exist gives GEN002 rather than an HTTP error.
            JToken missing = await _host.PostJson("api/BuildCommand/SendQueryCommand", new { PrinterModel = Model(), command = "", param1 = "send", param2 = file + ".none" });
            Assert.Equal("GEN002", (string)missing["responseCode"]);
        }

        /// <summary>
        /// Builds the multipart form the endpoint expects: the package bytes as FirmwareFile, the
        /// printer as JSON in PrinterInfo, the name and a Timeout of 5000. The body is parsed
        /// whatever the status code, so callers can read the responseCode of a failure.
        /// </summary>
        private async Task<JToken> InstallPackage(string fileName, string content)
        {
            using var form = new MultipartFormDataContent();
            // ASCII bytes of the text; an empty string gives a zero-length file part.
            var file = new ByteArrayContent(Encoding.ASCII.GetBytes(content));
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "FirmwareFile", fileName);
            form.Add(new StringContent(JsonConvert.SerializeObject(Model())), "PrinterInfo");
            form.Add(new StringContent(fileName), "FileName");
            form.Add(new StringContent("5000"), "Timeout");
            HttpResponseMessage response = await _host.Client.PostAsync("api/BuildCommand/InstallPackage", form);
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task InstallPackage_uploads_the_package_and_reports_a_NAK()
        {
            Assert.Equal("GEN000", (string)(await InstallPackage("CL4NX_2.0.0.pkg", "firmware"))["responseCode"]);
            Assert.Equal(("CL4NX_2.0.0.pkg", "firmware"), (_printer.Packages.Last().Name, Encoding.ASCII.GetString(_printer.Packages.Last().Data)));
            // An empty package makes the printer answer with a NAK, which the controller reports
            // as GEN002.
            Assert.Equal("GEN002", (string)(await InstallPackage("CL4NX_2.0.0.pkg", ""))["responseCode"]);
        }

        [Fact]
        public async Task Online_a_package_whose_MD5_differs_from_the_cloud_record_is_refused()
        {
            // Starting the cloud makes the controller check the package against the cloud record
            // for this file name; the record matches the content "a" and not "b".
            await using var cloud = CloudTests.StartCloud();
            Assert.Equal("FMF002", (string)(await InstallPackage("CL4NX_1.15.0.pkg", "b"))["responseCode"]);
            Assert.Equal("GEN000", (string)(await InstallPackage("CL4NX_1.15.0.pkg", "a"))["responseCode"]);

            // The Electron variant reads the package from a path and signals refusal with HTTP 500
            // and an errorCode instead of a responseCode.
            HttpResponseMessage electron = await _host.Send(HttpMethod.Post, "api/BuildCommand/InstallPackage_Electron", new { PrinterModel = Model(), param1 = WritePackage("CL4NX_1.15.0.pkg", "b") });
            Assert.Equal(500, (int)electron.StatusCode);
            Assert.Equal("M1227", (string)JToken.Parse(await electron.Content.ReadAsStringAsync())["errorCode"]);
            // Only the matching "a" upload reached the printer; both refused uploads were stopped
            // before anything was sent.
            Assert.Single(_printer.Packages);
        }

        [Fact]
        public async Task InstallPackage_Electron_uploads_the_package_at_the_path()
        {
            HttpResponseMessage ok = await _host.Send(HttpMethod.Post, "api/BuildCommand/InstallPackage_Electron", new { PrinterModel = Model(), param1 = WritePackage("CL4NX_2.1.0.pkg", "pkgdata") });
            Assert.Equal(200, (int)ok.StatusCode);
            Assert.Equal("CL4NX_2.1.0.pkg", _printer.Packages.Last().Name);
            HttpResponseMessage nak = await _host.Send(HttpMethod.Post, "api/BuildCommand/InstallPackage_Electron", new { PrinterModel = Model(), param1 = WritePackage("CL4NX_2.1.1.pkg", "") });
            Assert.Equal(500, (int)nak.StatusCode);
        }

        [Fact]
        public async Task Package_uploads_and_a_test_print_report_a_printer_that_cannot_be_reached()
        {
            // Stopping the printer before any request leaves nothing listening on the port, so all
            // three endpoints must report a connection failure.
            _printer.Dispose();
            Assert.Equal("GEN002", (string)(await InstallPackage("CL4NX_2.2.0.pkg", "firmware"))["responseCode"]);
            HttpResponseMessage electron = await _host.Send(HttpMethod.Post, "api/BuildCommand/InstallPackage_Electron", new { PrinterModel = Model(), param1 = WritePackage("CL4NX_2.2.0.pkg", "firmware") });
            Assert.Equal(500, (int)electron.StatusCode);
            JToken print = await _host.PostJson("api/BuildCommand/TestPrintFromFile", new { PrinterModel = Model(), byteCommand = Encoding.ASCII.GetBytes("\u001bA\u001bZ") });
            Assert.Equal("GEN002", (string)print["responseCode"]);
        }

        /// <summary>A task hub client in the group of one task, collecting what the hub sends.</summary>
        private async Task<(HubConnection Hub, ConcurrentQueue<JObject> Progress, ConcurrentQueue<JObject> Failures)> JoinTask(string taskId)
        {
            // The caller owns the returned connection and has to dispose it.
            var hub = new HubConnectionBuilder().WithUrl(BackEndHost.Url + "/taskHub").Build();
            var progress = new ConcurrentQueue<JObject>();
            var failures = new ConcurrentQueue<JObject>();
            // Handlers are registered before StartAsync so no message sent right after joining is
            // lost; each payload is turned back into a JObject through its text.
            hub.On<object>("UpdateSubTaskProgress", p => progress.Enqueue(JObject.Parse(p.ToString())));
            hub.On<object>("FailedSubTask", f => failures.Enqueue(JObject.Parse(f.ToString())));
            await hub.StartAsync();
            // Joining the group named by the task id is what makes the hub deliver that task's
            // messages to this client.
            await hub.InvokeAsync("JoinGroup", taskId);
            return (hub, progress, failures);
        }

        [Fact]
        public async Task InstallPackageSingleTask_reports_progress_on_the_task_hub_and_a_NAK_as_a_failure()
        {
            var (hub, progress, failures) = await JoinTask("T1");
            await using (hub)
            {
                // A 20000-byte package is large enough to produce more than one progress message;
                // param2 is the task id and param3 the subtask id.
                HttpResponseMessage ok = await _host.Send(HttpMethod.Post, "api/BuildCommand/InstallPackageSingleTask", new { PrinterModel = Model(), param1 = WritePackage("CL4NX_3.0.0.pkg", new string('x', 20000)), param2 = "T1", param3 = "S1" });
                Assert.Equal(200, (int)ok.StatusCode);
                // Hub messages arrive after the HTTP reply, hence the wait before checking the
                // queues.
                await Task.Delay(200);
                Assert.Contains(progress, p => (int)p["progress"] == 100 && (string)p["subTaskId"] == "S1");
                Assert.True(progress.Count > 1);

                // An empty package gets a NAK, which shows up both as HTTP 500 and as a
                // FailedSubTask message for S2.
                HttpResponseMessage nak = await _host.Send(HttpMethod.Post, "api/BuildCommand/InstallPackageSingleTask", new { PrinterModel = Model(), param1 = WritePackage("CL4NX_3.0.1.abin", ""), param2 = "T1", param3 = "S2" });
                Assert.Equal(500, (int)nak.StatusCode);
                await Task.Delay(200);
                Assert.Contains(failures, f => (string)f["subTaskId"] == "S2");
            }
        }

        [Fact]
        public async Task DebugInstallPackageSingleTask_reports_progress_then_success_or_a_failure_at_60()
        {
            var (hub, progress, failures) = await JoinTask("T9");
            await using (hub)
            {
                // The test accepts either outcome of this endpoint: success ends at 100 with no
                // failures, while failure stops at 60 with exactly one failure message.
                HttpResponseMessage response = await _host.Send(HttpMethod.Post, "api/BuildCommand/DebugInstallPackageSingleTask", new { param2 = "T9", param3 = "D1" });
                await Task.Delay(200);
                if ((int)response.StatusCode == 200)
                {
                    Assert.Equal(100, (int)progress.Last()["progress"]);
                    Assert.Empty(failures);
                }
                else
                {
                    Assert.Equal(60, (int)progress.Last()["progress"]);
                    Assert.Equal("Simulated upload error.", (string)Assert.Single(failures)["error"]);
                }
                // Without a subtask id in param3 the request fails with 500.
                HttpResponseMessage missing = await _host.Send(HttpMethod.Post, "api/BuildCommand/DebugInstallPackageSingleTask", new { param2 = "T9" });
                Assert.Equal(500, (int)missing.StatusCode);
            }
        }

        [Fact]
        public async Task TestPrintFromFile_sends_the_bytes_as_a_job()
        {
            // Newtonsoft serialises the byte array as a base64 string in byteCommand.
            byte[] job = Encoding.ASCII.GetBytes("\u001bA\u001bXMTESTPRINT\u001bQ1\u001bZ");
            await _host.PostJson("api/BuildCommand/TestPrintFromFile", new { PrinterModel = Model(), byteCommand = job });
            await Task.Delay(300);
            Assert.Contains("TESTPRINT", _printer.Jobs.Last());
        }
    }
}
