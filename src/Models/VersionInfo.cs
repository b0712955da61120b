/*
 * Pairs the current and the latest app version strings.
 */
namespace AIOTV2.Models
{
    public class VersionInfo
    {
        public string CurrentVersion { get; set; }
        public string LatestVersion { get; set; }
    }
}
