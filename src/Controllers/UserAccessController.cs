/*
 * Serves the per-user-type function key lists held in the local LiteDB collection, and refreshes
 * that collection from the remote DB web API. GetUACFunctionList reads only the local store.
 * SyncUACFunctionList fetches three fixed user types in turn and, for each non-empty answer, first
 * deletes and then re-inserts that type's record through the two private helpers. Both actions
 * return their list as a JSON string and log failures instead of throwing, so a caller may get an
 * empty or partial list rather than an error status.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net;

namespace AIOTV2.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UserAccessController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }

        // GET api/<controller>/GetUACFunctionList
        [HttpGet("GetUACFunctionList")]
        public String GetUACFunctionList(String userType)
        {
            List<UACFunctionList> uacFunctionListList = new List<UACFunctionList>();
            // Starts empty so the endpoint returns an empty JSON list when no record matches the
            // user type or the lookup throws.
            List<UACFunctionKey> uacFunctionKeyList = new List<UACFunctionKey>();

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserAccessController: GetUACFunctionList");

                // Matching is exact string equality on UserType, so letter case must agree.
                uacFunctionListList = LiteDBHelper.UACFunctionListCollection.Find(func => func.UserType.Equals(userType)).ToList();

                // Each record's list overwrites the one before, so if several records share the
                // user type only the last one found is returned.
                foreach (var uacFunctionList in uacFunctionListList)
                {
                    uacFunctionKeyList = uacFunctionList.FunctionList;
                }
                
                LoggingUtil.EventLogging("Step", "Completed", "UserAccessController: GetUACFunctionList");
            }
            catch (Exception e)
            {
                // The error is logged and swallowed, and the response still carries whatever list
                // was assigned before the failure.
                LoggingUtil.Log("Error", e.ToString(), "GetUACFunctionList");
            }

            return CommonUtil.JsonObjToString(uacFunctionKeyList);
        }

        // GET api/<controller>/SyncUACFunctionList
        [HttpGet("SyncUACFunctionList")]
        public String SyncUACFunctionList()
        {
            List<UACFunctionKey> uacFunctionKeyList = new List<UACFunctionKey>();


            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserAccessController: SyncUACFunctionList");

                // Types are synced in this fixed order, and the loop stops at the first type whose
                // remote list is empty, so the types after it keep their old local records.
                string[] userTypeArr = new[] { "SATO_USER", "AUTHENTICATED_USER", "GUEST" };

                foreach (string userType in userTypeArr)
                {

                    String url = CommonInfo.GetInstance().AppSettings.DBWebAPIURL + "GetUACFunctionKeys?userType=" + userType;
                    var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                    // The POST carries no body; the user type travels only in the query string.
                    httpRequest.Method = "POST";
                    httpRequest.UserAgent = "AIOT Client";
                    httpRequest.UseDefaultCredentials = true;
                    httpRequest.Accept = "*/*";

                    // End the request
                    var httpResponse = httpRequest.GetResponse();
                    // A null response stream is replaced by an empty stream, which reads as an
                    // empty string.
                    using (Stream stream = httpResponse.GetResponseStream() ?? Stream.Null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var result = reader.ReadToEnd();
                            uacFunctionKeyList = JsonConvert.DeserializeObject<List<UACFunctionKey>>(result);

                            if (uacFunctionKeyList.Count > 0)
                            {
                                // Deleting before inserting leaves a single record for the user
                                // type, because AddFunctionListToLocalDb always inserts a new
                                // document.
                                RemoveLocalFunctionList(userType);

                                AddFunctionListToLocalDb(uacFunctionKeyList, userType);
                            }
                            else
                            {
                                // An empty list ends the whole sync rather than skipping to the
                                // next type, and that empty list is what the endpoint then
                                // returns.
                                break;
                            }
                        }
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "UserAccessController: SyncUACFunctionList");
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.ToString(), "SyncUACFunctionList");
            }

            // Returns only the list from the last type fetched, not the combined lists of all
            // types.
            return CommonUtil.JsonObjToString(uacFunctionKeyList);
        }

        /// <summary>
        /// Stores the whole key list as one document tagged with the user type, so callers remove
        /// any existing document for that type first.
        /// </summary>
        private void AddFunctionListToLocalDb(List<UACFunctionKey> functionListList, string userType)
        {
            UACFunctionList uacFunctionList = new UACFunctionList()
            {
                FunctionList = functionListList,
                UserType = userType
            };

            LiteDBHelper.UACFunctionListCollection.Insert(uacFunctionList);
        }

        private void RemoveLocalFunctionList(string userType)
        {
            // Removes every document whose UserType equals the given type, however many there are.
            LiteDBHelper.UACFunctionListCollection.DeleteMany(q => q.UserType.Equals(userType));
        }
    }

}
