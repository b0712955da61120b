using LiteDB;
using System.Collections.Generic;

namespace AIOTV2.Models
{
    /// <summary>
    /// Defines one log button per menu group; OrderPos sets display order.
    /// </summary>
    public class ExportPrinterLog
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public int OrderPos { get; set; }
        public string LogGroup { get; set; } //Menu Section on Printer Management App
        public string Display { get; set; } //Button Name of Specific Log on Printer Management App
        public string Command { get; set; } //Command sent to printer
        /// <summary>
        /// Starts empty so series checks never see null.
        /// </summary>
        public List<string> ExcludedPrinterSeries { get; set; } = new List<string>();
        public string CustomMessage { get; set; } //Custom Message to return to Printer Management App ( Can contain a combination of Objects )

        /// <summary>
        /// Output choices for this log entry.
        /// </summary>
        public LogTypes[] LogTypes { get; set; }
        public CustomPrinterMessage[] CustomPrinterMessage { get; set; }
        /// <summary>
        /// Interface details for the hex output option.
        /// </summary>
        public List<Details> HEXInterface { get; set; }

    }

    public class LogTypes
    {
        public string LogType { get; set; }
        public string Parameter { get; set; }
        public string Display { get; set; }
        public string OutputFileType { get; set; }
    }

    /// <summary>
    /// Maps a log type to a model, series and firmware for a custom message.
    /// </summary>
    public class CustomPrinterMessage
    {
        public string LogType { get; set; }
        public string PrinterModel { get; set; }
        public string PrinterSeries { get; set; }
        public string FirmwareVer { get; set; }
    }
}
