/*
 * File listing entry for fonts and graphics, plus the request and response of a graphics
 * conversion; the response returns an image data URL, SBPL command text and a response code.
 */
namespace AIOTV2.Models
{
    public class FontGraphics
    {
        public string FileName { get; set; }
        public string FileID { get; set; }
        public string FileType { get; set; }
        public string FileSize { get; set; }
    }

    public class GraphicsConversionRequest
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string SBPLCommandText { get; set; }
    }

    public class GraphicsConversionRespone
    {
        public string ImageDataURL { get; set; }
        public string SBPLCommandText { get; set; }
        public string ResponseCode { get; set; }
    }
}
