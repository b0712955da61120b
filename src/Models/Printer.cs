/*
 * LiteDB record of a saved printer with its details, interface, monitoring and encryption
 * switches, and folder assignment.
 */
using AIOTV2.Classes;
using LiteDB;
using System.Collections.Generic;

namespace AIOTV2.Models
{
    public class Printer
    {
        [BsonId]
        public ObjectId Id { get; set; }

        /// <summary>
        /// Exposes the ObjectId as text without storing a second copy in the database.
        /// </summary>
        [BsonIgnore]
        public string IdInStr
        {
            get
            {
                return Id.ToString();
            }
        }

        public string printername { get; set; }
        public string series { get; set; }
        public Details[] details { get; set; }
        public string deviceinterface { get; set; }
        public bool? statusMonitor { get; set; }
        public bool? tcpEncryption { get; set; }
        public string initialPrinterSerialNumber { get; set; }

        public string folderName { get; set; }

        /// <summary>
        /// Starts empty, so a new printer has no folder keys rather than null.
        /// </summary>
        public List<string> folderKey { get; set; } = new List<string>();
    }
}
