/*
 * Looks up the machine's country through Windows geo APIs and maps it to a .NET RegionInfo,
 * returning either its English name or its two-letter ISO code, and also reports the installed UI
 * language. Both location methods run the same native sequence: the user geo ID, then the default
 * locale ID, then the friendly name written into a 100-character buffer.
 */
using AIOTV2.Classes.Utils;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Globalization;

namespace AIOTV2.Classes
{
    public static class RegionAndLanguageHelper
    {
        private enum GeoClass
        {
            Nation = 16,
            Region = 14
        }

        private const int GEO_FRIENDLYNAME = 4;

        [DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetUserGeoID(GeoClass geoClass);

        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll")]
        private static extern int GetGeoInfo(int geoid, int geoType, StringBuilder lpGeoData, int cchData, int langid);

        public static string GetMachineCurrentLocation()
        {
            // Get the user ID
            int geoId = GetUserGeoID(GeoClass.Nation);
            // Get the default locale
            int lcid = GetUserDefaultLCID();
            // Create a holder for the output
            StringBuilder sb = new StringBuilder(100);
            // Retrieve the info
            GetGeoInfo(geoId, GEO_FRIENDLYNAME, sb, sb.Capacity, lcid);

            // The friendly name is trimmed and lowercased before it is handed to RegionInfo as its
            // name argument.
            string friendlyCountryName = sb.ToString().Trim().ToLower();
            string countryCode = "";
            // If RegionInfo rejects the name it throws, and the exception is logged while an empty
            // string is returned instead.
            try
            {
                countryCode = new RegionInfo(friendlyCountryName).EnglishName;
            }
            catch(Exception exp)
            {
                Classes.Utils.LoggingUtil.Log("Error", exp.ToString(), nameof(GetMachineCurrentLocation));
            }
            return countryCode;
        }

        public static string GetMachineCurrentLocationAbbr()
        {
            // Get the user ID
            int geoId = GetUserGeoID(GeoClass.Nation);
            // Get the default locale
            int lcid = GetUserDefaultLCID();
            // Create a holder for the output
            StringBuilder sb = new StringBuilder(100);
            // Retrieve the info
            GetGeoInfo(geoId, GEO_FRIENDLYNAME, sb, sb.Capacity, lcid);

            string friendlyCountryName = sb.ToString().Trim().ToLower();
            string countryCode = "";
            try
            {
                // Uses the same lookup as GetMachineCurrentLocation but yields the two-letter ISO
                // region code instead of the English name.
                countryCode = new RegionInfo(friendlyCountryName).TwoLetterISORegionName;
            }
            catch (Exception exp)
            {
                Classes.Utils.LoggingUtil.Log("Error", exp.ToString(), nameof(GetMachineCurrentLocation));
            }
            return countryCode;
        }

        public static string GetUserLanguage()
        {
            // InstalledUICulture is the UI culture of the operating system installation, not the
            // current thread's culture, so language changes in the app do not affect it. The
            // result reads like "English (United States)".
            CultureInfo cultureInfo = CultureInfo.InstalledUICulture;
            string displayLanguage = cultureInfo.EnglishName;

            return displayLanguage;
        }
    }
}
