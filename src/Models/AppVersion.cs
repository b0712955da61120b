/*
 * Describes one app version entry by id, version string, remarks and a date kept as text.
 */
namespace AIOTV2.Models
{
    public class AppVersion
    {
        public string Id { get; set; }
        public string Version { get; set; }
        public string Remarks { get; set; }
        public string Date { get; set; }
    }
}
