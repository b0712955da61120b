/*
 * Process-wide singleton holding the startup state that CommonBiz.GetCommonInfo fills. AppSettings
 * starts as an empty object, so it is never null before startup runs, though its numbers read as
 * zero until then.
 */
using Microsoft.AspNetCore.SignalR;


namespace AIOTV2.Models
{
    public class CommonInfo
    {
        public static CommonInfo GetInstance()
        {
            return instance;
        }

        public UserLocal UserLocal { get; set; }
        public AppPreference AppPreference { get; set; }
        public AppSettings AppSettings { get; set; } = new AppSettings();
        public bool IsOnline { get; set; }
        public string UserType { get; set; }
        public bool ShowAppLoggingConsent { get; set; }
        public bool IsFirstLaunch { get; set; }

        public string OsVersion { get; set; }
        private static readonly CommonInfo instance = new CommonInfo();
    }
}
