/*
 * Identifies a machine by id, with the user email, region and app version.
 */
namespace AIOTV2.Models
{
    public class Machine
    {
        public string MachineID { get; set; }
        public string Email { get; set; }
        public string Region { get; set; }
        public string AppVersion { get; set; }
    }
}
