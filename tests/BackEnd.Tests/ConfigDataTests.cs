/*
 * Checks the jobs that read and change the Config database, which BackEndHost copies fresh into
 * place when the shared host starts. The tests share one host and one database and run one at a
 * time in the "host" collection. The update-and-delete test changes and removes a stored config,
 * so what it touches stays out of the other tests' lookups. ObjectIdOf turns the serialised id of
 * a record back into the hex form that the PUT and DELETE routes take.
 */
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>Jobs that read the shipped Config database.</summary>
    [Collection("host")]
    public class ConfigDataTests
    {
        private readonly BackEndHost _host;

        public ConfigDataTests(BackEndHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task PrinterSeries_lists_the_series_and_finds_one_by_name()
        {
            JToken all = await _host.GetJson("api/PrinterSeries");
            Assert.Contains(all, s => (string)s["name"] == "CL4NX Series");
            // The series name is given in lower case and must come back in its stored casing, so
            // the lookup ignores case.
            JToken one = await _host.GetJson("api/PrinterSeries/cl4-sxr series");
            Assert.Equal("CL4-SXR Series", (string)one["name"]);
        }

        [Fact]
        public async Task PrinterSeries_hides_the_EP18_series_outside_its_countries()
        {
            JToken all = await _host.GetJson("api/PrinterSeries");
            // The country is read from the general settings of the first preference record.
            // Because the test does not set the country, it checks both ways: the series is listed
            // exactly when the country is US, CA or GB.
            string country = (string)(await _host.GetJson("api/AppPreferences"))[0]["appPreference"]["generalSettings"]["country"];
            bool listed = all.Any(s => (string)s["name"] == "EP18-CXP Series");
            Assert.Equal(new[] { "US", "CA", "GB" }.Contains(country), listed);
        }

        [Fact]
        public async Task PrinterConfig_lists_and_finds_configs_by_description_and_printer_data()
        {
            JToken all = await _host.GetJson("api/PrinterConfig");
            Assert.Contains(all, c => (string)c["series"] == "CL4-SXR Series");
            // The description contains a space, so it is URL-escaped. The lookup goes by the desc
            // query value.
            JToken byDesc = await _host.GetJson("api/PrinterConfig/x?desc=" + Uri.EscapeDataString("CL4-SXR status"));
            Assert.Equal("CL4-SXR 203dpi", (string)byDesc["model"]);

            JToken exact = await _host.GetJson("api/PrinterConfig/GetByPrinterData?model=CL4NX&firmware=1.13.2-r1");
            Assert.Equal("1.13.2-r1", (string)exact["firmware"]);
            // No exact firmware: the last config of the model.
            JToken fallback = await _host.GetJson("api/PrinterConfig/GetByPrinterData?model=CL4NX&firmware=9.9");
            // The expected fallback is worked out from the full list: the last entry whose model
            // contains the model name, taken in the order the list returns.
            JToken last = all.Last(c => ((string)c["model"]).Contains("CL4NX"));
            Assert.Equal((string)last["firmware"], (string)fallback["firmware"]);
        }

        [Fact]
        public async Task PrinterConfig_settings_come_from_the_first_config_or_the_one_asked_for()
        {
            JToken defaults = await _host.GetJson("api/PrinterConfig/DefaultSettings");
            // The default settings come from the first config, and both the names and their order
            // must match.
            Assert.Equal(new[] { "PR", "IL" }, defaults.Select(s => (string)s["name"]));

            JToken sxr = (await _host.GetJson("api/PrinterConfig")).First(c => (string)c["series"] == "CL4-SXR Series");
            // The id of the first config in that series is sent, and only its own settings (PR)
            // come back.
            JToken settings = await _host.GetJson("api/PrinterConfig/GetSettingsByID?id=" + ObjectIdOf(sxr));
            Assert.Equal(new[] { "PR" }, settings.Select(s => (string)s["name"]));
        }

        [Fact]
        public async Task PrinterConfig_update_and_delete_change_the_stored_config()
        {
            JToken config = (await _host.GetJson("api/PrinterConfig")).First(c => (string)c["firmware"] == "1.14.0-r1");
            string id = ObjectIdOf(config);
            config["firmware"] = "1.14.1-r1";
            // The whole record, with only the firmware changed, is sent back with PUT, and 204 No
            // Content means it was stored.
            Assert.Equal(204, (int)(await _host.Send(HttpMethod.Put, "api/PrinterConfig/" + id, config)).StatusCode);
            Assert.Contains(await _host.GetJson("api/PrinterConfig"), c => (string)c["firmware"] == "1.14.1-r1");

            Assert.Equal(204, (int)(await _host.Client.DeleteAsync("api/PrinterConfig/" + id)).StatusCode);
            Assert.DoesNotContain(await _host.GetJson("api/PrinterConfig"), c => (string)c["firmware"] == "1.14.1-r1");
            // A second delete of the same id answers 404 because the record is already gone.
            Assert.Equal(404, (int)(await _host.Client.DeleteAsync("api/PrinterConfig/" + id)).StatusCode);
            // An id that is no ObjectId fails, and says so.
            Assert.Equal(500, (int)(await _host.Send(HttpMethod.Put, "api/PrinterConfig/first", config)).StatusCode);
            // "first" cannot be parsed as an ObjectId, so both PUT and DELETE answer 500 rather
            // than 404.
            Assert.Equal(500, (int)(await _host.Client.DeleteAsync("api/PrinterConfig/first")).StatusCode);
        }

        [Fact]
        public async Task SaveAndApply_rules_and_identifiers_by_series()
        {
            JToken rules = await _host.GetJson("api/SaveAndApply");
            Assert.Equal(2, rules.Count());
            JToken identifiers = await _host.GetJson("api/SaveAndApply/GetIdentifierByPrinterSeries?printerSeries=CL4NX Series");
            Assert.Equal(new[] { "PR", "IL", "IW" }, identifiers.Select(i => (string)i["identifier"]));
            // A series with no identifiers answers 404 instead of an empty list.
            Assert.Equal(404, (int)(await _host.Client.GetAsync("api/SaveAndApply/GetIdentifierByPrinterSeries?printerSeries=Unknown")).StatusCode);
        }

        [Fact]
        public async Task GetEasyRFIDConfigList_picks_the_region_standard_by_firmware()
        {
            // The US region has two standards; firmware 1.13.0 and newer takes FCC, older firmware the legacy one.
            JToken list = await _host.PostJson("api/EasyRFIDConfig/GetEasyRFIDConfigList", new { PrinterModel = "CL4NX 203dpi", RegionCode = "us", FWversion = "1.13.2-r1" });
            Assert.Contains(list["easyRFIDConfigList"], r => (string)r["inlay_Name"] == "AD-383");
            Assert.DoesNotContain(list["easyRFIDConfigList"], r => (string)r["inlay_Name"] is "AD-160" or "AD-238");
            JToken older = await _host.PostJson("api/EasyRFIDConfig/GetEasyRFIDConfigList", new { PrinterModel = "CL4NX 203dpi", RegionCode = "US", FWversion = "1.12.0-r2" });
            // Firmware 1.12.0-r2 is older than 1.13.0, so it gets only the legacy standard, which
            // has a single inlay.
            Assert.Equal(new[] { "AD-160" }, older["easyRFIDConfigList"].Select(r => (string)r["inlay_Name"]));
        }

        /// <summary>The 24-digit hex form of a LiteDB ObjectId serialised as its parts.</summary>
        private static string ObjectIdOf(JToken record)
        {
            JToken id = record["id"];
            // The id is stored as an object with timestamp, machine, pid and increment fields. pid
            // is cast to short because that is the type this ObjectId constructor takes.
            var oid = new LiteDB.ObjectId((int)id["timestamp"], (int)id["machine"], (short)id["pid"], (int)id["increment"]);
            return oid.ToString();
        }
    }
}
