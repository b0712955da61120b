/*
 * LiteDB document mapping one setting between two key/value naming schemes. It holds display names
 * in three languages, an RW value, a firmware version, an identifier, an Optional flag and audit
 * fields.
 */
using LiteDB;
namespace AIOTV2.Models
{
    public class SaveAndApplyConversion
    {
        /// <summary>
        /// LiteDB uses No as the document's _id, so it must be unique within the collection.
        /// </summary>
        [BsonId]
        public int No { get; set; }
        public string? CLNX_SettingKey {get;set;}
        public string? ZEUS_SettingKey {get;set;}
        public string? EN_DisplayName {get;set;}
        public string? JP_DisplayName {get;set;}
        public string? CN_DisplayName {get;set;}
        public string? CLNX_Value {get;set;}
        public string? ZEUS_Value {get;set;}
        public string? RW {get;set;}
        public string? ZEUS_FirmwareVersion {get;set;}
        public string? Identifier {get;set;}
        public bool Optional {get;set;}
        public string? CreatedBy {get; set;}
        public string? UpdatedBy {get;set;}
        public DateTime CreatedDateTime {get;set;}
        public DateTime? UpdatedDateTime {get;set;}
    }
}
