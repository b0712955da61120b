/*
 * Request and data shapes for sending fonts to a printer. They cover a TrueType upload built from
 * a system font or attached font bytes, a bitmap upload with style, size and chosen code points,
 * and a printer-free bitmap DTO. Per-glyph records and a fixed table of named Unicode ranges
 * complete the set. The range table is one static list, and SystemFontList in FontModel holds a
 * reference to it rather than a copy.
 */
namespace AIOTV2.Models
{
    /// <summary>
    /// Carries the TrueType source in two optional forms: a SystemFont with path and bytes, or an
    /// AttachedFont with raw content. It also holds the target printer and a directory string, and
    /// nothing here requires exactly one source to be set.
    /// </summary>
    public class UploadTTFFont
    {
        public PrinterModel? PrinterModel { get; set; }
        public SystemFont? SystemFont { get; set; }
        public AttachedFont? AttachedFont { get; set; }
        public string? FontDirectory { get; set; }
    }
    /// <summary>
    /// Bitmap upload request holding the target printer, the font's identity and style, its size,
    /// the chosen code points and the font bytes.
    /// </summary>
    public class UploadBitmapFont
    {
        public PrinterModel? PrinterModel { get; set; }
        public int BitmapFontId { get; set; }
        public string? BitmapFontName { get; set; }
        public string? BitmapFontStyle { get; set; }
        public string? FontFamilyName { get; set; }
        public string? FontFullName { get; set; }
        public string? FontName_EN { get; set; }
        public Boolean isBold { get; set; }
        public Boolean isItalic { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public int FontSize { get; set; }
        /// <summary>
        /// Code points as plain ints, for example 65 for 'A'; no range check happens in this model.
        /// </summary>
        public int[]? SelectedUnicodes { get; set; }
        public byte[]? BitmapFontContent { get; set; }
    }

    /// <summary>
    /// Holds the same font fields as UploadBitmapFont but drops PrinterModel, StartIndex and
    /// EndIndex and adds FontRemark. It therefore describes a bitmap font without naming any
    /// printer.
    /// </summary>
    public class UploadBitmapFontDTO
    {
        public int BitmapFontId { get; set; }
        public string? BitmapFontName { get; set; }
        public string? BitmapFontStyle { get; set; }
        public string? FontFamilyName { get; set; }
        public string? FontFullName { get; set; }
        public string? FontName_EN { get; set; }
        public string? FontRemark { get; set; }
        public Boolean isBold { get; set; }
        public Boolean isItalic { get; set; }
        public int FontSize { get; set; }
        public int[]? SelectedUnicodes { get; set; }
        public byte[]? BitmapFontContent { get; set; }
    }

    /// <summary>
    /// One glyph of a font family. Unicode holds the code point as an int, while Unicode_HEX is a
    /// separate string field, and nothing here keeps the two consistent.
    /// </summary>
    public class FontGlyph
    {
        public string FontFamily { get; set; }
        public int index { get; set; }
        public string Glyph { get; set; }
        public int Unicode { get; set; }
        public string Unicode_HEX { get; set; }
    }

    /// <summary>
    /// Named code-point range. From and To are inclusive bounds, as in Unicode block ranges, so
    /// Basic Latin 0–127 covers 128 code points.
    /// </summary>
    public class UniSubset
    {
        public string Name { get; set; }
        public int From { get; set; }
        public int To { get; set; }
    }
    public static class UnicodeSubsets
    {
        /// <summary>
        /// Entries are sorted by From and do not overlap, but they leave gaps. For example,
        /// 1280–1423 between Cyrillic and Hebrew belongs to no subset, and neither do the surrogate
        /// code points 55296–57343. All bounds stay within 0–65535, so supplementary-plane
        /// characters have no entry. Readonly fixes only the reference; entries can still be added,
        /// removed or changed, and every SystemFontList sees such changes.
        /// </summary>
        public static readonly List<UniSubset> FixedUniSubsets = new List<UniSubset>
        {
                new UniSubset { Name = "Basic Latin", From = 0, To = 127 },
                new UniSubset { Name = "Latin-1 Supplement", From = 128, To = 255 },
                new UniSubset { Name = "Latin Extended-A", From = 256, To = 383 },
                new UniSubset { Name = "Latin Extended-B", From = 384, To = 591 },
                new UniSubset { Name = "IPA Extensions", From = 592, To = 687 },
                new UniSubset { Name = "Spacing Modifier Letters", From = 688, To = 767 },
                new UniSubset { Name = "Combining Diacritical Marks", From = 768, To =  879 },
                new UniSubset { Name = "Greek and Coptic", From = 880, To = 1023 },
                new UniSubset { Name = "Cyrillic", From = 1024, To = 1279 },
                new UniSubset { Name = "Hebrew", From = 1424, To = 1535 },
                new UniSubset { Name = "Arabic", From = 1536, To = 1791 },
                new UniSubset { Name = "Arabic Extended", From = 1872, To = 1919 },
                new UniSubset { Name = "Malayalam", From = 3328, To = 3455 },
                new UniSubset { Name = "Thai", From = 3584, To = 3711 },
                new UniSubset { Name = "Myanmar", From = 4096, To = 4255 },
                new UniSubset { Name = "Latin Extended Additional", From = 7680, To = 7935 },
                new UniSubset { Name = "Greek Extended", From = 7936, To = 8191 },
                new UniSubset { Name = "General Punctuation", From = 8192, To = 8303 },
                new UniSubset { Name = "Superscripts and Subscripts", From = 8304, To = 8351 },
                new UniSubset { Name = "Currency Symbols", From = 8352, To = 8399 },
                new UniSubset { Name = "Letterlike Symbols", From = 8448, To = 8527 },
                new UniSubset { Name = "Number Forms", From = 8528, To = 8591 },
                new UniSubset { Name = "Arrows", From = 8592, To = 8703 },
                new UniSubset { Name = "Mathematical Operators", From = 8704, To = 8959 },
                new UniSubset { Name = "Miscellaneous Technical", From = 8960, To = 9215 },
                new UniSubset { Name = "Box Drawing", From = 9472, To = 9599 },
                new UniSubset { Name = "Block Elements", From = 9600, To = 9631 },
                new UniSubset { Name = "Geometric Shapes", From = 9632, To = 9727 },
                new UniSubset { Name = "Miscellaneous Symbols", From = 9728, To = 9983 },
                new UniSubset { Name = "Dingbats", From = 9984, To = 10175 },
                new UniSubset { Name = "CJK Radicals Supplement", From = 11904, To = 12031 },
                new UniSubset { Name = "Kangxi Radicals", From = 12032, To = 12255 },
                new UniSubset { Name = "Ideographic Description Characters", From = 12272, To = 12287 },
                new UniSubset { Name = "CJK Symbols And Punctuation", From = 12288, To = 12351 },
                new UniSubset { Name = "Hiragana", From = 12352, To = 12447 },
                new UniSubset { Name = "Katakana", From = 12448, To = 12543 },
                new UniSubset { Name = "Bopomofo", From = 12544, To = 12591 },
                new UniSubset { Name = "Hangul Compatibility Jamo", From = 12592, To = 12687 },
                new UniSubset { Name = "Kanbun", From = 12688, To = 12703 },
                new UniSubset { Name = "Bopomofo Extended", From = 12704, To = 12735 },
                new UniSubset { Name = "CJK Strokes", From = 12736, To = 12783 },
                new UniSubset { Name = "Katakana Phonetic Extensions", From = 12784, To = 12799 },
                new UniSubset { Name = "Enclosed CJK Letters & Months", From = 12800, To = 13055 },
                new UniSubset { Name = "CJK Compatibility", From = 13056, To = 13311 },
                new UniSubset { Name = "CJK Unified Ideographs Extension A", From = 13312, To = 19903 },
                new UniSubset { Name = "CJK Unified Ideographs", From = 19968, To = 40959 },
                new UniSubset { Name = "Hangul Syllables", From = 44032, To = 55203 },
                new UniSubset { Name = "Hangul Jamo Extended-B", From = 55216, To = 55295 },
                new UniSubset { Name = "Private Use Area", From = 57344, To = 63743 },
                new UniSubset { Name = "CJK Compatibility Ideographs", From = 63744, To = 64255 },
                new UniSubset { Name = "Alphabetic Presentation Forms", From = 64256, To = 64335 },
                new UniSubset { Name = "Arabic Presentation Forms-A", From = 64336, To = 65023 },
                new UniSubset { Name = "Vertical Forms", From = 65040, To =  65055 },
                new UniSubset { Name = "Combining Half Marks", From = 65056, To = 65071 },
                new UniSubset { Name = "CJK Compatibility Forms", From = 65072, To = 65103 },
                new UniSubset { Name = "Small Form Variants", From = 65104, To = 65135 },
                new UniSubset { Name = "Arabic Presentation Forms-B", From = 65136, To = 65279 },
                new UniSubset { Name = "Half-Width Katakana", From = 65377, To =  65439 },
                new UniSubset { Name = "Specials", From = 65520, To = 65535 }
        };
    }

    /// <summary>
    /// Font given as a name and raw bytes instead of a file path. Both members are non-nullable but
    /// have no initializer, so they stay null until set.
    /// </summary>
    public class AttachedFont
    {
        public string FontName { get; set; }
        public byte[] FontContent { get; set; }
    }
}
