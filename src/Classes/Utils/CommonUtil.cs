/*
 * General helpers shared by the app. They cover code-page encodings, byte-to-hex conversion,
 * compact JSON, length conversion between printer dots and mm, cm, inch or hex, version
 * comparison, an internet probe, and saving an object as a read-only JSON file. The unit methods
 * all rely on GetResolution, which maps a request's dpi to dots per millimetre. GetDots turns a
 * request value into dots, and GetMM, GetCM, GetInch and GetHex turn a dot count back.
 * WriteToTextFile serializes through JsonObjToString and reports its steps through LoggingUtil.
 */
using AIOTV2.Classes.Constants;
using DataConversion;
using ElectronNET.API;
using ElectronNET.API.Entities;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration.UserSecrets;
using Newtonsoft.Json;
using SATOPrinterAPI;
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using AIOTV2.Classes.Helper;
using AIOTV2.Models;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.AspNetCore.Routing;
using static AIOTV2.Models.Request;
using System.Text.Json;

namespace AIOTV2.Classes.Utils
{
    public class CommonUtil
    {
        /// <summary>
        /// Gets the encoding of a code page.
        /// </summary>
        /// <param name="code">The code page number.</param>
        public static Encoding GetCustomEncoding(int code = 1252)
        {
            // On .NET Core code pages such as 1252 resolve only after this provider is registered;
            // it is registered again on every call.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            Encoding ascii = Encoding.GetEncoding(code);

            return ascii;
        }

        /// <summary>
        /// Converts each byte to a two-digit hex string.
        /// </summary>
        /// <param name="bytedata">Bytes to convert to hex strings.</param>
        public static string[] ByteArrayToHexStringArray(byte[] bytedata)
        {
            if (bytedata == null)
            {
                return null;
            }

            string[] result = new string[bytedata.Length];

            for (int i = 0; i < bytedata.Length; ++i)
            {
                result[i] = Conversion.IntToHex(bytedata[i], 1);
            }

            return result;
        }

        public static string JsonObjToString(Object obj)
        {
            // Output has no indentation and leaves out null-valued properties entirely.
            string serializedObject = JsonConvert.SerializeObject(value: obj, formatting: Newtonsoft.Json.Formatting.None
                , settings: new Newtonsoft.Json.JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore }
                );
            return serializedObject;
        }

        public static double GetDots(Models.Request.UnitConvert unitConvert)
        {
            double result = 0;
            // A "hex" value is read straight as a dot count. Any other unit is parsed with
            // Double.Parse, which throws on non-numeric text. An unrecognised unit leaves the
            // parsed number as dots.
            if(unitConvert.fromUnit == "hex")
            {
                result = Conversion.HexToInt(unitConvert.value);
            }
            else
            {
                result = Double.Parse(unitConvert.value);

                if (unitConvert.fromUnit == "mm")
                {
                    // Example: 10 mm at 305 dpi gives 10 * 12 = 120 dots; 1 inch at an unlisted
                    // dpi gives 25.4 * 8 = 203.2 dots.
                    result = result * GetResolution(unitConvert);
                }
                else if (unitConvert.fromUnit == "cm")
                {
                    result = result * 10 * GetResolution(unitConvert);
                }
                else if(unitConvert.fromUnit == "inch")
                {
                    result = result * 25.4 * GetResolution(unitConvert);
                }

            }

            return result;
        }

        public static double GetMM(double convertingValue, Models.Request.UnitConvert unitConvert)
        {
            // Inverse of GetDots: 120 dots at 305 dpi gives 120 / 12 = 10 mm.
            double result = convertingValue / GetResolution(unitConvert);
            return result;
        }

        public static double GetCM(double convertingValue, Models.Request.UnitConvert unitConvert)
        {
            double result = convertingValue / GetResolution(unitConvert) / 10;
            return result;
        }

        public static double GetInch(double convertingValue, Models.Request.UnitConvert unitConvert)
        {
            double result = convertingValue / GetResolution(unitConvert) / 25.4 ;
            return result;
        }

        public static string GetHex(double convertingValue)
        {
            // The cast truncates toward zero and the result is uppercase with no padding: 203.2
            // dots gives "CB".
            var result = ((int)convertingValue).ToString("X");
            return result;
        }

        /// <summary>
        /// Dots per millimetre: 305 dpi gives 12, 609 gives 24 and any other dpi gives 8.
        /// </summary>
        private static double GetResolution(Models.Request.UnitConvert unitConvert)
        {
            if(unitConvert.dpi == 305)
            {
                return 12.0;
            }
            else if (unitConvert.dpi == 609)
            {
                return 24.0;
            }
            else
            {
                return 8.0;
            }

        }


        /// <summary>
        /// Compares two dot-separated version strings.
        /// </summary>
        /// <param name="v1">The version to compare with v2.</param>
        public static int VersionCompare(string v1, string v2, bool lexicographical = false, bool zeroExtend = false)
        {
            // Results are 1, -1 or 0, or int.MinValue when any part fails this check. Numeric mode
            // accepts digits only; lexicographical mode also allows trailing letters, such as
            // "3b".
            bool IsValidPart(string x)
            {
                if (!lexicographical)
                    return Regex.IsMatch(x, @"^\d+$");
                else
                    return Regex.IsMatch(x, @"^\d+[A-Za-z]*$");
            }

            var parts1 = v1.Split('.');
            var parts2 = v2.Split('.');
            int[] intParts1 = null;
            int[] intParts2 = null;

            if (!(parts1.All(IsValidPart) && parts2.All(IsValidPart)))
                return int.MinValue;

            if (zeroExtend)
            {
                // Pads the shorter list with "0" parts, so "1.2" and "1.2.0" compare as equal.
                for (; parts1.Length < parts2.Length; parts1 = parts1.Concat(new[] { "0" }).ToArray());
                for (; parts2.Length < parts1.Length; parts2 = parts2.Concat(new[] { "0" }).ToArray());
            }

            if (!lexicographical)
            {
                // A digit run beyond the int range makes int.Parse throw OverflowException.
                intParts1 = parts1.Select(int.Parse).ToArray();
                intParts2 = parts2.Select(int.Parse).ToArray();
            }

            for (var i = 0; i < parts1.Length; ++i)
            {
                if (parts2.Length == i)
                {
                    // v1 has extra parts after an equal prefix: "1.2.1" against "1.2" gives 1 when
                    // not zero-extended.
                    return 1;
                }

                // Lexicographical mode compares the parts as text, e.g. "2b" is after "2a".
                int order = intParts1 != null ? intParts1[i].CompareTo(intParts2[i]) : string.CompareOrdinal(parts1[i], parts2[i]);
                if (order == 0)
                {
                    continue;
                }

                return order > 0 ? 1 : -1;
            }

            // This is reached when the parts are equal, or v2 has extra parts after an equal prefix.
            if (parts1.Length != parts2.Length)
            {
                return -1;
            }

            return 0;
        }

        public static bool IsInternetAvailable()
        {
            try
            {
                // The stream is only opened and then disposed, with nothing read. Any failure,
                // including a missing or malformed PingURL, yields false.
                using var client = new WebClient();
                using var stream = client.OpenRead(ConfigurationHelper.AppSettings.PingURL);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void WriteToTextFile<T>(T objectToWrite, string defaultPath, string filePath)
        {
            var function = "WriteToTextFile";

            // Only defaultPath is created; filePath may point to another directory, which must
            // already exist.
            if (!System.IO.Directory.Exists(defaultPath))
            {
                System.IO.Directory.CreateDirectory(defaultPath);
                LoggingUtil.EventLogging("Step", "Create Profiles folder", "CommonUtil: " + function);

            }

            var newFilePath = filePath;
            var copyNumber = 1;

            // Never overwrites. Each new name is built from the original one, so "a.json" becomes
            // "a_copy1.json", then "a_copy2.json", until one is free.
            while (File.Exists(newFilePath))
            {
                // defaultPath is used only when GetDirectoryName returns null. A bare file name
                // gives an empty directory, so the copy lands relative to the working directory.
                string directory = Path.GetDirectoryName(filePath) ?? defaultPath;
                string fileName = Path.GetFileNameWithoutExtension(filePath);
                string extension = Path.GetExtension(filePath);

                newFilePath = Path.Combine(directory, $"{fileName}_copy{copyNumber}{extension}");
                copyNumber++;
            }

            using (StreamWriter file = new StreamWriter(File.Open(newFilePath, FileMode.Create)))
            {
                var settingsToWrite = CommonUtil.JsonObjToString(objectToWrite);
                file.Write(settingsToWrite);

                // Mask the file path to avoid writing user/system-identifying info to logs
                var safeLogPath = LoggingUtil.MaskPathForLog(newFilePath);
                LoggingUtil.EventLogging("Step", "Write settings to a Profile text file: \"" + safeLogPath + "\"", "CommonUtil: " + function);
                // The read-only flag is set while the writer still holds the file; the flush and
                // dispose that follow still work through that open handle.
                File.SetAttributes(newFilePath, File.GetAttributes(newFilePath) | FileAttributes.ReadOnly);
                file.Flush();
            }
        }
    }
}
