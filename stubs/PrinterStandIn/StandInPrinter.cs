// Plain stand-in for a label printer, written from the replies that the back end parses. It listens
// on 127.0.0.1 (raw TCP and UDP discovery on the same port number) and, when asked, behind a
// pseudo-terminal that the printer SDK opens as a USB port. It keeps its settings per group, its
// stored files and the jobs it was sent, and answers DC2 commands and ESC A..ESC Z jobs.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace PrinterStandIn
{
    public sealed partial class StandInPrinter : IDisposable
    {
        public class Options
        {
            public int Port { get; set; } = 9100;
            public string Model { get; set; } = "CL4NX 203dpi";
            public string Serial { get; set; } = "STANDIN0001";
            public string Firmware { get; set; } = "1.13.2-r1";
            public bool AuthenticationEnabled { get; set; }
            public string Password { get; set; } = "0000";
            public bool Usb { get; set; }
            public string Address { get; set; } = "127.0.0.1";
            public bool Https { get; set; }
        }

        private const char STX = '\x02', ETX = '\x03', EOT = '\x04', ACK = '\x06', NAK = '\x15', DC2 = '\x12', ESC = '\x1B';
        private static readonly Encoding Bytes = Encoding.Latin1;
        private static readonly string[] Roles = { "", "manager", "service", "factory" };

        private const int ReplyChunk = 8192;
        private readonly Options _options;
        private readonly object _lock = new object();
        private TcpListener _listener;
        private UdpClient _discovery;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        /// <summary>Settings by group (a two-letter identifier), each a list of KEY:VALUE rows in order.</summary>
        public Dictionary<string, List<KeyValuePair<string, string>>> Settings { get; } = new Dictionary<string, List<KeyValuePair<string, string>>>();
        /// <summary>Stored files by "application/type" folder ("SB/1" TrueType fonts, "SB/0" bitmap fonts and logos, "CA/8" display files, "im/f" preview images) and name.</summary>
        public Dictionary<string, Dictionary<string, byte[]>> Files { get; } = new Dictionary<string, Dictionary<string, byte[]>>();
        /// <summary>Every ESC A..ESC Z job, and every package, in the order they came.</summary>
        public List<string> Jobs { get; } = new List<string>();
        public List<(string Name, byte[] Data)> Packages { get; } = new List<(string, byte[])>();

        public bool Online { get; private set; } = true;
        public int LoggedInRole { get; private set; }
        public bool AuthenticationEnabled { get; set; }
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
        public string UsbPath { get; private set; }
        public int Reboots { get; private set; }
        private int _failedLogins;

        public StandInPrinter(Options options)
        {
            _options = options;
            AuthenticationEnabled = options.AuthenticationEnabled;
            Settings["IL"] = Rows("IPv4_ADDRESS_LAN:" + options.Address, "MACADDRESS:02:00:00:00:00:01", "DHCPv4_LAN:0", "IPv4_SUBNETMASK_LAN:255.0.0.0", "IPv4_DEFGATEWAY_LAN:0.0.0.0", "PROTOCOL:0");
            Settings["IW"] = Rows("IPv4_ADDRESS_WLAN:0.0.0.0", "MACADDRESS:02:00:00:00:00:02", "DHCPv4_WLAN:1", "IPv4_SUBNETMASK_WLAN:255.255.255.0", "WLANMODE:0", "ESSID:Labels");
            Settings["PR"] = Rows("PRINT_SPEED:6", "PRINT_DARKNESS:3", "PRINT_MODE:TT");
            Settings["CA"] = Rows("SPEED:6", "LEVEL:3", "TYPE:0", "SENSOR:0", "LANGUAGE:EN", "UNIT:0", "CURRENTSTATUS:1");
            Settings["SB"] = Rows("PROTOCOL:0", "STATUS5:0");
        }

        private static List<KeyValuePair<string, string>> Rows(params string[] rows) =>
            rows.Select(r => r.Split(':', 2)).Select(p => new KeyValuePair<string, string>(p[0], p[1])).ToList();

        public void Start()
        {
            IPAddress address = IPAddress.Parse(_options.Address);
            _listener = new TcpListener(address, _options.Port);
            _listener.Start();
            _discovery = new UdpClient(new IPEndPoint(address, Port));
            if (_options.Https)
            {
                _ = ServeWebPages(address);
            }
            _ = AcceptLoop();
            _ = DiscoveryLoop();
            if (_options.Usb)
            {
                UsbPath = StartPseudoTerminal();
            }
        }

        private async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(async () =>
                {
                    using (client)
                    {
                        await Serve(client.GetStream(), _stop.Token);
                    }
                });
            }
        }

        /// <summary>Answers GetTCPIPList's question with the printer's model.</summary>
        private async Task DiscoveryLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    UdpReceiveResult question = await _discovery.ReceiveAsync(_stop.Token);
                    if (Encoding.ASCII.GetString(question.Buffer) == "DISCOVER")
                    {
                        byte[] answer = Encoding.ASCII.GetBytes(_options.Model);
                        await _discovery.SendAsync(answer, answer.Length, question.RemoteEndPoint);
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Reads one message at a time: what came before the line fell quiet, or a whole DC2 DA
        /// package once its announced bytes have arrived. A message whose link has ended gets no
        /// reply; only the USB port is served again after that.
        /// </summary>
        internal async Task Serve(Stream stream, CancellationToken stop)
        {
            var message = new List<byte>();
            byte[] chunk = new byte[65536];
            while (!stop.IsCancellationRequested)
            {
                int read;
                using (var quiet = CancellationTokenSource.CreateLinkedTokenSource(stop))
                {
                    if (message.Count > 0 && !AwaitsPackageBytes(message))
                    {
                        quiet.CancelAfter(40);
                    }
                    try
                    {
                        read = await stream.ReadAsync(chunk, 0, chunk.Length, quiet.Token);
                    }
                    catch (OperationCanceledException) when (!stop.IsCancellationRequested)
                    {
                        read = -1;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                }
                if (read > 0)
                {
                    message.AddRange(chunk.Take(read));
                    continue;
                }
                if (message.Count > 0)
                {
                    byte[] reply = Bytes.GetBytes(Handle(Bytes.GetString(message.ToArray())));
                    message.Clear();
                    // A long reply goes out in chunks, as a printer sends it; an ended link gets none.
                    for (int sent = 0; read != 0 && sent < reply.Length; sent += ReplyChunk)
                    {
                        try
                        {
                            await stream.WriteAsync(reply, sent, Math.Min(ReplyChunk, reply.Length - sent), stop);
                            await stream.FlushAsync(stop);
                            if (sent + ReplyChunk < reply.Length)
                            {
                                await Task.Delay(2, stop);
                            }
                        }
                        catch (Exception)
                        {
                            return;
                        }
                    }
                }
                if (read == 0 && !(stream is MasterStream))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// True while a DC2 DA,name,length, or DE,app,type,name,length, header has come with fewer
        /// bytes than it announced.
        /// </summary>
        private static bool AwaitsPackageBytes(List<byte> message)
        {
            if (message.Count < 4 || message[0] != DC2 || message[1] != 'D' || (message[2] != 'A' && message[2] != 'E') || message[3] != ',')
            {
                return false;
            }
            int fields = message[2] == 'A' ? 2 : 4;
            string head = Bytes.GetString(message.Skip(4).Take(Math.Min(message.Count - 4, 512)).ToArray());
            string[] parts = head.Split(',', fields + 1);
            if (parts.Length <= fields || !int.TryParse(parts[fields - 1], out int length))
            {
                return false;
            }
            int headerLength = 4 + parts.Take(fields).Sum(p => p.Length + 1);
            return message.Count < headerLength + length;
        }

        /// <summary>Handles one message and answers the reply (empty for none).</summary>
        internal string Handle(string message)
        {
            lock (_lock)
            {
                // A whole job may come wrapped in STX..ETX, and padding after it is ignored.
                if (message.StartsWith(STX))
                {
                    message = message.TrimEnd('\0');
                }
                if (message.Length > 1 && message[0] == STX && message[message.Length - 1] == ETX)
                {
                    message = message.Substring(1, message.Length - 2);
                }
                if (message.StartsWith(DC2))
                {
                    return HandleDc2(message.Substring(1));
                }
                if (message.StartsWith(ESC + "A") || message.StartsWith("^A"))
                {
                    return HandleJobs(message);
                }
                return NAK.ToString();
            }
        }

        /// <summary>One or more ESC A..ESC Z jobs; a job with no end is refused.</summary>
        private string HandleJobs(string message)
        {
            char esc = message[0];
            var replies = new StringBuilder();
            List<string> job = null;
            foreach (string command in Commands(message, esc))
            {
                if (command == "A")
                {
                    job = new List<string>();
                }
                else if (command == "Z" && job != null)
                {
                    replies.Append(HandleJob(job));
                    job = null;
                }
                else
                {
                    job?.Add(command);
                }
            }
            if (job != null)
            {
                replies.Append(NAK);
            }
            return replies.ToString();
        }

        /// <summary>The commands of one job, each without its leading ESC (or ^ in the SBPL2 form).</summary>
        private string HandleJob(List<string> commands)
        {
            Jobs.Add(string.Concat(commands.Select(c => ESC + c)));
            foreach (string command in commands)
            {
                if (command == "@" || command == "]")
                {
                    Online = false;
                }
                else if (command == "OL")
                {
                    Online = true;
                }
                else
                {
                    HandleJobCommand(command);
                }
            }
            return AfterLabel(commands) ?? ACK.ToString();
        }

        private string Frame(string body) => STX + body + ETX;

        private string HandleDc2(string command)
        {
            command = command.TrimEnd(EOT);
            string name = command.Length >= 2 ? command.Substring(0, 2) : command;
            string rest = command.Length > 3 ? command.Substring(3) : "";
            switch (name)
            {
                case "PG":
                    return Frame(_options.Model.Contains("EP18") ? NexusStatus() : StatusFields());
                case "PB":
                    return Frame(Dump(rest));
                case "PA":
                    return Apply(rest);
                case "DU":
                    return Frame(DeviceInfo());
                case "PC":
                    return Frame(DeviceInfo() + GraphicsSlots());
                case "PS":
                    return Authenticate(rest);
                case "DC":
                    Reboots++;
                    LoggedInRole = 0;
                    Online = true;
                    return ACK.ToString();
                case "DA":
                    return InstallPackage(rest);
                case "PK":
                    // The clone package: every settings group, after the separator comma.
                    return Frame("PK," + "CLONE " + _options.Model + "\r\n" + Dump(""));
                default:
                    return HandleFileCommand(name, rest) ?? NAK.ToString();
            }
        }

        /// <summary>Labels waiting to print; while there are any the printer is not on standby.</summary>
        public int Queued { get; set; }

        private string StatusFields() =>
            $"PG,PS{(Queued > 0 ? 2 : Online ? 0 : 4)},RS0,RE1,PE1,EN00,BT2,CS{(AuthenticationEnabled ? 1 : 0)},LG{LoggedInRole},Q{Queued:D6}";

        /// <summary>The status rows a Nexus-type printer answers: 16 ready, 17 offline.</summary>
        private string NexusStatus() =>
            $"\r\nPD0: \r\nSTATUS:{(Online ? 16 : 17)}\r\nWARNING:No Warnings\r\n";

        private bool Locked => AuthenticationEnabled && LoggedInRole == 0;

        /// <summary>The groups asked for (all when none), each as "ID,length,\r\n" then its KEY:VALUE rows.</summary>
        private string Dump(string group)
        {
            IEnumerable<string> groups = string.IsNullOrEmpty(group) ? Settings.Keys : new[] { group };
            var dump = new StringBuilder();
            foreach (string id in groups.Where(Settings.ContainsKey))
            {
                string rows = string.Concat(Settings[id].Select(r => $"{r.Key}:{r.Value}\r\n"));
                dump.Append($"{id},{rows.Length},\r\n{rows}");
            }
            return dump.ToString();
        }

        /// <summary>
        /// PA,length, then one or more ID,length,rows segments (joined by commas): writes each
        /// group's KEY:VALUE rows; the CA password rows are checked, not stored.
        /// </summary>
        private string Apply(string content)
        {
            int comma = content.IndexOf(',');
            if (comma < 0 || Locked)
            {
                return NAK.ToString();
            }
            string body = content.Substring(comma + 1);
            var segments = new List<(string Id, string Rows)>();
            int at = 0;
            while (at < body.Length)
            {
                string[] head = body.Substring(at).Split(',', 3);
                if (head.Length < 3 || !int.TryParse(head[1], out int length) || head[2].Length < length)
                {
                    return NAK.ToString();
                }
                segments.Add((head[0], head[2].Substring(0, length)));
                at += head[0].Length + head[1].Length + 2 + length;
                if (at < body.Length && body[at] == ',')
                {
                    at++;
                }
                else if (at < body.Length && body.Substring(at).Trim('\r', '\n').Length > 0)
                {
                    return NAK.ToString();
                }
                else
                {
                    break;
                }
            }
            foreach (var (id, text) in segments)
            {
                if (!ApplyRows(id, text))
                {
                    return NAK.ToString();
                }
            }
            return segments.Count > 0 ? ACK.ToString() : NAK.ToString();
        }

        private bool ApplyRows(string id, string text)
        {
            var rows = text.Split('\n').Select(r => r.TrimEnd('\r')).Where(r => r.Contains(':')).Select(r => r.Split(':', 2)).ToList();
            if (!Settings.TryGetValue(id, out var group))
            {
                Settings[id] = group = new List<KeyValuePair<string, string>>();
            }
            foreach (string[] row in rows)
            {
                string key = row[0].Trim(), value = row[1].Trim();
                if (key is "LABELH" or "LABELV" or "SUPERPASS" or "SERVICEPASS")
                {
                    if (value != _options.Password)
                    {
                        return false;
                    }
                    continue;
                }
                if (key == "ACTIVATENET")
                {
                    continue;
                }
                if (id == "CA" && key == "CURRENTSTATUS")
                {
                    Online = value == "1";
                }
                int index = group.FindIndex(r => r.Key == key);
                var pair = new KeyValuePair<string, string>(key, value);
                if (index >= 0)
                {
                    group[index] = pair;
                }
                else
                {
                    group.Add(pair);
                }
            }
            return true;
        }

        private string DeviceInfo() =>
            $"MODEL:{_options.Model}\r\nUSB_SN:{_options.Serial}\r\nSERIAL_NO:{_options.Serial}\r\nFIRMWARE:{_options.Firmware}\r\n";

        /// <summary>
        /// PS,0 logs out; PS,1,target,length,role,password[,password2] logs in: 00 success,
        /// 01 wrong password, 02 restricted after three failures, 03 already logged in. The target
        /// 1 (unlock the panel) gets no reply.
        /// </summary>
        private string Authenticate(string content)
        {
            string[] parts = content.Split(',');
            if (parts.Length == 1 && parts[0] == "0")
            {
                LoggedInRole = 0;
                return Frame("00");
            }
            if (parts.Length < 5 || parts[0] != "1")
            {
                return NAK.ToString();
            }
            string target = parts[1];
            int role = int.TryParse(parts[3], out int number) ? number : Array.IndexOf(Roles, parts[3].ToLowerInvariant());
            string code;
            if (role < 1 || role > 3)
            {
                return NAK.ToString();
            }
            if (_failedLogins >= 3)
            {
                code = "02";
            }
            else if (parts[4] != _options.Password)
            {
                _failedLogins++;
                code = "01";
            }
            else if (LoggedInRole == role)
            {
                code = "03";
            }
            else
            {
                _failedLogins = 0;
                LoggedInRole = role;
                code = "00";
            }
            return target == "1" ? "" : Frame(code);
        }

        /// <summary>DA,name,length,bytes: a .pkg or .abin package with all its bytes is accepted.</summary>
        private string InstallPackage(string content)
        {
            string[] parts = content.Split(',', 3);
            if (parts.Length < 3 || !int.TryParse(parts[1], out int length) || length == 0 || parts[2].Length != length
                || !(parts[0].EndsWith(".pkg", StringComparison.OrdinalIgnoreCase) || parts[0].EndsWith(".abin", StringComparison.OrdinalIgnoreCase)))
            {
                return NAK.ToString();
            }
            Packages.Add((parts[0], Bytes.GetBytes(parts[2])));
            return ACK.ToString();
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener?.Stop();
            _web?.Stop();
            _discovery?.Dispose();
            StopPseudoTerminal();
        }
    }
}
