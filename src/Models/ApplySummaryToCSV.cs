/*
 * Request carrying a file path, identifier, translated name, language and an ApplySummary.
 * AppLanguage defaults to "en" and ApplySummary to an empty instance, so Required passes when
 * either is omitted.
 */
using System.ComponentModel.DataAnnotations;

namespace AIOTV2.Models
{
    public class ApplySummaryToCSV
    {
        [Required]
        public string FilePath { get; set; }
        [Required]
        public string Identifier { get; set; }
        [Required]
        public string TranslatedName { get; set; }
        [Required]
        public string AppLanguage { get; set; } = "en";
        [Required]
        public ApplySummary ApplySummary { get; set; } = new ApplySummary();
    }
}
