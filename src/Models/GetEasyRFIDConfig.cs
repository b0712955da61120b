/*
 * Request and response shapes for RFID setup. GetEasyRFIDConfig asks for configuration by printer
 * model, region codes and firmware version. EasyRFIDConfig returns the matching rows together with
 * lists of manufacturers, regions, inlay names and item numbers. GetEasyRFIDApplyValueSet sends
 * the chosen values back with the target printer.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AIOTV2.Controllers;
using AIOTV2.Classes.Helper;

namespace AIOTV2.Models
{
    public class EasyRFIDConfig
    {
        public List<EasyRFIDConfigData> easyRFIDConfigList { get; set; }
        public List<Manufacturers> manufacturersList { get; set; }
        public List<EasyRFIDRegionData> easyRFIDRegionList { get; set; }
        public List<InlayName> inlayNameList { get; set; }
        public List<ItemNumber> itemNumberList { get; set; }

    }

    public class GetEasyRFIDConfig
    {
        public string PrinterModel { get; set; }
        public string RegionCode { get; set; }
        public string WlanRegionCode { get; set; }
        public string FWversion { get; set; }
    }


    /// <summary>
    /// Every value here is a string, unlike the nullable numbers in EasyRFIDConfigData, so numbers
    /// such as power, offsets and positions travel as text.
    /// </summary>
    public class EasyRFIDApplyValueSet
    {
        public string PowerWrite { get; set; }
        public string PowerRead { get; set; }
        public string TagOffset { get; set; }
        public string Antenna { get; set; }
        public string AntennaPosX { get; set; }
        public string AntennaPosY { get; set; }
        public string Rfid { get; set; }
        public string RfidModule { get; set; }
        public string RfidRegion { get; set; }
        public string Sra { get; set; }
        public string SraLabelPitch { get; set; }
        public string SraPosX { get; set; }
        public string SraPosY { get; set; }
        public string PrintMode { get; set; }
        public string PrintAuto { get; set; }
        public string FWversion { get; set; }
        public string PitchSize { get; set; }
    }

    public class GetEasyRFIDApplyValueSet
    {
        public PrinterModel PrinterModel { get; set; }
        public EasyRFIDApplyValueSet RfidApplyValueSet { get; set; }
    }
}
