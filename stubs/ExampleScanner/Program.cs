// Example scanner client: plays a hardware scanner (none can be had here) against the server's
// scanner service, ScannerService.asmx, with SOAP 1.1 over HTTPS, as a scanner would. It signs in
// to the Web API as the web client does, asks for the scanner's licence (POST api/scannerLicenses,
// which the licence server must grant) and, when a rack is given, creates the scanner there
// (POST api/equipScanners, refused without the licence). Then it polls as a scanner: server time
// and zone, state and MAC, keep-alive, waiting commands (each acknowledged as received, then as
// succeeded), resend, reports, full resync, and last a keep-alive with a wrong activation key.
// Everything it gets is printed.
// Usage: mono ExampleScanner.exe <server, e.g. https://127.0.0.1:8443/> <scanner hardware id>
//        [activation key] [rack id] [keep-alive polls, 5 s apart]
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace ExampleScanner
{
    /// <summary>
    /// One run of the example scanner.
    /// </summary>
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        static readonly XNamespace Tns = "http://localhost/ScannerWebService";

        static string s_server;
        static readonly CookieContainer s_session = new CookieContainer();

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: ExampleScanner.exe <server> <scanner hardware id> [activation key] [rack id] [polls]");
                return 2;
            }
            s_server = args[0].TrimEnd('/') + "/";
            short id = short.Parse(args[1]);
            Guid key = args.Length > 2 && args[2] != "" ? Guid.Parse(args[2]) : Guid.NewGuid();
            int? rackId = args.Length > 3 ? int.Parse(args[3]) : (int?)null;
            int polls = args.Length > 4 ? int.Parse(args[4]) : 0;

            // The server's certificate is the self-signed one start.sh makes for 127.0.0.1.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback = (s, c, ch, e) => true;

            Console.WriteLine("Scanner {0}, activation key {1}", id, key);
            Api("POST", "api/Authentication/login?loginName=admin&password=admin", null);
            if (PrepareScanner(id, key, rackId))
                Console.WriteLine("Scanner {0} is licensed and created", id);
            else
                Console.WriteLine("Scanner {0} was not created (no licence): the service answers as for an unknown scanner", id);

            // 48-port cross-connect scanner: both property bits are zero.
            string props = "CrossConnect Size48";
            Call("GetServerTime");
            Call("GetServerZone");
            Call("UpdateScannerState", Id(id, key).Concat(new[] {
                E("state", "NewInstallation"), E("fwversion", 3), E("hwversion", 2), E("swversion", 1),
                E("remainingTime", 0), E("connectType", props) }));
            Call("SendScannerMac", Id(id, key).Concat(new[] { E("MAC", string.Format("02:00:00:00:{0:x2}:{1:x2}", id >> 8, id & 0xff)), E("connectType", props) }));
            Call("KeepAlive", Id(id, key).Concat(new[] { E("connectType", props) }));

            XElement commands = Call("GetWaitingCommands", Id(id, key).Concat(new[] { E("connectType", props) }));
            foreach (XElement command in commands == null ? new XElement[0] : commands.Elements(Tns + "ScannerCommand"))
            {
                string commandId = (string)command.Element(Tns + "m_commandID");
                Console.WriteLine("  command {0} {1}", (string)command.Attribute(Xsi + "type"), commandId);
                // Received when taken (the server moves it to its sent list), Succeeded when done.
                Call("CommandAck", Id(id, key).Concat(new[] { E("commandID", commandId), E("status", "Received"), E("connectType", props) }));
                Call("CommandAck", Id(id, key).Concat(new[] { E("commandID", commandId), E("status", "Succeeded"), E("connectType", props) }));
            }
            // A refused scanner has no commands; its acknowledgement is refused as well.
            if (commands == null)
                Call("CommandAck", Id(id, key).Concat(new[] { E("commandID", string.Format("{0}{1:yyMMddHHmmssfff}0001", id, DateTime.Now)), E("status", "Succeeded"), E("connectType", props) }));
            Call("ResendCommands", Id(id, key).Concat(new[] { E("connectType", props) }));

            // The LED of scanner port PP 1 is on; a smart panel of 24 ports answers on PP 1 and
            // its port 3 is connected.
            Call("ScannerReport", Id(id, key).Concat(new[] {
                Report("report", "LedScannerPortReport", E("m_type", "PP"), E("m_number", 1), E("m_ledState", true)),
                E("connectType", props) }));
            Call("MultiScannerReport", Id(id, key).Concat(new[] {
                E("reports",
                    Report("ScannerReport", "ScannerPortReport", E("m_type", "PP"), E("m_number", 1), E("m_id", 1001),
                        E("m_isConnected", true), E("m_fw", 1), E("m_hw", 1), E("m_version", "G2Smart"),
                        E("m_hwType", "Copper"), E("m_numOfPorts", 24), E("m_boxType", "Standard_Copper")),
                    Report("ScannerReport", "PortConnectionReport", E("m_scannerPortType", "PP"), E("m_scannerPortNum", 1),
                        E("m_panelPortNum", 3), E("m_isConnected", true))),
                E("connectType", props) }));
            Call("ResetScannerFromServer", new[] { E("scannerID", (int)id), E("activationKey", key), E("connectType", props) });

            for (int i = 0; i < polls; i++)
            {
                Thread.Sleep(5000);
                Call("KeepAlive", Id(id, key).Concat(new[] { E("connectType", props) }));
            }

            // A scanner with the wrong key is refused like an unknown one.
            Call("KeepAlive", Id(id, Guid.NewGuid()).Concat(new[] { E("connectType", props) }));
            // Lets the closed connections' pool work end before Mono shuts down, which it may
            // otherwise abort in the middle.
            Thread.Sleep(500);
            return 0;
        }

        /// <summary>
        /// The licence for the hardware id (asked for when missing, then awaited for 10 s), and the
        /// scanner in the given rack when there is none yet (the server refuses it without the
        /// licence). True when the scanner exists.
        /// </summary>
        static bool PrepareScanner(short id, Guid key, int? rackId)
        {
            bool licensed = IsLicensed(Api("GET", "api/scannerLicenses", null), id);
            if (!licensed)
            {
                Api("POST", string.Format("api/scannerLicenses?hwid={0}&description=Example%20scanner%20{0}", id), key.ToString());
                for (int i = 0; i < 20 && !licensed; i++)
                {
                    Thread.Sleep(500);
                    licensed = IsLicensed(Api("GET", "api/scannerLicenses", null, i == 19), id);
                }
            }
            // A licence with a scanner is no longer free.
            if (licensed && !IsLicensed(Api("GET", "api/scanners/free", null), id))
                return true;
            if (rackId == null)
                return false;
            Api("POST", string.Format("api/equipScanners?rackId={0}&objCount=1&startUnum=1&startIndex=1&scannerId={1}", rackId, id),
                string.Format("{{\"Name\":\"Example scanner {0}\",\"NumOfPorts\":48,\"Architecture\":0}}", id));
            return licensed && !IsLicensed(Api("GET", "api/scanners/free", null), id);
        }

        /// <summary>
        /// Whether the hardware id is in the JSON list: licences (api/scannerLicenses) or ids of
        /// free licences (api/scanners/free).
        /// </summary>
        static bool IsLicensed(string json, short id)
        {
            var list = new JavaScriptSerializer().DeserializeObject(json) as object[];
            return list != null && list.Any(l => Convert.ToInt32(l is Dictionary<string, object> ? ((Dictionary<string, object>)l)["ScannerHWID"] : l) == id);
        }

        static XElement[] Id(short id, Guid key)
        {
            return new[] { E("scannerID", id), E("activationKey", key) };
        }

        static XElement E(string name, params object[] content)
        {
            return new XElement(Tns + name, content.Select(c => c is bool ? ((bool)c ? "true" : "false") : c));
        }

        static XElement Report(string name, string type, params XElement[] fields)
        {
            return new XElement(Tns + name, new XAttribute(Xsi + "type", type),
                E("m_time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ")), fields);
        }

        /// <summary>
        /// One web method call; prints the result element (or the fault) and returns it.
        /// </summary>
        static XElement Call(string method, IEnumerable<XElement> parameters = null)
        {
            var envelope = new XDocument(new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap), new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XElement(Soap + "Body", new XElement(Tns + method, parameters))));
            var request = (HttpWebRequest)WebRequest.Create(s_server + "ScannerService.asmx");
            request.Method = "POST";
            request.KeepAlive = false;
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers["SOAPAction"] = "\"" + Tns.NamespaceName + "/" + method + "\"";
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);
            XDocument reply = XDocument.Parse(Read(request));
            XElement fault = reply.Descendants(Soap + "Fault").FirstOrDefault();
            if (fault != null)
            {
                Console.WriteLine("{0}: fault {1}", method, ((string)fault.Element("faultstring") ?? "").Split('\n')[0]);
                return null;
            }
            XElement result = reply.Descendants(Tns + method + "Result").FirstOrDefault();
            if (result == null)
                Console.WriteLine("{0}: null", method);
            else if (result.HasElements)
                Console.WriteLine("{0}: {1}", method, string.Join(" ", result.Elements().Select(Describe)));
            else
                Console.WriteLine("{0}: {1}", method, result.Value);
            return result;
        }

        static string Describe(XElement e)
        {
            if (!e.HasElements)
                return e.Name.LocalName + "=" + e.Value;
            string type = (string)e.Attribute(Xsi + "type");
            return e.Name.LocalName + (type != null ? "(" + type + ")" : "") + "{" + string.Join(" ", e.Elements().Select(Describe)) + "}";
        }

        /// <summary>
        /// One Web API call with the session cookie; prints the reply (when print) and returns it.
        /// </summary>
        static string Api(string method, string url, string body, bool print = true)
        {
            var request = (HttpWebRequest)WebRequest.Create(s_server + url);
            request.Method = method;
            request.CookieContainer = s_session;
            request.KeepAlive = false;
            if (body != null || method != "GET")
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                request.ContentType = "application/json";
                using (var stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            string text = Read(request);
            if (print)
                Console.WriteLine("{0} {1}: {2}", method, url.Split('?')[0], text.Length > 200 ? text.Substring(0, 200) + "..." : text);
            return text;
        }

        static string Read(HttpWebRequest request)
        {
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                response = (HttpWebResponse)e.Response;
            }
            using (response)
            using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }
    }
}
