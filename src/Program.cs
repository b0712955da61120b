/*
 * Builds an ASP.NET Core web host configured by Startup, hooks it into Electron through
 * UseElectron, and runs it until shutdown, with Kestrel's request body size limit removed.
 */
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using ElectronNET.API;

namespace AIOTV2
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateWebHostBuilder(args).Build().Run();
        }

        public static IWebHostBuilder CreateWebHostBuilder(string[] args)
        {
            return WebHost.CreateDefaultBuilder(args)
                .UseStartup<Startup>()
                .UseElectron(args)
                .ConfigureKestrel(options =>
                {
                    options.Limits.MaxRequestBodySize = null; // localhost has no concern.
                });
        }
    }
}
