/*
 * Holds one status reading as strings: overall, buffer, ribbon, media and battery states, an error
 * number, warning and error lists, a Raw string and two authentication values.
 */
using System.Collections.Generic;

namespace AIOTV2.Models
{
    public class PrinterStatus
    {
        public string? printerStatus { get; set; }
        public string? bufferStatus { get; set; }
        public string? ribbonStatus { get; set; }
        public string? mediaStatus { get; set; }
        public string? errorNo { get; set; }
        public string? batteryStatus { get; set; }
        public List<string>? warningStatusList { get; set; }
        public List<string>? errorStatusList { get; set; }
        public string? Raw { get; set; }
        //For Authentication
        public string? authenticationEnabled { get; set; }
        public string? authenticationStatus { get; set; }
    }
}
