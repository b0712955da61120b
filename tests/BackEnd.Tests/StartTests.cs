/*
 * Checks the start-up endpoints of the shared host: stored app preferences and their update, the
 * machine country, common info for a guest, and unit conversion. Both country checks compare
 * against ExpectedCountry. It derives the country from the locale variables the test process sees,
 * so the tests hold under any machine locale.
 */
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    [Collection("host")]
    public class StartTests
    {
        private readonly BackEndHost _host;

        public StartTests(BackEndHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task AppPreferences_are_stored_with_the_machine_country_and_can_be_updated()
        {
            JToken stored = await _host.GetJson("api/AppPreferences");
            JToken settings = stored[0]["appPreference"]["generalSettings"];
            // The stored preferences start with the country of the machine locale.
            Assert.Equal(ExpectedCountry(), (string)settings["country"]);

            settings["language"] = "ja";
            // The whole appPreference object is posted back with only the language changed; Single
            // then requires the update to replace the record, not add one.
            await _host.PostJson("api/AppPreferences/UpdateAppPreference", stored[0]["appPreference"]);
            JToken updated = await _host.GetJson("api/AppPreferences");
            Assert.Single(updated);
            Assert.Equal("ja", (string)updated[0]["appPreference"]["generalSettings"]["language"]);
        }

        [Fact]
        public async Task GetMachineCountry_answers_the_locale_country()
        {
            JToken response = await _host.PostJson("api/Common/GetMachineCountry");
            Assert.Equal(ExpectedCountry(), (string)response["responseMessage"]);
        }

        [Fact]
        public async Task GetCommonInfo_answers_the_settings_for_a_guest()
        {
            JToken response = await _host.GetJson("api/Common/GetCommonInfo");
            Assert.Equal("GEN000", (string)response["responseCode"]);
            Assert.Equal("GUEST", (string)response["responseObj"]["userType"]);
            Assert.Equal("2.0.0", (string)response["responseObj"]["appSettings"]["appVersion"]);
        }

        /// <summary>
        /// At 203 dpi: 10 mm is 10/25.4×203 ≈ 79.9, expected as 80 dots; 508 dots /203 ≈ 2.50,
        /// expected as 2.5 inches; hex A0 is 160 dots, 160/203×25.4 ≈ 20.0, expected as 20 mm.
        /// </summary>
        [Theory]
        [InlineData("mm", "dot", "10", 203, "80")]
        [InlineData("dot", "inch", "508", 203, "2.5")]
        [InlineData("hex", "mm", "A0", 203, "20")]
        public async Task UnitConverter_converts_between_units(string from, string to, string value, int dpi, string expected)
        {
            JToken response = await _host.PostJson("api/Common/UnitConverter", new { dpi, fromUnit = from, toUnit = to, value });
            Assert.Equal(expected, (string)response["responseMessage"]);
        }

        /// <summary>The country of the locale that the kernel32 stand-in reads, as RegionInfo names it.</summary>
        private static string ExpectedCountry()
        {
            // Checks LC_ALL, then LC_MESSAGES, then LANG and skips unset or empty ones; with none
            // set the result is empty.
            string locale = new[] { "LC_ALL", "LC_MESSAGES", "LANG" }.Select(Environment.GetEnvironmentVariable).FirstOrDefault(v => !string.IsNullOrEmpty(v)) ?? "";
            int underscore = locale.IndexOf('_');
            // Takes the two letters after the first underscore, so en_US.UTF-8 gives US, while a
            // locale with no underscore, such as C, gives an empty string.
            return underscore < 0 ? "" : locale.Substring(underscore + 1, 2).ToUpperInvariant();
        }
    }
}
