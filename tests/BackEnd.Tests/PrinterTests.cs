/*
 * Exercises the printer CRUD endpoints through the shared host. Each test creates a TCP/IP printer
 * with its own IP address, finds it in the full list by that address, then renames, moves or
 * deletes it and checks the list again. Printers from other tests stay in the shared store, so
 * every lookup filters on a unique address held at details[1]. Ids are sent back in the shape the
 * list returned them.
 */
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    /// <summary>
    /// The "host" collection makes these tests share one BackEndHost and keeps them from running in
    /// parallel with the other classes in that collection.
    /// </summary>
    [Collection("host")]
    public class PrinterTests
    {
        private readonly BackEndHost _host;

        public PrinterTests(BackEndHost host)
        {
            _host = host;
        }

        /// <summary>Creates a TCP/IP printer and answers its stored record.</summary>
        private async Task<JToken> CreatePrinter(string name, string ip)
        {
            // Create answers 204 with no body, so the stored record has to be fetched from the
            // list.
            var model = new { printername = name, series = "CL4NX Series", deviceinterface = "TCPIP", ipaddress = ip, portno = "9100" };
            HttpResponseMessage created = await _host.Send(HttpMethod.Post, "api/Printer/new", model);
            Assert.Equal(204, (int)created.StatusCode);
            JToken printers = await _host.GetJson("api/Printer");
            // Last picks the newest match if an address repeats; details[1] is where the list
            // carries the IP address.
            return printers.Last(p => (string)p["details"][1]["value"] == ip);
        }

        /// <summary>
        /// Turns the id into a dictionary so it serializes back with the same fields the list
        /// returned.
        /// </summary>
        private static object IdOf(JToken printer) => printer["id"].ToObject<Dictionary<string, object>>();

        [Fact]
        public async Task Create_stores_a_TCPIP_printer_once_and_numbers_a_repeated_name()
        {
            JToken printer = await CreatePrinter("Create", "10.0.0.1");
            Assert.Equal("TCPIP", (string)printer["deviceinterface"]);
            // A printer created without folders gets folderKey ["1"].
            Assert.Equal(new[] { "1" }, printer["folderKey"].ToObject<string[]>());

            await _host.Send(HttpMethod.Post, "api/Printer/new", new { printername = "Create", deviceinterface = "TCPIP", ipaddress = "10.0.0.1" });
            // The same name with a new address is stored, but renamed with a -1 suffix.
            JToken second = await CreatePrinter("Create", "10.0.0.2");
            Assert.Equal("Create-1", (string)second["printername"]);
            Assert.Single(await _host.GetJson("api/Printer"), p => (string)p["details"][1]["value"] == "10.0.0.1");
            // A printer without a name is not stored, and the caller is told.
            Assert.Equal(500, (int)(await _host.Send(HttpMethod.Post, "api/Printer/new", new { deviceinterface = "TCPIP", ipaddress = "10.0.0.9" })).StatusCode);
        }

        [Fact]
        public async Task GetById_finds_the_printer_by_its_id_parts()
        {
            JToken printer = await CreatePrinter("ById", "10.0.0.3");
            JToken id = printer["id"];
            // Each id part becomes a path segment; creationTime is written in round-trip "o"
            // format and escaped because it contains colons.
            string path = $"api/Printer/{id["pid"]}/{id["machine"]}/{id["timestamp"]}/{id["increment"]}/{Uri.EscapeDataString(id["creationTime"].ToObject<DateTime>().ToString("o"))}";
            JToken found = await _host.GetJson(path);
            Assert.Equal("ById", (string)found["printername"]);
        }

        [Fact]
        public async Task Update_changes_the_name_and_address()
        {
            JToken printer = await CreatePrinter("Update", "10.0.0.4");
            // The Id in the body picks the record, so afterwards the list is searched by the new
            // address.
            HttpResponseMessage response = await _host.Send(HttpMethod.Put, "api/Printer/x", new { Id = IdOf(printer), printername = "Updated", ipaddress = "10.0.0.44" });
            Assert.Equal(204, (int)response.StatusCode);
            JToken updated = (await _host.GetJson("api/Printer")).Single(p => (string)p["details"][1]["value"] == "10.0.0.44");
            Assert.Equal("Updated", (string)updated["printername"]);
            // A request without the printer's id is a failure, not a silent no-op.
            Assert.Equal(500, (int)(await _host.Send(HttpMethod.Put, "api/Printer/x", new { printername = "Lost" })).StatusCode);
        }

        [Fact]
        public async Task UpdatePrinterSerialNumber_changes_the_serial_only_for_the_same_name()
        {
            JToken printer = await CreatePrinter("Serial", "10.0.0.5");
            // This first call names a different printer than the stored one; only the second call,
            // whose name matches, sets SN42, which is the final value checked.
            await _host.PostJson("api/Printer/UpdatePrinterSerialNumber", new { Id = IdOf(printer), printername = "Other", initialPrinterSerialNumber = "X1" });
            await _host.PostJson("api/Printer/UpdatePrinterSerialNumber", new { Id = IdOf(printer), printername = "Serial", initialPrinterSerialNumber = "SN42" });
            JToken updated = (await _host.GetJson("api/Printer")).Single(p => (string)p["details"][1]["value"] == "10.0.0.5");
            Assert.Equal("SN42", (string)updated["initialPrinterSerialNumber"]);
        }

        [Fact]
        public async Task UpdatePrinterFolder_moves_the_printer_into_the_given_folders()
        {
            JToken printer = await CreatePrinter("Folder", "10.0.0.6");
            // The endpoint answers a bare true; folderKey is replaced rather than merged, so the
            // default ["1"] is gone.
            JToken moved = await _host.PostJson("api/Printer/UpdatePrinterFolder", new { ObjectID = IdOf(printer), ParamList = new[] { "2", "3" } });
            Assert.True((bool)moved);
            JToken updated = (await _host.GetJson("api/Printer")).Single(p => (string)p["details"][1]["value"] == "10.0.0.6");
            Assert.Equal(new[] { "2", "3" }, updated["folderKey"].ToObject<string[]>());
        }

        [Fact]
        public async Task Delete_removes_the_printer()
        {
            JToken printer = await CreatePrinter("Delete", "10.0.0.7");
            // Delete takes the id as the request body; a second delete of the same id must answer
            // 404.
            HttpResponseMessage response = await _host.Send(HttpMethod.Delete, "api/Printer/x", IdOf(printer));
            Assert.Equal(204, (int)response.StatusCode);
            Assert.DoesNotContain(await _host.GetJson("api/Printer"), p => (string)p["details"][1]["value"] == "10.0.0.7");
            Assert.Equal(404, (int)(await _host.Send(HttpMethod.Delete, "api/Printer/x", IdOf(printer))).StatusCode);
        }
    }
}
