/*
 * Drives the started server over HTTPS the way the web client does, with one logged-in cookie
 * session for each test class instance. xUnit builds a new instance for each test, so each test
 * logs in again and waits until the server reports offline mode. Each test then builds its own
 * site with unique names through BuildSite. All requests go through Send, which returns the status
 * and body, or through Ok, which also fails the test on any status other than 200. Ids like
 * 2000000000 are ones the tests assume no object has.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Connections, channels, patch cords, scanner ports and scanner licences (J22-J24, J26-J28)
    /// through the started program, as the web client calls them. The licence server stand-in
    /// refuses everything, so the server runs in offline mode without any licence: no scanner,
    /// scanner port or scanner licence can exist, and no panel can be added (each one is refused by
    /// the licence server). The site here is a floor with outlets and the devices plugged into them.
    /// </summary>
    [Collection("Started program")]
    public class ConnectionsJobTests
    {
        private readonly StartedProgram m_program;
        /// <summary>
        /// Keeps the login cookie. Every later request passes it, so the calls run as the admin
        /// user.
        /// </summary>
        private readonly CookieContainer m_session = new CookieContainer();

        public ConnectionsJobTests(StartedProgram program)
        {
            m_program = program;
            // A successful login answers with the body true.
            Assert.Equal("true", m_program.Send("POST", m_program.Https("api/Authentication/login?loginName=admin&password=admin"), m_session).Item2);
            WaitForLicenceAnswer();
        }

        [Fact]
        public void J22_ConnectionsChannelsAndOutletStatesAreReadBack()
        {
            var site = BuildSite(2);
            Attach(site.DevicePorts[0], site.OutletPorts[0], false, "channel");
            Attach(site.DevicePorts[1], site.OutletPorts[1], false, "channel");

            var connections = JArray.Parse(Ok("GET", "api/portconnections"));
            foreach (int i in new[] { 0, 1 })
            {
                // Single also fails if a pair appears twice or not at all. Status 0 is the state
                // that a direct attach returns in J23.
                var connection = connections.Single(c => (int)c["Port1Id"] == site.DevicePorts[i] && (int)c["Port2Id"] == site.OutletPorts[i]);
                Assert.Equal(0, (int)connection["Status"]);
            }

            // An outlet with only its device is a partial channel (OutletServerStatus.Partial).
            var channel = JObject.Parse(Ok("GET", "api/channel/" + site.OutletPorts[0]));
            Assert.Equal(2, (int)channel["ChannelState"]);
            Assert.Contains(channel["Ports"], p => (string)p["PortType"] == "DevicePort" && (int)p["Port"]["PortId"] == site.DevicePorts[0]);

            // One outlet comes back for each id sent. Both lists are sorted before comparing, so
            // the order of the answer does not matter.
            var outlets = JArray.Parse(Ok("PUT", "api/channel", new JArray(site.Outlets).ToString()));
            Assert.Equal(site.Outlets.OrderBy(o => o), outlets.Select(o => (int)o["LocationID"]).OrderBy(o => o));
            Assert.All(outlets, o => Assert.Equal(2, (int)o["Ports"][0]["ChannelState"]));

            // Offline mode needs no scanner for a work order.
            Assert.Equal("true", Ok("GET", "api/portConnections/validateScanner?portId=" + site.OutletPorts[0]));
            // An outlet port has no patch cord, so the body is the JSON literal null.
            Assert.Equal("null", Ok("GET", "api/patchCords?portId=" + site.OutletPorts[0]));

            var missing = Send("GET", "api/portConnections/validateScanner?portId=2000000000");
            // The server reports the unknown port as a 500, with the message in the body.
            Assert.Equal(HttpStatusCode.InternalServerError, missing.Item1);
            Assert.Contains("Port 2000000000 does not exist.", missing.Item2);
        }

        [Fact]
        public void J23_PortsAreConnectedAndDisconnectedDirectlyAndAsWorkOrders()
        {
            var site = BuildSite(3);
            var direct = Attach(site.DevicePorts[0], site.OutletPorts[0], false, "direct");
            Assert.Equal(0, (int)direct["Status"]);
            var again = Attach(site.DevicePorts[1], site.OutletPorts[1], false, "direct");
            Assert.Equal(0, (int)again["Status"]);

            // A work order starting next week leaves the connection waiting for it (AttachedWO).
            var ordered = Attach(site.DevicePorts[2], site.OutletPorts[2], true, "work order");
            Assert.Equal(2, (int)ordered["Status"]);

            // Detach returns an array of the connections it changed. A matching Id shows that it
            // acted on the row created by the second attach.
            var detached = JArray.Parse(Ok("POST", "api/portConnections/detach?createdUserId=1&assignedUserId=1&details=direct&isWo=false",
                Pairs(site.DevicePorts[1], site.OutletPorts[1], false)))[0];
            Assert.Equal((int)again["Id"], (int)detached["Id"]);
            // A disconnection work order leaves the cable attached until it is carried out.
            var toDetach = JArray.Parse(Ok("POST", "api/portConnections/detach?createdUserId=1&assignedUserId=1&details=later&isWo=true",
                Pairs(site.DevicePorts[0], site.OutletPorts[0], true)))[0];
            Assert.Equal((int)direct["Id"], (int)toDetach["Id"]);

            var connections = JArray.Parse(Ok("GET", "api/portconnections"));
            // Traced through the statuses: direct stays 0 because only a disconnection work order
            // is pending, again turns to 1 after the direct detach, and ordered stays at 2.
            Assert.Equal(0, Status(connections, (int)direct["Id"]));
            Assert.Equal(1, Status(connections, (int)again["Id"]));
            Assert.Equal(2, Status(connections, (int)ordered["Id"]));

            // DevicePorts[0] is still attached while its disconnection work order waits, so
            // attaching it to another outlet is refused.
            var busy = Send("POST", "api/portConnections/attach?createdUserId=1&assignedUserId=1&details=x&isWo=false",
                Pairs(site.DevicePorts[0], site.OutletPorts[1], false));
            Assert.Equal(HttpStatusCode.InternalServerError, busy.Item1);
            Assert.Contains("Port " + site.DevicePorts[0] + " is already attached.", busy.Item2);
            // This pair was already detached above, so detaching it a second time is refused.
            var notAttached = Send("POST", "api/portConnections/detach?createdUserId=1&assignedUserId=1&details=x&isWo=false",
                Pairs(site.DevicePorts[1], site.OutletPorts[1], false));
            Assert.Contains("Port " + site.DevicePorts[1] + " is not attached to port " + site.OutletPorts[1] + ".", notAttached.Item2);
        }

        [Fact]
        public void J24_PatchCordsNeedSmartPanelPortsAndExistingCords()
        {
            var site = BuildSite(1);
            // Outlet and device ports are no smart panel ports, so no cord is made between them.
            var notSmart = Send("POST", "api/patchCords/attach?isWO=false",
                new JArray(new JObject { { "PpId", site.DevicePorts[0] }, { "CcId", site.OutletPorts[0] }, { "IsConnect", true } }).ToString());
            Assert.Equal(HttpStatusCode.InternalServerError, notSmart.Item1);
            Assert.Contains("Port " + site.DevicePorts[0] + " does not exist.", notSmart.Item2);

            var design = Send("PUT", "api/patchCords/2000000000/design?isDesign=true");
            Assert.Equal(HttpStatusCode.InternalServerError, design.Item1);
            Assert.Contains("Patch cord 2000000000 is not found", design.Item2);
            var mixed = Send("PUT", "api/patchCords/design/mixed?patchedId=2000000001&designedId=2000000002");
            // Both ids are unknown, but only the designed id is checked for in the message.
            Assert.Contains("Patch cord 2000000002 is not found", mixed.Item2);

            // A panel or scanner without cords has nothing to confirm.
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/patchCords/confirm?panelId=2000000000&isDesign=true").Item1);
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/patchCords/confirm?scannerId=2000000000&isDesign=true").Item1);
        }

        [Fact]
        public void J26_J27_NoScannerPortExistsWithoutALicensedScanner()
        {
            var attach = Send("PUT", "api/scanners/ports/2000000000/attach?panelId=1&createdUserId=1&assignedUserId=1&details=x&isAttach=true&isActive=true&isWo=false");
            Assert.Equal(HttpStatusCode.InternalServerError, attach.Item1);
            Assert.Contains("Scanner port 2000000000 does not exist.", attach.Item2);
            // A missing scanner port is read back as a null body with status 200, not as an error.
            // The free scanner list is empty.
            Assert.Equal("null", Ok("GET", "api/scanners/ports/2000000000"));
            Assert.Equal("null", Ok("GET", "api/scanners/ports/2000000000/full"));
            Assert.Equal("[]", Ok("GET", "api/scanners/free"));
        }

        [Fact]
        public void J28_TheRefusingLicenceServerLeavesNoScannerLicence()
        {
            // A random hwid from 1000000 to 1999999, plus hwid + 1 below, makes a clash with
            // licences from earlier runs unlikely.
            int hwid = 1000000 + new Random().Next(1000000);
            // Each request sends a new random GUID as the licence key and gets an empty body back
            // at once.
            Assert.Equal("", Ok("POST", "api/scannerLicenses?hwid=" + hwid + "&description=refused", Guid.NewGuid().ToString()));
            Assert.Equal("", Ok("POST", "api/scannerLicenses?hwid=" + (hwid + 1) + "&description=refused", Guid.NewGuid().ToString()));
            // Waits three seconds before reading back, so the check comes after the licence server
            // has had time to answer.
            Thread.Sleep(3000);

            var licences = JArray.Parse(Ok("GET", "api/scannerLicenses"));
            Assert.DoesNotContain(licences, l => (int)l["ScannerHWID"] == hwid || (int)l["ScannerHWID"] == hwid + 1);
            Assert.DoesNotContain(hwid, JArray.Parse(Ok("GET", "api/scanners/free")).Select(i => (int)i));

            var delete = Send("DELETE", "api/scannerLicenses/" + hwid);
            Assert.Equal(HttpStatusCode.InternalServerError, delete.Item1);
            Assert.Contains("No licence for scanner " + hwid + ".", delete.Item2);
        }

        /// <summary>
        /// Parallel arrays: index i holds an outlet, that outlet's port and the port of the device
        /// made alongside it.
        /// </summary>
        private class Site
        {
            public int[] Outlets;
            public int[] OutletPorts;
            public int[] DevicePorts;
        }

        /// <summary>A building, a floor, and count outlets each with a device, all named uniquely.</summary>
        private Site BuildSite(int count)
        {
            // Guid format N gives 32 hex digits with no hyphens. The first eight make the name
            // unique for this call.
            string name = "J17b-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            int building = (int)JArray.Parse(Ok("POST", "api/buildings?objCount=1&startIndex=1",
                new JObject { { "Name", name }, { "ParentID", 1 }, { "Type", 3 } }.ToString()))[0]["LocationID"];
            int floor = (int)JArray.Parse(Ok("POST", "api/floors?objCount=1&startIndex=1",
                new JObject { { "Name", name + "-F" }, { "ParentID", building }, { "Type", 4 } }.ToString()))[0]["LocationID"];
            // The same port template serves outlets and devices. IsCompatible is added only after
            // the outlet body has been turned into a string, so the outlet request goes without
            // it.
            var port = new JObject { { "HwType", 0 }, { "ConnectorType", 5 }, { "PortNum", 1 } };
            // objCount creates count outlets from one template, numbered from startIndex. Each one
            // is returned with its port under Ports[0].
            var outlets = JArray.Parse(Ok("POST", "api/outlets?objCount=" + count + "&startIndex=1", new JObject {
                { "location", new JObject { { "Name", name + "-O" }, { "ParentID", floor }, { "Type", 8 } } }, { "port", port } }.ToString()));
            port["IsCompatible"] = true;
            var devices = JArray.Parse(Ok("POST", "api/devices?objCount=" + count + "&startIndex=1", new JObject {
                { "location", new JObject { { "Name", name + "-D" }, { "ParentID", floor }, { "Type", 9 }, { "DeviceType", 1 } } }, { "port", port } }.ToString()));
            Assert.Equal(count, outlets.Count);
            Assert.Equal(count, devices.Count);
            return new Site
            {
                Outlets = outlets.Select(o => (int)o["LocationID"]).ToArray(),
                OutletPorts = outlets.Select(o => (int)o["Ports"][0]["PortId"]).ToArray(),
                DevicePorts = devices.Select(d => (int)d["Ports"][0]["PortId"]).ToArray(),
            };
        }

        private JToken Attach(int devicePort, int outletPort, bool isWo, string details)
        {
            // The details text is URL-escaped. isWo goes into the query as True or False.
            return JArray.Parse(Ok("POST", "api/portConnections/attach?createdUserId=1&assignedUserId=1&details=" + Uri.EscapeDataString(details) + "&isWo=" + isWo,
                Pairs(devicePort, outletPort, isWo)))[0];
        }

        /// <summary>One pair of front sides; a work order runs next week.</summary>
        private static string Pairs(int source, int target, bool isWo)
        {
            var pair = new JObject { { "SourcePortId", source }, { "SourcePortSide", 1 }, { "TargetPortId", target }, { "TargetPortSide", 1 } };
            if (isWo)
            {
                // Json.NET writes these local times as ISO dates. The work order starts in seven
                // days and ends in fourteen.
                pair["Start"] = DateTime.Now.AddDays(7);
                pair["End"] = DateTime.Now.AddDays(14);
            }
            return new JArray(pair).ToString();
        }

        private static int Status(JArray connections, int id)
        {
            // Fails the test through Single if the id is missing or listed twice.
            return (int)connections.Single(c => (int)c["Id"] == id)["Status"];
        }

        /// <summary>
        /// The server starts in online mode and turns offline when the licence server's first
        /// answer (a refusal) arrives.
        /// </summary>
        private void WaitForLicenceAnswer()
        {
            // Polls once a second, up to 60 times, by searching the configuration JSON for the
            // offline flag. If the flag never appears, the loop just ends and the tests run
            // anyway. A non-200 answer fails the test at once through Ok.
            for (int i = 0; i < 60 && !Ok("GET", "api/configuration/general").Contains("\"IsServerOnlineMode\":false"); i++)
                Thread.Sleep(1000);
        }

        private string Ok(string method, string path, string json = null)
        {
            var response = Send(method, path, json);
            // The failure message carries the method, path, status and body, so a failed call can
            // be read from the test output.
            Assert.True(response.Item1 == HttpStatusCode.OK, method + " " + path + ": " + response.Item1 + " " + response.Item2);
            return response.Item2;
        }

        /// <summary>A request with a JSON body (or none) and the session cookie.</summary>
        private Tuple<HttpStatusCode, string> Send(string method, string path, string json = null)
        {
            // The body is UTF-8 JSON, or null when there is none. The content type is always
            // application/json. Only the status and body of the answer are kept.
            var answer = m_program.Send(method, m_program.Https(path), m_session, json == null ? null : Encoding.UTF8.GetBytes(json), "application/json");
            return Tuple.Create(answer.Item1, answer.Item2);
        }
    }
}
