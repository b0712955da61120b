/*
 * Exercises the back end's save-and-apply, RFID, NFC export and clone-config endpoints through the
 * shared host, against two StandInPrinter instances started for each test. The helpers read and
 * edit a printer's settings table directly. A test can seed a value on the source, push it through
 * the endpoints, and then read the result on the target. Apply tests keep a fixed order: generate
 * the config file at a fixed path, load it with GetConfigFileData, then apply. Each test then
 * checks both the HTTP replies and the settings the printers hold afterwards.
 */
using System.IO.Compression;
using AIOTV2.Classes.Helper;
using AIOTV2.Models;
using Newtonsoft.Json.Linq;
using PrinterStandIn;

namespace BackEnd.Tests
{
    /// <summary>Jobs that read a printer's settings and write them back or into files.</summary>
    [Collection("host")]
    public sealed class PrinterSettingsTests : IDisposable
    {
        /// <summary>
        /// Path the tests expect GenerateConfigFile to write to; every test reads and overwrites
        /// this same file.
        /// </summary>
        private const string GeneratedConfig = "/usr/share/SATO/AIOTv2Temp/SaveAndApplyTemp.xml";
        private readonly BackEndHost _host;
        /// <summary>
        /// Port 0 asks for a free port, which Model later reads back through printer.Port; the
        /// target reports a different model string, so applying copies settings between unlike
        /// printers.
        /// </summary>
        private readonly StandInPrinter _source = new StandInPrinter(new StandInPrinter.Options { Port = 0 });
        private readonly StandInPrinter _target = new StandInPrinter(new StandInPrinter.Options { Port = 0, Model = "CL4NX 305dpi" });

        /// <summary>
        /// xUnit creates a new instance of the class for each test, so both printers start fresh
        /// for every test and Dispose stops them afterwards, while the host is shared through the
        /// "host" collection.
        /// </summary>
        public PrinterSettingsTests(BackEndHost host)
        {
            _host = host;
            _source.Start();
            _target.Start();
        }

        public void Dispose()
        {
            _source.Dispose();
            _target.Dispose();
        }

        private static object Model(StandInPrinter printer, string model = "CL4NX 203dpi") => new
        {
            printername = model, model, series = "CL4NX Series", deviceinterface = "TCPIP", ipaddress = "127.0.0.1",
            portno = printer.Port.ToString(), firmwareVer = "1.13.2-r1", SBPLProtocol = "0", sn = "SN1",
        };

        /// <summary>
        /// Single throws if the group lacks the key or holds it twice, so a missing setting fails
        /// the test instead of reading as null.
        /// </summary>
        private static string Setting(StandInPrinter printer, string group, string key) => printer.Settings[group].Single(r => r.Key == key).Value;

        /// <summary>
        /// Replaces the row in place so the key keeps its position; FindIndex gives -1 for an
        /// unknown key and the list indexer then throws, so Set only changes keys the printer
        /// already has.
        /// </summary>
        private static void Set(StandInPrinter printer, string group, string key, string value)
        {
            var rows = printer.Settings[group];
            rows[rows.FindIndex(r => r.Key == key)] = new KeyValuePair<string, string>(key, value);
        }

        /// <summary>
        /// Requests the PR and IL groups and requires 200; callers read the result from
        /// GeneratedConfig, not from the response.
        /// </summary>
        private async Task GenerateConfigFile(StandInPrinter printer)
        {
            HttpResponseMessage generated = await _host.Send(HttpMethod.Post, "api/SaveAndApply/GenerateConfigFile", new { PrinterModel = Model(printer), SettingIdentifiers = new[] { "PR", "IL" } });
            Assert.Equal(200, (int)generated.StatusCode);
        }

        [Fact]
        public async Task GenerateConfigFile_writes_the_chosen_groups_and_refuses_a_locked_printer()
        {
            // Seeds a value on the source so the file can be checked for it; IW was not requested,
            // so its section must be absent.
            Set(_source, "PR", "PRINT_SPEED", "8");
            await GenerateConfigFile(_source);
            string xml = File.ReadAllText(GeneratedConfig);
            Assert.Contains("<PR>", xml);
            Assert.Contains("PRINT_SPEED:8", xml);
            Assert.DoesNotContain("<IW>", xml);

            // A value containing & checks that it survives unchanged through the XML file and back
            // out of GetConfigFileData.
            Set(_source, "PR", "PRINT_MODE", "TT&DT");
            await GenerateConfigFile(_source);
            JToken data = await _host.PostJson("api/SaveAndApply/GetConfigFileData", new { value = GeneratedConfig });
            Assert.Contains(data["settingGroups"], g => ((string)g["settingsContent"]).Contains("PRINT_MODE:TT&DT"));
            (await _host.Client.GetAsync("api/SaveAndApply/ClearConfigFileData")).EnsureSuccessStatusCode();

            // With authentication on, the same request must be refused with 423.
            _source.AuthenticationEnabled = true;
            HttpResponseMessage locked = await _host.Send(HttpMethod.Post, "api/SaveAndApply/GenerateConfigFile", new { PrinterModel = Model(_source), SettingIdentifiers = new[] { "PR" } });
            Assert.Equal(423, (int)locked.StatusCode);
        }

        [Fact]
        public async Task ApplySingleSettingGroup_copies_a_group_to_another_printer_and_the_summary_and_next_file_show_it()
        {
            // The chain: generate from the source, load the file, apply group PR to the target,
            // then confirm the value landed, the summary lists it, and a file generated from the
            // target carries it.
            Set(_source, "PR", "PRINT_SPEED", "9");
            await GenerateConfigFile(_source);
            await _host.PostJson("api/SaveAndApply/GetConfigFileData", new { value = GeneratedConfig });

            JToken applied = await _host.PostJson("api/SaveAndApply/ApplySingleSettingGroup", new { PrinterModel = Model(_target, "CL4NX 305dpi"), SettingIdentifier = "PR" });
            // responsePA must equal the single-character reply the test expects before the
            // target's setting is checked.
            Assert.Equal("\u0006", (string)applied["responsePA"]);
            Assert.Equal("9", Setting(_target, "PR", "PRINT_SPEED"));

            JToken summary = await _host.PostJson("api/SaveAndApply/GetApplySummaryDetail", new { PrinterModel = Model(_target, "CL4NX 305dpi"), SettingIdentifier = "PR" });
            Assert.Contains(summary["successSettings"], s => (string)s["settingKey"] == "PRINT_SPEED" && (string)s["targetValue"] == "9");

            // Regenerating from the target overwrites GeneratedConfig, so this read shows the
            // target's value, not the source's.
            await GenerateConfigFile(_target);
            Assert.Contains("PRINT_SPEED:9", File.ReadAllText(GeneratedConfig));
        }

        [Fact]
        public async Task ApplySingleSettingGroup_converts_by_the_newest_rule_for_the_printer_firmware_or_an_older_one()
        {
            // Two rules map source value 9 for PRINT_SPEED to different target values by firmware;
            // the model reports 1.13.2-r1, so rule 92 (1.14.0) is too new and rule 91 (1.10.0) is
            // the newest that fits, and the target must end at 7, not 5.
            LiteDBHelper.SaveAndApplyConversionCollection.Insert(new SaveAndApplyConversion { No = 91, CLNX_SettingKey = "PRINT_SPEED", ZEUS_SettingKey = "PRINT_SPEED", CLNX_Value = "9", ZEUS_Value = "7", ZEUS_FirmwareVersion = "1.10.0", RW = "RW", Identifier = "PR" });
            LiteDBHelper.SaveAndApplyConversionCollection.Insert(new SaveAndApplyConversion { No = 92, CLNX_SettingKey = "PRINT_SPEED", ZEUS_SettingKey = "PRINT_SPEED", CLNX_Value = "9", ZEUS_Value = "5", ZEUS_FirmwareVersion = "1.14.0", RW = "RW", Identifier = "PR" });
            try
            {
                Set(_source, "PR", "PRINT_SPEED", "9");
                await GenerateConfigFile(_source);
                await _host.PostJson("api/SaveAndApply/GetConfigFileData", new { value = GeneratedConfig });
                await _host.PostJson("api/SaveAndApply/ApplySingleSettingGroup", new { PrinterModel = Model(_target, "CL4NX 305dpi"), SettingIdentifier = "PR" });
                Assert.Equal("7", Setting(_target, "PR", "PRINT_SPEED"));
            }
            finally
            {
                // Clearing the collection in finally keeps these rules out of other tests'
                // applies, even when an assertion fails.
                LiteDBHelper.SaveAndApplyConversionCollection.DeleteAll();
            }
        }

        [Fact]
        public async Task RebootPrinter_and_CheckStatusWithRetries_restart_and_wait_for_the_printer()
        {
            (await _host.Send(HttpMethod.Post, "api/SaveAndApply/RebootPrinter", Model(_source))).EnsureSuccessStatusCode();
            // Reboots counts the reboot requests the printer received, so 1 shows the endpoint
            // sent exactly one.
            Assert.Equal(1, _source.Reboots);
            // The reply must start with the status prefix the test expects once the printer
            // answers again after the reboot.
            string status = await _host.PostText("api/SaveAndApply/CheckStatusWithRetries", Model(_source));
            Assert.StartsWith("\u0002PG,PS0", status);
        }

        [Fact]
        public async Task ApplyEasyRFIDConfig_writes_the_RFID_settings()
        {
            // The asserts read the source's IF settings afterwards, so these values are checked by
            // what the endpoint wrote, for example SRA_LABEL_PITCH must read 25.
            var values = new { RfidModule = "0", PowerWrite = "2", PowerRead = "1", TagOffset = "0", Antenna = "short", PitchSize = "25", PrintMode = "1", PrintAuto = "0" };
            JToken response = await _host.PostJson("api/EasyRFIDConfig/ApplyEasyRFIDConfig", new { PrinterModel = Model(_source), RfidApplyValueSet = values });
            Assert.Equal("GEN000", (string)response["responseCode"]);
            Assert.Equal("20", Setting(_source, "IF", "ANTENNA_POWER(WRITE)"));
            Assert.Equal("1", Setting(_source, "IF", "RFID_PITCH"));
            Assert.Equal("25", Setting(_source, "IF", "SRA_LABEL_PITCH"));
        }

        /// <summary>
        /// Each case pairs a network interface with the group prefix its command text must contain:
        /// LAN gives IL, WIFI gives IW.
        /// </summary>
        [Theory]
        [InlineData("LAN_ipv4", "IL,")]
        [InlineData("WIFI_ipv4", "IW,")]
        public async Task GenerateNFCFile_packs_the_interface_settings_and_ExportNFCFile_saves_them(string networkInterface, string group)
        {
            // WPAPSK is set and the WEP keys are present but empty; the next test leaves these
            // fields out and expects GEN002 instead of GEN000.
            var request = new { PrinterModel = Model(_source), ExportNFCData = new { Interface = networkInterface, InclIPAddress = true, Application = "SBPL", WEPKey1 = "", WEPKey2 = "", WEPKey3 = "", WEPKey4 = "", WPAPSK = "secret" } };
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/ExportNFC/GenerateNFCFile", request))["responseCode"]);
            // The file is named after the interface under the host's Documents folder, so the two
            // cases write separate files.
            string exported = Path.Combine(BackEndHost.Home, "Documents", networkInterface + ".AIOTNFC");
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/ExportNFC/ExportNFCFile", new { ExportPath = exported }))["responseCode"]);

            using ZipArchive zip = ZipFile.OpenRead(exported);
            // The export is a zip whose YourFile.txt entry holds the printer commands; they must
            // begin with the expected prefix and carry the source's unchanged speed of 6.
            string commands = new StreamReader(zip.GetEntry("YourFile.txt").Open()).ReadToEnd();
            Assert.StartsWith("\u0012PA,", commands);
            Assert.Contains("SPEED:6", commands);
            Assert.Contains(group, commands);
        }

        [Fact]
        public async Task GenerateNFCFile_reports_Wi_Fi_settings_it_could_not_merge()
        {
            // The only difference from the WIFI theory case is the missing WEP keys and WPAPSK,
            // and the reply must then be GEN002 rather than GEN000.
            var request = new { PrinterModel = Model(_source), ExportNFCData = new { Interface = "WIFI_ipv4", InclIPAddress = true, Application = "SBPL" } };
            Assert.Equal("GEN002", (string)(await _host.PostJson("api/ExportNFC/GenerateNFCFile", request))["responseCode"]);
        }

        [Fact]
        public async Task GenerateCloneConfigFile_collects_the_chunked_reply_and_ExportCloneConfigFile_saves_it()
        {
            // command is a format string whose {0} is filled from param1; the endpoint must gather
            // the printer's chunked reply into one file before export.
            JToken generated = await _host.PostJson("api/CloneConfig/GenerateCloneConfigFile", new { PrinterModel = Model(_source), command = "\u0012PK,{0}", param1 = "1" });
            Assert.Equal("GEN000", (string)generated["responseCode"]);
            string exported = Path.Combine(BackEndHost.Home, "Documents", "printer.pkg");
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/CloneConfig/ExportCloneConfigFile", new { value = exported }))["responseCode"]);
            string package = File.ReadAllText(exported);
            // The saved package must begin with the clone header for the source's 203dpi model and
            // include its settings.
            Assert.StartsWith("CLONE CL4NX 203dpi", package);
            Assert.Contains("PRINT_SPEED:6", package);
        }
    }
}
