/*
 * Optional filter values matching four fields of SaveAndApplyConversion; any of them may be null.
 */
namespace AIOTV2.Models
{
    public class SaveAndApplyFilterDTO
    {
        public string? CLNX_SettingKey {get;set;}
        public string? CLNX_Value {get;set;}
        public string? ZEUS_FirmwareVersion {get;set;}
        public string? Identifier {get;set;}
    }
}
