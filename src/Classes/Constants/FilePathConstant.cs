/*
 * Builds the application's folder and file locations once, from Windows special folders, when the
 * class is first used. Per-user working folders all hang off the Documents folder through
 * DEFAULT_FILE_PATH. Temp, updater and first-launch data sit under SATO_COMMON_PATH in the
 * machine-wide common application data folder.
 */
using System;
using System.IO;

namespace AIOTV2.Classes.Constants
{
    /// <summary>
    /// Only path strings are computed here; no folder or file is created or checked.
    /// </summary>
    public static class FilePathConstant
    {

        /// <summary>
        /// Static readonly fields initialise in textual order, so each combined path must stay
        /// below the fields it uses. If one were moved above its base, it would pass null to
        /// Path.Combine, which throws and fails the whole type's initialisation.
        /// </summary>
        public static readonly string MY_DOCUMENTS = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public static readonly string APPDATA_ROAMING = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public static readonly string APPDATA_LOCAL = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static readonly string COMMON_APPDATA = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// The system fonts folder; USER_FONT_PATH below is a separate folder under local
        /// application data.
        /// </summary>
        public static readonly string SYSTEM_FONTS = Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

        /// <summary>
        /// Example: with Documents at &lt;Documents&gt;, TEXT_FILE_PATH below becomes
        /// &lt;Documents&gt;\AIOTv2Files\Text File.
        /// </summary>
        public static readonly string DEFAULT_FILE_PATH = Path.Combine(MY_DOCUMENTS, @"AIOTv2Files");
        public static readonly string SATO_COMMON_PATH = Path.Combine(COMMON_APPDATA, @"SATO");
        public static readonly string APPDATA_ROAMING_DB = Path.Combine(APPDATA_ROAMING, @"AIOTv2DB");
        public static readonly string SATO_COMMON_PATH_DB = Path.Combine(SATO_COMMON_PATH, @"AIOTv2DB");

        public static readonly string TEXT_FILE_PATH = Path.Combine(DEFAULT_FILE_PATH, "Text File");
        public static readonly string IMAGE_FILE_PATH = Path.Combine(DEFAULT_FILE_PATH, "Image File");
        public static readonly string CSV_FILE_PATH = Path.Combine(DEFAULT_FILE_PATH, "CSV File");
        public static readonly string LOG_FILE_PATH = Path.Combine(DEFAULT_FILE_PATH, "AIOTv2Log");
        public static readonly string CLONE_CONFIG_PATH = Path.Combine(DEFAULT_FILE_PATH, "Clone Config");
        public static readonly string NFC_CONFIG_PATH = Path.Combine(DEFAULT_FILE_PATH, "NFC Printer Config");
        public static readonly string PRINTER_CONFIG_PATH = Path.Combine(DEFAULT_FILE_PATH, "Printer Config");
        public static readonly string PRINTER_LOG_PATH = Path.Combine(DEFAULT_FILE_PATH, "Printer Log");
        public static readonly string FIRMWARE_PATH = Path.Combine(DEFAULT_FILE_PATH, "Firmware");
        public static readonly string GRAPHIC_PROFILE_PATH = Path.Combine(DEFAULT_FILE_PATH, "Graphic Profiles");
        public static readonly string FONT_PROFILE_PATH = Path.Combine(DEFAULT_FILE_PATH, "Font Profiles");
        public static readonly string FONT_LOGO_MASTERLIST_PATH = Path.Combine(DEFAULT_FILE_PATH, "FontLogo Master List");
        /// <summary>
        /// Nested inside IMAGE_FILE_PATH, so it sits two levels under DEFAULT_FILE_PATH.
        /// </summary>
        public static readonly string FONT_PROFILE_PREVIEW_PATH = Path.Combine(IMAGE_FILE_PATH, "FontProfilePreviewImage");
        public static readonly string AIOTV2_UPDATER_PATH = Path.Combine(SATO_COMMON_PATH, "SATO All-In-One Tool V2");
        public static readonly string TEMP_PATH = Path.Combine(SATO_COMMON_PATH, "AIOTv2Temp");
        /// <summary>
        /// Nested inside TEMP_PATH, which is itself under the common application data folder rather
        /// than Documents.
        /// </summary>
        public static readonly string IMAGES_TEMP_PATH = Path.Combine(TEMP_PATH, "ImageTempFiles");
        public static readonly string USER_FONT_PATH = Path.Combine(APPDATA_LOCAL, "Microsoft", "Windows", "Fonts");
        /// <summary>
        /// Points at a file in the same folder as SATO_COMMON_PATH_DB, but it is built separately
        /// from SATO_COMMON_PATH, so renaming that folder in one field does not change the other.
        /// </summary>
        public static readonly string ISFIRSTLAUNCH_PATH = Path.Combine(SATO_COMMON_PATH, "AIOTv2DB", "isFirstLaunch.txt");
        public static readonly string SAVEAPPLY_TEMP_FILE_PATH = Path.Combine(TEMP_PATH, "SaveAndApplyTemp.xml");
    }
}
