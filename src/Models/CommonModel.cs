/*
 * Request shapes for sending a command to a printer and for saving a file.
 */
using AIOTV2.Controllers;
using Microsoft.AspNetCore.SignalR;
using System.Collections.Generic;

namespace AIOTV2.Models
{
    /// <summary>
    /// Carries a printer command as text or raw bytes, with numbered parameters, a free list of
    /// parameters and a timeout.
    /// </summary>
    public class CommonSendCommand
    {
        public PrinterModel PrinterModel { get; set; }
        public ObjectIdModel ObjectID { get; set; }
        public string command { get; set; }
        public string param1 { get; set; }
        public string param2 { get; set; }
        public string param3 { get; set; }
        public string param4 { get; set; }
        public bool param5 { get; set; }
        public string param6 { get; set; }
        public string param7 { get; set; }
        public int timeout { get; set; }
        public byte[] byteCommand { get; set; }
        public List<string> ParamList { get; set; }
    }

    /// <summary>
    /// Path, content and extension of a file to save.
    /// </summary>
    public class CommonSaveFile
    {
        public string filePath { get; set; }
        public string fileContent { get; set; }
        public string fileExtension { get; set; }
    }
}
