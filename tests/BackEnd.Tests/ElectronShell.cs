using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>
    /// The stand-in Electron shell (stubs/ElectronShell) running the back end the way the real shell
    /// starts it, with a home folder of its own; it reports what it does as JSON lines.
    /// </summary>
    public sealed class ElectronShell : IDisposable
    {
        /// <summary>
        /// The script is found by going five folders up from the test output folder, so this
        /// depends on how deep the build output sits.
        /// </summary>
        private static readonly string ShellScript = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "ElectronShell", "main.js"));

        private readonly Process _shell;
        private readonly ConcurrentQueue<JObject> _events = new ConcurrentQueue<JObject>();
        public int WebPort { get; }
        public HttpClient Client { get; }
        public string Home { get; } = Path.Combine(Path.GetTempPath(), "shell-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The paths and the message-box reply are passed to the script as they are. A webPort of 0
        /// means a free port is picked.
        /// </summary>
        public ElectronShell(string savePath = "", string openPath = "", int messageBoxResponse = 0, string install = null, int webPort = 0)
        {
            WebPort = webPort == 0 ? FreePort() : webPort;
            foreach (string folder in new[] { "Documents", ".config", ".local/share" })
            {
                Directory.CreateDirectory(Path.Combine(Home, folder));
            }
            // Each list element becomes one argument with no shell quoting, so an empty save or
            // open path is still passed as an empty argument.
            var start = new ProcessStartInfo("node", new[]
            {
                ShellScript, "--backend", Path.Combine(AppContext.BaseDirectory, "BackEnd.dll"),
                "--socket-port", FreePort().ToString(), "--web-port", WebPort.ToString(),
                "--save-path", savePath, "--open-path", openPath, "--message-box-response", messageBoxResponse.ToString(),
            })
            {
                // Stdin is redirected for Send. Stdout and stderr are redirected so that both can
                // be read asynchronously.
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            if (install != null)
            {
                start.ArgumentList.Add("--install");
                start.ArgumentList.Add(install);
            }
            // HOME is set only in the child's environment, so the test process and its shared
            // BackEndHost keep their own HOME.
            start.Environment["HOME"] = Home;
            _shell = Process.Start(start);
            _shell.OutputDataReceived += (s, e) =>
            {
                if (e.Data != null && e.Data.StartsWith("{"))
                {
                    _events.Enqueue(JObject.Parse(e.Data));
                }
            };
            // Stderr is read and thrown away, which keeps that pipe drained so the child does not
            // block writing to it.
            _shell.ErrorDataReceived += (s, e) => { };
            _shell.BeginOutputReadLine();
            _shell.BeginErrorReadLine();
            // Redirects are turned off so that a test can see a 302 answer and its Location header
            // itself.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://localhost:{WebPort}/"), Timeout = TimeSpan.FromSeconds(60) };
            // Started once the last IPC channel is registered.
            WaitFor(e => (string)e["event"] == "ipc-registered" && (string)e["channel"] == "update-app-now", 90);
        }

        private static int FreePort()
        {
            // Port 0 makes the OS choose a free loopback port. The listener is stopped so that the
            // shell can bind that port instead.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public IEnumerable<JObject> Events => _events;

        /// <summary>
        /// WaitForExit(0) returns at once; it is true only if the process has already ended.
        /// </summary>
        public bool Exited => _shell.WaitForExit(0);

        /// <summary>The first reported event that matches, waiting for it up to the timeout.</summary>
        public JObject WaitFor(Func<JObject, bool> match, int seconds = 20)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < end)
            {
                // Enumerating the concurrent queue takes a snapshot, so events can keep arriving
                // while it is scanned.
                JObject found = _events.FirstOrDefault(match);
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(50);
            }
            // The timeout lists every event seen, one per line, so a failing test shows what the
            // shell did report.
            throw new TimeoutException("no such event; seen: " + string.Join("\n", _events.Select(e => e.ToString(Formatting.None))));
        }

        public JObject WaitForReply(string channel, int seconds = 20) =>
            WaitFor(e => (string)e["event"] == "ipc-reply" && (string)e["channel"] == channel, seconds);

        public void Send(object command)
        {
            // The shell reads one JSON object per line, and Flush makes it see the command at
            // once.
            _shell.StandardInput.WriteLine(JsonConvert.SerializeObject(command));
            _shell.StandardInput.Flush();
        }

        public void Ipc(string channel, object args) => Send(new { ipc = channel, args });

        public void Dispose()
        {
            if (!_shell.HasExited)
            {
                // Kill(true) also ends the back end the shell started, not only node.
                _shell.Kill(true);
            }
            _shell.WaitForExit(10000);
            Client.Dispose();
        }
    }
}
