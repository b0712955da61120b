// Plain stand-in for a label printer: starts StandInPrinter on 127.0.0.1 until stopped.
// Usage: dotnet run --project stubs/PrinterStandIn -- [--port 9100] [--model "CL4NX 203dpi"]
//        [--serial SN] [--auth] [--password 0000] [--usb] [--address 127.0.0.2] [--https]
// --usb prints the pseudo-terminal path; --https serves the printer's configuration list on port 443.
using PrinterStandIn;

var options = new StandInPrinter.Options();
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port": options.Port = int.Parse(args[++i]); break;
        case "--model": options.Model = args[++i]; break;
        case "--serial": options.Serial = args[++i]; break;
        case "--auth": options.AuthenticationEnabled = true; break;
        case "--password": options.Password = args[++i]; break;
        case "--usb": options.Usb = true; break;
        case "--address": options.Address = args[++i]; break;
        case "--https": options.Https = true; break;
        default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
    }
}
using var printer = new StandInPrinter(options);
printer.Start();
Console.WriteLine($"stand-in printer {options.Model} on {options.Address}:{printer.Port}" + (printer.UsbPath != null ? $", USB port {printer.UsbPath}" : ""));
var stop = new ManualResetEventSlim();
Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
stop.Wait();
return 0;
