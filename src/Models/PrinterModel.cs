/*
 * Describes one printer: how to reach it (interface, IP address and port, USB, COM or LPT
 * settings), whether status monitoring and TCP encryption are on, and its serial number, status
 * and firmware version. Id is an ObjectIdModel, a plain class whose settable parts mirror an
 * ObjectId; IdInStr holds a text form alongside it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AIOTV2.Models
{
    public class PrinterModel
    {
        public ObjectIdModel? Id { get; set; }
        public string? IdInStr { get; set; }
        public string? printername { get; set; }
        public string? model { get; set; }
        public string? series { get; set; }
        public string? deviceinterface { get; set; }
        public string? ipaddress { get; set; }
        /// <summary>
        /// portno is a string, not a number, so any text can be stored and a caller must parse it.
        /// </summary>
        public string? portno { get; set; }
        public string? usbport { get; set; }
        public string? comport { get; set; }
        public string? comsettings { get; set; }
        public string? lptport { get; set; }
        public bool statusMonitor { get; set; }
        public bool tcpEncryption { get; set; }
        public string? initialPrinterSerialNumber { get; set; }
        public string? status { get; set; }
        public string? SBPLProtocol { get; set; }
        public string? sn { get; set; }
        public string firmwareVer { get; set; }
        public bool printerFetchingStatus { get; set; }
        /// <summary>
        /// folderKey and the two Details lists have no initializer and start as null.
        /// </summary>
        public List<string> folderKey { get; set; }

        public List<Details> NFCInterface { get; set; }
        public List<Details> printerApplications { get; set; }
    }

    public class ObjectIdModel
    {
        /// <summary>
        /// Pid is Int16, so it can only hold values from -32768 to 32767.
        /// </summary>
        public Int16 Pid { get; set; }
        public int Machine { get; set; }
        public int Timestamp { get; set; }
        public int Increment { get; set; }
        public DateTime CreationTime { get; set; }
    }
}
