/*
 * Writes application log entries through log4net into a folder under the user's Documents. When
 * logging itself fails it falls back to the Windows event log. Other code calls EventLogging,
 * which forwards to Log only while IsAppDebugLogEnabled is set. Log loads the log4net
 * configuration on every call, and "Error" entries get a device-info line from
 * GetDeviceInfoForLogging. MaskPathForLog rewrites paths before callers log them.
 */
using log4net;
using log4net.Repository;
using AIOTV2.Classes.Helper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace AIOTV2.Classes.Utils
{
    public class LoggingUtil
    {
        /// <summary>
        /// Shared by every caller; while false, EventLogging writes nothing at all.
        /// </summary>
        public static bool IsAppDebugLogEnabled = false;
        /// <summary>
        /// Set after the first failure and never reset, so at most one event-log entry is written
        /// per process.
        /// </summary>
        public static bool HasThrownLogException = false;

        /// <summary>
        /// Writes one entry to the log file.
        /// </summary>
        /// <param name="msgKey">The entry's kind, such as "Error".</param>
        public static void Log(string msgKey, string msgValue, string function)
        {
            try
            {
                var AIOTLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "AIOTv2Files", @"AIOTv2Log");

                if (!Directory.Exists(AIOTLogFilePath))
                    Directory.CreateDirectory(AIOTLogFilePath);

                // The log file name is published as a global property before the configuration is
                // loaded, and both happen again on every call.
                log4net.GlobalContext.Properties["LogFileName"] = Path.Combine(AIOTLogFilePath, @"AIOTv2_Log");
                ILoggerRepository loggerRepository = LogManager.GetRepository(Assembly.GetEntryAssembly());
                log4net.Config.XmlConfigurator.Configure(loggerRepository, new FileInfo("log4net.config"));

                ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

                Dictionary<string, object> logObj = new Dictionary<string, object>();
                logObj.Add(msgKey, msgValue);

                // An error entry first writes device info at Info level, then the message at Debug
                // level. Gathering device info includes the internet probe, so error logging waits
                // on a network request.
                if (msgKey == "Error")
                {
                    log.Info(LoggingUtil.GetDeviceInfoForLogging());
                    log.Debug($"{function}: {CommonUtil.JsonObjToString(logObj)}");
                }
                else
                {
                    log.Info($"{function}: {CommonUtil.JsonObjToString(logObj)}");
                }
            }
            catch(Exception ex)
            {
                if(HasThrownLogException == true)
                {
                    return;
                }
                EventLog.WriteEntry("Contoso All in One Tool V2",
                    ex.Message + Environment.NewLine + ex.StackTrace, EventLogEntryType.Warning);
                HasThrownLogException = true;
            }
        }

        public static void EventLogging(string msgKey, string msgValue, string function)
        {
            if (IsAppDebugLogEnabled)
            {
                Log(msgKey, msgValue, function);
            }
        }

        /// <summary>
        /// Replaces sensitive path segments (user profile, documents, app data) with
        /// neutral tokens so full paths are not written to logs.
        /// </summary>
        public static string MaskPathForLog(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;

            var userProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // Checks run in this order. When Documents or AppData lie under the user profile, that
            // prefix has already become "[USER]", so the later checks no longer match.
            if (!string.IsNullOrEmpty(userProfile) && path.StartsWith(userProfile, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(userProfile, "[USER]", StringComparison.OrdinalIgnoreCase);
            }

            var docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            if (!string.IsNullOrEmpty(docs) && path.StartsWith(docs, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(docs, "[DOCUMENTS]", StringComparison.OrdinalIgnoreCase);
            }

            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            if (!string.IsNullOrEmpty(appData) && path.StartsWith(appData, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace(appData, "[APPDATA]", StringComparison.OrdinalIgnoreCase);
            }

            var sensitiveTokens = new[] { "secret", "private", "confidential" };
            foreach (var token in sensitiveTokens)
            {
                // Tokens are replaced anywhere in the path, ignoring case: "C:\Private\a.txt"
                // becomes "C:\***\a.txt".
                path = path.Replace(token, "***", StringComparison.OrdinalIgnoreCase);
            }

            return path;
        }

        public static string GetDeviceInfoForLogging()
        {
            // Stays "" if gathering any of the values throws.
            string retVal = "";

            try
            {
                //distinguish os version
                var osType = Environment.OSVersion.Version.ToString(); //return os version 

                //distinguish os architecture
                var architecType = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";

                //app version
                var appVersion = ConfigurationHelper.AppSettings.AppVersion;

                //internet connection
                var IsInternetAvailable = CommonUtil.IsInternetAvailable();

                retVal = $"CommonController: Device Info: {{ Windows OS ver: {osType}, System Type: {architecType}, appver: {appVersion}, Connect to Internet: {IsInternetAvailable.ToString()}}}";

            }
            catch (Exception e)
            {
                // Not logged as "Error", which would gather the device info again.
                Log("DeviceInfoError", e.ToString(), "DeviceInfo");
            }


            return retVal;

        }

    }


}
