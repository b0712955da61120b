/*
 * Loads and maintains the single preferences record in the LiteDB AppPreferences collection.
 * GetAppPreferenceList is the entry point: it seeds a default record when the collection is empty
 * or runs the first-launch update on an existing one, then reads the collection again. The
 * first-launch path depends on CommonInfo.IsFirstLaunch being set beforehand, which
 * CommonBiz.GetCommonInfo does before it asks for preferences. UpdateAppPreferences replaces the
 * stored preference wholesale and stamps it, and the language and country helpers supply the
 * defaults that both paths use.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using AIOTV2.Classes.Helper;
using AIOTV2.Controllers;
using LiteDB;
using AIOTV2.Classes;

namespace AIOTV2.Models
{
    public class AppPreferenceBiz
    {
        // Single shared instance
        private static readonly AppPreferenceBiz instance = new AppPreferenceBiz();

        // Static method to get the instance of the class
        public static AppPreferenceBiz GetInstance()
        {
            return instance;
        }

        public List<AppPreferences> GetAppPreferenceList()
        {
            List<AppPreferences> dataResponse = LiteDBHelper.AppPreferencesCollection.FindAll().ToList();

            if (dataResponse.Count == 0)
            {
                InsertDefaultPreferences();
            }
            else
            {
                UpdateDefaultAppPreferences();
            }

            // Reads again so the returned list reflects the record that the insert or update above
            // just wrote.
            dataResponse = LiteDBHelper.AppPreferencesCollection.FindAll().ToList();

            return dataResponse;
        }

        /// <summary>
        /// Seeds the collection with one record; updatedDateTime stays null, so the country keeps
        /// tracking the machine location until the user saves.
        /// </summary>
        private void InsertDefaultPreferences()
        {
            AppPreferences newPref = new AppPreferences();

            AppPreference defaultAppPref = new AppPreference();

            GeneralSettings generalSettings = new GeneralSettings
            {
                language = GetUserLanguagePreference(),
                country = DefaultUserCountry(),

                eventDetailLogs = true,
                appLoggings = false,
                useSharedPrinterDB = false
            };

            // The chatbot starts visible only when the machine's location code is in
            // ChatbotVisibleCountries; a code missing from that list gives false.
            if (ChatbotVisibleCountries.IsCountryVisible(DefaultUserCountry()))
            {
                generalSettings.showSATOChatbot = true;
            }
            else
            {
                generalSettings.showSATOChatbot = false;
            }

            
            defaultAppPref.generalSettings = generalSettings;
            newPref.appPreference = defaultAppPref;
            LiteDBHelper.AppPreferencesCollection.Insert(newPref);
        }

        /// <summary>
        /// Runs only on a first launch and only touches the first stored record: it forces detailed
        /// event logs on, resets the language from the OS, recomputes the chatbot switch, saves,
        /// and clears skipped app versions.
        /// </summary>
        private void UpdateDefaultAppPreferences()
        {
            List<AppPreferences> dataResponse = LiteDBHelper.AppPreferencesCollection.FindAll().ToList();
            AppPreferences data = dataResponse.First();

            if (CommonInfo.GetInstance().IsFirstLaunch)
            {
                data.appPreference.generalSettings.eventDetailLogs = true;
                data.appPreference.generalSettings.language = GetUserLanguagePreference();

                // Opens the database again as untyped BsonDocuments because showFeedback has no
                // property on GeneralSettings and cannot be seen through the typed collection.
                using (LiteDatabase db = new LiteDatabase(LiteDBHelper.PrinterDBConn_string))
                {
                    var col = db.GetCollection<BsonDocument>("AppPreferences");
                    var documents = col.FindAll().ToList();
                    foreach (var document in documents)
                    {
                        if (document.ContainsKey("appPreference") && document["appPreference"].IsDocument)
                        {
                            var appPreferenceDocument = document["appPreference"].AsDocument;
                            if (appPreferenceDocument.ContainsKey("generalSettings") && appPreferenceDocument["generalSettings"].IsDocument)
                            {
                                var generalSettingsDocument = appPreferenceDocument["generalSettings"].AsDocument;
                                // When a stored record still has the showFeedback key, the chatbot
                                // switch is recomputed from the saved country instead of being
                                // kept.
                                if (generalSettingsDocument.ContainsKey("showFeedback"))
                                {
                                    //Migration code from showFeedback to showSATOchatbot, Update ShowSATOChatbot
                                    string country = data.appPreference.generalSettings.country;
                                    if (ChatbotVisibleCountries.IsCountryVisible(country))
                                    {
                                        data.appPreference.generalSettings.showSATOChatbot = true;
                                    }
                                    else
                                    {
                                        data.appPreference.generalSettings.showSATOChatbot = false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Turns the language value Eng into the en code that GetUserLanguagePreference
                // uses.
                if (data.appPreference.generalSettings.language == "Eng")
                {
                    data.appPreference.generalSettings.language = "en";
                }
                LiteDBHelper.AppPreferencesCollection.Update(data);

                AppVersionController.DeleteAllSkipVersion();

            }
        }

        /// <summary>
        /// Replaces the whole appPreference of the first record, so callers must pass every
        /// setting, and newPreference.generalSettings must be non-null or the stamp below throws.
        /// With no stored record nothing is written and no error is raised.
        /// </summary>
        public void UpdateAppPreferences(AppPreference newPreference)
        {
            var existingPreference = LiteDBHelper.AppPreferencesCollection.FindAll().FirstOrDefault();
            if (existingPreference != null)
            {
                existingPreference.appPreference = newPreference;
                // This timestamp stops CommonBiz.GetAppPreference from overwriting the country
                // with the machine location on later loads.
                existingPreference.appPreference.generalSettings.updatedDateTime = DateTime.Now;
                bool updateResult = LiteDBHelper.AppPreferencesCollection.Update(existingPreference);
                if (!updateResult)
                {
                    throw new Exception("Failed to update AppPreferences");
                }
            }
        }

        /// <summary>
        /// Maps the OS language name to a short code by substring match: a name containing Chinese
        /// gives ch, one containing Japanese gives jap, and anything else gives en. Chinese is
        /// tested first.
        /// </summary>
        public string GetUserLanguagePreference()
        {
            string defaultLanguage = "en"; //Default Language preference

            string currentLanguage = AIOTV2.Classes.RegionAndLanguageHelper.GetUserLanguage();

            if (currentLanguage.Contains("Chinese"))
            {
                defaultLanguage = "ch";
            }
            else if (currentLanguage.Contains("Japanese"))
            {
                defaultLanguage = "jap";
            }
            return defaultLanguage;
        }

        public string DefaultUserCountry()
        {
            return AIOTV2.Classes.RegionAndLanguageHelper.GetMachineCurrentLocationAbbr();
        }

        
    }
}
