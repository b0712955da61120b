/*
 * Builds HttpWebRequests against the DBWebAPIURL in ConfigurationHelper.AppSettings and returns
 * the raw HttpWebResponse for three endpoints: registering a user, fetching a firmware MD5 by
 * version and looking up a user by email. Every public method goes through GetAIOTWebRequest for
 * the shared method, agent, credential and header setup, then calls GetResponse synchronously.
 * ConfigurationHelper.Initialize must have run first, or AppSettings is null and the first member
 * access throws. Reading and disposing the returned response is left to the caller.
 */
using AIOTV2.Models;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Net.Http;

namespace AIOTV2.Classes.Helper
{
    public class AIOTWebAPIHelper
    {
        #region Public Methods

        public static HttpWebResponse RegisterUserAPI(User users)
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;

            string computerId = CommonHelper.GetComputerId();

            string baseURL = appSettings.DBWebAPIURL + "RegisterUser";

            HttpWebRequest httpWebRequest = GetAIOTWebRequest(baseURL, "POST");

            // The anonymous type serializes with its member names as keys, giving a body shaped
            // like {"users":{...},"computerId":"..."}.
            var userCustom = new { users, computerId };
            string _postData = JsonConvert.SerializeObject(userCustom);
            // Disposing the writer closes the request stream, which has to happen before
            // GetResponse so the whole body is sent.
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(_postData);
                streamWriter.Flush();
            }
            // GetResponse throws a WebException for error status codes instead of returning them.
            return (HttpWebResponse)httpWebRequest.GetResponse();
        }

        public static HttpWebResponse GetFirmwareMD5ByFirmwareVerAPI(string fileNameWithoutExt)
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;

            string baseURL = appSettings.DBWebAPIURL + "GetFirmwareMD5ByFirmwareVer?firmwareVer=" + fileNameWithoutExt;

            // Sent as POST with no body; the version travels only in the query string.
            HttpWebRequest httpWebRequest = GetAIOTWebRequest(baseURL, "POST");
            return (HttpWebResponse)httpWebRequest.GetResponse();
        }

        /// <summary>
        /// The email is URL-encoded, so a '+' in an address reaches the service as a '+'.
        /// </summary>
        public static HttpWebResponse GetUserByEmail(string email)
        {
            AppSettings appSettings = ConfigurationHelper.AppSettings;

            string baseURL = appSettings.DBWebAPIURL + "GetUserByEmail?email=" + Uri.EscapeDataString(email);

            HttpWebRequest httpWebRequest = GetAIOTWebRequest(baseURL, "GET");
            return (HttpWebResponse)httpWebRequest.GetResponse();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Generating http web request for AIOT api call
        /// </summary>
        private static HttpWebRequest GetAIOTWebRequest(string baseURL, string httpMethod, string contentType = "application/json; charset=utf-8")
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(baseURL);
            httpWebRequest.Method = httpMethod;
            httpWebRequest.UserAgent = "AIOT Client";
            httpWebRequest.UseDefaultCredentials = true;
            httpWebRequest.Accept = "*/*";
            //Add content type for non-GET methods
            if (httpMethod != "GET" && !string.IsNullOrEmpty(contentType))
            {
                httpWebRequest.ContentType = contentType;
            }
            return httpWebRequest;
        }

        #endregion Private Methods
    }
}
