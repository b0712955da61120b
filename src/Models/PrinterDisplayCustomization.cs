/*
 * Display-customization file records, plus request bodies to download or delete them on a printer.
 * The parameterless constructor serves serializers, and the four-argument one sets every property.
 * Both request classes name a target PrinterModel and a row number.
 */
using System.Collections.Generic;

namespace AIOTV2.Models
{
    public class PrinterDisplayCustomization
    {
        public PrinterDisplayCustomization() { }

        public PrinterDisplayCustomization(string type, string fileName, string fileDescription, string downloaded)
        {
            Type = type;
            FileName = fileName;
            FileDescription = fileDescription;
            Downloaded = downloaded;
        }

        public string? Type { get; set; }
        public string? FileName { get; set; }
        public string? FileDescription { get; set; }
        /// <summary>
        /// Downloaded is held as a string, not a bool, so it keeps whatever text it is given.
        /// </summary>
        public string? Downloaded { get; set; }
    }

    public class PrtDisCustDownloadModel
    {
        public int row { get; set; }
        public string? fileContent { get; set; }
        public PrinterModel? printerModel { get; set; }
        public bool isOverride { get; set; }
    }
    public class DeletePrtDisCustModel
    {
        public PrinterModel? printerModel { get; set; }
        public List<PrinterDisplayCustomization>? printerDisCustList { get; set; }
        public bool isDeleteAll { get; set; }
        public int row { get; set; }
    }
}
