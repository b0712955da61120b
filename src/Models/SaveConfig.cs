/*
 * Validated request carrying a printer model and at least one setting identifier, plus a static
 * writer that turns a printer's raw settings response into a tagged text file. GenerateXML writes
 * model, firmware and series headers, then passes the response and identifier list to
 * GetIdentifierContent. That method parses the response row by row and keeps only rows whose key
 * appears in the list. The static methods do not read the instance properties, so callers pass the
 * identifiers in themselves.
 */
using System.ComponentModel.DataAnnotations;

namespace AIOTV2.Models
{
    public class SaveConfig
    {
        [Required]
        public PrinterModel PrinterModel { get; set; }
        /// <summary>
        /// Required rejects a null list and MinLength(1) rejects an empty one, so a bound request
        /// always carries at least one identifier.
        /// </summary>
        [Required]
        [MinLength(1, ErrorMessage = "At least one PrinterSetting is required.")]
        public List<string> SettingIdentifiers { get; set; }
        /// <summary>
        /// Writes the chosen settings as an XML-like file to the save-and-apply temp path,
        /// overwriting any earlier file. Setting values are escaped as XML text.
        /// </summary>
        public static void GenerateXML(List<string> identifiers, string commandResponse, PrinterModel printerModel)
        {
            var strBuilder = new System.Text.StringBuilder();
            strBuilder.AppendLine("<LantaLor>");
            strBuilder.AppendLine("\t<Model>");
            strBuilder.AppendLine($"\t\t{printerModel.model}");
            strBuilder.AppendLine("\t</Model>");
            strBuilder.AppendLine("\t<FirmwareVer>");
            strBuilder.AppendLine($"\t\t{printerModel.firmwareVer}");
            strBuilder.AppendLine("\t</FirmwareVer>");
            strBuilder.AppendLine("\t<Series>");
            // Removes the word Series in any letter case and trims what remains, so "X100 Series"
            // is written as X100. The series value must not be null for Replace to run.
            strBuilder.AppendLine($"\t\t{printerModel.series.Replace("Series", "", StringComparison.OrdinalIgnoreCase).Trim()}");
            strBuilder.AppendLine("\t</Series>");
            strBuilder.AppendLine("<Identifier>");

            // Uses Append rather than AppendLine because the identifier block ends without a line
            // break.
            strBuilder.Append($"{GetIdentifierContent(identifiers, commandResponse)}");

            // Supplies the line break the identifier block lacks, so the closing Identifier tag
            // starts on its own line. When the block is empty, this leaves one blank line.
            strBuilder.AppendLine("");
            strBuilder.AppendLine("</Identifier>");
            // Appends the closing root tag with no trailing newline, so the file ends on that tag.
            strBuilder.Append("</LantaLor>");

            // Save the XML file
            File.WriteAllText(AIOTV2.Classes.Constants.FilePathConstant.SAVEAPPLY_TEMP_FILE_PATH, strBuilder.ToString());
        }

        /// <summary>
        /// Produces one element per kept key, holding its value and any continuation rows as
        /// tab-indented, escaped lines. An empty or unmatched response gives an empty string.
        /// </summary>
        private static string GetIdentifierContent(List<string> identifiers, string commandResponse)
        {
            // Strips the STX (0x02) and ETX (0x03) control characters before splitting. The text
            // is then split on the platform newline and on a bare LF.
            string cleanedKeyValue = System.Text.RegularExpressions.Regex.Replace(commandResponse, @"\x02|\x03", "");
            string[] rows = cleanedKeyValue.Split(new string[] { Environment.NewLine, "\n" }, StringSplitOptions.None);

            var resultBuilder = new System.Text.StringBuilder();
            // Name of the element currently open. It is empty when no element is open or when the
            // last key row was filtered out, and continuation rows attach only when it is
            // non-empty.
            string currentTag = "";

            foreach (string row in rows)
            {
                // Blank rows neither close the open element nor add to it.
                if (string.IsNullOrWhiteSpace(row))
                    continue;

                int indexOfComma = row.IndexOf(',');
                int indexOfColon = row.IndexOf(':');

                // A row starts a new setting when it has a comma and no colon comes before that
                // comma. "AB,Name,1" starts one, while "note: a,b" (colon at 4, comma at 7) counts
                // as continuation text.
                bool isKeyRowWithValue = indexOfComma >= 0 && (indexOfColon == -1 || indexOfComma < indexOfColon);

                if (isKeyRowWithValue)
                {
                    // Close previous tag if it exists
                    if (!string.IsNullOrEmpty(currentTag))
                    {
                        // Every key row closes the open element first, even when its own key is
                        // later filtered out, so elements never nest.
                        resultBuilder.AppendLine($"</{currentTag}>");
                    }

                    string[] columns = row.Split(',');
                    // The row is known to contain a comma, so the split always yields at least two
                    // columns here.
                    if (columns.Length >= 2)
                    {
                        // A two-character first column is itself the key; otherwise the key is the
                        // second column. For example, "AB,Name,5" gives AB, while "123,AB,Name,5"
                        // gives AB from column 1.
                        currentTag = (columns[0].Length == 2) ? columns[0] : columns[1];

                        // Keys not in identifiers clear currentTag, which also drops any
                        // continuation rows under them. List.Contains compares strings
                        // case-sensitively.
                        if (!identifiers.Contains(currentTag))
                        {
                            currentTag = "";
                        }
                    }

                    if (!string.IsNullOrEmpty(currentTag))
                    {
                        resultBuilder.AppendLine($"<{currentTag}>");

                        // With fewer than three columns, the element is opened with no value line.
                        if (columns.Length >= 3)
                        {
                            // With a longer first column, the value starts at index 3:
                            // "123,AB,Name,5,6" writes "5,6". With a two-character key, it starts
                            // at index 2: "AB,Name,5" writes "5". Commas inside the value are
                            // rejoined, and a whitespace-only value writes nothing.
                            if (columns[0].Length != 2)
                            {
                                string remainingValue = string.Join(",", columns.Skip(3));
                                if (!string.IsNullOrWhiteSpace(remainingValue))
                                {
                                    // SecurityElement.Escape turns <, >, &, " and ' into entities,
                                    // so a value cannot break the surrounding tags.
                                    resultBuilder.AppendLine($"\t{System.Security.SecurityElement.Escape(remainingValue)}");
                                }
                            }
                            else
                            {
                                string remainingValue = string.Join(",", columns.Skip(2));
                                if (!string.IsNullOrWhiteSpace(remainingValue))
                                {
                                    resultBuilder.AppendLine($"\t{System.Security.SecurityElement.Escape(remainingValue)}");
                                }
                            }
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(currentTag))
                {
                    // Current row is a new row without a new tag name, append it to the currently opened tag
                    resultBuilder.AppendLine($"\t{System.Security.SecurityElement.Escape(row)}");
                }
            }

            // Only close currentTag if it wasn't closed already in the loop
            if (!string.IsNullOrEmpty(currentTag))
            {
                // Closes the last open element without a line break; GenerateXML adds that break
                // itself.
                resultBuilder.Append($"</{currentTag}>");
            }

            return resultBuilder.ToString();
        }

    }
}
