/*
 * Sends jobs and queries through the backend's SendCommand route and its printer status, address
 * and authentication routes to a StandInPrinter that listens on TCP and exposes a USB path,
 * started per test and disposed afterwards. SendCommand builds the data method for either link and
 * returns the reply text; for query methods that text is base64, which Decode turns back into the
 * printer's reply. Several tests change the printer's state directly, through Settings,
 * AuthenticationEnabled or LoggedInRole checks, and then compare what the backend reads. Merge2
 * overrides one field of a serialised model inside a call chain.
 */
using System.Text;
using AIOTV2.Classes.Helper;
using Newtonsoft.Json.Linq;
using PrinterStandIn;

namespace BackEnd.Tests
{
    /// <summary>Jobs that reach a printer through the printer SDK, against the stand-in printer.</summary>
    [Collection("host")]
    public sealed class PrinterLinkTests : IDisposable
    {
        private readonly BackEndHost _host;
        private readonly StandInPrinter _printer = new StandInPrinter(new StandInPrinter.Options { Port = 0, Usb = true });

        public PrinterLinkTests(BackEndHost host)
        {
            _host = host;
            _printer.Start();
        }

        public void Dispose() => _printer.Dispose();

        /// <summary>
        /// Points at this test's printer by its current port; the series defaults to CL4NX but can
        /// be given.
        /// </summary>
        private object Model(string series = "CL4NX Series") => new
        {
            printername = "CL4NX 203dpi", model = "CL4NX 203dpi", series, deviceinterface = "TCPIP",
            ipaddress = "127.0.0.1", portno = _printer.Port.ToString(), SBPLProtocol = "0", sn = "SN1",
        };

        private async Task<string> SendCommand(string method, string data, string source = null, bool usb = false)
        {
            // USB requests name the printer's UsbPath; TCPIP ones give the address and the port as
            // text.
            var dataMethod = usb
                ? (object)new { Method = method, Parameters = new { Data = data }, Interface = "USB", USBPortID = _printer.UsbPath }
                : new { Method = method, Parameters = new { Data = data }, Interface = "TCPIP", TCPIPaddress = "127.0.0.1", TCPIPPort = _printer.Port.ToString() };
            // Timeout is 2000, and Source stays null unless a test reads the reply as an uploaded
            // file.
            JToken result = await _host.PostJson("api/Common/SendCommand", new { DataMethod = dataMethod, Timeout = 2000, Source = source });
            // The whole result is the assert message, so a failure shows what the backend
            // answered.
            Assert.True((bool)result["success"], result.ToString());
            return (string)result["resultstr"];
        }

        private static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        [Fact]
        public async Task SendCommand_test_answers_success_for_a_job_and_failure_for_a_broken_one()
        {
            // A job that ends with ESC Z tests as Success; the same job without it tests as
            // Failure.
            Assert.Equal("Success", await SendCommand("printer.test", "\u001bA\u001bQ1\u001bZ"));
            Assert.Equal("Failure", await SendCommand("printer.test", "\u001bA\u001bQ1"));
        }

        [Fact]
        public async Task SendCommand_send_delivers_the_job()
        {
            await SendCommand("printer.send", "\u001bA\u001bH0100\u001bL0202\u001bXMHELLO\u001bQ1\u001bZ");
            // Jobs is read only after 300 ms have passed.
            await Task.Delay(300);
            Assert.Contains("\u001bXMHELLO", _printer.Jobs.Last());
        }

        [Fact]
        public async Task SendCommand_query_answers_the_reply_in_base64_over_TCPIP_USB_and_from_a_file()
        {
            // Query replies come back base64-encoded and are decoded before checking.
            string status = Decode(await SendCommand("printer.query", "\u0012PG"));
            Assert.StartsWith("\u0002PG,PS0,", status);
            // Over USB too, each query gets its own reply, not the one a job before it left behind.
            await SendCommand("printer.send", "\u001bA\u001b@\u001bZ", usb: true);
            Assert.StartsWith("\u0002PG,PS4,", Decode(await SendCommand("printer.query", "\u0012PG", usb: true)));
            // The DU query over USB returns the printer's USB serial.
            string usb = Decode(await SendCommand("printer.query", "\u0012DU", usb: true));
            Assert.Contains("USB_SN:STANDIN0001", usb);
            // With Source "UploadFile" the data is itself base64, and the reply holds the settings
            // block with PRINT_SPEED:6.
            string file = Decode(await SendCommand("printer.query", Convert.ToBase64String(Encoding.ASCII.GetBytes("\u0012PB,PR\u0004")), "UploadFile"));
            Assert.Contains("PRINT_SPEED:6", file);
        }

        [Fact]
        public async Task SendCommand_default_answers_the_reply_as_text()
        {
            // printer.other answers the reply as plain text, not base64.
            string reply = await SendCommand("printer.other", "\u0012PB,IL\u0004");
            Assert.StartsWith("\u0002IL,", reply);
            Assert.Contains("IPv4_ADDRESS_LAN:127.0.0.1", reply);
        }

        [Fact]
        public async Task SendCommand_lists_the_printers_that_answer()
        {
            // The answer is a JSON array of addresses, here holding only this printer's.
            Assert.Equal(new[] { "127.0.0.1" }, JArray.Parse(await SendCommand("printer.gettcpiplist", "")).Select(a => (string)a));
        }

        [Fact]
        public async Task GetPrinterAddressInfo_matches_the_LAN_then_the_WLAN_address()
        {
            using var other = new StandInPrinter(new StandInPrinter.Options { Port = 0, Address = "127.0.0.2" });
            other.Start();
            // Merge2 swaps the address and port into the serialised model so it targets the second
            // printer.
            var otherModel = JObject.FromObject(Model()).Merge2("ipaddress", "127.0.0.2").Merge2("portno", other.Port.ToString());
            JToken lan = await _host.PostJson("api/Common/GetPrinterAddressInfo", new { PrinterModel = otherModel });
            Assert.Equal("GEN000", (string)lan["responseMessage"]);
            // The second printer's LAN address matches the model address, giving its MAC
            // 02:00:00:00:00:01.
            Assert.Equal("02:00:00:00:00:01", (string)lan["responseObj"]["MACADDRESS"]);

            // Moving this printer's LAN address away and putting the model address on WLAN makes
            // the backend match the WLAN entry and answer the other MAC.
            _printer.Settings["IL"][0] = new KeyValuePair<string, string>("IPv4_ADDRESS_LAN", "10.0.0.9");
            _printer.Settings["IW"][0] = new KeyValuePair<string, string>("IPv4_ADDRESS_WLAN", "127.0.0.1");
            JToken wlan = await _host.PostJson("api/Common/GetPrinterAddressInfo", new { PrinterModel = Model() });
            Assert.Equal("02:00:00:00:00:02", (string)wlan["responseObj"]["MACADDRESS"]);
        }

        [Fact]
        public async Task GetPrinterHostname_answers_the_host_name_of_the_same_printer()
        {
            JToken response = await _host.PostJson("api/Common/GetPrinterHostname", new { PrinterModel = Model() });
            // The expected name comes from a DNS lookup of the same address.
            Assert.Equal(System.Net.Dns.GetHostEntry("127.0.0.1").HostName, (string)response["responseMessage"]);
        }

        [Fact]
        public async Task SetPrinterOnlineOffline_switches_the_printer_with_jobs_and_with_the_Nexus_command()
        {
            // Posting the model with status M0036 to the x route takes the printer offline, and
            // M0037 brings it back, each answered GEN000.
            JToken offline = await _host.PostJson("api/PrinterStatus/x", JObject.FromObject(Model()).Merge2("status", "M0036"));
            Assert.Equal("GEN000", (string)offline["responseCode"]);
            Assert.False(_printer.Online);
            JToken online = await _host.PostJson("api/PrinterStatus/x", JObject.FromObject(Model()).Merge2("status", "M0037"));
            Assert.Equal("GEN000", (string)online["responseCode"]);
            Assert.True(_printer.Online);

            // The EP18-CXP series answers with a text message instead, and still takes the same
            // printer offline.
            JToken nexus = await _host.PostJson("api/PrinterStatus/x", JObject.FromObject(Model("EP18-CXP Series")).Merge2("status", "M0036"));
            Assert.Equal("Printer status is set to Offline.", (string)nexus["responseMessage"]);
            Assert.False(_printer.Online);
        }

        [Fact]
        public async Task GetPrinterStatus_reads_the_status_fields_of_a_printer_reply()
        {
            // With authentication on, the PG reply carries fields the backend reads as enabled and
            // logged out.
            _printer.AuthenticationEnabled = true;
            string reply = Decode(await SendCommand("printer.query", "\u0012PG"));
            JToken status = await _host.PostJson("api/PrinterStatus/GetPrinterStatus", new { value = reply });
            Assert.Equal("M0036", (string)status["printerStatus"]);
            Assert.Equal("authentication_enabled", (string)status["authenticationEnabled"]);
            Assert.Equal("logged_out", (string)status["authenticationStatus"]);

            // A reply the backend cannot match gives M0035.
            JToken unknown = await _host.PostJson("api/PrinterStatus/GetPrinterStatus", new { value = "\u0002XX\u0003" });
            Assert.Equal("M0035", (string)unknown["printerStatus"]);
        }

        [Fact]
        public async Task GetPrinterStatusFromCommand_reads_key_value_pairs_that_start_with_PS()
        {
            // The printer's status fields as key and value pairs, as the front end passes them on.
            await _host.PostJson("api/PrinterStatus/x", JObject.FromObject(Model()).Merge2("status", "M0036"));
            // The framing characters are trimmed, the first field dropped, and each remaining
            // field split into its leading letters as key and the rest as value, so a field PS0
            // becomes key PS with value 0.
            string reply = Decode(await SendCommand("printer.query", "\u0012PG")).Trim('\u0002', '\u0003');
            var pairs = reply.Split(',').Skip(1).Select(f => new { key = new string(f.TakeWhile(char.IsLetter).ToArray()), value = new string(f.SkipWhile(char.IsLetter).ToArray()) });
            // The pairs are sent as a JSON string inside value.
            JToken status = await _host.PostJson("api/PrinterStatus/GetPrinterStatusFromCommand", new { value = Newtonsoft.Json.JsonConvert.SerializeObject(pairs) });
            // After the offline request the status reads M0037 and the buffer M0981.
            Assert.Equal("M0037", (string)status["printerStatus"]);
            Assert.Equal("M0981", (string)status["bufferStatus"]);

            // Pairs without a PS key give M0035.
            JToken other = await _host.PostJson("api/PrinterStatus/GetPrinterStatusFromCommand", new { value = "[{\"key\":\"RS\",\"value\":\"0\"}]" });
            Assert.Equal("M0035", (string)other["printerStatus"]);
        }

        [Fact]
        public async Task GetPrinterStatusNexus_reads_the_status_rows_of_a_Nexus_printer()
        {
            // A second printer speaking as the EP18-CXP model on its own port.
            using var nexus = new StandInPrinter(new StandInPrinter.Options { Port = 0, Model = "EP18-CXP" });
            nexus.Start();
            var model = new { model = "EP18-CXP", series = "EP18-CXP Series", deviceinterface = "TCPIP", ipaddress = "127.0.0.1", portno = nexus.Port.ToString(), status = "M0036" };
            // This query goes straight to SendCommand, without the helper's success check, to
            // reach the second printer.
            var query = new { DataMethod = new { Method = "printer.query", Parameters = new { Data = "\u0012PG" }, Interface = "TCPIP", TCPIPaddress = "127.0.0.1", TCPIPPort = nexus.Port.ToString() }, Timeout = 2000 };

            // The decoded reply from the ready printer reads M0036 with no warnings.
            JToken ready = await _host.PostJson("api/PrinterStatus/GetPrinterStatusNexus", new { value = Decode((string)(await _host.PostJson("api/Common/SendCommand", query))["resultstr"]) });
            Assert.Equal("M0036", (string)ready["printerStatus"]);
            Assert.Empty(ready["warningStatusList"]);

            // The model carries status M0036, which takes the second printer offline, so the next
            // reply reads M0037.
            await _host.PostJson("api/PrinterStatus/x", model);
            JToken offline = await _host.PostJson("api/PrinterStatus/GetPrinterStatusNexus", new { value = Decode((string)(await _host.PostJson("api/Common/SendCommand", query))["resultstr"]) });
            Assert.Equal("M0037", (string)offline["printerStatus"]);

            // Each number in the WARNING row gives one entry, in the same order.
            JToken warnings = await _host.PostJson("api/PrinterStatus/GetPrinterStatusNexus", new { value = "\u0002\r\nSTATUS:16\r\nWARNING:05,08\r\n\u0003" });
            Assert.Equal(new[] { "M3892", "M3895" }, warnings["warningStatusList"].Select(w => (string)w));
        }

        [Fact]
        public async Task GetDeviceSerial_answers_the_USB_serial()
        {
            JToken serial = await _host.PostJson("api/PrinterAuthentication/GetDeviceSerial", new { PrinterModel = Model() });
            Assert.True((bool)serial["success"]);
            // The serial is the one this printer also reports to the DU query.
            Assert.Equal("STANDIN0001", (string)serial["data"]);
        }

        [Fact]
        public async Task AuthenticatePrinter_answers_each_reply_code_and_records_the_events()
        {
            // Events stored by earlier tests are counted so that only this test's are read back.
            int before = LiteDBHelper.PrinterAuthEventsCollection.Count();
            // param1 is the role, param2 the password and param6 the target, "0" unless given.
            async Task<string> Login(string role, string password, string target = "0")
            {
                JToken result = await _host.PostJson("api/PrinterAuthentication/AuthenticatePrinter", new { PrinterModel = Model(), param1 = role, param2 = password, param6 = target });
                return (string)result["message"];
            }

            Assert.Equal("login_success", await Login("1", "0000"));
            Assert.Equal("already_logged_in", await Login("1", "0000"));
            // Logging in again with target "1" answers unlock_lcd.
            Assert.Equal("unlock_lcd", await Login("1", "0000", "1"));
            Assert.Equal("invalid_command", await Login("9", "0000"));
            Assert.Equal("login_failed", await Login("2", "bad"));
            // After three failed logins in a row, the right password is refused as
            // login_restricted.
            await Login("2", "bad");
            await Login("2", "bad");
            Assert.Equal("login_restricted", await Login("2", "0000"));

            JToken logout = await _host.PostJson("api/PrinterAuthentication/LogoutPrinter", new { PrinterModel = Model() });
            Assert.Equal("logout_success", (string)logout["message"]);
            // Logout sets the printer's logged-in role back to 0.
            Assert.Equal(0, _printer.LoggedInRole);

            // Skip relies on FindAll returning events in the order they were stored.
            var events = LiteDBHelper.PrinterAuthEventsCollection.FindAll().Skip(before).ToList();
            // Eight logins and one logout give nine events, the first a success and the last the
            // logout.
            Assert.Equal(9, events.Count);
            Assert.Equal("logout", events.Last().Action);
            Assert.Equal("login_success", events.First().AuthResultDescription);
        }

        [Fact]
        public async Task ValidateConfigLoginRequest_checks_the_supervisor_password()
        {
            // Supervisor with 0000 passes; another role and password are refused with SBP003.
            JToken good = await _host.PostJson("api/PrinterConfig/ValidateConfigLoginRequest", new { PrinterModel = Model(), param1 = "Supervisor", param2 = "0000" });
            Assert.Equal("GEN000", (string)good["responseCode"]);
            JToken bad = await _host.PostJson("api/PrinterConfig/ValidateConfigLoginRequest", new { PrinterModel = Model(), param1 = "service", param2 = "1234" });
            Assert.Equal("SBP003", (string)bad["responseCode"]);
        }
    }

    internal static class JObjectExtensions
    {
        /// <summary>
        /// Sets one property of the object in place, overwriting any existing value, and returns
        /// that same object so calls chain.
        /// </summary>
        public static JObject Merge2(this JObject target, string name, string value)
        {
            target[name] = value;
            return target;
        }
    }
}
