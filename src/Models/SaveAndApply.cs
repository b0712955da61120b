/*
 * Models for the save-and-apply configuration flow and the stored rules that decide which setting
 * groups a series supports. SaveAndApplyRule is a LiteDB document listing series names,
 * source-to-target model rules and the setting groups on offer; its static lookup returns the
 * groups for one series. ConfigFile stores a path, and in Initialize it reads that XML file, takes
 * Model, FirmwareVer and Series from the root, and keeps only the Identifier children whose tag
 * names match that series' groups. The remaining classes carry request parameters and per-printer
 * progress for single and mass apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using LiteDB;
using Newtonsoft.Json;
namespace AIOTV2.Models
{
    /// <summary>
    /// A LiteDB document keyed by Id that stores model, source identifier, rule and types as
    /// strings.
    /// </summary>
    public class SaveAndApplyOLD
    {
        [BsonId]
        public ObjectId? Id { get; set; }
        public string? Model { get; set; }
        public string SourceIdentifier { get; set; }
        public string? Rule { get; set; }
        public string? Types { get; set; }
    }

    public class Id
    {
        /// <summary>
        /// "$oid" is the field name MongoDB extended JSON uses for an ObjectId, so {"$oid":"..."}
        /// deserializes into Oid.
        /// </summary>
        [JsonProperty("$oid")]
        public string? Oid { get; set; }
    }

    /// <summary>
    /// These classes are reduced forms of Group, Field and Settings that keep only names, language
    /// codes and nesting.
    /// </summary>
    public class Group2
    {
        public List<Field2>? fields { get; set; }
    }

    public class Field2
    {
        public string? name { get; set; }
        public string? languageCode { get; set; }
    }

    public class Setting2
    {
        public string? name { get; set; }
        public List<Group2>? groups { get; set; }
        public List<Field2>? fields { get; set; }
    }

    public class PrinterSetting
    {
        public Id? _id { get; set; }
        public string? model { get; set; }
        public string? firmware { get; set; }
        public string? series { get; set; }
        public List<Setting2>? settings { get; set; }
    }

    public class RequestFilterBySelectedIndicator2
    {
        public string[]? selectedIndicator { get; set; }
        public PrinterModel? printerModel { get; set; }
    }

    public class RequestResumeSingleApply
    {
        public PrinterModel? printerModel { get; set; }
    }

    public class RequestMassApply
    {
        public string[]? selectedIndicator { get; set; }
        public PrinterModel[] printerModels { get; set; }
    }

    public class RequestResumeMassApply
    {
        public string[] ipaddress { get; set; }
    }

    public class ApplyConfigurationSummary
    {
        public string indicator { get; set; }
        public string? indicatorDisplay { get; set; }
        public int totalSettings { get; set; }
        public int totalAppliedSettings { get; set; }
        public TimeSpan totalTimePerSetting { get; set; }
        public TimeSpan totalTime { get; set; }
        public string? applicableRuleResponseCode { get; set; }
        public List<string>? NAKSettings { get; set; }
        public List<string>? notResSettings { get; set; }
        public List<ResumeSettings>? optionalResume { get; set; }
        /// <summary>
        /// A rectangular two-dimensional array whose size is fixed when it is created.
        /// </summary>
        public object[,]? massApplyStatus { get; set; }
        public string[,]? massApplySetting { get; set; }
        /// <summary>
        /// A ConcurrentDictionary lets several threads add and update entries without extra
        /// locking; entries are keyed by an int.
        /// </summary>
        public ConcurrentDictionary<int, MassApplyDetails>? massApplyDetailsMap { get; set; }
    }

    public class ResumeSettings
    {
        public string? languageCode { get; set; }
        public int index { get; set; }
        public string? cmd { get; set; }
    }

    public class MassApplyDetails
    {
        public int threadIdIndex { get; set; }
        public int threadIdCounter { get; set; }
        public int threadIdRetryCounter { get; set; }
        public PrinterModel? printerModel { get; set; }
        public object[]? massApplyStatus { get; set; }
        public string[]? massApplySetting { get; set; }
        public string[]? indicator { get; set; }
        public string[]? indicatorDisplay { get; set; }
        public Response.AIOT_API_Response? responseStatus { get; set; }
        /// <summary>
        /// PrinterModel does not override Equals or GetHashCode, so keys compare by reference: the
        /// same printer held in two different objects makes two separate entries.
        /// </summary>
        public ConcurrentDictionary<PrinterModel, List<ResumeSettings>>? optionalResume { get; set; }
        public int totalAppliedSettings { get; set; }
        public int totalOptionalRetries { get; set; }
    }

    public class RequestSaveConfig
    {
        public PrinterModel printerModel { get; set; }
        public string[] indicator { get; set; }
        public string path { get; set; }
    }
    public class SourceIdentifier
    {
        public string[] sourceIdentifier { get; set; }
        public string[] sourceIdentifierDisplay { get; set; }
    }

    public class TargetDefaultRules
    {
        public string[] excludedFields { get; set; }
        public string[] optionalFields { get; set; }
        public string[] identifier { get; set; }
        public string[] identifierDisplay { get; set; }
        public bool isSupported { get; set; }
        public string printerModel { get; set; }
        public string firmwareVer { get; set; }
        public string printerSeries { get; set; }
    }

    public class SaveAndApplyRule
    {
        [BsonId]
        public ObjectId? Id { get; set; }
        public string FirmwareVersion { get; set; }
        public List<string> Series { get; set; }
        public List<ApplyRule> ApplyRules { get; set; }
        public List<SettingGroup> SettingGroups { get; set; }
        public List<string> ExcludedFields { get; set; }

        /// <summary>
        /// Maps one source model to a list of target models.
        /// </summary>
        public class ApplyRule
        {
            public string SourceModel { get; set; }
            public List<string> TargetModels { get; set; }
        }

        //Get Identifiers by single series
        //Use for Apply Config
        public static List<SettingGroup> GetIdentifierListByPrinterSeries(string series)
        {
            // Removes every case-insensitive occurrence of "Series" and then trims, so "X Series"
            // and "x SERIES" both become "X".
            series = series.Replace("Series", "", StringComparison.OrdinalIgnoreCase).Trim();
            // Loads every rule into memory and searches there, so each call reads the whole
            // collection.
            var getAllRule = Classes.Helper.LiteDBHelper.SaveAndApplyRuleCollection.FindAll().ToList();
            // List.Contains uses exact, case-sensitive string equality; if several rules list the
            // series, the first one returned by FindAll wins.
            var ruleBySeries = getAllRule.Find(rule => rule.Series.Contains(series));

            // If no rule lists the series, Find returns null and the list is empty.
            return ruleBySeries?.SettingGroups ?? new List<SettingGroup>();

        }
    }

    public class SettingGroup
    {
        /// <summary>
        /// Required and MinLength only take effect when a validator runs; nothing in this class
        /// checks them itself.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string Identifier { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string IdentifierDisplay { get; set; }
        public string? SettingsContent { get; set; }
    }

    public class ConfigFile
    {
        [System.ComponentModel.DataAnnotations.Required]        
        public string Series { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string Model { get; set; }

        [System.ComponentModel.DataAnnotations.Required]
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// MinLength(1) makes an empty SettingGroups list fail validation, in addition to the
        /// Required check for null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MinLength(1, ErrorMessage = "At least one SettingGroup is required.")]
        public List<SettingGroup> SettingGroups { get; set; }

        /// <summary>
        /// Being readonly, FilePath can only be set here or in the constructor.
        /// </summary>
        public readonly string FilePath = "";

        /// <summary>
        /// The constructor only stores the path; Model, Series, FirmwareVersion and SettingGroups
        /// stay unset until Initialize is called.
        /// </summary>
        public ConfigFile(string filePath)
        {
            FilePath = filePath;
        }

        public void Initialize()
        {
            // Reads the whole file as text, so a missing file or malformed XML throws out of
            // Initialize before any property is set.
            string xmlContent = System.IO.File.ReadAllText(FilePath);
            var xmlDocument = System.Xml.Linq.XDocument.Parse(xmlContent);

            // The ?. makes each value null when its element is missing, and Trim runs only when
            // the element exists.
            Model = xmlDocument.Root.Element("Model")?.Value.Trim();
            FirmwareVersion = xmlDocument.Root.Element("FirmwareVer")?.Value.Trim();
            Series = xmlDocument.Root.Element("Series")?.Value.Trim();

            // Descendants finds Identifier elements at any depth, and Elements takes their direct
            // children; for example, <Identifier><A> v </A></Identifier> yields TagName "A" and
            // Content "v".
            var identifierList = xmlDocument.Descendants("Identifier").Elements()
                .Select(e => new { TagName = e.Name.LocalName, Content = e.Value.Trim() })
                .ToList();

            // Uses the Series value just read from the file to look up which identifiers this
            // series allows.
            var identifierByPrinterSeries = SaveAndApplyRule.GetIdentifierListByPrinterSeries(Series);

            List<SettingGroup> settingGroups = new List<SettingGroup>();
            foreach (var identifier in identifierList)
            {
                // Tag names must match rule identifiers exactly; any child without a match is
                // dropped, and a duplicate tag produces a duplicate group.
                var identifierRes = identifierByPrinterSeries.Find(i => i.Identifier == identifier.TagName);
                if (identifierRes != null)
                {
                    // The display text comes from the stored rule, while the content comes from
                    // the file.
                    var settingGroup = new SettingGroup
                    {
                        Identifier = identifier.TagName,
                        IdentifierDisplay = identifierRes.IdentifierDisplay,
                        SettingsContent = identifier.Content
                    };
                    settingGroups.Add(settingGroup);
                }
            }            
            // The list is replaced on each call, so calling Initialize again re-reads the file and
            // rebuilds it.
            SettingGroups = settingGroups;
        }
    }
}
