/*
 * Request naming a printer model and one setting identifier, both required by validation.
 */
using System.ComponentModel.DataAnnotations;

namespace AIOTV2.Models
{
    public class ApplyConfigDTO
    {
        [Required]
        public PrinterModel PrinterModel { get; set; }
        [Required]
        public string SettingIdentifier { get; set; }
    }
}
