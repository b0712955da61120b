/*
 * Packs the application's log folder into a timestamped zip under the user's Documents folder and
 * files a support ticket with it through the ZendeskAPI class. The zip is uploaded first, and the
 * returned upload token is attached when the ticket request is created. The log folder is copied
 * to a scratch directory before zipping, and the scratch copy and the zip are removed once used.
 * Results go back as an AIOT_API_Response with GEN000 for success or GEN002 for upload or ticket
 * failures, while the offline and exception cases set only a message.
 */
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using Microsoft.AspNetCore.Mvc;
using System.IO.Compression;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class ZendeskAPIController : Controller
    {
        [HttpPost("ReportTicketIssue")]
        public async Task<AIOT_API_Response> ReportTicketIssue(CommonSendCommand commonSendCommand)
        {
            AIOT_API_Response apiResponse = new AIOT_API_Response()
            {
                APIName = "ReportTicketIssue"
            };

            // Paths are fixed before the try block so the final cleanup can find the zip whichever
            // branch ran. With nowStr, the file is named like AIOTv2Log_yyMMdd_HH-mm-ss.zip,
            // precise to the second.
            string tempLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AIOTv2Files");
            string aiotLogDirName = "AIOTv2Log";
            string nowStr = DateTime.Now.ToString("yyMMdd_HH-mm-ss");
            string zipName = aiotLogDirName + "_" + nowStr + ".zip";
            string destinationZipPath = Path.Combine(tempLocation, zipName);

            try
            {
                if (CommonUtil.IsInternetAvailable())
                {
                    // Logging starts only on the online path, and the offline branch writes its
                    // own entry.
                    LoggingUtil.Log("Step", "Started", "ZendeskAPIController: ReportTicketIssue");

                    #region Zip AIOTv2Log

                    if (Directory.Exists(tempLocation))
                    {
                        string aiotLogLocation = Path.Combine(tempLocation, aiotLogDirName);
                        if (Directory.Exists(aiotLogLocation))
                        {
                            // The zip is built from a copy in AIOTv2LogTemp rather than from the
                            // live log folder. A leftover copy from an earlier run is deleted
                            // first, so old files do not end up in the archive.
                            string tempAIOTLog = Path.Combine(tempLocation, "AIOTv2LogTemp");
                            if (Directory.Exists(tempAIOTLog))
                            {
                                Directory.Delete(tempAIOTLog, true);
                            }

                            DirectoryCopy(aiotLogLocation, tempAIOTLog, true);

                            // CreateFromDirectory throws if the target file exists, so a zip with
                            // the same name is removed first.
                            if (System.IO.File.Exists(destinationZipPath))
                            {
                                System.IO.File.Delete(destinationZipPath);
                            }

                            // Passing false leaves out the base directory name, so the log files
                            // sit at the root of the archive.
                            ZipFile.CreateFromDirectory(tempAIOTLog, destinationZipPath, CompressionLevel.Fastest, false);

                            Directory.Delete(tempAIOTLog, true);
                        }
                    }

                    #endregion

                    #region Call Zendesk API

                    if (!string.IsNullOrEmpty(destinationZipPath))
                    {
                        ZendeskAPI zendeskApi = new ZendeskAPI();

                        GenericValue genericValue = new GenericValue();
                        genericValue.value = destinationZipPath;

                        // A null token means the upload did not succeed, and no ticket is created.
                        string uploadToken = await zendeskApi.UploadTicketFiles(genericValue);

                        if (uploadToken != null)
                        {
                            string createTicketResult = await zendeskApi.CreateRequestWithAttachment(uploadToken, commonSendCommand);


                            // Only GEN000 counts as success, and any other string returned by the
                            // create call is passed through as the response message.
                            if(createTicketResult == "GEN000")
                            {
                                apiResponse.ResponseCode = "GEN000";
                                apiResponse.ResponseMessage = "success submit request";

                                LoggingUtil.Log("Step", "Completed", "ZendeskAPIController: Successfully sent ticket through ZendeskAPI");
                            }
                            else
                            {
                                apiResponse.ResponseCode = "GEN002";
                                apiResponse.ResponseMessage = createTicketResult;

                                LoggingUtil.Log("Step", "Completed", "ZendeskAPIController: Failed to send ticket through ZendeskAPI");
                            }
                        }
                        else
                        {
                            apiResponse.ResponseCode = "GEN002";
                            apiResponse.ResponseMessage = "fail to submit request";

                            LoggingUtil.Log("Step", "Completed", "ZendeskAPIController: Failed to upload attachment via ZendeskAPI");
                        }
                    }
                    #endregion

                    LoggingUtil.Log("Step", "Completed", "ZendeskAPIController: ReportTicketIssue");
                }
                else
                {
                    LoggingUtil.Log("Step", "Completed", "ZendeskAPIController: Failed to send Zendesk ticket due to internet connection issue");

                    // Offline, ResponseCode stays unset, and only this message reports the
                    // failure.
                    apiResponse.ResponseMessage = "Connection issue: error in submitting request";
                }
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "ZendeskAPIController: ReportTicketIssue");

                // As in the offline case, only the message is set, and the exception details go to
                // the log.
                apiResponse.ResponseMessage = "error in submitting request";
            }

            // This runs after the success path, the failure paths and the catch alike, so the zip
            // is not left in the Documents folder.
            if (System.IO.File.Exists(destinationZipPath))
            {
                System.IO.File.Delete(destinationZipPath);
            }

            return apiResponse;
        }

        /// <summary>
        /// Copies every file of the source into destDirName, creating the folder as needed and
        /// overwriting files with the same name. When copySubDirs is true, it recurses into each
        /// subdirectory. The subdirectory list is read before the destination is created, so a
        /// destination placed directly inside the source is not in that list.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                // A missing source throws DirectoryNotFoundException, which ReportTicketIssue's
                // catch turns into its generic error message.
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();

            foreach (FileInfo file in files)
            {
                string tempPath = Path.Combine(destDirName, file.Name);
                // Passing true overwrites files of the same name already in the destination
                // instead of throwing.
                file.CopyTo(tempPath, true);
            }

            // If copying subdirectories, copy them and their contents to new location.
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string tempPath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, tempPath, copySubDirs);
                }
            }
        }

    }
}
