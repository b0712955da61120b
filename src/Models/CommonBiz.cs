/*
 * Builds the app-wide CommonInfo state at startup. GetCommonInfo fills the singleton in a fixed
 * order: first-launch detection, settings, preferences, connectivity, the signed-in user, and a
 * decision on whether to show the logging consent prompt. Several private helpers read
 * CommonInfo.AppSettings back from the same singleton, so settings must be stored before those
 * helpers run, and preference loading reads IsFirstLaunch, so that flag is set first.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using LiteDB;
using System;
using System.IO;
using System.Linq;
using System.Net;
using AIOTV2.Controllers;
using AIOTV2.Classes;

namespace AIOTV2.Models
{
    public class CommonBiz
    {
        private static readonly CommonBiz _commonBizInstance = new CommonBiz();

        public static CommonBiz GetInstance()
        {
            return _commonBizInstance;
        }



        public CommonInfo GetCommonInfo(AppSettings appSettingsObj)
        {
            bool appLoggingFlag = false;
            CommonInfo commonInfo = CommonInfo.GetInstance();
            // These two are set before anything else because GetAppPreference reads the flag, and
            // the connectivity and consent checks read the settings back from this singleton. The
            // marker file is consumed here, so a second call reports false.
            commonInfo.IsFirstLaunch = CheckIsFirstLaunch();
            commonInfo.AppSettings = appSettingsObj;

            commonInfo.AppPreference = GetAppPreference();
            commonInfo.IsOnline = CheckForInternetConnection();
            commonInfo.UserLocal = CommonHelper.GetUserLocalWithUpdatedTokens();
            commonInfo.UserType = GetUserTypeByEmail();
            commonInfo.ShowAppLoggingConsent = false; //default
            commonInfo.OsVersion = System.Environment.OSVersion.Version.ToString();

            if (commonInfo.IsFirstLaunch)
            {
                //Reset AppLoggingConsent Record to latest 5
                DeleteAppLoggingConsentRecord();
            }

            // GetAppPreference returns an AppPreference with null generalSettings when no record
            // exists, so the logging flags keep their defaults in that case.
            if (commonInfo.AppPreference.generalSettings != null)
            {
                appLoggingFlag = commonInfo.AppPreference.generalSettings.appLoggings;
                LoggingUtil.IsAppDebugLogEnabled = commonInfo.AppPreference.generalSettings.eventDetailLogs;
            }

            // The prompt is offered only while app logging is off; turning logging on in
            // preferences suppresses it whatever the consent history.
            if (!appLoggingFlag && CheckAppLoggingConsent())
            {
                commonInfo.ShowAppLoggingConsent = true;
            }

            return commonInfo;
        }

        /// <summary>
        /// A marker file at ISFIRSTLAUNCH_PATH signals a first launch, and deleting it makes the
        /// result true only once per marker. A null path becomes empty, which File.Exists treats as
        /// missing.
        /// </summary>
        private bool CheckIsFirstLaunch()
        {
            var isFirstLaunchPath = Classes.Constants.FilePathConstant.ISFIRSTLAUNCH_PATH ?? "";
            if (File.Exists(isFirstLaunchPath))
            {
                File.Delete(isFirstLaunchPath);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Classifies the current user from the stored email: no user or an empty email gives
        /// GUEST, an email ending in the domain suffix tested below gives SATO_USER, and any other
        /// email gives AUTHENTICATED_USER. The suffix test is case-sensitive.
        /// </summary>
        private string GetUserTypeByEmail()
        {
            string type = "GUEST";
            UserLocal obj = CommonHelper.GetCurrentUserLocal() ?? new UserLocal();

            if (obj != null && !string.IsNullOrEmpty(obj.Email))
            {
                if (obj.Email.EndsWith("printvendor.example"))
                {
                    type = "SATO_USER";
                }
                else
                {
                    type = "AUTHENTICATED_USER";
                }
            }

            return type;
        }

        /// <summary>
        /// True when no consent record exists yet, or when the newest record is old enough and
        /// declines are below the limit. Any exception is logged and treated as false, so startup
        /// continues.
        /// </summary>
        private bool CheckAppLoggingConsent()
        {
            try
            {
                var appLoggingConsentList = LiteDBHelper.AppLoggingConsentCollection.FindAll().ToList();
                var latestRecord = LiteDBHelper.AppLoggingConsentCollection.FindOne(Query.All(Query.Descending)); //To get The first record on AppLoggingConsent, which is the most newly updated record based on datetime

                if (appLoggingConsentList.Count == 0)
                {
                    //Usually will occur on #1st time app is open, call create Method (1st time)
                    return true;

                }

                if (AppConsentDaysDiffIsMax(latestRecord) && !AppConsentDeclineIsMax(appLoggingConsentList))
                {
                    //Call create Method
                    return true;


                }
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.Message, "CheckAppLoggingConsent");
            }

            return false;
        }

        /// <summary>
        /// Counts whole days from the record's timestamp to today's midnight, so a record from
        /// yesterday afternoon counts as 0. With a limit of 30, a record from 30 or more days back
        /// gives true and one from 10 days back gives false. A record dated after today gives a
        /// negative count and true.
        /// </summary>
        private bool AppConsentDaysDiffIsMax(AppLoggingConsent latestConsent)
        {
            DateTime now = DateTime.Now;
            int diffDays = (now.Date - latestConsent.CreatedDateTime).Days;
            if (diffDays >= CommonInfo.GetInstance().AppSettings.MaxAppLoggingConsentDays
                || diffDays < 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts declined records across the whole stored history; with a limit of 3, records
        /// declined, accepted, declined, declined give 3 and so true.
        /// </summary>
        private bool AppConsentDeclineIsMax(System.Collections.Generic.List<AppLoggingConsent> appLoggingConsentList)
        {
            int declineCount = 0;
            for (int i = 0; i < appLoggingConsentList.Count; i++)
            {
                if (!appLoggingConsentList[i].UserConsent)
                {
                    declineCount++;
                }
            }

            if (declineCount >= CommonInfo.GetInstance().AppSettings.MaxAppLoggingConsentDecline)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Online means the PingURL stream could be opened. Nothing is read from it, and any
        /// exception, including a missing or invalid URL, means offline.
        /// </summary>
        private bool CheckForInternetConnection()
        {
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead(CommonInfo.GetInstance().AppSettings.PingURL))
                    return true;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses only the first stored record. While updatedDateTime is null, the country on the
        /// returned object is replaced with the current machine location; the change is not written
        /// back to the database.
        /// </summary>
        public AppPreference GetAppPreference()
        {
            AppPreference appPreference = new AppPreference();
            var appPrefList = AppPreferenceBiz.GetInstance().GetAppPreferenceList();

            if (appPrefList != null && appPrefList.Count > 0)
            {
                foreach (var i in appPrefList)
                {
                    //This is to update the country library if the user has never updated it before
                    if (!i.appPreference.generalSettings.updatedDateTime.HasValue)
                    {
                        i.appPreference.generalSettings.country = AIOTV2.Classes.RegionAndLanguageHelper.GetMachineCurrentLocationAbbr();
                    }
                    appPreference = i.appPreference;

                    break; //in this case, just one record in AppPref
                }
            }
            return appPreference;
        }

        /// <summary>
        /// Runs on first launch and trims consent history to the newest five by deleting from the
        /// oldest upward. With 8 records the counter reaches 3 on the third deletion and stops;
        /// with 5 or fewer nothing is deleted.
        /// </summary>
        private void DeleteAppLoggingConsentRecord()
        {
            {
                var counter = 1;
                var appLoggingConsentList = LiteDBHelper.AppLoggingConsentCollection.FindAll().OrderBy(x => x.CreatedDateTime).ToList();
                if (appLoggingConsentList != null && appLoggingConsentList.Count > 5)
                {
                    foreach (var appLoggingConsent in appLoggingConsentList)
                    {
                        //Delete by one, only keep 5 records
                        LiteDBHelper.AppLoggingConsentCollection.DeleteMany(record => record.Id.Equals(appLoggingConsent.Id));
                        if (counter == appLoggingConsentList.Count - 5)
                            break;
                        counter++;
                    }
                }
            }
        }
    }
}
