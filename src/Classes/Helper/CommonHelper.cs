/*
 * Gathers user and machine identity lookups around the local LiteDB user store and the AIOT web
 * API. The first UserLocal record stands for the signed-in user. GetUserLocalWithUpdatedTokens
 * hands that record's tokens to UserManagementController for refresh, keeps the name from the
 * server copy fetched by email, upserts the result and rereads the store. GetComputerId derives an
 * identifier from baseboard and processor data for the registration call.
 */
using AIOTV2.Classes.Constants;
using AIOTV2.Classes.Services;
using AIOTV2.Classes.Utils;
using AIOTV2.Controllers;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using AIOTV2.Models;
using static AIOTV2.Models.Response;
using Activatar;
using Activatar.MachineIdentifiers;
using Activatar.Providers;
using ElectronNET.API;
using log4net;
using log4net.Config;
using System.Drawing.Printing;

namespace AIOTV2.Classes.Helper
{
    public class CommonHelper
    {
        /// <summary>
        /// Set only by Initialize, which has to run before a token refresh; otherwise null is
        /// passed on to the controller.
        /// </summary>
        private static IElectronHostService _electronHostService;

        public static void Initialize(IElectronHostService electronHostService)
        {
            _electronHostService = electronHostService;
        }
        public static UserLocal GetUserLocalWithUpdatedTokens()
        {
            var userLocal = GetCurrentUserLocal();

            // If we have a user with tokens, let's check if we need updates
            if (userLocal != null &&
                userLocal.Access_Token != null &&
                DateTime.TryParse(userLocal.Access_Token_Expires, out var tokenExpiry))
            {
                var authData = new DALVAFENAuthDTO
                {
                    access_token = userLocal.Access_Token,
                    access_token_expires = userLocal.Access_Token_Expires,
                    refresh_token = userLocal.Refresh_Token
                };

                var updatedUser = UserManagementController.GetUserWithUpdatedTokens(authData, _electronHostService);
                if (updatedUser != null)
                {
                    // The server copy is fetched so the stored Name comes from the server record
                    // rather than from the refreshed user.
                    var savedUser = GetUserByEmail(updatedUser.Email);
                    if (savedUser != null)
                    {
                        updatedUser.Name = savedUser.Name;
                    }
                    // The store is read again afterwards, so the caller gets what was saved even
                    // when the refresh returned null.
                    UserManagementController.UpsertUserLocalDB(updatedUser);
                }

                // Get the final state that was saved to the DB
                userLocal = GetCurrentUserLocal();
            }

            return userLocal;
        }

        public static User GetUserByEmail(string email)
        {
            HttpWebResponse response = AIOTWebAPIHelper.GetUserByEmail(email);

            using (Stream stream = response.GetResponseStream() ?? Stream.Null)
            {
                using (StreamReader readStream = new StreamReader(stream))
                {
                    string _jsonString = readStream.ReadToEnd();
                    AIOT_API_Response aIOT_API_Response = JsonConvert.DeserializeObject<AIOT_API_Response>(_jsonString);
                    // Only response code "GEN000" with a payload yields a user; any other code or
                    // a missing payload gives null.
                    if (aIOT_API_Response.ResponseCode == "GEN000" && aIOT_API_Response.ResponseObj != null)
                    {
                        // ResponseObj is turned back into JSON text and deserialized a second time
                        // into User.
                        User user = JsonConvert.DeserializeObject<User>(aIOT_API_Response.ResponseObj.ToString());

                        return user;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public static UserLocal? GetCurrentUserLocal()
        {
            // Returns null when the collection is empty; with several records, whichever FindAll
            // yields first is used.
            return LiteDBHelper.UserLocalCollection.FindAll().FirstOrDefault();
        }

        public static string GetCurrentLoggedInUserEmail()
        {
            // Falls back to "GUEST" when no user is stored or its email is null or empty.
            var currentUser = GetCurrentUserLocal();
            string userEMail = currentUser?.Email;
            if (!string.IsNullOrEmpty(userEMail))
            {
                return userEMail;
            }
            else
            {
                return "GUEST";
            }
        }

        public static string GetComputerId()
        {
            IMachineIdentifier[] _machineIdentifiers = new IMachineIdentifier[] {
                new BaseBoardIdentifier(),
                new ProcessorIdentifier(),
           };

            var provider = new MachineIdentifierProvider(_machineIdentifiers);

            // Only '+' and '=' from the Base64 text are percent-escaped, e.g. "ab+c==" becomes
            // "ab%2Bc%3D%3D"; other characters, '/' included, are kept.
            var hash = Convert.ToBase64String(provider.MachineHash).Replace("+", "%2B").Replace("=", "%3D");
            return hash;
        }
    }
}
