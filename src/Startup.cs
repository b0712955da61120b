/*
 * Configures the web host behind the Electron window: MVC controllers with Newtonsoft JSON, a
 * React single-page app served from ClientApp, SignalR, CORS for the dev server, and the Electron
 * and config-file services as singletons. Configure first initializes the static helpers with the
 * configuration and the Electron host service, runs the startup tasks, and then builds the request
 * pipeline. The SPA fallback is registered last, so requests not matched by controllers, the auth
 * callback or the hub fall through to the React app. When the host begins stopping,
 * LiteDBHelper.Shutdown runs.
 */
using AIOTV2.Classes.Helper;
using AIOTV2.Classes.Services;
using ElectronNET.API;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.SpaServices.ReactDevelopmentServer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Http;
using Newtonsoft.Json;
using AIOTV2.Classes.Utils;
using System.Net.Http;
using System;
using AIOTV2.Classes;

namespace AIOTV2
{
    public class Startup
    {
        public IConfiguration _configuration { get; }
        public Startup(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        // For more information on how to configure your application, visit https://go.microsoft.com/fwlink/?LinkID=398940
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews();
            services.AddControllers().AddNewtonsoftJson(options =>
            {
                // Accepts JSON nested up to 1024 levels deep before the serializer rejects it.
                options.SerializerSettings.MaxDepth = 1024;
            });
            services.Configure<FormOptions>(options =>
            {
                options.MultipartBodyLengthLimit = long.MaxValue; // if don't set default value is: 128 MB
            });
            services.Configure<Microsoft.AspNetCore.Builder.IISServerOptions>(options =>
            {
                // Raises the IIS request body limit to int.MaxValue bytes, about 2 GB, when the
                // app is hosted under IIS.
                options.MaxRequestBodySize = int.MaxValue;
            });
            services.AddSpaStaticFiles(configuration =>
            {
                configuration.RootPath = "ClientApp/build";
            });
            services.AddCors(options => {
                // Because credentials are allowed, ASP.NET Core needs named origins rather than
                // any origin, so the React dev server's origin is listed explicitly.
                options.AddPolicy("CorsPolicy",
                    builder => builder.AllowAnyMethod()
                                      .AllowAnyHeader()
                                      .WithOrigins("http://localhost:3000")
                                      .AllowCredentials());
            });
            services.AddSignalR();
            // Registered as singletons, so the instance passed into Configure is the same one that
            // controllers receive.
            services.AddSingleton<IElectronHostService, ElectronHostService>();
            services.AddSingleton<IConfigFileService, ConfigFileService>();

            services.AddHttpClient();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostApplicationLifetime lifetime, IWebHostEnvironment env, IElectronHostService electronHostService)
        {
            // Runs before StartupExtendedTask.RunAllTask and before any request is served.
            ConfigurationHelper.Initialize(_configuration);
            CommonHelper.Initialize(electronHostService);

            StartupExtendedTask.RunAllTask();

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                app.UseExceptionHandler("/Error");
            }
            app.UseStaticFiles();
            app.UseSpaStaticFiles();
            // CORS comes before UseEndpoints so endpoint responses carry the CORS headers.
            app.UseCors("CorsPolicy");
            app.UseRouting();
            // LiteDBHelper.Shutdown is registered to run when the host begins stopping.
            lifetime.ApplicationStopping.Register(() =>
            {
                LiteDBHelper.Shutdown();
            });
            app.UseEndpoints(endpoints =>
            {
                // Receives the authorization redirect on the local host and passes the raw
                // HttpContext to the Electron service.
                endpoints.MapGet("/authz_callback", async context =>
                {
                    await electronHostService.HandleAuthzCallback(context);
                });
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller}/{action=Index}/{id?}");
                endpoints.MapControllers();
                // SignalR hub at taskHub, where clients join and leave per-task groups.
                endpoints.MapHub<TaskHub>("taskHub");
            });
            // Registered last, so it serves only requests that static files and endpoints did not
            // handle; in development it proxies to the React dev server started by the npm start
            // script.
            app.UseSpa(spa =>
            {
                spa.Options.SourcePath = "ClientApp";

                if (env.IsDevelopment())
                {
                    spa.UseReactDevelopmentServer(npmScript: "start");
                }
            });

            // Electron setup runs only when the app is launched inside Electron; the returned task
            // is not awaited, so Configure returns without waiting for it.
            if (HybridSupport.IsElectronActive)
            {
                electronHostService.InitAsync();
            }

        }
    }
}
