/*
 * Holds the app's configuration values in one plain object that CommonBiz.GetCommonInfo stores on
 * the CommonInfo singleton, where the rest of the code reads it. Within the code shown, only
 * PingURL and the two logging-consent limits are read; the other fields are endpoints,
 * identifiers, credentials and OAuth settings.
 */
namespace AIOTV2.Models
{
    public class AppSettings
    {
        public string AppVersion { get; set; }
        public string AppDisplayVersion { get; set; }

        public int MaxOfflineDays { get; set; }
        /// <summary>
        /// Days after the latest consent record before the logging consent prompt may show again; a
        /// record dated after today also lets it show.
        /// </summary>
        public int MaxAppLoggingConsentDays { get; set; }
        /// <summary>
        /// Once this many declined consent records exist, the prompt stops appearing.
        /// </summary>
        public int MaxAppLoggingConsentDecline { get; set; }
        public string NewFeaturesURL { get; set; }
        public string RevHistoryURL { get; set; }
        public string SATOPrivacyURL { get; set; }
        public string SATOPrivacyURL_JA { get; set; }
        public string GoogleOAuthClientID { get; set; }
        public string MicrosoftOAuthClientID { get; set; }
        /// <summary>
        /// Opened once per GetCommonInfo call; any failure to open it marks the app offline.
        /// </summary>
        public string PingURL { get; set; }
        public string DBWebAPIURL { get; set; }

        public string APIURL { get; set; }
        public string APIVersion { get; set; }
        public string CompanyID { get; set; }
        public string LoginID { get; set; }
        public string Password { get; set; }
        public string AIOTV2ConfigPassword { get; set; }
        public string ContentType { get; set; }
        public string DeviceName { get; set; }
        public string OS { get; set; }
        public string OSVersion { get; set; }
        public string DeviceSN { get; set; }
        public string Apps { get; set; }
        public string Software { get; set; }
        public string AltMachine { get; set; }
        public string ZendeskSubdomain { get; set; }
        public string ZendeskAPIToken { get; set; }
        public string DalvaFenAuthDomain { get; set; }
        public string DalvaFenAuthVer { get; set; }
        public string DalvaFenAuthClientID { get; set; }
        public string DalvaFenAuthLoginRedirectBaseURL { get; set; }
        public string DalvaFenAuthLogin { get; set; }
        public string DalvaFenAuthLogout { get; set; }
        public string DalvaFenAuthCallbackUrl { get; set; }
        public string DalvaFenAuthSuccessUrl { get; set; }
        public string DalvaFenAuthFailureUrl { get; set; }
        public string DalvaFenAuthInvalidUrl { get; set; }
    }
}
