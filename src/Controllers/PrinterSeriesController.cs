/*
 * Serves printer series records from LiteDB. One GET returns the list, trimmed by the country held
 * in the stored app preferences, and another looks up a single series by name.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class PrinterSeriesController : Controller
    {
        public PrinterSeriesController()
        {
        }

        [HttpGetAttribute]
        public IEnumerable<PrinterSeries> GetPrinterSeries()
        {
            List<PrinterSeries> returnListPrinterSeries = new List<PrinterSeries>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", $"{nameof(PrinterController)}: GetPrinterSeries");
                returnListPrinterSeries = LiteDBHelper.PrinterSeriesCollection.Find(PrinterSeries => true, 0, int.MaxValue).ToList();
                List<AppPreferences> generalSettings = new List<AppPreferences>();
                List<AppPreferences> appPrefs = LiteDBHelper.AppPreferencesCollection.FindAll().ToList();
                // The first stored preferences record holds the country. With no record the
                // country is null, which counts as not listed.
                string countryCode = appPrefs.FirstOrDefault()?.appPreference?.generalSettings?.country;
                // The match against this list is exact and case-sensitive, so a code such as "us"
                // counts as not listed.
                List<string> countryCodes = new List<string>()
                {
                    "US",
                    "CA",
                    "GB"
                };
                if (!countryCodes.Contains(countryCode))
                {
                    // Filter out EP18-CXP for any countries other than US, CA and GB
                    returnListPrinterSeries = returnListPrinterSeries.Where(ps => !ps.Models.Contains("EP18-CXP")).ToList();
                }
                LoggingUtil.EventLogging("Step", "Completed", $"{nameof(PrinterController)}: GetPrinterSeries");
                return returnListPrinterSeries;
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error", ex.ToString(), nameof(GetPrinterSeries));
                // On an exception, whatever list was read so far is returned, possibly still
                // unfiltered.
                return returnListPrinterSeries;
            }

        }

        /// <summary>
        /// Matches the name case-insensitively by upper-casing both sides and returns the first
        /// match. When nothing matches, null is passed to Ok rather than a NotFound result.
        /// </summary>
        [HttpGetAttribute("{name}")]
        public IActionResult GetPrinterSeriesByName(string name)
        {
            // Fetching PrinterSeries from LiteDB based on the name
            PrinterSeries printerSeries = LiteDBHelper.PrinterSeriesCollection.FindOne(item => item.Name.ToUpper() == name.ToUpper());
            return Ok(printerSeries);
        }
    }
}
