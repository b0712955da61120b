/*
 * Serves three HTTP POST endpoints for RFID printer setup. One reads RFID label presets from a
 * local LiteDB store and filters them by printer model, region and firmware. One turns a chosen
 * preset into printer configuration commands and sends them to the printer. One refreshes the
 * local preset and region tables from a remote web API. The read endpoint depends on the tables
 * that the sync endpoint fills, so an empty store gives empty lists. Failures are logged and
 * reported through the returned object, not thrown to the caller.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Dynamic;
using System.IO.Compression;
using System.Net;

namespace AIOTV2.Controllers
{
    /// <summary>
    /// The [controller] token resolves to the class name without its Controller suffix, so each
    /// action is reached at api/EasyRFIDConfig/ followed by the name given in its HttpPost
    /// attribute.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class EasyRFIDConfigController : ControllerBase
    {
        /// <summary>
        /// The constructor replaces the initializer's instance, so SyncDatabaseTable reads the
        /// shared ConfigurationHelper.AppSettings as it stands when the controller is created.
        /// </summary>
        AppSettings appSettings = new AppSettings();
        public EasyRFIDConfigController()
        {
            appSettings = ConfigurationHelper.AppSettings;
        }

        /// <summary>
        /// Returns the presets that match the caller's printer model and region code. It also
        /// returns case-insensitive distinct lists of the manufacturers, item numbers and inlay
        /// names found in those presets. Any exception is logged and swallowed, so the caller gets
        /// whatever lists were filled by then, possibly all empty.
        /// </summary>
        [HttpPost("GetEasyRFIDConfigList")]
        public EasyRFIDConfig GetEasyRFIDConfigList(GetEasyRFIDConfig EasyRFID)
        {
            EasyRFIDConfig response = new EasyRFIDConfig();
            EasyRFIDRegionData tmpRegionRow = new EasyRFIDRegionData();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "GetEasyRFIDConfigList Offline");

                // The lists are created before any input is read. A later failure, such as a null
                // PrinterModel throwing at the first Contains, therefore still returns empty lists
                // rather than nulls.
                response.easyRFIDConfigList = new List<EasyRFIDConfigData>();
                response.manufacturersList = new List<Manufacturers>();
                response.itemNumberList = new List<ItemNumber>();
                response.inlayNameList = new List<InlayName>();

                // Reduces the free-form model string to the name stored in the preset table, using
                // substring tests checked in order and ignoring case. For example, "cl4nx plus
                // 305dpi" becomes "CL4NX Plus" and "CL4NX 203dpi" becomes "CL4NX". A CL6NX string
                // without "Plus", an S84NX string without LH, STD, RH or OPP, and any other model
                // are kept exactly as received. Such a string must then equal a stored
                // PrinterModel, ignoring case, to match anything.
                var tmpPrinterModel = EasyRFID.PrinterModel;

                if (tmpPrinterModel.Contains("CL4NX", StringComparison.OrdinalIgnoreCase))
                {
                    if (tmpPrinterModel.Contains("Plus", StringComparison.OrdinalIgnoreCase))
                    {
                        tmpPrinterModel = "CL4NX Plus";
                    }
                    else
                    {
                        tmpPrinterModel = "CL4NX";
                    }
                }
                else if (tmpPrinterModel.Contains("CL6NX", StringComparison.OrdinalIgnoreCase))
                {
                    if (tmpPrinterModel.Contains("Plus", StringComparison.OrdinalIgnoreCase))
                    {
                        tmpPrinterModel = "CL6NX Plus";
                    }
                }
                else if (tmpPrinterModel.Contains("CT4-LX", StringComparison.OrdinalIgnoreCase))
                {
                    tmpPrinterModel = "CT4-LX";
                }
                else if (tmpPrinterModel.Contains("S84NX", StringComparison.OrdinalIgnoreCase))
                {
                    if (tmpPrinterModel.Contains("LH", StringComparison.OrdinalIgnoreCase) || tmpPrinterModel.Contains("STD", StringComparison.OrdinalIgnoreCase))
                    {
                        tmpPrinterModel = "S84NX LH-STD";
                    }
                    else if (tmpPrinterModel.Contains("RH", StringComparison.OrdinalIgnoreCase) || tmpPrinterModel.Contains("OPP", StringComparison.OrdinalIgnoreCase))
                    {
                        tmpPrinterModel = "S84NX RH-OPP";
                    }
                }
                else if (tmpPrinterModel.Contains("CL4-SXR", StringComparison.OrdinalIgnoreCase))
                {
                    tmpPrinterModel = "CL4-SXR";
                }
                else if (tmpPrinterModel.Contains("CL6-SXR", StringComparison.OrdinalIgnoreCase))
                {
                    tmpPrinterModel = "CL6-SXR";
                }

                // The region code match ignores case. Several rows can share one code when they
                // differ in region standard, and the steps below leave region[0] as the standard
                // used for filtering.
                var region = LiteDBHelper.EasyRFIDRegionDataCollection.Find(region => region.RegionCode.ToUpper() == EasyRFID.RegionCode.ToUpper()).ToList();
                
                List<EasyRFIDConfigData> easyRFIDConfigDataCollection = LiteDBHelper.EasyRFIDConfigDataCollection.FindAll().ToList();
                List<EasyRFIDConfigData> rowRFIDConfigDataCollection = new List<EasyRFIDConfigData>();

                // A firmware rule is consulted only when the code has more than one standard. The
                // first dependency row whose RegionCode equals the code exactly, and whose
                // PrinterModel contains the normalized model, decides which standard survives.
                if (region.Count > 1)
                {
                    List<EasyRFIDRegionDependencies> easyRFIDRegionDependencies = LiteDBHelper.EasyRFIDRegionDependenciesCollection.FindAll().Where(regionDep => regionDep.RegionCode == region.First().RegionCode && regionDep.PrinterModel.Contains(tmpPrinterModel, StringComparison.OrdinalIgnoreCase)).ToList();

                    if (easyRFIDRegionDependencies.Count > 0)
                    {
                        // Only the part before the first hyphen of each firmware string is
                        // compared, so "1.20-A" is compared as "1.20". A result of 0 or 1 keeps
                        // the rows whose standard equals ConditionIsMet, and -1 keeps those equal
                        // to ConditionIsNotMet, both ignoring case.
                        var compResult = CommonUtil.VersionCompare(EasyRFID.FWversion.Split("-")[0], easyRFIDRegionDependencies.First().FirmwareVer.Split("-")[0], false, false);
                        var fwRegionCon = easyRFIDRegionDependencies.First().FirmwareCondition;

                        // Only the IFEqualAndGreater condition is acted on. With any other
                        // condition, or with no dependency row, all matching region rows remain,
                        // and region[0] is whichever row the store returned first.
                        if (fwRegionCon == "IFEqualAndGreater")
                        {
                            if (compResult == 0 || compResult == 1)
                            {
                                region.RemoveAll(record => record.RegionStandard.ToUpper() != easyRFIDRegionDependencies.First().ConditionIsMet.ToUpper());
                            }
                            else if (compResult == -1)
                            {
                                region.RemoveAll(record => record.RegionStandard.ToUpper() != easyRFIDRegionDependencies.First().ConditionIsNotMet.ToUpper());
                            }
                        }
                    }
                }

                // With no matching region, the response keeps its empty lists and the Completed
                // event is not logged.
                if (region.Count > 0)
                {
                    // accordingly filtered data will added to rowRFIDConfigDataCollection
                    rowRFIDConfigDataCollection = easyRFIDConfigDataCollection.FindAll(row => (row.PrinterModel.ToUpper() == tmpPrinterModel.ToUpper() && row.Region.Contains(region[0].RegionStandard, StringComparison.OrdinalIgnoreCase))
                    && (row.SATO_Label_Selling_Countries == null || row.SATO_Label_Selling_Countries.Contains("Global", StringComparison.OrdinalIgnoreCase)
                    || region[0].RegionName.Contains(row.SATO_Label_Selling_Countries, StringComparison.OrdinalIgnoreCase)));

                    // A row qualifies when three things hold. Its model must equal the normalized
                    // model, ignoring case. Its Region text must contain the chosen standard. Its
                    // selling countries must be null, mention Global, or appear inside the
                    // region's name; for instance, a value "Japan" matches a region named "Japan
                    // (JP)". Each qualifying row's fields are copied into a new object, so the
                    // response holds fresh instances rather than the ones read from the store.
                    for (int i = 0; i < rowRFIDConfigDataCollection.Count; i++)
                    {
                        var tmpRfidRecord = new EasyRFIDConfigData();
                        tmpRfidRecord.Rfid_Id = rowRFIDConfigDataCollection[i].Rfid_Id;
                        tmpRfidRecord.PrinterModel = rowRFIDConfigDataCollection[i].PrinterModel;
                        tmpRfidRecord.Region = rowRFIDConfigDataCollection[i].Region;
                        tmpRfidRecord.OnMetalKit_Required = rowRFIDConfigDataCollection[i].OnMetalKit_Required;
                        tmpRfidRecord.Label_Manufacturer = rowRFIDConfigDataCollection[i].Label_Manufacturer;
                        tmpRfidRecord.Inlay_Name = rowRFIDConfigDataCollection[i].Inlay_Name;
                        tmpRfidRecord.Item_Number = rowRFIDConfigDataCollection[i].Item_Number;
                        tmpRfidRecord.SATO_Label_Selling_Countries = rowRFIDConfigDataCollection[i].SATO_Label_Selling_Countries;
                        tmpRfidRecord.IC_Chip = rowRFIDConfigDataCollection[i].IC_Chip;
                        tmpRfidRecord.Inlay_Orientation = rowRFIDConfigDataCollection[i].Inlay_Orientation;
                        tmpRfidRecord.IC_Direction = rowRFIDConfigDataCollection[i].IC_Direction;
                        tmpRfidRecord.InlayPosition_X = rowRFIDConfigDataCollection[i].InlayPosition_X;
                        tmpRfidRecord.InlayPosition_Y = rowRFIDConfigDataCollection[i].InlayPosition_Y;
                        tmpRfidRecord.S = rowRFIDConfigDataCollection[i].S;
                        tmpRfidRecord.Antenna = rowRFIDConfigDataCollection[i].Antenna;
                        tmpRfidRecord.AntennaPosition = rowRFIDConfigDataCollection[i].AntennaPosition;
                        tmpRfidRecord.AntennaPosition_X = rowRFIDConfigDataCollection[i].AntennaPosition_X;
                        tmpRfidRecord.AntennaPosition_Y = rowRFIDConfigDataCollection[i].AntennaPosition_Y;
                        tmpRfidRecord.Power_Write = rowRFIDConfigDataCollection[i].Power_Write;
                        tmpRfidRecord.Power_Read = rowRFIDConfigDataCollection[i].Power_Read;
                        tmpRfidRecord.Tag_Offset = rowRFIDConfigDataCollection[i].Tag_Offset;
                        tmpRfidRecord.Pitch_Size = rowRFIDConfigDataCollection[i].Pitch_Size;
                        tmpRfidRecord.CreatedBy = rowRFIDConfigDataCollection[i].CreatedBy;
                        tmpRfidRecord.CreatedDateTime = rowRFIDConfigDataCollection[i].CreatedDateTime;
                        tmpRfidRecord.UpdatedBy = rowRFIDConfigDataCollection[i].UpdatedBy;
                        tmpRfidRecord.UpdatedDateTime = rowRFIDConfigDataCollection[i].UpdatedDateTime;
                        response.easyRFIDConfigList.Add(tmpRfidRecord);
                    }

                    // Distinct compares ignoring case under the current culture and keeps the
                    // first spelling met, so "abc" and "ABC" give one entry. A null value passes
                    // through Distinct and is then dropped by the check below.
                    List<string> getManufacturers = rowRFIDConfigDataCollection.Select(i => i.Label_Manufacturer).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

                    for (int i = 0; i < getManufacturers.Count(); i++)
                    {
                        Manufacturers tmpManufacturers = new Manufacturers();
                        tmpManufacturers.ItemTitle = getManufacturers[i];
                        if (getManufacturers[i] != null)
                            response.manufacturersList.Add(tmpManufacturers);
                    }

                    // Item numbers follow the same case-insensitive distinct rule, and nulls are
                    // skipped.
                    List<string> getItemNumbers = rowRFIDConfigDataCollection.Select(i => i.Item_Number).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

                    for (int i = 0; i < getItemNumbers.Count(); i++)
                    {
                        ItemNumber tmpItemNumber = new ItemNumber();
                        tmpItemNumber.ItemTitle = getItemNumbers[i];
                        if (getItemNumbers[i] != null)
                            response.itemNumberList.Add(tmpItemNumber);
                    }

                    // Inlay names follow the same case-insensitive distinct rule, and nulls are
                    // skipped.
                    List<string> getInlayNames = rowRFIDConfigDataCollection.Select(i => i.Inlay_Name).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();

                    for (int i = 0; i < getInlayNames.Count(); i++)
                    {
                        InlayName tmpInlayName = new InlayName();
                        tmpInlayName.ItemTitle = getInlayNames[i];
                        if (getInlayNames[i] != null)
                            response.inlayNameList.Add(tmpInlayName);
                    }

                    LoggingUtil.EventLogging("Step", "Completed", "GetEasyRFIDConfigList Offline");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so the caller cannot tell an exception apart from a
                // query that matched nothing.
                LoggingUtil.Log("Error", ex.ToString(), "GetEasyRFIDConfigList");
            }
            return response;
        }

        /// <summary>
        /// Applies a preset to the printer by sending up to three SBPL command strings in sequence.
        /// The outcome is reported in ResponseCode and ResponseMessage, and the serialized request
        /// is echoed in RawRequest.
        /// </summary>
        [HttpPost("ApplyEasyRFIDConfig")]
        public AIOT_API_Response ApplyEasyRFIDConfig([FromBody] GetEasyRFIDApplyValueSet easyRfidValueSet)
        {
            AIOT_API_Response apiResponse = new AIOT_API_Response();
            apiResponse.APIName = "ApplyEasyRFIDConfig";
            apiResponse.RawRequest = JsonConvert.SerializeObject(easyRfidValueSet);
            string responsebody = "";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "EasyRFIDConfigController: ApplyEasyRFIDConfig");
                ConfigValue configValues = new ConfigValue();
                List<ConfigValues> lstValues = new List<ConfigValues>();

                ConfigValue configValues2 = new ConfigValue();
                List<ConfigValues> lstValues2 = new List<ConfigValues>();

                // Maps the antenna name onto the RFID_PITCH value. "standard", "normal" or
                // "forward" give 0; "short", "small", "front" or "center" give 1; any other name
                // also leaves 0. A null Antenna throws at the first Equals and ends as GEN002.
                int tmpPitch = 0;
                var tmpAntenna = easyRfidValueSet.RfidApplyValueSet.Antenna;
                bool sendState = false;

                if (tmpAntenna.Equals("standard", StringComparison.OrdinalIgnoreCase) || tmpAntenna.Equals("normal", StringComparison.OrdinalIgnoreCase) || tmpAntenna.Equals("forward", StringComparison.OrdinalIgnoreCase))
                {
                    tmpPitch = 0;
                }
                else if (tmpAntenna.Equals("short", StringComparison.OrdinalIgnoreCase) || tmpAntenna.Equals("small", StringComparison.OrdinalIgnoreCase) || tmpAntenna.Equals("front", StringComparison.OrdinalIgnoreCase) || tmpAntenna.Equals("center", StringComparison.OrdinalIgnoreCase))
                {
                    tmpPitch = 1;
                }

                // Antenna power values are sent only when RfidModule is exactly "0".
                // SetConfigValue multiplies them by ten.
                if (easyRfidValueSet.RfidApplyValueSet.RfidModule == "0")
                {
                    SetConfigValue(lstValues2, "ANTENNA_POWER(WRITE)", easyRfidValueSet.RfidApplyValueSet.PowerWrite, "IF");
                    SetConfigValue(lstValues2, "ANTENNA_POWER(READ)", easyRfidValueSet.RfidApplyValueSet.PowerRead, "IF");
                }

                // lstValues2 collects the RFID settings, which go out together through
                // BuildMultipleCMD. lstValues holds only the print-mode overrides, built with
                // BuildSingleCommand.
                SetConfigValue(lstValues2, "RFID_TAG_OFFSET", easyRfidValueSet.RfidApplyValueSet.TagOffset, "IF");
                SetConfigValue(lstValues2, "RFID_PITCH", tmpPitch.ToString(), "IF");

                if (easyRfidValueSet.RfidApplyValueSet.PitchSize.ToString() != "")
                {
                    SetConfigValue(lstValues2, "SRA_LABEL_PITCH", easyRfidValueSet.RfidApplyValueSet.PitchSize.ToString(), "IF");
                }

                // SRA position entries are added only when the model name contains PLUS, CT4 or
                // SXR. RfidModule must also be "0", Sra must be "1", and both SraPosX and SraPosY
                // must be present. The values sent come from AntennaPosX and AntennaPosY.
                if (easyRfidValueSet.PrinterModel.model.ToUpper().Contains("PLUS") || easyRfidValueSet.PrinterModel.model.ToUpper().Contains("CT4") || easyRfidValueSet.PrinterModel.model.ToUpper().Contains("SXR"))
                {
                    if (easyRfidValueSet.RfidApplyValueSet.RfidModule == "0" && easyRfidValueSet.RfidApplyValueSet.Sra == "1"
                        && easyRfidValueSet.RfidApplyValueSet.SraPosX != null && easyRfidValueSet.RfidApplyValueSet.SraPosY != null)
                    {
                        SetConfigValue(lstValues2, "SRA_POS_X", easyRfidValueSet.RfidApplyValueSet.AntennaPosX, "CY");
                        SetConfigValue(lstValues2, "SRA_POS_Y", easyRfidValueSet.RfidApplyValueSet.AntennaPosY, "CY");
                    }
                }

                configValues2.configValues = lstValues2.ToArray();
                string configValuesPayload = BuildCommandController.BuildMultipleCMD(configValues2);
                // Int32.Parse throws on an empty or non-numeric TagOffset or PrintMode, which ends
                // as GEN002 before anything is sent. With TagOffset "-3" and PrintMode "1", PRINT
                // and PRINT_AUTO are set to 0 in a command that is sent before the RFID settings.
                if (Int32.Parse(easyRfidValueSet.RfidApplyValueSet.TagOffset) < 0 && Int32.Parse(easyRfidValueSet.RfidApplyValueSet.PrintMode) != 0)
                {
                    SetConfigValue(lstValues, "PRINT", "0", "CA");
                    SetConfigValue(lstValues, "PRINT_AUTO", "0", "CA");
                }

                configValues.configValues = lstValues.ToArray();

                string configValuesPayload2 = BuildCommandController.BuildSingleCommand(configValues);

                // A reply counts as acknowledged only when it is a single character equal to 6,
                // the ASCII ACK code. A reply of more than one character makes Char.Parse throw,
                // which ends as GEN002, and an empty reply gives SBP002.
                if (configValuesPayload2 != "")
                {
                    string responseData = SendCommandHelper.SendCommandPrinterAPI(easyRfidValueSet.PrinterModel, configValuesPayload2, true, 2000);

                    if (responseData.Length > 0)
                    {
                        if (Char.Parse(responseData) != 6)
                        {
                            apiResponse.ResponseCode = "SBP003";
                            responsebody = "SBPL Command Response Error (NAK)";
                        }
                    }
                    else
                    {
                        apiResponse.ResponseCode = "SBP002";
                        responsebody = "SBPL Command no Response from Printer";
                    }
                }

                // The RFID settings go out only if the print-mode command was not built or was
                // acknowledged. After a failure there, responsebody is no longer empty and this
                // send is skipped.
                if (configValuesPayload2 == "" || responsebody == "")
                {
                    if (!string.IsNullOrEmpty(configValuesPayload))
                    {
                        string responseData2 = SendCommandHelper.SendCommandPrinterAPI(easyRfidValueSet.PrinterModel, configValuesPayload, true, 2000);

                        if (responseData2.Length > 0)
                        {
                            if (Char.Parse(responseData2) != 6)
                            {
                                apiResponse.ResponseCode = "SBP003";
                                responsebody = "SBPL Command Response Error (NAK)";
                                // sendState records that the RFID settings were sent and not
                                // acknowledged.
                                sendState = true;
                            }
                        }
                        else
                        {
                            apiResponse.ResponseCode = "SBP002";
                            responsebody = "SBPL Command no Response from Printer";
                            sendState = true;
                        }
                    }
                }

                // The third command runs only when the print-mode command was built, the RFID
                // settings then failed, and the request carries both PrintMode and PrintAuto. It
                // sends the request's own PRINT and PRINT_AUTO values.
                if (configValuesPayload2 != "" & sendState && easyRfidValueSet.RfidApplyValueSet.PrintMode != null && easyRfidValueSet.RfidApplyValueSet.PrintAuto != null)
                {
                    ConfigValue configValues3 = new ConfigValue();
                    List<ConfigValues> lstValues3 = new List<ConfigValues>();

                    SetConfigValue(lstValues3, "PRINT", easyRfidValueSet.RfidApplyValueSet.PrintMode, "CA");
                    SetConfigValue(lstValues3, "PRINT_AUTO", easyRfidValueSet.RfidApplyValueSet.PrintAuto, "CA");

                    configValues3.configValues = lstValues3.ToArray();

                    string configValuesPayload3 = BuildCommandController.BuildSingleCommand(configValues3);

                    if (configValuesPayload3 != "")
                    {
                        string responseData3 = SendCommandHelper.SendCommandPrinterAPI(easyRfidValueSet.PrinterModel, configValuesPayload3, true, 2000);

                        if (responseData3.Length > 0)
                        {
                            if (Char.Parse(responseData3) == 6 || Char.Parse(responseData3) != 6)
                            {
                                apiResponse.ResponseCode = "SBP003";
                                responsebody = "SBPL Command Response Error (NAK)";
                            }
                        }
                        else
                        {
                            apiResponse.ResponseCode = "SBP002";
                            responsebody = "SBPL Command no Response from Printer";
                        }
                    }
                }
                LoggingUtil.EventLogging("Step", "Completed", "EasyRFIDConfigController: ApplyEasyRFIDConfig");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), "ApplyEasyRFIDConfig");
                apiResponse.ResponseCode = "GEN002";
                responsebody = "Exception Occurred: " + ex.Message;
            }

            // Any ResponseCode set on a failure path is kept. GEN000 is assigned only when no
            // error text was recorded, and ResponseMessage is filled only on failure.
            if (responsebody == "")
            {
                apiResponse.ResponseCode = "GEN000";
            }
            else
            {
                apiResponse.ResponseMessage = responsebody;
            }

            return apiResponse;
        }

        /// <summary>
        /// Appends one name, value and identifier entry to the given list and returns that same
        /// list, so callers may ignore the return value. The two antenna power names, matched
        /// ignoring case, have their value multiplied by ten, so "15" becomes "150". A non-integer
        /// power throws FormatException to the caller, while all other values are stored unchanged.
        /// </summary>
        public List<ConfigValues> SetConfigValue(List<ConfigValues> ConfigList, string SettingItemName, string SettingVal, string SettingIdentifier)
        {
            ConfigValues configValues = new ConfigValues();
           
            if (SettingItemName.Equals("ANTENNA_POWER(WRITE)", StringComparison.OrdinalIgnoreCase) || SettingItemName.Equals("ANTENNA_POWER(READ)", StringComparison.OrdinalIgnoreCase))
            {
                SettingVal = (int.Parse(SettingVal) * 10).ToString();
            }

            configValues.name = SettingItemName;
            configValues.value = SettingVal;
            configValues.identifier = SettingIdentifier;
            ConfigList.Add(configValues);
            return ConfigList;
        }

        /// <summary>
        /// Replaces the local preset and region tables with data fetched from the remote API.
        /// Without internet access, or for any TableName other than exactly "EasyRFIDConfig",
        /// nothing changes and GEN000 is returned.
        /// </summary>
        [HttpPost("SyncDatabaseTable")]
        public AIOT_API_Response SyncDatabaseTable([FromBody] SyncDatabase request)
        {
            AIOT_API_Response apiResponse = new AIOT_API_Response();
            apiResponse.APIName = "SyncDatabaseTable";
            string responsebody = "";

            if (CommonUtil.IsInternetAvailable()) //proceed only if internet available
            {
                try
                {
                    LoggingUtil.EventLogging("Step", "Started", "EasyRFIDConfigController: SyncDatabaseTable");

                    var TableName = request.TableName;

                    if (TableName == "EasyRFIDConfig")
                    {
                        var response = new EasyRFIDConfig();

                        // The request is a bodiless POST to DBWebAPIURL with
                        // "SyncEasyRFIDConfigTable" appended directly. DBWebAPIURL therefore has
                        // to end with its own path separator.
                        var getURL = appSettings.DBWebAPIURL + "SyncEasyRFIDConfigTable";

                        var httpRequest = (HttpWebRequest)WebRequest.Create(getURL);
                        httpRequest.Method = "POST";
                        httpRequest.UserAgent = "AIOT Client";
                        httpRequest.UseDefaultCredentials = true;
                        httpRequest.Accept = "*/*";

                        // GetResponse throws WebException on a failed connection or an error
                        // status code. That lands in the catch below as GEN002, and the local
                        // tables are left untouched.
                        var httpResponse = httpRequest.GetResponse();

                        using (var streamReader = httpResponse.GetResponseStream() ?? Stream.Null)
                        using (var streamReader2 = new StreamReader(streamReader))
                        {
                            var result = streamReader2.ReadToEnd();
                            // A reply body of JSON null deserializes to null, so the check below
                            // throws NullReferenceException and the call ends as GEN002.
                            response = JsonConvert.DeserializeObject<EasyRFIDConfig>(result);
                        }

                        // Both lists must be present in the reply. If either is missing, the local
                        // tables keep their rows and the call still reports GEN000.
                        if (response.easyRFIDConfigList != null && response.easyRFIDRegionList != null)
                        {
                            List<EasyRFIDConfigData> easyRFIDConfigList = response.easyRFIDConfigList;
                            List<EasyRFIDRegionData> easyRFIDRegionList = response.easyRFIDRegionList;

                            // Both tables are cleared when the config list is non-empty. If the
                            // region list is then empty, the region table stays empty. A non-empty
                            // region list with an empty config list replaces the region rows alone.
                            if (easyRFIDConfigList.Count > 0)
                            {
                                LiteDBHelper.EasyRFIDConfigDataCollection.DeleteAll();
                                LiteDBHelper.EasyRFIDRegionDataCollection.DeleteAll();
                                Thread.Sleep(200);

                                // Records are inserted one call at a time after the deletions. If
                                // an insert throws, the tables keep only the rows inserted so far,
                                // and the call reports GEN002.
                                for (int i = 0; i < easyRFIDConfigList.Count; i++)
                                {
                                    LiteDBHelper.EasyRFIDConfigDataCollection.Insert(easyRFIDConfigList[i]);
                                }
                            }
                            if (easyRFIDRegionList.Count > 0)
                            {
                                if (easyRFIDConfigList.Count == 0)
                                {
                                    LiteDBHelper.EasyRFIDRegionDataCollection.DeleteAll();
                                }
                                for (int i = 0; i < easyRFIDRegionList.Count; i++)
                                {
                                    LiteDBHelper.EasyRFIDRegionDataCollection.Insert(easyRFIDRegionList[i]);
                                }
                            }
                        }
                    }

                    LoggingUtil.EventLogging("Step", "Completed", "EasyRFIDConfigController: SyncDatabaseTable");
                }
                catch (Exception ex)
                {
                    LoggingUtil.Log("Error", ex.ToString(), "SyncDatabaseTable");
                    apiResponse.ResponseCode = "GEN002";
                    responsebody = "Exception Occurred: " + ex.Message;
                }
            }
            else
            {
                // The offline case changes nothing and falls through to report GEN000.
                responsebody = "";
            }

            if (responsebody == "")
            {
                apiResponse.ResponseCode = "GEN000";
            }
            else
            {
                apiResponse.ResponseMessage = responsebody;
            }

            return apiResponse;
        }
    }
}
