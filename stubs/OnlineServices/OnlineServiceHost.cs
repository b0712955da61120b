// Three outside services on this machine, written from the back end's requests and the replies it parses:
// - the sign-in service: a plain stand-in that signs in the accounts of the seed file, issues and
//   refreshes tokens, ends sessions and answers the printer passwords it holds;
// - the ticket service: a working replacement that keeps uploaded files and the requests made with them;
// - the firmware app storage: a working replacement that authenticates the configured company, lists
//   its apps and serves each app's manifest.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Web;

namespace OnlineServices
{
    public sealed class OnlineServiceHost : IAsyncDisposable
    {
        public const string CertificateFolder = "/usr/local/share/backend-standins";
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);

        public WebApplication App { get; }

        /// <summary>Sign-in sessions by access token, and the access token each refresh token belongs to.</summary>
        public ConcurrentDictionary<string, (string UserId, string RefreshToken, DateTime Expires)> Sessions { get; } = new();
        public ConcurrentDictionary<string, string> RefreshTokens { get; } = new();

        /// <summary>Uploaded files by token, and the requests recorded.</summary>
        public ConcurrentDictionary<string, (string FileName, byte[] Data)> Uploads { get; } = new();
        public ConcurrentQueue<JsonObject> Requests { get; } = new();

        /// <summary>App storage sessions: access token to session id.</summary>
        public ConcurrentDictionary<string, string> StorageSessions { get; } = new();

        private readonly JsonObject _seed;

        private OnlineServiceHost(string seedFile)
        {
            _seed = JsonNode.Parse(File.ReadAllText(seedFile)).AsObject();
            var certificate = X509Certificate2.CreateFromPemFile(Path.Combine(CertificateFolder, "cert.pem"), Path.Combine(CertificateFolder, "key.pem"));
            certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(System.Net.IPAddress.Loopback, 5443, listen => listen.UseHttps(certificate));
                kestrel.Listen(System.Net.IPAddress.Loopback, 443, listen => listen.UseHttps(certificate));
                kestrel.Listen(System.Net.IPAddress.Loopback, 5102);
            });
            App = builder.Build();
            MapSignIn(App);
            MapTickets(App);
            MapAppStorage(App);
        }

        public static OnlineServiceHost Start(string seedFile)
        {
            var host = new OnlineServiceHost(seedFile);
            host.App.StartAsync().GetAwaiter().GetResult();
            return host;
        }

        public async ValueTask DisposeAsync()
        {
            await App.StopAsync();
            await App.DisposeAsync();
        }

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();

        private JsonNode Account(string userId) =>
            _seed["signIn"]["accounts"].AsArray().FirstOrDefault(a => string.Equals((string)a["user_id"], userId, StringComparison.OrdinalIgnoreCase));

        /// <summary>Opens a session for the account and answers its tokens.</summary>
        public (string AccessToken, string Expires, string RefreshToken) SignIn(string userId)
        {
            string access = NewToken(), refresh = NewToken();
            DateTime expires = DateTime.UtcNow + TokenLifetime;
            Sessions[access] = ((string)Account(userId)["user_id"], refresh, expires);
            RefreshTokens[refresh] = access;
            return (access, expires.ToString("o"), refresh);
        }

        private (string UserId, string RefreshToken, DateTime Expires)? SessionOf(HttpRequest request)
        {
            string access = request.Headers["X-SATO-APF-ACCESS-TOKEN"];
            return access != null && Sessions.TryGetValue(access, out var session) && session.Expires > DateTime.UtcNow ? session : null;
        }

        private void MapSignIn(WebApplication app)
        {
            var page = (string title, string body) => Results.Content($"<html><head><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html");

            app.MapGet("/", () => page("Sign-in", "<p>Sign-in stand-in</p>"));
            app.MapGet("/login", (string redirect_uri) => page("Sign in",
                $"<form method='post' action='/login'><input name='user_id'/><input type='hidden' name='redirect_uri' value='{HttpUtility.HtmlAttributeEncode(redirect_uri ?? "")}'/><button>Sign in</button></form>"));

            // A known account gets a session and goes back with code C001 and its tokens; any other gets C002.
            app.MapPost("/login", async (HttpRequest request) =>
            {
                IFormCollection form = await request.ReadFormAsync();
                string target = string.IsNullOrEmpty(form["redirect_uri"]) ? "/success" : form["redirect_uri"].ToString();
                string separator = target.Contains('?') ? "&" : "?";
                if (Account(form["user_id"]) == null)
                {
                    return Results.Redirect(target + separator + "code=C002");
                }
                var (access, expires, refresh) = SignIn(form["user_id"]);
                return Results.Redirect($"{target}{separator}code=C001&access_token={access}&access_token_expires={HttpUtility.UrlEncode(expires)}&refresh_token={refresh}");
            });

            app.MapGet("/logout", () => Results.Redirect("/login"));
            app.MapGet("/success", () => page("Signed in", "<p>You can close this window.</p>"));
            app.MapGet("/failure", () => page("Sign-in failed", ""));
            app.MapGet("/invalid", () => page("Invalid sign-in request", ""));

            // U003: a refresh token that this service issued gets new tokens in the headers and the account body.
            app.MapPost("/api/{version}/user/refresh_token", (HttpRequest request, HttpResponse response) =>
            {
                string refresh = request.Headers["X-SATO-APF-REFRESH-TOKEN"];
                if (refresh == null || !RefreshTokens.TryRemove(refresh, out string oldAccess) || !Sessions.TryRemove(oldAccess, out var session))
                {
                    return Results.Json(new { error = "invalid_token" }, statusCode: 401);
                }
                var (access, expires, newRefresh) = SignIn(session.UserId);
                response.Headers["X-SATO-APF-ACCESS-TOKEN"] = access;
                response.Headers["X-SATO-APF-ACCESS-TOKEN-EXPIRES"] = expires;
                response.Headers["X-SATO-APF-REFRESH-TOKEN"] = newRefresh;
                return Results.Json(Account(session.UserId));
            });

            // U005: ends the session of the access token.
            app.MapPost("/api/{version}/user/logout", (HttpRequest request) =>
            {
                var session = SessionOf(request);
                if (session == null)
                {
                    return Results.Json(new { error = "invalid_token" }, statusCode: 401);
                }
                Sessions.TryRemove(request.Headers["X-SATO-APF-ACCESS-TOKEN"], out _);
                RefreshTokens.TryRemove(session.Value.RefreshToken, out _);
                return Results.Json(new { result = "logged_out" });
            });

            // P003: the passwords held for each serial number asked for.
            app.MapPost("/api/{version}/printer_password/get", async (HttpRequest request) =>
            {
                if (SessionOf(request) == null)
                {
                    return Results.Json(new { error = "invalid_token" }, statusCode: 401);
                }
                JsonNode body = await JsonNode.ParseAsync(request.Body);
                var results = new JsonArray();
                foreach (JsonNode printer in body["printers"].AsArray())
                {
                    string serial = (string)printer["serial_number"];
                    JsonNode held = _seed["signIn"]["printerPasswords"].AsArray().FirstOrDefault(p => (string)p["usb_serial_number"] == serial);
                    JsonObject result = held?.DeepClone().AsObject() ?? new JsonObject { ["usb_serial_number"] = serial };
                    result["status"] = held == null ? 404 : 200;
                    results.Add(result);
                }
                return Results.Json(new JsonObject { ["results"] = results });
            });
        }

        private void MapTickets(WebApplication app)
        {
            app.MapPost("/api/v2/uploads.json", async (HttpRequest request, string filename) =>
            {
                using var data = new MemoryStream();
                await request.Body.CopyToAsync(data);
                if (data.Length == 0 || string.IsNullOrEmpty(filename))
                {
                    return Results.Json(new { error = "RecordInvalid" }, statusCode: 422);
                }
                string token = NewToken();
                Uploads[token] = (filename, data.ToArray());
                return Results.Json(new { upload = new { token, attachment = new { file_name = filename, size = data.Length } } }, statusCode: 201);
            });

            app.MapPost("/api/v2/requests.json", async (HttpRequest request) =>
            {
                JsonObject body = (await JsonNode.ParseAsync(request.Body)).AsObject();
                JsonNode ticket = body["request"];
                bool uploadsKnown = (ticket?["comment"]?["uploads"]?.AsArray() ?? new JsonArray()).All(t => Uploads.ContainsKey((string)t));
                if (ticket?["subject"] == null || ticket["requester"]?["email"] == null || !uploadsKnown)
                {
                    return Results.Json(new { error = "RecordInvalid" }, statusCode: 422);
                }
                ticket["id"] = Requests.Count + 1;
                Requests.Enqueue(ticket.AsObject());
                return Results.Json(new { request = ticket }, statusCode: 201);
            });
        }

        private void MapAppStorage(WebApplication app)
        {
            JsonNode storage = _seed["appStorage"];

            app.MapPost("/{version}/auth", (string company_id, string login_id, string password, HttpResponse response) =>
            {
                if (company_id != (string)storage["company_id"] || login_id != (string)storage["login_id"] || password != (string)storage["password"])
                {
                    return Results.Json(new { status = 401, error_message = "authentication failed" }, statusCode: 401);
                }
                string token = NewToken(), session = NewToken();
                StorageSessions[token] = session;
                response.Headers["X-SATO-APP-STORAGE-NEXT-SESSION-ID"] = session;
                return Results.Json(new { status = 200, login_id, access_token = token });
            });

            bool Authorized(HttpRequest request) =>
                StorageSessions.TryGetValue(request.Headers["X-SATO-APP-STORAGE-ACCESS-TOKEN"].ToString(), out string session)
                && session == request.Headers["X-SATO-APP-STORAGE-SESSION-ID"];

            app.MapPost("/{version}/get_list", (HttpRequest request) =>
            {
                if (!Authorized(request))
                {
                    return Results.Json(new { status = 401, error_message = "not authenticated" }, statusCode: 401);
                }
                var data = storage["apps"].AsArray().Select(a => new
                {
                    id = (int)a["id"], directory = (string)a["directory"], summary = (string)a["summary"],
                    memo1 = (string)a["memo1"], extension = (string)a["extension"],
                }).ToList();
                return Results.Json(new { status = 200, count = data.Count, data });
            });

            app.MapPost("/{version}/dl_begin", (HttpRequest request, int file_id) =>
            {
                JsonNode found = storage["apps"].AsArray().FirstOrDefault(a => (int)a["id"] == file_id);
                if (!Authorized(request) || found == null)
                {
                    return Results.Json(new { status = 404, error_message = "no such file" }, statusCode: 404);
                }
                return Results.Json(new { id = file_id, status = 200, url = $"http://127.0.0.1:5102/manifests/{file_id}.json" });
            });

            app.MapGet("/manifests/{file}", (string file) =>
            {
                JsonNode found = storage["apps"].AsArray().FirstOrDefault(a => $"{(int)a["id"]}.json" == file);
                return found?["manifest"] == null ? Results.NotFound() : Results.Json(found["manifest"]);
            });
        }
    }
}
