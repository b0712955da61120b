// The stand-in printer behind a pseudo-terminal: its slave path stands for a USB printer port
// (USBPortID), which the printer SDK opens as a file.
using System.Runtime.InteropServices;
using System.Threading.Channels;
using Microsoft.Win32.SafeHandles;

namespace PrinterStandIn
{
    public sealed partial class StandInPrinter
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100, TCSANOW = 0;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);

        private FileStream _master;
        private MasterStream _usb;

        private string StartPseudoTerminal()
        {
            int fd = posix_openpt(O_RDWR | O_NOCTTY);
            if (fd < 0 || grantpt(fd) != 0 || unlockpt(fd) != 0)
            {
                throw new IOException("No pseudo-terminal: " + Marshal.GetLastWin32Error());
            }
            // Raw mode: no echo and no line editing, so bytes pass as they are.
            byte[] termios = new byte[256];
            tcgetattr(fd, termios);
            cfmakeraw(termios);
            tcsetattr(fd, TCSANOW, termios);
            string path = Marshal.PtrToStringAnsi(ptsname(fd));
            _master = new FileStream(new SafeFileHandle(new IntPtr(fd), true), FileAccess.ReadWrite, 1);
            _usb = new MasterStream(_master, path);
            _ = Task.Run(() => Serve(_usb, _stop.Token));
            return path;
        }

        private void StopPseudoTerminal()
        {
            _usb?.Dispose();
        }

        /// <summary>
        /// The master side, read by a thread of its own so that reads can wait with a timeout.
        /// While the port is idle the thread holds the slave open itself, so that a read waits for
        /// the next sender; once bytes come it lets go, and the read that fails when the sender
        /// closes the port answers 0: that link has ended, as a TCP/IP connection does, and the
        /// reply to its last message is not sent.
        /// </summary>
        private sealed class MasterStream : Stream
        {
            private readonly FileStream _master;
            private readonly string _slavePath;
            private readonly Channel<byte[]> _chunks = Channel.CreateUnbounded<byte[]>();
            private FileStream _idle;
            private bool _closed;

            public MasterStream(FileStream master, string slavePath)
            {
                _master = master;
                _slavePath = slavePath;
                HoldWhileIdle();
                new Thread(ReadLoop) { IsBackground = true }.Start();
            }

            private bool HoldWhileIdle()
            {
                lock (_chunks)
                {
                    try
                    {
                        _idle = _closed ? null : new FileStream(_slavePath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                    }
                    catch (IOException)
                    {
                        _closed = true;
                    }
                    return !_closed;
                }
            }

            private void ReadLoop()
            {
                byte[] buffer = new byte[65536];
                while (true)
                {
                    try
                    {
                        int read = _master.Read(buffer, 0, buffer.Length);
                        if (read > 0)
                        {
                            _chunks.Writer.TryWrite(buffer.Take(read).ToArray());
                            lock (_chunks)
                            {
                                _idle?.Dispose();
                                _idle = null;
                            }
                            continue;
                        }
                    }
                    catch (IOException) when (!_closed)
                    {
                        _chunks.Writer.TryWrite(Array.Empty<byte>());
                        if (HoldWhileIdle())
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    _chunks.Writer.TryComplete();
                    _master.Dispose();
                    return;
                }
            }

            protected override void Dispose(bool disposing)
            {
                lock (_chunks)
                {
                    _closed = true;
                    _idle?.Dispose();
                }
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                if (!await _chunks.Reader.WaitToReadAsync(cancellationToken))
                {
                    throw new ObjectDisposedException(nameof(MasterStream));
                }
                _chunks.Reader.TryRead(out byte[] chunk);
                Array.Copy(chunk, 0, buffer, offset, chunk.Length);
                return chunk.Length;
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                _master.Write(buffer, offset, count);
                return Task.CompletedTask;
            }

            public override void Flush() => _master.Flush();
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => _master.Write(buffer, offset, count);
        }
    }
}
