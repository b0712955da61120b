/*
 * Font transfer shapes: system font lists in two arrays, printer font lists, test-print and delete
 * requests that pair a printer with a font, upload requests extended with a profile name, and
 * preview details for one font. SystemFontList also carries the fixed table of named Unicode
 * ranges.
 */
using System.ComponentModel.DataAnnotations;

namespace AIOTV2.Models
{
    public class SystemFontList
    {
        public SystemFont[]? systemFontList { get; set; }
        public SystemFont[]? TTF_systemFontList { get; set; }
        /// <summary>
        /// A public field, not a property, pointing at the single static UnicodeSubsets list. Every
        /// instance shares that one list, so a change made through any of them shows up in all of
        /// them and in UnicodeSubsets itself.
        /// </summary>
        public System.Collections.Generic.List<UniSubset> FixedUniSubsets = UnicodeSubsets.FixedUniSubsets;
    }
    public class SystemFont
    {
        public string? FontName { get; set; }
        public string? FontName_EN { get; set; }
        public string? FontFamily { get; set; }
        public string? FontPath { get; set; }
        public long FontBytes { get; set; }
        public byte[]? FontContent { get; set; }
        public string? FontRemark { get; set; }
    }
    public class PrinterFontList
    {
        public PrinterFont[]? printerFontList { get; set; }
    }
    public class PrinterFont
    {
        public string? FontID { get; set; }
        public string? FontName { get; set; }
        public bool IsFullCharacters { get; set; }
    }
    public class FontTestPrint
    {
        public PrinterModel? PrinterModel { get; set; }
        public string? FontName { get; set; }
        public string? TestPrintType { get; set; }
    }
    public class DeleteFont
    {
        public PrinterModel? PrinterModel { get; set; }
        public PrinterFont? PrinterFont { get; set; }
    }
    public class SaveProfileFontBitmapDTO
    {
        [Required]
        private UploadBitmapFont UploadBitmapFont;
        [Required]
        private string ProfileName;
    }
    /// <summary>
    /// Adds ProfileName to all UploadTTFFont fields, so one object carries both the upload request
    /// and the profile it belongs to.
    /// </summary>
    public class TTFFontWithProfile : UploadTTFFont
    {
        public string? ProfileName { get; set; }
    }

    /// <summary>
    /// Adds ProfileName and FontRemark to all UploadBitmapFont fields, so one object carries the
    /// bitmap upload together with its profile and remark.
    /// </summary>
    public class BitmapFontWithProfile : UploadBitmapFont
    {
        public string? ProfileName { get; set; }
        public string? FontRemark { get; set; }
    }

    public class FontPreviewDetails
    {
        public string? FontName { get; set; }
        public string? FontType { get; set; }
        public string? FilePath { get; set; }
        public int BitmapFontID { get; set; }
        public string? PreviewImageDataURL { get; set; }
        public string? FontStatus { get; set; }
    }
}
