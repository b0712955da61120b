/*
 * Hosts the desktop shell around the local web UI: it builds the main Electron window and then
 * wires the IPC channels the page uses for window controls, file dialogs, exit confirmation,
 * updates and an external sign-in flow. Sign-in runs either in an in-app window whose page loads
 * are inspected for a result code, or in the system browser, where HandleAuthzCallback receives
 * the HTTP redirect and a background timer gives up after a fixed wait. The two system-browser
 * paths share _authCompleted and _loginCts: the IPC handler resets them and starts the timer, and
 * the callback or a cancel message stops it. InitAsync has to run first, because it is the only
 * place that loads the _appSettings the handlers and the callback read. Most handlers take the
 * first entry of the window list as the main window and answer on a matching "-reply" channel.
 */
using ElectronNET.API;
using ElectronNET.API.Entities;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using AIOTV2.Classes.Utils;
using System.Runtime.InteropServices;
using AIOTV2.Models;
using AIOTV2.Classes.Constants;
using Newtonsoft.Json;
using System.Net;
using System.Diagnostics;
using static System.Net.WebRequestMethods;
using AIOTV2.Classes.Helper;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using System.Web;

namespace AIOTV2.Classes.Services
{
    public class ElectronHostService : IElectronHostService
    {
        /// <summary>
        /// Injected configuration; it is only read in InitAsync, to bind the "appSettings" section.
        /// </summary>
        private readonly IConfiguration? _configuration;
        /// <summary>
        /// Set when the browser callback arrives for the current system-browser sign-in attempt. It
        /// is volatile because the IPC handler, the HTTP callback and the thread-pool timer task
        /// all touch it from different threads.
        /// </summary>
        private volatile bool _authCompleted;
        /// <summary>
        /// Cancels the pending timeout delay of the current system-browser attempt. A new source
        /// replaces it on each attempt, and it stays null until the first one.
        /// </summary>
        private CancellationTokenSource _loginCts;
        /// <summary>
        /// 180000 ms is a three-minute wait for the browser callback before the renderer is told
        /// the sign-in timed out.
        /// </summary>
        private const int ID_AUTH_LOGIN_TIMEOUT_MS = 180000;
        /// <summary>
        /// Bound in InitAsync and read later for the sign-in, logout, success, failure and invalid
        /// URLs.
        /// </summary>
        private AppSettings _appSettings;
        /// <summary>
        /// URL of the last system-browser sign-in attempt, stored when it is opened.
        /// </summary>
        private string _authURL;

        public ElectronHostService(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Binds the settings, creates the main window hidden, and shows it only when OnReadyToShow
        /// fires, so the user never sees an unpainted frame. Then it registers every IPC handler
        /// against that window.
        /// </summary>
        public async Task InitAsync()
        {
            // If the section is absent, Get returns null and every later read of _appSettings
            // fails.
            _appSettings = _configuration.GetSection("appSettings").Get<AppSettings>();
            var applicationName = String.Format("SATO All-In-One Tool [Version {0}]", _appSettings.AppVersion);

            var webPreferences = new WebPreferences()
            {
                NodeIntegration = true,
            };

            // Created before any other window, so it is the first entry in BrowserWindows, which
            // the handlers below look up as the main window.
            BrowserWindow MainWindow = await Electron.WindowManager.CreateWindowAsync(new BrowserWindowOptions()
            {
                MinWidth = 1360,
                MinHeight = 780,
                Show = false,
                BackgroundColor = "#fff",
                AutoHideMenuBar = true,
                WebPreferences = webPreferences
            }, "http://localhost");

            // Menu removal and maximizing happen while the window is still hidden, so it first
            // appears already maximized and without a menu.
            MainWindow.RemoveMenu();
            MainWindow.Maximize();
            MainWindow.OnReadyToShow += () => MainWindow.Show();

            // The titlebar handlers capture this window instance; the other handlers look the main
            // window up again when each message arrives.
            await RegisterIpcHandlers(MainWindow);
        }
        /// <summary>
        /// Logs out silently by loading the logout URL in a hidden window and watching where it
        /// ends up. When a load lands on a URL containing the sign-in address (the logout bounced
        /// back to login), the URL goes to the main window and the hidden window is closed.
        /// Failures are only logged and nothing is sent back, and if no load ever reaches the
        /// sign-in address the hidden window stays open without a reply.
        /// </summary>
        public async Task IDAuthSilentLogoutAsync(string logoutURL)
        {
            BrowserWindow logoutWindow;

            try
            {
                // An empty URL is turned into an exception so that it takes the same log-only path
                // as other failures.
                if (string.IsNullOrEmpty(logoutURL))
                {
                    throw new Exception("Logout URL is null or empty.");
                }

                // Read before the hidden window is created, so the reply target is the existing
                // main window.
                BrowserWindow MainWindow = Electron.WindowManager.BrowserWindows.First();

                var logoutOptions = new WebPreferences
                {
                    NodeIntegration = false
                };

                // Node integration is off for this window, so the remote logout page gets no Node
                // APIs.
                var logoutTask = Electron.WindowManager.CreateWindowAsync(new BrowserWindowOptions
                {
                    Show = false,
                    AutoHideMenuBar = true,
                    WebPreferences = logoutOptions
                }, logoutURL);

                logoutWindow = await logoutTask;

                // Fires on every completed load, including each redirect step. Only a load that
                // lands on the sign-in page acts.
                logoutWindow.WebContents.OnDidFinishLoad += async () =>
                {
                    string currentUrl = await logoutWindow.WebContents.GetUrl();

                    // A substring match, so any URL that embeds the configured sign-in address
                    // counts, query string included.
                    if (currentUrl.Contains(_appSettings.DalvaFenAuthLogin))
                    {
                        Electron.IpcMain.Send(MainWindow, "dalvafen-auth-logout-reply", currentUrl);
                        logoutWindow.Close();

                        LoggingUtil.Log("Info", "Successfully logged out DALVAFEN Auth account", "IDAuthSilentLogoutAsync");
                    }
                };

            }
            catch (Exception ex)
            {
               LoggingUtil.Log("Error", ex.Message, "IDAuthSilentLogoutAsync");
            }
        }
        /// <summary>
        /// HTTP endpoint that the system browser is redirected to after sign-in. It forwards the
        /// full URL to the main window, marks the attempt complete, cancels its timer, and
        /// redirects the browser tab to a success, failure or invalid page based on the code query
        /// value.
        /// </summary>
        public async Task HandleAuthzCallback(HttpContext context)
        {
            string url = context.Request.GetDisplayUrl();
            Console.WriteLine($"Authz Callback URL: {url}");

            // When "code" is missing, the cast yields null and the switch falls to default.
            string? code = (string?)context.Request.Query["code"];
            var mainWindow = Electron.WindowManager.BrowserWindows.FirstOrDefault();
            if (mainWindow != null)
            {
                // The whole URL is sent before the code is examined, so the renderer gets the raw
                // result whatever the code turns out to be.
                Electron.IpcMain.Send(mainWindow, "dalvafen-auth-login-defaultbrowser-reply", url);
            }
            // The callback came: the sign-in timeout stops waiting for it.
            _authCompleted = true;
            // Ends the pending Task.Delay in the timer task with TaskCanceledException, so no
            // timeout reply follows a real callback.
            _loginCts?.Cancel();

            // C001 goes to the success page; C000 and C002 to C004 go to the failure page; E001,
            // E002 and E999 go to the invalid page.
            switch (code)
            {
                case "C000":
                    // DALVAFEN Auth not logged in
                    LoggingUtil.Log("Info", "Authentication Failed - Not logged in (C000)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthFailureUrl);
                    break;
                case "C001":
                    // Success callback
                    LoggingUtil.Log("Info", "Authentication Success (C001)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthSuccessUrl);
                    break;
                case "C002":
                    // Unauthorized Error
                    LoggingUtil.Log("Info", "Authentication Failed - Unauthorized Error (C002)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthFailureUrl);
                    break;
                case "C003":
                    // User cancelled
                    LoggingUtil.Log("Info", "Authentication Failed - Users cancelled (C003)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthFailureUrl);
                    break;
                case "C004":
                    // User do not accept terms of use
                    LoggingUtil.Log("Info", "Authentication Failed - Users do not agree to the terms of use (C004)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthFailureUrl);
                    break;
                case "E001":
                    // Client ID not specified
                    LoggingUtil.Log("Info", "Authentication Failed - Client ID not specified (E001)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthInvalidUrl);
                    break;
                case "E002":
                    // Client ID do not exists
                    LoggingUtil.Log("Info", "Authentication Failed - Client ID does not exists (E002)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthInvalidUrl);
                    break;
                case "E999":
                    // DALVAFEN Auth Server Error
                    LoggingUtil.Log("Info", "Authentication Failed - An error occured with DALVAFEN AUTH (E999)", "HandleAuthzCallback");
                    context.Response.Redirect(_appSettings.DalvaFenAuthInvalidUrl);
                    break;
                // An unknown or missing code sets no redirect, so the browser tab gets whatever
                // default response the endpoint produces.
                default:
                    break;
            }
        }
        /// <summary>
        /// Registers one listener per channel on the process-wide IpcMain. Each handler replies,
        /// where it replies at all, by sending to the first window on a "-reply" or related
        /// channel.
        /// </summary>
        private async Task RegisterIpcHandlers(BrowserWindow browserWindow)
        {
            // Toggles the window: if it is already maximized it is restored, otherwise it is
            // maximized.
            Electron.IpcMain.On("titlebar-maximize-app", async (args) =>
            {
                bool maximize = await browserWindow.IsMaximizedAsync();

                if (maximize)
                {
                    browserWindow.Restore();
                }
                else
                {
                    browserWindow.Maximize();
                }
            });

            Electron.IpcMain.On("titlebar-minimize-app", (args) =>
            {
                browserWindow.Minimize();
            });

            // Exits immediately with code 0. Confirmation and log syncing go through the
            // "isDownloading" and "exit-confirmation" channels instead.
            Electron.IpcMain.On("titlebar-close-app", (args) =>
            {
                Electron.App.Exit(0);
            });

            // The payload is JSON that AssignSaveDialogOptions turns into a title, default path
            // and filter. The chosen path is sent back on "save-dialog-reply".
            Electron.IpcMain.On("save-dialog", async (args) =>
            {
                var MainWindow = Electron.WindowManager.BrowserWindows.First();

                var options = AssignSaveDialogOptions(args);

                string result = await Electron.Dialog.ShowSaveDialogAsync(MainWindow, options);

                Electron.IpcMain.Send(MainWindow, "save-dialog-reply", result);
            });

            // Same payload shape as the save dialog; the array of selected paths is sent back on
            // "select-file-reply".
            Electron.IpcMain.On("select-file", async (args) =>
            {
                var MainWindow = Electron.WindowManager.BrowserWindows.First();

                var options = AssignOpenDialogOptions(args);

                string[] result = await Electron.Dialog.ShowOpenDialogAsync(MainWindow, options);

                Electron.IpcMain.Send(MainWindow, "select-file-reply", result);
            });

            // The payload is compared as text: only "true" asks the user first, and any other
            // value goes straight to the sync-then-exit reply.
            Electron.IpcMain.On("isDownloading", async (data) =>
            {
                var mainWindow = Electron.WindowManager.BrowserWindows.First();
                if (data.ToString() == "true")
                {
                    var result = await Electron.Dialog.ShowMessageBoxAsync(new MessageBoxOptions("There are downloads in progress. Are you sure you want to close the application?")
                    {
                        Buttons = new string[] { "Yes", "No" },
                        Title = "Exit Confirmation"
                    });

                    // Response is the index of the clicked button, so 0 means "Yes". Choosing "No"
                    // sends nothing and the app keeps running.
                    if (result.Response == 0)
                    {
                        Electron.IpcMain.Send(mainWindow, "ready-to-sync-applogging-reply", "exit after sync completed");
                    }
                }
                else
                {
                    Electron.IpcMain.Send(mainWindow, "ready-to-sync-applogging-reply", "exit after sync completed");
                }
            });

            // The payload is JSON carrying the dialog title, description and button labels. Every
            // window except the main one is destroyed before the dialog opens, whichever button is
            // then chosen.
            Electron.IpcMain.On("exit-confirmation", async (args) =>
            {
                ExitConfirmationDialog options = JsonConvert.DeserializeObject<ExitConfirmationDialog>(args.ToString());
                var windows = Electron.WindowManager.BrowserWindows;
                var MainWindow = windows.First();

                foreach (var window in windows)
                {
                    // Windows are compared by Id, because each lookup yields new wrapper objects
                    // for the same windows.
                    if (window.Id != MainWindow.Id)
                    {
                        window.Destroy();
                    }
                }

                // okText is the first button, so a Response of 0 means the user confirmed and the
                // renderer is told to exit.
                var result = await Electron.Dialog.ShowMessageBoxAsync(new MessageBoxOptions(options.description)
                {
                    Buttons = new string[] { options.okText, options.cancelText },
                    Title = options.title
                });

                if (result.Response == 0)
                {
                    Electron.IpcMain.Send(MainWindow, "exit-dialog-ok", "ExitApp");
                }
            });

            // Sign-in inside the app: opens a visible 500x850 window at the URL in the payload and
            // checks the "code" query value after each load. C001 and C003 reply with the URL and
            // close the window. C002 loads the logout page and replies only if that lands on the
            // sign-in page. A bare sign-in domain root replies with an empty string.
            Electron.IpcMain.On("dalvafen-auth-login-electron", async (args) =>
            {
                // Despite its name, MainWindow holds the whole window list, and authWindow is its
                // first entry, the main window that receives replies, not the sign-in window.
                var MainWindow = Electron.WindowManager.BrowserWindows;
                var authWindow = MainWindow.First();

                var options = new WebPreferences
                {
                    NodeIntegration = false
                };

                var browserWindowOptions = new BrowserWindowOptions
                {
                    Show = true,
                    AutoHideMenuBar = true,
                    Width = 500,
                    Height = 850,
                    WebPreferences = options,
                    Title = "DALVAFEN Auth Login Portal"
                };

                // The window is created before the handlers below are attached, so loads that
                // finish before the attach are not seen.
                var loginTask = Electron.WindowManager.CreateWindowAsync(browserWindowOptions, args.ToString());

                BrowserWindow browserWindow = await loginTask;

                try
                {
                    browserWindow.WebContents.OnDidFinishLoad += async () =>
                    {
                        string currentUrl = await browserWindow.WebContents.GetUrl();

                        // Stays null when the URL cannot be parsed or has no "code" parameter;
                        // such loads fall through to the domain-root check.
                        string? code = null;
                        try
                        {
                            var uri = new Uri(currentUrl);
                            code = HttpUtility.ParseQueryString(uri.Query).Get("code");
                        }
                        catch
                        {
                            // Ignored
                        }

                        if (code == "C001")
                        {
                            Electron.IpcMain.Send(authWindow, "dalvafen-auth-login-electron-reply", currentUrl);
                            browserWindow.Close();
                            LoggingUtil.Log("Info", "Successfully logged in DALVAFEN Auth account", "dalvafen-auth-login-electron");
                        }
                        else if (code == "C002")
                        {
                            string logoutUrl = _appSettings.DalvaFenAuthLogout;
                            // Loading the logout page also fires this same load handler again, for
                            // the logout URL. The URL read just after decides whether a reply is
                            // sent; if it does not contain the sign-in address, the window stays
                            // open and nothing is sent.
                            await browserWindow.WebContents.LoadURLAsync(logoutUrl);

                            // Check if logout redirected to login
                            string logoutResultUrl = await browserWindow.WebContents.GetUrl();

                            if (logoutResultUrl.Contains(_appSettings.DalvaFenAuthLogin))
                            {
                                Electron.IpcMain.Send(authWindow, "dalvafen-auth-login-electron-reply", currentUrl);
                                browserWindow.Close();
                                LoggingUtil.Log("Info", "Login failed: account not authorized (C002)", "dalvafen-auth-login-electron");
                            }
                        }
                        else if (code == "C003")
                        {
                            Electron.IpcMain.Send(authWindow, "dalvafen-auth-login-electron-reply", currentUrl);
                            browserWindow.Close();
                            LoggingUtil.Log("Info", "User cancelled DALVAFEN Auth login (C003)", "dalvafen-auth-login-electron");
                        }
                        else if (currentUrl.Equals($"https://{_appSettings.DalvaFenAuthDomain}/", StringComparison.OrdinalIgnoreCase))
                        {
                            Electron.IpcMain.Send(authWindow, "dalvafen-auth-login-electron-reply", "");
                            browserWindow.Close();
                            LoggingUtil.Log("Warn", $"Unhandled or missing code in URL: {currentUrl}", "dalvafen-auth-login-electron");
                        }
                    };

                    // Fires for every close, including the closes done by the branches above, so
                    // the renderer also gets this message after each result reply.
                    browserWindow.OnClosed += () =>
                    {
                        Electron.IpcMain.Send(authWindow, "dalvafen-auth-login-electron-reply", "DALVAFEN Auth Login window closed");
                    };
                }
                catch(Exception ex)
                {
                    LoggingUtil.Log("Error", ex.Message, "dalvafen-auth-login-electron");
                }
            });

            // The payload is the logout URL; any result comes back on "dalvafen-auth-logout-reply"
            // from IDAuthSilentLogoutAsync.
            Electron.IpcMain.On("dalvafen-auth-logout-electron", async (args) =>
            {
                await IDAuthSilentLogoutAsync(args.ToString());
            });

            // System-browser sign-in: checks the URL, resets the shared state, stops any earlier
            // attempt's timer, opens the URL in the default browser, then starts a timer that
            // reports a timeout if no callback arrives.
            Electron.IpcMain.On("dalvafen-auth-login-defaultbrowser", async (args) =>
            {
                string requestedUrl = args?.ToString();
                // Anything but an absolute http or https URL is logged and dropped, so no external
                // program is launched and no reply is sent.
                if (!IsWebUrl(requestedUrl))
                {
                    LoggingUtil.Log("Error", "Login URL is not a valid http or https address.", "dalvafen-auth-login-defaultbrowser");
                    return;
                }

                // The flag is cleared before the new attempt starts, so a callback left over from
                // an earlier attempt cannot mark this one complete.
                _authCompleted = false;
                // Cancelling the old source ends that attempt's timer task through its
                // TaskCanceledException catch.
                _loginCts?.Cancel();
                _loginCts = new CancellationTokenSource();
                _authURL = requestedUrl;

                await Electron.Shell.OpenExternalAsync(_authURL);
                var mainWindow = Electron.WindowManager.BrowserWindows.First();

                // Started without awaiting, so the IPC handler returns at once while the timer
                // runs on the thread pool.
                _ = Task.Run(async () =>
                {
                    try
                    {
                        // After 180000 ms without cancellation, execution continues here. A
                        // callback cancels the token and ends the wait early instead.
                        await Task.Delay(ID_AUTH_LOGIN_TIMEOUT_MS, _loginCts.Token);
                        // Guards the short gap between the delay finishing and this check, in case
                        // the callback set the flag in that gap.
                        if (!_authCompleted)
                        {
                            _loginCts.Cancel(); // cancel timeout task
                            Electron.IpcMain.Send(mainWindow, "dalvafen-auth-login-defaultbrowser-reply", "USER_LOGIN_TIMEOUT");
                            Classes.Utils.LoggingUtil.Log("Warn", "DALVAFEN AUTH Login timeout. No callback received.", "dalvafen-auth-login-defaultbrowser");
                        }
                    }
                    catch (TaskCanceledException) // timeout has cancelled or login completed
                    {
                        // Reached whether the callback arrived, the user cancelled, or a newer
                        // attempt replaced the timer; the same message is logged in every case.
                        Classes.Utils.LoggingUtil.Log("Info", "Login timeout cancelled by user.", "dalvafen-auth-login-defaultbrowser");
                    }
                });
            });

            // Stops the timer of the current system-browser attempt and clears the completion
            // flag, then tells the main window the sign-in was cancelled.
            Electron.IpcMain.On("dalvafen-auth-login-defaultbrowser-cancel", async args => 
            {
                _loginCts?.Cancel();
                _authCompleted = false;
                var mainWindow = Electron.WindowManager.BrowserWindows.FirstOrDefault();
                if (mainWindow != null)
                {
                    Electron.IpcMain.Send(mainWindow, "dalvafen-auth-login-defaultbrowser-cancel-reply", "USER_LOGIN_CANCELLED");
                };
            });

            // Calls the helper synchronously and reports success only for an HTTP 200 when a
            // window exists. An exception whose message contains "UserLocal" maps to
            // "UserLocal_NotFound". A non-200 status or any other exception sends nothing.
            Electron.IpcMain.On("dalvafen-auth-logout-defaultbrowser", async args =>
            {
                HttpWebResponse? response = null;
                var mainWindow = Electron.WindowManager.BrowserWindows.FirstOrDefault();
                try
                {
                    response = DALVAFENAuthHelper.RequestSATOAPI_U005(true);
                    if (response.StatusCode == HttpStatusCode.OK && mainWindow != null)
                    {
                        Electron.IpcMain.Send(mainWindow, "dalvafen-auth-logout-defaultbrowser-reply", "USER_LOGOUT_SUCCESS");
                    }
                }
                catch (Exception ex)
                {
                    if (ex.Message.Contains("UserLocal") && mainWindow != null)
                    {
                        Electron.IpcMain.Send(mainWindow, "dalvafen-auth-logout-defaultbrowser-reply", "UserLocal_NotFound");
                    }
                }
                finally
                {
                    // Closing the response in finally releases its connection on every path,
                    // success or exception.
                    response?.Close();
                }
            });


            // Opens a visible window at the URL in the payload. The window is not tracked here, so
            // the "exit-confirmation" and "exitAppOnly" handlers destroy it as a non-main window.
            Electron.IpcMain.On("LaunchNewWindow", async (args) =>
            {
                var mainWindow = Electron.WindowManager.BrowserWindows.First();

                var options = new BrowserWindowOptions
                {
                    Show = true,
                    BackgroundColor = "#fff"
                };

                var viewerWindow = Electron.WindowManager.CreateWindowAsync(options, args.ToString());
            });


            // Clears stored data in the main window's session. No reply is sent, so the renderer
            // cannot tell when it finished.
            Electron.IpcMain.On("ClearStorageData", async args => {
                var mainWindow = Electron.WindowManager.BrowserWindows.First();
                await mainWindow.WebContents.Session.ClearStorageDataAsync();
            });


            // Hides only the window whose Id matches the first window; every other window stays
            // visible. Afterwards "completed" is sent on "getBrowserInfo" to the now-hidden main
            // window.
            Electron.IpcMain.On("hideMainOnly", (args) =>
            {
                var mainWindow = Electron.WindowManager.BrowserWindows.First();
                var viewOrWindows = Electron.WindowManager.BrowserWindows;

                foreach (var viewOrWindow in viewOrWindows)
                {
                    if (mainWindow.Id == viewOrWindow.Id)
                    {
                        viewOrWindow.Hide();
                    }
                }

                Electron.IpcMain.Send(mainWindow, "getBrowserInfo", "completed");
            });


            // Destroys every window but the main one and kills every process named "Main". It then
            // exits Electron, and Environment.Exit ends this .NET process as well.
            Electron.IpcMain.On("exitAppOnly", (args) =>
            {
                var windows = Electron.WindowManager.BrowserWindows;
                var MainWindow = windows.First();

                foreach (var window in windows)
                {
                    if (window.Id != MainWindow.Id)
                    {
                        window.Destroy();
                    }
                }

                foreach (Process proc in Process.GetProcessesByName("Main"))
                {
                    proc.Kill();
                }

                Electron.App.Exit(0);
                Environment.Exit(0);
            });


            Electron.IpcMain.On("update-app-now", (args) =>
            {
                string thisAppPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                string updaterPath = System.IO.Path.Combine(thisAppPath, "..", "..", "..", "updater.exe");
                string mainAppPath = System.IO.Path.Combine(thisAppPath, "..", "..", "Main.exe");
                // The Main.exe path is quoted so that a folder name with spaces stays one argument
                // after -restartapp.
                string arguments = "/checknow -minuseractions -restartapp \"" + mainAppPath + "\"";

                // Blocks this handler's thread for one second before the updater is launched.
                Thread.Sleep(1000); //Wait to ensure file is not in use        
                LoggingUtil.Log("Info", updaterPath, "AppVersionController");
                LoggingUtil.Log("Info", mainAppPath, "AppVersionController");

                // Electron exits right after starting the updater, leaving the updater to run on
                // its own with the restart arguments.
                Process.Start(updaterPath, arguments);
                Electron.App.Exit(0);
            });
        }

        private static bool IsWebUrl(string? url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }

        /// <summary>
        /// Deserializes the save request and picks a default folder, file name and single-extension
        /// filter from its type. For example, type "csv" with customFileName "report" gives
        /// CSV_FILE_PATH\report.csv with a CSV filter.
        /// </summary>
        private SaveDialogOptions AssignSaveDialogOptions(object args)
        {
            var options = JsonConvert.DeserializeObject<IPCSaveFile>(args.ToString());
            var saveDialogOptions = new SaveDialogOptions();
            // The title comes from the request's description field, whatever the type.
            saveDialogOptions.Title = options.description;

            switch (options.type)
            {
                case "text":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.TEXT_FILE_PATH, $"{options.customFileName}.txt");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Text File", Extensions = new string[] { "txt" } }
                    };
                    break;
                case "csv":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.CSV_FILE_PATH, $"{options.customFileName}.csv");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "CSV File", Extensions = new string[] { "csv" } }
                    };
                    break;
                case "image_jpg":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.IMAGE_FILE_PATH, $"{options.customFileName}.jpg");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Image File", Extensions = new string[] { "jpg" } }
                    };
                    break;
                case "image_png":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.IMAGE_FILE_PATH, $"{options.customFileName}.png");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Image File", Extensions = new string[] { "png" } }
                    };
                    break;
                case "aiotnfc":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.NFC_CONFIG_PATH, $"{options.customFileName}.AIOTNFC");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "AIOT NFC Configuration File", Extensions = new string[] { "AIOTNFC" } }
                    };
                    break;
                case "package_clone":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.CLONE_CONFIG_PATH, $"{options.customFileName}.pkg");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Package File", Extensions = new string[] { "pkg" } }
                    };
                    break;
                case "sumika_package_clone":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.CLONE_CONFIG_PATH, $"{options.customFileName}.{options.customFileExtensions[0]}");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Clone File", Extensions = new string[] { options.customFileExtensions[0] } }
                    };
                    break;
                case "printer_config":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.PRINTER_CONFIG_PATH, $"{options.customFileName}.xml");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Printer Configuration File", Extensions = new string[] { "xml" } }
                    };
                    break;
                case "export_printerLog_bin":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.PRINTER_LOG_PATH, $"{options.customFileName}.bin");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Binary File", Extensions = new string[] { "bin" } }
                    };
                    break;
                case "export_printerLog_txt":
                    saveDialogOptions.DefaultPath = Path.Combine(FilePathConstant.PRINTER_LOG_PATH, $"{options.customFileName}.txt");
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "Text File", Extensions = new string[] { "txt" } }
                    };
                    break;
                // An unknown type sets no default path and offers an all-files filter, so the
                // dialog opens at the platform's default location.
                default:
                    saveDialogOptions.Filters = new FileFilter[]
                    {
                            new FileFilter { Name = "All Files", Extensions = new string[] { "*" } }
                    };
                    break;
            }

            return saveDialogOptions;
        }
        /// <summary>
        /// Reads the same payload shape as the save dialog. Its type chooses the filters, and for
        /// some types also a default folder or a single-file property; unknown types get an
        /// all-files filter only.
        /// </summary>
        private OpenDialogOptions AssignOpenDialogOptions(object args)
        {
            var options = JsonConvert.DeserializeObject<IPCSaveFile>(args.ToString());
            var openDialogOptions = new OpenDialogOptions
            {
                Title = options.description
            };

            switch (options.type)
            {
                case "SendSBPL":
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "Text File", Extensions = new string[] { "txt" } },
                        new FileFilter { Name = "Print File", Extensions = new string[] { "prn" } },
                        new FileFilter { Name = "All Files", Extensions = new string[] { "*" } }
                    };
                    break;
                // The first filter joins every format listed after it, so it is the selection the
                // dialog starts with. The MNG entry also accepts png.
                case "imageUpload_ALL":
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "All Supported Image Files", Extensions = new string[] { "bmp", "gif", "jpg", "jpeg", "png", "mng", "jng", "ico", "cur", "tif", "tiff", "tga", "pcx", "wbmp", "wmf", "emf", "j2k", "jp2", "j2c", "jpc", "pgx", "ras", "pnm", "pgm", "ppm" } },
                        new FileFilter { Name = "BMP File", Extensions = new string[] { "bmp" } },
                        new FileFilter { Name = "GIF File", Extensions = new string[] { "gif" } },
                        new FileFilter { Name = "JPG File", Extensions = new string[] { "jpg", "jpeg" } },
                        new FileFilter { Name = "PNG File", Extensions = new string[] { "png" } },
                        new FileFilter { Name = "MNG File", Extensions = new string[] { "mng", "jng", "png" } },
                        new FileFilter { Name = "ICO CUR File", Extensions = new string[] { "ico", "cur" } },
                        new FileFilter { Name = "TIF File", Extensions = new string[] { "tif", "tiff" } },
                        new FileFilter { Name = "TGA File", Extensions = new string[] { "tga" } },
                        new FileFilter { Name = "PCX File", Extensions = new string[] { "pcx" } },
                        new FileFilter { Name = "WBMP File", Extensions = new string[] { "wbmp" } },
                        new FileFilter { Name = "WMF EMF File", Extensions = new string[] { "wmf", "emf" } },
                        new FileFilter { Name = "JP2 File", Extensions = new string[] { "j2k", "jp2" } },
                        new FileFilter { Name = "JPC File", Extensions = new string[] { "j2c", "jpc" } },
                        new FileFilter { Name = "PGX File", Extensions = new string[] { "pgx" } },
                        new FileFilter { Name = "RAS File", Extensions = new string[] { "ras" } },
                        new FileFilter { Name = "PNM File", Extensions = new string[] { "pnm", "pgm", "ppm" } }
                    };
                    break;
                case "imageUpload_GRA":
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "Image Files", Extensions = new string[] { "bmp", "gif", "jpg", "jpeg", "png" } },
                        new FileFilter { Name = "BMP File", Extensions = new string[] { "bmp" } },
                        new FileFilter { Name = "GIF File", Extensions = new string[] { "gif" } },
                        new FileFilter { Name = "JPG File", Extensions = new string[] { "jpg", "jpeg" } },
                        new FileFilter { Name = "PNG File", Extensions = new string[] { "png" } },
                    };
                    break;
                case "xml":
                    openDialogOptions.DefaultPath = FilePathConstant.PRINTER_CONFIG_PATH;
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "XML File", Extensions = new string[] { "xml" } }
                    };
                    break;
                case "text":
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "Text File", Extensions = new string[] { "txt" } }
                    };
                    break;
                case "package":
                    // Both package types open in the firmware folder; only the filter differs.
                    openDialogOptions.DefaultPath = FilePathConstant.FIRMWARE_PATH;
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "Package File", Extensions = new string[] { "pkg" } }
                    };
                    break;
                case "sumika_package":
                    openDialogOptions.DefaultPath = FilePathConstant.FIRMWARE_PATH;
                    // The extensions come straight from the payload, so the caller decides which
                    // package formats are offered.
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "All Supported Package Files", Extensions = options.customFileExtensions }
                    };
                    break;
                case "loadGraphics":
                    openDialogOptions.Properties = new OpenDialogProperty[] { OpenDialogProperty.openFile };
                    // The start folder comes from the payload's directory field rather than a
                    // fixed constant. Both casings of the extension are listed in the filter.
                    openDialogOptions.DefaultPath = options.directory;
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "DLF File", Extensions = new string[] { "DLF", "dlf" } }
                    };
                    break;
                case "loadFonts":
                    openDialogOptions.Properties = new OpenDialogProperty[] { OpenDialogProperty.openFile };
                    openDialogOptions.DefaultPath = options.directory;
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "DFF File", Extensions = new string[] { "DFF", "dff" } }
                    };
                    break;
                default:
                    openDialogOptions.Filters = new FileFilter[]
                    {
                        new FileFilter { Name = "All Files", Extensions = new string[] { "*" } }
                    };
                    break;
            }

            return openDialogOptions;
        }

    }
}
