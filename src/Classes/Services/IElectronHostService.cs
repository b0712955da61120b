/*
 * Declares an async startup hook, an async logout taking a URL, and a handler receiving an
 * HttpContext for a callback request.
 */
using ElectronNET.API;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration.UserSecrets;
using System.Text.Json;
using System.Threading.Tasks;

namespace AIOTV2.Classes.Services
{
    public interface IElectronHostService
    {
        Task InitAsync();
        Task IDAuthSilentLogoutAsync(string logoutURL);
        Task HandleAuthzCallback(HttpContext context);
    }
}
