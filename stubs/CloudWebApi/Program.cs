// Working replacement for the cloud web API: dotnet run --project stubs/CloudWebApi [-- --urls http://127.0.0.1:5101]
// Authentication codes that the real service would e-mail are printed on standard output.
using CloudWebApi;

string url = args.SkipWhile(a => a != "--urls").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5101";
await using var cloud = CloudService.Start(url, Path.Combine(AppContext.BaseDirectory, "CloudWebApi.seed.json"), Console.Out);
Console.WriteLine("cloud web API on " + url);
await cloud.App.WaitForShutdownAsync();
