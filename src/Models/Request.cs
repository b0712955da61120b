/*
 * Request bodies are nested inside Request, so callers refer to them as Request.DownloadFile and
 * so on; Response.cs imports them with using static. Each class is a plain property bag with no
 * logic. Several carry a PrinterModel for the target printer, and some add a string array of
 * indicators or an array of printers.
 */
namespace AIOTV2.Models
{
    public class Request
    {
        public class DownloadFile
        {
            public int file_id { get; set; }
            public string file_name { get; set; }
            public string extension { get; set; }
            public string directory { get; set; }
            public string printerSeries { get; set; }
            public string fWPath { get; set; }
        }

        public class UnitConvert
        {
            /// <summary>
            /// dpi is an int and value is a string, so the caller must parse value before any
            /// numeric conversion.
            /// </summary>
            public int dpi { get; set; }
            public string fromUnit { get; set; }
            public string toUnit { get; set; }
            public string value { get; set; }
        }

        public class SendToPrinterDriver
        {
            public string? selectedPrinter { get; set; }
            public string? fileName { get; set; }
            public string? base64 { get; set; }
            /// <summary>
            /// quantity and interval are ints that default to 0, and intervalChecked is a separate
            /// flag beside interval.
            /// </summary>
            public int quantity { get; set; }
            public int interval { get; set; }
            public bool intervalChecked { get; set; }
        }

        public class PrinterModelByIndicator
        {
            public PrinterModel? printerModel { get; set; }
            /// <summary>
            /// indicator has no initializer, so it is null unless the request supplies it.
            /// </summary>
            public string[] indicator { get; set; }
        }

        public class PrinterModelListByIndicator
        {
            /// <summary>
            /// Carries an array of printers with one shared indicator array for all of them.
            /// </summary>
            public PrinterModel[] printerModelList { get; set; }
            public string[] indicator { get; set; }
        }

        public class XmlFilePath
        {
            public string filePath { get; set; }
        }

        public class FileDownloadLogging
        {
            public PrinterModel? printerModel { get; set; }
            public string? fileName { get; set; }
            public string? downloadResult { get; set; }
            public string? description { get; set; }
        }

        public class EasyRfidLogging
        {
            public PrinterModel? printerModel { get; set; }
            public string? rfidID { get; set; }
            public string? tagManufacturer { get; set; }
            public string? tagName { get; set; }
            public string? itemNumber { get; set; }
            public string? SATO_Label_Selling_Countries { get; set; }
            public string? configResult { get; set; }

        }

        public class DownloadFirmwareLibrary
        {
            public string printerSeries { get; set; }
            public string firmwareType { get; set; }
            public string fileName { get; set; }
            public string downloadResult { get; set; }
        }

        public class SendSBPL
        {
            public PrinterModel? printerModel { get; set; }
            /// <summary>
            /// command is a byte array, so binary command data is carried without any text
            /// encoding.
            /// </summary>
            public byte[] command { get; set; }
            public bool hasReply { get; set; }
            /// <summary>
            /// timeout defaults to 0 when omitted.
            /// </summary>
            public int timeout { get; set; }
            public bool permanentConnect { get; set; }
        }
    }
}
