/*
 * Serves an HTTP API that keeps printer configuration records in a LiteDB collection and manages
 * the display images and videos stored on a connected printer. The CRUD actions read and write
 * LiteDBHelper.PrinterConfigCollection directly and log Started and Completed events. The display
 * actions build printer commands as strings or byte arrays and send them through
 * SendCommandHelper. Delete, upload and login commands are judged by the printer's one-byte ACK
 * (0x06) or NAK (0x15) reply. File names come from two sources: a per-series mapping list built in
 * the constructor for the CL4SXR and CL6SXR series, and the row-indexed table from
 * GetFileNamesList for the other families, and both are addressed by the row position the client
 * sends back. Two further actions check a supervisor or service password on the printer and fetch
 * a numbered config list from the printer's own HTTPS server.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;

using System.Text;
using AIOTV2.Models;
using AIOTV2.Classes.Utils;
using AIOTV2.Classes;
using System.IO;
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Helper;
using static AIOTV2.Models.Response;
using LiteDB;
using SATOPrinterAPI;
using Newtonsoft.Json;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// Requests resolve under api/PrinterConfig, because the [controller] token takes the class
    /// name without its Controller suffix; the action templates below add segments such as
    /// DefaultSettings or GetPrinterDisplayCustomization.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class PrinterConfigController : ControllerBase
    {
        /// <summary>
        /// Per-instance lookup from printer series to the ordered list of display files those
        /// series accept. Each constructor call builds fresh entries, so the Downloaded flags that
        /// MarkPrinterMappingFilesDownloaded writes stay with this controller instance. An entry's
        /// position in FileInfo is the row index the client sends back: 1-based to DownloadForImage
        /// and 0-based to DeletePrinterDisplayCustomization.
        /// </summary>
        List<PrintFileInfoMapping> mapping;

        /// <summary>
        /// Fills the mapping list that the display-file actions consult. To support another group
        /// of series, append another PrintFileInfoMapping here, and FilterPrinterMapping will find
        /// it by exact series name.
        /// </summary>
        public PrinterConfigController(IConfiguration config)
        {
            mapping = new List<PrintFileInfoMapping>();

            #region Map info for CL4 and CL6 printers
            PrintFileInfoMapping mapping1 = new PrintFileInfoMapping();
            // Both series share one file list, so FilterPrinterMapping returns this same object
            // for either name.
            mapping1.PrintSeries = new List<string>() { SATOPrinterSeries.CL4SXRSeries, SATOPrinterSeries.CL6SXRSeries };
            // Order is significant. Index 0 is sent as file type 8, indices 1 and 2 as type 7, and
            // every later index as type 9 by DownloadForImage and
            // DeletePrinterDisplayCustomization, and the client's row number selects an entry by
            // position. The list has 27 entries: four PNG images, ten install videos, ten replace
            // videos and three maintenance videos. Type and FileDescription are codes passed to
            // the client unchanged.
            mapping1.FileInfo = new List<PrinterDisplayCustomization>
            {
                new PrinterDisplayCustomization{ FileName = "startup_logo.png", Type = "M1524", FileDescription = "M1525"},
                new PrinterDisplayCustomization{ FileName = "shutdown.png", Type = "M1524", FileDescription = "M1526"},
                new PrinterDisplayCustomization{ FileName = "startup.png", Type = "M1524", FileDescription = "M1527"},
                new PrinterDisplayCustomization{ FileName = "oemImage.png", Type = "M1524", FileDescription = "M1528"},

                new PrinterDisplayCustomization{ FileName = "installMedia_roll_standard.webm", Type = "M1546", FileDescription = "M1529"},
                new PrinterDisplayCustomization{ FileName = "installMedia_roll_cutter.webm", Type = "M1546", FileDescription = "M3118"},
                new PrinterDisplayCustomization{ FileName = "installMedia_roll_rotaryCutter.webm", Type = "M1546", FileDescription = "M3119"},
                new PrinterDisplayCustomization{ FileName = "installMedia_roll_linerlessCutter.webm", Type = "M1546", FileDescription = "M3120"},
                new PrinterDisplayCustomization{ FileName = "installMedia_roll_dispenser.webm", Type = "M1546", FileDescription = "M1531"},
                new PrinterDisplayCustomization{ FileName = "installMedia_roll_dispenser_rewinder.webm", Type = "M1546", FileDescription = "M1532"},
                new PrinterDisplayCustomization{ FileName = "installMedia_fanfold_standard.webm", Type = "M1546", FileDescription = "M1533"},
                new PrinterDisplayCustomization{ FileName = "installMedia_fanfold_cutter.webm", Type = "M1546", FileDescription = "M1534"},
                new PrinterDisplayCustomization{ FileName = "installMedia_fanfold_rotaryCutter.webm", Type = "M1546", FileDescription = "M3121"},
                new PrinterDisplayCustomization{ FileName = "installMedia_ribbon.webm", Type = "M1546", FileDescription = "M1535"},

                new PrinterDisplayCustomization{ FileName = "replaceMedia_roll_standard.webm", Type = "M1546", FileDescription = "M1536"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_roll_cutter.webm", Type = "M1546", FileDescription = "M3122"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_roll_rotaryCutter.webm", Type = "M1546", FileDescription = "M3123"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_roll_linerlessCutter.webm", Type = "M1546", FileDescription = "M3124"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_roll_dispenser.webm", Type = "M1546", FileDescription = "M1538"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_roll_dispenser_rewinder.webm", Type = "M1546", FileDescription = "M1539"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_fanfold_standard.webm", Type = "M1546", FileDescription = "M1540"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_fanfold_cutter.webm", Type = "M1546", FileDescription = "M1541"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_fanfold_rotaryCutter.webm", Type = "M1546", FileDescription = "M3125"},
                new PrinterDisplayCustomization{ FileName = "replaceMedia_ribbon.webm", Type = "M1546", FileDescription = "M1542"},

                new PrinterDisplayCustomization{ FileName = "replace_printhead.webm", Type = "M1546", FileDescription = "M1543"},
                new PrinterDisplayCustomization{ FileName = "replace_platen.webm", Type = "M1546", FileDescription = "M1544"},
                new PrinterDisplayCustomization{ FileName = "cleaning.webm", Type = "M1546", FileDescription = "M1545"}
            };

            mapping.Add(mapping1);
            #endregion
        }

        [HttpGet]
        public IEnumerable<PrinterConfig> Get()
        {
            // The always-true predicate makes Find return the whole collection. If anything
            // throws, the failure is logged and this empty list is returned, so callers get an
            // empty array rather than an error status.
            List<PrinterConfig> printerCfglist = new List<PrinterConfig>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "GetPrinterConfig");
                printerCfglist = LiteDBHelper.PrinterConfigCollection.Find(printerconfig => true).ToList();
                LoggingUtil.EventLogging("Step", "Completed", "GetPrinterConfig");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetPrinterConfig");
            }
            return printerCfglist;
        }

        [HttpGet("{GetByDesc}")]
        public PrinterConfig GetByDesc(string desc)
        {
            // Loads every configuration into memory and returns the first whose first command's
            // description equals desc exactly (case-sensitive), or null when none matches. If the
            // search throws, for example on a record with an empty commands list, the assignment
            // never happens: the catch logs the error and this blank PrinterConfig is returned.
            PrinterConfig PrinterCfg = new PrinterConfig();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: GetByDesc");
                var printerConfigList = LiteDBHelper.PrinterConfigCollection.FindAll().ToList<PrinterConfig>();
                PrinterCfg = printerConfigList.Find(delegate (PrinterConfig PrinterCfg) { return PrinterCfg.commands[0].description.Equals(desc); });
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: GetByDesc");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetByDesc");
            }
            return PrinterCfg;
        }

        [HttpGet("GetByPrinterData")]
        public PrinterConfig GetByPrinterData(string model, string firmware)
        {
            // The model parameter is matched as a substring of each stored model, and firmware as
            // an exact string. Example: stored records (model ABC-1, firmware 1.0) and (model
            // ABC-1, firmware 2.0). A request for model ABC with firmware 2.0 returns the second
            // record. Firmware 3.0 falls through to the last record whose model contains ABC.
            PrinterConfig PrinterCfg = new PrinterConfig();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: GetByPrinterData");
                var printerConfigList = LiteDBHelper.PrinterConfigCollection.FindAll().ToList<PrinterConfig>();
                // A null model or firmware argument makes Contains or Equals throw; the catch then
                // logs the error and returns the blank PrinterConfig created above.
                PrinterCfg = printerConfigList.Find(delegate (PrinterConfig PrinterCfg) { return PrinterCfg.model.Contains(model) && PrinterCfg.firmware.Equals(firmware); });

                //No exact firmware match: fall back to the last config stored for this model
                if (PrinterCfg == null)
                {
                    PrinterConfig PrinterCfgLast = printerConfigList.FindLast(delegate (PrinterConfig PrinterCfg) { return PrinterCfg.model.Contains(model); });
                    // This early return skips the Completed log entry. The result is null when no
                    // stored model contains the requested text.
                    return PrinterCfgLast;
                }
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: GetByPrinterData");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetByPrinterData");
            }
            return PrinterCfg;
        }

        /// <summary>
        /// Replaces the whole stored document whose ObjectId is the hex string in the route. An id
        /// that is not a valid ObjectId makes the ObjectId constructor throw, which ends in a 500.
        /// A well-formed id with no record gives 404, and success gives 204 with no body.
        /// </summary>
        [HttpPut("{id}")]
        public IActionResult Update(string id, PrinterConfig configIn)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: UpdatePrinterConfig");
                ObjectId docId = new ObjectId(id);
                var printer = LiteDBHelper.PrinterConfigCollection.Find(printerconfig => printerconfig.Id.Equals(docId)).FirstOrDefault();

                if (printer == null)
                {
                    return NotFound();
                }
                // Puts the route's id onto the body, so the stored record is replaced in place
                // whatever Id the client sent. LiteDB's Update locates the document by the
                // entity's own Id, so this assignment must come before the Update call.
                configIn.Id = docId;
                LiteDBHelper.PrinterConfigCollection.Update(configIn);
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: UpdatePrinterConfig");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "UpdatePrinterConfig");
                return StatusCode(500);
            }

            return NoContent();
        }

        /// <summary>
        /// Uses the same id handling as Update: a malformed id gives 500, an unknown id gives 404,
        /// and otherwise the record is removed and 204 is returned.
        /// </summary>
        [HttpDelete("{id}")]
        public IActionResult Delete(string id)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: DeletePrinterConfig");
                ObjectId docId = new ObjectId(id);
                // The existence check runs first so an unknown id reports 404, rather than a
                // DeleteMany that silently removes nothing.
                var printer = LiteDBHelper.PrinterConfigCollection.Find(printerconfig => printerconfig.Id.Equals(docId)).FirstOrDefault();

                if (printer == null)
                {
                    return NotFound();
                }
                LiteDBHelper.PrinterConfigCollection.DeleteMany(printerconfig => printerconfig.Id.Equals(docId));
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: DeletePrinterConfig");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "DeletePrinterConfig");
                return StatusCode(500);
            }

            return NoContent();
        }

        [HttpGet("DefaultSettings")]
        public IEnumerable<Settings> GetDefaultSettings()
        {
            // The settings of whichever configuration the collection yields first are treated as
            // the defaults.
            List<Settings> settingsList = new List<Settings>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: GetDefaultSettings");

                PrinterConfig printer = LiteDBHelper.PrinterConfigCollection.Find(printerconfig => true).FirstOrDefault();


                if (printer == null)
                {
                    // An empty collection makes the action return null. If the first record's
                    // settings list is null, ToList throws and the catch returns the empty list
                    // created above.
                    return null;
                }
                settingsList = printer.settings.ToList();
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: GetDefaultSettings");
                return settingsList;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetDefaultSettings");
            }
            return settingsList;
        }

        [HttpGet("GetSettingsByID")]
        public IEnumerable<Settings> GetSettings(string id)
        {
            // Looks up the configuration by ObjectId and returns its settings. Null is returned
            // when the id is unknown, or when the second query finds no record with the same model
            // and series. The list returned always comes from the record found by id, not from
            // that second match. A malformed id throws in the ObjectId constructor and yields the
            // empty list.
            List<Settings> settingsList = new List<Settings>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: GetSettings");
                ObjectId docId = new ObjectId(id);


                PrinterConfig printerConfigById = LiteDBHelper.PrinterConfigCollection.Find(printerconfig => printerconfig.Id.Equals(docId)).FirstOrDefault();

                if (printerConfigById == null)
                {
                    return null;
                }

                PrinterConfig printer = LiteDBHelper.PrinterConfigCollection.Find(printerconfig => printerconfig.model.Equals(printerConfigById.model)
                && printerconfig.series.Equals(printerConfigById.series)).FirstOrDefault();

                if (printer == null)
                {
                    return null;
                }
                settingsList = printerConfigById.settings.ToList();
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: GetSettings");
                return settingsList;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetSettings");
            }
            return settingsList;
        }

        [HttpPost("GetPrinterDisplayCustomization")]
        public IActionResult GetPrinterDisplayCustomization(PrinterModel printer)
        {
            // Builds the status table the client shows for display customization. For each image
            // or video row, Downloaded reports whether the printer already holds that file. The
            // printer's file listings for types 7, 8 and 9 are concatenated into sb, and each
            // expected file name is tested as a substring of that text. Rows then get
            // family-specific description codes and are filtered for the model before being
            // returned as JSON. Any exception gives isSuccess false.
            var images = new List<PrinterDisplayCustomization>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: GetPrinterDisplayCustomization");
                StringBuilder sb = new StringBuilder();
                #region doCheck of all my functions and store the result in arraylist
                // Makes three round-trips to the printer with 200 ms pauses. If one of them
                // throws, doCheckOfeverything returns the replies collected so far, and the file
                // types it did not reach read as absent.
                var rtnLst = doCheckOfeverything(printer);
                // One slot per row of the table from GetFileNamesList, rows 0 to 20. Rows 0 to 3
                // are the PNG images and rows 4 to 20 the videos.
                bool[] isFileDownloaded = new bool[21];
                for (int i = 0; i < rtnLst.Count; i++)
                {
                    // The ArrayList items are reply strings, so ToString returns each unchanged
                    // and the replies are joined with no separator.
                    sb.Append(rtnLst[i].ToString());
                }
                #endregion
                // Every row starts as M1079 and becomes M1078 only when its file name is found in
                // the listing. A row that no branch below assigns therefore stays M1079.
                var downloadedStartUpLogo = "M1079";
                var downloadedShutdown = "M1079";
                var downloadedStartup = "M1079";
                var downloadedOemImage = "M1079";

                var downloadedInstallMedia_roll_standard = "M1079";
                var downloadedInstallMedia_roll_cutter = "M1079";
                var downloadedInstallMedia_roll_dispenser = "M1079";
                var downloadedInstallMedia_roll_dispenser_rewinder = "M1079";
                var downloadedInstallMedia_fanfold_standard = "M1079";
                var downloadedInstallMedia_fanfold_cutter = "M1079";
                var downloadedInstallMedia_ribbon = "M1079";

                var downloadedReplaceMedia_roll_standard = "M1079";
                var downloadedReplaceMedia_roll_cutter = "M1079";
                var downloadedReplaceMedia_roll_dispenser = "M1079";
                var downloadedReplaceMedia_roll_dispenser_rewinder = "M1079";
                var downloadedReplaceMedia_fanfold_standard = "M1079";
                var downloadedReplaceMedia_fanfold_cutter = "M1079";
                var downloadedReplaceMedia_ribbon = "M1079";

                var downloaded_replace_printhead = "M1079";
                var downloaded_replace_platen = "M1079";
                var downloaded_cleaning = "M1079";

                var fileNamesList = new List<FileNames>();
                // Must run before the branches below index the table at positions 4 to 20. For
                // S84NX printers this call also queries the printer's RFID status to choose the
                // print-head video.
                fileNamesList = GetFileNamesList(printer);
                // Matching is a plain substring search over the joined listings. A name therefore
                // also counts as found when it appears inside a longer listed name, for example
                // installRibbon.webm inside CL6NX_installRibbon.webm.
                downloadedStartUpLogo = sb.ToString().Contains("startup_logo.png") ? "M1078" : "M1079";
                downloadedShutdown = sb.ToString().Contains("shutdown.png") ? "M1078" : "M1079";
                downloadedStartup = sb.ToString().Contains("startup.png") ? "M1078" : "M1079";
                downloadedOemImage = sb.ToString().Contains("oemImage.png") ? "M1078" : "M1079";

                #region doOldLogic
                isFileDownloaded[0] = sb.ToString().Contains("startup_logo.png") ? true : false;
                isFileDownloaded[1] = sb.ToString().Contains("shutdown.png") ? true : false;
                isFileDownloaded[2] = sb.ToString().Contains("startup.png") ? true : false;
                isFileDownloaded[3] = sb.ToString().Contains("oemImage.png") ? true : false;
                #endregion
                // Branch order matters. The S84/S86 model tests come first, so such a printer is
                // handled here even if its series would match a later branch. LH and STD models
                // read the S8486nx_LH column, and only TT models check rows 5, 7 and 11. Neither
                // S84/S86 branch sets rows 18 to 20, so the printhead, platen and cleaning rows
                // keep M1079.
                if ((printer.model.Contains("S84") && printer.model.Contains("LH")) || (printer.model.Contains("S86") && printer.model.Contains("LH")) ||
                    (printer.model.Contains("S84") && printer.model.Contains("STD")) || (printer.model.Contains("S86") && printer.model.Contains("STD")))
                {
                    downloadedInstallMedia_roll_standard = sb.ToString().Contains(fileNamesList[4].S8486nx_LH) ? "M1078" : "M1079";
                    if (printer.model.Contains("TT"))
                        downloadedInstallMedia_roll_cutter = sb.ToString().Contains(fileNamesList[5].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[6].S8486nx_LH) ? "M1078" : "M1079";
                    if (printer.model.Contains("TT"))
                        downloadedInstallMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[7].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[8].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[9].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedInstallMedia_ribbon = sb.ToString().Contains(fileNamesList[10].S8486nx_LH) ? "M1078" : "M1079";
                    if (printer.model.Contains("TT"))
                        downloadedReplaceMedia_roll_standard = sb.ToString().Contains(fileNamesList[11].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_cutter = sb.ToString().Contains(fileNamesList[12].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[13].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[14].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[15].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[16].S8486nx_LH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_ribbon = sb.ToString().Contains(fileNamesList[17].S8486nx_LH) ? "M1078" : "M1079";

                    for (int i = 4; i < isFileDownloaded.Length; i++)
                    {
                        isFileDownloaded[i] = sb.ToString().Contains(fileNamesList[i].S8486nx_LH) ? true : false;
                    }
                }
                else if ((printer.model.Contains("S84") && printer.model.Contains("RH")) || (printer.model.Contains("S86") && printer.model.Contains("RH"))
                    || (printer.model.Contains("S84") && printer.model.Contains("OPP")) || (printer.model.Contains("S86") && printer.model.Contains("OPP")))
                {
                    // RH and OPP models check the same rows as the branch above, with the same TT
                    // conditions, but read the S8486nx_RH column.
                    downloadedInstallMedia_roll_standard = sb.ToString().Contains(fileNamesList[4].S8486nx_RH) ? "M1078" : "M1079";
                    if (printer.model.Contains("TT"))
                        downloadedInstallMedia_roll_cutter = sb.ToString().Contains(fileNamesList[5].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[6].S8486nx_RH) ? "M1078" : "M1079";
                    if (printer.model.Contains("TT"))
                        downloadedInstallMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[7].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[8].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[9].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedInstallMedia_ribbon = sb.ToString().Contains(fileNamesList[10].S8486nx_RH) ? "M1078" : "M1079";
                    if (printer.model.Contains("TT"))
                        downloadedReplaceMedia_roll_standard = sb.ToString().Contains(fileNamesList[11].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_cutter = sb.ToString().Contains(fileNamesList[12].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[13].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[14].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[15].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[16].S8486nx_RH) ? "M1078" : "M1079";
                    downloadedReplaceMedia_ribbon = sb.ToString().Contains(fileNamesList[17].S8486nx_RH) ? "M1078" : "M1079";

                    for (int i = 4; i < isFileDownloaded.Length; i++)
                    {
                        isFileDownloaded[i] = sb.ToString().Contains(fileNamesList[i].S8486nx_RH) ? true : false;
                    }
                }
                else if (printer.series.Contains("PW4NX"))
                {
                    // PW4NX reads its own column for rows 4 to 15 only. Rows 16 to 20 are never
                    // set here, and none of them reaches the response for this series, because the
                    // list assembly below drops or skips them.
                    downloadedInstallMedia_roll_standard = sb.ToString().Contains(fileNamesList[4].Pw4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_cutter = sb.ToString().Contains(fileNamesList[5].Pw4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[6].Pw4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[7].Pw4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[8].Pw4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[9].Pw4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_ribbon = sb.ToString().Contains(fileNamesList[10].Pw4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_standard = sb.ToString().Contains(fileNamesList[11].Pw4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_cutter = sb.ToString().Contains(fileNamesList[12].Pw4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[13].Pw4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[14].Pw4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[15].Pw4nx) ? "M1078" : "M1079";

                    for (int i = 4; i < isFileDownloaded.Length; i++)
                    {
                        isFileDownloaded[i] = sb.ToString().Contains(fileNamesList[i].Pw4nx) ? true : false;
                    }
                }
                else if (printer.series.StartsWith("CL6NX"))
                {
                    // Uses StartsWith, so any series name beginning with CL6NX lands here. This
                    // branch and the two after it also check rows 18 to 20.
                    downloadedInstallMedia_roll_standard = sb.ToString().Contains(fileNamesList[4].Cl6nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_cutter = sb.ToString().Contains(fileNamesList[5].Cl6nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[6].Cl6nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[7].Cl6nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[8].Cl6nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[9].Cl6nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_ribbon = sb.ToString().Contains(fileNamesList[10].Cl6nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_standard = sb.ToString().Contains(fileNamesList[11].Cl6nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_cutter = sb.ToString().Contains(fileNamesList[12].Cl6nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[13].Cl6nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[14].Cl6nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[15].Cl6nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[16].Cl6nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_ribbon = sb.ToString().Contains(fileNamesList[17].Cl6nx) ? "M1078" : "M1079";

                    downloaded_replace_printhead = sb.ToString().Contains(fileNamesList[18].Cl6nx) ? "M1078" : "M1079";
                    downloaded_replace_platen = sb.ToString().Contains(fileNamesList[19].Cl6nx) ? "M1078" : "M1079";
                    downloaded_cleaning = sb.ToString().Contains(fileNamesList[20].Cl6nx) ? "M1078" : "M1079";

                    for (int i = 4; i < isFileDownloaded.Length; i++)
                    {
                        isFileDownloaded[i] = sb.ToString().Contains(fileNamesList[i].Cl6nx) ? true : false;
                    }
                }
                else if (printer.series.StartsWith("CL4NX") || printer.series.Contains("CT4-LX") || printer.series.Contains("HC4-LX"))
                {
                    // CL4NX, CT4-LX and HC4-LX share the Cl4nx column, the same grouping
                    // GetFileName applies when it picks a name for download or delete.
                    downloadedInstallMedia_roll_standard = sb.ToString().Contains(fileNamesList[4].Cl4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_cutter = sb.ToString().Contains(fileNamesList[5].Cl4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[6].Cl4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[7].Cl4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[8].Cl4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[9].Cl4nx) ? "M1078" : "M1079";
                    downloadedInstallMedia_ribbon = sb.ToString().Contains(fileNamesList[10].Cl4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_standard = sb.ToString().Contains(fileNamesList[11].Cl4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_cutter = sb.ToString().Contains(fileNamesList[12].Cl4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[13].Cl4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[14].Cl4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[15].Cl4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[16].Cl4nx) ? "M1078" : "M1079";
                    downloadedReplaceMedia_ribbon = sb.ToString().Contains(fileNamesList[17].Cl4nx) ? "M1078" : "M1079";

                    downloaded_replace_printhead = sb.ToString().Contains(fileNamesList[18].Cl4nx) ? "M1078" : "M1079";
                    downloaded_replace_platen = sb.ToString().Contains(fileNamesList[19].Cl4nx) ? "M1078" : "M1079";
                    downloaded_cleaning = sb.ToString().Contains(fileNamesList[20].Cl4nx) ? "M1078" : "M1079";

                    for (int i = 4; i < isFileDownloaded.Length; i++)
                    {
                        isFileDownloaded[i] = sb.ToString().Contains(fileNamesList[i].Cl4nx) ? true : false;
                    }
                }
                else if (printer.series.Contains("FX3-LX"))
                {
                    // FX3-LX uses the FX3LX_Ln column for all seventeen video rows, 4 to 20.
                    downloadedInstallMedia_roll_standard = sb.ToString().Contains(fileNamesList[4].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_cutter = sb.ToString().Contains(fileNamesList[5].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[6].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedInstallMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[7].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[8].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedInstallMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[9].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedInstallMedia_ribbon = sb.ToString().Contains(fileNamesList[10].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_standard = sb.ToString().Contains(fileNamesList[11].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_cutter = sb.ToString().Contains(fileNamesList[12].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser = sb.ToString().Contains(fileNamesList[13].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedReplaceMedia_roll_dispenser_rewinder = sb.ToString().Contains(fileNamesList[14].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_standard = sb.ToString().Contains(fileNamesList[15].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedReplaceMedia_fanfold_cutter = sb.ToString().Contains(fileNamesList[16].FX3LX_Ln) ? "M1078" : "M1079";
                    downloadedReplaceMedia_ribbon = sb.ToString().Contains(fileNamesList[17].FX3LX_Ln) ? "M1078" : "M1079";

                    downloaded_replace_printhead = sb.ToString().Contains(fileNamesList[18].FX3LX_Ln) ? "M1078" : "M1079";
                    downloaded_replace_platen = sb.ToString().Contains(fileNamesList[19].FX3LX_Ln) ? "M1078" : "M1079";
                    downloaded_cleaning = sb.ToString().Contains(fileNamesList[20].FX3LX_Ln) ? "M1078" : "M1079";

                    for (int i = 4; i < isFileDownloaded.Length; i++)
                    {
                        isFileDownloaded[i] = sb.ToString().Contains(fileNamesList[i].FX3LX_Ln) ? true : false;
                    }
                }
                // Default descriptors, one object per row: image1 is row 0 and image21 is row 20.
                // The three blocks that follow may replace image5 through image21 with
                // family-specific description codes, so they must run before the list is
                // assembled.
                PrinterDisplayCustomization image1 = new PrinterDisplayCustomization();
                image1.Type = "M1524";
                image1.FileDescription = "M1525";
                image1.Downloaded = downloadedStartUpLogo;

                PrinterDisplayCustomization image2 = new PrinterDisplayCustomization();
                image2.Type = "M1524";
                image2.FileDescription = "M1526";
                image2.Downloaded = downloadedShutdown;

                PrinterDisplayCustomization image3 = new PrinterDisplayCustomization();
                image3.Type = "M1524";
                image3.FileDescription = "M1527";
                image3.Downloaded = downloadedStartup;

                PrinterDisplayCustomization image4 = new PrinterDisplayCustomization();
                image4.Type = "M1524";
                image4.FileDescription = "M1528";
                image4.Downloaded = downloadedOemImage;

                PrinterDisplayCustomization image5 = new PrinterDisplayCustomization();
                image5.Type = "M1546";
                image5.FileDescription = "M1529";
                image5.Downloaded = downloadedInstallMedia_roll_standard;

                PrinterDisplayCustomization image6 = new PrinterDisplayCustomization();
                image6.Type = "M1546";
                image6.FileDescription = "M1530";
                image6.Downloaded = downloadedInstallMedia_roll_cutter;

                PrinterDisplayCustomization image7 = new PrinterDisplayCustomization();
                image7.Type = "M1546";
                image7.FileDescription = "M1531";
                image7.Downloaded = downloadedInstallMedia_roll_dispenser;

                PrinterDisplayCustomization image8 = new PrinterDisplayCustomization();
                image8.Type = "M1546";
                image8.FileDescription = "M1532";
                image8.Downloaded = downloadedInstallMedia_roll_dispenser_rewinder;

                PrinterDisplayCustomization image9 = new PrinterDisplayCustomization();
                image9.Type = "M1546";
                image9.FileDescription = "M1533";
                image9.Downloaded = downloadedInstallMedia_fanfold_standard;

                PrinterDisplayCustomization image10 = new PrinterDisplayCustomization();
                image10.Type = "M1546";
                image10.FileDescription = "M1534";
                image10.Downloaded = downloadedInstallMedia_fanfold_cutter;

                PrinterDisplayCustomization image11 = new PrinterDisplayCustomization();
                image11.Type = "M1546";
                image11.FileDescription = "M1535";
                image11.Downloaded = downloadedInstallMedia_ribbon;

                PrinterDisplayCustomization image12 = new PrinterDisplayCustomization();
                image12.Type = "M1546";
                image12.FileDescription = "M1536";
                image12.Downloaded = downloadedReplaceMedia_roll_standard;

                PrinterDisplayCustomization image13 = new PrinterDisplayCustomization();
                image13.Type = "M1546";
                image13.FileDescription = "M1537";
                image13.Downloaded = downloadedReplaceMedia_roll_cutter;

                PrinterDisplayCustomization image14 = new PrinterDisplayCustomization();
                image14.Type = "M1546";
                image14.FileDescription = "M1538";
                image14.Downloaded = downloadedReplaceMedia_roll_dispenser;

                PrinterDisplayCustomization image15 = new PrinterDisplayCustomization();
                image15.Type = "M1546";
                image15.FileDescription = "M1539";
                image15.Downloaded = downloadedReplaceMedia_roll_dispenser_rewinder;

                PrinterDisplayCustomization image16 = new PrinterDisplayCustomization();
                image16.Type = "M1546";
                image16.FileDescription = "M1540";
                image16.Downloaded = downloadedReplaceMedia_fanfold_standard;

                PrinterDisplayCustomization image17 = new PrinterDisplayCustomization();
                image17.Type = "M1546";
                image17.FileDescription = "M1541";
                image17.Downloaded = downloadedReplaceMedia_fanfold_cutter;

                PrinterDisplayCustomization image18 = new PrinterDisplayCustomization();
                image18.Type = "M1546";
                image18.FileDescription = "M1542";
                image18.Downloaded = downloadedReplaceMedia_ribbon;

                PrinterDisplayCustomization image19 = new PrinterDisplayCustomization();
                image19.Type = "M1546";
                image19.FileDescription = "M1543";
                image19.Downloaded = downloaded_replace_printhead;

                PrinterDisplayCustomization image20 = new PrinterDisplayCustomization();
                image20.Type = "M1546";
                image20.FileDescription = "M1544";
                image20.Downloaded = downloaded_replace_platen;

                PrinterDisplayCustomization image21 = new PrinterDisplayCustomization();
                image21.Type = "M1546";
                image21.FileDescription = "M1545";
                image21.Downloaded = downloaded_cleaning;

                if (printer.series.Contains("FX3-LX"))
                {
                    // For FX3-LX every video descriptor is rebuilt with its own description code.
                    // The Downloaded values computed above carry over unchanged.
                    image5 = new PrinterDisplayCustomization();
                    image5.Type = "M1546";
                    image5.FileDescription = "M1547";
                    image5.Downloaded = downloadedInstallMedia_roll_standard;

                    image6 = new PrinterDisplayCustomization();
                    image6.Type = "M1546";
                    image6.FileDescription = "M1548";
                    image6.Downloaded = downloadedInstallMedia_roll_cutter;

                    image7 = new PrinterDisplayCustomization();
                    image7.Type = "M1546";
                    image7.FileDescription = "M1549";
                    image7.Downloaded = downloadedInstallMedia_roll_dispenser;

                    image8 = new PrinterDisplayCustomization();
                    image8.Type = "M1546";
                    image8.FileDescription = "M1550";
                    image8.Downloaded = downloadedInstallMedia_roll_dispenser_rewinder;

                    image9 = new PrinterDisplayCustomization();
                    image9.Type = "M1546";
                    image9.FileDescription = "M1551";
                    image9.Downloaded = downloadedInstallMedia_fanfold_standard;

                    image10 = new PrinterDisplayCustomization();
                    image10.Type = "M1546";
                    image10.FileDescription = "M1552";
                    image10.Downloaded = downloadedInstallMedia_fanfold_cutter;

                    image11 = new PrinterDisplayCustomization();
                    image11.Type = "M1546";
                    image11.FileDescription = "M1553";
                    image11.Downloaded = downloadedInstallMedia_ribbon;

                    image12 = new PrinterDisplayCustomization();
                    image12.Type = "M1546";
                    image12.FileDescription = "M1554";
                    image12.Downloaded = downloadedReplaceMedia_roll_standard;

                    image13 = new PrinterDisplayCustomization();
                    image13.Type = "M1546";
                    image13.FileDescription = "M1555";
                    image13.Downloaded = downloadedReplaceMedia_roll_cutter;

                    image14 = new PrinterDisplayCustomization();
                    image14.Type = "M1546";
                    image14.FileDescription = "M1556";
                    image14.Downloaded = downloadedReplaceMedia_roll_dispenser;

                    image15 = new PrinterDisplayCustomization();
                    image15.Type = "M1546";
                    image15.FileDescription = "M1557";
                    image15.Downloaded = downloadedReplaceMedia_roll_dispenser_rewinder;

                    image16 = new PrinterDisplayCustomization();
                    image16.Type = "M1546";
                    image16.FileDescription = "M1558";
                    image16.Downloaded = downloadedReplaceMedia_fanfold_standard;

                    image17 = new PrinterDisplayCustomization();
                    image17.Type = "M1546";
                    image17.FileDescription = "M1559";
                    image17.Downloaded = downloadedReplaceMedia_fanfold_cutter;

                    image18 = new PrinterDisplayCustomization();
                    image18.Type = "M1546";
                    image18.FileDescription = "M1560";
                    image18.Downloaded = downloadedReplaceMedia_ribbon;

                    image19 = new PrinterDisplayCustomization();
                    image19.Type = "M1546";
                    image19.FileDescription = "M1561";
                    image19.Downloaded = downloaded_replace_printhead;

                    image20 = new PrinterDisplayCustomization();
                    image20.Type = "M1546";
                    image20.FileDescription = "M1562";
                    image20.Downloaded = downloaded_replace_platen;

                    image21 = new PrinterDisplayCustomization();
                    image21.Type = "M1546";
                    image21.FileDescription = "M1563";
                    image21.Downloaded = downloaded_cleaning;
                }
                if (printer.series.Contains("PW4NX"))
                {
                    // PW4NX replaces image5 through image16 only. image17 and image18 keep their
                    // defaults, but they are removed from the list further down.
                    image5 = new PrinterDisplayCustomization();
                    image5.Type = "M1546";
                    image5.FileDescription = "M2558";
                    image5.Downloaded = downloadedInstallMedia_roll_standard;

                    image6 = new PrinterDisplayCustomization();
                    image6.Type = "M1546";
                    image6.FileDescription = "M2559";
                    image6.Downloaded = downloadedInstallMedia_roll_cutter;

                    image7 = new PrinterDisplayCustomization();
                    image7.Type = "M1546";
                    image7.FileDescription = "M2560";
                    image7.Downloaded = downloadedInstallMedia_roll_dispenser;

                    image8 = new PrinterDisplayCustomization();
                    image8.Type = "M1546";
                    image8.FileDescription = "M2550";
                    image8.Downloaded = downloadedInstallMedia_roll_dispenser_rewinder;

                    image9 = new PrinterDisplayCustomization();
                    image9.Type = "M1546";
                    image9.FileDescription = "M2551";
                    image9.Downloaded = downloadedInstallMedia_fanfold_standard;

                    image10 = new PrinterDisplayCustomization();
                    image10.Type = "M1546";
                    image10.FileDescription = "M2552";
                    image10.Downloaded = downloadedInstallMedia_fanfold_cutter;

                    image11 = new PrinterDisplayCustomization();
                    image11.Type = "M1546";
                    image11.FileDescription = "M2553";
                    image11.Downloaded = downloadedInstallMedia_ribbon;

                    image12 = new PrinterDisplayCustomization();
                    image12.Type = "M1546";
                    image12.FileDescription = "M2554";
                    image12.Downloaded = downloadedReplaceMedia_roll_standard;

                    image13 = new PrinterDisplayCustomization();
                    image13.Type = "M1546";
                    image13.FileDescription = "M2555";
                    image13.Downloaded = downloadedReplaceMedia_roll_cutter;

                    image14 = new PrinterDisplayCustomization();
                    image14.Type = "M1546";
                    image14.FileDescription = "M2556";
                    image14.Downloaded = downloadedReplaceMedia_roll_dispenser;

                    image15 = new PrinterDisplayCustomization();
                    image15.Type = "M1546";
                    image15.FileDescription = "M2557";
                    image15.Downloaded = downloadedReplaceMedia_roll_dispenser_rewinder;

                    image16 = new PrinterDisplayCustomization();
                    image16.Type = "M1546";
                    image16.FileDescription = "M1545";
                    image16.Downloaded = downloadedReplaceMedia_fanfold_standard;
                }
                if (printer.model.Contains("S84NX") || printer.model.Contains("S86NX"))
                {
                    // This test reads model, not series. image6, image8 and image12 are replaced
                    // only for TT models. Other models keep the default descriptors built above,
                    // and DT models have those three rows removed again when the list is
                    // assembled.
                    image5 = new PrinterDisplayCustomization();
                    image5.Type = "M1546";
                    image5.FileDescription = "M2537";
                    image5.Downloaded = downloadedInstallMedia_roll_standard;

                    if (printer.model.Contains("TT"))
                    {
                        image6 = new PrinterDisplayCustomization();
                        image6.Type = "M1546";
                        image6.FileDescription = "M2538";
                        image6.Downloaded = downloadedInstallMedia_roll_cutter;
                    }

                    image7 = new PrinterDisplayCustomization();
                    image7.Type = "M1546";
                    image7.FileDescription = "M2539";
                    image7.Downloaded = downloadedInstallMedia_roll_dispenser;

                    if (printer.model.Contains("TT"))
                    {
                        image8 = new PrinterDisplayCustomization();
                        image8.Type = "M1546";
                        image8.FileDescription = "M2540";
                        image8.Downloaded = downloadedInstallMedia_roll_dispenser_rewinder;
                    }
                    image9 = new PrinterDisplayCustomization();
                    image9.Type = "M1546";
                    image9.FileDescription = "M2541";
                    image9.Downloaded = downloadedInstallMedia_fanfold_standard;

                    image10 = new PrinterDisplayCustomization();
                    image10.Type = "M1546";
                    image10.FileDescription = "M2542";
                    image10.Downloaded = downloadedInstallMedia_fanfold_cutter;

                    image11 = new PrinterDisplayCustomization();
                    image11.Type = "M1546";
                    image11.FileDescription = "M2543";
                    image11.Downloaded = downloadedInstallMedia_ribbon;

                    if (printer.model.Contains("TT"))
                    {
                        image12 = new PrinterDisplayCustomization();
                        image12.Type = "M1546";
                        image12.FileDescription = "M2544";
                        image12.Downloaded = downloadedReplaceMedia_roll_standard;
                    }
                    image13 = new PrinterDisplayCustomization();
                    image13.Type = "M1546";
                    image13.FileDescription = "M2545";
                    image13.Downloaded = downloadedReplaceMedia_roll_cutter;

                    image14 = new PrinterDisplayCustomization();
                    image14.Type = "M1546";
                    image14.FileDescription = "M1557";
                    image14.Downloaded = downloadedReplaceMedia_roll_dispenser;

                    image15 = new PrinterDisplayCustomization();
                    image15.Type = "M1546";
                    image15.FileDescription = "M2546";
                    image15.Downloaded = downloadedReplaceMedia_roll_dispenser_rewinder;

                    image16 = new PrinterDisplayCustomization();
                    image16.Type = "M1546";
                    image16.FileDescription = "M2547";
                    image16.Downloaded = downloadedReplaceMedia_fanfold_standard;

                    image17 = new PrinterDisplayCustomization();
                    image17.Type = "M1546";
                    image17.FileDescription = "M2548";
                    image17.Downloaded = downloadedReplaceMedia_fanfold_cutter;

                    image18 = new PrinterDisplayCustomization();
                    image18.Type = "M1546";
                    image18.FileDescription = "M2549";
                    image18.Downloaded = downloadedReplaceMedia_ribbon;
                }

                // Each conditional row is added and then removed at once for excluded models.
                // Example: an S84 or S86 DT model ends up without image6, image8 and image12, so
                // its list skips rows 5, 7 and 11, and later rows move up one position each time.
                images.Add(image1);
                images.Add(image2);
                images.Add(image3);
                images.Add(image4);
                images.Add(image5);
                images.Add(image6);
                if ((printer.model.Contains("S84") && printer.model.Contains("DT")) || (printer.model.Contains("S86") && printer.model.Contains("DT")))
                    images.Remove(image6);
                images.Add(image7);
                images.Add(image8);
                if ((printer.model.Contains("S84") && printer.model.Contains("DT")) || (printer.model.Contains("S86") && printer.model.Contains("DT")))
                    images.Remove(image8);
                images.Add(image9);
                images.Add(image10);
                images.Add(image11);
                images.Add(image12);
                if ((printer.model.Contains("S84") && printer.model.Contains("DT")) || (printer.model.Contains("S86") && printer.model.Contains("DT")))
                    images.Remove(image12);
                images.Add(image13);
                images.Add(image14);
                images.Add(image15);

                images.Add(image16);
                images.Add(image17);
                if (printer.series.Contains("PW4NX"))
                    images.Remove(image17);

                images.Add(image18);
                if (printer.series.Contains("PW4NX"))
                    images.Remove(image18);
                // The three maintenance rows, image19 to image21, are sent only when the series
                // contains none of S84NX, S86NX and PW4NX. This test reads series, while the DT
                // removals above read model.
                if (!printer.series.Contains("S84NX") && !printer.series.Contains("S86NX") && !printer.series.Contains("PW4NX"))
                {
                    images.Add(image19);
                    images.Add(image20);
                    images.Add(image21);
                }

                //For the CL4/CL6 SXR series only the options that can be supported are listed
                if ((printer.series == SATOPrinterSeries.CL4SXRSeries) || (printer.series == SATOPrinterSeries.CL6SXRSeries))
                {
                    // For these two series the hard-coded rows built above are discarded, and the
                    // mapping list is returned instead, with its Downloaded values set from the
                    // same joined listing. The Completed log entry is written only on the other
                    // path.
                    PrintFileInfoMapping pfmap = FilterPrinterMapping(mapping, printer.series);
                    pfmap = MarkPrinterMappingFilesDownloaded(pfmap, sb);

                    return new JsonResult(new { isSuccess = true, images = pfmap.FileInfo });
                }
                else  //this is for old printers only
                {
                    LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: GetPrinterDisplayCustomization");
                    return new JsonResult(new { isSuccess = true, images = images});
                }                
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetPrinterDisplayCustomization");
                return new JsonResult(new { isSuccess = false });
            }
        }
        /// <summary>
        /// Returns the first mapping whose PrintSeries list holds the series name exactly, or null
        /// when none does. Callers read FileInfo straight away, so a series with no mapping ends in
        /// their catch blocks.
        /// </summary>
        private PrintFileInfoMapping FilterPrinterMapping(List<PrintFileInfoMapping> mapping, string printerSeries)
        {
            //each mapping holds a list of printer series that share the same image files
            PrintFileInfoMapping toReturn = mapping.Find(
                delegate (PrintFileInfoMapping item) { return item.PrintSeries.Contains(printerSeries); }
            );
            return toReturn;
        }
        /// <summary>
        /// Sets each entry's Downloaded to M1078 when its FileName occurs anywhere in the joined
        /// listings, otherwise to M1079. The entries are changed in place and the same object is
        /// returned, so afterwards the mapping field holds these flags as well.
        /// </summary>
        private PrintFileInfoMapping MarkPrinterMappingFilesDownloaded(PrintFileInfoMapping map, StringBuilder strBuild)
        {
            foreach(var info in map.FileInfo)
            {
                info.Downloaded = strBuild.ToString().Contains(info.FileName) ? "M1078" : "M1079";
            }
            return map;
        }


        [HttpPost("DeletePrinterDisplayCustomization")]
        public IActionResult DeletePrinterDisplayCustomization(DeletePrtDisCustModel deletePrtDisCustModel)
        {
            // Deletes one file, or every file the client flags as present, from the printer's
            // display storage. Rows here are 0-based: row 0 is sent as type 8, rows 1 and 2 as
            // type 7, and later rows as type 9, which is the 1-based rule in DownloadForImage
            // shifted by one. The result is 200 only when each attempted delete got an ACK reply.
            // Any other reply or any exception gives 500.
            bool delRes = true;
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: DeletePrinterDisplayCustomization");
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(deletePrtDisCustModel), "DeletePrinterDisplayCustomization");

                var fileNamesList = new List<FileNames>();

                // The table is built even for series that take their names from mapping, because
                // GetFileName runs first and its result is replaced afterwards.
                fileNamesList = GetFileNamesList(deletePrtDisCustModel.printerModel);

                if (deletePrtDisCustModel.isDeleteAll)
                {
                    // Index i addresses both the client's list and the file-name table or mapping,
                    // so the client list must keep the table's row order. Only rows the client
                    // marks M1078 are deleted, and one failed delete does not stop the loop.
                    for (int i = 0; i < deletePrtDisCustModel.printerDisCustList.Count; i++)
                    {
                        var fileName = GetFileName(deletePrtDisCustModel.printerModel.series, i, fileNamesList, deletePrtDisCustModel.printerModel.model);
                        var fileType = "";

                        //Zeus printer series are dynamic now, this section is used to replace hardcoded value above
                        if (SATOPrinterSeries.AllZeusPrinters.Contains(deletePrtDisCustModel.printerModel.series)) 
                        {
                            // When FilterPrinterMapping returns null for the series, the FileInfo
                            // access throws and the whole request ends with 500.
                            var map = FilterPrinterMapping(mapping, deletePrtDisCustModel.printerModel.series);
                            fileName = map.FileInfo[i].FileName;
                        }

                        // Example: i = 0 gives type 8, i = 1 or 2 gives type 7, and i = 4 gives
                        // type 9.
                        if ((i + 1) == 1)
                        {
                            fileType = "8";
                        }
                        if ((i + 1) == 2 || (i + 1) == 3)
                        {
                            fileType = "7";
                        }
                        if ((i + 1) > 3)
                        {
                            fileType = "9";
                        }
                        if (deletePrtDisCustModel.printerDisCustList[i].Downloaded == "M1078")
                        {
                            var result = deleteFile(fileName, fileType, deletePrtDisCustModel.printerModel);
                            if (result != "\x06")
                            {
                                delRes = false;
                            }
                        }

                    }
                }
                else
                {
                    // Deletes the row the client names, whatever its Downloaded flag says.
                    var fileName = GetFileName(deletePrtDisCustModel.printerModel.series, deletePrtDisCustModel.row, fileNamesList, deletePrtDisCustModel.printerModel.model);
                    var fileType = "";

                    if (SATOPrinterSeries.AllZeusPrinters.Contains(deletePrtDisCustModel.printerModel.series))
                    {
                        var map = FilterPrinterMapping(mapping, deletePrtDisCustModel.printerModel.series);
                        fileName = map.FileInfo[deletePrtDisCustModel.row].FileName;
                    }

                    if ((deletePrtDisCustModel.row + 1) == 1)
                    {
                        fileType = "8"; //splash
                    }
                    if ((deletePrtDisCustModel.row + 1) == 2 || (deletePrtDisCustModel.row + 1) == 3)
                    {
                        fileType = "7";
                    }
                    if ((deletePrtDisCustModel.row + 1) > 3)
                    {
                        fileType = "9"; //other
                    }
                    var result = deleteFile(fileName, fileType, deletePrtDisCustModel.printerModel);
                    // Any reply other than ACK fails the request, including the empty string
                    // deleteFile returns after an exception.
                    if (result != "\x06")
                    {
                        delRes = false;
                    }
                }
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: DeletePrinterDisplayCustomization");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "DeletePrinterDisplayCustomization");
                delRes = false;
            }
            if (!delRes)
            {
                return StatusCode(500);
            }
            return Ok();
        }

        private ArrayList doCheckOfeverything(PrinterModel printer)
        {
            // Collects the printer's file listings for types 7, 8 and 9, in that order, as raw
            // reply strings. A 200 ms pause separates consecutive commands. An exception stops the
            // sequence and returns whatever replies were gathered, possibly none.
            ArrayList rtnLst = new ArrayList();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: doCheckOfeverything");
                rtnLst.Add(checkFile(printer, "7"));
                System.Threading.Thread.Sleep(200);
                rtnLst.Add(checkFile(printer, "8"));
                System.Threading.Thread.Sleep(200);
                rtnLst.Add(checkFile(printer, "9"));
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: doCheckOfeverything");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "doCheckOfeverything");
            }

            return rtnLst;
        }

        private string checkFile(PrinterModel printer, string fileType)
        {
            // Sends the listing query for one file type with a 2500 ms timeout and returns the
            // printer's reply text unchanged. Callers either search the reply for file names or
            // compare it with 0 and 15.
            string cmd = "\x12" + "DF," + "CA" + "," + fileType + "";
            var sendRes = SendCommandHelper.SendCommandPrinterAPI(printer, cmd, true, 2500);
            return sendRes;
        }

        private static string ConvertHexToString(string HexValue)
        {
            // Turns each pair of hex digits into one character, for example 414243 becomes ABC. An
            // odd-length input throws when it reaches the final single digit, as does a non-hex
            // pair. The catch logs the error and the characters decoded so far are returned.
            string StrValue = "";
            try
            {
                while (HexValue.Length > 0)
                {
                    StrValue += System.Convert.ToChar(System.Convert.ToUInt32(HexValue.Substring(0, 2), 16)).ToString();
                    HexValue = HexValue.Substring(2, HexValue.Length - 2);
                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ConvertHexToString");
            }
            return StrValue;
        }

        [HttpPost("DownloadForImage")]
        public PrtDisCustResponse DownloadForImage(PrtDisCustDownloadModel prtDisCustDownload)
        {
            // Writes one image or video to the printer. The row is 1-based: row 1 is sent as type
            // 8, rows 2 and 3 as type 7, and any higher row as type 9, while row − 1 picks the
            // file name. The printer's listing for that type decides the path. A file already
            // present is refused unless isOverride is set; otherwise the file is sent, after any
            // deletes, and the ACK or NAK reply selects the message code.
            PrtDisCustResponse prtDisCustResponse = new PrtDisCustResponse();
            try
            {
                // The base64 content is kept in a local and blanked on the model before the model
                // is serialized into the log below. sendanImage receives the local copy.
                string content = prtDisCustDownload.fileContent;
                prtDisCustDownload.fileContent = ""; //clearing file content, logging debug in AIOT had size issue 
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: DownloadForImage");
                var fileNamesList = new List<FileNames>();
                fileNamesList = GetFileNamesList(prtDisCustDownload.printerModel);
                string fileType = "";
                string fileName = "";
                // A row of 0 or less matches none of these tests and leaves fileType empty.
                if (prtDisCustDownload.row == 1)
                {
                    fileType = "8"; //splash
                }
                if (prtDisCustDownload.row == 2 || prtDisCustDownload.row == 3)
                {
                    fileType = "7";
                }
                if (prtDisCustDownload.row > 3)
                {
                    fileType = "9"; //other
                }
                fileName = GetFileName(prtDisCustDownload.printerModel.series, prtDisCustDownload.row - 1, fileNamesList, prtDisCustDownload.printerModel.model);

                //Zeus printer series are dynamic now, this section is used to replace hardcoded value above
                if (SATOPrinterSeries.AllZeusPrinters.Contains(prtDisCustDownload.printerModel.series))
                {
                    var map = FilterPrinterMapping(mapping, prtDisCustDownload.printerModel.series);
                    // row − 1 is the 0-based index into FileInfo. With the single 27-entry mapping
                    // the constructor builds, valid rows run from 1 to 27. A larger row throws,
                    // and the catch reports M1592.
                    fileName = map.FileInfo[prtDisCustDownload.row - 1].FileName;
                }

                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(prtDisCustDownload) + 
                    ", file type: " + fileType + ", file name: " + fileName, "DownloadForImage");

                var cmd1 = checkFile(prtDisCustDownload.printerModel, fileType);
                // Presence is a substring test on the listing. When isOverride is set, a file that
                // is already present falls through to one of the send paths below.
                if (cmd1.Contains(fileName) && !prtDisCustDownload.isOverride)
                {
                    prtDisCustResponse.isSuccess = false;
                    prtDisCustResponse.message = "M1588";
                }
                else if (cmd1 == "15" || cmd1 == "0") //0=not found,15=Invalid commands
                {
                    if (prtDisCustDownload.isOverride)
                    {
                        // The delete's reply is not checked on this path; the one-second pause
                        // always separates it from the upload that follows.
                        deleteFile(fileName, fileType, prtDisCustDownload.printerModel);
                        System.Threading.Thread.Sleep(1000);
                    }
                    var result = sendanImage(fileName, fileType, prtDisCustDownload.printerModel, content);
                    // The reply is compared with one-character strings. ACK gives success with
                    // M1591 and NAK gives M1592. Anything else, including the empty string
                    // sendanImage returns after an exception, gives M1597.
                    if (result == '\x06'.ToString())
                    {
                        prtDisCustResponse.isSuccess = true;
                        prtDisCustResponse.isRestartRequired = false;
                        prtDisCustResponse.message = "M1591";
                    }
                    else if (result == '\x15'.ToString())
                    {
                        prtDisCustResponse.isSuccess = false;
                        prtDisCustResponse.isRestartRequired = false;
                        prtDisCustResponse.message = "M1592";
                    }
                    else
                    {
                        prtDisCustResponse.isSuccess = false;
                        prtDisCustResponse.isRestartRequired = false;
                        prtDisCustResponse.message = "M1597";
                    }
                }
                else
                {
                    // Any other reply is treated as a listing: one that lacks the file, or one
                    // that holds it while isOverride is set.
                    if (prtDisCustDownload.isOverride)
                    {
                        deleteFile(fileName, fileType, prtDisCustDownload.printerModel);
                        System.Threading.Thread.Sleep(1000);
                    }
                    if (fileType == "7")
                    {
                        // For type 7 files, a sibling with the same base name and a .fb extension
                        // is deleted as well; for example startup.png leads to startup.fb.
                        // Split('.')[0] keeps only the text before the first dot.
                        deleteFile(fileName.Split('.')[0] + ".fb", fileType, prtDisCustDownload.printerModel);
                        System.Threading.Thread.Sleep(1000);
                    }

                    // Same reply handling as the direct send path above.
                    var result = sendanImage(fileName, fileType, prtDisCustDownload.printerModel, content);
                    if (result == '\x06'.ToString())
                    {
                        prtDisCustResponse.isSuccess = true;
                        prtDisCustResponse.isRestartRequired = false;
                        prtDisCustResponse.message = "M1591";
                    }
                    else if (result == '\x15'.ToString())
                    {
                        prtDisCustResponse.isSuccess = false;
                        prtDisCustResponse.isRestartRequired = false;
                        prtDisCustResponse.message = "M1592";
                    }
                    else
                    {
                        prtDisCustResponse.isSuccess = false;
                        prtDisCustResponse.isRestartRequired = false;
                        prtDisCustResponse.message = "M1597";
                    }
                }
                // Only successful FX3-LX video uploads report isRestartRequired. Every other
                // outcome leaves it false.
                if (prtDisCustDownload.printerModel.series.Contains("FX3-LX") && fileName.Contains(".webm") && prtDisCustResponse.isSuccess)
                {
                    prtDisCustResponse.isRestartRequired = true;
                }
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: DownloadForImage");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "DownloadForImage");
                prtDisCustResponse.isSuccess = false;
                prtDisCustResponse.message = "M1592";
            }
            return prtDisCustResponse;
        }

        private string GetFileName(string series, int row, List<FileNames> fileNamesList, string printerModel = "")
        {
            // Picks the table column for the printer family and returns the name at the given row.
            // The checks run in sequence with no else, so a later match overwrites an earlier one.
            // The S84/S86 model tests run last and therefore override any series match. A series
            // that matches nothing returns the empty string. An out-of-range row throws on the
            // first matching access, is logged, and also returns the empty string.
            string fileName = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: GetFileName");
                if (series.StartsWith("CL6NX"))
                {
                    fileName = fileNamesList[row].Cl6nx;
                }
                if (series.StartsWith("CL4NX") || series.Contains("CT4-LX") || series.Contains("HC4-LX"))
                {
                    fileName = fileNamesList[row].Cl4nx;
                }
                if (series.Contains("FX3-LX"))
                {
                    fileName = fileNamesList[row].FX3LX_Ln;
                }
                if (series.Contains("PW4NX"))
                {
                    fileName = fileNamesList[row].Pw4nx;
                }

                // The model tests run only when a model is passed, and every call in this class
                // passes one.
                if (printerModel != "")
                {
                    if ((printerModel.Contains("S84") && printerModel.Contains("LH")) || (printerModel.Contains("S86") && printerModel.Contains("LH"))
                        || (printerModel.Contains("S84") && printerModel.Contains("STD")) || (printerModel.Contains("S86") && printerModel.Contains("STD")))
                    {
                        fileName = fileNamesList[row].S8486nx_LH;
                    }
                    if ((printerModel.Contains("S84") && printerModel.Contains("RH")) || (printerModel.Contains("S86") && printerModel.Contains("RH"))
                    || (printerModel.Contains("S84") && printerModel.Contains("OPP")) || (printerModel.Contains("S86") && printerModel.Contains("OPP")))
                    {
                        fileName = fileNamesList[row].S8486nx_RH;
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: GetFileName");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetFileName");
            }
            return fileName;
        }
        private List<FileNames> GetFileNamesList(PrinterModel printer)
        {
            // Builds the 21-row file-name table. Rows 0 to 3 are the four PNG images, and rows 4
            // to 20 are videos whose names differ by column. Row order is the key shared with
            // GetPrinterDisplayCustomization, GetFileName and the client's row numbers, so
            // inserting a row shifts every later index. For S84NX printers it first asks the
            // printer for its RFID status, which adds one round-trip per call.
            List<FileNames> filenameslist = new List<FileNames>();
            #region Added for S8486nx - WD4-355
            //We need to read the RFID status to
            //determine download files for Print Head Replacement

            string status = "0";
            // Print-head video names for the S84/S86 columns of row 12. A column stays empty when
            // the model's side marker or the RFID status is not one handled below.
            string S8486nx_LH_PrntHead = "";
            string S8486nx_RH_PrntHead = "";
            // S84NX queries the printer with a 500 ms timeout. Status 1 selects the _uhf video and
            // status 0 the plain one, while the model's LH/STD or RH/OPP marker picks the column.
            // S86NX needs no query and picks by model alone; any model without LH or STD gets the
            // RH name.
            if (printer.series.Contains("S84NX"))
            {
                string cmd = "\x12" + "PB," + "CY" + "," + "RFID" + "\x04";
                var sendRes = SendCommandHelper.SendCommandPrinterAPI(printer, cmd, true, 500);
                // An empty reply skips the whole choice and leaves both names empty.
                // CommandUtil.GetFieldValueFromSBPL extracts the RFID field, and a value other
                // than 1 or 0 also leaves both names empty.
                if (sendRes != "")
                {
                    status = CommandUtil.GetFieldValueFromSBPL(sendRes, "RFID");

                    if (status == "1" && (printer.model.Contains("LH") || printer.model.Contains("STD")))
                    {
                        S8486nx_LH_PrntHead = "S84NX_LH_replaceHead_uhf.webm";
                    }
                    else if (status == "1" && (printer.model.Contains("RH") || printer.model.Contains("OPP")))
                    {
                        S8486nx_RH_PrntHead = "S84NX_RH_replaceHead_uhf.webm";
                    }
                    else if (status == "0" && (printer.model.Contains("LH") || printer.model.Contains("STD")))
                    {
                        S8486nx_LH_PrntHead = "S84NX_LH_replaceHead.webm";
                    }
                    else if (status == "0" && (printer.model.Contains("RH") || printer.model.Contains("OPP")))
                    {
                        S8486nx_RH_PrntHead = "S84NX_RH_replaceHead.webm";
                    }
                }
            }
            else if (printer.series.Contains("S86NX"))
            {
                if (printer.model.Contains("LH") || printer.model.Contains("STD"))
                {
                    S8486nx_LH_PrntHead = "S86NX_LH_replaceHead.webm";
                }
                else
                {
                    S8486nx_RH_PrntHead = "S86NX_RH_replaceHead.webm";
                }
            }
            #endregion

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: GetFileNamesList");
                // The PNG rows repeat one name in all nine positions, so every family checks,
                // uploads and deletes the same four image files.
                filenameslist.Add(new FileNames("startup_logo.png", "startup_logo.png", "startup_logo.png",
                    "startup_logo.png", "startup_logo.png", "startup_logo.png", 
                    "startup_logo.png", "startup_logo.png", "startup_logo.png"));
                filenameslist.Add(new FileNames("shutdown.png", "shutdown.png", "shutdown.png", 
                    "shutdown.png", "shutdown.png", "shutdown.png", "shutdown.png",
                    "shutdown.png", "shutdown.png"));
                filenameslist.Add(new FileNames("startup.png", "startup.png", "startup.png", "startup.png", 
                    "startup.png", "startup.png", "startup.png", "startup.png", "startup.png"));
                filenameslist.Add(new FileNames("oemImage.png", "oemImage.png", "oemImage.png", "oemImage.png", 
                    "oemImage.png", "oemImage.png", "oemImage.png", "oemImage.png", "oemImage.png"));
                filenameslist.Add(new FileNames("installPaper_roll_standard.webm", "CL6NX_installPaper_roll_standard.webm", 
                    "installPaper_roll_standard.webm", "CL6NX_installPaper_roll_standard.webm", "installPaper_Continuous_Tearoff.webm",
                    "installPaper_roll_standard.webm", "installPaper_roll_standard.webm", 
                    "S84NX_LH_installPaper.webm", "S84NX_RH_installPaper.webm"));
                filenameslist.Add(new FileNames("installPaper_roll_cutter.webm", "CL6NX_installPaper_roll_cutter.webm", 
                    "installPaper_roll_cutter.webm", "CL6NX_installPaper_roll_cutter.webm", "installPaper_Dispenser.webm", 
                    "installPaper_roll_cutter.webm", "installPaper_roll_dispenser.webm", 
                    "S84NX_LH_installRibbon_facein.webm", "S84NX_RH_installRibbon_facein.webm"));
                filenameslist.Add(new FileNames("installPaper_roll_dispenser.webm", "CL6NX_installPaper_roll_dispenser.webm", "installPaper_roll_dispenser.webm", 
                    "CL6NX_installPaper_roll_dispenser.webm", "installPaper_Cutter_PartialCutter.webm", "installPaper_roll_dispenser.webm", 
                    "installPaper_roll_linerlessTearoff.webm", 
                    "S84NX_LH_replacePaper.webm", "S84NX_RH_replacePaper.webm"));
                filenameslist.Add(new FileNames("installPaper_roll_rewinder.webm", "CL6NX_installPaper_roll_rewinder.webm", "installPaper_roll_rewinder.webm", 
                    "CL6NX_installPaper_roll_rewinder.webm", "installPaper_LinerlessTearoff.webm", "installPaper_roll_rewinder.webm", 
                    "installPaper_fanfold_standard.webm", 
                    "S84NX_LH_replaceRibbon_facein.webm", "S84NX_RH_replaceRibbon_facein.webm"));
                filenameslist.Add(new FileNames("installPaper_fanfold_standard.webm", "CL6NX_installPaper_fanfold_standard.webm", 
                    "installPaper_fanfold_standard.webm", "CL6NX_installPaper_fanfold_standard.webm", "installPaper_LinerlessCutter.webm", 
                    "installPaper_fanfold_standard.webm", 
                    "replacePaper_roll_standard.webm", 
                    "S84NX_LH_cleaningPrintHead.webm", "S84NX_RH_cleaningPrintHead.webm"));
                filenameslist.Add(new FileNames("installPaper_fanfold_cutter.webm", "CL6NX_installPaper_fanfold_cutter.webm", 
                    "installPaper_fanfold_cutter.webm", "CL6NX_installPaper_fanfold_cutter.webm", "installPaper_fanfold.webm", 
                    "installPaper_fanfold_cutter.webm", 
                    "replacePaper_roll_dispenser.webm", 
                    "S84NX_LH_cleaningRoller.webm", "S84NX_RH_cleaningRoller.webm"));
                filenameslist.Add(new FileNames("installRibbon.webm", "CL6NX_installRibbon.webm", 
                    "installRibbon.webm", "CL6NX_installRibbon.webm", "install_CradleAC.webm", 
                    "installRibbon.webm", "replacePaper_roll_linerlessTearoff.webm", 
                    "S84NX_LH_cleaningPaperRoute.webm", "S84NX_RH_cleaningPaperRoute.webm"));
                filenameslist.Add(new FileNames("replacePaper_roll_standard.webm", "CL6NX_replacePaper_roll_standard.webm", 
                    "replacePaper_roll_standard.webm", "CL6NX_replacePaper_roll_standard.webm", "install_CradleBattery.webm", 
                    "replacePaper_roll_standard.webm", "replacePaper_fanfold_standard.webm", 
                    "S84NX_LH_cleaningRibbonRoute.webm", "S84NX_RH_cleaningRibbonRoute.webm"));
                // Row 12 is the only row whose last two names are decided at run time, from the
                // RFID check above.
                filenameslist.Add(new FileNames("replacePaper_roll_cutter.webm", "CL6NX_replacePaper_roll_cutter.webm", "replacePaper_roll_cutter.webm", 
                    "CL6NX_replacePaper_roll_cutter.webm", "install_WlanOption.webm", "replacePaper_roll_cutter.webm", 
                    "replaceHead.webm", S8486nx_LH_PrntHead, S8486nx_RH_PrntHead)); //Added for S8486nx - WD4-355
                filenameslist.Add(new FileNames("replacePaper_roll_dispenser.webm", "CL6NX_replacePaper_roll_dispenser.webm", 
                    "replacePaper_roll_dispenser.webm", "CL6NX_replacePaper_roll_dispenser.webm", "replaceHead.webm", 
                    "replacePaper_roll_dispenser.webm", "replacePlaten.webm", 
                    "S84NX_LH_replacePlaten.webm", "S84NX_RH_replacePlaten.webm"));
                filenameslist.Add(new FileNames("replacePaper_roll_rewinder.webm", "CL6NX_replacePaper_roll_rewinder.webm", 
                    "replacePaper_roll_rewinder.webm", "CL6NX_replacePaper_roll_rewinder.webm", "replace_BlackPlaten.webm", 
                    "replacePaper_roll_rewinder.webm", 
                    "replaceBattery.webm", 
                    "S84NX_LH_replacePressureRoller.webm", "S84NX_RH_replacePressureRoller.webm"));
                filenameslist.Add(new FileNames("replacePaper_fanfold_standard.webm", "CL6NX_replacePaper_fanfold_standard.webm", "replacePaper_fanfold_standard.webm", 
                    "CL6NX_replacePaper_fanfold_standard.webm", "replaceBattery.webm", "replacePaper_fanfold_standard.webm", 
                    "cleaning.webm", 
                    "S84NX_LH_replaceFeedRoller.webm", "S84NX_RH_replaceFeedRoller.webm"));
                filenameslist.Add(new FileNames("replacePaper_fanfold_cutter.webm", "CL6NX_replacePaper_fanfold_cutter.webm", 
                    "replacePaper_fanfold_cutter.webm", "CL6NX_replacePaper_fanfold_cutter.webm", "replaceBatteryKit.webm", 
                    "replacePaper_fanfold_cutter.webm", "", "S84NX_LH_replacePressurePlate.webm", "S84NX_RH_replacePressurePlate.webm"));
                filenameslist.Add(new FileNames("replaceRibbon.webm", "CL6NX_replaceRibbon.webm", "replaceRibbon.webm", "CL6NX_replaceRibbon.webm", 
                    "cleaning_BlackPlaten.webm", "replaceRibbon.webm", "", "S84NX_LH_replaceFanFilter.webm", "S84NX_RH_replaceFanFilter.webm"));

                filenameslist.Add(new FileNames("replaceHead.webm", "CL6NX_replaceHead.webm", "replaceHead.webm", "CL6NX_replaceHead.webm", 
                    "error_replacePaper.webm", "replaceHead.webm", "", "", ""));
                filenameslist.Add(new FileNames("replacePlaten.webm", "CL6NX_replacePlaten.webm", "replacePlaten.webm", 
                    "CL6NX_replacePlaten.webm", "error_replaceHead.webm", "replacePlaten.webm", "", "", ""));
                filenameslist.Add(new FileNames("cleaning.webm", "CL6NX_cleaning.webm", "cleaning.webm", "CL6NX_cleaning.webm", 
                    "error_replaceBattery.webm", "cleaning.webm", "", "", ""));

                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: GetFileNamesList");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetFileNamesList");
            }

            return filenameslist;
        }

        private string deleteFile(string fileName, string fileType, PrinterModel printer)
        {
            // Builds the delete command byte by byte: 0x12, DH,CA, the one-character type, the
            // text ,0, then the decimal length of the name, a comma, and the name. It is sent with
            // a 2500 ms timeout and the raw reply is returned. Worked size for startup.png (11
            // characters): 11 fixed bytes + 2 length digits + 1 comma + 11 name bytes = 25, which
            // equals the allocated 14 + 11.
            string result = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: deleteFile");
                int pos = 0;
                byte[] data = new byte[14 + fileName.Length];
                data[pos++] = (byte)'\x12';
                data[pos++] = (byte)'D';
                data[pos++] = (byte)'H';
                data[pos++] = (byte)',';
                data[pos++] = (byte)'C';
                data[pos++] = (byte)'A';
                data[pos++] = (byte)',';
                // char.Parse requires a one-character string. Any other fileType throws, and the
                // catch returns the empty string.
                data[pos++] = (byte)(char.Parse(fileType));
                data[pos++] = (byte)',';
                data[pos++] = (byte)'0';
                data[pos++] = (byte)',';
                //num
                foreach (char c in fileName.Length.ToString())
                {
                    data[pos++] = (byte)c;
                }
                data[pos++] = (byte)',';
                foreach (char c in fileName)
                {
                    data[pos++] = (byte)c;
                }
                // Each character has already been cut to one byte, and the bytes are turned back
                // into a string for the string overload of SendCommandPrinterAPI. For ASCII names,
                // the UTF-8 decode gives back the same text.
                string command = System.Text.Encoding.UTF8.GetString(data, 0, data.Length);
                result = SendCommandHelper.SendCommandPrinterAPI(printer, command, true, 2500);
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: deleteFile");
            }
            catch (Exception ex)
            {
                result = "";
                LoggingUtil.Log("Error", ex.ToString(), "deleteFile");
            }
            return result;
        }

        private string sendanImage(string fileName, string fileType, PrinterModel printer, string fileContent)
        {
            // Decodes the base64 content and frames it as 0x12, DE,CA, the type, a comma, the
            // name, a comma, the decimal byte count, a comma, and then the raw bytes. Example:
            // startup.png with 2048 bytes needs 11 fixed bytes + 11 + 4 + 2048 = 2074, exactly the
            // allocated size. Invalid base64 or a multi-character type throws, and the empty
            // result is returned.
            string result = "";
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "PrinterConfigController: sendanImage");
                int pos = 0;
                byte[] filesize = null;
                int totalSize = 0;
                filesize = Convert.FromBase64String(fileContent);
                totalSize = filesize.Length;

                
                byte[] data = new byte[11 + fileName.Length + totalSize.ToString().Length + totalSize];
                data[pos++] = (byte)'\x12';
                data[pos++] = (byte)'D';
                data[pos++] = (byte)'E';
                data[pos++] = (byte)',';
                data[pos++] = (byte)'C';
                data[pos++] = (byte)'A';
                data[pos++] = (byte)',';
                data[pos++] = (byte)(char.Parse(fileType));
                data[pos++] = (byte)',';
                foreach (char c in fileName)
                {
                    data[pos++] = (byte)c;
                }

                data[pos++] = (byte)',';
                foreach (char c in totalSize.ToString())
                {
                    data[pos++] = (byte)c;
                }

                data[pos++] = (byte)',';
                for (int i = 0; i < totalSize; i++)
                {
                    data[pos++] = filesize[i];
                }

                // For videos the timeout grows with size: up to 4 MB gets 40 s, up to 30 MB 70 s,
                // and up to 40 MB 100 s; above that it depends on the series. Example: a 50 MB
                // video gets 200 s on a series starting with CL and 150 s otherwise. Non-video
                // files get 50 s on FX3-LX, 10 s on CT4-LX, and 20 s elsewhere.
                int timeOut = 20000;
                if (fileName.EndsWith("webm")) //video files
                {
                    if (totalSize <= 4000000) //4MB
                        timeOut = 40000; //40 sec
                    else if (totalSize > 4000000 && totalSize <= 30000000) //>4MB to 30MB, ex 9MB
                        timeOut = 70000;
                    else if (totalSize > 30000000 && totalSize <= 40000000) //>30MB to 40MB
                        timeOut = 100000; //100 sec
                    else if (totalSize > 40000000 && totalSize <= 73000000) //>40MB to 73MB
                    {
                        if (printer.series.StartsWith("CL"))
                            timeOut = 200000; //200 sec
                        else
                            timeOut = 150000;
                    }
                    else if (totalSize > 73000000 && totalSize <= 140000000) //>73MB to 140MB
                    {
                        if (printer.series.StartsWith("CL") || printer.series.Contains("FX3-LX"))
                            timeOut = 250000; //250 sec
                        else
                            timeOut = 150000;
                    }
                    else if (totalSize > 140000000) //>140MB
                    {
                        if (printer.series.StartsWith("CL") || printer.series.Contains("FX3-LX"))
                            timeOut = 300000; //300 sec
                        else
                            timeOut = 250000;
                    }
                } //end if fileName
                else if (printer.series.Contains("FX3-LX"))
                {
                    timeOut = 50000;
                }
                else if (printer.series.Contains("CT4-LX"))
                {
                    timeOut = 10000;
                }


                // The byte-array overload is used, so the decoded content goes out without a
                // round-trip through a string.
                result = SendCommandHelper.SendCommandPrinterAPI(printer, data, true, timeOut);

                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: sendanImage");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "sendanImage");
            }
            return result;
        }

        [HttpPost("ValidateConfigLoginRequest")]
        public IActionResult ValidateConfigLoginRequest([FromBody] CommonSendCommand configLoginRequest)
        {
            // Checks a supervisor or service password against the printer. param1 names the role
            // and is compared case-insensitively, while param2 is the password, sent with a
            // trailing CR LF. EP18-CXP series use the SUPERPASS and SERVICEPASS keywords, and all
            // other series use LABELH and LABELV. The reply sets ResponseCode: ACK gives GEN000,
            // NAK gives SBP003, and an empty reply gives SBP002.
            AIOT_API_Response aiot_api_response = new AIOT_API_Response();
            aiot_api_response.APIName = "ValidateConfigLoginRequest";
            string supervisor = "supervisor";
            string service = "service";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"PrinterConfigController: ValidateConfigLoginRequest");

                var printerCon = PrinterUtil.ConvertToSATOPrinterAPIInstance(configLoginRequest.PrinterModel);
                string passwordCommand = "";
                // A role other than supervisor or service leaves passwordCommand empty, and the
                // empty command is still wrapped and sent. A null param1 throws and ends in the
                // 500 response.
                if (configLoginRequest.param1.ToLower() == supervisor.ToLower())
                {
                    if (configLoginRequest.PrinterModel.series.Contains("EP18-CXP"))
                    {
                        passwordCommand = $"SUPERPASS:{configLoginRequest.param2}{'\r'}{'\n'}";
                    }
                    else
                    {
                        passwordCommand = $"LABELH:{configLoginRequest.param2}{'\r'}{'\n'}";
                    }
                }
                else if (configLoginRequest.param1.ToLower() == service.ToLower())
                {
                    if (configLoginRequest.PrinterModel.series.Contains("EP18-CXP"))
                    {
                        passwordCommand = $"SERVICEPASS:{configLoginRequest.param2}{'\r'}{'\n'}";
                    }
                    else
                    {
                        passwordCommand = $"LABELV:{configLoginRequest.param2}{'\r'}{'\n'}";
                    }
                }

                // The wrapped command is also stored as RawRequest, so the response echoes the
                // exact text sent to the printer.
                string calibrationCommand = BuildCommandController.BuildConfigCommand(passwordCommand, "CA", true);
                

                string isSendCmdSuccess = SendCommandHelper.SendCommandPrinterAPI(configLoginRequest.PrinterModel, calibrationCommand, true, 2000);

                aiot_api_response.RawRequest = calibrationCommand;
                // char.Parse needs exactly one character, so a reply longer than one character
                // throws and the catch answers 500. A single character other than ACK or NAK
                // leaves ResponseCode unset, while ResponseMessage still carries the reply.
                if (isSendCmdSuccess.Length > 0)
                {
                    if (char.Parse(isSendCmdSuccess) == '\x06')
                    {
                        aiot_api_response.ResponseCode = "GEN000";
                    }
                    else if (char.Parse(isSendCmdSuccess) == '\x15')
                    {
                        aiot_api_response.ResponseCode = "SBP003";
                    }
                }
                else
                {
                    aiot_api_response.ResponseCode = "SBP002";
                }

                aiot_api_response.ResponseMessage = isSendCmdSuccess;
                LoggingUtil.EventLogging("Step", "Printer response for config login: " + isSendCmdSuccess, "PrinterConfigController: ValidateConfigLoginRequest");
                LoggingUtil.EventLogging("Step", "Completed", "PrinterConfigController: ValidateConfigLoginRequest");
                return Ok(aiot_api_response);
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ValidateConfigLoginRequest");
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error");
            }
        }

        //WD4-356
        /// <summary>
        /// Gets the config list from the printer.  This is read-only for this release
        /// </summary>
        /// <param name="printer"></param>
        /// <returns></returns>
        [HttpPost("GetNexusConfigList")]
        public IActionResult GetNexusConfigList([FromBody]CommonSendCommand printer)
        {
            try
            {
                // Downloads configList.txt from the printer's HTTPS server and parses it into
                // number and description pairs. It returns those pairs together with the lowest
                // unused three-digit number, which also goes into ResponseMessage. A non-success
                // status throws HttpRequestException from EnsureSuccessStatusCode and gets the
                // fetch-error 500. Failures inside the blocking .Result calls arrive wrapped in
                // AggregateException and take the general 500, as does a non-numeric entry.
                AIOT_API_Response aiot_api_response = new AIOT_API_Response();
                aiot_api_response.APIName = "GetNexusConfigList";
                LoggingUtil.EventLogging("Step", "Started", $"PrinterConfigController: GetNexusConfigList");
                // A null body, model or ipaddress gives 400 before any network call is made.
                if (printer == null || printer.PrinterModel?.ipaddress == null)
                {
                    return BadRequest("Invalid printer model or IP address.");
                }
                // The path is fixed; only the host part comes from the request.
                var url = "https://" + printer.PrinterModel.ipaddress + "/static/downloads/configList.txt";

                var handler = new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (message, cert, chain, errors) => { return true; } //ignore SSL cert warnings
                };
                using (HttpClient client = new HttpClient(handler))
                {
                    HttpResponseMessage response = client.GetAsync(url).Result;
                    response.EnsureSuccessStatusCode();
                    string content = response.Content.ReadAsStringAsync().Result;
                    var configItems = ParseConfigList(content);
                    string nextAvailableNumber = FindNextAvailableNumber(configItems);
                    aiot_api_response.ResponseObj = new { ConfigList = configItems, NextConfigFileName = nextAvailableNumber };
                    aiot_api_response.ResponseMessage = nextAvailableNumber;
                    LoggingUtil.EventLogging("Step", "Completed", $"PrinterConfigController: GetNexusConfigList");
                    return Ok(aiot_api_response);
                }
            }
            catch (HttpRequestException httpEx)
            {
                LoggingUtil.Log("Error", httpEx.ToString(), "GetNexusConfigList");
                return StatusCode(StatusCodes.Status500InternalServerError, "Error fetching config list.");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "GetNexusConfigList");
                return StatusCode(StatusCodes.Status500InternalServerError, "Internal server error");
            }
        }
        private List<(string, string)> ParseConfigList(string content)
        {
            var configItems = new List<(string, string)>();
            // Splits the text on line feeds, dropping empty lines, and splits each line at its
            // first space into number and description. Example: 003 Shipping labels becomes (003,
            // Shipping labels). A line with no space gives the whole line as number and an empty
            // description. Carriage returns are not removed, so CRLF text leaves a trailing \r on
            // the last field of each line.
            var lines = content.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var parts = line.Split(new[] { ' ' }, 2);
                string number = parts[0];
                string description = parts.Length > 1 ? parts[1] : string.Empty;
                configItems.Add((number, description));
            }
            return configItems;
        }
        private string FindNextAvailableNumber(List<(string Number, string Description)> configItems)
        {
            // Every number goes through int.Parse, so leading zeros are ignored and a non-numeric
            // entry throws to the caller. The result is the smallest value from 0 to 999 not in
            // use, formatted to three digits. With 000, 001 and 003 present it returns 002, and
            // when all of 0 to 999 are taken it returns null.
            List<int> usedNumbers = configItems.Select(item => int.Parse(item.Number)).OrderBy(n => n).ToList();
            for (int i = 0; i <= 999; i++)
            {
                if (!usedNumbers.Contains(i))
                {
                    return i.ToString("D3");
                }
            }
            return null;
        }

        /// <summary>
        /// Groups the printer series that share one ordered file list. Position in FileInfo is the
        /// row index used by download and delete, and Downloaded is filled per request by
        /// MarkPrinterMappingFilesDownloaded.
        /// </summary>
        public class PrintFileInfoMapping
        {
            public List<string> PrintSeries { get; set; }
            public List<PrinterDisplayCustomization> FileInfo { get; set; }
        }


    }
}
