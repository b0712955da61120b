// Working replacement for the Activatar machine-identity library, written from the back end's calls.
// It reads the board and processor identity where Linux keeps them.
using System.Security.Cryptography;
using System.Text;

namespace Activatar.MachineIdentifiers
{
    public interface IMachineIdentifier
    {
        byte[] GetIdentifier();
    }

    public abstract class FileMachineIdentifier : IMachineIdentifier
    {
        protected abstract string Read();

        public byte[] GetIdentifier() => Encoding.UTF8.GetBytes(Read());

        protected static string ReadFile(string path)
        {
            try
            {
                return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
            }
            catch (Exception)
            {
                return "";
            }
        }
    }

    /// <summary>The main board as the firmware tables describe it, with the machine id where the board has no serial.</summary>
    public class BaseBoardIdentifier : FileMachineIdentifier
    {
        protected override string Read()
        {
            const string dmi = "/sys/class/dmi/id/";
            string board = string.Join("|", new[] { "board_vendor", "board_name", "board_serial", "product_uuid" }
                .Select(name => ReadFile(dmi + name)));
            return board + "|" + ReadFile("/etc/machine-id");
        }
    }

    /// <summary>The processor's vendor, model and count from /proc/cpuinfo.</summary>
    public class ProcessorIdentifier : FileMachineIdentifier
    {
        protected override string Read()
        {
            string[] keys = { "vendor_id", "model name", "cpu family", "model", "CPU implementer", "CPU part" };
            var lines = ReadFile("/proc/cpuinfo").Split('\n')
                .Select(line => line.Split(':', 2))
                .Where(pair => pair.Length == 2 && keys.Contains(pair[0].Trim()))
                .Select(pair => pair[0].Trim() + "=" + pair[1].Trim())
                .Distinct();
            return string.Join("|", lines) + "|" + Environment.ProcessorCount;
        }
    }
}

namespace Activatar.Providers
{
    using Activatar.MachineIdentifiers;

    public class MachineIdentifierProvider
    {
        private readonly IMachineIdentifier[] _identifiers;

        public MachineIdentifierProvider(IMachineIdentifier[] identifiers)
        {
            _identifiers = identifiers;
        }

        public byte[] MachineHash => SHA256.HashData(_identifiers.SelectMany(i => i.GetIdentifier().Append((byte)0)).ToArray());
    }
}
