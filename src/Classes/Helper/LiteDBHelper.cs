/*
 * Opens the application's LiteDB files once, in the static constructor, and exposes their
 * collections as static fields that the rest of the program reads and writes directly. Four files
 * are opened at startup: a printer file and an app-logging file under the roaming folder, and a
 * config file and an audit-trail file under the common path, both with the configured password.
 * The Printer and PrinterDirectory collections are resolved on each access through a second
 * printer-file instance, whose location follows the useSharedPrinterDB preference stored in the
 * roaming file. Audit-trail inserts go through SafeInsertPrinterAuthEvent, which trims and
 * rebuilds that file once it passes 10 MB, and Shutdown disposes the instances.
 */
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using LiteDB;
using System.IO;

namespace AIOTV2.Classes.Helper
{
    public class LiteDBHelper
    {
        /// <summary>
        /// Selects which file InitializeDatabaseConnection opens or reopens; each value maps to one
        /// LiteDatabase field and the collection fields bound to it.
        /// </summary>
        public enum DatabaseType
        {
            Printer,
            Config,
            AppLogging,
            AuditTrail
        }

        /// <summary>
        /// These fields are rebound whenever their file is reopened, so callers should read the
        /// field each time rather than keep an earlier reference to a collection of a disposed
        /// instance.
        /// </summary>
        public static ILiteCollection<AppLoggingConsent> AppLoggingConsentCollection;
        public static ILiteCollection<AppPreferences> AppPreferencesCollection;
        public static ILiteCollection<OfflineCheck> OfflineCheckCollection;
        public static ILiteCollection<SkipUpdateVersion> SkipUpdateVersionCollection;
        public static ILiteCollection<UserLocal> UserLocalCollection;
        public static ILiteCollection<FirmwareMD5> FirmwareMD5Collection;
        public static ILiteCollection<EasyRFIDConfigData> EasyRFIDConfigDataCollection;
        public static ILiteCollection<EasyRFIDRegionData> EasyRFIDRegionDataCollection;
        public static ILiteCollection<EasyRFIDRegionDependencies> EasyRFIDRegionDependenciesCollection;
        public static ILiteCollection<ExportPrinterLog> ExportPrinterLogCollection;
        public static ILiteCollection<MediaProfile> MediaProfileCollection;
        public static ILiteCollection<PrinterConfig> PrinterConfigCollection;
        public static ILiteCollection<PrinterSeries> PrinterSeriesCollection;
        public static ILiteCollection<UACFunctionList> UACFunctionListCollection;
        public static ILiteCollection<SaveAndApplyOLD> SaveAndApplyOLDCollection;
        public static ILiteCollection<SaveAndApplyRule> SaveAndApplyRuleCollection;
        public static ILiteCollection<SaveAndApplyConversion> SaveAndApplyConversionCollection;
        public static ILiteCollection<AppLoggingGeneral> AppLoggingGeneralCollection;
        public static ILiteCollection<AppLoggingFileDownload> AppLoggingFileDownloadCollection;
        public static ILiteCollection<AppLoggingEasyRFID> AppLoggingEasyRFIDCollection;
        public static ILiteCollection<AppLoggingDownloadFirmwareLibrary> AppLoggingDownloadFirmwareLibraryCollection;
        public static ILiteCollection<PrinterAuthEvents> PrinterAuthEventsCollection;

        public static string PrinterDBConn_string;
        public static string ConfigDBConn_string;
        public static string AppLoggingDBConn_string;
        /// <summary>
        /// RunAuditTrailHousekeeping takes the file path from the first ';' segment of
        /// AuditTrailDBConn_string, so Filename must stay the first option.
        /// </summary>
        public static string AuditTrailDBConn_string;

        /// <summary>
        /// _printerDB is the startup instance of the roaming printer file; _printerDynamicDB is
        /// opened by GetPrinterDatabaseSource and may point at either the roaming or the
        /// common-path printer file.
        /// </summary>
        private static LiteDatabase _printerDB;
        private static LiteDatabase _printerDynamicDB;
        private static LiteDatabase _appLoggingDB;
        private static LiteDatabase _configDB;
        private static LiteDatabase _auditTrailDB;

        /// <summary>
        /// Each get goes through GetPrinterDatabaseSource, which reads AppPreferences first, so
        /// every access costs a preference read and can land in a different file once the
        /// preference changes.
        /// </summary>
        public static ILiteCollection<Printer> PrinterCollection
        {
            get
            {
                var dynamicDb = GetPrinterDatabaseSource();
                return dynamicDb.GetCollection<Printer>("Printer");
            }
        }

        public static ILiteCollection<PrinterDirectory> PrinterDirectoryCollection
        {
            get
            {
                var dynamicDb = GetPrinterDatabaseSource();
                return dynamicDb.GetCollection<PrinterDirectory>("PrinterDirectory");
            }
        }

        /// <summary>
        /// The path _printerDynamicDB was opened with; null until the first
        /// GetPrinterDatabaseSource call.
        /// </summary>
        private static string _currentPrinterDbPath = null;

        /// <summary>
        /// Runs on first use of any member; if opening any file throws here, every later use of the
        /// type throws TypeInitializationException for the rest of the process.
        /// </summary>
        static LiteDBHelper()
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;

            // Shared connections, as LiteDB 4 opened files by default: the roaming printer file is
            // also opened by GetPrinterDatabaseSource.
            PrinterDBConn_string = "Filename=" + Path.Combine(FilePathConstant.APPDATA_ROAMING_DB, "AIOTV2Printer.db") + ";Connection=shared";

            // No Connection option, so this file is opened in LiteDB's default direct mode, unlike
            // the printer file.
            AppLoggingDBConn_string = "Filename=" + Path.Combine(FilePathConstant.APPDATA_ROAMING_DB, "AIOTV2AppLogging.db");
            AuditTrailDBConn_string = "Filename=" + Path.Combine(FilePathConstant.SATO_COMMON_PATH_DB, "AIOTV2AuditTrail.db") + ";Password=" + appSettings.AIOTV2ConfigPassword;
            // The config file and the audit-trail file use the same password setting,
            // AIOTV2ConfigPassword.
            ConfigDBConn_string = GetConfigDatabaseSource(appSettings);

            // Printer must be opened before any PrinterCollection access, because choosing the
            // dynamic printer file reads AppPreferencesCollection, which is bound in that case.
            InitializeDatabaseConnection(DatabaseType.Printer);
            InitializeDatabaseConnection(DatabaseType.Config);
            InitializeDatabaseConnection(DatabaseType.AppLogging);
            InitializeDatabaseConnection(DatabaseType.AuditTrail);
        }

        /// <summary>
        /// Disposes the current instance for the given type if there is one, opens a new one from
        /// the matching connection string and rebinds that file's collection fields, so calling it
        /// again reopens the file.
        /// </summary>
        private static void InitializeDatabaseConnection(DatabaseType type)
        {
            switch (type)
            {
                case DatabaseType.AuditTrail:
                    // The old instance is disposed first so that the file is released before it is
                    // opened again.
                    _auditTrailDB?.Dispose();
                    _auditTrailDB = new LiteDatabase(AuditTrailDBConn_string);
                    PrinterAuthEventsCollection = _auditTrailDB.GetCollection<PrinterAuthEvents>("PrinterAuthEvents");
                    break;

                case DatabaseType.AppLogging:
                    _appLoggingDB?.Dispose();
                    _appLoggingDB = new LiteDatabase(AppLoggingDBConn_string);
                    AppLoggingGeneralCollection = _appLoggingDB.GetCollection<AppLoggingGeneral>("AppLoggingGeneral");
                    AppLoggingFileDownloadCollection = _appLoggingDB.GetCollection<AppLoggingFileDownload>("AppLoggingFileDownload");
                    AppLoggingEasyRFIDCollection = _appLoggingDB.GetCollection<AppLoggingEasyRFID>("AppLoggingEasyRFID");
                    AppLoggingDownloadFirmwareLibraryCollection = _appLoggingDB.GetCollection<AppLoggingDownloadFirmwareLibrary>("AppLoggingDownloadFirmwareLibrary");
                    break;

                case DatabaseType.Printer:
                    _printerDB?.Dispose();
                    _printerDB = new LiteDatabase(PrinterDBConn_string);
                    // Preferences, logging consent and the stored user tokens always live in the
                    // roaming printer file, whatever the shared-DB preference says.
                    AppLoggingConsentCollection = _printerDB.GetCollection<AppLoggingConsent>("AppLoggingConsent");
                    AppPreferencesCollection = _printerDB.GetCollection<AppPreferences>("AppPreferences");
                    OfflineCheckCollection = _printerDB.GetCollection<OfflineCheck>("OfflineCheck");
                    SkipUpdateVersionCollection = _printerDB.GetCollection<SkipUpdateVersion>("SkipUpdateVersion");
                    UserLocalCollection = _printerDB.GetCollection<UserLocal>("UserLocal");
                    FirmwareMD5Collection = _printerDB.GetCollection<FirmwareMD5>("FirmwareMD5");
                    break;

                case DatabaseType.Config:
                    _configDB?.Dispose();
                    _configDB = new LiteDatabase(ConfigDBConn_string);
                    // Some collection names differ from their type names (EasyRFIDConfig,
                    // EasyRFIDRegion); stored data follows these strings, not the type names.
                    EasyRFIDConfigDataCollection = _configDB.GetCollection<EasyRFIDConfigData>("EasyRFIDConfig");
                    EasyRFIDRegionDataCollection = _configDB.GetCollection<EasyRFIDRegionData>("EasyRFIDRegion");
                    EasyRFIDRegionDependenciesCollection = _configDB.GetCollection<EasyRFIDRegionDependencies>("EasyRFIDRegionDependencies");
                    ExportPrinterLogCollection = _configDB.GetCollection<ExportPrinterLog>("ExportPrinterLog");
                    MediaProfileCollection = _configDB.GetCollection<MediaProfile>("MediaProfile");
                    PrinterConfigCollection = _configDB.GetCollection<PrinterConfig>("PrinterConfig");
                    PrinterSeriesCollection = _configDB.GetCollection<PrinterSeries>("PrinterSeries");
                    UACFunctionListCollection = _configDB.GetCollection<UACFunctionList>("UACFunctionList");
                    SaveAndApplyOLDCollection = _configDB.GetCollection<SaveAndApplyOLD>("SaveAndApplyOLD");
                    SaveAndApplyRuleCollection = _configDB.GetCollection<SaveAndApplyRule>("SaveAndApplyRule");
                    SaveAndApplyConversionCollection = _configDB.GetCollection<SaveAndApplyConversion>("SaveAndApplyConversion");
                    break;
            }
        }

        private static bool UseSharedPrinterDb()
        {
            // Check if using shared/printer DB
            var pref = AppPreferencesCollection.FindAll().FirstOrDefault();
            // With no AppPreferences document the result is false, meaning the roaming file. Only
            // pref itself is null-checked, so a stored document must have appPreference and
            // generalSettings set.
            return pref?.appPreference.generalSettings.useSharedPrinterDB ?? false;
        }

        /// <summary>
        /// Returns a full connection string, not a path, with the password taken from
        /// AIOTV2ConfigPassword.
        /// </summary>
        private static string GetConfigDatabaseSource(AppSettings appSettings)
        {
            string path_prefix = FilePathConstant.SATO_COMMON_PATH_DB;
            string filePath = Path.Combine(path_prefix, "AIOTV2Config.db");
            return "Filename=" + filePath + ";Password=" + appSettings.AIOTV2ConfigPassword;
        }

        /// <summary>
        /// Chooses between the common-path and the roaming AIOTV2Printer.db on every call. The
        /// instance is a separate one opened from the path alone, not from PrinterDBConn_string,
        /// over a shared connection like that one.
        /// </summary>
        private static LiteDatabase GetPrinterDatabaseSource()
        {
            // Evaluated on every call so a changed preference takes effect on the next Printer or
            // PrinterDirectory access. Turning it on moves from the roaming file to the
            // common-path file and disposes the roaming instance.
            bool useShared = UseSharedPrinterDb();

            string dbPath = useShared
                ? Path.Combine(FilePathConstant.SATO_COMMON_PATH_DB, "AIOTV2Printer.db")
                : Path.Combine(FilePathConstant.APPDATA_ROAMING_DB, "AIOTV2Printer.db");

            // Already open with correct path — reuse it
            if (_printerDynamicDB != null && _currentPrinterDbPath == dbPath)
            {
                // Same path as last time: the open instance is reused instead of being reopened.
                return _printerDynamicDB;
            }

            // First time or path changed — dispose old instance if needed
            _printerDynamicDB?.Dispose();
            // Shared mode opens and closes the file for each operation, which lets this instance
            // and _printerDB both use the roaming file at once.
            _printerDynamicDB = new LiteDatabase("Filename=" + dbPath + ";Connection=shared");
            _currentPrinterDbPath = dbPath;
            return _printerDynamicDB;
        }

        /// <summary>
        /// Errors during disposal are logged, not rethrown, and any disposals after the failing one
        /// are skipped. The fields still hold the disposed instances afterward.
        /// </summary>
        public static void Shutdown()
        {
            try
            {
                _printerDB?.Dispose();
                _printerDynamicDB?.Dispose();
                _configDB?.Dispose();
                _appLoggingDB?.Dispose();
                _auditTrailDB?.Dispose();
            }
            catch(Exception ex)
            {
                LoggingUtil.Log("Error", "Failed to dispose LiteDB instances: " + ex.Message, "LiteDBHelper: Shutdown");
            }
        }

        #region AuditTrailDB Section

        /// <summary>
        /// Time of the last successful housekeeping per task name, in local time. It is empty at
        /// startup, so the first insert after launch always checks the file size.
        /// </summary>
        private static readonly Dictionary<string, DateTime> _lastRunMap = new();
        private static readonly object _lock = new();
        /// <summary>
        /// _lock serializes the housekeeping check; _dbConnectionLock keeps inserts from running
        /// while the audit-trail file is reopened.
        /// </summary>
        private static readonly object _dbConnectionLock = new();
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes; the L suffix keeps the product in 64-bit
        /// arithmetic.
        /// </summary>
        private const long MAX_DB_SIZE_BYTES = 10L * 1024 * 1024; // 10 MB

        /// <summary>
        /// Housekeeping runs at most once per runInterval, 24 hours by default, and a run is
        /// recorded only when it actually trimmed. A 5 MB file returns false, so lastRun stays at
        /// its old value and the size is checked again on the very next insert.
        /// </summary>
        public static void SafeInsertPrinterAuthEvent(PrinterAuthEvents authEvent, TimeSpan? retention = null, TimeSpan? runInterval = null)
        {
            TimeSpan actualRetention = retention ?? TimeSpan.FromDays(30);
            TimeSpan actualInterval = runInterval ?? TimeSpan.FromHours(24);
            string taskName = "AuditTrail_Housekeeping";

            lock (_lock)
            {
                if (!_lastRunMap.TryGetValue(taskName, out DateTime lastRun))
                    lastRun = DateTime.MinValue;

                // DateTime.Now is local time, so a clock change can shorten or stretch the
                // interval.
                if ((DateTime.Now - lastRun) >= actualInterval)
                {
                    if (RunAuditTrailHousekeeping(actualRetention))
                        _lastRunMap[taskName] = DateTime.Now;
                }
            }

            lock (_dbConnectionLock)
            {
                // The insert follows housekeeping, so a reopen triggered above has already
                // replaced PrinterAuthEventsCollection by the time it is used.
                PrinterAuthEventsCollection.Insert(authEvent);
            }
        }

        /// <summary>
        /// Trims only when the file is over 10 MB. Returns true after a successful delete, rebuild
        /// and reopen, and false when the file is under the limit, missing, or on any error,
        /// leaving the next insert to try again.
        /// </summary>
        private static bool RunAuditTrailHousekeeping(TimeSpan retention)
        {
            // For example, "Filename=<dir>\AIOTV2AuditTrail.db;Password=..." gives
            // "<dir>\AIOTV2AuditTrail.db"; a path containing ';' would be cut short.
            string filePath = AuditTrailDBConn_string.Split(';')[0].Replace("Filename=", "");
            var fileInfo = new FileInfo(filePath);

            if (fileInfo.Exists && fileInfo.Length > MAX_DB_SIZE_BYTES)
            {
                try
                {
                    // Records with CreatedDateTime before now minus retention are removed; with
                    // the 30-day default, anything older than 30 days goes and newer records stay
                    // even if the file is still large.
                    DateTime cutoffDate = DateTime.Now.Subtract(retention);

                    PrinterAuthEventsCollection.DeleteMany(Query.LT("CreatedDateTime", cutoffDate));
                    // Rebuild rewrites the file so the space freed by the delete is released.
                    // Without it the file would stay over the size limit.
                    _auditTrailDB.Rebuild();

                    lock (_dbConnectionLock)
                    {
                        // Reopens the audit-trail file and rebinds PrinterAuthEventsCollection to
                        // the new instance after the rebuild.
                        InitializeDatabaseConnection(LiteDBHelper.DatabaseType.AuditTrail);
                    }

                    LoggingUtil.Log("Info", "AuditTrail Housekeeping completed successfully.", "Housekeeping");
                    return true;
                }
                catch (Exception ex)
                {
                    LoggingUtil.Log("Error", "AuditTrail Housekeeping failed: " + ex.Message, "Housekeeping");
                    return false;
                }
            }
            // A file under the limit counts as not run, so the caller leaves the timestamp
            // unchanged.
            return false;
        }
        #endregion AuditTrailDB Section
    }
}
