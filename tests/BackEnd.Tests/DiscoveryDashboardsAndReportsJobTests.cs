/*
 * Tests the started program end to end over HTTPS: discovery subnets and schedules, discovery
 * against the described network, switch clusters, dashboard connections, templates and graphs, map
 * tiles, report generation and the scheduled jobs. Each test logs in through the constructor,
 * builds what it needs with the Add helpers, and drives the API through Ok and Send, which both
 * carry the session cookie. Background work is checked by polling with WaitFor until a log line, a
 * file or an API answer appears. Stored report bodies are read straight from the database with
 * psql. E-mail is caught by a small SMTP receiver on a loopback port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Discovery (through the SNMP stand-in's App_Data/SnmpNetwork.xml), switch clusters,
    /// dashboards, map tiles, reports and the scheduled work, through the started program's API.
    /// </summary>
    [Collection("Started program")]
    public class DiscoveryDashboardsAndReportsJobTests
    {
        /// <summary>
        /// The shared started program, handed in by the xUnit collection; every request goes
        /// through its Send and Https.
        /// </summary>
        private readonly StartedProgram m_program;
        /// <summary>
        /// Holds the login cookie set in the constructor; each request passes it, so the whole test
        /// runs as the logged-in admin.
        /// </summary>
        private readonly CookieContainer m_session = new CookieContainer();
        /// <summary>
        /// Six hex characters of a new Guid, added to every name a test creates. Names that the
        /// program rejects as duplicates (dashboard addresses, report templates) then don't clash
        /// with those left by other tests or earlier runs.
        /// </summary>
        private readonly string m_unique = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// xUnit makes a new instance for each test, so every test logs in afresh and gets its own
        /// m_unique.
        /// </summary>
        public DiscoveryDashboardsAndReportsJobTests(StartedProgram program)
        {
            m_program = program;
            // The login call answers with the body "true" on success; the cookie it sets lands in
            // m_session.
            Assert.Equal("true", m_program.Send("POST", m_program.Https("api/Authentication/login?loginName=admin&password=admin"), m_session).Item2);
        }

        /// <summary>
        /// Adds two subnets without discovery running (IsEnabled false), widens the first and gives
        /// it both switches, then sets the second switch's subnets from the switch side. It checks
        /// that both ways of linking show in api/discovery together with the stored schedule, and
        /// that deletion works, including for an unknown id.
        /// </summary>
        [Fact]
        public void J15DiscoverySettingsKeepSubnetsTheirSwitchesAndTheSchedule()
        {
            // Parent location 1 and units 40 and 38 put both switches into one rack without
            // overlap.
            int rackId = AddRack(1, "J15" + m_unique);
            int sw1 = AddSwitch(rackId, "J15a" + m_unique, 40);
            int sw2 = AddSwitch(rackId, "J15b" + m_unique, 38);

            JToken first = Json(Ok("POST", "api/discovery/subnets", "{\"Name\":\"J15a" + m_unique + "\",\"StartIp\":\"10.15.1.1\",\"LastIp\":\"10.15.1.20\",\"Community\":\"public\",\"IsEnabled\":false,\"SwitchIds\":[" + sw1 + "]}"));
            int firstId = (int)first["Id"];
            Assert.Equal(new[] { sw1 }, first["SwitchIds"].Select(t => (int)t).ToArray());
            int secondId = (int)Json(Ok("POST", "api/discovery/subnets", "{\"Name\":\"J15b" + m_unique + "\",\"StartIp\":\"10.15.2.1\",\"LastIp\":\"10.15.2.9\",\"Community\":\"private\",\"IsEnabled\":false,\"SwitchIds\":[]}"))["Id"];

            JToken updated = Json(Ok("PUT", "api/discovery/subnets", "{\"Id\":" + firstId + ",\"Name\":\"J15c" + m_unique + "\",\"StartIp\":\"10.15.1.1\",\"LastIp\":\"10.15.1.30\",\"Community\":\"public\",\"IsEnabled\":false,\"SwitchIds\":[" + sw1 + "," + sw2 + "]}"));
            Assert.Equal("10.15.1.30", (string)updated["LastIp"]);
            // Links sw2 to both subnets from the switch's side. The later read of api/discovery
            // shows the result: the first subnet lists sw1 and sw2, the second only sw2.
            Ok("PUT", "api/discovery/switches/" + sw2 + "/subnets", "[" + firstId + "," + secondId + "]");
            // Sorted before comparing because the order of the answer isn't relied on.
            Assert.Equal(new[] { firstId, secondId }, Json(Ok("GET", "api/discovery/switches/" + sw2 + "/subnets")).Select(t => (int)t).OrderBy(i => i).ToArray());

            // The schedule is read back below through SchedulingConfig; only Type (2) and Hour (4)
            // are asserted.
            Ok("PUT", "api/discovery/schedule?type=2&frequency=1&monthInYear=1&dayOfWeek=3&dayInMonth=1&hour=4");
            JToken discovery = Json(Ok("GET", "api/discovery"));
            JToken stored = discovery["Subnets"].First(s => (int)s["Id"] == firstId);
            Assert.Equal("J15c" + m_unique, (string)stored["Name"]);
            Assert.Equal(new[] { sw1, sw2 }, stored["SwitchIds"].Select(t => (int)t).OrderBy(i => i).ToArray());
            Assert.Equal(new[] { sw2 }, discovery["Subnets"].First(s => (int)s["Id"] == secondId)["SwitchIds"].Select(t => (int)t).ToArray());
            Assert.Equal(2, (int)discovery["SchedulingConfig"]["Type"]);
            Assert.Equal(4, (int)discovery["SchedulingConfig"]["Hour"]);

            Ok("DELETE", "api/discovery/subnets/" + secondId);
            Assert.DoesNotContain(Json(Ok("GET", "api/discovery"))["Subnets"], s => (int)s["Id"] == secondId);
            // An unknown subnet is checked for and left alone.
            Ok("DELETE", "api/discovery/subnets/999999");
            // The remaining subnet is removed so it isn't left in the discovery settings; the rack
            // and switches stay.
            Ok("DELETE", "api/discovery/subnets/" + firstId);
        }

        /// <summary>
        /// Runs real discovery over the described network and checks that it finds the switches'
        /// addresses and MACs and the MAC–IP pairs. It then checks that an SNMP query fills in a
        /// device's details, and that rediscovering one switch over a narrowed range keeps its
        /// address.
        /// </summary>
        [Fact]
        public void J16DiscoveryFindsTheSwitchesAndDevicesOfTheNetworkDescription()
        {
            // App_Data/SnmpNetwork.xml: SW-A (192.168.10.2) with devices .21 on port 1 and .22
            // (an SNMP agent, PRINTER-1) on port 2; SW-B (192.168.10.3).
            int rackId = AddRack(1, "J16" + m_unique);
            // The switch names must match those in the network description, since discovery links
            // what it finds to these switches by name.
            int swA = AddSwitch(rackId, "SW-A", 40);
            int swB = AddSwitch(rackId, "SW-B", 38);
            // Enabled and spanning the whole described network so that a full discovery scans it.
            int subnetId = (int)Json(Ok("POST", "api/discovery/subnets", "{\"Name\":\"J16" + m_unique + "\",\"StartIp\":\"192.168.10.1\",\"LastIp\":\"192.168.10.254\",\"Community\":\"public\",\"IsEnabled\":true,\"SwitchIds\":[" + swA + "," + swB + "]}"))["Id"];
            int roomId = AddRoom("J16" + m_unique);
            // A device on port 1 whose terminal equipment has the agent's address; the SNMP query
            // below fills its details in.
            int deviceId = (int)Json(Ok("POST", "api/devices?objCount=1&startIndex=", "{\"location\":{\"Name\":\"PRN" + m_unique + "\",\"ParentID\":" + roomId + ",\"Type\":9},\"port\":{\"PortNum\":1,\"TerminalEquipmentData\":{\"IP\":\"192.168.10.22\"}}}"))[0]["LocationID"];
            try
            {
                // A discovery already running goes on without this subnet, so the request is
                // repeated now and then until one has run with it.
                int finishedBefore = Count(Logs(500), "Discovery finished.");
                // MinValue makes the first poll send the discovery request at once. After that it
                // is sent again at most every 120 s, while the poll itself runs every 10 s for up
                // to 600 s.
                DateTime asked = DateTime.MinValue;
                JToken switches = WaitFor(() =>
                {
                    if (DateTime.Now - asked > TimeSpan.FromSeconds(120))
                    {
                        Ok("PUT", "api/discovery");
                        asked = DateTime.Now;
                    }
                    JToken found = Json(Ok("GET", "api/discovery/switches?isFullLoad=false"));
                    // SW-B getting its address is taken as the sign that a discovery including
                    // this subnet has run; the whole switch list is then returned for the checks
                    // below.
                    return (string)found.First(s => (int)s["EquipID"] == swB)["IP"] == "192.168.10.3" ? found : null;
                }, 600, 10);
                JToken a = switches.First(s => (int)s["EquipID"] == swA);
                Assert.Equal("192.168.10.2", (string)a["IP"]);
                Assert.Equal("00:11:22:33:44:01", (string)a["MAC"]);
                Assert.Equal("00:11:22:33:44:02", (string)switches.First(s => (int)s["EquipID"] == swB)["MAC"]);

                JToken macIps = WaitFor(() =>
                {
                    JToken list = Json(Ok("GET", "api/discovery/macips"));
                    return list.Any(m => (string)m["IP"] == "192.168.10.21") ? list : null;
                }, 300, 5);
                // MACs are lower-cased before comparing, so the test doesn't depend on the case
                // the program uses.
                Assert.Equal("00:1a:2b:3c:4d:01", ((string)macIps.First(m => (string)m["IP"] == "192.168.10.21")["Mac"]).ToLowerInvariant());
                Assert.Contains(macIps, m => ((string)m["Mac"]).ToLowerInvariant() == "00:1a:2b:3c:4d:03");

                // Waits until the number of "Discovery finished." lines among the newest 500
                // messages has grown past the count taken before the first request. The SNMP
                // request below is made only after that.
                WaitFor(() => Count(Logs(500), "Discovery finished.") > finishedBefore ? "" : null, 300, 5);

                // Asks for an SNMP query of the printer's address; the answer is polled for on the
                // device's location record.
                Ok("PUT", "api/discovery/snmp?ip=192.168.10.22");
                string device = WaitFor(() =>
                {
                    string text = Ok("GET", "api/locations/" + deviceId);
                    return text.Contains("PRINTER-1") ? text : null;
                }, 180, 3);
                Assert.Contains("\"SnmpLocation\":\"Room 1\"", device);
                Assert.Contains("\"SnmpContact\":\"helpdesk\"", device);
                // An address without an agent gets no answer, and nothing changes.
                Ok("PUT", "api/discovery/snmp?ip=192.168.10.250");

                // In a range whose every address answers, the switch keeps its address.
                Ok("PUT", "api/discovery/subnets", "{\"Id\":" + subnetId + ",\"Name\":\"J16" + m_unique + "\",\"StartIp\":\"192.168.10.2\",\"LastIp\":\"192.168.10.3\",\"Community\":\"public\",\"IsEnabled\":true,\"SwitchIds\":[" + swA + "," + swB + "]}");
                // Rediscovers only SW-B; its own finish message is looked for among the newest 50
                // log messages.
                Ok("PUT", "api/discovery/switch/" + swB);
                WaitFor(() => Logs(50).Contains("Discovery of switch SW-B finished.") ? "" : null, 300, 5);
                JToken b = Json(Ok("GET", "api/discovery/switches?isFullLoad=false")).First(s => (int)s["EquipID"] == swB);
                Assert.Equal("192.168.10.3", (string)b["IP"]);
                Assert.Equal("00:11:22:33:44:02", (string)b["MAC"]);
            }
            finally
            {
                // The enabled subnet is removed even on failure, so later discoveries don't keep
                // scanning it.
                Ok("DELETE", "api/discovery/subnets/" + subnetId);
            }
        }

        /// <summary>
        /// Adds a cluster of two switches with sw1 as master, replaces its members through the
        /// update call, adds a second cluster and deletes both in one call. Deleting the first
        /// again by id must fail with the program's error text.
        /// </summary>
        [Fact]
        public void J17ClustersAreAddedRenamedAndDeleted()
        {
            int rackId = AddRack(1, "J17" + m_unique);
            int sw1 = AddSwitch(rackId, "J17a" + m_unique, 40);
            int sw2 = AddSwitch(rackId, "J17b" + m_unique, 38);

            JToken cluster = Json(Ok("POST", "api/clusters?name=C" + m_unique, "[{\"EquipID\":" + sw1 + ",\"IsMaster\":true,\"MemberNum\":1,\"SnmpNum\":1},{\"EquipID\":" + sw2 + ",\"IsMaster\":false,\"MemberNum\":2,\"SnmpNum\":2}]"));
            int id = (int)cluster["Id"];
            JToken listed = Json(Ok("GET", "api/clusters")).First(c => (int)c["Id"] == id);
            Assert.Equal(new[] { sw1, sw2 }, listed["Switches"].Select(s => (int)s["EquipID"]).OrderBy(i => i).ToArray());
            Assert.True((bool)listed["Switches"].First(s => (int)s["EquipID"] == sw1)["IsMaster"]);

            // The update body carries the cluster and its full member list; sending only sw1 drops
            // sw2, as the next read shows.
            JToken edited = Json(Ok("PUT", "api/clusters", "{\"cluster\":{\"Id\":" + id + ",\"Name\":\"D" + m_unique + "\"},\"switches\":[{\"EquipID\":" + sw1 + ",\"IsMaster\":true,\"MemberNum\":1,\"SnmpNum\":1}]}"));
            Assert.Equal("D" + m_unique, (string)edited["Name"]);
            listed = Json(Ok("GET", "api/clusters")).First(c => (int)c["Id"] == id);
            Assert.Equal(new[] { sw1 }, listed["Switches"].Select(s => (int)s["EquipID"]).ToArray());

            int other = (int)Json(Ok("POST", "api/clusters?name=E" + m_unique, "[{\"EquipID\":" + sw2 + ",\"IsMaster\":true,\"MemberNum\":1,\"SnmpNum\":1}]"))["Id"];
            // The bulk delete takes a JSON array of ids.
            Ok("DELETE", "api/clusters", "[" + id + "," + other + "]");
            Assert.DoesNotContain(Json(Ok("GET", "api/clusters")), c => (int)c["Id"] == id || (int)c["Id"] == other);

            // The single-id delete route reports an unknown cluster as a 500 with the message
            // below.
            var missing = Send("DELETE", "api/clusters/" + id);
            Assert.Equal(HttpStatusCode.InternalServerError, missing.Item1);
            Assert.Contains("Cluster does not exists", missing.Item2);
        }

        /// <summary>
        /// Adds two dashboard connections, checks that addresses are stored in lower case and that
        /// duplicates are refused, updates one, and then removes both through POST, which deletes.
        /// </summary>
        [Fact]
        public void J10DashboardConnectionsAreAddedUpdatedAndDeleted()
        {
            string url1 = "dash1-" + m_unique + ".example:80";
            string url2 = "dash-" + m_unique + ".example:80";
            int id1 = (int)Json(Ok("PUT", "api/dashboard", Dashboard(0, url1, 5)))["Id"];
            // The address is sent upper-cased but read back below equal to url2, so the program
            // lower-cases it; a period of 0 is accepted.
            int id2 = (int)Json(Ok("PUT", "api/dashboard", Dashboard(0, url2.ToUpperInvariant(), 0)))["Id"];

            JToken list = Json(Ok("GET", "api/dashboard"));
            Assert.Equal(url2, (string)list.First(d => (int)d["Id"] == id2)["Url"]);
            // A newly added connection comes back with Authorized false.
            Assert.False((bool)list.First(d => (int)d["Id"] == id1)["Authorized"]);

            // The same address twice is checked for.
            var again = Send("PUT", "api/dashboard", Dashboard(0, url2, 3));
            Assert.Equal(HttpStatusCode.InternalServerError, again.Item1);
            Assert.Contains("already exists", again.Item2);

            // A non-zero id on the same PUT route updates that connection instead of adding one.
            Ok("PUT", "api/dashboard", Dashboard(id2, "dash2-" + m_unique + ".example:81", 7));
            JToken updated = Json(Ok("GET", "api/dashboard")).First(d => (int)d["Id"] == id2);
            Assert.Equal("dash2-" + m_unique + ".example:81", (string)updated["Url"]);
            Assert.Equal(7, (int)updated["UpdatePeriod"]);

            // POST with a connection's body removes it, as the following check shows.
            Ok("POST", "api/dashboard", Dashboard(id2, "dash2-" + m_unique + ".example:81", 7));
            Ok("POST", "api/dashboard", Dashboard(id1, url1, 5));
            Assert.DoesNotContain(Json(Ok("GET", "api/dashboard")), d => (int)d["Id"] == id1 || (int)d["Id"] == id2);
        }

        /// <summary>
        /// Creates a two-graph template, assigns it to one building and then to two at once, checks
        /// the graphs each building shows, refuses an unknown template, and deletes it.
        /// </summary>
        [Fact]
        public void J11DashboardTemplatesAreAssignedToLocations()
        {
            int building1 = AddBuilding("J11a" + m_unique);
            int building2 = AddBuilding("J11b" + m_unique);
            // Two graph templates, Scanners and Ports, in a "1x3" template.
            JToken template = Json(Ok("POST", "api/dashboard/createDashboardTemplate", "{\"DashboardTemplateId\":0,\"Name\":\"T" + m_unique + "\",\"Size\":\"1x3\",\"GraphConfigurationTemplates\":[" +
                "{\"Title\":\"Scanners\",\"Type\":\"Scanners\",\"States\":\"Online,Offline\",\"Display\":\"pie\",\"Interval\":\"day\"}," +
                "{\"Title\":\"Ports\",\"Type\":\"Ports\",\"States\":\"Connected,Disconnected\",\"Display\":\"bar\",\"Interval\":\"day\"}]}"));
            int templateId = (int)template["DashboardTemplateId"];

            Ok("POST", "api/dashboard/setDashboardTemplate/" + building1 + "/" + templateId);
            JToken graphs = Json(Ok("GET", "api/dashboard/getDashboardGraphsById/" + building1));
            JToken scanners = graphs.First(g => (string)g["graphConfig"]["Title"] == "Scanners");
            // The first graph template, Scanners, is placed in column 1.
            Assert.Equal(1, (int)scanners["graphConfig"]["Col"]);
            // A new building has no scanners, so the first value of both states is 0.
            Assert.Equal(0, (int)scanners["values"]["Online"][0]);
            Assert.Equal(0, (int)scanners["values"]["Offline"][0]);

            // Assigns the template to both buildings in one call; the stored template then lists
            // both location ids.
            Ok("POST", "api/dashboard/setDashboardTemplates/" + templateId, "[" + building1 + "," + building2 + "]");
            JToken stored = Json(Ok("GET", "api/dashboard/getDashboardTemplates")).First(t => (int)t["DashboardTemplateId"] == templateId);
            Assert.Equal(2, stored["GraphConfigurationTemplates"].Count());
            Assert.Equal(new[] { building1, building2 }, stored["LocationDashboardTemplates"].Select(l => (int)l["LocationID"]).OrderBy(i => i).ToArray());
            Assert.Contains(Json(Ok("GET", "api/dashboard/getDashboardGraphsById/" + building2)), g => (string)g["graphConfig"]["Title"] == "Ports");

            // The program answers an unknown template id with a 500 and the message below.
            var unknown = Send("POST", "api/dashboard/setDashboardTemplate/" + building1 + "/999999");
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.Item1);
            Assert.Contains("DashboardTemplate not found", unknown.Item2);

            Ok("DELETE", "api/dashboard/deleteDashboardTemplate/" + templateId);
            Assert.DoesNotContain(Json(Ok("GET", "api/dashboard/getDashboardTemplates")), t => (int)t["DashboardTemplateId"] == templateId);
        }

        /// <summary>
        /// Switches data collection off and on, reading the flag back each time. It then calls sync
        /// and the data clearing, and checks that clearing leaves the flag on.
        /// </summary>
        [Fact]
        public void J12DataCollectionIsSwitchedOffAndOnSyncedAndCleared()
        {
            Ok("PUT", "api/dashboard/enableCollect/false");
            Assert.Equal("false", Ok("GET", "api/dashboard/enableCollect"));
            Ok("PUT", "api/dashboard/enableCollect/true");
            Assert.Equal("true", Ok("GET", "api/dashboard/enableCollect"));
            // Without a dashboard key from the licence server nothing is pushed; both calls answer.
            Ok("POST", "api/dashboard/sync");
            Ok("DELETE", "api/dashboard/data");
            Assert.Equal("true", Ok("GET", "api/dashboard/enableCollect"));
        }

        /// <summary>
        /// Works through location and global graph configurations. A location's slots are set up
        /// and one is updated; a global graph is added, cleaned and deleted twice. It then checks
        /// that global graphs keep their order after updates, and that a flag list picks out single
        /// graphs.
        /// </summary>
        [Fact]
        public void J13GraphConfigurationsAreAddedUpdatedCleanedAndDeleted()
        {
            int building = AddBuilding("J13" + m_unique);
            // A new building gets three slots; the one in column 2 is updated below.
            JToken slots = Json(Ok("GET", "api/dashboard/initLocationGraphsConfiguration/" + building));
            Assert.Equal(3, slots.Count());
            int slot = (int)slots.First(g => (int)g["graphConfig"]["Col"] == 2)["graphConfig"]["ID"];

            // ObjectId ties the update to the building; the answer carries the computed values,
            // all 0 for an empty building.
            JToken updated = Json(Ok("PUT", "api/dashboard/updateGraphConfigs", "{\"ID\":" + slot + ",\"Title\":\"S" + m_unique + "\",\"GraphType\":\"pie\",\"ObjectType\":\"Scanners\",\"States\":\"Online,Offline\",\"Interval\":\"day\",\"Row\":1,\"Col\":2,\"ObjectId\":" + building + "}"));
            Assert.Equal(0, (int)updated["values"]["Online"][0]);
            Assert.Equal("S" + m_unique, (string)Json(Ok("GET", "api/dashboard/getDashboardGraphsById/" + building)).First(g => (int)g["graphConfig"]["ID"] == slot)["graphConfig"]["Title"]);

            // No ObjectId, so this is a global graph; it is found below through
            // getDashboardGraphs, which takes one boolean per global graph.
            JToken added = Json(Ok("POST", "api/dashboard/postGraphConfigs", "{\"Title\":\"H" + m_unique + "\",\"GraphType\":\"line\",\"ObjectType\":\"Scanners\",\"States\":\"Online,Offline\",\"Interval\":\"hour\",\"Row\":3,\"Col\":3}"));
            int addedId = (int)added["graphConfig"]["ID"];
            // 500 "true" flags ask for every global graph, up to that many.
            string flags = "[" + String.Join(",", Enumerable.Repeat("true", 500)) + "]";
            // Entries whose flag is off or missing don't carry an object as graphConfig, so the
            // search only looks at entries that do.
            Assert.Contains(Json(Ok("POST", "api/dashboard/getDashboardGraphs", flags)), g => g["graphConfig"] != null && g["graphConfig"].Type == JTokenType.Object && (string)g["graphConfig"]["Title"] == "H" + m_unique);

            // Cleaning clears the title to null but keeps the graph's place (column 3).
            JToken cleaned = Json(Ok("PUT", "api/dashboard/cleanGraphConfigs/" + addedId));
            Assert.Equal(JTokenType.Null, cleaned["graphConfig"]["Title"].Type);
            Assert.Equal(3, (int)cleaned["graphConfig"]["Col"]);

            Ok("DELETE", "api/dashboard/deleteGraphConfigs/" + addedId);
            // The second delete finds nothing and is answered with a 500 and "does not exist".
            var again = Send("DELETE", "api/dashboard/deleteGraphConfigs/" + addedId);
            Assert.Equal(HttpStatusCode.InternalServerError, again.Item1);
            Assert.Contains("does not exist", again.Item2);

            // The global graphs keep their places after updates, and each flag pulls its own graph.
            var global = Json(Ok("GET", "api/dashboard/initGraphConfigs")).Select(g => (int)g["graphConfig"]["ID"]).ToList();
            // Renames the first two global graphs to "G" plus their id so they can be recognised
            // below.
            foreach (int id in global.Take(2))
                Ok("PUT", "api/dashboard/updateGraphConfigs", "{\"ID\":" + id + ",\"Title\":\"G" + id + "\",\"GraphType\":\"pie\",\"ObjectType\":\"Scanners\",\"States\":\"Online,Offline\",\"Interval\":\"day\",\"Row\":1,\"Col\":1}");
            // The full flag list gives the global graphs in the same id order as initGraphConfigs,
            // so updates don't reorder them.
            Assert.Equal(global, Json(Ok("POST", "api/dashboard/getDashboardGraphs", flags)).Select(g => (int)g["graphConfig"]["ID"]));
            // One flag per global graph, true only at index 1: with ids [4, 9, 12] this gives
            // "[false,true,false]", and pulled[1] must then carry the title "G9".
            string secondOnly = "[" + String.Join(",", global.Select((id, i) => i == 1 ? "true" : "false")) + "]";
            JToken pulled = Json(Ok("POST", "api/dashboard/getDashboardGraphs", secondOnly));
            Assert.Equal("G" + global[1], (string)pulled[1]["graphConfig"]["Title"]);
            // Only the flagged position carries a graph object.
            Assert.Equal(1, pulled.Count(g => g["graphConfig"] is JObject));
        }

        /// <summary>
        /// Writes a tile file into the tile folder and fetches it through the tiles route. The
        /// content type and bytes must come back unchanged, and a neighbouring tile with no file
        /// must give 404.
        /// </summary>
        [Fact]
        public void J14MapTilesAreServedFromTheTileFolder()
        {
            // A per-test x between 100000 and 199999, so the tile name doesn't clash with other
            // files in the folder.
            int x = 100000 + Math.Abs(m_unique.GetHashCode() % 100000);
            // The file name is os_{x}_{y}_{zoom}.png, while the route is tiles/{zoom}/{x}/{y}.
            // With x = 123456, "tiles/12/123456/7" serves "os_123456_7_12.png".
            string tile = Path.Combine(Root(), "ObnoLix", "Maps", "Tiles", "os_" + x + "_7_12.png");
            byte[] bytes = Encoding.ASCII.GetBytes("\u0089PNG tile " + m_unique);
            File.WriteAllBytes(tile, bytes);
            try
            {
                // A raw request is used because Send returns the body only as a string, and this
                // check needs the content type and the exact bytes.
                var request = (HttpWebRequest)WebRequest.Create(m_program.Https("api/dashboard/tiles/12/" + x + "/7"));
                request.CookieContainer = m_session;
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(stream);
                    Assert.Equal("image/png", response.ContentType);
                    Assert.Equal(bytes, stream.ToArray());
                }
                // y = 8 has no file, so the route answers 404.
                Assert.Equal(HttpStatusCode.NotFound, Send("GET", "api/dashboard/tiles/12/" + x + "/8").Item1);
            }
            finally
            {
                // The tile is removed even if a check fails, so the folder keeps only its own
                // files.
                File.Delete(tile);
            }
        }

        /// <summary>
        /// For each of the seven report categories it adds a template, generates a report and reads
        /// the stored report data from the database, then deletes both. Categories 3 to 5 are
        /// limited to the test building through an Ancestor filter. It also checks that an unknown
        /// filter key still generates, and that unknown report ids and duplicate template names are
        /// refused.
        /// </summary>
        [Fact]
        public void J29EveryReportGeneratorMakesAStoredReportOfItsRows()
        {
            int building = AddBuilding("J29" + m_unique);
            int room = AddRoom("J29" + m_unique, building);
            int rack = AddRack(room, "J29" + m_unique);
            AddSwitch(rack, "J29sw" + m_unique, 30);
            // A device in the room, named "PC" plus m_unique; the category 5 report must list it.
            Ok("POST", "api/devices?objCount=1&startIndex=", "{\"location\":{\"Name\":\"PC" + m_unique + "\",\"ParentID\":" + room + ",\"Type\":9,\"DeviceType\":1},\"port\":{\"PortNum\":1}}");

            // The filter string keeps the key=value; form used for Filtering, limited to the new
            // building and what lies under it.
            string filtering = "Ancestor=" + building + ";";
            foreach (int category in Enumerable.Range(0, 7))
            {
                string name = "R" + category + m_unique;
                // Only categories 3, 4 and 5 get the Ancestor filter; the others are generated
                // unfiltered.
                int id = (int)Json(Ok("PUT", "api/reports", "{\"ReportTemplateID\":0,\"Name\":\"" + name + "\",\"Category\":" + category + ",\"Filtering\":\"" + (category >= 3 && category <= 5 ? filtering : "") + "\",\"Charts\":\"\",\"Status\":0}"))["ReportTemplateID"];
                JToken generated = Json(Ok("POST", "api/reports/" + id));
                // A generated report is named after its template followed by "_".
                Assert.StartsWith(name + "_", (string)generated["Name"]);
                int reportId = (int)generated["GeneratedReportID"];
                // The report body is stored as bytes; convert_from turns them into UTF-8 text so
                // the XML can be searched.
                string data = Query("select convert_from(d.\"Data\", 'UTF8') from dbo.\"ReportData\" d where d.\"GeneratedReportID\" = " + reportId);
                Assert.Contains("<Report name=", data);
                if (category == 3)
                    Assert.Contains("<Value>J29sw" + m_unique + "</Value>", data);
                if (category == 5)
                    Assert.Contains("<Value>PC" + m_unique + "</Value>", data);
                if (category == 2)
                    Assert.Contains("<Row>", data);

                JToken template = Json(Ok("GET", "api/reports")).First(t => (int)t["ReportTemplateID"] == id);
                Assert.Contains(template["GeneratedReports"], r => (int)r["GeneratedReportID"] == reportId);
                Ok("DELETE", "api/reports?reportId=" + reportId);
                // Once the generated report is deleted, the template lists none.
                Assert.Empty(Json(Ok("GET", "api/reports")).First(t => (int)t["ReportTemplateID"] == id)["GeneratedReports"]);
                Ok("DELETE", "api/reports/" + id);
            }
            // A filter key that the generator doesn't know gives an empty report.
            foreach (int category in new[] { 0, 1, 3, 6 })
            {
                int id = (int)Json(Ok("PUT", "api/reports", "{\"ReportTemplateID\":0,\"Name\":\"U" + category + m_unique + "\",\"Category\":" + category + ",\"Filtering\":\"Bogus=1;\",\"Charts\":\"\",\"Status\":0}"))["ReportTemplateID"];
                // Generation with the unknown key still answers 200, and the report it makes is
                // deleted at once.
                Ok("DELETE", "api/reports?reportId=" + (int)Json(Ok("POST", "api/reports/" + id))["GeneratedReportID"]);
                Ok("DELETE", "api/reports/" + id);
            }
            // Every template this test made has been deleted by now.
            Assert.DoesNotContain(Json(Ok("GET", "api/reports")), t => ((string)t["Name"]).EndsWith(m_unique));
            var unknown = Send("DELETE", "api/reports?reportId=999999");
            // An unknown report id is answered with a 500 that names the id.
            Assert.Equal(HttpStatusCode.InternalServerError, unknown.Item1);
            Assert.Contains("Report 999999 does not exist.", unknown.Item2);

            // A second template of the same name is checked for.
            Ok("PUT", "api/reports", "{\"ReportTemplateID\":0,\"Name\":\"Dup" + m_unique + "\",\"Category\":2,\"Filtering\":\"\",\"Charts\":\"\",\"Status\":0}");
            // Same name with a different category still counts as a duplicate.
            var duplicate = Send("PUT", "api/reports", "{\"ReportTemplateID\":0,\"Name\":\"Dup" + m_unique + "\",\"Category\":1,\"Filtering\":\"\",\"Charts\":\"\",\"Status\":0}");
            Assert.Equal(HttpStatusCode.InternalServerError, duplicate.Item1);
            Assert.Contains("already exists", duplicate.Item2);
        }

        /// <summary>
        /// Puts the same type 7, frequency 5 schedule on discovery, database backup and a report
        /// template, then waits for each job to run on it. A new discovery start is awaited, then a
        /// new backup, then at least two generated reports. The finally block puts the discovery
        /// and backup schedules back and deletes what was added.
        /// </summary>
        [Fact]
        public void ScheduledDiscoveryBackupAndReportsRunWhenTheirScheduleIsShortened()
        {
            // An enabled two-address subnet gives the scheduled discovery something to scan.
            int subnetId = (int)Json(Ok("POST", "api/discovery/subnets", "{\"Name\":\"B06" + m_unique + "\",\"StartIp\":\"10.6.0.1\",\"LastIp\":\"10.6.0.2\",\"Community\":\"public\",\"IsEnabled\":true,\"SwitchIds\":[]}"))["Id"];
            int reportTemplate = 0;
            try
            {
                // Counts taken before the schedules change, so only runs started afterwards are
                // waited for.
                int discoveriesBefore = Count(Logs(500), "Discovery started.");
                int backupsBefore = Count(Logs(500), "was backed up.");
                Ok("PUT", "api/discovery/schedule?type=7&frequency=5&monthInYear=1&dayOfWeek=0&dayInMonth=1&hour=0");
                Ok("PUT", "api/configuration/databases/scheduleBackup?type=7&frequency=5&monthInYear=1&dayOfWeek=0&dayInMonth=1&hour=0");
                // The report template carries its own Schedule in the body.
                reportTemplate = (int)Json(Ok("PUT", "api/reports", "{\"ReportTemplateID\":0,\"Name\":\"B10" + m_unique + "\",\"Category\":2,\"Filtering\":\"\",\"Charts\":\"\",\"Status\":0,\"Schedule\":{\"Type\":7,\"Frequency\":5,\"MonthInYear\":1,\"DayOfWeek\":0,\"DayInMonth\":1,\"Hour\":0}}"))["ReportTemplateID"];

                WaitFor(() => Count(Logs(500), "Discovery started.") > discoveriesBefore ? "" : null, 400, 5);
                WaitFor(() => Count(Logs(500), "was backed up.") > backupsBefore ? "" : null, 120, 3);
                // Two or more generated reports show the report schedule fired more than once.
                WaitFor(() => Json(Ok("GET", "api/reports")).First(t => (int)t["ReportTemplateID"] == reportTemplate)["GeneratedReports"]
                    .Count(r => ((string)r["Name"]).StartsWith("B10" + m_unique + "_")) >= 2 ? "" : null, 120, 3);
            }
            finally
            {
                // Resets to type 2, frequency 1 schedules; they are stored settings, so without
                // this the shortened schedules would stay for later tests.
                Ok("PUT", "api/discovery/schedule?type=2&frequency=1&monthInYear=1&dayOfWeek=0&dayInMonth=1&hour=0");
                Ok("PUT", "api/configuration/databases/scheduleBackup?type=2&frequency=1&monthInYear=1&dayOfWeek=0&dayInMonth=1&hour=2");
                if (reportTemplate != 0)
                    Ok("DELETE", "api/reports/" + reportTemplate);
                Ok("DELETE", "api/discovery/subnets/" + subnetId);
            }
        }

        /// <summary>
        /// Two switches whose names differ only in case must raise a discovery alarm. The alarm has
        /// to be logged as a trap sent to the registered trap client, and then mailed in the e-mail
        /// digest to a user whose filter takes discovery alarms.
        /// </summary>
        [Fact]
        public void DiscoveryAlarmsGoOutAsTrapsAndTheEmailDigestCarriesTheAlarms()
        {
            int rackId = AddRack(1, "B12" + m_unique);
            AddSwitch(rackId, "Dup" + m_unique, 40);
            AddSwitch(rackId, "dup" + m_unique, 38);
            int subnetId = (int)Json(Ok("POST", "api/discovery/subnets", "{\"Name\":\"B12" + m_unique + "\",\"StartIp\":\"10.12.0.1\",\"LastIp\":\"10.12.0.2\",\"Community\":\"public\",\"IsEnabled\":true,\"SwitchIds\":[]}"))["Id"];
            // Registers the trap client with a filter that takes Discovery, Licensing and General
            // traps.
            int trapClient = (int)Json(Ok("PUT", "api/snmp", "{\"trapClient\":{\"Id\":0,\"Ip\":\"10.12.9.9\",\"IsEnabled\":true},\"trapFilter\":{\"TrapTypes\":[\"Discovery\",\"Licensing\",\"General\"]}}"))["Id"];

            // Port 0 lets the system pick a free port; it is read back from LocalEndpoint for the
            // SMTP settings.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var mail = new StringBuilder();
            // The receiver runs in the background; stopping the listener in finally ends it.
            Task sink = Task.Run(() => ReceiveMail(listener, mail));
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                Ok("PUT", "api/smtp", "{\"Id\":0,\"ServerAddress\":\"127.0.0.1\",\"AccountUsername\":\"\",\"AccountPassword\":\"\",\"SmtpPort\":" + port + ",\"EnableSsl\":false,\"FromAddress\":\"obnolix@example.org\",\"FromDisplayName\":\"ObnoLix\"}");
                // SendEmail and the same trap types make this user a recipient of the digest.
                Ok("POST", "api/users", "{\"user\":{\"FirstName\":\"Mail\",\"LastName\":\"Reader\",\"Login\":\"m" + m_unique + "\",\"Email\":\"m" + m_unique + "@example.org\",\"SendEmail\":true,\"ShowAlarm\":true,\"Active\":true,\"PermGroup\":{\"GrpID\":1}},\"password\":\"Pass19!x\",\"filter\":{\"TrapTypes\":[\"Discovery\",\"Licensing\",\"General\"]}}");

                // Two switches named alike raise a discovery alarm, sent as a trap to the client.
                string traps = Path.Combine(Root(), "ObnoLix", "Logs", "traps.log");
                // Starts a discovery on every poll and reads the trap log; the alarm may only
                // appear after a discovery has run.
                string trapText = WaitFor(() =>
                {
                    Ok("PUT", "api/discovery");
                    string text = File.Exists(traps) ? File.ReadAllText(traps) : "";
                    return text.Contains("more than one switch named Dup" + m_unique) ? text : null;
                }, 400, 10);
                // The trap log line gives the destination, sent to port 162, the usual SNMP trap
                // port.
                Assert.Contains("to 10.12.9.9:162", trapText);

                // The digest of the new alarms goes to the user by the shortened e-mail schedule.
                Ok("PUT", "api/smtp/scheduling/1");
                string digest = WaitFor(() =>
                {
                    // Locked because the receiver task appends to the same builder.
                    lock (mail)
                        return mail.ToString().Contains("more than one switch named") ? mail.ToString() : null;
                }, 300, 5);
                // The envelope recipient must be the user added above.
                Assert.Contains("RCPT TO:<m" + m_unique + "@example.org>", digest);
                Assert.Contains("Discovery:", digest);
            }
            finally
            {
                // Undoes the mail schedule, SMTP settings, trap client and subnet; stopping the
                // listener makes the receiver's accept throw so its loop returns.
                Ok("PUT", "api/smtp/scheduling/0");
                Ok("DELETE", "api/smtp");
                Ok("DELETE", "api/snmp/" + trapClient);
                Ok("DELETE", "api/discovery/subnets/" + subnetId);
                listener.Stop();
            }
        }

        /// <summary>A plain SMTP receiver: what each session says is appended to mail.</summary>
        private static void ReceiveMail(TcpListener listener, StringBuilder mail)
        {
            // Serves one session at a time until the listener is stopped. Each line is recorded
            // under the same lock the test uses when reading. A line of "." alone ends the message
            // body. Commands are matched case-insensitively: DATA opens the body, QUIT ends the
            // session, and anything else gets "250 ok".
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Accept throws once listener.Stop is called, which ends the receiver.
                    return;
                }
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    // The server speaks first; the client waits for this greeting before sending
                    // commands.
                    writer.WriteLine("220 test");
                    bool data = false;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Every line is recorded, including the body, so the test can search
                        // headers, envelope and text alike.
                        lock (mail)
                            mail.AppendLine(line);
                        string command = line.ToUpperInvariant();
                        // Body lines are checked first, so a body line starting with DATA or QUIT
                        // isn't taken as a command.
                        if (data)
                        {
                            if (line == ".")
                            {
                                data = false;
                                writer.WriteLine("250 ok");
                            }
                        }
                        else if (command.StartsWith("DATA"))
                        {
                            data = true;
                            writer.WriteLine("354 go on");
                        }
                        else if (command.StartsWith("QUIT"))
                        {
                            writer.WriteLine("221 bye");
                            break;
                        }
                        else
                        {
                            writer.WriteLine("250 ok");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// JSON of a dashboard connection; id 0 adds, a stored id updates or, through POST,
        /// deletes. The address goes into the JSON without escaping.
        /// </summary>
        private static string Dashboard(int id, string url, int period)
        {
            return "{\"Id\":" + id + ",\"Url\":\"" + url + "\",\"VirtualPath\":\"DashboardServer\",\"UpdatePeriod\":" + period + ",\"ConfigTimestamp\":\"2026-01-01T00:00:00\"}";
        }

        private int AddRack(int parentId, string name)
        {
            // Returns the LocationID of the first, and only, rack of the answer; NumberOfU is 42.
            return (int)Json(Ok("POST", "api/racks?objCount=1&startIndex=", "{\"Name\":\"" + name + "\",\"ParentID\":" + parentId + ",\"Type\":7,\"NumberOfU\":42}"))[0]["LocationID"];
        }

        private int AddSwitch(int rackId, string name, int unit)
        {
            // startUnum is the rack unit the switch is placed at. The empty IP and MAC are what
            // discovery fills in, as the discovery test checks.
            return (int)Json(Ok("POST", "api/switches?rackId=" + rackId + "&objCount=1&startUnum=" + unit + "&startIndex=", "{\"EquipName\":\"" + name + "\",\"EquipType\":3,\"NumOfPorts\":24,\"IP\":\"\",\"MAC\":\"\"}"))[0]["EquipID"];
        }

        private int AddBuilding(string name)
        {
            // The building goes under location 1 with one floor.
            return (int)Json(Ok("POST", "api/buildings?objCount=1&startIndex=", "{\"Name\":\"" + name + "\",\"ParentID\":1,\"Type\":3,\"NumOfFloors\":1}"))[0]["LocationID"];
        }

        /// <summary>A room on a floor of the building (a new building when none is given).</summary>
        private int AddRoom(string name, int building = 0)
        {
            // Zero means no building was given, so one named after the room is made first.
            if (building == 0)
                building = AddBuilding(name);
            // The floor and room names get the prefixes F and R.
            int floor = (int)Json(Ok("POST", "api/floors?objCount=1&startIndex=", "{\"Name\":\"F" + name + "\",\"ParentID\":" + building + ",\"Type\":4}"))[0]["LocationID"];
            return (int)Json(Ok("POST", "api/locations?objCount=1&startIndex=", "{\"Name\":\"R" + name + "\",\"ParentID\":" + floor + ",\"Type\":5}"))[0]["LocationID"];
        }

        /// <summary>The messages of the newest log entries.</summary>
        private string Logs(int count)
        {
            // Asks api/log from id 0 for count entries and joins their messages with "\n", so
            // Count can count matching lines.
            return String.Join("\n", Json(Ok("GET", "api/log?startId=0&count=" + count))["Logs"].Select(l => (string)l["Message"]));
        }

        private static int Count(string text, string part)
        {
            // Counts lines, not occurrences: a line holding part twice counts once. Callers
            // compare the count before and after an action, so only the change matters.
            return text.Split('\n').Count(line => line.Contains(part));
        }

        private static T WaitFor<T>(Func<T> poll, int seconds, int interval) where T : class
        {
            // poll runs at least once even if seconds is 0. A non-null result returns at once;
            // callers that only need a yes use "" as that result. After a null result past the
            // deadline, the assertion fails the test instead of sleeping again. With 300 s and 5 s
            // this gives about 61 polls.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                T result = poll();
                if (result != null)
                    return result;
                Assert.True(DateTime.Now < end, "Waited " + seconds + " s in vain");
                Thread.Sleep(interval * 1000);
            }
        }

        private static JToken Json(string text)
        {
            return JToken.Parse(text);
        }

        private string Ok(string method, string path, string json = null)
        {
            var result = Send(method, path, json);
            // The failure message carries method, path, status and body so a failed call shows the
            // program's error text.
            Assert.True(result.Item1 == HttpStatusCode.OK, method + " " + path + ": " + result.Item1 + " " + result.Item2);
            return result.Item2;
        }

        /// <summary>Status and body of a request with the session cookie and an optional JSON body.</summary>
        private Tuple<HttpStatusCode, string> Send(string method, string path, string json = null)
        {
            // A null json sends no body; the content type is always application/json. Only the
            // first two items of the program's answer, status and body, are kept.
            var answer = m_program.Send(method, m_program.Https(path), m_session, json == null ? null : Encoding.UTF8.GetBytes(json), "application/json");
            return Tuple.Create(answer.Item1, answer.Item2);
        }

        /// <summary>The checkout that holds start.sh.</summary>
        private static string Root()
        {
            // Walks up from the test binaries' folder, one parent at a time, until a folder
            // holding start.sh is found. Trailing slashes are trimmed first so GetDirectoryName
            // really moves up. If no folder has the file, the walk reaches null and Path.Combine
            // throws.
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "start.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            return root;
        }

        /// <summary>One value read from the started program's database (the stored report files).</summary>
        private static string Query(string sql)
        {
            // The database port is a base value plus the offset from the environment variable (0
            // when unset), the same offset that moves the started program's ports.
            int offset = int.Parse(Environment.GetEnvironmentVariable("OBNOLIX_TEST_PORT_OFFSET") ?? "0");
            // The SQL is put inside a double-quoted argument, so its own double quotes are escaped
            // with a backslash. -At makes psql print only the bare value, without headers or
            // alignment.
            var info = new ProcessStartInfo("psql", "-h 127.0.0.1 -p " + (55442 + offset) + " -d obnolix -At -c \"" + sql.Replace("\"", "\\\"") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full output pipe can't block
                // the process; the value comes back with psql's trailing newline.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
