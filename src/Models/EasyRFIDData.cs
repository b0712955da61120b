/*
 * LiteDB record shapes for RFID setup: per-model configuration rows, region entries and region
 * dependency rules, plus three single-title wrappers. The configuration and dependency records
 * keep created and updated times as strings. Their numeric settings are nullable, so a missing
 * value stays distinct from zero.
 */
using LiteDB;
using System;

namespace AIOTV2.Models
{
    public class EasyRFIDConfigData
    {
        [BsonId]
        public ObjectId Id { get; set; }
        /// <summary>
        /// A separate integer key kept alongside the LiteDB ObjectId Id.
        /// </summary>
        public int Rfid_Id { get; set; } 
        public string PrinterModel { get; set; } 
        public string Region { get; set; } 
        public Boolean? OnMetalKit_Required { get; set; } 
        public string Label_Manufacturer { get; set; } 
        public string Inlay_Name { get; set; } 
        public string Item_Number { get; set; } 
        public string SATO_Label_Selling_Countries { get; set; } 
        public string IC_Chip { get; set; } 
        public Decimal? Inlay_Orientation { get; set; } 
        public string IC_Direction { get; set; } 
        public Double? InlayPosition_X { get; set; } 
        public Double? InlayPosition_Y { get; set; } 
        public Double? S { get; set; }
        public string Antenna { get; set; }
        public string AntennaPosition { get; set; }
        public Decimal? AntennaPosition_X { get; set; } 
        public Decimal? AntennaPosition_Y { get; set; }
        public Decimal? Power_Write { get; set; }
        public Decimal? Power_Read { get; set; }
        public Decimal? Tag_Offset { get; set; }
        public Double? Pitch_Size { get; set; } 
        public string CreatedBy { get; set; }
        public string CreatedDateTime { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedDateTime { get; set; }
    }

    /// <summary>
    /// A region code and name under a region standard.
    /// </summary>
    public class EasyRFIDRegionData
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public string RegionStandard { get; set; }
        public String RegionCode { get; set; }
        public String RegionName { get; set; }
    }

    /// <summary>
    /// Ties a printer model, series and firmware version to a region code, with text fields for a
    /// firmware condition and for the outcomes when it is or is not met.
    /// </summary>
    public class EasyRFIDRegionDependencies
    {
        [BsonId]
        public ObjectId Id { get; set; }
        public string PrinterModel { get; set; } 
        public string PrinterSeries { get; set; }  
        public string FirmwareVer { get; set; } 
        public string RegionCode { get; set; } 
        public string FirmwareCondition { get; set; } 
        public string ConditionIsMet { get; set; } 
        public string ConditionIsNotMet { get; set; } 
        public string CreatedBy { get; set; } 
        public string CreatedDateTime { get; set; }  
    }

    /// <summary>
    /// Manufacturers, ItemNumber and InlayName each wrap a single ItemTitle; EasyRFIDConfig holds
    /// lists of them next to the configuration rows.
    /// </summary>
    public class Manufacturers
    {
        public string ItemTitle { get; set; }
    }

    public class ItemNumber
    {
        public string ItemTitle { get; set; } 
    }

    public class InlayName
    {
        public string ItemTitle { get; set; } 
    }
}
