/*
 * Exercises the printer folder tree through the PrinterDirectory routes on the shared host, where
 * the tree lives on from test to test and the seeded root folder has key 1. Tests build folders
 * with CreateDir, which posts the new folder and then finds its key by title in the full tree, so
 * titles must differ across the class. The last test switches the printer database to the shared
 * file and back, checking that each file keeps its own printers.
 */
using Newtonsoft.Json.Linq;

namespace BackEnd.Tests
{
    [Collection("host")]
    public class PrinterDirectoryTests
    {
        private readonly BackEndHost _host;

        public PrinterDirectoryTests(BackEndHost host)
        {
            _host = host;
        }

        private async Task<int> CreateDir(string title, string parentKey)
        {
            // SelectedKeys holds the parent's key as text; the route answers a bare JSON boolean.
            JToken created = await _host.PostJson("api/PrinterDirectory/CreatePrinterDir", new { Title = title, FolderColor = "112233", SelectedKeys = new[] { parentKey } });
            Assert.True((bool)created);
            JToken all = await _host.GetJson("api/PrinterDirectory");
            // $..title searches every depth; a title value's parent is its property, and that
            // property's parent is the folder object holding the key. Single() throws if two
            // folders share the title.
            return all.SelectTokens("$..title").Where(t => (string)t == title).Select(t => (int)t.Parent.Parent["key"]).Single();
        }

        [Fact]
        public async Task GetPrinterDir_seeds_the_root_folder()
        {
            JToken all = await _host.GetJson("api/PrinterDirectory");
            // The seeded root has key 1 and title M2611.
            Assert.Contains(all, d => (int)d["key"] == 1 && (string)d["title"] == "M2611");
        }

        [Fact]
        public async Task CreatePrinterDir_adds_a_top_folder_and_a_subfolder_that_GetPrinterDir_finds()
        {
            int top = await CreateDir("Warehouse", "1");
            // The subfolder's parent is the key CreateDir returned for the top folder.
            int sub = await CreateDir("Dock", top.ToString());
            JToken found = await _host.GetJson($"api/PrinterDirectory/{sub}");
            Assert.Equal("Dock", (string)found["title"]);
            JToken parent = await _host.GetJson($"api/PrinterDirectory/{top}");
            Assert.Contains(parent["children"], c => (int)c["key"] == sub);
        }

        [Fact]
        public async Task UpdatePrinterDir_renames_a_subfolder()
        {
            int top = await CreateDir("Office", "1");
            int sub = await CreateDir("Desk", top.ToString());
            // For an update, SelectedKeys names the folder being changed, not a parent.
            JToken updated = await _host.PostJson("api/PrinterDirectory/UpdatePrinterDir", new { Title = "Counter", FolderColor = "445566", SelectedKeys = new[] { sub.ToString() } });
            Assert.True((bool)updated);
            JToken found = await _host.GetJson($"api/PrinterDirectory/{sub}");
            Assert.Equal("Counter", (string)found["title"]);
            Assert.Equal("445566", (string)found["folderColor"]);
        }

        [Fact]
        public async Task DeletePrinterDir_removes_a_folder_and_keeps_the_root()
        {
            int top = await CreateDir("Temporary", "1");
            // Deleting the root together with another folder still leaves the root in place.
            JToken deleted = await _host.PostJson("api/PrinterDirectory/DeletePrinterDir", new { SelectedKeys = new[] { top.ToString(), "1" } });
            Assert.True((bool)deleted);
            JToken all = await _host.GetJson("api/PrinterDirectory");
            Assert.DoesNotContain(all, d => (int)d["key"] == top);
            Assert.Contains(all, d => (int)d["key"] == 1);
        }

        [Fact]
        public async Task DeletePrinterDir_moves_the_printers_of_the_folders_below_a_deleted_subfolder_to_the_root()
        {
            int top = await CreateDir("Plant", "1");
            int sub = await CreateDir("Line", top.ToString());
            int leaf = await CreateDir("Station", sub.ToString());
            // The printer is filed in the leaf, two levels below the top folder.
            await _host.Send(HttpMethod.Post, "api/Printer/new", new { printername = "Station printer", deviceinterface = "TCPIP", ipaddress = "10.8.8.1", folderKey = new[] { leaf.ToString() } });
            Assert.True((bool)await _host.PostJson("api/PrinterDirectory/DeletePrinterDir", new { SelectedKeys = new[] { sub.ToString() } }));
            // The second details entry holds the IP address, which picks out this printer.
            JToken printer = (await _host.GetJson("api/Printer")).Single(p => (string)p["details"][1]["value"] == "10.8.8.1");
            // Deleting the middle folder took the leaf with it, and the printer was moved to the
            // root folder key "1".
            Assert.Equal(new[] { "1" }, printer["folderKey"].ToObject<string[]>());
        }

        [Fact]
        public async Task UpdateNewDirList_replaces_the_whole_tree()
        {
            JToken all = await _host.GetJson("api/PrinterDirectory");
            // The current tree plus one extra folder is sent as the full replacement.
            var list = all.ToObject<List<JObject>>();
            list.Add(JObject.FromObject(new { Key = 900, Title = "Replaced", FolderColor = "000000", OrderPos = 99, Droppable = true }));
            Assert.True((bool)await _host.PostJson("api/PrinterDirectory/UpdateNewDirList", new { DirectoryList = list }));
            JToken after = await _host.GetJson("api/PrinterDirectory");
            Assert.Equal(list.Count, after.Count());
            Assert.Equal("Replaced", (string)after.Last["title"]);

            // An empty list is refused with false and leaves the tree as it was.
            Assert.False((bool)await _host.PostJson("api/PrinterDirectory/UpdateNewDirList", new { DirectoryList = new object[0] }));
            Assert.Equal(list.Count, (await _host.GetJson("api/PrinterDirectory")).Count());
        }

        [Fact]
        public async Task The_shared_printer_database_preference_switches_the_printer_file()
        {
            JToken prefs = await _host.GetJson("api/AppPreferences");
            // The first record's appPreference object is edited and sent back whole.
            JToken preference = prefs[0]["appPreference"];
            await _host.Send(HttpMethod.Post, "api/Printer/new", new { printername = "Local", deviceinterface = "TCPIP", ipaddress = "10.9.9.1" });

            preference["generalSettings"]["useSharedPrinterDB"] = true;
            await _host.PostJson("api/AppPreferences/UpdateAppPreference", preference);
            await _host.Send(HttpMethod.Post, "api/Printer/new", new { printername = "Shared", deviceinterface = "TCPIP", ipaddress = "10.9.9.2" });
            JToken shared = await _host.GetJson("api/Printer");
            // With the switch on, the printer file lives at this fixed system path.
            Assert.True(File.Exists("/usr/share/SATO/AIOTv2DB/AIOTV2Printer.db"));

            preference["generalSettings"]["useSharedPrinterDB"] = false;
            await _host.PostJson("api/AppPreferences/UpdateAppPreference", preference);
            JToken local = await _host.GetJson("api/Printer");

            // Each list holds only the printer added while its database was in use.
            Assert.Contains(shared, p => (string)p["printername"] == "Shared");
            Assert.DoesNotContain(shared, p => (string)p["printername"] == "Local");
            Assert.Contains(local, p => (string)p["printername"] == "Local");
            Assert.DoesNotContain(local, p => (string)p["printername"] == "Shared");
        }
    }
}
