/*
 * Calls the scanner SOAP service with hand-built SOAP 1.1 envelopes and checks the Web API's
 * scanner remote-control and scanner-licence routes. RefusedScanners asks the API for licences for
 * two random hardware ids, waits two seconds and returns them, and the tests expect every service
 * call for them to answer -1 or no result. Call wraps the XElements built by E, Id and Report in
 * an envelope, posts it with a SOAPAction header and fails on any status other than 200; Result
 * reads the text of the "<method>Result" element. Each API call signs in with its own fresh cookie
 * container.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The scanner service (ScannerService.asmx, SOAP 1.1 over HTTPS) called as the example scanner
    /// calls it, the remote control of scanners through the API, and the scanner licence they rest
    /// on. The licence server stand-in refuses every scanner licence, so no scanner can be created:
    /// the service answers every scanner as unknown (-1 or null).
    /// </summary>
    [Collection("Started program")]
    public class ScannersJobTests
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        /// <summary>
        /// Every request element and every "…Result" element of the service is in this namespace.
        /// </summary>
        private static readonly XNamespace Tns = "http://localhost/ScannerWebService";
        /// <summary>
        /// Shared across tests to pick random hardware ids and equipment ids.
        /// </summary>
        private static readonly Random s_random = new Random();
        private readonly StartedProgram m_program;

        public ScannersJobTests(StartedProgram program)
        {
            m_program = program;
        }

        [Fact]
        public void S01_KeepAliveAndCommandExchangeOfScannersWithoutLicenceAnswerMinusOneOrNull()
        {
            foreach (var scanner in RefusedScanners())
            {
                // KeepAlive answers -1 for a scanner the service doesn't know.
                Assert.Equal("-1", Result("KeepAlive", Id(scanner.Item1, scanner.Item2), E("connectType", "CrossConnect Size48")));
                // GetWaitingCommands returns no Result element, so Result gives null.
                Assert.Null(Result("GetWaitingCommands", Id(scanner.Item1, scanner.Item2), E("connectType", "CrossConnect Size48")));
                // CommandAck is answered -1 too, whatever command id is given.
                Assert.Equal("-1", Result("CommandAck", Id(scanner.Item1, scanner.Item2), E("commandID", scanner.Item1 + "2612131000000000001"),
                    E("status", "Succeeded"), E("connectType", "CrossConnect Size48")));
                Assert.Equal("-1", Result("ResendCommands", Id(scanner.Item1, scanner.Item2), E("connectType", "InterConnect Size8")));
                // A wrong activation key is refused the same way.
                Assert.Equal("-1", Result("KeepAlive", Id(scanner.Item1, Guid.NewGuid()), E("connectType", "CrossConnect Size48")));
            }
        }

        [Fact]
        public void S02_StateAndMacOfScannersWithoutLicenceAnswerMinusOne()
        {
            foreach (var scanner in RefusedScanners())
            {
                // A state report with firmware, hardware and software versions is still answered
                // -1.
                Assert.Equal("-1", Result("UpdateScannerState", Id(scanner.Item1, scanner.Item2), E("state", "NewInstallation"),
                    E("fwversion", "3"), E("hwversion", "2"), E("swversion", "1"), E("remainingTime", "0"), E("connectType", "CrossConnect Size48")));
                Assert.Equal("-1", Result("SendScannerMac", Id(scanner.Item1, scanner.Item2), E("MAC", "02:00:00:00:00:01"), E("connectType", "CrossConnect Size48")));
            }
        }

        [Fact]
        public void S03_ReportsAreReadAndScannersWithoutLicenceAnswerMinusOne()
        {
            foreach (var scanner in RefusedScanners())
            {
                // The report's xsi:type attribute picks the derived report class; the envelope
                // declares the xsi prefix for it.
                Assert.Equal("-1", Result("ScannerReport", Id(scanner.Item1, scanner.Item2),
                    Report("report", "LedScannerPortReport", E("m_type", "PP"), E("m_number", "1"), E("m_ledState", "true")),
                    E("connectType", "CrossConnect Size48")));
                // Three report kinds of different derived types travel in one "reports" element
                // and are still answered -1 as a whole.
                Assert.Equal("-1", Result("MultiScannerReport", Id(scanner.Item1, scanner.Item2),
                    E("reports",
                        Report("ScannerReport", "ScannerPortReport", E("m_type", "PP"), E("m_number", "1"), E("m_id", "1001"),
                            E("m_isConnected", "true"), E("m_fw", "1"), E("m_hw", "1"), E("m_version", "G2Smart"),
                            E("m_hwType", "Copper"), E("m_numOfPorts", "24"), E("m_boxType", "Standard_Copper")),
                        Report("ScannerReport", "PortConnectionReport", E("m_scannerPortType", "PP"), E("m_scannerPortNum", "1"),
                            E("m_panelPortNum", "3"), E("m_isConnected", "true")),
                        Report("ScannerReport", "OutletReport", E("m_scannerPortType", "CC"), E("m_scannerPortNum", "2"),
                            E("m_panelPortNum", "4"), E("m_status", "DeviceOrSwitch"))),
                    E("connectType", "CrossConnect Size48")));
            }
        }

        [Fact]
        public void S04_ServerTimeIsUtcNowAndZoneIsThisMachines()
        {
            // The server time must fall within five seconds either side of this machine's UTC
            // clock.
            DateTime before = DateTime.UtcNow.AddSeconds(-5);
            string time = Result("GetServerTime");
            Assert.EndsWith("Z", time);
            // RoundtripKind keeps the trailing "Z" as UTC, so the parsed time compares directly
            // with DateTime.UtcNow.
            DateTime serverTime = DateTime.Parse(time, null, System.Globalization.DateTimeStyles.RoundtripKind);
            Assert.InRange(serverTime, before, DateTime.UtcNow.AddSeconds(5));

            XElement zone = Call("GetServerZone").Descendants(Tns + "GetServerZoneResult").Single();
            TimeZoneInfo local = TimeZoneInfo.Local;
            // Bias is the negated base offset in minutes: a zone at UTC+2 gives -120.
            Assert.Equal(-(int)local.BaseUtcOffset.TotalMinutes, (int)zone.Element(Tns + "Bias"));
            Assert.False(string.IsNullOrEmpty((string)zone.Element(Tns + "StandardName")));
            // DaylightBias is checked only for zones without daylight saving, where it must be 0.
            if (!local.SupportsDaylightSavingTime)
                Assert.Equal(0, (int)zone.Element(Tns + "DaylightBias"));
        }

        [Fact]
        public void S05_ResyncOfScannersWithoutLicenceAnswersNull()
        {
            foreach (var scanner in RefusedScanners())
            {
                // This method takes the id and key as separate parameters rather than through Id,
                // and answers null.
                Assert.Null(Result("ResetScannerFromServer", E("scannerID", scanner.Item1.ToString()), E("activationKey", scanner.Item2.ToString()),
                    E("connectType", "CrossConnect Size48")));
            }
        }

        [Fact]
        public void J25_RemoteControlOfUnknownScannersQueuesNothingAndUnknownPortsAndPanelsAreRefused()
        {
            CookieContainer session = SignIn();
            // A random id between 900000 and 989999 that the test expects to match no equipment.
            int equipId = 900000 + s_random.Next(90000);
            foreach (string action in new[] { "panelScan", "patchcordScan", "state?state=Typical", "state?state=PatchCordScan",
                "rescanPatchcords", "rescanPatchcords?portNum=1&portType=PP" })
            {
                // Each queuing action answers 200 even though the equipment id matches nothing.
                Assert.Equal(HttpStatusCode.OK, m_program.Send("PUT", m_program.Https("api/scanners/" + equipId + "/" + action), session).Item1);
            }
            Assert.Equal(HttpStatusCode.OK, m_program.Send("PUT", m_program.Https("api/smartPorts/" + equipId + "/rescanChannelState"), session).Item1);

            var led = m_program.Send("PUT", m_program.Https("api/scanners/ports/" + equipId + "/led?isOn=true"), session);
            // The LED route instead looks the scanner port up and fails with a 500 when it is
            // missing.
            Assert.Equal(HttpStatusCode.InternalServerError, led.Item1);
            Assert.Contains("Scanner port " + equipId + " does not exist", led.Item2);
            var activate = m_program.Send("PUT", m_program.Https("api/scanners/ports/" + equipId + "/activate?isActive=true"), session);
            Assert.Contains("Scanner port " + equipId + " does not exist", activate.Item2);
            var panelLed = m_program.Send("PUT", m_program.Https("api/panels/" + equipId + "/setLed?isOn=true"), session);
            Assert.Contains("Panel " + equipId + " does not exist", panelLed.Item2);
            var portLed = m_program.Send("PUT", m_program.Https("api/smartPorts/" + equipId + "/led?isOn=false"), session);
            Assert.Contains("Port " + equipId + " does not exist", portLed.Item2);
        }

        [Fact]
        public void TheServiceDescribesEveryCommandTheRemoteControlQueuesForTheScanner()
        {
            // The WSDL is fetched without a session cookie.
            XDocument wsdl = XDocument.Parse(m_program.Send("GET", m_program.Https("ScannerService.asmx?wsdl")).Item2);
            XNamespace xs = "http://www.w3.org/2001/XMLSchema";
            // Each type and the type it extends; a command is any type that leads to ScannerCommand.
            var bases = wsdl.Descendants(xs + "complexType").Where(t => t.Attribute("name") != null && t.Descendants(xs + "extension").Any())
                .ToDictionary(t => (string)t.Attribute("name"), t => ((string)t.Descendants(xs + "extension").First().Attribute("base")).Substring(4));
            var commands = bases.Keys.Where(name =>
            {
                // Follows the base chain up to the first type with no base of its own; the type
                // counts as a command when that type is ScannerCommand.
                while (bases.ContainsKey(name))
                    name = bases[name];
                return name == "ScannerCommand";
            }).ToList();
            // The ten command types that the remote-control routes queue must all appear as
            // commands.
            foreach (string command in new[] { "PanelScanCommand", "PatchCordScanCommand", "SetScannerStateCommand",
                "RescanScannerPatchCordsCommand", "RescanPanelPatchCordsCommand", "SetScannerPortLedCommand",
                "ScannerPortActivateCommand", "PanelLedCommand", "SetPortLedCommand", "RescanOutletCommand" })
            {
                Assert.Contains(command, commands);
            }
        }

        [Fact]
        public void ScannerLicencesAreRefusedByTheLicenceServerSoNoScannerCanBeCreated()
        {
            CookieContainer session = SignIn();
            var scanners = RefusedScanners();
            string licences = m_program.Send("GET", m_program.Https("api/scannerLicenses"), session).Item2;
            foreach (var scanner in scanners)
                Assert.DoesNotContain("\"ScannerHWID\":" + scanner.Item1 + ",", licences);

            // The refusal is raised as a licensing alarm.
            var alarms = Send("POST", "api/changes?requestTime=2000-01-01T00:00:00", "[{\"EntityType\":\"Alarm\",\"EntityID\":0}]", session);
            Assert.Contains("\"CategoryID\":9", alarms.Item2);

            string rack = Send("POST", "api/racks?objCount=1&startIndex=1",
                "{\"Name\":\"Scanner rack " + Guid.NewGuid().ToString("N") + "\",\"ParentID\":1,\"Type\":7,\"NumberOfU\":42}", session).Item2;
            // Takes the text after the first "LocationID": up to the next comma, which is the new
            // rack's id.
            string rackId = rack.Split(new[] { "\"LocationID\":" }, StringSplitOptions.None)[1].Split(',')[0];
            // Creating a scanner with the first refused hardware id fails with a 500.
            var created = Send("POST", "api/equipScanners?rackId=" + rackId + "&objCount=1&startUnum=1&startIndex=1&scannerId=" + scanners[0].Item1,
                "{\"Name\":\"Scanner " + scanners[0].Item1 + "\",\"NumOfPorts\":48,\"Architecture\":0}", session);
            Assert.Equal(HttpStatusCode.InternalServerError, created.Item1);
            Assert.Contains("No licence for scanner", created.Item2);
        }

        [Fact]
        public void TheBackgroundStartGetsPastTheSiteLicenceValidation()
        {
            // StartJobs starts the one-second tick, then LicensingManager, whose validation at start
            // raises and clears its status message (StatusLog 6), then the scanner registry, the
            // work-order and auto-detection threads.
            var changes = Send("POST", "api/changes?requestTime=2000-01-01T00:00:00", "[{\"EntityType\":\"StatusLog\",\"EntityID\":6}]", SignIn());
            // The change request must succeed and list the status log entry with id 6.
            Assert.Equal(HttpStatusCode.OK, changes.Item1);
            Assert.Contains("\"EntityType\":\"StatusLog\",\"EntityID\":6", changes.Item2);
        }

        /// <summary>
        /// Two scanners whose licences were asked for through the API, as the web client does, and
        /// refused by the licence server: hardware id and activation key.
        /// </summary>
        private Tuple<short, Guid>[] RefusedScanners()
        {
            CookieContainer session = SignIn();
            // Ids between 20000 and 31999 fit in a short; each gets a new GUID as its activation
            // key.
            var scanners = Enumerable.Range(0, 2).Select(i => Tuple.Create((short)(20000 + s_random.Next(12000)), Guid.NewGuid())).ToArray();
            foreach (var scanner in scanners)
            {
                // The activation key travels as the raw body text, although the content type says
                // JSON.
                var added = Send("POST", "api/scannerLicenses?hwid=" + scanner.Item1 + "&description=Scanner%20" + scanner.Item1, scanner.Item2.ToString(), session);
                Assert.Equal(HttpStatusCode.OK, added.Item1);
            }
            Thread.Sleep(2000);
            return scanners;
        }

        private CookieContainer SignIn()
        {
            // A new container on every call, so each caller gets its own session.
            var session = new CookieContainer();
            Assert.Equal("true", m_program.Send("POST", m_program.Https("api/Authentication/login?loginName=admin&password=admin"), session).Item2);
            return session;
        }

        private static XElement[] Id(short id, Guid key)
        {
            // scannerID comes first and activationKey second, in that order in the SOAP body.
            return new[] { E("scannerID", id.ToString()), E("activationKey", key.ToString()) };
        }

        private static XElement E(string name, params object[] content)
        {
            // The params become the element's content: strings as text and XElements as child
            // elements.
            return new XElement(Tns + name, content);
        }

        private static XElement Report(string name, string type, params XElement[] fields)
        {
            // The m_time element, in UTC, always comes first, followed by the given fields.
            return new XElement(Tns + name, new XAttribute(Xsi + "type", type), E("m_time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")), fields);
        }

        /// <summary>The result of a web method as text, null when the method returned null.</summary>
        private string Result(string method, params object[] parameters)
        {
            // SingleOrDefault gives null when the method produced no Result element and throws if
            // there is more than one.
            XElement result = Call(method, parameters).Descendants(Tns + method + "Result").SingleOrDefault();
            return result == null ? null : result.Value;
        }

        /// <summary>A SOAP 1.1 call of the scanner service; a fault fails the test.</summary>
        private XDocument Call(string method, params object[] parameters)
        {
            // The envelope declares the xsi prefix so that the xsi:type attributes added by Report
            // resolve.
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XElement(Soap + "Body", new XElement(Tns + method, parameters)));
            // No cookie container is passed. SOAPAction is the quoted service namespace followed
            // by the method name.
            var reply = m_program.Send("POST", m_program.Https("ScannerService.asmx"), null,
                Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting)), "text/xml; charset=utf-8",
                "\"http://localhost/ScannerWebService/" + method + "\"");
            Assert.True(reply.Item1 == HttpStatusCode.OK, method + ": " + reply.Item2);
            return XDocument.Parse(reply.Item2);
        }

        /// <summary>A Web API request with a JSON (or plain) body and the session cookie.</summary>
        private Tuple<HttpStatusCode, string> Send(string method, string path, string body, CookieContainer session)
        {
            // The body is always UTF-8 text sent as application/json; the answer is repacked as a
            // status-and-body tuple.
            var answer = m_program.Send(method, m_program.Https(path), session, Encoding.UTF8.GetBytes(body), "application/json");
            return Tuple.Create(answer.Item1, answer.Item2);
        }
    }
}
