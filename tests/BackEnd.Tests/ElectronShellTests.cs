using Newtonsoft.Json.Linq;
using OnlineServices;

namespace BackEnd.Tests
{
    /// <summary>The jobs the Electron shell starts, through the stand-in shell.</summary>
    [Collection("host")]
    public class ElectronShellTests
    {
        /// <summary>
        /// A null window matches any window. The tests use 1 for the main window and 2 for the
        /// window opened after it.
        /// </summary>
        private static bool Is(JObject e, string name, int? window = null) => (string)e["event"] == name && (window == null || (int?)e["id"] == window);

        [Fact]
        public void Start_shows_and_maximises_the_main_window_and_registers_the_channels()
        {
            using var shell = new ElectronShell();
            JObject created = shell.WaitFor(e => Is(e, "window-created"));
            // The main window loads the back end on the shell's own web port.
            Assert.Equal($"http://localhost:{shell.WebPort}", (string)created["url"]);
            shell.WaitFor(e => Is(e, "window-maximized", 1));
            shell.WaitFor(e => Is(e, "window-shown", 1));
            // The test expects exactly 17 IPC channels to be registered.
            Assert.Equal(17, shell.Events.Count(e => Is(e, "ipc-registered")));
        }

        [Fact]
        public void Title_bar_channels_toggle_maximise_minimise_and_close_the_app()
        {
            using var shell = new ElectronShell();
            shell.WaitFor(e => Is(e, "window-maximized", 1));
            shell.Ipc("titlebar-maximize-app", "");
            // The main window starts maximised, so the maximise channel toggles it back to
            // restored.
            shell.WaitFor(e => Is(e, "window-restored", 1));
            shell.Ipc("titlebar-minimize-app", "");
            shell.WaitFor(e => Is(e, "window-minimized", 1));
            shell.Ipc("titlebar-close-app", "");
            shell.WaitFor(e => Is(e, "app-exit"));
        }

        [Fact]
        public void Dialogs_answer_with_the_chosen_paths_and_the_message_boxes_with_their_replies()
        {
            using var shell = new ElectronShell(savePath: "/tmp/chosen.txt", openPath: "/tmp/picked.pkg");
            // The channel's arguments are a JSON string, not an object, so they are passed already
            // serialised.
            shell.Ipc("save-dialog", "{\"type\":\"csv\",\"description\":\"Save summary\",\"customFileName\":\"summary\"}");
            Assert.Equal("/tmp/chosen.txt", (string)shell.WaitForReply("save-dialog-reply")["data"]);
            // The default save path is built from the type and the custom file name, so type csv
            // with summary gives "CSV File/summary.csv".
            Assert.EndsWith(Path.Combine("CSV File", "summary.csv"), (string)shell.WaitFor(e => Is(e, "save-dialog"))["options"]["defaultPath"]);

            shell.Ipc("select-file", "{\"type\":\"package\",\"description\":\"Open\"}");
            JToken picked = shell.WaitForReply("select-file-reply")["data"];
            // The reply may be an array of paths or a single string, so both forms are turned into
            // a sequence before comparing.
            Assert.Equal(new[] { "/tmp/picked.pkg" }, picked.Type == JTokenType.Array ? picked.Select(p => (string)p) : new[] { (string)picked });

            shell.Ipc("isDownloading", "true");
            Assert.Equal("exit after sync completed", (string)shell.WaitForReply("ready-to-sync-applogging-reply")["data"]);
            // While a download is running, the shell shows exactly one message box and answers
            // with the reply given by messageBoxResponse.
            Assert.Single(shell.Events, e => Is(e, "message-box"));

            shell.Ipc("exit-confirmation", "{\"title\":\"Exit\",\"description\":\"Exit now?\",\"okText\":\"OK\",\"cancelText\":\"Cancel\"}");
            Assert.Equal("ExitApp", (string)shell.WaitForReply("exit-dialog-ok")["data"]);
        }

        [Fact]
        public void Window_channels_open_hide_and_clear()
        {
            using var shell = new ElectronShell();
            shell.Ipc("LaunchNewWindow", "http://localhost:1/viewer");
            shell.WaitFor(e => Is(e, "window-created") && (string)e["url"] == "http://localhost:1/viewer");
            shell.Ipc("ClearStorageData", "");
            shell.WaitFor(e => Is(e, "storage-cleared", 1));
            shell.Ipc("hideMainOnly", "");
            shell.WaitFor(e => Is(e, "window-hidden", 1));
            Assert.Equal("completed", (string)shell.WaitForReply("getBrowserInfo")["data"]);
            // Hiding the main window only must leave the second window untouched.
            Assert.DoesNotContain(shell.Events, e => Is(e, "window-hidden", 2));
        }

        [Fact]
        public async Task ExitAppOnly_ends_the_shell_process_named_Main_and_the_back_end()
        {
            using var shell = new ElectronShell();
            shell.Ipc("LaunchNewWindow", "http://localhost:1/viewer");
            shell.WaitFor(e => Is(e, "window-created", 2));
            shell.Ipc("exitAppOnly", "");
            // The second window closes first, and then the shell process itself must exit.
            shell.WaitFor(e => Is(e, "window-closed", 2));
            // A single 20-second deadline covers both waiting for the shell to exit and waiting
            // for the back end to stop answering.
            DateTime end = DateTime.UtcNow.AddSeconds(20);
            while (!shell.Exited && DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
            }
            Assert.True(shell.Exited);
            bool answers = true;
            while (answers && DateTime.UtcNow < end)
            {
                try
                {
                    // A successful request means the back end is still up, so the loop keeps
                    // polling every 100 ms. A refused connection throws HttpRequestException and
                    // ends the loop.
                    await shell.Client.GetAsync("api/UserAccess");
                    Thread.Sleep(100);
                }
                catch (HttpRequestException)
                {
                    answers = false;
                }
            }
            Assert.False(answers, "the back end still answers");
        }

        [Fact]
        public void Update_app_now_starts_the_updater_beside_the_installed_app_and_exits()
        {
            string folder = Path.Combine(Path.GetTempPath(), "shell-install-" + Guid.NewGuid().ToString("N"));
            using var shell = new ElectronShell(install: folder);
            shell.Ipc("update-app-now", "");
            shell.WaitFor(e => Is(e, "app-exit"), 30);
            // The updater runs on its own, so its log may still be being written when the shell exits.
            string log = Path.Combine(folder, "updater.log");
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            // This waits until the log exists and has at least five lines, one for the program and
            // one for each argument, or until ten seconds pass.
            while ((!File.Exists(log) || File.ReadAllLines(log).Length < 5) && DateTime.UtcNow < end)
            {
                Thread.Sleep(100);
            }
            string[] started = File.ReadAllLines(log);
            string bin = Path.Combine(folder, "app", "resources", "bin");
            // The updater is expected three folders above resources/bin, and the app to restart
            // two folders above it, with the flags in this exact order.
            Assert.Equal(new[] { Path.Combine(bin, "..", "..", "..", "updater.exe"), "/checknow", "-minuseractions", "-restartapp", Path.Combine(bin, "..", "..", "Main.exe") }, started);
        }

        [Fact]
        public async Task LaunchFileExplorer_and_OpenFirmwarePath_show_the_folder_through_the_shell()
        {
            using var shell = new ElectronShell();
            // The FontProfileDir name in value2 picks the folder that the shell is asked to show.
            var explorer = await shell.Client.PostAsync("api/Common/LaunchFileExplorer", Json(new { value = "", value2 = "FontProfileDir" }));
            explorer.EnsureSuccessStatusCode();
            Assert.EndsWith(Path.Combine("AIOTv2Files", "Font Profiles"), (string)shell.WaitFor(e => Is(e, "show-item-in-folder"))["path"]);

            var firmware = await shell.Client.PostAsync("api/SAS/OpenFirmwarePath", Json(new { file_name = "CL4NX_1.14.0", extension = "pkg", directory = "Main", printerSeries = "CL4NX Series" }));
            firmware.EnsureSuccessStatusCode();
            // The firmware path shown must end in the directory, then the series folder, then the
            // file, the same layout that DownloadBeginAPI answers.
            shell.WaitFor(e => Is(e, "show-item-in-folder") && ((string)e["path"]).EndsWith(Path.Combine("Main", "CLNX", "CL4NX_1.14.0.pkg")));
        }

        private static StringContent Json(object body) =>
            new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");

        [Fact]
        public async Task Sign_in_windows_follow_the_sign_in_pages()
        {
            await using var services = OnlineServiceHost.Start(Path.Combine(AppContext.BaseDirectory, "OnlineServices.seed.json"));
            using var shell = new ElectronShell();

            shell.Ipc("dalvafen-auth-login-electron", "https://127.0.0.1:5443/login?redirect_uri=https%3A%2F%2F127.0.0.1%3A5443%2Fsuccess");
            JObject login = shell.WaitFor(e => Is(e, "window-loaded") && ((string)e["url"]).Contains("/login"));
            // The form in the login window, chosen by its id, is filled with the user field and
            // submitted.
            shell.Send(new { submit = (int)login["id"], fields = new { user_id = "user@example.com" } });
            string signedIn = (string)shell.WaitForReply("dalvafen-auth-login-electron-reply")["data"];
            Assert.Contains("code=C001", signedIn);
            Assert.Contains("access_token=", signedIn);
            // The sign-in window closes once the reply carrying the code and access token has been
            // sent.
            shell.WaitFor(e => Is(e, "window-closed", (int)login["id"]));

            shell.Ipc("dalvafen-auth-logout-electron", "https://127.0.0.1:5443/logout");
            Assert.StartsWith("https://127.0.0.1:5443/login", (string)shell.WaitForReply("dalvafen-auth-logout-reply")["data"]);
        }

        [Fact]
        public async Task Default_browser_sign_in_gets_its_callback_and_can_be_cancelled()
        {
            // The shell on the README's web port, and the browser sent to the callback the settings name.
            using var shell = new ElectronShell(webPort: 8001);
            // The callback address comes from appsettings.json, so it stays in step with what the
            // back end serves.
            string callbackUrl = (string)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")))["appSettings"]["DalvaFenAuthCallbackUrl"];
            shell.Ipc("dalvafen-auth-login-defaultbrowser", "https://127.0.0.1:5443/login");
            shell.WaitFor(e => Is(e, "open-external") && (string)e["url"] == "https://127.0.0.1:5443/login");

            HttpResponseMessage callback = await shell.Client.GetAsync(callbackUrl + "?code=C001&access_token=a");
            // The back end answers the callback with a 302 to /success, which shows because the
            // client does not follow redirects.
            Assert.Equal(System.Net.HttpStatusCode.Redirect, callback.StatusCode);
            Assert.Equal("https://127.0.0.1:5443/success", callback.Headers.Location.ToString());
            Assert.Contains("code=C001", (string)shell.WaitForReply("dalvafen-auth-login-defaultbrowser-reply")["data"]);

            shell.Ipc("dalvafen-auth-login-defaultbrowser-cancel", "");
            Assert.Equal("USER_LOGIN_CANCELLED", (string)shell.WaitForReply("dalvafen-auth-login-defaultbrowser-cancel-reply")["data"]);

            shell.Ipc("dalvafen-auth-logout-defaultbrowser", "");
            // With no user stored locally, sign-out answers UserLocal_NotFound.
            Assert.Equal("UserLocal_NotFound", (string)shell.WaitForReply("dalvafen-auth-logout-defaultbrowser-reply")["data"]);

            // With a signed-in user kept locally, the sign-in service ends the session (U005).
            await using var cloud = CloudTests.StartCloud();
            await using var services = OnlineServiceHost.Start(Path.Combine(AppContext.BaseDirectory, "OnlineServices.seed.json"));
            var (access, expires, refresh) = services.SignIn("user@example.com");
            var user = new { Email = "user@example.com", Name = "User", Access_Token = access, Access_Token_Expires = expires, Refresh_Token = refresh };
            (await shell.Client.PostAsync("api/UserManagement/RegisterUser", Json(user))).EnsureSuccessStatusCode();
            shell.Ipc("dalvafen-auth-logout-defaultbrowser", "");
            shell.WaitFor(e => Is(e, "ipc-reply") && (string)e["data"] == "USER_LOGOUT_SUCCESS");
            Assert.Empty(services.Sessions);
        }
    }
}
