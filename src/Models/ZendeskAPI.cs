/*
 * Talks to the Zendesk REST API to open a support request with a ZIP attachment. UploadTicketFiles
 * checks a local ZIP, posts its bytes to the uploads endpoint and returns the upload token from
 * the reply. CreateRequestWithAttachment rejects an empty token, so a ticket can only be created
 * after an upload has produced one. The two methods report failure differently: the upload throws,
 * while ticket creation returns GEN000 or an error text.
 */
using AIOTV2.Classes;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using ElectronNET.API;
using LiteDB;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace AIOTV2.Models
{
    public class ZendeskAPI

    {  
        /// <summary>
        /// Static readonly, so the subdomain is read from settings once per process, when the type
        /// is first used.
        /// </summary>
        private static readonly string subdomain = ConfigurationHelper.AppSettings.ZendeskSubdomain;
        private static readonly string apiToken = ConfigurationHelper.AppSettings.ZendeskAPIToken;

    /// <summary>
    /// Validates the contact form carried in the command's param fields, builds the request JSON
    /// and posts it. Every problem (validation, HTTP status or timeout) comes back as a string
    /// rather than an exception, so callers must compare the result with GEN000.
    /// </summary>
    public async Task<string> CreateRequestWithAttachment(string uploadToken, CommonSendCommand commonSendCommand)
        {
            try
            {
                // This is the value for the two yes/no custom fields below: "0", or "1" when the
                // boolean param5 is set.
                var value = "0";
                if (string.IsNullOrEmpty(uploadToken))
                {
                    throw new ArgumentException("Invalid input: Upload token cannot be empty");
                }

                if (commonSendCommand == null)
                {
                    throw new ArgumentException("Invalid input: Command data cannot be null");
                }

                using var client = new HttpClient();
                // Validate form inputs
                if (string.IsNullOrWhiteSpace(commonSendCommand.param1) ||
                    string.IsNullOrWhiteSpace(commonSendCommand.param2) ||
                    string.IsNullOrWhiteSpace(commonSendCommand.param3) ||
                    string.IsNullOrWhiteSpace(commonSendCommand.param4) ||
                    string.IsNullOrWhiteSpace(commonSendCommand.param6) ||
                    string.IsNullOrWhiteSpace(commonSendCommand.param7))
                {
                    throw new ArgumentException("Invalid input: Input cannot be empty");
                }
                // Additional validation for param1 and param2
                if (commonSendCommand.param1.Length > 50)
                {
                    throw new ArgumentException("Invalid input: User name content is too long");
                }
                // Validate email format using Regex
                var emailRegex = new Regex(@"^[a-zA-Z0-9][a-zA-Z0-9.!#$%&'*+/=?^_`{|}~-]*@[a-zA-Z0-9-]+(\.[a-zA-Z]{2,})+$");
                if (!emailRegex.IsMatch(commonSendCommand.param2))
                {
                    throw new ArgumentException("Invalid input: Invalid email format: " + commonSendCommand.param2);
                }
                // These length caps are measured before the trim below, so surrounding spaces
                // count toward them.
                if (commonSendCommand.param3.Length > 50)
                {
                    throw new ArgumentException("Invalid input: Company name content is too long");
                }
                if (commonSendCommand.param4.Length > 20)
                {
                    throw new ArgumentException("Invalid input: Phone number content is too long");
                }
                // Validate phone number format using Regex
                var phoneRegex = new Regex(@"^\d+$");
                // Only digits are allowed: "5551234" passes, and "+1 555" fails on the plus sign
                // and the space.
                if (!phoneRegex.IsMatch(commonSendCommand.param4))
                {
                    throw new ArgumentException("Invalid input: Invalid phone number format: " + commonSendCommand.param4);
                }
                if (commonSendCommand.param5)
                {
                    value = "1";
                }
                // Trim all input strings to remove any leading or trailing whitespace
                commonSendCommand.param1 = commonSendCommand.param1.Trim();
                // Trimming writes back into the caller's command object, which keeps the trimmed
                // values after this call.
                commonSendCommand.param2 = commonSendCommand.param2.Trim();
                commonSendCommand.param3 = commonSendCommand.param3.Trim();
                commonSendCommand.param4 = commonSendCommand.param4.Trim();
                commonSendCommand.param6 = commonSendCommand.param6.Trim();
                commonSendCommand.param7 = commonSendCommand.param7.Trim();


                // Newtonsoft serializes these property names as written, e.g. brand_id and
                // custom_fields. Because an empty token was rejected above, uploads always holds
                // the single token. Custom fields pair fixed ids with fixed text, the yes/no
                // value, form fields, the OS version with bitness, or a location abbreviation.
                var ticketData = new
                {
                    request = new
                    {
                        subject = commonSendCommand.param6,
                        brand_id = 900001139803,
                        recipient = "problem",
                        comment = new
                        {
                            body = commonSendCommand.param7,
                            uploads = !string.IsNullOrEmpty(uploadToken) ? new[] { uploadToken } : Array.Empty<string>()
                        },
                        requester = new
                        {
                            name = commonSendCommand.param1,
                            email = commonSendCommand.param2
                        },
                        custom_fields = new[]
                        {
                        new { id = 900007851786L, value = "drv_uty" },
                        new { id = 900008780683L, value = "all-in-one_tool_v2_" },
                        new { id = 900007851806L, value = "others_model" },
                        new { id = 9950268761625L, value = "general_inquiry" },
                        new { id = 360010214894L, value = " Windows OS ver: " + Environment.OSVersion.Version.ToString() + " (" + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit") + ")" },
                        new { id = 4507284082073L, value = value },
                        new { id = 12295419053209L, value = value },
                        new { id = 360010137613L, value = "NA" },
                        new { id = 900007869706L, value = RegionAndLanguageHelper.GetMachineCurrentLocationAbbr() },
                        new { id = 360007267973L, value = "NA" },
                        new { id = 360007495514L, value = commonSendCommand.param3 },
                        new { id = 1900000422048L, value = commonSendCommand.param4 },
                        new { id = 360007347354L, value = commonSendCommand.param1 }
                    }
                    }
                };
                var content = new StringContent(
                JsonConvert.SerializeObject(ticketData),
                Encoding.UTF8,
                "application/json");

                // The 30-second token fires before HttpClient's 100-second default. Either kind of
                // cancellation lands in the OperationCanceledException handler.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
                var uri = new UriBuilder($"https://{subdomain}.zendesk.com/api/v2/requests.json").Uri;
                using var response = await client.PostAsync(uri, content, cts.Token);
                // This stays GEN000 on a success status, and in that case the body is not read.
                // Otherwise it becomes the status plus the body, e.g. "ZendeskAPI content error:
                // Unauthorized - ...", which is logged and returned.
                var error = "GEN000";

                if (!response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    error = $"ZendeskAPI content error: {response.StatusCode} - {responseContent}";
                    LoggingUtil.Log("Error", error, "CreateRequestWithAttachment");
                }
                return error;
            }
            catch (OperationCanceledException)
            {
                var timeoutError = "CreateRequestWithAttachment: Request to Zendesk API timed out";
                LoggingUtil.Log("Error","OperationCanceledException", timeoutError);
                return timeoutError;
            }
            catch (Exception ex)
            {
                // The validation ArgumentExceptions land here too, so texts such as "Invalid
                // input: Invalid email format: ..." become the return value.
                var errorString = ex.Message;
                LoggingUtil.Log("Error", "ZendeskAPI error: " + errorString, "Error creating Zendesk ticket");
                return errorString;
            }
        }

        /// <summary>
        /// Returns the upload token, or null when the reply lacks upload.token. A bad path or file
        /// throws ArgumentException or SecurityException, a failure status throws
        /// HttpRequestException, and a timeout throws TimeoutException.
        /// </summary>
        public async Task<string> UploadTicketFiles(GenericValue filePath)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath?.value))
                {
                    // Add early validation
                    throw new ArgumentException("File path cannot be null or empty");
                }

                // Validate file extension and content type
                var extension = Path.GetExtension(filePath.value).ToLower();
                // ToLower makes the check case-insensitive, so "Logs.ZIP" passes.
                if (extension != ".zip")
                {
                    throw new SecurityException("Only ZIP files are allowed");
                }

                // Additional validation: verify ZIP file integrity
                if (!IsZipFileValid(filePath.value))
                {
                    throw new SecurityException("Invalid or corrupted ZIP file");
                }

                // Validate file size before reading
                var fileInfo = new FileInfo(filePath.value);
                // The limit is 2,097,152 bytes, and a file of exactly that size passes. The
                // message divides by 1024 in integers, then by 1024d, so 3,000,000 bytes gives
                // 2929 / 1024 = "2.86MB". A missing file never gets this far, because
                // IsZipFileValid already returned false for it.
                if (fileInfo.Length > 2 * 1024 * 1024) // 2MB
                {
                    throw new SecurityException($"File size exceeds maximum limit of 2MB. Current size: {fileInfo.Length / 1024 / 1024d:F2}MB");
                }

                using var client = new HttpClient();
                // The five-minute token below bounds the upload, not the client's 100-second default.
                client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                // Directories are dropped, spaces become underscores and quotes are removed. For
                // example, "my log's.zip" becomes "my_logs.zip", which is then escaped into the
                // filename query parameter.
                var safeFileName = Path.GetFileName(filePath.value)
                .Replace(" ", "_")
                .Replace("\"", "")
                .Replace("'", "");

                byte[] rawdatatoUpload;
                try
                {
                    rawdatatoUpload = await System.IO.File.ReadAllBytesAsync(filePath.value);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // The original I/O or access error is kept as the inner exception.
                    throw new SecurityException("Unable to access file: " + ex.Message, ex);
                }

                using var content = new ByteArrayContent(rawdatatoUpload);
                content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");

                var uri = new UriBuilder($"https://{subdomain}.zendesk.com/api/v2/uploads.json")
                {
                    Query = $"filename={Uri.EscapeDataString(safeFileName)}"
                }.Uri;


                using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5)); // Longer timeout for file uploads
                var response = await client.PostAsync(uri, content, cts.Token);

                if (response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    try
                    {
                        var jsonResponse = JsonConvert.DeserializeObject<dynamic>(responseContent);
                        // The null-conditional chain yields null instead of throwing when upload
                        // or token is missing from the reply.
                        return jsonResponse?.upload?.token?.ToString();
                    }
                    catch (JsonException ex)
                    {
                        throw new Exception("Invalid response format from server", ex);
                    }
                }

                var errorContent = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"Upload failed: {response.StatusCode} - {errorContent}");
            }
            catch (OperationCanceledException)
            {
                // This is thrown from a catch clause, so the sibling general handler never sees it
                // and this timeout goes unlogged.
                throw new TimeoutException("File upload timed out");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error",ex.ToString(),"UploadTicketFiles: Error uploading ZIP file to Zendesk");
                // throw; keeps the original stack trace, so the caller gets the same exception
                // after it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Only checks that the file opens as a ZIP archive, and disposes it at once. Any
        /// exception, a missing file included, yields false.
        /// </summary>
        private bool IsZipFileValid(string filePath)
        {
            try
            {
                using (var zip = System.IO.Compression.ZipFile.OpenRead(filePath))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

    }
}
