/*
 * LiteDB record of one printer authentication event: who, where, which printer, the result and a
 * ready-to-sync flag. LiteDB uses the Id property as the document key by convention.
 */
using LiteDB;
using System;

namespace AIOTV2.Models
{
    public class PrinterAuthEvents
    {
        public ObjectId Id { get; set; }
        public DateTime? CreatedDateTime { get; set; }
        public string CreatedBy { get; set; }
        public string ComputerId { get; set; }
        public string FunctionKey { get; set; }
        public string Model { get; set; }
        public string Series { get; set; }
        public string PrinterSerial { get; set; }
        private string _usbSerial;
        public string UsbSerial
        {
            get
            {
                return _usbSerial;
            }
            // Keeps only the last four characters of a longer value: 123456789 becomes 6789, while
            // values of four characters or fewer, null and empty are stored unchanged.
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    _usbSerial = value;
                }
                else
                {
                    _usbSerial = value.Length > 4 ? value.Substring(value.Length - 4) : value;
                }
            }
        }
        public string Role { get; set; }
        public string LoginTarget { get; set; }
        public string AuthResult { get; set; }
        public string AuthResultDescription { get; set; }
        public string Action { get; set; }
        public bool IsReadyToSync { get; set; }

    }
}
