/*
 * Runs the backend's account, support-request and app-storage routes against a cloud service and
 * an OnlineServiceHost seeded from OnlineServices.seed.json, both started fresh for each test
 * while the BackEndHost is shared through the "host" collection. Tests that need a signed-in user
 * first take tokens from the services host and register them through StoreSignedInUser, and the
 * backend then works with those tokens. Dispose removes the local profile before shutting the two
 * services down, so each test begins with no stored user.
 */
using System.IO.Compression;
using AIOTV2.Classes.Helper;
using CloudWebApi;
using Newtonsoft.Json.Linq;
using OnlineServices;

namespace BackEnd.Tests
{
    /// <summary>Sign-in, support tickets and the firmware app storage, with their stand-ins running.</summary>
    [Collection("host")]
    public sealed class OnlineServicesTests : IDisposable
    {
        private readonly BackEndHost _host;
        private readonly CloudService _cloud = CloudTests.StartCloud();
        private readonly OnlineServiceHost _services;

        public OnlineServicesTests(BackEndHost host)
        {
            _host = host;
            // The seed file is read from the test output folder.
            _services = OnlineServiceHost.Start(Path.Combine(AppContext.BaseDirectory, "OnlineServices.seed.json"));
            // Blocks on one GetCommonInfo request before each test body, since a constructor
            // cannot await.
            _host.GetJson("api/Common/GetCommonInfo").GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            // The profile is removed while the services host is still running, and this keeps a
            // stored user from reaching the next test, where several tests call Single() or
            // Count() on the local user collection.
            _host.Client.GetAsync("api/UserManagement/RemoveLocalProfile").GetAwaiter().GetResult();
            _services.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _cloud.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        /// <summary>Signs the account in and keeps it as the local user, as the front end does after a sign-in.</summary>
        private async Task StoreSignedInUser(string email, string refreshToken = null)
        {
            // SignIn hands out an access token, its expiry text and a refresh token for the
            // account.
            var (access, expires, refresh) = _services.SignIn(email);
            // A given refreshToken replaces the issued one, which lets a test store a token the
            // services host will refuse, as "revoked" below.
            var user = new { Email = email, Name = "Local", Access_Token = access, Access_Token_Expires = expires, Refresh_Token = refreshToken ?? refresh };
            (await _host.Send(HttpMethod.Post, "api/UserManagement/RegisterUser", user)).EnsureSuccessStatusCode();
        }

        [Fact]
        public async Task ProcessSatoRedirectUrl_turns_the_redirect_tokens_into_the_user()
        {
            var (access, expires, refresh) = _services.SignIn("user@example.com");
            // The expiry is escaped so any characters it holds stay inside one query value; the
            // code parameter is sent but not checked here.
            string url = $"http://localhost:5000/authz_callback?code=C001&access_token={access}&access_token_expires={Uri.EscapeDataString(expires)}&refresh_token={refresh}";
            JToken user = await _host.PostJson("api/UserManagement/ProcessSatoRedirectUrl", new { value = url });
            Assert.Equal("user@example.com", (string)user["email"]);
            Assert.Equal("Labels Inc", (string)user["companyName"]);
            // The stored refresh token differs from the issued one, and the issued one is gone
            // from the services host, so processing the URL spent it on a refresh.
            Assert.NotEqual(refresh, (string)user["refresh_Token"]);
            Assert.False(_services.RefreshTokens.ContainsKey(refresh));
        }

        [Fact]
        public async Task GetCommonInfo_refreshes_the_stored_users_tokens_and_a_rejected_refresh_removes_the_user()
        {
            await StoreSignedInUser("operator@printvendor.example");
            // Single() holds because Dispose removed the previous test's profile.
            string before = LiteDBHelper.UserLocalCollection.FindAll().Single().Refresh_Token;
            JToken info = await _host.GetJson("api/Common/GetCommonInfo");
            Assert.Equal("SATO_USER", (string)info["responseObj"]["userType"]);
            Assert.NotEqual(before, LiteDBHelper.UserLocalCollection.FindAll().Single().Refresh_Token);

            // This user carries a refresh token the services host does not know, so
            // GetCommonInfo's refresh fails, the answer drops to a guest and the local collection
            // ends up empty.
            await StoreSignedInUser("user@example.com", refreshToken: "revoked");
            JToken guest = await _host.GetJson("api/Common/GetCommonInfo");
            Assert.Equal("GUEST", (string)guest["responseObj"]["userType"]);
            Assert.Equal(0, LiteDBHelper.UserLocalCollection.Count());
        }

        [Fact]
        public async Task GetPrinterPasswords_answers_the_passwords_held_for_the_serial()
        {
            // The serial is sent as a bare JSON string; with no stored user the backend answers
            // UserLocal_NotFound.
            JToken noUser = await _host.PostJson("api/PrinterAuthentication/GetPrinterPasswords", "STANDIN0001");
            Assert.Equal("UserLocal_NotFound", (string)noUser["message"]);

            await StoreSignedInUser("user@example.com");
            JToken passwords = await _host.PostJson("api/PrinterAuthentication/GetPrinterPasswords", "STANDIN0001");
            Assert.True((bool)passwords["success"]);
            Assert.Equal("m-0001", (string)passwords["data"]["manager_password"]);
            JToken unknown = await _host.PostJson("api/PrinterAuthentication/GetPrinterPasswords", "UNKNOWN");
            Assert.Equal("HTTP_ERROR_404", (string)unknown["message"]);
        }

        [Fact]
        public async Task ReportTicketIssue_uploads_the_zipped_logs_and_records_the_request()
        {
            // The backend zips this log folder for the upload, and the marker file proves the
            // archive came from it.
            string logs = Path.Combine(BackEndHost.Home, "Documents", "AIOTv2Files", "AIOTv2Log");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "marker.log"), "ticket test");
            // The ticket fields go by position: param6 is the subject and param2 the requester
            // email, as JsonObjectAssert checks.
            var ticket = new { param1 = "Ann", param2 = "ann@example.com", param3 = "Labels Inc", param4 = "0123", param5 = true, param6 = "Printer offline", param7 = "It stopped." };
            JToken response = await _host.PostJson("api/ZendeskAPI/ReportTicketIssue", ticket);
            Assert.Equal("GEN000", (string)response["responseCode"]);

            JsonObjectAssert(_services.Requests.Single(), "Printer offline", "ann@example.com");
            var upload = _services.Uploads.Values.Single();
            using var zip = new ZipArchive(new MemoryStream(upload.Data));
            Assert.Contains(zip.Entries, e => e.Name == "marker.log");
        }

        /// <summary>
        /// Requests holds System.Text.Json objects, so this reads them with that API rather than
        /// JToken; each ticket must carry exactly one upload.
        /// </summary>
        private static void JsonObjectAssert(System.Text.Json.Nodes.JsonObject request, string subject, string email)
        {
            Assert.Equal(subject, (string)request["subject"]);
            Assert.Equal(email, (string)request["requester"]["email"]);
            Assert.Single(request["comment"]["uploads"].AsArray());
        }

        [Fact]
        public async Task GetAppsList_lists_the_storage_apps_the_files_on_disk_and_the_series()
        {
            string firmware = Path.Combine(BackEndHost.Home, "Documents", "AIOTv2Files", "Firmware", "Main", "CLNX");
            Directory.CreateDirectory(firmware);
            // An older package on disk shows up in fileNameList by its name without the extension,
            // apart from the storage apps.
            File.WriteAllText(Path.Combine(firmware, "CL4NX_1.13.0.pkg"), "old");

            JToken list = await _host.PostJson("api/SAS/GetAppsList");
            Assert.Null((string)list["error_message"]);
            Assert.Equal(new[] { "CL4NX firmware 1.14.0", "CL4-SXR firmware 2.0.1" }, list["data"].Select(a => (string)a["name"]));
            // Download links point at the services host's file route on port 5102.
            Assert.Equal("http://127.0.0.1:5102/files/CL4NX_1.14.0.pkg", (string)list["data"][0]["download_url"]);
            Assert.Contains("CL4NX_1.13.0", list["fileNameList"].Select(f => (string)f));
            Assert.Contains(list["printerSeries"], s => (string)s["name"] == "CL4NX Series");
        }
    }
}
