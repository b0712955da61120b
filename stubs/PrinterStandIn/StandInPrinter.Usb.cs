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
            var stream = new MasterStream(_master);
            _ = Task.Run(() => Serve(stream, _stop.Token));
            return path;
        }

        private void StopPseudoTerminal()
        {
            _master?.Dispose();
        }

        /// <summary>
        /// The master side, read by a thread of its own so that reads can wait with a timeout. A
        /// read fails while no one holds the slave open; the thread then waits and reads again.
        /// </summary>
        private sealed class MasterStream : Stream
        {
            private readonly FileStream _master;
            private readonly Channel<byte[]> _chunks = Channel.CreateUnbounded<byte[]>();

            public MasterStream(FileStream master)
            {
                _master = master;
                new Thread(ReadLoop) { IsBackground = true }.Start();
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
                            continue;
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        _chunks.Writer.TryComplete();
                        return;
                    }
                    catch (IOException)
                    {
                    }
                    Thread.Sleep(20);
                }
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                if (!await _chunks.Reader.WaitToReadAsync(cancellationToken))
                {
                    return 0;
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
