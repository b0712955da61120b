using System.Runtime.InteropServices;
using System.Text;
using AIOTV2;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>
    /// The back end as Program.CreateWebHostBuilder builds it, on a loopback port, with a home
    /// folder of its own so that each run starts from empty local databases.
    /// </summary>
    public sealed class BackEndHost : IDisposable
    {
        public const string Url = "http://127.0.0.1:5055";
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "backend-tests-" + Guid.NewGuid().ToString("N"));

        private readonly IWebHost _host;
        public HttpClient Client { get; } = new HttpClient { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromSeconds(120) };

        public BackEndHost()
        {
            foreach (string folder in new[] { "Documents", ".config", ".local/share", ".fonts" })
            {
                Directory.CreateDirectory(Path.Combine(Home, folder));
            }
            // The user's font folder holds a TrueType font, as install.sh gives the real home.
            File.Copy("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", Path.Combine(Home, ".fonts", "DejaVuSans.ttf"));
            // The native stand-ins read the C environment, which Environment.SetEnvironmentVariable
            // does not reach.
            Environment.SetEnvironmentVariable("HOME", Home);
            setenv("HOME", Home, 1);
            // A fresh copy of the Config database that the install step puts in place.
            string configDb = Path.Combine("/usr/share/SATO/AIOTv2DB", "AIOTV2Config.db");
            Directory.CreateDirectory(Path.GetDirectoryName(configDb));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "AIOTV2Config.db"), configDb, true);
            File.Delete(Path.Combine("/usr/share/SATO/AIOTv2DB", "AIOTV2Printer.db"));
            _host = AIOTV2.Program.CreateWebHostBuilder(new string[0]).UseUrls(Url).Build();
            _host.Start();
        }

        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        public async Task<JToken> GetJson(string path)
        {
            HttpResponseMessage response = await Client.GetAsync(path);
            Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
            return JToken.Parse(await response.Content.ReadAsStringAsync());
        }

        public async Task<JToken> PostJson(string path, object body = null)
        {
            var content = new StringContent(JsonConvert.SerializeObject(body ?? new { }), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await Client.PostAsync(path, content);
            string text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {text}");
            return text.Length == 0 ? JValue.CreateNull() : JToken.Parse(text);
        }

        /// <summary>Posts JSON and answers the body as it came, for jobs that return plain strings.</summary>
        public async Task<string> PostText(string path, object body)
        {
            HttpResponseMessage response = await Send(HttpMethod.Post, path, body);
            string text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, $"{path}: {(int)response.StatusCode} {text}");
            return text;
        }

        public async Task<HttpResponseMessage> Send(HttpMethod method, string path, object body)
        {
            var request = new HttpRequestMessage(method, path)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"),
            };
            return await Client.SendAsync(request);
        }

        public void Dispose()
        {
            _host.StopAsync().Wait(TimeSpan.FromSeconds(10));
            _host.Dispose();
        }
    }

    internal static class JTokenExtensions
    {
        /// <summary>A property by name in any letter case, as the jobs' JSON names vary.</summary>
        public static JToken Get(this JToken token, string name) => ((JObject)token).GetValue(name, StringComparison.OrdinalIgnoreCase);
    }

    [CollectionDefinition("host")]
    public class HostCollection : ICollectionFixture<BackEndHost>
    {
    }
}
