/*
 * Static helpers for SBPL printer traffic. One reads a field's value out of a multi-line printer
 * reply. One swaps control characters for printable substitutes when the printer's protocol
 * setting calls for it. One picks a send timeout from a command's byte size. The methods share no
 * state and can be called in any order.
 */
using log4net;
using AIOTV2.Classes.Constants;
using AIOTV2.Models;
using static System.Net.Mime.MediaTypeNames;

namespace AIOTV2.Classes.Utils
{
    public class CommandUtil
    {
        /// <summary>
        /// Gets the value of a field from an SBPL reply.
        /// </summary>
        /// <param name="SBPLCommand">The SBPL reply to search.</param>
        public static string GetFieldValueFromSBPL(string SBPLCommand, string FieldName)
        {
            // Stays "" when either argument is empty, when no row matches, or when any exception
            // is swallowed below.
            var fieldValue = "";
            string[] rowsSBPLCommand = { "\r\n" };
            try
            {
                if (!string.IsNullOrEmpty(SBPLCommand) && !string.IsNullOrEmpty(FieldName))
                {
                    // Rows are split only on CRLF, so a reply using bare LF stays one row; empty
                    // rows are dropped.
                    string[] rows = SBPLCommand.Split(rowsSBPLCommand, StringSplitOptions.RemoveEmptyEntries);
                    // Takes the first row containing the field name anywhere in it, not only at
                    // its start.
                    string row = Array.Find(rows, element => element.Contains(FieldName));
                    if (!string.IsNullOrEmpty(row))
                    {
                        // Keeps everything after the first colon, untrimmed: "Status: OK" gives "
                        // OK". With no colon IndexOf returns -1, so the whole row is returned.
                        fieldValue = row.Substring(row.IndexOf(":") + 1);
                    }
                }
            }
            catch(Exception)
            {
            }            

            return fieldValue;
        }

        /// <summary>
        /// Changes a control character to its non-standard SBPL substitute.
        /// </summary>
        /// <param name="command">The character to change.</param>
        public static char ChangeCharSBPLNonStd(char command, PrinterModel printer)
        {
            // "0" selects standard SBPL, so nothing is replaced; any other value, including null,
            // turns substitution on.
            if(printer.SBPLProtocol == "0")
            {
                return command;
            }

            var convertToChr = "";

            switch (command)
            {
                case (char)27:
                    convertToChr = "^";
                    break;
                case ASCIIConstants.STX:
                    convertToChr = "{";
                    break;
                case ASCIIConstants.ETX:
                    convertToChr = "}";
                    break;
                case (char)0:
                    convertToChr = "~";
                    break;
                case (char)5:
                    convertToChr = "@";
                    break;
                // CAN (0x18); printable characters such as the digit '0' stay as they are.
                case (char)24:
                    convertToChr = "!";
                    break;
                default:
                    return command;
            }

            // Each substitute is a single character, so char.Parse always succeeds here.
            return char.Parse(convertToChr);
        }

        /// <summary>
        /// Gets the send timeout for a command.
        /// </summary>
        /// <param name="commandSize">The command's size in bytes.</param>
        public static int GetCommandTimeout(int commandSize)
        {
            // Timeouts rise in bands by size, for example 750000 bytes falls in the second band
            // and gets 5000. A size of zero or below matches no band and gets the largest value,
            // 40000.
            if (commandSize > 0 && commandSize < 500000)
            {
                return 2500;
            }
            else if (commandSize >= 500000 && commandSize < 1000000)
            {
                return 5000;
            }
            else if (commandSize >= 1000000 && commandSize < 2500000)
            {
                return 7500;
            }
            else if (commandSize >= 2500000 && commandSize < 5000000)
            {
                return 10000;
            }
            else if (commandSize >= 5000000 && commandSize < 7500000)
            {
                return 15000;
            }
            else if (commandSize >= 7500000 && commandSize < 10000000)
            {
                return 20000;
            }
            else
                return 40000;

        }
    }
}
