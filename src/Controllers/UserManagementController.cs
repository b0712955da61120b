/*
 * Handles user accounts against the remote DB web API: registering and updating users, looking
 * users up by email, running an email authentication-code exchange, turning a DalvaFen auth
 * redirect into a user with fresh tokens, and clearing the local profile. Remote calls go through
 * hand-built HttpWebRequest objects or helper classes. A successful remote result is mirrored into
 * the UserLocal LiteDB collection by UpsertUserLocalDB, which keeps a single profile there and
 * refreshes the cached CommonInfo user. DeleteUserLocal reverses that and clears the cache. The
 * HTTP actions catch exceptions and report them either as a 500 status with a code or as an error
 * code inside the response body.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Services;
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net;

namespace AIOTV2.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class UserManagementController : Controller
    {

        /// <summary>
        /// Host service used only to start a silent logout when a token refresh gets an HTTP error
        /// response.
        /// </summary>
        private readonly IElectronHostService _electronHostService;

        /// <summary>
        /// The inline instance is replaced in the constructor by the shared configuration settings,
        /// which supply the DB web API base URL used by the request-building actions.
        /// </summary>
        private readonly AppSettings _appSettings = new AppSettings();

        public UserManagementController(IElectronHostService electronHostService)
        {
            _appSettings = ConfigurationHelper.AppSettings;
            _electronHostService = electronHostService;
        }

        /// <summary>
        /// Registers through AIOTWebAPIHelper and stores the user locally only when the reply code
        /// is GEN000 or UMF006. Any other code is raised as an exception, so the catch turns it
        /// into a 500 with code M1310 and the remote message.
        /// </summary>
        [HttpPost("RegisterUser")]
        public IActionResult RegisterUser([FromBody] User users)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserManagementController: RegisterUser");
                // DBWebAPI - Register User
                HttpWebResponse webResponse = AIOTWebAPIHelper.RegisterUserAPI(users);
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = webResponse.GetResponseStream() ?? Stream.Null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var result = reader.ReadToEnd();
                            AIOT_API_Response apiResponse = JsonConvert.DeserializeObject<AIOT_API_Response>(result);

                            // Both codes are accepted, and the local record is upserted with
                            // IsReadyToSync left at its default of false.
                            if (apiResponse.ResponseCode == "GEN000" || apiResponse.ResponseCode == "UMF006")
                            {
                                UpsertUserLocalDB(users);
                            }
                            else
                            {
                                throw new Exception(apiResponse.ResponseMessage);
                            }
                        }
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "UserManagementController: RegisterUser");
                return Ok();
            }
            catch (Exception e)
            {
                // Only the exception type and message are logged, not the stack trace, and the
                // same text is sent back to the client.
                LoggingUtil.Log("Error", "[Exception " + e.GetType().Name + "]: " + e.Message, "RegisterUser");

                // Bad Response
                return StatusCode(500, new
                {
                    ResponseCode = "M1310",
                    ResponseMessage = "[Exception " + e.GetType().Name + "]: " + e.Message
                });
            }
        }

        /// <summary>
        /// Sends the update to the DB web API when a connection is available and writes the local
        /// record in either case. The IsReadyToSync value in the reply tells the caller which path
        /// ran: true after the online update, false after the offline one.
        /// </summary>
        [HttpPost("UpdateUser")]
        public IActionResult UpdateUser([FromBody] User users)
        {
            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserManagementController: UpdateUser");

                // The connectivity check picks the path before any request is built. If the
                // connection fails after this point, the exception becomes a 500 with code M3261
                // and the local record is left untouched, because the upsert only runs after a
                // GEN000 reply.
                if (CommonUtil.IsInternetAvailable())
                {
                    #region Update Http to Cloud 

                    // Create WebRequest for DBWebAPI - UpdateUser
                    String url = _appSettings.DBWebAPIURL + "UpdateUser";

                    var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                    httpRequest.Method = "PUT";
                    httpRequest.UserAgent = "AIOT Client";
                    httpRequest.UseDefaultCredentials = true;
                    httpRequest.Accept = "*/*";
                    // The body is the User serialized as JSON and sent with PUT, so the content
                    // type has to be declared for the server to parse it.
                    httpRequest.ContentType = "application/json; charset=utf-8";


                    // Construct body as new User and assign to jsonObj 
                    String jsonInString = JsonConvert.SerializeObject(users);

                    // Set request body with jsonObj 
                    using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                    {
                        streamWriter.Write(jsonInString);
                        streamWriter.Flush();
                    }

                    // End the request
                    using (var httpResponse = httpRequest.GetResponse())
                    {
                        using (Stream stream = httpResponse.GetResponseStream() ?? Stream.Null)
                        {
                            using (var reader = new StreamReader(stream))
                            {
                                var result = reader.ReadToEnd();
                                AIOT_API_Response apiResponse = JsonConvert.DeserializeObject<AIOT_API_Response>(result);

                                // Only GEN000 counts as success here, unlike RegisterUser, which
                                // also accepts UMF006.
                                if (apiResponse.ResponseCode == "GEN000")
                                {
                                    UpsertUserLocalDB(users);
                                }
                                else
                                {
                                    throw new Exception(apiResponse.ResponseMessage);
                                }
                            }
                        }
                    }
                    #endregion

                    LoggingUtil.EventLogging("Step", "Completed", "UserManagementController: UpdateUser");

                    return Ok(new
                    {
                        IsReadyToSync = true,
                        msg = "User updated online and local DB updated."
                    });
                }
                else
                {
                    #region Update Local DB
                    // Offline, the local record is stored with IsReadyToSync true, whereas the
                    // online path above stores it with the default false.
                    UpsertUserLocalDB(users, true);
                    #endregion

                    LoggingUtil.EventLogging("Step", "Completed (Offline)", "UserManagementController: UpdateUser");

                    return Ok(new
                    {
                        IsReadyToSync = false,
                        msg = "No internet. User updated in local DB only."
                    });
                }
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.Message, "UpdateUser");
                return StatusCode(500, new
                {
                    ResponseCode = "M3261",
                    ResponseMessage = "[Exception " + e.GetType().Name + "]: " + e.Message
                });
            }
        }

        /// <summary>
        /// Looks the user up through CommonHelper after lower-casing and trimming the email, so
        /// lookups ignore letter case and surrounding spaces. A null result is turned into an
        /// exception, and the client gets a 500 with code M1310 and the message User Not Found.
        /// </summary>
        [HttpPost("GetUserByEmail")]
        public IActionResult GetUserByEmail([FromBody] UserAuthentication userAuthentication)
        {
            var method = "GetUserByEmail";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserManagementController: " + method);

                // The whole request body is written to the event log before the lookup.
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(userAuthentication), method);

                // A missing Email throws here on ToLower and ends up in the same 500 response.
                var email = userAuthentication.Email.ToLower().Trim();

                var user = CommonHelper.GetUserByEmail(email);

                if (user == null) throw new Exception("User Not Found.");

                LoggingUtil.EventLogging("Step", "Completed", "UserManagementController: " + method);
                
                return Ok(user);
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.Message, method);
                return StatusCode(500, new
                {
                    ResponseCode = "M1310",
                    ResponseMessage = "[Exception " + e.GetType().Name + "]: " + e.Message
                });
            }
        }

        /// <summary>
        /// The route name and the method name differ, and clients reach this action by the route.
        /// </summary>
        [HttpPost("ProcessSatoRedirectUrl")]
        public IActionResult ProcessDalvaFenAuthRedirectURL([FromBody] GenericValue genericValue)
        {
            var method = "ProcessDalvaFenAuthRedirectURL";

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserManagementController: " + method);


                // The three tokens are read by key, so a dictionary missing any of them throws
                // KeyNotFoundException, which becomes a 500 with code M1310.
                Dictionary<string, string> tokens = DALVAFENAuthHelper.ExtractDalvaFenTokens(genericValue.value);

                DALVAFENAuthDTO dalvaFenAuthDTO = new DALVAFENAuthDTO()
                {
                    access_token = tokens["access_token"],
                    access_token_expires = tokens["access_token_expires"],
                    refresh_token = tokens["refresh_token"]
                };

                // The user can be null when the token exchange fails, and that null is passed to
                // Ok as is. The user is not written to the local DB here.
                var user = GetUserWithUpdatedTokens(dalvaFenAuthDTO, _electronHostService);

                return Ok(user);
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.Message, method);
                return StatusCode(500, new
                {
                    ResponseCode = "M1310",
                    ResponseMessage = "[Exception " + e.GetType().Name + "]: " + e.Message
                });
            }
        }

        /// <summary>
        /// Exchanges the DalvaFen tokens for account data through DALVAFENAuthHelper and builds a
        /// User from the JSON body and the token response headers. Returns null when the status is
        /// not OK or a WebException occurs. Connection-level failures are only logged, while an
        /// HTTP error response also starts a silent logout through the host service and deletes the
        /// local user. Exceptions other than WebException are not caught here and reach the caller.
        /// </summary>
        public static User GetUserWithUpdatedTokens(DALVAFENAuthDTO dalvaFenAuthDTO, IElectronHostService electronHostService)
        {
            User userToResponse = null;

            try
            {
                HttpWebResponse httpResponse = DALVAFENAuthHelper.RequestSATOAPI_U003(dalvaFenAuthDTO);

                // Check if the response is OK and return specific data to Angular
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (Stream stream = httpResponse.GetResponseStream() ?? Stream.Null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var result = reader.ReadToEnd();
                            DalvaFenAuthAccount dalvaFenAcc = JsonConvert.DeserializeObject<DalvaFenAuthAccount>(result);
                            userToResponse = GetUserByDALVAFENAuthAccount(httpResponse, dalvaFenAcc);
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // These three statuses get only a log entry, and the local user is kept.
                if (e.Status == WebExceptionStatus.ConnectFailure ||
                    e.Status == WebExceptionStatus.NameResolutionFailure ||
                    e.Status == WebExceptionStatus.Timeout)
                {
                    LoggingUtil.Log("Error", $"Network error for Refresh Token: {e.Status} - {e.Message}", "GetUserWithUpdatedTokens");
                }
                else
                {
                    HttpWebResponse errorResponse = e.Response as HttpWebResponse;
                    // Only when the server sent an HTTP response is its error body logged and the
                    // local profile removed; for other statuses nothing further happens.
                    if (errorResponse != null)
                    {
                        using (var reader = new StreamReader(errorResponse.GetResponseStream() ?? Stream.Null))
                        {
                            var result = reader.ReadToEnd();
                            LoggingUtil.Log("Error", $"Failed to Refresh Token, User is removed from LocalDB.", "GetUserWithUpdatedTokens");
                            LoggingUtil.Log("Error", $"Error Status Code: {errorResponse.StatusCode}", "GetUserWithUpdatedTokens");
                            LoggingUtil.Log("Error", $"Error Details: {result}", "GetUserWithUpdatedTokens");

                            var appSettings = ConfigurationHelper.AppSettings;

                            // The logout call is not awaited here, so DeleteUserLocal runs
                            // straight after it is started.
                            electronHostService.IDAuthSilentLogoutAsync(appSettings.DalvaFenAuthLogout);

                            // DeleteUserLocal throws when nothing could be deleted, and that
                            // exception leaves this catch block and reaches the caller.
                            DeleteUserLocal();
                        }
                    }
                }
            }

            return userToResponse;
        }

        /// <summary>
        /// Asks the DB web API to issue an authentication code for the email and returns the
        /// deserialized reply directly. On any exception, the pre-built response is returned
        /// instead, with code GEN002 and the exception message.
        /// </summary>
        [HttpPost("GetAuthenticationCode")]
        public AIOT_API_Response GetAuthenticationCode([FromBody] UserAuthentication userAuthentication)
        {
            // APIName remains only on the error path, because a successful call replaces the whole
            // object with the server's reply.
            AIOT_API_Response apiResponse = new AIOT_API_Response()
            {
                APIName = "GetAuthenticationCode"
            };

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserManagementController: GetAuthenticationCode");

                // The raw request body, including the email, is written to the event log.
                LoggingUtil.EventLogging("RawRequest", JsonConvert.SerializeObject(userAuthentication), "GetAuthenticationCode");

                // The email is lower-cased, trimmed and escaped for the query string, and the POST
                // itself carries no body.
                string url = _appSettings.DBWebAPIURL + "GetAuthenticationCodeByEmail?email=" + Uri.EscapeDataString(userAuthentication.Email.ToLower().Trim());

                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "POST";
                httpRequest.UserAgent = "AIOT Client";
                httpRequest.UseDefaultCredentials = true;
                httpRequest.Accept = "*/*";

                // End the request
                var httpResponse = httpRequest.GetResponse();
                using (Stream stream = httpResponse.GetResponseStream() ?? Stream.Null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();
                        apiResponse = JsonConvert.DeserializeObject<AIOT_API_Response>(result);
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "UserManagementController: GetAuthenticationCode");
            }
            catch (Exception e)
            {
                // The full exception text, including the stack trace, goes to the log.
                LoggingUtil.Log("Error", e.ToString(), "GetAuthenticationCode");
                apiResponse.ResponseCode = "GEN002";
                apiResponse.ResponseMessage = "Exception Occurred: " + e.Message;
            }

            return apiResponse;
        }

        /// <summary>
        /// Follows the same flow as GetAuthenticationCode but sends both the code and the email to
        /// be checked, and returns the server's reply or a GEN002 response.
        /// </summary>
        [HttpPost("VerifyAuthenticationCode")]
        public AIOT_API_Response VerifyAuthenticationCode([FromBody] UserAuthentication userAuthentication)
        {

            AIOT_API_Response apiResponse = new AIOT_API_Response()
            {
                APIName = "VerifyAuthenticationCode"
            };

            try
            {
                LoggingUtil.EventLogging("Step", "Started", "UserManagementController: VerifyAuthenticationCode");

                // The code and the normalized email both travel in the query string.
                string url = _appSettings.DBWebAPIURL +
                             "VerifyAuthenticationCode?authCode=" + userAuthentication.AuthenticationCode + "&email=" +
                             Uri.EscapeDataString(userAuthentication.Email.ToLower().Trim());

                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                httpRequest.Method = "POST";
                httpRequest.UserAgent = "AIOT Client";
                httpRequest.UseDefaultCredentials = true;
                httpRequest.Accept = "*/*";

                // End the request
                var httpResponse = httpRequest.GetResponse();
                using (Stream stream = httpResponse.GetResponseStream() ?? Stream.Null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();
                        apiResponse = JsonConvert.DeserializeObject<AIOT_API_Response>(result);
                    }
                }

                LoggingUtil.EventLogging("Step", "Completed", "UserManagementController: VerifyAuthenticationCode");
            }
            catch (Exception e)
            {
                // Unlike GetAuthenticationCode, only the exception message is logged here, not the
                // full exception.
                LoggingUtil.Log("Error", e.Message, "VerifyAuthenticationCode");
                apiResponse.ResponseCode = "GEN002";
                apiResponse.ResponseMessage = "Exception Occurred: " + e.Message;
            }

            return apiResponse;
        }

        /// <summary>
        /// Deletes the local user through DeleteUserLocal and also succeeds when no local user
        /// exists, because that helper then does nothing. A failed delete becomes a 500 with code
        /// M4187.
        /// </summary>
        [HttpGet("RemoveLocalProfile")]
        public IActionResult RemoveLocalProfile()
        {
            try
            {
                DeleteUserLocal();
            }
            catch (Exception e)
            {
                LoggingUtil.Log("Error", e.Message, "RemoveLocalProfile");
                return StatusCode(500, new
                {
                    ResponseCode = "M4187",
                    ResponseMessage = "[Exception " + e.GetType().Name + "]: " + e.Message
                });
            }

            return Ok();
        }

        #region Private Methods

        /// <summary>
        /// Maps the account JSON fields onto a new User marked DALVAFEN_AUTH_USER, with Email taken
        /// from user_id. The tokens come from response headers, not from the body.
        /// </summary>
        private static User GetUserByDALVAFENAuthAccount(HttpWebResponse httpResponse, DalvaFenAuthAccount dalvaFenAcc)
        {
            User User = new User()
            {
                Name = dalvaFenAcc.account_name,
                Email = dalvaFenAcc.user_id,
                CompanyName = dalvaFenAcc.company_name,
                ContactNumber = dalvaFenAcc.phone_number,
                Auth_Cd = dalvaFenAcc.auth_cd,

                External_Type = "DALVAFEN_AUTH_USER"
            };

            // Each header name is compared with three fixed names using case-sensitive equality,
            // so a token property stays null when its header is absent or arrives under a
            // different letter case.
            foreach (var parKey in httpResponse.Headers.AllKeys)
            {
                if (parKey == "X-SATO-APF-ACCESS-TOKEN")
                {
                    User.Access_Token = httpResponse.Headers[parKey];
                }
                if (parKey == "X-SATO-APF-ACCESS-TOKEN-EXPIRES")
                {
                    User.Access_Token_Expires = httpResponse.Headers[parKey];
                }
                if (parKey == "X-SATO-APF-REFRESH-TOKEN")
                {
                    User.Refresh_Token = httpResponse.Headers[parKey];
                }
            }

            return User;
        }

        /// <summary>
        /// Keeps the local collection at a single profile. With no record, it inserts one stamped
        /// with CreatedDateTime. Otherwise it overwrites every field of the first record found and
        /// stamps UpdatedDateTime, whether or not the email matches. For example, with a record
        /// stored for one email, an upsert for another email replaces that record's contents
        /// instead of adding a second record. Timestamps are local time stored as text.
        /// </summary>
        public static void UpsertUserLocalDB(User user, bool IsReadyToSync = false)
        {
            // Get User from .db
            List<UserLocal> users = LiteDBHelper.UserLocalCollection.FindAll().ToList<UserLocal>();
            if (users.Count == 0)
            {
                UserLocal userLocal = new UserLocal()
                {
                    Name = user.Name,
                    Email = user.Email,
                    External_Type = user.External_Type,
                    External_Id = user.External_Id,
                    ImageUrl = user.ImageUrl,
                    IsReadyToSync = IsReadyToSync,
                    CompanyName = user.CompanyName,
                    ContactNumber = user.ContactNumber,
                    Access_Token = user.Access_Token,
                    Refresh_Token = user.Refresh_Token,
                    Access_Token_Expires = user.Access_Token_Expires,
                    Auth_Cd = user.Auth_Cd,
                    CreatedDateTime = DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss")
                };

                LiteDBHelper.UserLocalCollection.Insert(userLocal);
                LoggingUtil.EventLogging("Step", "UserLocal is Inserted Successfully.", "UserManagementController: UpsertUserLocalDB");
            }
            else
            {
                // Any records beyond the first are left unchanged.
                UserLocal userLocal = users.First();
                userLocal.Name = user.Name;
                userLocal.Email = user.Email;
                userLocal.External_Type = user.External_Type;
                userLocal.External_Id = user.External_Id;
                userLocal.ImageUrl = user.ImageUrl;
                userLocal.IsReadyToSync = IsReadyToSync;
                userLocal.CompanyName = user.CompanyName;
                userLocal.ContactNumber = user.ContactNumber;
                userLocal.Access_Token = user.Access_Token;
                userLocal.Refresh_Token = user.Refresh_Token;
                userLocal.Access_Token_Expires = user.Access_Token_Expires;
                userLocal.Auth_Cd = user.Auth_Cd;
                userLocal.UpdatedDateTime = DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss");

                LiteDBHelper.UserLocalCollection.Update(userLocal);
                LoggingUtil.EventLogging("Step", "UserLocal is Updated Successfully.", "UserManagementController: UpsertUserLocalDB");
            }

            // Reading the record back sets the cached CommonInfo user to the document as stored,
            // after either branch.
            CommonInfo.GetInstance().UserLocal = LiteDBHelper.UserLocalCollection.FindAll().First();
        }

        /// <summary>
        /// Removes the first local user and every other record with the same email, then clears the
        /// cached CommonInfo user. With an empty collection, it does nothing and does not throw.
        /// </summary>
        private static void DeleteUserLocal()
        {
            // Get User from .db
            List<UserLocal> users = LiteDBHelper.UserLocalCollection.FindAll().ToList<UserLocal>();
            if (users.Count > 0)
            {
                UserLocal userLocal = users.First();

                int deletedUsersCount = LiteDBHelper.UserLocalCollection.DeleteMany(UserLocal => UserLocal.Email == userLocal.Email);

                // Zero deletions is treated as a failure and thrown, which leaves the cached user
                // in place.
                if (deletedUsersCount <= 0)
                {
                    throw new Exception("Failed to delete local user record from database.");
                }

                CommonInfo.GetInstance().UserLocal = null;

                LoggingUtil.EventLogging("Step", "Delete local user record", "UserManagementController: DeleteUserLocal");
            }

        }

        #endregion
    }
}
