/*
 * Drives the started program's HTTPS Web API end to end for the location tree, floor-map pictures,
 * rack equipment and their ports. xUnit builds a new instance for each test, so each test logs in
 * as admin again and keeps its own cookie session. Each test creates its own locations and
 * equipment, with names that end in a random eight-character token. Requests go through Ok, which
 * demands status 200 and parses the JSON answer, or through Send and AssertRefused, which expect a
 * 500 whose ExceptionMessage holds a given text. NewPort, ExistingPort and EndDevice build the
 * JSON bodies, and Upload hand-builds the multipart body for floor maps.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The location tree (J18), floor-map pictures (J19), rack equipment (J20) and ports (J21),
    /// through the started program as the web client uses them.
    /// </summary>
    [Collection("Started program")]
    public class LocationsAndRackEquipmentJobTests
    {
        // Two small PNG images, 5x3 and 4x2 pixels.
        private const string Png5x3 = "iVBORw0KGgoAAAANSUhEUgAAAAUAAAADCAIAAADUVFKvAAAALElEQVR4nA3HMQEAMAzDMMMpiIAonJyGUqibPgEOLhYPIU7c2Hj5r1O3tl59Qr8PtaAOQJcAAAAASUVORK5CYII=";
        private const string Png4x2 = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAIAAADwyuo0AAAAIUlEQVR4nAXBMQEAAAzCsMqZCEQgh7PSlwAeFocQLzYuPkvCBtHF9Q60AAAAAElFTkSuQmCC";

        /// <summary>
        /// The shared program from the "Started program" collection; every request goes through its
        /// Send, over the URL built by Https or Http.
        /// </summary>
        private readonly StartedProgram m_program;
        /// <summary>
        /// Holds the session cookie set by the login in the constructor; every helper request
        /// passes it, so the calls run as admin.
        /// </summary>
        private readonly CookieContainer m_session = new CookieContainer();
        /// <summary>
        /// The first eight hex digits of a GUID in "N" form, appended to every created name so that
        /// names stay distinct between runs on the same database.
        /// </summary>
        private readonly string m_unique = Guid.NewGuid().ToString("N").Substring(0, 8);

        public LocationsAndRackEquipmentJobTests(StartedProgram program)
        {
            m_program = program;
            // The login must answer the literal body "true"; if it doesn't, the constructor fails
            // and the test never runs.
            Assert.Equal("true", m_program.Send("POST", m_program.Https("api/Authentication/login?loginName=admin&password=admin"), m_session).Item2);
        }

        [Fact]
        public void J18TheLocationTreeIsBuiltChangedReorderedAndPrunedThroughTheApi()
        {
            string u = m_unique;
            // ParentID 1 is the root that the delete check later calls the company location. The
            // answer is an array of the created buildings, so [0] takes the single one together
            // with its stored Address and AddressID.
            JToken building = Ok("POST", "api/buildings?objCount=1&startIndex=", new JObject { ["Name"] = "Bld" + u, ["Type"] = 3, ["ParentID"] = 1, ["Address"] = new JObject { ["City"] = "Haifa", ["Latitude"] = 32.8, ["Longitude"] = 35.0 } })[0];
            int buildingId = (int)building["LocationID"];
            // objCount=2 with startIndex=1 creates two floors. The assertions show that the names
            // become base+"1" and base+"2" and that the positions count up from the sent Position,
            // giving 1 and 2.
            JArray floors = (JArray)Ok("POST", "api/floors?objCount=2&startIndex=1", new JObject { ["Name"] = "Fl" + u, ["Type"] = 4, ["ParentID"] = buildingId, ["Position"] = 1 });
            Assert.Equal(new[] { "Fl" + u + "1", "Fl" + u + "2" }, floors.Select(f => (string)f["Name"]));
            Assert.Equal(new[] { 1, 2 }, floors.Select(f => (int)f["Position"]));
            int floor1 = (int)floors[0]["LocationID"], floor2 = (int)floors[1]["LocationID"];
            // Two 42-unit racks, both on the first floor, named the same numbered way as the
            // floors.
            JArray racks = (JArray)Ok("POST", "api/racks?objCount=2&startIndex=1", new JObject { ["Name"] = "Rk" + u, ["Type"] = 7, ["ParentID"] = floor1, ["NumberOfU"] = 42 });
            int rack1 = (int)racks[0]["LocationID"], rack2 = (int)racks[1]["LocationID"];
            // Outlets and devices take a wrapper of location plus port, and the answer lists the
            // created port under Ports.
            JToken outlet = Ok("POST", "api/outlets?objCount=1&startIndex=", new JObject { ["location"] = new JObject { ["Name"] = "Ou" + u, ["Type"] = 8, ["ParentID"] = floor1, ["Description"] = "desk" }, ["port"] = NewPort() })[0];
            int outletId = (int)outlet["LocationID"];
            Assert.Single((JArray)outlet["Ports"]);
            JToken device = Ok("POST", "api/devices?objCount=1&startIndex=", new JObject { ["location"] = new JObject { ["Name"] = "Dv" + u, ["Type"] = 9, ["ParentID"] = floor1, ["DeviceType"] = 1 }, ["port"] = NewPort() })[0];
            int deviceId = (int)device["LocationID"];

            // The database counts the locations of each type on each floor of the building.
            Func<string> floorChildren = () => String.Join(",", ((JArray)Ok("GET", "api/locations/getFloorChildren/" + buildingId))
                .Select(c => c["FloorID"] + ":" + c["Type"] + "=" + c["Value"]).OrderBy(c => c));
            // Floor1 holds two racks (type 7), one outlet (8) and one device (9). Floor2 holds
            // nothing yet, so it has no entry at all. Sorting the "floor:type=count" strings makes
            // the comparison independent of the answer's order.
            Assert.Equal(floor1 + ":7=2," + floor1 + ":8=1," + floor1 + ":9=1", floorChildren());

            // A flat list three levels below the building. The assertion shows that it holds the
            // floors, racks, outlet and device but not the building itself, and both sides are
            // sorted before comparing.
            JArray below = (JArray)Ok("GET", "api/locations?parentId=" + buildingId + "&levels=3&asTree=false");
            Assert.Equal(new[] { floor1, floor2, rack1, rack2, outletId, deviceId }.OrderBy(i => i), below.Select(l => (int)l["LocationID"]).OrderBy(i => i));
            // Both the outlet and the device carry a port, so each yields one entry.
            Assert.Equal(2, ((JArray)Ok("POST", "api/locations/getLocationsWithPorts", new JArray(outletId, deviceId))).Count);

            // The rename and the new unit count are sent without ParentID, and the GET that
            // follows confirms both took effect.
            Ok("PUT", "api/racks/" + rack1, new JObject { ["LocationID"] = rack1, ["Name"] = "Rk" + u + "A", ["Type"] = 7, ["NumberOfU"] = 40 });
            JToken rack = Ok("GET", "api/locations/" + rack1);
            Assert.Equal("Rk" + u + "A", (string)rack["Name"]);
            Assert.Equal(40, (int)rack["NumberOfU"]);
            // ExistingPort sends only the port's id over the defaults, and the change checked here
            // is the outlet's Description.
            Ok("PUT", "api/outlets/" + outletId, new JObject { ["location"] = new JObject { ["LocationID"] = outletId, ["Name"] = "Ou" + u, ["Type"] = 8, ["Description"] = "desk 2" }, ["port"] = ExistingPort(outlet["Ports"][0]) });
            Assert.Equal("desk 2", (string)Ok("GET", "api/locations/" + outletId)["Description"]);

            // The second rack moves before the first; then the floor's children are sorted by name.
            Ok("PUT", "api/locations/" + rack2 + "/move?beforeId=" + rack1 + "&newParentId=" + floor1);
            // Sequence is the index in the flat list from GET api/locations, so "before" shows up
            // as a smaller index.
            Assert.True(Sequence(rack2) < Sequence(rack1));
            Ok("PUT", "api/locations/sortChildrenByName?parentId=" + floor1);
            // Sorting by name gives "Dv…" < "Ou…" < "Rk…2" < "Rk…A". The renamed first rack ends
            // with "A", which sorts after the digit "2", so it ends up last.
            Assert.True(Sequence(deviceId) < Sequence(outletId) && Sequence(outletId) < Sequence(rack2) && Sequence(rack2) < Sequence(rack1));

            // The answer is the list of moved locations, here just the outlet, now carrying floor2
            // as its parent.
            JArray moved = (JArray)Ok("PUT", "api/locations/parent?newParentId=" + floor2, new JArray(outletId));
            Assert.Equal(floor2, (int)moved.Single()["ParentID"]);
            // The body also carries the rack's Type and Name alongside the new X and Y.
            Ok("PUT", "api/locations/position", new JArray(new JObject { ["LocationID"] = rack1, ["Type"] = 7, ["Name"] = "Rk" + u + "A", ["X"] = 10.5, ["Y"] = 20.0 }));
            // The AddressID comes from the building's creation answer, so the existing address row
            // is the one changed.
            Ok("PUT", "api/locations/" + buildingId + "/address", new JObject { ["AddressID"] = building["Address"]["AddressID"], ["City"] = "Tel Aviv", ["Street"] = "Herzl", ["Latitude"] = 32.1, ["Longitude"] = 34.8 });
            JArray all = (JArray)Ok("GET", "api/locations");
            Assert.Equal("Tel Aviv", (string)all.Single(l => (int)l["LocationID"] == buildingId)["Address"]["City"]);
            Assert.Equal(10.5, (double)all.Single(l => (int)l["LocationID"] == rack1)["X"]);
            // After the move the outlet is counted under floor2, while the racks and the device
            // stay under floor1.
            Assert.Equal(floor1 + ":7=2," + floor1 + ":9=1," + floor2 + ":8=1", floorChildren());

            // Deleting the first floor takes its racks and device along; the moved outlet stays.
            Ok("DELETE", "api/locations", new JArray(floor1));
            foreach (int gone in new[] { floor1, rack1, rack2, deviceId })
                AssertRefused(Send("GET", "api/locations/" + gone), gone + " does not exist");
            Assert.Equal(outletId, (int)Ok("GET", "api/locations/" + outletId)["LocationID"]);
            // Only the moved outlet is left under the building.
            Assert.Equal(floor2 + ":8=1", floorChildren());

            // Mistakes the code checks for.
            AssertRefused(Send("DELETE", "api/locations", new JArray(1)), "The company location cannot be deleted.");
            // A rack with zero units is refused.
            AssertRefused(Send("POST", "api/racks?objCount=1&startIndex=", new JObject { ["Name"] = "Rk" + u + "0", ["Type"] = 7, ["ParentID"] = floor2, ["NumberOfU"] = 0 }), "The number of rack units is not valid.");
        }

        [Fact]
        public void J19FloorMapsAreUploadedListedRenamedAssignedAndDeleted()
        {
            string u = m_unique;
            // Upload returns the status and the raw body. The body is the stored picture's JSON,
            // with Width and Height read from the image: 5 by 3 here.
            JToken first = JToken.Parse(Upload("map" + u + "a.png", "Ground floor", Convert.FromBase64String(Png5x3)).Item2);
            // The upper-case ".PNG" extension is accepted too, since an ID comes back.
            JToken second = JToken.Parse(Upload("map" + u + "b.PNG", "First floor", Convert.FromBase64String(Png4x2)).Item2);
            int id1 = (int)first["ID"], id2 = (int)second["ID"];
            Assert.Equal(5, (int)first["Width"]);
            Assert.Equal(3, (int)first["Height"]);
            Assert.Equal(4, (int)second["Width"]);

            // A freshly uploaded picture is listed with IsUsed false until a floor takes it.
            JArray pictures = (JArray)Ok("GET", "api/pictures");
            JToken listed = pictures.Single(p => (int)p["ID"] == id1);
            Assert.Equal("Ground floor", (string)listed["Description"]);
            Assert.False((bool)listed["IsUsed"]);
            // The single-picture GET returns the image as base64, equal to the text the bytes were
            // decoded from.
            Assert.Equal(Png5x3, (string)Ok("GET", "api/pictures/" + id1)["Image"]);

            // The rename takes its file name and description from the query string and sends no
            // body.
            Ok("PUT", "api/pictures/" + id2 + "?fileName=map" + u + "c.png&description=Roof");
            JToken renamed = ((JArray)Ok("GET", "api/pictures")).Single(p => (int)p["ID"] == id2);
            Assert.Equal("map" + u + "c.png", (string)renamed["FileName"]);
            Assert.Equal("Roof", (string)renamed["Description"]);

            int buildingId = (int)Ok("POST", "api/buildings?objCount=1&startIndex=", new JObject { ["Name"] = "PicBld" + u, ["Type"] = 3, ["ParentID"] = 1 })[0]["LocationID"];
            int floorId = (int)Ok("POST", "api/floors?objCount=1&startIndex=", new JObject { ["Name"] = "PicFl" + u, ["Type"] = 4, ["ParentID"] = buildingId, ["Position"] = 0 })[0]["LocationID"];
            // Assigning a picture answers the floor, with PictureID set to that picture.
            Assert.Equal(id1, (int)Ok("PUT", "api/locations/" + floorId + "/picture?pictureId=" + id1)["PictureID"]);
            // With locationId, this route answers a single picture object, not a list.
            Assert.Equal("map" + u + "a.png", (string)Ok("GET", "api/pictures?locationId=" + floorId)["FileName"]);
            Assert.True((bool)((JArray)Ok("GET", "api/pictures")).Single(p => (int)p["ID"] == id1)["IsUsed"]);
            // Deleting a picture that a floor still uses is refused, and IsUsed shows why.
            AssertRefused(Send("DELETE", "api/pictures/" + id1), "Picture " + id1 + " is assigned to a floor.");

            // The same route with no pictureId clears the floor's picture, which frees the picture
            // for deletion.
            Assert.Equal(JTokenType.Null, Ok("PUT", "api/locations/" + floorId + "/picture")["PictureID"].Type);
            // Pictures can be deleted one by one by id or in bulk with an array of ids in the
            // body; both routes are used here.
            Ok("DELETE", "api/pictures/" + id1);
            Ok("DELETE", "api/pictures", new JArray(id2));
            Assert.DoesNotContain(((JArray)Ok("GET", "api/pictures")), p => (int)p["ID"] == id1 || (int)p["ID"] == id2);

            // Only .jpg, .jpeg and .png names are taken: the upload answers null and stores nothing.
            var gif = Upload("map" + u + ".gif", "gif", Convert.FromBase64String(Png5x3));
            // The refusal shows up only as a null answer with status 200, not as an error status.
            Assert.Equal(HttpStatusCode.OK, gif.Item1);
            Assert.Equal("null", gif.Item2);
            Assert.DoesNotContain(((JArray)Ok("GET", "api/pictures")), p => (string)p["FileName"] == "map" + u + ".gif");
        }

        [Fact]
        public void J20RackEquipmentIsAddedListedUpdatedMovedAndDeleted()
        {
            string u = m_unique;
            // A fresh 42-unit rack in its own building and floor, so its equipment list starts
            // empty.
            int rackId = NewRack("Eq" + u);
            // Two 2U servers starting at unit 20 are placed at units 20 and 18: each next one goes
            // down by its Usize. Each gets the two ports that NumOfPorts asks for.
            JArray servers = (JArray)Ok("POST", "api/servers?rackId=" + rackId + "&objCount=2&startUnum=20&startIndex=1", EndDevice(6, "Sv" + u, 2, 2));
            Assert.Equal(new[] { "Sv" + u + "1", "Sv" + u + "2" }, servers.Select(s => (string)s["EquipName"]));
            Assert.Equal(new[] { 20, 18 }, servers.Select(s => (int)s["Unum"]));
            Assert.Equal(2, ((JArray)servers[0]["Ports"]).Count);
            int server1 = (int)servers[0]["EquipID"], server2 = (int)servers[1]["EquipID"];
            // The switch is a single 1U device at unit 30 with four ports.
            int switchId = (int)Ok("POST", "api/switches?rackId=" + rackId + "&objCount=1&startUnum=30&startIndex=1", EndDevice(3, "Sw" + u, 1, 4))[0]["EquipID"];
            // A cable manager goes through the generic rack-equipment route with no port fields.
            int cableManager = (int)Ok("POST", "api/rackequipment?rackId=" + rackId + "&objCount=1&startUnum=40&startIndex=1", new JObject { ["EquipType"] = 4, ["EquipName"] = "Wm" + u, ["Usize"] = 1 })[0]["EquipID"];

            // Listing by rackId returns exactly the four items just added, compared after sorting.
            Assert.Equal(new[] { server1, server2, switchId, cableManager }.OrderBy(i => i), ((JArray)Ok("GET", "api/rackequipment?rackId=" + rackId)).Select(e => (int)e["EquipID"]).OrderBy(i => i));
            // Without rackId the listing covers all racks and still includes the switch.
            Assert.Contains(((JArray)Ok("GET", "api/rackequipment")), e => (int)e["EquipID"] == switchId);

            // A full server body sent as an update: new name and manufacturer under the same
            // EquipID.
            JObject server = EndDevice(6, "Sv" + u + "db", 2, 2);
            server["EquipID"] = server1;
            server["Manufacturer"] = "Acme";
            Ok("PUT", "api/servers/" + server1, server);
            // Over plain HTTP an update is refused, even with the session.
            Assert.Equal(HttpStatusCode.Forbidden, m_program.Send("PUT", m_program.Http("api/servers/" + server1), m_session, Encoding.UTF8.GetBytes(server.ToString()), "application/json").Item1);
            // The stored values confirm that the HTTPS update was kept and the refused HTTP one
            // changed nothing.
            JToken storedServer = Ok("GET", "api/rackequipment/" + server1);
            Assert.Equal("Sv" + u + "db", (string)storedServer["EquipName"]);
            Assert.Equal("Acme", (string)storedServer["Manufacturer"]);
            // The switch update carries the full switch body with a serial number added.
            JObject sw = EndDevice(3, "Sw" + u, 1, 4);
            sw["EquipID"] = switchId;
            sw["SerialNumber"] = "SN-" + u;
            Ok("PUT", "api/switches/" + switchId, sw);
            Assert.Equal("SN-" + u, (string)Ok("GET", "api/rackequipment/" + switchId)["SerialNumber"]);
            // The common fields alone, through the route of any rack equipment.
            Ok("PUT", "api/rackequipment/" + switchId, new JObject { ["EquipID"] = switchId, ["EquipName"] = "Sw" + u + "core", ["AssetTag"] = "AT-" + u });
            JToken storedSwitch = Ok("GET", "api/rackequipment/" + switchId);
            Assert.Equal("Sw" + u + "core", (string)storedSwitch["EquipName"]);
            Assert.Equal("AT-" + u, (string)storedSwitch["AssetTag"]);

            // A move answers the equipment's id, or 0 when there is no room.
            Assert.Equal(server2, (int)Ok("PUT", "api/rackEquipment/" + server2 + "/move?newUnum=10"));
            Assert.Equal(10, (int)Ok("GET", "api/rackequipment/" + server2)["Unum"]);
            // Unit 31 answers 0 and leaves the server at 10. Going by the downward spacing seen at
            // creation, it would reach unit 30, where the switch sits.
            Assert.Equal(0, (int)Ok("PUT", "api/rackEquipment/" + server2 + "/move?newUnum=31"));
            Assert.Equal(10, (int)Ok("GET", "api/rackequipment/" + server2)["Unum"]);
            // Scanner equipment needs a scanner licence, and the request is refused for lack of
            // one.
            AssertRefused(Send("POST", "api/equipScanners?rackId=" + rackId + "&objCount=1&startUnum=35&startIndex=1&scannerId=987654", new JObject { ["EquipType"] = 1, ["EquipName"] = "Sc" + u, ["Usize"] = 1, ["NumOfPorts"] = 8 }), "No licence for scanner");

            // Bulk delete takes an array of equipment ids in the body.
            Ok("DELETE", "api/rackequipment", new JArray(server2, cableManager));
            Assert.Equal(new[] { server1, switchId }.OrderBy(i => i), ((JArray)Ok("GET", "api/rackequipment?rackId=" + rackId)).Select(e => (int)e["EquipID"]).OrderBy(i => i));
            // Deleting the rack's location also removes the equipment left in it, as the global
            // listing shows.
            Ok("DELETE", "api/locations", new JArray(rackId));
            Assert.DoesNotContain(((JArray)Ok("GET", "api/rackequipment")), e => (int)e["EquipID"] == switchId);
        }

        [Fact]
        public void J21PortsAreReadAndEditedThroughTheirTypedRoutes()
        {
            string u = m_unique;
            int rackId = NewRack("Pt" + u);
            // A switch with two ports; only the first port's id is kept.
            int switchPort = (int)Ok("POST", "api/switches?rackId=" + rackId + "&objCount=1&startUnum=30&startIndex=1", EndDevice(3, "PtSw" + u, 1, 2))[0]["Ports"][0]["PortId"];
            int serverPort = (int)Ok("POST", "api/servers?rackId=" + rackId + "&objCount=1&startUnum=20&startIndex=1", EndDevice(6, "PtSv" + u, 1, 2))[0]["Ports"][0]["PortId"];
            // The outlet and device below go on the rack's floor, found through the rack's
            // ParentID.
            int floorId = (int)Ok("GET", "api/locations/" + rackId)["ParentID"];
            // ExistingPort reduces the created port to its id over NewPort's defaults before it is
            // sent back.
            JObject outletPort = ExistingPort(Ok("POST", "api/outlets?objCount=1&startIndex=", new JObject { ["location"] = new JObject { ["Name"] = "PtOu" + u, ["Type"] = 8, ["ParentID"] = floorId }, ["port"] = NewPort() })[0]["Ports"][0]);
            JObject devicePort = ExistingPort(Ok("POST", "api/devices?objCount=1&startIndex=", new JObject { ["location"] = new JObject { ["Name"] = "PtDv" + u, ["Type"] = 9, ["ParentID"] = floorId, ["DeviceType"] = 1 }, ["port"] = NewPort() })[0]["Ports"][0]);

            // One port body is reused for both the switch and the server port: the defaults plus
            // the switch-port fields, with its PortId changed per target.
            JObject port = NewPort();
            port["PortId"] = switchPort;
            port["ConnectorType"] = 4;
            port["PoeType"] = 1;
            port["PoeOption"] = 2;
            port["Vlan"] = 10;
            port["IsCompatible"] = true;
            port["CableType"] = 1;
            port["CableColor"] = 2;
            port["CableLength"] = 3.5;
            // Written through the typed switch route and read back through the generic ports
            // route.
            Ok("PUT", "api/switchPort/" + switchPort, port);
            JToken stored = Ok("GET", "api/ports/" + switchPort);
            Assert.Equal(1, (int)stored["PoeType"]);
            Assert.Equal(10, (int)stored["Vlan"]);
            Assert.Equal(3.5, (double)stored["CableLength"]);
            // Sending no PoE type clears it.
            port["PoeType"] = null;
            Ok("PUT", "api/switchPort/" + switchPort, port);
            // A JSON null in PoeType is stored as null rather than ignored.
            Assert.Equal(JTokenType.Null, Ok("GET", "api/ports/" + switchPort)["PoeType"].Type);

            // The same body, pointed at the server port with a new cable colour.
            port["PortId"] = serverPort;
            port["CableColor"] = 3;
            Ok("PUT", "api/serverPort/" + serverPort, port);
            Assert.Equal(3, (int)Ok("GET", "api/ports/" + serverPort)["CableColor"]);

            // The outlet and device port routes answer the updated port, whose PortId must match.
            Assert.Equal((int)outletPort["PortId"], (int)Ok("PUT", "api/outletPort/" + outletPort["PortId"], outletPort)["PortId"]);
            devicePort["MachineName"] = "pc-" + u;
            Assert.Equal((int)devicePort["PortId"], (int)Ok("PUT", "api/devicePort/" + devicePort["PortId"], devicePort)["PortId"]);
            // For this outlet port, side 0 answers a JSON null.
            Assert.Equal(JTokenType.Null, Ok("GET", "api/ports/pc/" + outletPort["PortId"] + "?side=0").Type);

            port["PortId"] = 987654321;
            // Updating a port id that the test never created is refused as "does not exist".
            AssertRefused(Send("PUT", "api/switchPort/987654321", port), "Port 987654321 does not exist.");
        }

        [Fact]
        public void APanelTheLicenceRefusesIsNotLeftInTheRack()
        {
            // With the refusing licence server the program works offline and each panel needs a
            // licence; in online mode the panel is added with its ports.
            string u = m_unique;
            int rackId = NewRack("Lc" + u);
            // A two-port passive panel. The answer decides which branch below is checked.
            var added = Send("POST", "api/passivePanels?rackId=" + rackId + "&objCount=1&startUnum=10&startIndex=1", new JObject { ["EquipType"] = 7, ["EquipName"] = "Pp" + u, ["Usize"] = 1, ["NumOfPorts"] = 2, ["HwType"] = 0, ["ConnectorType"] = 4, ["Architecture"] = 0, ["PanelType"] = 0, ["LedColor"] = 0 });
            JArray inRack = (JArray)Ok("GET", "api/rackequipment?rackId=" + rackId);
            // When added, the panel is the rack's only item and carries both ports.
            if (added.Item1 == HttpStatusCode.OK)
                Assert.Equal(2, ((JArray)inRack.Single()["Ports"]).Count);
            else
            {
                AssertRefused(added, "the licence does not allow it");
                // When refused, the rack is left empty rather than holding a panel without a
                // licence.
                Assert.Empty(inRack);
            }
        }

        private int NewRack(string name)
        {
            // Builds a building, a floor and a rack under the root, named with the suffixes B, F
            // and R, and returns the rack's LocationID.
            int buildingId = (int)Ok("POST", "api/buildings?objCount=1&startIndex=", new JObject { ["Name"] = name + "B", ["Type"] = 3, ["ParentID"] = 1 })[0]["LocationID"];
            int floorId = (int)Ok("POST", "api/floors?objCount=1&startIndex=", new JObject { ["Name"] = name + "F", ["Type"] = 4, ["ParentID"] = buildingId, ["Position"] = 0 })[0]["LocationID"];
            return (int)Ok("POST", "api/racks?objCount=1&startIndex=", new JObject { ["Name"] = name + "R", ["Type"] = 7, ["ParentID"] = floorId, ["NumberOfU"] = 42 })[0]["LocationID"];
        }

        private static JObject NewPort()
        {
            // The smallest port body used for creating and updating ports: port number 1 with zero
            // hardware, connector and orientation values.
            return new JObject { ["HwType"] = 0, ["ConnectorType"] = 0, ["PortNum"] = 1, ["Orientation"] = 0, ["IsCompatible"] = true };
        }

        // The stored port's own values, without the serializer's references.
        private static JObject ExistingPort(JToken port)
        {
            // Starts from the defaults so that only PortId is taken from the stored port.
            JObject result = NewPort();
            result["PortId"] = port["PortId"];
            return result;
        }

        private static JObject EndDevice(int equipType, string name, int usize, int numOfPorts)
        {
            // The body shared by servers and switches; EquipType picks the kind (6 for servers, 3
            // for switches in these tests).
            return new JObject { ["EquipType"] = equipType, ["EquipName"] = name, ["Usize"] = usize, ["NumOfPorts"] = numOfPorts, ["HwType"] = 0, ["ConnectorType"] = 4, ["IsCompatible"] = true };
        }

        // The location's place among its siblings, read from the flat list.
        private int Sequence(int locationId)
        {
            // Fetches the whole list on every call, so each comparison sees the current order;
            // IndexOf answers -1 when the id is absent.
            return ((JArray)Ok("GET", "api/locations")).Select(l => (int)l["LocationID"]).ToList().IndexOf(locationId);
        }

        private JToken Ok(string method, string path, JToken body = null)
        {
            var response = Send(method, path, body);
            // The failure message carries the method, path, status and body, so a refused call
            // shows the server's reason.
            Assert.True(response.Item1 == HttpStatusCode.OK, method + " " + path + ": " + response.Item1 + " " + response.Item2);
            // An empty body becomes a JSON null token instead of a parse failure.
            return response.Item2.Length == 0 ? JValue.CreateNull() : JToken.Parse(response.Item2);
        }

        private static void AssertRefused(Tuple<HttpStatusCode, string> response, string message)
        {
            // Refusals arrive as status 500 with a JSON body whose ExceptionMessage must contain
            // the expected text.
            Assert.Equal(HttpStatusCode.InternalServerError, response.Item1);
            Assert.Contains(message, (string)JToken.Parse(response.Item2)["ExceptionMessage"]);
        }

        private Tuple<HttpStatusCode, string> Send(string method, string path, JToken body = null)
        {
            // A null body sends no content; otherwise the token is serialized as UTF-8 JSON.
            return Send(method, path, body == null ? null : Encoding.UTF8.GetBytes(body.ToString()), "application/json");
        }

        // The floor map goes up as the first part of a multipart body, as FilesController reads it.
        private Tuple<HttpStatusCode, string> Upload(string fileName, string description, byte[] image)
        {
            // A fresh random boundary per upload, so the delimiter text is not expected to turn up
            // in the image bytes.
            string boundary = "----j17" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            // The part header names the field "file" and carries the file name, followed by the
            // blank line that starts the raw bytes.
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            // The closing delimiter ends with "--", which marks the end of the multipart body.
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(image, 0, image.Length);
            body.Write(tail, 0, tail.Length);
            // The file name and description also travel in the query string, both escaped.
            return Send("POST", "files/floorMap?fileName=" + Uri.EscapeDataString(fileName) + "&description=" + Uri.EscapeDataString(description), body.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        private Tuple<HttpStatusCode, string> Send(string method, string path, byte[] body, string contentType)
        {
            // Always goes over HTTPS with the session cookie; the answer is repacked as a
            // status-and-body tuple.
            var answer = m_program.Send(method, m_program.Https(path), m_session, body, contentType);
            return Tuple.Create(answer.Item1, answer.Item2);
        }
    }
}
