/*
 * Data shapes for printer series metadata and for file, firmware and test-print transfers.
 * PrinterSeries is a LiteDB document keyed by Id, grouping model names with interface,
 * application, graphic-type, memory-slot and UI-rendering lists. UploadFile carries file contents
 * as Base64 text, while FirmwareDownload carries an uploaded IFormFile.
 */
using ElectronNET.API;
using LiteDB;
using System.Collections.Generic;

namespace AIOTV2.Models
{
    public class PrinterSeries
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public string? Name { get; set; }
        public List<Value>? NFCInterface { get; set; }
        public List<Value>? PrinterApplications { get; set; }
        /// <summary>
        /// Models alone is initialized to an empty list, so it can be searched or appended to
        /// without a null check; the other lists may be null.
        /// </summary>
        public List<string> Models { get; set; } = new List<string>();
        public List<GraphicType>? GraphicTypeList { get; set; }
        public List<MemSlot>? MemSlotList { get; set; }
        public List<UIRendering>? UIRendering { get; set; }
    }

    public class UIRendering
    {
        public string? key { get; set; }
        public string? value { get; set; }
    }

    public class GraphicType
    {
        public string? text { get; set; }
        public string? value { get; set; }
        public string idRange { get; set; }
    }

    public class MemSlot
    {
        public string? text { get; set; }
        public string? value { get; set; }
    }

    public class UploadFile
    {
        public string? Identifier { get; set; }
        public string? FileType { get; set; }
        public string? FileName { get; set; }
        /// <summary>
        /// FileSize is an int, so it can express at most 2,147,483,647 bytes.
        /// </summary>
        public int FileSize { get; set; }
        public string? Base64Data { get; set; }
        public string? DownloadUniqueID { get; set; }
        public string? Command { get; set; }
    }

    public class FirmwareDownload
    {
        /// <summary>
        /// IFormFile is the ASP.NET Core abstraction over an uploaded multipart form file.
        /// </summary>
        public Microsoft.AspNetCore.Http.IFormFile FirmwareFile { get; set; }
        public string? PrinterInfo { get; set; }
        public string? FileName { get; set; }
        public int Timeout { get; set; }
    }

    public class TestPrint
    {
        public string? TestPrintType { get; set; }
        public string? Command { get; set; }
    }
}
