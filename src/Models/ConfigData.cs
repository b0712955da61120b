/*
 * Name, value and identifier triples, grouped in an array by ConfigValue; MediaProfile requests
 * reuse ConfigValues.
 */
namespace AIOTV2.Models
{
    public class ConfigValue
    {
        public ConfigValues[] configValues { get; set; }
    }

    public class ConfigValues
    {
        public string name { get; set; }
        public string value { get; set; }
        public string identifier { get; set; }

    }
}
