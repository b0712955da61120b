/*
 * Shapes the stored preference record: AppPreference wraps one GeneralSettings with language,
 * country, chatbot, logging and shared printer database switches.
 */
using AIOTV2.Classes;
using System;

namespace AIOTV2.Models
{
    /// <summary>
    ///     General >> App Preferences
    /// </summary>
    public class AppPreference
    {
        public GeneralSettings generalSettings { get; set; }
    }

    /// <summary>
    ///     General Settings on App Preference Dialog
    /// </summary>
    public class GeneralSettings
    {
        public string language { get; set; }
        public string country { get; set; }
        public bool showSATOChatbot { get; set; }
        public bool eventDetailLogs { get; set; }
        public bool appLoggings { get; set; }
        public bool useSharedPrinterDB { get; set; }
        /// <summary>
        /// Null until a save through UpdateAppPreferences; while null, CommonBiz refreshes the
        /// country from the machine location.
        /// </summary>
        public DateTime? updatedDateTime { get; set; }
    }
}
