/*
 * Translates between raw ASCII control characters and bracketed mnemonic tokens. ControlCharList
 * builds a table of 33 pairs, codes 0x00 to 0x1F plus 0x7F. ControlCharReplace turns tokens in a
 * string into the characters, and ControlCharConvert does the reverse, so "[STX]AB[ETX]" and
 * "\x02AB\x03" map to each other. Both log start and completion through LoggingUtil and, on any
 * exception, log it and return the string as far as it had been rewritten.
 */
using AIOTV2.Classes.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AIOTV2.Classes.Helper
{
    public class CommandHelper
    {
        /// <summary>
        /// A new dictionary is built on each call, so a caller may change the result without
        /// affecting other callers.
        /// </summary>
        public static Dictionary<string, char> ControlCharList()
        {
            Dictionary<string, char> controlChars = new Dictionary<string, char>
            {
                { "[NUL]", '\x00' },
                { "[SOH]", '\x01' },
                { "[STX]", '\x02' },
                { "[ETX]", '\x03' },
                { "[EOT]", '\x04' },
                { "[ENQ]", '\x05' },
                { "[ACK]", '\x06' },
                { "[BEL]", '\x07' },
                { "[BS]" , '\x08' },
                { "[HT]" , '\x09' },
                { "[LF]" , '\x0A' },
                { "[VT]" , '\x0B' },
                { "[FF]" , '\x0C' },
                { "[CR]" , '\x0D' },
                { "[SO]" , '\x0E' },
                { "[SI]" , '\x0F' },
                { "[DLE]", '\x10' },
                { "[DC1]", '\x11' },
                { "[DC2]", '\x12' },
                { "[DC3]", '\x13' },
                { "[DC4]", '\x14' },
                { "[NAK]", '\x15' },
                { "[SYN]", '\x16' },
                { "[ETB]", '\x17' },
                { "[CAN]", '\x18' },
                { "[EM]" , '\x19' },
                { "[SUB]", '\x1A' },
                { "[ESC]", '\x1B' },
                { "[FS]" , '\x1C' },
                { "[GS]" , '\x1D' },
                { "[RS]" , '\x1E' },
                { "[US]" , '\x1F' },
                { "[DEL]", '\x7F' },
            };
            return controlChars;
        }

        public static string ControlCharConvert(string data)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommandHelper: ControlCharConvert");
                // Inverting works because all 33 characters are distinct; a duplicate value would
                // make ToDictionary throw.
                Dictionary<char, string> _charList = ControlCharList().ToDictionary(x => x.Value, x => x.Key);
                foreach (char v in _charList.Keys)
                {
                    // Each pass rewrites every occurrence of one character, e.g. "\x1B" becomes
                    // "[ESC]"; inserted tokens hold only printable characters, so later passes
                    // never alter them.
                    data = data.Replace(v.ToString(), _charList[v]);
                }
                LoggingUtil.EventLogging("Step", "Completed", "CommandHelper: ControlCharConvert");
            }
            catch (Exception ex)
            {
                // A null input makes Replace throw; the exception is logged and null is returned.
                LoggingUtil.Log("Error", ex.ToString(), "ControlCharConvert");
            }
            return data;
        }

        public static string ControlCharReplace(string data)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "CommandHelper: ControlCharReplace");
                Dictionary<string, char> controlChars = ControlCharList();
                foreach (string k in controlChars.Keys)
                {
                    // Matching is exact and case-sensitive, so "[stx]" is left unchanged.
                    data = data.Replace(k, controlChars[k].ToString());
                }
                LoggingUtil.EventLogging("Step", "Completed", "CommandHelper: ControlCharReplace");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ControlCharReplace");
            }
            return data;
        }
    }
}
