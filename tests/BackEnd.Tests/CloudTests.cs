using AIOTV2.Classes.Helper;
using CloudWebApi;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>Jobs that use the cloud web API, with its replacement running where the settings point.</summary>
    [Collection("host")]
    public sealed class CloudTests : IDisposable
    {
        private readonly BackEndHost _host;
        private readonly CloudService _cloud = StartCloud();

        public CloudTests(BackEndHost host)
        {
            _host = host;
            // The front end asks for the common info first; it hands the settings to the jobs
            // that read them from there.
            _host.GetJson("api/Common/GetCommonInfo").GetAwaiter().GetResult();
        }

        public static CloudService StartCloud() => CloudService.Start("http://127.0.0.1:5101", Path.Combine(AppContext.BaseDirectory, "CloudWebApi.seed.json"));

        /// <summary>
        /// This is synchronous because xUnit calls IDisposable here, so both async calls are
        /// blocked on with GetResult.
        /// </summary>
        public void Dispose()
        {
            _cloud.DisposeAsync().AsTask().GetAwaiter().GetResult();
            // EnsureSuccessStatusCode throws if RemoveLocalProfile fails, so a failed clean-up
            // also fails the test that just ran.
            _host.Client.GetAsync("api/UserManagement/RemoveLocalProfile").GetAwaiter().GetResult().EnsureSuccessStatusCode();
        }

        private static object User(string email) => new { Email = email, Name = "Tester", CompanyName = "Labels Inc" };

        [Fact]
        public async Task CheckForInternetConnection_follows_the_ping_URL()
        {
            Assert.True((bool)await _host.GetJson("api/Common/CheckForInternetConnection"));
            await _cloud.App.StopAsync();
            Assert.False((bool)await _host.GetJson("api/Common/CheckForInternetConnection"));
        }

        [Fact]
        public async Task RegisterUser_stores_the_user_once_and_accepts_a_repeat()
        {
            (await _host.Send(HttpMethod.Post, "api/UserManagement/RegisterUser", User("New@Example.com"))).EnsureSuccessStatusCode();
            Assert.Equal("Tester", (string)_cloud.Users["new@example.com"]["Name"]);
            Assert.Equal(CommonHelper.GetComputerId(), (string)_cloud.Users["new@example.com"]["ComputerId"]);
            // The cloud answers UMF006 for a known e-mail, and the job still keeps the user locally.
            (await _host.Send(HttpMethod.Post, "api/UserManagement/RegisterUser", User("new@example.com"))).EnsureSuccessStatusCode();
            Assert.Single(_cloud.Users);
        }

        [Fact]
        public async Task UpdateUser_and_GetUserByEmail_go_through_the_cloud()
        {
            await _host.Send(HttpMethod.Post, "api/UserManagement/RegisterUser", User("update@example.com"));
            JToken updated = await _host.PostJson("api/UserManagement/UpdateUser", new { Email = "update@example.com", CompanyName = "Tags Ltd" });
            Assert.True((bool)updated["isReadyToSync"]);
            // The e-mail here has spaces around it and is in upper case, and the test expects it
            // to still find the user that was updated above.
            JToken user = await _host.PostJson("api/UserManagement/GetUserByEmail", new { Email = " UPDATE@example.com " });
            Assert.Equal("Tags Ltd", (string)user["companyName"]);
            // An unknown e-mail is expected to answer HTTP 500, not 404 or an empty body, so Send
            // is used because PostJson would fail on the status.
            Assert.Equal(500, (int)(await _host.Send(HttpMethod.Post, "api/UserManagement/GetUserByEmail", new { Email = "nobody@example.com" })).StatusCode);

            await _host.Send(HttpMethod.Post, "api/UserManagement/RegisterUser", User("first+labels@example.com"));
            // An address with a plus sign in it must come back with its own company name, so the
            // "+" survives the trip unchanged.
            Assert.Equal("Labels Inc", (string)(await _host.PostJson("api/UserManagement/GetUserByEmail", new { Email = "first+labels@example.com" }))["companyName"]);
        }

        [Fact]
        public async Task An_issued_authentication_code_verifies_and_a_wrong_one_is_refused()
        {
            await _host.Send(HttpMethod.Post, "api/UserManagement/RegisterUser", User("code@example.com"));
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UserManagement/GetAuthenticationCode", new { Email = "code@example.com" }))["responseCode"]);
            string code = _cloud.AuthenticationCodes["code@example.com"].Code;
            // This picks a code that is always different from the issued one: if the issued code
            // is "000000", the wrong one is "000001"; otherwise it is "000000".
            string wrong = code == "000000" ? "000001" : "000000";
            // The wrong code is tried first, and it must not stop the right code from being
            // accepted afterwards.
            Assert.Equal("UMF004", (string)(await _host.PostJson("api/UserManagement/VerifyAuthenticationCode", new { Email = "code@example.com", AuthenticationCode = wrong }))["responseCode"]);
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/UserManagement/VerifyAuthenticationCode", new { Email = "code@example.com", AuthenticationCode = code }))["responseCode"]);
        }

        [Fact]
        public async Task AppVersion_reads_the_new_features_page_and_the_latest_version()
        {
            JToken features = await _host.GetJson("api/AppVersion/GetNewFeaturesURL");
            Assert.Equal("GEN000", (string)features["responseCode"]);
            Assert.Contains("What's new in 2.0.0", (string)features["responseMessage"]);
            JToken version = await _host.GetJson("api/AppVersion/GetVersionInfo");
            Assert.Equal("2.1.0", (string)version["latestVersion"]);
            Assert.Equal("2.0.0", (string)version["currentVersion"]);
        }

        [Fact]
        public async Task RegisterMachine_records_this_machine_and_resets_the_offline_date()
        {
            await _host.GetJson("api/AppVersion/OfflineDTIsMax");
            Assert.NotEqual(0, LiteDBHelper.OfflineCheckCollection.Count());
            JToken registered = await _host.GetJson("api/AppVersion/RegisterMachine");
            Assert.Equal("GEN000", (string)registered["responseCode"]);
            Assert.True(_cloud.Machines.ContainsKey(CommonHelper.GetComputerId()));
            Assert.Equal(0, LiteDBHelper.OfflineCheckCollection.Count());
        }

        [Fact]
        public async Task GetAccessRightsList_answers_the_rights_of_the_user()
        {
            JToken rights = await _host.PostJson("api/Common/GetAccessRightsList", new { Email = "admin@example.com" });
            // Both the module ids and their order must match, and error_message must be an empty
            // string rather than missing.
            Assert.Equal(new[] { "M_ADMIN", "M_FIRMWARE" }, rights["accessRightsList"].Select(r => (string)r["moduleID"]));
            Assert.Equal("", (string)rights["error_message"]);
        }

        [Fact]
        public async Task SyncUACFunctionList_refreshes_the_cached_keys()
        {
            await _host.GetJson("api/UserAccess/SyncUACFunctionList");
            JToken keys = await _host.GetJson("api/UserAccess/GetUACFunctionList?userType=SATO_USER");
            // The list is read back after the sync, and both the keys and their order must match.
            Assert.Equal(new[] { "F001", "F002", "F003", "F004" }, keys.Select(k => (string)k["functionKey"]));
        }

        [Fact]
        public async Task SyncDatabaseTable_replaces_the_RFID_tables()
        {
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/EasyRFIDConfig/SyncDatabaseTable", new { TableName = "EasyRFIDConfig" }))["responseCode"]);
            // The list is looked up by model, region and firmware, so the DogBone inlay must be
            // among the rows that the sync brought in for that combination.
            JToken list = await _host.PostJson("api/EasyRFIDConfig/GetEasyRFIDConfigList", new { PrinterModel = "CL4NX 203dpi", RegionCode = "US", FWversion = "1.13.2-r1" });
            Assert.Contains(list["easyRFIDConfigList"], r => (string)r["inlay_Name"] == "DogBone");
        }

        [Fact]
        public async Task SaveAndApply_SyncDatabase_stores_the_conversion_rows()
        {
            (await _host.Client.GetAsync("api/SaveAndApply/SyncDatabase")).EnsureSuccessStatusCode();
            Assert.Equal(3, LiteDBHelper.SaveAndApplyConversionCollection.Count());
            // Left empty again, as the other save-and-apply tests expect.
            LiteDBHelper.SaveAndApplyConversionCollection.DeleteAll();
        }

        [Fact]
        public async Task SyncLocalAppLoggingToCloud_sends_the_logs_and_removes_them_locally()
        {
            // This adds one log entry with no printer; the function key SYNC01 is passed as the
            // last path segment.
            await _host.PostJson("api/AppLogging/AddGeneralAppLoggingNoPrinter/SYNC01");
            JToken synced = await _host.PostJson("api/AppLogging/SyncLocalAppLoggingToCloud");
            Assert.Equal("GEN000", (string)synced["responseCode"]);
            Assert.Contains(_cloud.AppLogs, l => (string)l["FunctionKey"] == "SYNC01");
            Assert.True((bool)(await _host.GetJson("api/AppLogging/IsEmptylogging"))["responseObj"]);
            // A second sync finds nothing left to send and answers ALE001 instead of GEN000.
            Assert.Equal("ALE001", (string)(await _host.PostJson("api/AppLogging/SyncLocalAppLoggingToCloud"))["responseCode"]);
        }

        [Fact]
        public async Task Firmware_download_paths_follow_the_series_folder_and_delete_stays_inside_it()
        {
            // The snake_case names match the JSON the SAS jobs read. The file name and extension
            // are joined as "name.extension" in the expected path.
            var request = new { file_name = "CL4NX_1.14.0", extension = "pkg", directory = "Main", printerSeries = "CL4NX Series" };
            JToken begin = await _host.PostJson("api/SAS/DownloadBeginAPI", request);
            // The responseMessage of DownloadBeginAPI carries the local target path, which is
            // Firmware, then the directory, then the series folder, then the file.
            string path = (string)begin["responseMessage"];
            Assert.EndsWith(Path.Combine("Firmware", "Main", "CLNX", "CL4NX_1.14.0.pkg"), path);
            // Starting the download also stores an MD5 row keyed by the file name, with the value
            // the test expects.
            Assert.Contains(LiteDBHelper.FirmwareMD5Collection.FindAll(), f => f.FirmwareVer == "CL4NX_1.14.0" && f.MD5 == "d41d8cd98f00b204e9800998ecf8427e");
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/SAS/OpenFirmwarePath", request))["responseCode"]);

            // A file is written at that path so that DeleteFirmware has something to remove.
            File.WriteAllText(path, "package");
            // Offline, the program's own series table names the same folder.
            await _cloud.App.StopAsync();
            Assert.Equal("GEN000", (string)(await _host.PostJson("api/SAS/DeleteFirmware", request))["responseCode"]);
            Assert.False(File.Exists(path));
            // This passes fWPath directly, outside the series folder, and expects GEN002 instead
            // of a deletion.
            JToken outside = await _host.PostJson("api/SAS/DeleteFirmware", new { fWPath = Path.Combine(BackEndHost.Home, "Documents", "other.pkg"), printerSeries = "CL4NX Series" });
            Assert.Equal("GEN002", (string)outside["responseCode"]);
        }
    }
}
