/*
 * A name, display text and value triple; Printer stores an array of them.
 */
namespace AIOTV2.Models
{
    public class Details
    {
        public string name { get; set; }
        public string display { get; set; }
        public string value { get; set; }
    }
}
