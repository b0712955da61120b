/*
 * Graphic upload request pairing a printer with one graphic, a list wrapper with a remark, and the
 * graphic record with slot, dither mode, profile and image data.
 */
using System.Text.Json.Serialization;

namespace AIOTV2.Models
{
    public class UploadGraphics
    {
        public PrinterModel? PrinterModel { get; set; }
        public PrinterGraphics? PrinterGraphics { get; set; }
    }
    public class PrinterGraphicsList
    {
        public PrinterGraphics[]? printerGraphicsList { get; set; }
        public string? remark { get; set; }
    }
    public class PrinterGraphics
    {
        public string? GraphicID { get; set; }

        public string? GraphicName { get; set; }
        public string? GraphicType { get; set; }
        public string? MemorySlot { get; set; }
        public string? GraphicPath { get; set; }
        public int DitherMode { get; set; }
        public string? ProfileName { get; set; }
        /// <summary>
        /// The raw bytes are skipped by System.Text.Json in both directions; the image travels as
        /// ImageDataBase64 instead, and nothing here keeps the two in step.
        /// </summary>
        [JsonIgnore]
        public byte[]? ImageData { get; set; }
        public string? ImageDataBase64 { get; set; }
    }
}
