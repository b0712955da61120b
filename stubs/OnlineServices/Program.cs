// Starts the sign-in stand-in (https://127.0.0.1:5443), the ticket service (https://127.0.0.1:443, reached as
// local.zendesk.com) and the firmware app storage (http://127.0.0.1:5102):
//   dotnet run --project stubs/OnlineServices
// The TLS certificate is the one install.sh made and had this machine trust.
using OnlineServices;

await using var services = OnlineServiceHost.Start(Path.Combine(AppContext.BaseDirectory, "OnlineServices.seed.json"));
Console.WriteLine("sign-in on https://127.0.0.1:5443, tickets on https://127.0.0.1:443, app storage on http://127.0.0.1:5102");
await services.App.WaitForShutdownAsync();
