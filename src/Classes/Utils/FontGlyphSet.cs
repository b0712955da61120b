using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace AIOTV2.Classes.Utils
{
    /// <summary>
    /// The code points of the Basic Multilingual Plane that a font covers, read from the font's
    /// character map through fontconfig.
    /// </summary>
    public class FontGlyphSet
    {
        public bool IsFastContains { get; set; }

        public FontGlyphSet(Font font)
        {
            var chars = new List<ushort>();
            foreach (FontRange range in ReadRanges(font.FontFamily.Name))
            {
                for (uint cp = range.First; cp < range.End; cp++)
                {
                    chars.Add((ushort)cp);
                }
            }
            AvailableChars = chars.ToArray();
        }

        public ushort[] AvailableChars { get; }

        private static List<FontRange> ReadRanges(string familyName)
        {
            // fc-match answers for the best matching font, so a family that is not installed gives
            // the charset of its substitute.
            var startInfo = new ProcessStartInfo("fc-match", new[] { "--format=%{charset}", familyName })
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            string charset;
            using (Process process = Process.Start(startInfo))
            {
                // The output is read to the end before WaitForExit, so a full pipe cannot leave
                // the child blocked.
                charset = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }

            var ranges = new List<FontRange>();
            foreach (string item in charset.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                // An item is a single hex code point or first-last; the last split part is the
                // upper bound in both cases.
                string[] bounds = item.Split('-');
                uint first = uint.Parse(bounds[0], NumberStyles.HexNumber);
                uint last = uint.Parse(bounds[bounds.Length - 1], NumberStyles.HexNumber);
                // Surrogate code units are not characters of their own.
                if (first > 0xFFFF || (first >= 0xD800 && last <= 0xDFFF))
                {
                    continue;
                }
                // Ranges running past the BMP are clipped: f000-1f0ff keeps f000..ffff, a length
                // of 0x1000.
                last = Math.Min(last, 0xFFFF);
                ranges.Add(new FontRange((ushort)first, (ushort)(last - first + 1)));
            }
            return ranges;
        }
    }
}
