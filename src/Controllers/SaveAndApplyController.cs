/*
 * Exposes HTTP endpoints that copy printer settings from a saved XML config file onto a printer
 * and report how well they took. Rules and conversion tables come from local LiteDB collections,
 * and SyncDatabase refreshes the conversions from a remote web API. A client first loads a config
 * file through GetConfigFileData, which stores it in the injected config file service.
 * ApplySingleSettingGroup and GetApplySummaryDetail then read that stored file, convert a setting
 * group's lines through ConversionService, and either send them as a PA command or compare them
 * with the printer's PB reply. Summaries can be appended to a CSV file, and the printer can be
 * rebooted and polled until it answers again.
 */
using System.Text;
using AIOTV2.Classes.Helper;
using AIOTV2.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using AIOTV2.Classes.Utils;
using AIOTV2.Classes.Services;
using AIOTV2.Classes.Constants;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using SATOPrinterAPI;
using Printer = SATOPrinterAPI.Printer;
using System.Net.Http;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Routes resolve under api/SaveAndApply: the unnamed GET maps to GetSaveAndApplyRules and
    /// every other action adds its own segment. Every action logs a Started step, and on its normal
    /// path a Completed step.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class SaveAndApplyController : Controller
    {
        //New Services: Dependency Injection (DI)
        private readonly IConfigFileService _configFileService;
        /// <summary>
        /// Used by SyncDatabase to download the conversion table.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The constructor replaces this instance with ConfigurationHelper.AppSettings.
        /// SyncDatabase reads DBWebAPIURL from it.
        /// </summary>
        private readonly AppSettings _appSettings = new AppSettings();

        public SaveAndApplyController(IConfigFileService configFileService, HttpClient httpClient)
        {
            _configFileService = configFileService;
            _httpClient = httpClient;
            _appSettings = ConfigurationHelper.AppSettings;
        }

        /// <summary>
        /// Returns every stored rule. An empty collection is answered with 404 M3238 rather than an
        /// empty list, so clients must read 404 as no rules.
        /// </summary>
        [HttpGet]
        public IActionResult GetSaveAndApplyRules()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(GetSaveAndApplyRules));

                List<SaveAndApplyRule> response = LiteDBHelper.SaveAndApplyRuleCollection.FindAll().ToList();

                if (response == null || response.Count == 0)
                {
                    LoggingUtil.Log("Error", "Save and Apply Rules not found.", nameof(GetSaveAndApplyRules));
                    return NotFound(new { errorCode = "M3238", errorMessage = "Save and Apply Rules not found." });
                }

                LoggingUtil.EventLogging("Step", "Completed", nameof(GetSaveAndApplyRules));
                return Ok(response);
            }
            catch (Exception ex)
            {
                // Like the other top-level catches here, this answers 500 with code M1310 and puts
                // the exception type and message in the body.
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", nameof(GetSaveAndApplyRules));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Replaces the local conversion table with the server's full list. It checks connectivity,
        /// GETs a fixed action under DBWebAPIURL, deserializes a list, then clears the LiteDB
        /// collection and inserts each item. The local table is left untouched when there is no
        /// connection (503), when the server returns a failed status (passed through), when the
        /// list is null or empty (404), or when the collection is missing (500).
        /// </summary>
        [HttpGet("SyncDatabase")]
        public async Task<IActionResult> SyncDatabase()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(SyncDatabase));

                //Check online or offline firstly.
                if (!CommonUtil.IsInternetAvailable())
                {
                    LoggingUtil.Log("Error", "No internet connection available.", nameof(SyncDatabase));
                    return StatusCode(503, new { errorCode = "M1598", errorMessage = "Save and Apply Rules not found." });
                }

                // No separator is inserted here, so DBWebAPIURL has to carry the trailing one.
                var url = _appSettings.DBWebAPIURL + "GetAllSaveAndApplyConversion_CLNX_ZEUS";

                // Call API
                var response = await _httpClient.GetAsync(url);

                // A non-success status is relayed with the server's own code. For example, a 404
                // from the server becomes a 404 here with M3240.
                if (!response.IsSuccessStatusCode)
                {
                    LoggingUtil.Log("Error", "Failed to fetch conversion data from server.", nameof(SyncDatabase));
                    return StatusCode((int)response.StatusCode, new { errorCode = "M3240", errorMessage = "Failed to fetch conversion data from server." });
                }

                // Read and deserialize response
                var json = await response.Content.ReadAsStringAsync();

                // A JSON body of null deserializes to null and an empty array to an empty list.
                // Both stop at the check below, before anything is deleted.
                var conversions = JsonConvert.DeserializeObject<List<SaveAndApplyConversion>>(json);

                if (conversions == null || conversions.Count == 0)
                {
                    LoggingUtil.Log("Error", "Save and Apply Conversion data not found.", nameof(SyncDatabase));
                    return NotFound(new { errorCode = "M3241", errorMessage = "Save and Apply Conversion data not found." });
                }

                // Insert or update LiteDB
                var col = LiteDBHelper.SaveAndApplyConversionCollection;
                // This is checked after the download and before DeleteAll, so a missing collection
                // never costs the existing data.
                if (col is null)
                {
                    LoggingUtil.Log("Error", "SaveAndApplyConversionCollection LiteDB collection is not available.", nameof(SyncDatabase));
                    return StatusCode(500, new { errorCode = "M3242", errorMessage = "SaveAndApplyConversionCollection LiteDB collection is not available." });
                }

                // Clear existing data and insert new
                col.DeleteAll(); // Deletes all existing documents

                // DeleteAll has already run and nothing groups it with these inserts. An exception
                // part way through leaves only the items inserted so far, and the catch reports
                // 500.
                foreach (var item in conversions)
                {
                    col.Insert(item); // Insert new document
                }

                return Ok("Database synchronized successfully.");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception  {ex.GetType().Name} ]: {ex.Message}", nameof(SyncDatabase));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
            finally
            {
                // Runs on every exit, so Completed is also logged after the error returns above.
                LoggingUtil.EventLogging("Step", "Completed", nameof(SyncDatabase));
            }
        }

        /// <summary>
        /// Looks up the rule for a printer series and returns only its SettingGroups. Blank input
        /// gives 400 M3243, no matching rule gives 404 M3244, and a rule with null or zero groups
        /// gives 404 M3245.
        /// </summary>
        [HttpGet("GetIdentifierByPrinterSeries")]
        public IActionResult GetIdentifierByPrinterSeries([FromQuery] string printerSeries)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(GetIdentifierByPrinterSeries));
                // The query value is serialized to JSON before logging, so a string appears quoted
                // and null appears as null.
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(printerSeries), nameof(GetIdentifierByPrinterSeries));

                if (string.IsNullOrWhiteSpace(printerSeries))
                {
                    LoggingUtil.Log("Error", "Printer series is required.", nameof(GetIdentifierByPrinterSeries));
                    return BadRequest(new { errorCode = "M3243", errorMessage = "Printer series is NULL." });
                }

                // Matching strips the word Series and compares with Contains; see
                // GetSaveAndApplyRuleByPrinterSeries.
                SaveAndApplyRule settingIdentifiers = GetSaveAndApplyRuleByPrinterSeries(printerSeries);

                LoggingUtil.EventLogging("Info", $"GetSaveAndApplyRuleByPrinterSeries({printerSeries}): {JsonConvert.SerializeObject(settingIdentifiers)}", nameof(GetIdentifierByPrinterSeries));

                if (settingIdentifiers == null)
                {
                    LoggingUtil.Log("Error", $"Save and Apply Rule is not found for '{printerSeries}'.", nameof(GetIdentifierByPrinterSeries));
                    return NotFound(new { errorCode = "M3244", errorMessage = $"Save and Apply Rule is not found for '{printerSeries}'." });
                }

                // A rule can exist with no groups; that case is reported apart from a missing
                // rule.
                if (settingIdentifiers.SettingGroups == null || settingIdentifiers.SettingGroups.Count <= 0)
                {
                    LoggingUtil.Log("Error", $"Save and Apply Rule Setting Identifiers is Empty for '{printerSeries}'.", nameof(GetIdentifierByPrinterSeries));
                    return NotFound(new { errorCode = "M3245", errorMessage = $"Save and Apply Rule Setting Identifiers is Empty for '{printerSeries}'." });
                }

                LoggingUtil.EventLogging("Step", "Completed", nameof(GetIdentifierByPrinterSeries));
                return Ok(settingIdentifiers.SettingGroups);
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", nameof(GetIdentifierByPrinterSeries));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Builds the config file for the printer's current settings. It refuses locked printers,
        /// reads every setting with a bare PB command, and passes the framed reply with the chosen
        /// identifiers to SaveConfig.GenerateXML. A failed status query gives 503 M3276, a lock
        /// gives 423 M3274, and a missing or unframed PB reply is thrown and ends as 500 M1310.
        /// </summary>
        [HttpPost("GenerateConfigFile")]
        public IActionResult GenerateConfigFile([FromBody] SaveConfig saveConfig)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(GenerateConfigFile));
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(saveConfig), nameof(GenerateConfigFile));

                // An invalid body gives 400 M3246, with the model errors and the action name in
                // errorDetails. The same block recurs in most POST actions below.
                if (!ModelState.IsValid)
                {
                    string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                    LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(GenerateConfigFile));
                    return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(GenerateConfigFile) }, errorMessage = errorMessages });
                }

                // This inner try gives status-query failures their own 503 code, so a printer that
                // cannot be reached is told apart from other errors caught further out.
                try
                {
                    //Check if the printer is locked devices.
                    PrinterStatus printerStatus = PrinterUtil.GetPrinterStatusByPGCommand(saveConfig.PrinterModel);

                    // CheckIfPrinterIsLocked makes the decision; the logged authenticationStatus
                    // comes from the same status object.
                    if (PrinterUtil.CheckIfPrinterIsLocked(printerStatus))
                    {
                        LoggingUtil.Log("Error", $"Printer is RED-enabled and not logged in: {printerStatus.authenticationStatus}", nameof(GenerateConfigFile));
                        return StatusCode(423, new { errorCode = "M3274", errorMessage = $"Printer is RED-enabled and not logged in: {printerStatus.authenticationStatus}" });
                    }
                }
                catch (Exception ex)
                {
                    LoggingUtil.Log("Error", $"Exception thrown in GetPrinterStatusByPGCommand: {ex.Message}", nameof(GenerateConfigFile));
                    return StatusCode(503, new { errorCode = "M3276", errorMessage = $"Exception thrown in GetPrinterStatusByPGCommand: {ex.Message}" });
                }

                //Send PB Command to Get All Settings
                Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(saveConfig.PrinterModel);

                // A bare PB request, framed by a character 18 prefix and a character 4 terminator.
                // GetApplySummaryDetail sends the same frame with a comma and an identifier after
                // PB.
                string commandPB = $"{Convert.ToChar(18)}PB{Convert.ToChar(4)}";

                string responsePB = "";

                try
                {
                    // Send failures are swallowed, so a throw and a silent printer both reach the
                    // empty-reply check. This call passes 15000 where the single-group calls pass
                    // 5000.
                    responsePB = SendCommandHelper.SendCommandPrinterAPI(printer, commandPB, true, saveConfig.PrinterModel.tcpEncryption, 15000);
                }
                catch
                {
                    //Do Nothing, response=""
                }

                if (string.IsNullOrEmpty(responsePB))
                {
                    throw new Exception($"Printer did not Respond for {commandPB} Command.");
                }
                // A reply counts as complete only when it starts with 0x02 and ends with 0x03. A
                // cut-off or unframed reply is rejected.
                if (!responsePB.StartsWith('\x02') || !responsePB.EndsWith('\x03'))
                {
                    throw new Exception($"Printer Respond Incomplete for {commandPB} Command: {responsePB}");
                }

                // The client's chosen identifiers go in together with the raw PB reply, which
                // still carries its 0x02 and 0x03 framing.
                SaveConfig.GenerateXML(saveConfig.SettingIdentifiers, responsePB, saveConfig.PrinterModel);

                LoggingUtil.EventLogging("Step", "Completed", nameof(GenerateConfigFile));
                return Ok();
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception  {ex.GetType().Name} ]: {ex.Message}", nameof(GenerateConfigFile));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Copies the temp file at SAVEAPPLY_TEMP_FILE_PATH to a path the client gives, overwriting
        /// any file already there. The source must exist, or the answer is 404 M3249. The target
        /// must end in .xml in any letter case; any other extension throws and is answered 500
        /// M1310.
        /// </summary>
        [HttpPost("CopyConfigFile")]
        public IActionResult CopyConfigFile([FromBody] GenericValueRequired filePathObj)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(CopyConfigFile));
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(filePathObj), nameof(CopyConfigFile));

                if (!ModelState.IsValid)
                {
                    string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                    LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(CopyConfigFile));
                    return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(CopyConfigFile) }, errorMessage = errorMessages });
                }

                // The source is checked before the target extension, so a missing temp file gives
                // 404 even when the target name is also rejected.
                if (!System.IO.File.Exists(FilePathConstant.SAVEAPPLY_TEMP_FILE_PATH))
                {
                    LoggingUtil.Log("Error", "The source file does not exist.", nameof(CopyConfigFile));
                    return NotFound(new { errorCode = "M3249", errorMessage = "The source file does not exist." });
                }

                // Path.GetExtension takes the text from the last dot of the final segment. So
                // report.XML passes, while report.xml.bak and a name with no dot do not.
                if (!Path.GetExtension(filePathObj.value).Equals(".xml", StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException("A config file is only copied to an XML file.");
                }

                // GetFullPath resolves a relative target against the process's current directory.
                System.IO.File.Copy(FilePathConstant.SAVEAPPLY_TEMP_FILE_PATH, Path.GetFullPath(filePathObj.value), true);

                LoggingUtil.EventLogging("Step", "Completed", nameof(CopyConfigFile));
                return Ok();
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception  {ex.GetType().Name} ]: {ex.Message}", nameof(CopyConfigFile));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Removes every case-insensitive occurrence of Series, trims the rest, and returns the
        /// first stored rule whose Series Contains it, or null if none does. For example, ABC
        /// Series becomes ABC. The full rule collection is read on each call, so when several rules
        /// match, the one FindAll yields first wins.
        /// </summary>
        private SaveAndApplyRule GetSaveAndApplyRuleByPrinterSeries(string printerSeries)
        {
            printerSeries = printerSeries.Replace("Series", "", StringComparison.OrdinalIgnoreCase).Trim();

            List<SaveAndApplyRule> saveAndApplyRuleCollection = LiteDBHelper.SaveAndApplyRuleCollection.FindAll().ToList();

            SaveAndApplyRule identifiers = saveAndApplyRuleCollection.Find(rule => rule.Series.Contains(printerSeries));

            return identifiers;
        }

        /// <summary>
        /// Loads the XML config at the given path and checks all its data annotations. Only then is
        /// it stored in the config file service for the apply and summary actions. An XmlException
        /// from Initialize or from failed validation gives 400 M3250; other errors give 500 M1310.
        /// Unlike the other POST actions, this one does not check ModelState.
        /// </summary>
        [HttpPost("GetConfigFileData")]
        public IActionResult GetConfigFileData([FromBody] GenericValueRequired filePath)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(GetConfigFileData));
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(filePath), nameof(GetConfigFileData));

                ConfigFile configFileData = new ConfigFile(filePath.value);

                configFileData.Initialize();

                //Validation:
                var results = new List<System.ComponentModel.DataAnnotations.ValidationResult>();

                // Passing true checks every validation attribute, not only Required ones.
                var isValid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(configFileData, new System.ComponentModel.DataAnnotations.ValidationContext(configFileData), results, true);
                if (!isValid)
                {
                    var errors = results.Select(r => r.ErrorMessage).ToList();
                    // Failed validation is rethrown as XmlException so the catch below answers it
                    // with the same 400 as unreadable XML. The message is the JSON array of the
                    // error texts.
                    throw new System.Xml.XmlException(JsonConvert.SerializeObject(errors));
                }

                // Reached only after validation, so a rejected file is never stored.
                _configFileService.SetConfigFileData(configFileData);

                LoggingUtil.EventLogging("Step", "Completed", nameof(GetConfigFileData));
                return Ok(configFileData);
            }
            catch (System.Xml.XmlException ex)
            {
                LoggingUtil.Log("Error", $"The attached config file is invalid: {ex.Message}", nameof(GetConfigFileData));
                return BadRequest(new { errorCode = "M3250", errorMessage = $"The attached config file is invalid: {ex.Message}" });
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", nameof(GetConfigFileData));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Sends one setting group from the stored config file to the printer as a PA command. It
        /// returns the raw reply as responsePA and leaves its meaning to the caller. A file must
        /// have been stored through GetConfigFileData first. Only an empty reply is treated as an
        /// error here, giving 500 M3247.
        /// </summary>
        [HttpPost("ApplySingleSettingGroup")]
        public IActionResult ApplySingleSettingGroup([FromBody] ApplyConfigDTO applyConfig)
        {
            LoggingUtil.EventLogging("Step", "Started", nameof(ApplySingleSettingGroup));
            LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(applyConfig), nameof(ApplySingleSettingGroup));

            if (!ModelState.IsValid)
            {
                string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(ApplySingleSettingGroup));
                return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(ApplySingleSettingGroup) }, errorMessage = errorMessages });
            }

            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(applyConfig.PrinterModel);

            // excludeLine is true here, so lines the conversion service marks as excluded are not
            // sent. The summary path keeps them.
            string commandPA = GetPACommand(applyConfig.SettingIdentifier, applyConfig.PrinterModel.firmwareVer);

            string responsePA = "";

            try
            {
                responsePA = SendCommandHelper.SendCommandPrinterAPI(printer, commandPA, true, applyConfig.PrinterModel.tcpEncryption, 5000);
            }
            catch
            {
                //Do Nothing, response=""
            }

            // A send failure and a silent printer both end here as an empty reply.
            if (string.IsNullOrEmpty(responsePA))
            {
                LoggingUtil.EventLogging("Error", $"Printer did not respond for {commandPA} Command.", nameof(ApplySingleSettingGroup));
                return StatusCode(500, new { errorCode = "M3247", errorDetails = new { command = commandPA }, errorMessage = $"Printer did not respond for {commandPA} Command." });
            }

            LoggingUtil.EventLogging("Step", "Completed", nameof(ApplySingleSettingGroup));
            return Ok(new { responsePA = responsePA });
        }

        /// <summary>
        /// Asks the config file service to clear the data that GetConfigFileData stored.
        /// </summary>
        [HttpGet("ClearConfigFileData")]
        public IActionResult ClearConfigFileData()
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(ClearConfigFileData));

                _configFileService.ClearConfigFileData();

                LoggingUtil.EventLogging("Step", "Completed", nameof(ClearConfigFileData));
                return Ok();
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", nameof(ClearConfigFileData));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Reads back one setting group with PB followed by the identifier. It converts the same
        /// group from the stored config file without excluding lines, and compares the two in
        /// GetApplySummary. No reply gives 500 M3247, an unframed reply gives 500 M3248, and errors
        /// during conversion or comparison give 500 M1310.
        /// </summary>
        [HttpPost("GetApplySummaryDetail")]
        public IActionResult GetApplySummaryDetail(ApplyConfigDTO applyConfig)
        {
            LoggingUtil.EventLogging("Step", "Started", nameof(GetApplySummaryDetail));
            LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(applyConfig), nameof(GetApplySummaryDetail));

            if (!ModelState.IsValid)
            {
                string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(GetApplySummaryDetail));
                return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(GetApplySummaryDetail) }, errorMessage = errorMessages });
            }

            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(applyConfig.PrinterModel);

            // The identifier after the comma limits the reply to that one group.
            string commandPB = $"{Convert.ToChar(18)}PB,{applyConfig.SettingIdentifier}{Convert.ToChar(4)}";

            string responsePB = "";

            try
            {
                responsePB = SendCommandHelper.SendCommandPrinterAPI(printer, commandPB, true, applyConfig.PrinterModel.tcpEncryption, 5000);
            }
            catch
            {
                //Do Nothing, response=""
            }

            if (string.IsNullOrEmpty(responsePB))
            {
                LoggingUtil.Log("Error", $"Printer did not Respond for {commandPB} Command", nameof(GetApplySummaryDetail));
                return StatusCode(500, new { errorCode = "M3247", errorDetails = new { command = commandPB }, errorMessage = $"Printer did not respond for {commandPB} Command." });
            }
            if (!responsePB.StartsWith('\x02') || !responsePB.EndsWith('\x03'))
            {
                LoggingUtil.Log("Error", $"Printer Respond Incomplete for {commandPB} Command: {responsePB}", nameof(GetApplySummaryDetail));
                return StatusCode(500, new { errorCode = "M3248", errorDetails = new { command = commandPB }, errorMessage = $"Printer Respond Incomplete for {commandPB} Command: {responsePB}" });
            }

            try
            {
                string commandFromConfig = ExtractCommandFromConfigFile(applyConfig.SettingIdentifier);

                // excludeLine false keeps the lines the apply path dropped, so they still show up
                // in the summary and get classified there.
                string convertedSourceResponse = ConvertCommandByConversionTable(commandFromConfig, applyConfig.SettingIdentifier, applyConfig.PrinterModel.firmwareVer, false);

                ApplySummary applySummary = GetApplySummary(convertedSourceResponse, responsePB, applyConfig.SettingIdentifier, applyConfig.PrinterModel.firmwareVer);

                LoggingUtil.EventLogging("Step", "Completed", nameof(GetApplySummaryDetail));
                return Ok(applySummary);
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", nameof(GetApplySummaryDetail));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Deletes a CSV file at a path the client gives. The existence check runs first, so a
        /// missing file of any extension throws FileNotFoundException; only after that is a
        /// non-.csv path refused. Both cases end as 500 M1310.
        /// </summary>
        [HttpPost("DeleteApplySummaryCSV")]
        public IActionResult DeleteApplySummaryCSV(GenericValueRequired CSVFilePath)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", nameof(DeleteApplySummaryCSV));
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(CSVFilePath), nameof(DeleteApplySummaryCSV));

                if (!ModelState.IsValid)
                {
                    string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                    LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(DeleteApplySummaryCSV));
                    return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(DeleteApplySummaryCSV) }, errorMessage = errorMessages });
                }

                bool fileExists = System.IO.File.Exists(CSVFilePath.value);
                if (!fileExists)
                {
                    throw new FileNotFoundException();
                }

                if (!Path.GetExtension(CSVFilePath.value).Equals(".csv", StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException("Only an apply summary CSV file is deleted.");
                }

                System.IO.File.Delete(CSVFilePath.value);

                LoggingUtil.EventLogging("Step", "Completed", nameof(DeleteApplySummaryCSV));
                return Ok();
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", nameof(DeleteApplySummaryCSV));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }
        }

        /// <summary>
        /// Appends one summary to a CSV file and writes the header only when the file did not exist
        /// before the call. Rows are grouped as Success, then Failed, Excluded and OnlyInTarget.
        /// Each row carries the request's Identifier and TranslatedName, the category, and the
        /// setting's SettingKey, OriginalSettingKey, SourceValue and TargetValue, each quoted by
        /// Escape.
        /// </summary>
        [HttpPost("ExportApplySummaryToCSV")]
        public IActionResult ExportApplySummaryToCSV(ApplySummaryToCSV applySummaryToCSV)
        {
            LoggingUtil.EventLogging("Step", "Started", nameof(ExportApplySummaryToCSV));
            LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(applySummaryToCSV), nameof(ExportApplySummaryToCSV));

            if (!ModelState.IsValid)
            {
                string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(ExportApplySummaryToCSV));
                return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(ExportApplySummaryToCSV) }, errorMessage = errorMessages });
            }

            // Existence is sampled once, before any rows are built. A file that already exists,
            // even an empty one, gets no header.
            bool fileExists = System.IO.File.Exists(applySummaryToCSV.FilePath);
            var csvBuilder = new StringBuilder();
            try
            {
                if (!fileExists)
                {
                    // 添加CSV的標題行
                    csvBuilder.AppendLine("SettingIdentifier,IdentifierDisplay,Category,SettingName,OriginalSettingKey,SourceValue,TargetValue");
                }

                // A null summary or a null settings list throws here, and the catch below turns it
                // into 500 M1310 before anything is written.
                foreach (var setting in applySummaryToCSV.ApplySummary.SuccessSettings)
                {
                    csvBuilder.AppendLine(FormatLine(applySummaryToCSV.Identifier, applySummaryToCSV.TranslatedName,
                                                     "Success", setting.SettingKey, setting.OriginalSettingKey,
                                                     setting.SourceValue, setting.TargetValue));
                }

                foreach (var setting in applySummaryToCSV.ApplySummary.FailedSettings)
                {
                    csvBuilder.AppendLine(FormatLine(applySummaryToCSV.Identifier, applySummaryToCSV.TranslatedName,
                                                     "Failed", setting.SettingKey, setting.OriginalSettingKey,
                                                     setting.SourceValue, setting.TargetValue));
                }

                foreach (var setting in applySummaryToCSV.ApplySummary.ExcludedSettings)
                {
                    csvBuilder.AppendLine(FormatLine(applySummaryToCSV.Identifier, applySummaryToCSV.TranslatedName,
                                                     "Excluded", setting.SettingKey, setting.OriginalSettingKey,
                                                     setting.SourceValue, setting.TargetValue));
                }

                foreach (var setting in applySummaryToCSV.ApplySummary.OnlyInTargetSettings)
                {
                    csvBuilder.AppendLine(FormatLine(applySummaryToCSV.Identifier, applySummaryToCSV.TranslatedName,
                                                     "OnlyInTarget", setting.SettingKey, setting.OriginalSettingKey,
                                                     setting.SourceValue, setting.TargetValue));
                }

                // The whole batch is written in one call, so a failure while building rows leaves
                // the file as it was. A missing file is created.
                System.IO.File.AppendAllText(applySummaryToCSV.FilePath, csvBuilder.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[Exception {ex.GetType().Name}]: {ex.Message}", nameof(ExportApplySummaryToCSV));
                return StatusCode(500, new { errorCode = "M1310", errorMessage = $"[Exception {ex.GetType().Name}]: {ex.Message}" });
            }

            LoggingUtil.EventLogging("Step", "Completed", nameof(ExportApplySummaryToCSV));
            return Ok();
        }

        /// <summary>
        /// Sends character 18 followed by DC, with no character 4 terminator, unlike the PB and PA
        /// frames. Exceptions and an empty reply both count as success. Only a reply that is
        /// exactly the single character 21, logged as NAK, gives 500 M3251.
        /// </summary>
        [HttpPost("RebootPrinter")]
        public IActionResult RebootPrinter(PrinterModel printerModel)
        {
            LoggingUtil.EventLogging("Step", "Started", nameof(RebootPrinter));
            LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(printerModel), nameof(RebootPrinter));

            if (!ModelState.IsValid)
            {
                string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(RebootPrinter));
                return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(RebootPrinter) }, errorMessage = errorMessages });
            }

            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);

            string commandRebootPrinter = $"{Convert.ToChar(18)}DC";

            string responseRebootPrinter = "";

            try
            {
                responseRebootPrinter = SendCommandHelper.SendCommandPrinterAPI(printer, commandRebootPrinter, true, printerModel.tcpEncryption, 5000);
            }
            catch
            {
                //Do Nothing (Printer disconnected is expected response.)
            }

            // The comparison is exact, so a NAK followed by any other character is still treated
            // as success.
            if (responseRebootPrinter == Convert.ToChar(21).ToString())
            {
                LoggingUtil.Log("Error", $"Printer responded with [NAK] for {commandRebootPrinter} Command.", nameof(RebootPrinter));
                return StatusCode(500, new { errorCode = "M3251", errorDetails = new { command = commandRebootPrinter }, errorMessage = $"Printer responded with [NAK] for {commandRebootPrinter} Command." });
            }

            LoggingUtil.EventLogging("Step", "Completed", nameof(RebootPrinter));
            return Ok();
        }

        /// <summary>
        /// Polls the printer with the status query until it answers with a frame that starts with
        /// 0x02 and ends with 0x03, and returns that raw reply. Up to 12 attempts, each failed one
        /// followed by a 5000 ms wait, give the 60 seconds named in the timeout message, plus the
        /// time the queries themselves take. After that it returns 408 M3254. A client that
        /// disconnects gets 499: M3252 when this is noticed before a query, and M3253 when it
        /// cancels a wait.
        /// </summary>
        [HttpPost("CheckStatusWithRetries")]
        public async Task<IActionResult> CheckStatusWithRetries(PrinterModel printerModel)
        {
            LoggingUtil.EventLogging("Step", "Started", nameof(CheckStatusWithRetries));
            LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(printerModel), nameof(CheckStatusWithRetries));

            if (!ModelState.IsValid)
            {
                string errorMessages = ModelStateHelper.GetModelStateErrors(ModelState);

                LoggingUtil.Log("Error", $"Validation failed: {string.Join("; ", errorMessages)}", nameof(CheckStatusWithRetries));
                return BadRequest(new { errorCode = "M3246", errorDetails = new { methodName = nameof(CheckStatusWithRetries) }, errorMessage = errorMessages });
            }

            // RequestAborted is signalled when the client drops the connection, which stops the
            // loop and cancels any pending delay.
            var cancellationToken = HttpContext.RequestAborted; // Get the cancellation token from the request context

            // 12 × 5000 ms = 60000 ms, which matches the 60 seconds in the timeout message; change
            // them together.
            int maxRetries = 12;
            int delayMilliseconds = 5000;

            Printer printer = PrinterUtil.ConvertToSATOPrinterAPIInstance(printerModel);

            for (int i = 0; i < maxRetries; i++)
            {
                // Check if cancellation has been requested
                if (cancellationToken.IsCancellationRequested)
                {
                    LoggingUtil.Log("CancellationRequested", "Request cancelled by the client.", nameof(CheckStatusWithRetries));
                    return StatusCode(499, new { errorCode = "M3252", errorMessage = "Request cancelled by the client." });
                }

                string responsePG = "";

                try
                {
                    PrinterStatus response = PrinterUtil.GetPrinterStatusByPGCommand(printerModel);
                    responsePG = response.Raw;
                }
                catch
                {
                    //Do Nothing, response=""
                }

                // Uses the same framing test as GenerateConfigFile. A query that threw leaves the
                // empty string, which fails the test and leads to another wait.
                if (responsePG.StartsWith('\x02') && responsePG.EndsWith('\x03'))
                {
                    LoggingUtil.EventLogging("Step", "Completed", nameof(CheckStatusWithRetries));
                    return Ok(responsePG);
                }

                // The wait also follows the last failed attempt, so the timeout answer comes only
                // after the full 60 seconds.
                try
                {
                    // Wait for the specified delay or cancel if the request is aborted
                    await Task.Delay(delayMilliseconds, cancellationToken);
                }
                catch (TaskCanceledException)
                {
                    LoggingUtil.Log("Error", "Request cancelled during wait.", nameof(CheckStatusWithRetries));
                    return StatusCode(499, new { errorCode = "M3253", errorMessage = "Request cancelled during wait." });
                }
            }

            LoggingUtil.Log("Error", "Timeout: Device did not respond within 60 seconds.", nameof(CheckStatusWithRetries));
            return StatusCode(408, new { errorCode = "M3254", errorMessage = "Timeout: Device did not respond within 60 seconds." });
        }

        /// <summary>
        /// Maps en, jap and ch to the matching display name. Matching is exact and case-sensitive.
        /// Any other code, including null, falls back to the English name.
        /// </summary>
        private static string GetSettingDisplayName(ApplySummary.SettingField setting, string appLanguage)
        {
            return appLanguage switch
            {
                "en" => setting.EN_DisplayName,
                "jap" => setting.JP_DisplayName,
                "ch" => setting.CN_DisplayName,
                _ => setting.EN_DisplayName,
            };
        }

        /// <summary>
        /// Builds the PA frame for one group: the converted text is prefixed with the identifier
        /// and its length, and the whole content is prefixed with its own length. For identifier X1
        /// and converted text ABC, the content is X1,3,ABC (8 characters), and the command is
        /// character 18 followed by PA,8,X1,3,ABC. Lengths count UTF-16 characters, and each line
        /// break in the converted text adds the length of Environment.NewLine.
        /// </summary>
        private string GetPACommand(string identifier, string firmwareVersion)
        {
            string commandFromConfig = ExtractCommandFromConfigFile(identifier);

            string convertedCommand = ConvertCommandByConversionTable(commandFromConfig, identifier, firmwareVersion, true);

            // Make PA Command
            string PAContent = $"{identifier},{convertedCommand.Length},{convertedCommand}";

            string PACommand = $"{Convert.ToChar(18)}PA,{PAContent.Length},{PAContent}";

            return PACommand;
        }

        /// <summary>
        /// Finds the stored config file's group whose Identifier equals the given one exactly and
        /// normalizes its SettingsContent. Tabs are removed, then \n becomes Environment.NewLine,
        /// then \r\n becomes Environment.NewLine. If no group matches, Find returns null and
        /// reading SettingsContent throws a NullReferenceException. Stray carriage returns left by
        /// these replacements do no harm, because ConvertCommandByConversionTable splits on them
        /// and drops empty entries.
        /// </summary>
        private string ExtractCommandFromConfigFile(string identifier)
        {
            ConfigFile xmlService = _configFileService.GetConfigFileData();
            SaveAndApplyRule saveAndApplyRule = GetSaveAndApplyRuleByPrinterSeries(xmlService.Series);
            string commandFromConfig = xmlService.SettingGroups.Find(s => s.Identifier == identifier).SettingsContent.Replace("\t", "").Replace("\n", Environment.NewLine).Replace("\r\n", Environment.NewLine);

            return commandFromConfig;
        }

        /// <summary>
        /// Splits the command into non-empty lines after mapping \r\n and lone \r to \n. When
        /// excludeLine is true it drops the lines the service excludes, then converts each
        /// remaining line, discards null results and joins the rest with Environment.NewLine.
        /// Whitespace-only lines survive the split, because only empty entries are removed. The
        /// conversion rows are those for the group identifier, and the stored file's Series goes to
        /// the service with the firmware version.
        /// </summary>
        private string ConvertCommandByConversionTable(string command, string identifier, string firmwareVersion, bool excludeLine)
        {
            // Convert to Model
            string[] lines = command.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n', StringSplitOptions.RemoveEmptyEntries);

            // Retrieve ZEUS ConversionTable? from Database
            List<SaveAndApplyConversion> dataList = GetConversionDataByIdentifier(identifier);

            ConfigFile configFileData = _configFileService.GetConfigFileData();
            // A new service is built on each call, from rows that may be null when the collection
            // could not be read.
            ConversionService conversionService = new ConversionService(dataList, firmwareVersion, configFileData.Series);

            // 透過 Conversion Table 轉換 "Command"
            List<string> zeusCommandsConvertedByConversionTable = lines
                .Where(line => !excludeLine || !conversionService.ExcludeLine(line))
                .Select(line => conversionService.ConvertLine(line))
                .Where(result => result != null)                                      // Filter out nulls
                .ToList();

            // 把整個Command的轉換結果組合起來 (List -> string)
            string zeusCommand = string.Join(Environment.NewLine, zeusCommandsConvertedByConversionTable);

            return zeusCommand;
        }

        /// <summary>
        /// Reads the whole conversion collection and, when an identifier is given, keeps the rows
        /// whose Identifier matches it ignoring case. A null or empty identifier returns every row.
        /// Returns null when the collection is unavailable or LiteDB throws, and both callers pass
        /// that null straight on to ConversionService.
        /// </summary>
        private List<SaveAndApplyConversion> GetConversionDataByIdentifier(string? identifier = null)
        {
            try
            {
                var collection = LiteDBHelper.SaveAndApplyConversionCollection;

                if (collection is null)
                    return null;

                // 撈出該 identifier 對應的轉換資料
                List<SaveAndApplyConversion> dataList = collection.FindAll().ToList();
                if (!string.IsNullOrEmpty(identifier))
                {
                    dataList = dataList.Where(x => string.Equals(x.Identifier, identifier, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                return dataList;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", $"[LiteDB Exception] {ex.Message}", nameof(GetConversionDataByIdentifier));
                return null; // Return null if an error occurs
            }
        }

        /// <summary>
        /// Compares the converted config text (source) with the printer's PB reply (target), both
        /// parsed into key:value dictionaries. A key found in both is Excluded when its conversion
        /// row has RW of R or W or is Optional; otherwise it is Success when the values are equal
        /// and Failed when they are not. Keys only in the source are Excluded, and keys only in the
        /// target go to OnlyInTarget. Example: source A:1,B:2,C:3 and target A:1,B:5,D:9, with no
        /// RW or Optional rows, give Success A, Failed B, Excluded C and OnlyInTarget D.
        /// </summary>
        private ApplySummary GetApplySummary(string sourceResponse, string targetResponse, string identifier, string firmwareVersion)
        {
            ApplySummary applySummary = new ApplySummary();

            ConfigFile configFileData = _configFileService.GetConfigFileData();

            // The framing bytes and leading fields are cut from the reply first, so ParseSettings
            // sees only setting lines.
            string formatedTargetResponse = FormatPBResponse(targetResponse);

            // Convert settings to dictionaries for efficient lookup
            Dictionary<string, string> sourceSettings = ParseSettings(sourceResponse);
            Dictionary<string, string> targetSettings = ParseSettings(formatedTargetResponse);

            // Retrieve ZEUS ConversionTable from Database
            List<SaveAndApplyConversion> dataList = GetConversionDataByIdentifier(identifier);

            // A second service is built from the same identifier's rows that were used to convert
            // the command.
            ConversionService conversionService = new ConversionService(dataList, firmwareVersion, configFileData.Series);

            foreach (var source in sourceSettings)
            {
                string settingKey = source.Key;
                string sourceValue = source.Value;

                // 先檢查設定是否在兩者中都存在
                if (targetSettings.TryGetValue(settingKey, out string? targetValue))
                {
                    // The conversion row is looked up before classifying, because its RW and
                    // Optional flags take priority over the value comparison.
                    var settingField = BuildSettingField(settingKey, sourceValue, targetValue, conversionService);

                    // 如果是 Excluded (RW=R/W) 或是 Optional 的情況，則歸類為「被排除的設定」
                    if (
                         (!string.IsNullOrWhiteSpace(settingField.RW)
                             && (settingField.RW.Trim().Equals("R", StringComparison.OrdinalIgnoreCase)
                                 || settingField.RW.Trim().Equals("W", StringComparison.OrdinalIgnoreCase)))
                         ||
                         settingField.Optional
                    )
                    {
                        applySummary.ExcludedSettings.Add(settingField);
                        continue;
                    }

                    // 如果沒有被 Excluded 或 Optional，再根據值判斷 Success or Fail
                    if (sourceValue == targetValue)
                    {
                        // This is an ordinal comparison of the trimmed values, so 5 and 05 count
                        // as different.
                        applySummary.SuccessSettings.Add(settingField);
                    }
                    else
                    {
                        applySummary.FailedSettings.Add(settingField);
                    }
                }
            }

            // 源設備獨有的設定
            var onlyInSourceKeys = sourceSettings.Keys.Except(targetSettings.Keys);
            // Keys only in the source have no target value, and they go to Excluded whatever their
            // RW or Optional flags say.
            var excludedSettings = onlyInSourceKeys
                .Select(settingKey => BuildSettingField(settingKey, sourceSettings[settingKey], null, conversionService))
                .ToList();
            applySummary.ExcludedSettings.AddRange(excludedSettings);

            // 目標設備獨有的設定
            var onlyInTargetKeys = targetSettings.Keys.Except(sourceSettings.Keys);
            // This assigns a new list rather than adding to one; these fields get a null
            // SourceValue.
            applySummary.OnlyInTargetSettings = onlyInTargetKeys
                .Select(settingKey => BuildSettingField(settingKey, null, targetSettings[settingKey], conversionService))
                .ToList();

            return applySummary;
        }

        /// <summary>
        /// Looks the key up through GetConversionByZeusSettingKey, passing the source value, which
        /// is null for target-only keys. When no row is found, the key itself is used as the
        /// original key and as all three display names, RW stays null and Optional stays false.
        /// </summary>
        private static ApplySummary.SettingField BuildSettingField(
        string settingKey,
        string? sourceValue,
        string? targetValue,
        ConversionService conversionService)
        {
            var conversion = conversionService.GetConversionByZeusSettingKey(settingKey, sourceValue);
            var field = new ApplySummary.SettingField
            {
                SettingKey = settingKey,
                OriginalSettingKey = conversion?.CLNX_SettingKey ?? settingKey,
                EN_DisplayName = conversion?.EN_DisplayName ?? settingKey,
                JP_DisplayName = conversion?.JP_DisplayName ?? settingKey,
                CN_DisplayName = conversion?.CN_DisplayName ?? settingKey,
                RW = conversion?.RW ?? null,
                Optional = conversion?.Optional ?? false,
                SourceValue = sourceValue,
                TargetValue = targetValue,
            };

            return field;
        }

        /// <summary>
        /// Splits on \n and then at the first colon only, trimming both sides. Lines without a
        /// colon are skipped, and a repeated key keeps its last value. Example: the text Speed: 4,
        /// then Mode:A:B, then End on separate lines gives Speed mapped to 4 and Mode mapped to
        /// A:B. Trim also removes a trailing \r.
        /// </summary>
        private static Dictionary<string, string> ParseSettings(string settings)
        {
            var dict = new Dictionary<string, string>();
            foreach (var line in settings.Split('\n'))
            {
                var parts = line.Split(':', 2);
                if (parts.Length == 2)
                {
                    dict[parts[0].Trim()] = parts[1].Trim();
                }
            }
            return dict;
        }

        /// <summary>
        /// Removes every 0x02 and 0x03 character and drops the text up to the last comma before the
        /// first line break. That position is found in the reply as received, and what remains goes
        /// to ParseSettings.
        /// </summary>
        private static string FormatPBResponse(string PBResponse)
        {
            string formattedPBResponse = PBResponse.Replace(Convert.ToChar(0x02).ToString(), "").Replace(Convert.ToChar(0x03).ToString(), "")
                .Substring(PBResponse.LastIndexOf(',', PBResponse.IndexOf('\n')));
            return formattedPBResponse;
        }

        /// <summary>
        /// Joins seven escaped fields with commas, in the header's column order. The name and
        /// displayName parameters receive SettingKey and OriginalSettingKey.
        /// </summary>
        private static string FormatLine(string identifier, string identifierDisplay, string category, string name, string displayName, string sourceValue, string targetValue)
        {
            return string.Join(",", new string[] {
                Escape(identifier),
                Escape(identifierDisplay),
                Escape(category),
                Escape(name),
                Escape(displayName),
                Escape(sourceValue),
                Escape(targetValue)
            });
        }

        /// <summary>
        /// Quotes every field and doubles any inner quotes, so He said "hi" becomes "He said
        /// ""hi""". Null, empty and whitespace-only values all become the quoted marker (blank), so
        /// these cases cannot be told apart in the file.
        /// </summary>
        private static string Escape(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "\"(blank)\"";
            }

            value = value.Replace("\"", "\"\"");
            return $"\"{value}\"";
        }

        // Mock method to simulate sending a setting to the printer
        private string MOCKSendSettingToPrinter(string printerId, string setting)
        {
            // Simulate delay for sending the setting
            Thread.Sleep(500);

            // Overall, 80 of 100 draws give ACK, and the remaining 20 split evenly: about 10% NAK
            // and 10% empty. A new Random is created on every call.
            var random = new Random();
            int rand = random.Next(1, 101); // 產生 1~100 的隨機數

            // 80% 機率回傳 ACK
            if (rand <= 80)
            {
                return "ACK";
            }
            else
            {
                // 剩餘機率裡，50% 回傳 NAK，50% 模擬 timeout (回傳空字串)
                if (random.Next(0, 2) == 0)
                {
                    return "NAK";
                }
                else
                {
                    // 模擬 timeout ，例如直接回傳空字串
                    return "";
                }
            }
        }
    }
}
