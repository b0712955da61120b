/*
 * Small request wrappers; on the two Required variants, model validation rejects a missing value
 * or printer model.
 */
using System.ComponentModel.DataAnnotations;

namespace AIOTV2.Models
{
    public class GenericValue
    {
        public string value { get; set; }
        public string value2 { get; set; }
    }

    public class GenericValueRequired
    {
        [Required]
        public string value { get; set; }
    }

    public class GenericPrinterModel
    {
        [Required]
        public PrinterModel PrinterModel { get; set; }
    }
}
