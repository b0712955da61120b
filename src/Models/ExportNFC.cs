/*
 * Request for an NFC export: ExportNFCData selects the interface and optional network details such
 * as WEP keys and a WPA pre-shared key, and it is paired with the target printer. ExportNFCPath
 * carries the output path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AIOTV2.Classes;
using AIOTV2.Classes.Helper;

namespace AIOTV2.Models
{
    public class ExportNFC
    {
        public ExportNFCData ExportNFCData { get; set; }
        public PrinterModel PrinterModel { get; set; }
    }

    public class ExportNFCData
    {
        public string Interface { get; set; }
        public bool? InclIPAddress { get; set; }
        public string WEPKey1 { get; set; }
        public string WEPKey2 { get; set; }
        public string WEPKey3 { get; set; }
        public string WEPKey4 { get; set; }
        public string WPAPSK { get; set; }
        public string Application { get; set; }
    }

    public class ExportNFCPath
    {
        public string ExportPath { get; set; }
    }
}
