/*
 * Decides whether the chatbot option applies to a country by looking its two-letter code up in a
 * fixed list; AppPreferenceBiz uses it when seeding defaults and when recomputing the switch on
 * first launch.
 */
using System.Collections.Generic;

namespace AIOTV2.Models
{
    public static class ChatbotVisibleCountries
    {
        /// <summary>
        /// Exact, case-sensitive list lookup: a code written as it appears in the list returns
        /// true, a lower-case form of it returns false, and null returns false without throwing.
        /// </summary>
        public static bool IsCountryVisible(string countryCode)
        {
            // Starts false, so any code outside the listed phase stays hidden.
            bool isVisible = false;
            //Phase 1
            if (Country_Phase1.Contains(countryCode))
                isVisible = true;

            return isVisible;
        }

        //Phase 1
        public static readonly List<string> Country_Phase1 = new List<string>
                {
                    "BD",
                    "BT" ,
                    "BN",
                    "KH",
                    "IN",
                    "ID",
                    "LA",
                    "MY",
                    "MV",
                    "MM",
                    "NP",
                    "PH",
                    "SG",
                    "LK",
                    "TH",
                    "TL",
                    "VN",
                    "AS",
                    "AU",
                    "CX",
                    "CK",
                    "FJ",
                    "PF",
                    "GU",
                    "KI",
                    "MH",
                    "FM",
                    "NC",
                    "NZ",
                    "MP",
                    "PW",
                    "PG",
                    "WS",
                    "SB",
                    "TO",
                    "TV",
                    "VU",
                    "WF"
                };
    }
}
