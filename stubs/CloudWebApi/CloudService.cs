// Working replacement for the maker's cloud web API, written from the back end's requests and the
// replies it parses. It keeps users, authentication codes, machines, app logs and firmware MD5
// records in memory, starting from the seed data file beside it, and answers from them.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CloudWebApi
{
    public sealed class CloudService : IAsyncDisposable
    {
        private static readonly TimeSpan CodeLifetime = TimeSpan.FromMinutes(10);

        public WebApplication App { get; }
        public ConcurrentDictionary<string, JsonObject> Users { get; } = new ConcurrentDictionary<string, JsonObject>();
        public ConcurrentDictionary<string, (string Code, DateTime Expires)> AuthenticationCodes { get; } = new ConcurrentDictionary<string, (string, DateTime)>();
        public ConcurrentDictionary<string, JsonObject> Machines { get; } = new ConcurrentDictionary<string, JsonObject>();
        public ConcurrentQueue<JsonObject> AppLogs { get; } = new ConcurrentQueue<JsonObject>();
        public ConcurrentDictionary<string, string> FirmwareMD5 { get; } = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private readonly JsonObject _seed;
        private readonly TextWriter _mail;

        private CloudService(string url, string seedFile, TextWriter mail)
        {
            _seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
            _mail = mail;
            foreach (JsonNode record in _seed["firmwareMD5"].AsArray())
            {
                FirmwareMD5[(string)record["firmwareVer"]] = (string)record["md5"];
            }

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            App = builder.Build();
            Map(App);
        }

        public static CloudService Start(string url, string seedFile, TextWriter mail = null)
        {
            var service = new CloudService(url, seedFile, mail ?? TextWriter.Null);
            service.App.StartAsync().GetAwaiter().GetResult();
            return service;
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }

        private static IResult Reply(string code, string message = null, object obj = null) =>
            Results.Json(new { ResponseCode = code, ResponseMessage = message, ResponseObj = obj });

        private static string Key(string email) => (email ?? "").Trim().ToLowerInvariant();

        private void Map(WebApplication app)
        {
            app.MapGet("/ping", () => "pong");
            app.MapGet("/newfeatures/{version}/{language}", (string version, string language) =>
                Results.Content($"<html><body><h1>What's new in {version}</h1><p>lang={language}</p></body></html>", "text/html"));

            var api = app.MapGroup("/api/{appVersion}");

            api.MapPost("/RegisterUser", async (HttpRequest request) =>
            {
                JsonObject body = (await JsonNode.ParseAsync(request.Body)).AsObject();
                JsonObject user = body["users"]?.AsObject();
                string email = Key((string)user?["Email"]);
                if (email == "")
                {
                    return Reply("GEN003", "Email is required.");
                }
                user = user.DeepClone().AsObject();
                user["ComputerId"] = (string)body["computerId"];
                user["CreatedDateTime"] = DateTime.UtcNow.ToString("o");
                return Users.TryAdd(email, user) ? Reply("GEN000") : Reply("UMF006", "User already exists.");
            });

            api.MapPut("/UpdateUser", async (HttpRequest request) =>
            {
                JsonObject user = (await JsonNode.ParseAsync(request.Body)).AsObject();
                string email = Key((string)user["Email"]);
                if (!Users.TryGetValue(email, out JsonObject stored))
                {
                    return Reply("UMF003", "User not found.");
                }
                foreach (var field in user.ToList())
                {
                    if (field.Value != null && field.Key != "Email")
                    {
                        stored[field.Key] = field.Value.DeepClone();
                    }
                }
                stored["UpdatedDateTime"] = DateTime.UtcNow.ToString("o");
                return Reply("GEN000");
            });

            api.MapGet("/GetUserByEmail", (string email) =>
                Users.TryGetValue(Key(email), out JsonObject user) ? Reply("GEN000", null, user) : Reply("UMF003", "User not found."));

            api.MapPost("/GetAuthenticationCodeByEmail", (string email) =>
            {
                if (!Users.ContainsKey(Key(email)))
                {
                    return Reply("UMF003", "User not found.");
                }
                string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                AuthenticationCodes[Key(email)] = (code, DateTime.UtcNow + CodeLifetime);
                _mail.WriteLine($"authentication code for {Key(email)}: {code}");
                return Reply("GEN000", "The authentication code was sent.");
            });

            api.MapPost("/VerifyAuthenticationCode", (string authCode, string email) =>
            {
                if (!AuthenticationCodes.TryGetValue(Key(email), out var issued) || issued.Code != authCode)
                {
                    return Reply("UMF004", "Invalid authentication code.");
                }
                AuthenticationCodes.TryRemove(Key(email), out _);
                if (issued.Expires < DateTime.UtcNow)
                {
                    return Reply("UMF005", "Expired authentication code.");
                }
                if (Users.TryGetValue(Key(email), out JsonObject user))
                {
                    user["Auth_Cd"] = authCode;
                }
                return Reply("GEN000");
            });

            api.MapPost("/GetVersionInfo", (string appVersion) =>
                Results.Json(new { CurrentVersion = appVersion, LatestVersion = (string)_seed["latestVersion"] }));

            api.MapPost("/RegisterMachines", async (HttpRequest request) =>
            {
                JsonObject machine = (await JsonNode.ParseAsync(request.Body)).AsObject();
                string id = (string)machine["MachineID"];
                if (string.IsNullOrEmpty(id))
                {
                    return Results.Text("MachineID is required.");
                }
                machine["RegisteredDateTime"] = DateTime.UtcNow.ToString("o");
                Machines[id] = machine;
                return Results.Text("SUCCESS_REGISTER_MACHINE");
            });

            api.MapPost("/GetAccessRightsList", (string email) => Results.Json(new
            {
                accessRightsList = _seed["accessRights"].AsArray().Where(r => Key((string)r["email"]) == Key(email)).ToList(),
            }));

            api.MapPost("/GetUACFunctionKeys", (string userType) =>
            {
                JsonArray keys = _seed["uacFunctionKeys"][userType ?? ""]?.AsArray() ?? new JsonArray();
                return Results.Json(keys.Select(k => new { functionKey = (string)k }));
            });

            api.MapPost("/SyncEasyRFIDConfigTable", () => Results.Json(new
            {
                easyRFIDConfigList = _seed["easyRFIDConfig"],
                easyRFIDRegionList = _seed["easyRFIDRegion"],
            }));

            api.MapGet("/GetAllSaveAndApplyConversion_CLNX_ZEUS", () => Results.Json(_seed["saveAndApplyConversion"]));

            api.MapPost("/SyncAppLogging", async (HttpRequest request) =>
            {
                JsonObject logs = (await JsonNode.ParseAsync(request.Body)).AsObject();
                int count = 0;
                foreach (var list in logs)
                {
                    foreach (JsonNode record in list.Value?.AsArray() ?? new JsonArray())
                    {
                        JsonObject entry = record.DeepClone().AsObject();
                        entry["Kind"] = list.Key;
                        AppLogs.Enqueue(entry);
                        count++;
                    }
                }
                return count > 0 ? Reply("GEN000", $"{count} records stored.") : Reply("ALE001", "Nothing to store.");
            });

            api.MapPost("/GetFirmwareMD5ByFirmwareVer", (string firmwareVer) =>
                FirmwareMD5.TryGetValue(firmwareVer ?? "", out string md5)
                    ? Results.Json(new { FirmwareVer = firmwareVer, MD5 = md5 })
                    : Results.Json(new { FirmwareVer = firmwareVer, MD5 = (string)null }));

            api.MapPost("/GetPrinterModelSeriesBySeries", (string series) =>
            {
                string folder = (string)_seed["printerSeriesFolders"][series ?? ""];
                return folder == null
                    ? Results.Json(new { PrinterModel = series, PrinterSeries = series, Error = "Unknown series." })
                    : Results.Json(new { PrinterModel = series, PrinterSeries = folder, Error = "" });
            });
        }
    }
}
