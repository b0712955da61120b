/*
 * Serves app preference settings at api/AppPreferences. A POST saves a submitted set and returns
 * what is then stored, and a GET returns the stored list. Both go through one static
 * AppPreferenceBiz that every request shares.
 */
using AIOTV2.Classes;
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using LiteDB;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Versioning;

namespace AIOTV2.Controllers
{
    [Route("api/[controller]")]
    public class AppPreferencesController : Controller
    {
        private static readonly AppPreferenceBiz instance = AppPreferenceBiz.GetInstance();
        [HttpPost]
        [Route("UpdateAppPreference")]
        public IActionResult UpdateAppPreference([FromBody] AppPreference appPreference)
        {
            try
            {
                // The flag is set before anything else, so it follows the submitted
                // eventDetailLogs even if saving fails later. A null body or null generalSettings
                // throws here and produces the 500 reply with code M1310 below.
                LoggingUtil.IsAppDebugLogEnabled = appPreference.generalSettings.eventDetailLogs;
                LoggingUtil.EventLogging("Step", "Started", "AppPreferencesController: UpdateAppPreference");
                instance.UpdateAppPreferences(appPreference);     
                // The reply is read straight back from the LiteDB collection after the update, not
                // taken from the submitted object.
                List <AppPreferences> appPreferenceList = LiteDBHelper.AppPreferencesCollection.FindAll().ToList<AppPreferences>();
                LoggingUtil.EventLogging("Step", "Completed", "AppPreferencesController: UpdateAppPreference");
                return Ok(appPreferenceList);
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error","[Exception " + ex.GetType().Name + "]: " + ex.Message, "UpdateAppPreference");
                return StatusCode(500, new { ResponseCode = "M1310", ResponseMessage = "[Exception " + ex.GetType().Name + "]: " + ex.Message });
            }
        }

        [HttpGet]
        public IEnumerable<AppPreferences> Get()
        {
            // If the business call fails, the error is logged and this empty list is returned with
            // an ordinary success status.
            List<AppPreferences> appPreferenceList = new List<AppPreferences>();
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "AppPreferencesController: GetAppPreferences");
                appPreferenceList = instance.GetAppPreferenceList();

                LoggingUtil.EventLogging("Step", "Completed", "AppPreferencesController: GetAppPreferences");
            }
            catch (Exception ex)
            {
                LoggingUtil.Log("Error",ex.ToString(), "GetAppPreferences");
            }
            return appPreferenceList;
        }



    }
}
