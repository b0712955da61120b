// The stand-in printer's stored files, its graphics slots, and its label preview (a plain drawing
// of the job's text fields, not a renderer of the printer language).
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace PrinterStandIn
{
    public sealed partial class StandInPrinter
    {
        private const int PreviewWidth = 832, PreviewHeight = 400, PreviewHeaderLength = 154;

        /// <summary>Graphics stored by jobs: slot 1 or 2, kind GRA, BMP or PCX, and id.</summary>
        public Dictionary<(int Slot, string Kind, string Id), byte[]> Graphics { get; } = new Dictionary<(int, string, string), byte[]>();

        /// <summary>Lines of the configuration list served at /static/downloads/configList.txt.</summary>
        public List<string> ConfigList { get; } = new List<string> { "000 Factory default" };

        private bool _previewToFile;
        private string _previewFileName;
        private bool _previewOutput;
        private int _slot = 1;

        private Dictionary<string, byte[]> Folder(string app, string type)
        {
            string key = app + "/" + type;
            if (!Files.TryGetValue(key, out var folder))
            {
                Files[key] = folder = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            }
            return folder;
        }

        /// <summary>The DC2 file commands (DF list, DE store, DG get, DH delete, PO preview output); null for one this printer does not know.</summary>
        private string HandleFileCommand(string name, string rest)
        {
            string[] parts = rest.Split(',');
            switch (name)
            {
                case "DF" when parts.Length >= 2:
                    var names = Folder(parts[0], parts[1]).Keys.ToList();
                    return Frame(string.Join(",", new[] { names.Count.ToString() }.Concat(names)));
                case "DE":
                    return StoreFile(rest);
                case "DG" when parts.Length >= 4:
                    string wanted = rest.Substring(parts[0].Length + parts[1].Length + parts[2].Length + 3);
                    return Folder(parts[0], parts[1]).TryGetValue(wanted, out byte[] file)
                        ? Frame(file.Length + "," + Bytes.GetString(file))
                        : NAK.ToString();
                case "DH" when parts.Length == 3 && parts[2] == "1":
                    Folder(parts[0], parts[1]).Clear();
                    return ACK.ToString();
                case "DH" when parts.Length >= 5:
                    string deleted = rest.Substring(parts[0].Length + parts[1].Length + parts[2].Length + parts[3].Length + 4);
                    return Folder(parts[0], parts[1]).Remove(deleted) ? ACK.ToString() : NAK.ToString();
                case "PO":
                    _previewOutput = parts[0] == "0";
                    return "";
                default:
                    return null;
            }
        }

        /// <summary>DE,app,type,name,length,bytes.</summary>
        private string StoreFile(string content)
        {
            string[] parts = content.Split(',', 5);
            if (parts.Length < 5 || !int.TryParse(parts[3], out int length) || parts[4].Length != length || Locked)
            {
                return NAK.ToString();
            }
            Folder(parts[0], parts[1])[parts[2]] = Bytes.GetBytes(parts[4]);
            return ACK.ToString();
        }

        /// <summary>Length of the binary data a graphics command carries, from its own header, or -1.</summary>
        private static int BinaryLength(string job, int at)
        {
            // GIB www hhh iii raster, or GB www hhh raster: widths in 8-dot bytes, heights in 8-dot blocks.
            if (string.CompareOrdinal(job, at, "GIB", 0, 3) == 0 && at + 12 <= job.Length
                && int.TryParse(job.Substring(at + 3, 3), out int w) && int.TryParse(job.Substring(at + 6, 3), out int h))
            {
                return 12 + w * h * 8;
            }
            if (string.CompareOrdinal(job, at, "GB", 0, 2) == 0 && at + 8 <= job.Length
                && int.TryParse(job.Substring(at + 2, 3), out w) && int.TryParse(job.Substring(at + 5, 3), out h))
            {
                return 8 + w * h * 8;
            }
            // PI iii,lllll,data (PCX) or GT iii,lllll,data (BMP).
            if ((string.CompareOrdinal(job, at, "PI", 0, 2) == 0 || string.CompareOrdinal(job, at, "GT", 0, 2) == 0)
                && at + 12 <= job.Length && job[at + 5] == ',' && int.TryParse(job.Substring(at + 6, 5), out int l))
            {
                return 12 + l;
            }
            return -1;
        }

        /// <summary>Splits a job body into its ESC commands, reading binary graphics by their announced lengths.</summary>
        private static List<string> Commands(string job, char esc)
        {
            var commands = new List<string>();
            int at = 0;
            while (at < job.Length)
            {
                if (job[at] != esc)
                {
                    at++;
                    continue;
                }
                int start = at + 1;
                int binary = BinaryLength(job, start);
                int end = binary >= 0 ? Math.Min(job.Length, start + binary) : job.IndexOf(esc, start);
                if (end < 0)
                {
                    end = job.Length;
                }
                commands.Add(job.Substring(start, end - start));
                at = end;
            }
            return commands;
        }

        /// <summary>A command inside a job that changes the printer's state.</summary>
        private void HandleJobCommand(string command)
        {
            if (command.StartsWith("CC") && command.Length >= 3)
            {
                _slot = command[2] == '2' ? 2 : 1;
            }
            else if (command.StartsWith("GIB") && command.Length >= 12)
            {
                Graphics[(_slot, "GRA", command.Substring(9, 3).TrimStart('0'))] = Bytes.GetBytes(command.Substring(12));
            }
            else if ((command.StartsWith("PI") || command.StartsWith("GT")) && command.Length >= 12)
            {
                Graphics[(_slot, command.StartsWith("PI") ? "PCX" : "BMP", command.Substring(2, 3).TrimStart('0'))] = Bytes.GetBytes(command.Substring(12));
            }
            else if (command.StartsWith("*") && command.Length >= 2)
            {
                string kind = command[1] == 'G' ? "GRA" : command[1] == 'M' ? "BMP" : "PCX";
                string id = command.Length >= 6 ? command.Substring(3, 3).TrimStart('0') : null;
                foreach (var key in Graphics.Keys.Where(k => k.Slot == _slot && k.Kind == kind && (id == null || k.Id == id)).ToList())
                {
                    Graphics.Remove(key);
                }
            }
            else if (command.StartsWith("sa"))
            {
                _previewToFile = command == "sa1";
            }
            else if (command.StartsWith("sb"))
            {
                _previewFileName = command.Substring(2);
            }
        }

        /// <summary>After a label job: its preview, kept as an im file or sent back while preview output is on.</summary>
        private string AfterLabel(List<string> commands)
        {
            if (!commands.Any(c => c.StartsWith("Q")) || !(_previewToFile || _previewOutput))
            {
                return null;
            }
            using Bitmap label = DrawPreview(commands);
            if (_previewOutput)
            {
                using var png = new MemoryStream();
                label.Save(png, ImageFormat.Png);
                return Frame($"PO,{png.Length}," + Bytes.GetString(png.ToArray()));
            }
            Folder("im", "f")[(_previewFileName ?? "preview") + "_Remain1.img"] = PreviewFile(label);
            return null;
        }

        /// <summary>Draws each text field of the job at its H/V position, black on white.</summary>
        private static Bitmap DrawPreview(List<string> commands)
        {
            var label = new Bitmap(PreviewWidth, PreviewHeight);
            using Graphics g = System.Drawing.Graphics.FromImage(label);
            g.Clear(Color.White);
            g.DrawRectangle(Pens.Black, 0, 0, PreviewWidth - 1, PreviewHeight - 1);
            using var font = new Font(FontFamily.GenericSansSerif, 28, GraphicsUnit.Pixel);
            int h = 0, v = 0;
            foreach (string command in commands)
            {
                if ((command.StartsWith("H") || command.StartsWith("V")) && int.TryParse(command.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out int position))
                {
                    if (command[0] == 'H') h = position; else v = position;
                }
                else if (command.Length > 2 && command[0] == 'X' && "SMLUB".Contains(command[1]))
                {
                    g.DrawString(command.Substring(2), font, Brushes.Black, h, v);
                }
                else if (command.StartsWith("RH") || command.StartsWith("RD"))
                {
                    g.DrawString(command.Substring(command.LastIndexOf(',') + 1), font, Brushes.Black, h, v);
                }
            }
            return label;
        }

        /// <summary>The im file: a 154-byte header (width in dots at 7-8, height at 11-12, low byte first), then the 1-bit raster.</summary>
        private static byte[] PreviewFile(Bitmap label)
        {
            int stride = label.Width / 8;
            byte[] file = new byte[PreviewHeaderLength + stride * label.Height];
            Encoding.ASCII.GetBytes("IMG1").CopyTo(file, 0);
            BitConverter.GetBytes((ushort)label.Width).CopyTo(file, 7);
            BitConverter.GetBytes((ushort)label.Height).CopyTo(file, 11);
            for (int y = 0; y < label.Height; y++)
            {
                for (int x = 0; x < label.Width; x++)
                {
                    if (label.GetPixel(x, y).GetBrightness() < 0.5f)
                    {
                        file[PreviewHeaderLength + y * stride + x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
            }
            return file;
        }

        /// <summary>PC lists the graphics slots beside the device info.</summary>
        private string GraphicsSlots() => string.Concat(
            from kind in new[] { "GRA", "BMP", "PCX" }
            from slot in new[] { 1, 2 }
            select $"SBPL_{kind}_SLOT{slot}_No:{string.Join(",", Graphics.Keys.Where(k => k.Kind == kind && k.Slot == slot).Select(k => k.Id).OrderBy(i => i))}\r\n");

        /// <summary>The printer's own web page over TLS, with a certificate it makes itself: only the configuration list.</summary>
        private async Task ServeWebPages(IPAddress address)
        {
            using RSA key = RSA.Create(2048);
            var request = new CertificateRequest("CN=" + address, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using X509Certificate2 made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            X509Certificate2 certificate = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pkcs12), null);
            _web = new TcpListener(address, 443);
            _web.Start();
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _web.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(async () =>
                {
                    using (client)
                    using (var tls = new SslStream(client.GetStream()))
                    {
                        try
                        {
                            await tls.AuthenticateAsServerAsync(certificate);
                            string requestLine = new StreamReader(tls).ReadLine() ?? "";
                            bool found = requestLine.StartsWith("GET /static/downloads/configList.txt ");
                            string body = found ? string.Join("\n", ConfigList) + "\n" : "not found";
                            string head = $"HTTP/1.1 {(found ? "200 OK" : "404 Not Found")}\r\nContent-Type: text/plain\r\nContent-Length: {Encoding.UTF8.GetByteCount(body)}\r\nConnection: close\r\n\r\n";
                            byte[] reply = Encoding.UTF8.GetBytes(head + body);
                            await tls.WriteAsync(reply);
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
            }
        }

        private TcpListener _web;
    }
}
