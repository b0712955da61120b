/*
 * Describes a printer call: DataMethod names the method, its loosely typed parameters and the
 * interface with its address or port fields, and SendCommandToPrinter wraps it with a timeout, an
 * encryption switch and a source.
 */
namespace AIOTV2.Models
{
    public class DataMethod
    {
        public string Method { get; set; }
        public dynamic Parameters { get; set; }
        public string Interface { get; set; }
        public string TCPIPaddress { get; set; }
        public string TCPIPPort { get; set; }
        public string USBPortID { get; set; }
        public string COMPort { get; set; }
        public string COMSetting { get; set; }
        public string LPTPort { get; set; }
    }

    public class SendCommandToPrinter
    {
        public DataMethod DataMethod { get; set; }
        public int Timeout { get; set; }
        public bool ShouldEncrypt { get; set; }
        public string Source { get; set; }
    }
}
