// Working replacement for the printer SDK (namespace SATOPrinterAPI), written from the back end's calls.
// It talks to a printer over TCP/IP (optionally TLS) or a USB printer device file.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace SATOPrinterAPI
{
    public class Printer
    {
        public enum InterfaceType { TCPIP = 0, USB = 1, RS232 = 2, LPT = 3, Ethernet = TCPIP }

        public class ByteAvailableEventArgs : EventArgs
        {
            public byte[] Data { get; set; }
        }

        private const byte STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15;
        private const int DISCOVERY_DEFAULT_PORT = 9100;

        public InterfaceType? Interface { get; set; }
        public string TCPIPAddress { get; set; }
        public string TCPIPPort { get; set; }
        public string USBPortID { get; set; }
        public bool PermanentConnect { get; set; }

        public event EventHandler<ByteAvailableEventArgs> ByteAvailable;

        private int _sendTimeout = 2500;
        private int _receiveTimeout = 2500;
        private TcpClient _client;
        private Stream _stream;
        private Thread _reader;
        private MemoryStream _pendingReply;

        public void SetTimeout(int timeout) => SetTimeout(timeout, timeout);

        /// <summary>-1 means no timeout.</summary>
        public void SetTimeout(int sendTimeout, int receiveTimeout)
        {
            _sendTimeout = sendTimeout < 0 ? Timeout.Infinite : sendTimeout;
            _receiveTimeout = receiveTimeout < 0 ? Timeout.Infinite : receiveTimeout;
            if (_client != null)
            {
                _client.SendTimeout = Math.Max(0, _sendTimeout);
            }
        }

        /// <summary>Opens the link that stays open until Disconnect; every chunk read raises ByteAvailable.</summary>
        public void Connect(int timeout, bool encrypt)
        {
            Disconnect();
            _stream = Open(timeout, encrypt, out _client);
            Stream stream = _stream;
            _reader = new Thread(() => ReadLoop(stream)) { IsBackground = true };
            _reader.Start();
        }

        public void Disconnect()
        {
            Stream stream = _stream;
            _stream = null;
            try { stream?.Dispose(); } catch (Exception) { }
            try { _client?.Dispose(); } catch (Exception) { }
            _client = null;
            if (_reader != null && _reader != Thread.CurrentThread)
            {
                _reader.Join(1000);
            }
            _reader = null;
        }

        public void Send(byte[] data, int encoding, bool encrypt) => Send(data, encrypt, null);

        /// <summary>Writes the command and returns one whole reply, or no bytes when none came in time.</summary>
        public byte[] Query(byte[] data, int encoding, bool encrypt) => Query(data, encrypt, null);

        protected byte[] Query(byte[] data, bool encrypt, Action<long, long> progress)
        {
            if (_stream != null)
            {
                return QueryOnPermanentLink(data, progress);
            }
            TcpClient client;
            using Stream stream = Open(_sendTimeout, encrypt, out client);
            using (client)
            {
                Write(stream, data, progress);
                return ReadReply(stream);
            }
        }

        protected void Send(byte[] data, bool encrypt, Action<long, long> progress)
        {
            if (_stream != null)
            {
                Write(_stream, data, progress);
                return;
            }
            TcpClient client;
            using Stream stream = Open(_sendTimeout, encrypt, out client);
            using (client)
            {
                Write(stream, data, progress);
            }
        }

        /// <summary>Asks TCPIPAddress (one printer or a broadcast address) who is there and lists the addresses that answered.</summary>
        public List<string> GetTCPIPList(int timeout)
        {
            var found = new List<string>();
            int port = int.TryParse(TCPIPPort, out int p) ? p : DISCOVERY_DEFAULT_PORT;
            using var udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0)) { EnableBroadcast = true };
            byte[] question = Encoding.ASCII.GetBytes("DISCOVER");
            udp.Send(question, question.Length, new IPEndPoint(Resolve(TCPIPAddress), port));
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (true)
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                {
                    break;
                }
                udp.Client.ReceiveTimeout = left;
                try
                {
                    IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    udp.Receive(ref from);
                    string address = from.Address.ToString();
                    if (!found.Contains(address))
                    {
                        found.Add(address);
                    }
                }
                catch (SocketException)
                {
                    break;
                }
            }
            return found;
        }

        /// <summary>The USB printer device files of this machine (Linux usblp).</summary>
        public List<string> GetUSBList()
        {
            const string usbDir = "/dev/usb";
            if (!Directory.Exists(usbDir))
            {
                return new List<string>();
            }
            return Directory.GetFiles(usbDir, "lp*").OrderBy(f => f).ToList();
        }

        private static IPAddress Resolve(string host)
        {
            if (IPAddress.TryParse(host, out IPAddress address))
            {
                return address;
            }
            return Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
        }

        private Stream Open(int timeout, bool encrypt, out TcpClient client)
        {
            client = null;
            if (Interface == InterfaceType.USB)
            {
                if (string.IsNullOrEmpty(USBPortID))
                {
                    throw new IOException("No USB port given.");
                }
                return new FileStream(USBPortID, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, false);
            }
            if (Interface != InterfaceType.TCPIP)
            {
                throw new NotSupportedException($"Interface {Interface} is not available on this machine.");
            }
            client = new TcpClient();
            var connecting = client.ConnectAsync(TCPIPAddress, int.Parse(TCPIPPort));
            if (!connecting.Wait(timeout < 0 ? Timeout.Infinite : timeout))
            {
                client.Dispose();
                throw new TimeoutException($"No connection to {TCPIPAddress}:{TCPIPPort} in time.");
            }
            client.NoDelay = true;
            client.SendTimeout = Math.Max(0, _sendTimeout);
            Stream stream = client.GetStream();
            if (encrypt)
            {
                var tls = new SslStream(stream, false, (s, c, ch, e) => true);
                tls.AuthenticateAsClient(TCPIPAddress);
                stream = tls;
            }
            return stream;
        }

        private void Write(Stream stream, byte[] data, Action<long, long> progress)
        {
            const int chunk = 4096;
            long sent = 0;
            do
            {
                int count = (int)Math.Min(chunk, data.Length - sent);
                stream.Write(data, (int)sent, count);
                sent += count;
                progress?.Invoke(sent, data.Length);
            }
            while (sent < data.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads until the reply is whole or the receive timeout passes; a read that outlives the
        /// timeout is left to end when the link is closed.
        /// </summary>
        private byte[] ReadReply(Stream stream)
        {
            var reply = new MemoryStream();
            byte[] buffer = new byte[65536];
            Task timeout = Task.Delay(_receiveTimeout);
            while (!IsWhole(reply))
            {
                Task<int> reading = stream.ReadAsync(buffer, 0, buffer.Length);
                if (Task.WhenAny(reading, timeout).GetAwaiter().GetResult() != reading)
                {
                    break;
                }
                int read = reading.GetAwaiter().GetResult();
                if (read == 0)
                {
                    break;
                }
                reply.Write(buffer, 0, read);
            }
            return reply.ToArray();
        }

        /// <summary>A lone ACK or NAK, or a frame that opens with STX and closes with ETX.</summary>
        private static bool IsWhole(MemoryStream reply)
        {
            if (reply.Length == 0)
            {
                return false;
            }
            byte[] bytes = reply.GetBuffer();
            byte first = bytes[0];
            if (reply.Length == 1 && (first == ACK || first == NAK))
            {
                return true;
            }
            return first == STX && reply.Length > 1 && bytes[reply.Length - 1] == ETX;
        }

        private byte[] QueryOnPermanentLink(byte[] data, Action<long, long> progress)
        {
            var pending = new MemoryStream();
            lock (this) { _pendingReply = pending; }
            Write(_stream, data, progress);
            DateTime end = _receiveTimeout == Timeout.Infinite ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(_receiveTimeout);
            lock (this)
            {
                while (!IsWhole(pending) && DateTime.UtcNow < end && _stream != null)
                {
                    Monitor.Wait(this, 50);
                }
                _pendingReply = null;
                return pending.ToArray();
            }
        }

        private void ReadLoop(Stream stream)
        {
            byte[] buffer = new byte[65536];
            try
            {
                while (true)
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read == 0)
                    {
                        break;
                    }
                    byte[] chunk = buffer.Take(read).ToArray();
                    lock (this)
                    {
                        _pendingReply?.Write(chunk, 0, chunk.Length);
                        Monitor.PulseAll(this);
                    }
                    ByteAvailable?.Invoke(this, new ByteAvailableEventArgs { Data = chunk });
                }
            }
            catch (Exception)
            {
                // The link was closed by Disconnect or by the printer.
            }
        }
    }

    public class BasicPrinter : Printer
    {
        public event Action<long, long> OnProgressChanged;
        public event Action<int> OnProgressPercentageChanged;

        public byte[] QueryProgress(byte[] data, int encoding, bool encrypt) => Query(data, encrypt, Report);

        public void SendProgress(byte[] data, int encoding, bool encrypt) => Send(data, encrypt, Report);

        private void Report(long sent, long total)
        {
            OnProgressChanged?.Invoke(sent, total);
            OnProgressPercentageChanged?.Invoke(total == 0 ? 100 : (int)(sent * 100 / total));
        }
    }

    public static class Utils
    {
        static Utils()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        private static Encoding GetEncoding(string encoding) =>
            encoding == "ansi" ? Encoding.GetEncoding(1252) : Encoding.GetEncoding(encoding);

        public static byte[] StringToByteArray(string value, string encoding) => GetEncoding(encoding).GetBytes(value);

        public static string ByteArrayToString(byte[] value, string encoding) => GetEncoding(encoding).GetString(value);
    }
}
