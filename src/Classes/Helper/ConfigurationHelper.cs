/*
 * Loads the appSettings section into a static AppSettings at startup, after filling the version
 * placeholder in the API URL and decrypting the stored credentials.
 */
using AIOTV2.Classes.Constants;
using AIOTV2.Models;
using Microsoft.Extensions.Configuration;

namespace AIOTV2.Classes.Helper
{
    public static class ConfigurationHelper
    {
        public static AppSettings AppSettings { get; private set; }

        public static void Initialize(IConfiguration Configuration)
        {
            // The AES key is set first because every Decrypt call in InitializeAppSettings depends
            // on it.
            AESCryptography.KeyValue = Configuration["appSettings:AESKey"];
            var appSettings = Configuration.GetSection("appSettings").Get<AppSettings>();
            appSettings = InitializeAppSettings(appSettings);

            AppSettings = appSettings;
        }

        private static AppSettings InitializeAppSettings(AppSettings appSettings)
        {
            // Every "{AppVersion}" in the URL is replaced by AppVersion; a URL without the
            // placeholder is unchanged.
            appSettings.DBWebAPIURL = appSettings.DBWebAPIURL.Replace("{AppVersion}", appSettings.AppVersion);
            appSettings.CompanyID = AESCryptography.Decrypt(appSettings.CompanyID);
            appSettings.LoginID = AESCryptography.Decrypt(appSettings.LoginID);
            appSettings.Password = AESCryptography.Decrypt(appSettings.Password);
            appSettings.AIOTV2ConfigPassword = AESCryptography.Decrypt(appSettings.AIOTV2ConfigPassword);
            return appSettings;
        }
    }
}
