// Working replacement for the DataConversion library, written from the back end's calls.
using System.Globalization;

namespace DataConversion
{
    public static class Conversion
    {
        /// <summary>Upper-case hex, two digits a byte, padded to numBytes bytes.</summary>
        public static string IntToHex(int value, int numBytes = 1)
        {
            return value.ToString("X" + (numBytes * 2), CultureInfo.InvariantCulture);
        }

        public static int HexToInt(string value)
        {
            return int.Parse(value.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        }
    }
}
