/*
 * Calls endpoints of the BackEndHost fixture that work on local files, on the LiteDB store behind
 * LiteDBHelper and on the program's own settings. Results are checked in the HTTP answer, on disk,
 * or by reading the LiteDB collections directly. Tests depend on the host's Home folder, on the
 * fixed SaveApplyTempFile path and on records the host already holds, such as the access keys of
 * the GUEST user type. Several tests compare exact outputs, such as the length-prefixed PA
 * commands and the encoded form of a string, so a change in those builders fails a comparison.
 */
using AIOTV2.Classes.Helper;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>Jobs that keep the program's own data or build results from their input alone.</summary>
    [Collection("host")]
    public class LocalJobsTests
    {
        /// <summary>
        /// An absolute path outside the host's Home folder; CopyConfigFile reads from it, and the
        /// test creates its folder first.
        /// </summary>
        private const string SaveApplyTempFile = "/usr/share/SATO/AIOTv2Temp/SaveAndApplyTemp.xml";
        private readonly BackEndHost _host;

        public LocalJobsTests(BackEndHost host)
        {
            _host = host;
        }

        /// <summary>A settings file in the layout that GenerateConfigFile writes.</summary>
        private static string WriteConfigFile(string series)
        {
            string path = Path.Combine(BackEndHost.Home, "Documents", series + "-config.xml");
            // The values are wrapped in newlines and tabs, and the assertions expect them without,
            // so the reader must trim them; PR holds one setting and UNKNOWN a group no rule
            // knows.
            File.WriteAllText(path, $"<LantaLor>\n\t<Model>\n\t\tCL4NX 203dpi\n\t</Model>\n\t<FirmwareVer>\n\t\t1.13.2-r1\n\t</FirmwareVer>\n\t<Series>\n\t\t{series}\n\t</Series>\n<Identifier>\n<PR>\n\tPRINT_SPEED:6\n</PR>\n<UNKNOWN>\n\tX:1\n</UNKNOWN>\n</Identifier>\n</LantaLor>");
            return path;
        }

        [Fact]
        public async Task GetConfigFileData_reads_the_known_groups_and_ClearConfigFileData_forgets_it()
        {
            JToken data = await _host.PostJson("api/SaveAndApply/GetConfigFileData", new { value = WriteConfigFile("CL4NX") });
            Assert.Equal("CL4NX", (string)data["series"]);
            // Only the PR group survives, and it is shown as "Printing"; the UNKNOWN group is
            // dropped.
            JToken group = Assert.Single(data["settingGroups"]);
            Assert.Equal("Printing", (string)group["identifierDisplay"]);
            Assert.Equal("PRINT_SPEED:6", (string)group["settingsContent"]);
            (await _host.Client.GetAsync("api/SaveAndApply/ClearConfigFileData")).EnsureSuccessStatusCode();

            // A series that no save-and-apply rule lists keeps none of its groups, and the file is refused.
            HttpResponseMessage unlisted = await _host.Send(HttpMethod.Post, "api/SaveAndApply/GetConfigFileData", new { value = WriteConfigFile("EP18-CXP") });
            // The refusal comes back as errorCode M3250 in the body of the answer.
            Assert.Equal("M3250", (string)JToken.Parse(await unlisted.Content.ReadAsStringAsync())["errorCode"]);

            // The .xml file is still written, but only the path string is changed, so the endpoint
            // is given a file that does not exist.
            HttpResponseMessage broken = await _host.Send(HttpMethod.Post, "api/SaveAndApply/GetConfigFileData", new { value = WriteConfigFile("CL4-SXR").Replace(".xml", ".missing") });
            Assert.Equal(500, (int)broken.StatusCode);
        }

        [Fact]
        public async Task CopyConfigFile_copies_the_generated_file()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SaveApplyTempFile));
            File.WriteAllText(SaveApplyTempFile, "<LantaLor />");
            string target = Path.Combine(BackEndHost.Home, "Documents", "copy.xml");
            (await _host.Send(HttpMethod.Post, "api/SaveAndApply/CopyConfigFile", new { value = target })).EnsureSuccessStatusCode();
            Assert.Equal("<LantaLor />", File.ReadAllText(target));
        }

        [Fact]
        public async Task ExportApplySummaryToCSV_writes_a_header_once_then_DeleteApplySummaryCSV_removes_it()
        {
            string csv = Path.Combine(BackEndHost.Home, "Documents", "summary.csv");
            // One successful setting and empty lists for the other three outcomes.
            var summary = new
            {
                FilePath = csv, Identifier = "PR", TranslatedName = "Printing", AppLanguage = "en",
                ApplySummary = new { SuccessSettings = new[] { new { SettingKey = "PRINT_SPEED", OriginalSettingKey = "PRINT_SPEED", SourceValue = "6", TargetValue = "6" } }, FailedSettings = new object[0], ExcludedSettings = new object[0], OnlyInTargetSettings = new object[0] },
            };
            (await _host.Send(HttpMethod.Post, "api/SaveAndApply/ExportApplySummaryToCSV", summary)).EnsureSuccessStatusCode();
            (await _host.Send(HttpMethod.Post, "api/SaveAndApply/ExportApplySummaryToCSV", summary)).EnsureSuccessStatusCode();
            // Two exports to the same file give three lines: the header is written only on the
            // first call, when the file does not yet exist, followed by one row for each export.
            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(3, lines.Length);
            Assert.StartsWith("SettingIdentifier,", lines[0]);
            // The row for an entry of SuccessSettings carries the status "Success".
            Assert.Contains("Success", lines[1]);

            (await _host.Send(HttpMethod.Post, "api/SaveAndApply/DeleteApplySummaryCSV", new { value = csv })).EnsureSuccessStatusCode();
            Assert.False(File.Exists(csv));
            // A second delete finds no file and fails with 500.
            Assert.Equal(500, (int)(await _host.Send(HttpMethod.Post, "api/SaveAndApply/DeleteApplySummaryCSV", new { value = csv })).StatusCode);
        }

        [Fact]
        public async Task AddSkipVersion_is_found_by_CheckSkipVersion()
        {
            // No body is sent; the version to skip is chosen by the host.
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/AppVersion/AddSkipVersion"))["responseCode"]);
            Assert.True((bool)(await _host.PostJson("api/AppVersion/CheckSkipVersion"))["hasSkipVer"]);
        }

        [Fact]
        public async Task OfflineDTIsMax_starts_the_offline_clock_and_answers_true_after_MaxOfflineDays()
        {
            // The first call records the time and answers false; the second is still inside the
            // limit.
            Assert.False((bool)await _host.GetJson("api/AppVersion/OfflineDTIsMax"));
            Assert.False((bool)await _host.GetJson("api/AppVersion/OfflineDTIsMax"));

            // The last time online, 30 days (MaxOfflineDays) ago.
            var record = LiteDBHelper.OfflineCheckCollection.FindAll().First();
            // Stored as text in the current culture's format, the same form the endpoint reads
            // back.
            record.LastOnlineDateTime = DateTime.Now.AddDays(-30).ToString();
            LiteDBHelper.OfflineCheckCollection.Update(record);
            Assert.True((bool)await _host.GetJson("api/AppVersion/OfflineDTIsMax"));
            // Removing the record lets the next run start the clock again, which the first two
            // assertions need.
            LiteDBHelper.OfflineCheckCollection.DeleteAll();
        }

        [Fact]
        public async Task AppLogging_adds_records_of_each_kind()
        {
            var printer = new { series = "CL4NX Series", model = "CL4NX 203dpi", deviceinterface = "TCPIP", sn = "SN1" };
            // The function key is the last segment of each route.
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/AppLogging/AddGeneralAppLoggingNoPrinter/F001"))["responseCode"]);
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/AppLogging/AddGeneralAppLogging/F002", printer))["responseCode"]);
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/AppLogging/AddAppLoggingFileDownload/F003", new { printerModel = printer, fileName = "a.pkg", downloadResult = "ok" }))["responseCode"]);
            // The answers of these two are not checked; their records are read straight from the
            // LiteDB collections instead.
            await _host.PostJson("api/AppLogging/AddAppLoggingEasyRfid/F004", new { printerModel = printer, rfidID = "1", configResult = "ok" });
            Assert.Contains(LiteDBHelper.AppLoggingEasyRFIDCollection.FindAll(), l => l.FunctionKey == "F004" && l.RfidID == "1" && l.Model == "CL4NX 203dpi");
            await _host.PostJson("api/AppLogging/AddAppLoggingDownloadFirmwareLib/F005", new { printerSeries = "CL4NX", fileName = "fw.pkg", downloadResult = "ok" });
            Assert.Contains(LiteDBHelper.AppLoggingDownloadFirmwareLibraryCollection.FindAll(), l => l.FunctionKey == "F005" && l.FileName == "fw.pkg");
            JToken empty = await _host.GetJson("api/AppLogging/IsEmptylogging");
            // After the records above, the logging store is no longer empty.
            Assert.False((bool)empty["responseObj"]);
        }

        [Fact]
        public async Task AddAppLoggingConsent_turns_app_logging_on()
        {
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/AppLogging/AddAppLoggingConsent", new { UserConsent = true }))["responseCode"]);
            JToken prefs = await _host.GetJson("api/AppPreferences");
            // The setting is read from the first preference record the endpoint returns.
            Assert.True((bool)prefs[0]["appPreference"]["generalSettings"]["appLoggings"]);
        }

        [Fact]
        public async Task GetUACFunctionList_answers_the_cached_keys_of_a_user_type()
        {
            JToken keys = await _host.GetJson("api/UserAccess/GetUACFunctionList?userType=GUEST");
            Assert.Equal(new[] { "F001", "F002" }, keys.Select(k => (string)k["functionKey"]));
            // The lower-case "guest" finds nothing, so the user type is matched with case.
            Assert.Empty(await _host.GetJson("api/UserAccess/GetUACFunctionList?userType=guest"));
        }

        [Fact]
        public async Task RemoveLocalProfile_leaves_a_guest()
        {
            (await _host.Client.GetAsync("api/UserManagement/RemoveLocalProfile")).EnsureSuccessStatusCode();
            // Removing the local profile leaves the GUEST user type in the common info.
            Assert.Equal("GUEST", (string)(await _host.GetJson("api/Common/GetCommonInfo"))["responseObj"]["userType"]);
        }

        [Fact]
        public async Task CL4NXEncode_and_CL4NXDecode_are_inverse()
        {
            string encoded = await _host.PostText("api/Common/CL4NXEncode", new { value = "abc" });
            // The exact encoded text is fixed here, and decoding it must give back the input.
            Assert.Equal("9e9d9c", encoded);
            Assert.Equal("abc", await _host.PostText("api/Common/CL4NXDecode", new { value = encoded }));
        }

        [Fact]
        public async Task CommonSaveFile_writes_control_codes_and_CheckFileExistence_finds_profiles()
        {
            // An empty value and a profile key in value2 ask for that profile folder; Path.Combine
            // gives the platform's separator for the EndsWith check.
            JToken path = await _host.PostJson("api/Common/GetDefaultProfilesPath", new { value = "", value2 = "GraphicProfileDir" });
            string dir = (string)path["responseMessage"];
            Assert.EndsWith(Path.Combine("AIOTv2Files", "Graphic Profiles"), dir);

            string file = Path.Combine(dir, "logo.DLF");
            await _host.PostJson("api/Common/CommonSaveFile", new { filePath = file, fileContent = "[ESC]A[ESC]Z" });
            // Each bracketed name is written as its byte, so [ESC] becomes 0x1B and the letters
            // stay as they are.
            Assert.Equal(new byte[] { 0x1B, (byte)'A', 0x1B, (byte)'Z' }, File.ReadAllBytes(file));

            // The file is found by name without extension for the kind "graphic"; asked as "font",
            // the same name gives FMF004.
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/Common/CheckFileExistence", new { value = "logo", value2 = "graphic" }))["responseCode"]);
            Assert.Equal("FMF004", (string)(await _host.PostJson("api/Common/CheckFileExistence", new { value = "logo", value2 = "font" }))["responseCode"]);
        }

        [Fact]
        public async Task GetNetworkInterfaceList_lists_the_broadcast_address()
        {
            JToken list = await _host.PostJson("api/Common/GetNetworkInterfaceList");
            Assert.Equal("", (string)list["error_message"]);
            Assert.Contains("255.255.255.255", list["broadcastList"].Select(b => (string)b));
        }

        [Fact]
        public async Task GetSBPLFileInfo_shows_control_codes_and_ConvertUnicodeToControlCode_names_them()
        {
            string file = Path.Combine(BackEndHost.Home, "Documents", "label.txt");
            File.WriteAllBytes(file, new byte[] { 0x1B, (byte)'A', 0x0D, 0x0A, 0x1B, (byte)'Z' });
            JToken info = await _host.PostJson("api/BuildCommand/GetSBPLFileInfo", new { value = file });
            // Control bytes are shown by name: 0x1B as [ESC], 0x0D as [CR] and 0x0A as [LF].
            Assert.Contains("[ESC]A[CR][LF][ESC]Z", info.ToString());
            Assert.Equal("FMF004", (string)(await _host.PostJson("api/BuildCommand/GetSBPLFileInfo", new { value = file + ".none" }))["responseCode"]);

            // The byte 0x12 is named [DC2].
            JToken converted = await _host.PostJson("api/BuildCommand/ConvertUnicodeToControlCode", new { command = "\u0012PG" });
            Assert.Equal("[DC2]PG", (string)converted["responseMessage"]);
        }

        [Fact]
        public async Task GetSingleCommand_and_GetNexusNetworkCommand_build_PA_commands_with_lengths()
        {
            var config = new { configValues = new[] { new { name = "SPEED", value = "6", identifier = "PR" } } };
            string single = await _host.PostText("api/BuildCommand/x", config);
            string settings = "SPEED:6" + Environment.NewLine;
            string second = $"PR,{settings.Length},{settings}";
            Assert.Equal($"\u0012PA,{second.Length},{second}", single);

            string nexus = await _host.PostText("api/BuildCommand/GetNexusNetworkCommand", config);
            Assert.StartsWith("\u0012PA,", nexus);
            // The network variant puts an ACTIVATENET line right after the settings.
            Assert.Contains("SPEED:6" + Environment.NewLine + "ACTIVATENET:", nexus);
        }

        [Fact]
        public async Task GetFileUploadCommand_puts_the_file_after_the_formatted_header()
        {
            byte[] file = { 1, 2, 3 };
            // Command is a format string whose four places take the identifier, the file type, the
            // name and the byte count.
            var model = new { Identifier = "CA", FileType = "s", FileName = "a.bin", Base64Data = Convert.ToBase64String(file), Command = "\u0012DE,{0},{1},{2},{3}," };
            byte[] command = Convert.FromBase64String(await _host.PostText("api/BuildCommand/GetFileUploadCommand", model));
            // The header gives 3, the length of the decoded file, and the raw file bytes follow it
            // unchanged.
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("\u0012DE,CA,s,a.bin,3,").Concat(file), command);
        }

        [Fact]
        public async Task TestPrint_and_FontTestPrint_build_their_jobs()
        {
            // TestPrintType fills the {0} place of Command.
            Assert.Equal("\u001bA\u001bQ2\u001bZ", await _host.PostText("api/BuildCommand/TestPrint", new { TestPrintType = "2", Command = "\u001bA\u001bQ{0}\u001bZ" }));
            // The job is returned as a base64 string, with the font name taken from value.
            byte[] font = Convert.FromBase64String((string)await _host.PostJson("api/BuildCommand/FontTestPrint", new { value = "SB01" }));
            string job = System.Text.Encoding.ASCII.GetString(font);
            Assert.StartsWith("\u001bA", job);
            Assert.Contains("\u001bRH0,SB01,0,50,50,The quick brown fox", job);
        }
    }
}
