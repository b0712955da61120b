/*
 * Builds and sends the POST calls that refresh tokens, log out and fetch printer passwords against
 * the auth service whose domain and API version come from AppSettings, and pulls the three token
 * values out of a redirect URL. Every request is created by GetIDAuthWebRequest, which stamps the
 * client, OS, client ID and token headers. The logout and printer-password calls first read the
 * stored user tokens through CommonHelper.GetUserLocalWithUpdatedTokens and throw when no user
 * record exists, while the refresh call takes its tokens from the caller. Each request method
 * returns the raw HttpWebResponse, so the caller must check its status and dispose it.
 */
using AIOTV2.Classes.Utils;
using AIOTV2.Models;
using log4net.Core;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json;
using System.Net;
using System.Web;

namespace AIOTV2.Classes.Helper
{
    /// <summary>
    /// Helper class for DALVAFEN Authentication
    /// </summary>
    public class DALVAFENAuthHelper
    {
        /// <summary>
        /// Extracts tokens from a given URL query string.
        /// </summary>
        /// <param name="url"></param>
        /// <returns>
        /// Dictionary<string, string> containing:
        /// - access_token
        /// - access_token_expires
        /// - refresh_token
        /// </returns>
        public static Dictionary<string, string> ExtractDalvaFenTokens(string url)
        {
            // Created before the try so that a bad URL still returns a dictionary, which is empty
            // when the Uri constructor throws.
            Dictionary<string, string> tokens = new Dictionary<string, string>();

            try
            {
                // new Uri needs an absolute URL; a relative or null string throws and lands in the
                // catch below.
                var uri = new Uri(url);
                var query = uri.Query; // "?access_token=...&access_token_expires=...&refresh_token=..."

                // Parse the query string using HttpUtility
                var queryDict = System.Web.HttpUtility.ParseQueryString(query);

                // ParseQueryString URL-decodes values and its indexer gives null for a missing
                // key, so all three entries are always set but may hold null. For example,
                // "?access_token=a%2Bb" yields "a+b" with null for the other two. A key repeated
                // in the query comes back as its values joined by commas.
                tokens["access_token"] = queryDict["access_token"];
                tokens["access_token_expires"] = queryDict["access_token_expires"];
                tokens["refresh_token"] = queryDict["refresh_token"];
            }
            catch (Exception ex)
            {
                // Errors are only written to the console; the caller gets the dictionary back
                // instead of an exception.
                Console.WriteLine("Error extracting tokens: " + ex.Message);
            }

            return tokens;
        }

        /// <summary>
        /// Method: POST
        /// Description: Invokes an API to refresh an access token.
        /// Header X-SATO-APF-AUTH-TYPE is sent as "access_token".
        /// </summary>
        /// <param name="dalvaFenAuthDTO"></param>
        /// <returns></returns>
        /// <return name="HttpWebResponse"></return>
        public static HttpWebResponse RequestSATOAPI_U003(DALVAFENAuthDTO dalvaFenAuthDTO)
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;
            // The tokens travel only in headers set by GetIDAuthWebRequest; this call writes no
            // request body before GetResponse.
            string AIOT_LIB_BASE_URL = $"https://{appSettings.DalvaFenAuthDomain}/api/{appSettings.DalvaFenAuthVer}/user/refresh_token";
            HttpWebRequest request = GetIDAuthWebRequest(dalvaFenAuthDTO, AIOT_LIB_BASE_URL);
            // GetResponse sends the request and throws WebException for error statuses, so a
            // rejected refresh surfaces as an exception here rather than as a returned response.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            return response;
        }

        /// <summary>
        /// Method: POST
        /// Description: Invokes an API to log out from the account.
        /// </summary>
        /// <param name="isDisableSession"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static HttpWebResponse RequestSATOAPI_U005(bool isDisableSession)
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;

            // Tokens come from the local user record rather than from the caller, so a user record
            // must be stored before this is called.
            UserLocal userLocal = CommonHelper.GetUserLocalWithUpdatedTokens();
            if (userLocal == null)
            {
                throw new Exception("UserLocal is removed from Local Database.");
            }

            DALVAFENAuthDTO dalvaFenAuthDTO = new DALVAFENAuthDTO()
            {
                access_token = userLocal.Access_Token,
                access_token_expires = userLocal.Access_Token_Expires,
                refresh_token = userLocal.Refresh_Token,
            };

            string AIOT_LIB_BASE_URL = $"https://{appSettings.DalvaFenAuthDomain}/api/{appSettings.DalvaFenAuthVer}/user/logout";
            HttpWebRequest request = GetIDAuthWebRequest(dalvaFenAuthDTO, AIOT_LIB_BASE_URL);

            // Serializes to {"is_disable_session":true} or {"is_disable_session":false};
            // Newtonsoft keeps the property name as written.
            var disableSessionDTO = new { is_disable_session = isDisableSession };

            string postData = JsonConvert.SerializeObject(disableSessionDTO);
            // The body must be written, and the writer disposed, before GetResponse. Disposing the
            // StreamWriter closes the request stream, which lets the request be sent.
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(postData);
                streamWriter.Flush();
            }

            var response = (HttpWebResponse)request.GetResponse();
            return response;
        }

        /// <summary>
        /// Invokes an API to get passwords of printers.
        /// </summary>
        /// <param name="deviceSerial"></param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static HttpWebResponse RequestSATOAPI_P003(string deviceSerial)
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;

            // Same token source as the logout call: the stored user record, not an argument.
            UserLocal userLocal = CommonHelper.GetUserLocalWithUpdatedTokens();
            if (userLocal == null)
            {
                throw new Exception("UserLocal is removed from Local Database.");
            }

            DALVAFENAuthDTO dalvaFenAuthDTO = new DALVAFENAuthDTO()
            {
                access_token = userLocal.Access_Token,
                access_token_expires = userLocal.Access_Token_Expires,
                refresh_token = userLocal.Refresh_Token,
            };

            string AIOT_LIB_BASE_URL = $"https://{appSettings.DalvaFenAuthDomain}/api/{appSettings.DalvaFenAuthVer}/printer_password/get";
            HttpWebRequest request = GetIDAuthWebRequest(dalvaFenAuthDTO, AIOT_LIB_BASE_URL);

            var printerSerialNo = new { serial_number = deviceSerial };
            // Serializes to {"printers":[{"serial_number":"<deviceSerial>"}]}, a list holding one
            // printer; a null deviceSerial is written as JSON null.
            var wrapper = new { printers = new[] { printerSerialNo } };

            string postData = JsonConvert.SerializeObject(wrapper);
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(postData);
                streamWriter.Flush();
            }

            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            return response;
        }

        /// <summary>
        /// Representing HTTPWebRequest for SATOAPI
        /// </summary>
        /// <param name="dalvaFenAuthDTO"></param>
        /// <param name="BaseURL"></param>
        /// <returns></returns>
        private static HttpWebRequest GetIDAuthWebRequest(DALVAFENAuthDTO dalvaFenAuthDTO, string BaseURL)
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;

            // Version.ToString gives all four parts, Major.Minor.Build.Revision, for example
            // "10.0.19045.0".
            string operatingSystemVersion = Environment.OSVersion.Version.ToString();

            // This reports the bitness of the OS, not of the process, so a 32-bit process on
            // 64-bit Windows still sends "64-bit".
            string operatingSystemBit = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";

            string softwareVersion = appSettings.AppVersion;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(BaseURL);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.UserAgent = "AIOT Client";
            // Sends the current Windows user's credentials if the server or a proxy challenges for
            // them.
            request.UseDefaultCredentials = true;
            request.Accept = "*/*";

            // Apart from the app version, OS details, tokens and client ID, these header values
            // are fixed strings.
            request.Headers.Add("X-SATO-APF-SOFTWARE", "AIOTV2");
            request.Headers.Add("X-SATO-APF-SOFTWARE-VERSION", softwareVersion);
            request.Headers.Add("X-SATO-APF-OS", "Windows " + operatingSystemBit);
            request.Headers.Add("X-SATO-APF-OS-VERSION", operatingSystemVersion);
            request.Headers.Add("X-SATO-APF-ACCOUNT-TYPE", "0");
            // Both tokens go out on every request, whichever endpoint is called; the DTO's
            // access_token_expires is never sent.
            request.Headers.Add("X-SATO-APF-ACCESS-TOKEN", dalvaFenAuthDTO.access_token);
            request.Headers.Add("X-SATO-APF-REFRESH-TOKEN", dalvaFenAuthDTO.refresh_token);
            request.Headers.Add("X-SATO-APF-CLIENT-ID", appSettings.DalvaFenAuthClientID);
            request.Headers.Add("X-SATO-APF-AUTH-TYPE", "access_token");

            return request;
        }
    }
}
