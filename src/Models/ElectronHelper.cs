/*
 * Data shapes for the desktop shell: an empty ElectronShell type, the options of a save-file
 * dialog, and the title, description and button labels of an exit confirmation dialog.
 */
using Microsoft.AspNetCore.Http.Features;
using AIOTV2.Controllers;
using Microsoft.AspNetCore.SignalR;
using ElectronNET.API;
using ElectronNET.API.Entities;
using Newtonsoft.Json;
using AIOTV2.Classes.Constants;

namespace AIOTV2.Models
{
    public class ElectronShell
    {
        public ElectronShell()
        {
        }
    }

    public class IPCSaveFile
    {
        public string type { get; set; }
        public string description { get; set; }
        public string customFileName { get; set; }
        public string directory { get; set; }
        /// <summary>
        /// Array of file extensions offered by the save dialog.
        /// </summary>
        public string[] customFileExtensions { get; set; }
    }

    public class ExitConfirmationDialog
    {
        public string title { get; set; }
        public string description { get; set; }
        public string okText { get; set; }
        public string cancelText { get; set; }
    }
}
