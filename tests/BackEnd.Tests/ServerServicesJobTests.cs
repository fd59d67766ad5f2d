/*
 * End-to-end tests drive the running server over HTTPS through the shared StartedProgram fixture:
 * they sign in, send JSON requests, and check the status and body text by substring. Effects that
 * do not show in the HTTP answers are read from files: the trap log and the SNMP network file
 * under the web folder beside start.sh, and the mail files in the run folder. Results that arrive
 * later are polled with WaitFor. Every class in the collection shares one program and its
 * database, so several tests set back what they change, or delete what they add, at their end.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The server's services through the started program: site licence, SNMP agent, directory sync,
    /// databases, backup, e-mail and trap recipients.
    /// </summary>
    [Collection("Started program")]
    public class ServerServicesJobTests
    {
        /// <summary>
        /// Read from the same variable as StartedProgram, so the licence server port used below
        /// shifts with the other ports. An unset variable means no shift, and a non-numeric one
        /// makes int.Parse throw when the class is first used.
        /// </summary>
        private static readonly int Offset = int.Parse(Environment.GetEnvironmentVariable("OBNOLIX_TEST_PORT_OFFSET") ?? "0");
        private readonly StartedProgram m_program;
        private readonly string m_web;

        public ServerServicesJobTests(StartedProgram program)
        {
            // xUnit creates one fixture for the whole collection and passes it to each test class,
            // so state the program keeps carries over from one test to the next.
            m_program = program;
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent at a time from the test binaries' folder until it reaches the
            // folder holding start.sh. TrimEnd drops a trailing slash so that GetDirectoryName
            // returns the parent and not the same folder.
            while (!File.Exists(Path.Combine(root, "start.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The web application's folder, from which the trap log and the SNMP network file are
            // read.
            m_web = Path.Combine(root, "ObnoLix");
        }

        [Fact]
        public void J05TheRefusingLicenceServerLeavesTheSiteUnlicensedAndRaisesAnAlarm()
        {
            var session = SignIn("admin", "admin");
            string recipient = UniqueIp();
            // The licensing recipient is registered before validation, so the alarm raised by the
            // refusal has an address that can be looked for in the trap log.
            AddTrapRecipient(session, recipient, "Licensing");

            // 8091 plus the offset is the port StartedProgram passes to start.sh as
            // OBNOLIX_LICENSE_PORT when the offset is not zero.
            string server = "127.0.0.1:" + (8091 + Offset);
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/license", session, "{\"value\":\"" + server + "\"}").Item1);
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/validateLicense", session).Item1);

            // The refusal (no licence) reaches the program: unlicensed state and a licensing alarm.
            Assert.True(WaitFor(() => TrapsLog().Contains(" " + recipient + ":162")), "no licensing alarm trap");
            var general = Send("GET", "api/configuration/general", session);
            Assert.Equal(HttpStatusCode.OK, general.Item1);
            Assert.Contains("\"SiteState\":1,", general.Item2);
            Assert.DoesNotContain("\"LocalState\":0,", general.Item2);
            Assert.Contains("There is no licence.", TrapsLog());
            // The configured server address stays in the configuration after the refusal.
            Assert.Contains(server, Send("GET", "api/configuration", session).Item2);
        }

        [Fact]
        public void J06TheSnmpAgentIdentityIsSetOnTheAgentAndReadBack()
        {
            var session = SignIn("admin", "admin");
            // The current agent settings are kept as raw JSON and sent back unchanged at the end
            // of the test.
            string old = Send("GET", "api/configuration/snmpAgent", session).Item2;
            // Eight hex digits of a new Guid make the values unique, so a match cannot come from
            // an earlier test or run.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

            var update = Send("PUT", "api/configuration/snmpAgent", session,
                "{\"SysName\":\"Server-" + tag + "\",\"SysLocation\":\"Room " + tag + "\",\"SysContact\":\"noc-" + tag + "@example.org\"}");
            Assert.Equal(HttpStatusCode.OK, update.Item1);
            string agent = Send("GET", "api/configuration/snmpAgent", session).Item2;
            Assert.Contains("\"SysName\":\"Server-" + tag + "\"", agent);
            Assert.Contains("\"SysLocation\":\"Room " + tag + "\"", agent);
            Assert.Contains("\"SysContact\":\"noc-" + tag + "@example.org\"", agent);
            // The SNMP set reached the local agent of the SNMP stand-in.
            string network = Path.Combine(m_web, "App_Data", "SnmpNetwork.xml");
            // The agent is updated outside the HTTP answer, so the file is polled until the new
            // location shows up.
            Assert.True(WaitFor(() => File.ReadAllText(network).Contains("sysLocation=\"Room " + tag + "\"")), "the agent did not take the set");

            Send("PUT", "api/configuration/snmpAgent", session, old);
        }

        [Fact]
        public void J07TheDirectoryGroupIsSynchronizedIntoTheUsers()
        {
            var session = SignIn("admin", "admin");
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/ad/frequency/2", session).Item1);
            // The frequency is read back as a bare number. It is set to 0 again at the end.
            Assert.Equal("2", Send("GET", "api/configuration/ad/frequency", session).Item2);

            // A group the directory lacks gives the code's own answer.
            string missing = "NoGroup" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Send("PUT", "api/configuration/ad/group", session, "{\"value\":\"" + missing + "\"}");
            Assert.Equal("\"" + missing + "\"", Send("GET", "api/configuration/ad/group", session).Item2);
            // Syncing with the missing group answers 500, with the group's name in the message.
            var notFound = Send("PUT", "api/configuration/ad/sync", session);
            Assert.Equal(HttpStatusCode.InternalServerError, notFound.Item1);
            Assert.Contains("Active Directory group " + missing + " was not found.", notFound.Item2);

            Send("PUT", "api/configuration/ad/group", session, "{\"value\":\"ObnoLixUsers\"}");
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/ad/sync", session).Item1);
            string users = Send("GET", "api/users", session).Item2;
            Assert.Contains("\"FirstName\":\"Alice\",\"LastName\":\"Smith\",\"Login\":\"alice\"", users);
            Assert.Contains("\"Email\":\"alice@obnolix.local\",\"Phone\":\"+1 555 0101\",\"ShowAlarm\"", users);
            Assert.Contains("\"Email\":\"bob@obnolix.local\",\"Phone\":\"\"", users);
            // [^}]* keeps the match inside that user's own JSON object, so the Active flag checked
            // belongs to that login and not to a later user.
            Assert.Matches("\"Login\":\"bob\"[^}]*\"Active\":false", users);

            Send("PUT", "api/configuration/ad/frequency/0", session);
        }

        [Fact]
        public void J08DatabasesAreCreatedConvertedSwitchedAndDeleted()
        {
            var session = SignIn("admin", "admin");
            // Between cuts the current database name out of the configuration JSON, so the test
            // can switch back to it before deleting its own.
            string current = Between(Send("GET", "api/configuration", session).Item2, "\"DbName\":\"", "\"");
            // The random suffix keeps the name from colliding with a database left by an earlier
            // run.
            string name = "jobs16_" + Guid.NewGuid().ToString("N").Substring(0, 8);

            var created = Send("POST", "api/configuration/databases/" + name, session);
            Assert.Equal(HttpStatusCode.OK, created.Item1);
            Assert.Contains("\"Name\":\"" + name + "\",\"Version\":\"2.0\"", created.Item2);
            Assert.Contains("\"Name\":\"" + name + "\"", Send("GET", "api/configuration/databases", session).Item2);
            // Creating it again is refused by the database server.
            var again = Send("POST", "api/configuration/databases/" + name, session);
            Assert.Equal(HttpStatusCode.InternalServerError, again.Item1);
            Assert.Contains("already exists", again.Item2);

            // After conversion the new database is still reported at version 2.0.
            var converted = Send("PUT", "api/configuration/databases/" + name, session);
            Assert.Contains("\"Name\":\"" + name + "\",\"Version\":\"2.0\"", converted.Item2);

            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/database/" + name, session).Item1);
            Assert.Contains("\"DbName\":\"" + name + "\"", Send("GET", "api/configuration", session).Item2);
            // The switch back comes before the DELETE, so the program is on its original database
            // again when the new one is removed.
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/database/" + current, session).Item1);
            Assert.Contains("\"DbName\":\"" + current + "\"", Send("GET", "api/configuration", session).Item2);

            Assert.Equal(HttpStatusCode.OK, Send("DELETE", "api/configuration/databases/" + name, session).Item1);
            Assert.DoesNotContain("\"Name\":\"" + name + "\"", Send("GET", "api/configuration/databases", session).Item2);
        }

        [Fact]
        public void J09TheBackupIsAPostgreSqlDumpAndItsScheduleIsKept()
        {
            var session = SignIn("admin", "admin");
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/databases", session).Item1);

            // The backup is fetched with its own request, not Send, because Send reads the body as
            // text. Here the raw bytes are copied into a MemoryStream, and the timeout allows two
            // minutes for the dump.
            var request = (HttpWebRequest)WebRequest.Create(m_program.Https("api/configuration/databaseBackup"));
            request.CookieContainer = session;
            request.Timeout = 120000;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var body = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(body);
                Assert.Contains(".bak", response.Headers["Content-Disposition"]);
                // The first five bytes must be PGDMP, the header that a pg_dump custom-format
                // archive starts with.
                Assert.Equal("PGDMP", Encoding.ASCII.GetString(body.ToArray(), 0, 5));
            }

            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/databases/scheduleBackup?type=Weekly&frequency=1&monthInYear=1&dayOfWeek=Wednesday&dayInMonth=1&hour=4", session).Item1);
            // Weekly on Wednesday at hour 4 is stored as Type 3 and DayOfWeek 3, the same number
            // System.DayOfWeek gives Wednesday.
            Assert.Contains("\"Type\":3,\"Frequency\":1,\"MonthInYear\":1,\"DayOfWeek\":3,\"DayInMonth\":1,\"Hour\":4,\"JobName\":\"Backup\"", Send("GET", "api/configuration", session).Item2);
            // The schedule is set back to daily at hour 2 afterwards, and that answer is not
            // checked.
            Send("PUT", "api/configuration/databases/scheduleBackup?type=Daily&frequency=1&monthInYear=1&dayOfWeek=Sunday&dayInMonth=1&hour=2", session);
        }

        [Fact]
        public void J31TheTestMailReachesTheSmtpSink()
        {
            var admin = SignIn("admin", "admin");
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string login = "mail" + tag;
            string mail = login + "@example.org";
            // The SMTP settings point at the sink on the test port without SSL. The tag in the
            // account name and the from address marks this run's mail.
            var config = Send("PUT", "api/smtp", admin, "{\"Id\":0,\"ServerAddress\":\"127.0.0.1\",\"SmtpPort\":" + StartedProgram.SmtpPort
                + ",\"AccountUsername\":\"sender" + tag + "\",\"AccountPassword\":\"secret\",\"EnableSsl\":false,\"FromAddress\":\"cabling" + tag + "@example.org\",\"FromDisplayName\":\"Cabling\"}");
            Assert.Equal(HttpStatusCode.OK, config.Item1);
            Assert.Contains("\"FromAddress\":\"cabling" + tag + "@example.org\"", Send("GET", "api/smtp", admin).Item2);
            // Scheduling is set to 5, read back, and set to 0 again, so only the stored value is
            // checked.
            Send("PUT", "api/smtp/scheduling/5", admin);
            Assert.Equal("5", Send("GET", "api/smtp/scheduling", admin).Item2);
            Send("PUT", "api/smtp/scheduling/0", admin);

            // The test mail goes out from this user's session to this user's address, so a user
            // with an e-mail address is created and signed in.
            Assert.Equal(HttpStatusCode.OK, Send("POST", "api/users", admin, "{\"user\":{\"Login\":\"" + login + "\",\"FirstName\":\"Mail\",\"LastName\":\"Test\",\"Email\":\""
                + mail + "\",\"Active\":true,\"SendEmail\":true,\"ShowAlarm\":true},\"password\":\"pw" + tag + "\",\"filter\":{}}").Item1);
            var user = SignIn(login, "pw" + tag);
            // A JSON null is the answer when the send gives no message. The failure cases below
            // answer with a text instead.
            Assert.Equal("null", Send("PUT", "api/smtp/test", user).Item2);

            string folder = Path.Combine(m_program.RunFolder, "mail");
            // Reads every file in the sink folder and takes the first one whose text has this
            // user's address in the X-Sink-To header, so mail from other tests is skipped.
            Func<string> delivered = () => Directory.GetFiles(folder).Select(File.ReadAllText).FirstOrDefault(m => m.Contains("X-Sink-To: " + mail));
            Assert.True(WaitFor(() => delivered() != null), "no mail in the sink");
            // The delivered mail carries the configured account name in its X-Sink-User header.
            Assert.Contains("X-Sink-User: sender" + tag, delivered());
            Assert.Contains("Test message", delivered());

            // Without an SMTP configuration the test mail gives the code's own answer.
            Assert.Equal(HttpStatusCode.OK, Send("DELETE", "api/smtp", admin).Item1);
            // Once the configuration is deleted, GET answers a JSON null, and the test mail
            // answers a quoted message instead of null.
            Assert.Equal("null", Send("GET", "api/smtp", admin).Item2);
            Assert.Equal("\"The e-mail (SMTP) server is not configured.\"", Send("PUT", "api/smtp/test", user).Item2);
        }

        [Fact]
        public void J32TrapRecipientsAreAddedListedAndDeletedAndGetTheirAlarms()
        {
            var session = SignIn("admin", "admin");
            // Two random loopback addresses, one per trap type, let the log show which recipient
            // got the trap.
            string wanted = UniqueIp();
            string other = UniqueIp();
            string id = AddTrapRecipient(session, wanted, "Licensing");
            string otherId = AddTrapRecipient(session, other, "Scanner");
            string list = Send("GET", "api/snmp", session).Item2;
            Assert.Contains("\"Ip\":\"" + wanted + "\"", list);
            Assert.Contains("\"Ip\":\"" + other + "\"", list);
            // A recipient without its filter gives the code's own answer.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("PUT", "api/snmp", session, "{\"trapClient\":{\"Id\":0,\"Ip\":\"" + UniqueIp() + "\"}}").Item1);

            // Validating the licence again raises the licensing alarm. The checks then expect a
            // trap at the licensing recipient and none at the scanner one.
            Send("PUT", "api/configuration/validateLicense", session);
            Assert.True(WaitFor(() => TrapsLog().Contains(" " + wanted + ":162")), "the licensing alarm did not reach its recipient");
            Assert.DoesNotContain(" " + other + ":162", TrapsLog());

            // Recipients are deleted by the Id taken from their PUT answers.
            Assert.Equal(HttpStatusCode.OK, Send("DELETE", "api/snmp/" + id, session).Item1);
            Assert.Equal(HttpStatusCode.OK, Send("DELETE", "api/snmp/" + otherId, session).Item1);
            list = Send("GET", "api/snmp", session).Item2;
            Assert.DoesNotContain("\"Ip\":\"" + wanted + "\"", list);
            Assert.DoesNotContain("\"Ip\":\"" + other + "\"", list);
        }

        [Fact]
        public void SslMailRecipientFiltersAndUnknownDatabasesFollowTheirRules()
        {
            var admin = SignIn("admin", "admin");
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);

            // The sink has no TLS: a configuration with SSL gives the sender's error, not success.
            Send("PUT", "api/smtp", admin, "{\"Id\":0,\"ServerAddress\":\"127.0.0.1\",\"SmtpPort\":" + StartedProgram.SmtpPort
                + ",\"AccountUsername\":\"ssl" + tag + "\",\"AccountPassword\":\"secret\",\"EnableSsl\":true,\"FromAddress\":\"ssl" + tag + "@example.org\"}");
            Send("POST", "api/users", admin, "{\"user\":{\"Login\":\"ssl" + tag + "\",\"FirstName\":\"Ssl\",\"LastName\":\"Test\",\"Email\":\"ssl" + tag
                + "@example.org\",\"Active\":true},\"password\":\"pw" + tag + "\",\"filter\":{}}");
            // The status is 200 even when sending fails. The failure shows only as a body other
            // than null.
            var failed = Send("PUT", "api/smtp/test", SignIn("ssl" + tag, "pw" + tag));
            Assert.Equal(HttpStatusCode.OK, failed.Item1);
            Assert.NotEqual("null", failed.Item2);
            Send("DELETE", "api/smtp", admin);

            // A recipient changed from scanner to licensing alarms gets the licensing alarm.
            string ip = UniqueIp();
            string id = AddTrapRecipient(admin, ip, "Scanner");
            // Sending the existing Id makes this PUT an update of the recipient, and the answer
            // echoes the new filter.
            var updated = Send("PUT", "api/snmp", admin, "{\"trapClient\":{\"Id\":" + id + ",\"Ip\":\"" + ip + "\",\"IsEnabled\":true},\"trapFilter\":{\"TrapTypes\":[\"Licensing\"]}}");
            Assert.Contains("\"TrapTypes\":[\"Licensing\"]", updated.Item2);
            Send("PUT", "api/configuration/validateLicense", admin);
            Assert.True(WaitFor(() => TrapsLog().Contains(" " + ip + ":162")), "the updated recipient got no licensing alarm");
            Send("DELETE", "api/snmp/" + id, admin);

            // Deleting a database the server does not have is refused.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("DELETE", "api/configuration/databases/nodb_" + tag, admin).Item1);
        }

        /// <summary>
        /// Registers a recipient with one trap type and returns its Id, cut from the answer text
        /// between "Id": and the next comma.
        /// </summary>
        private string AddTrapRecipient(CookieContainer session, string ip, string trapType)
        {
            var added = Send("PUT", "api/snmp", session, "{\"trapClient\":{\"Id\":0,\"Ip\":\"" + ip + "\",\"IsEnabled\":true},\"trapFilter\":{\"TrapTypes\":[\"" + trapType + "\"]}}");
            Assert.Equal(HttpStatusCode.OK, added.Item1);
            return Between(added.Item2, "\"Id\":", ",");
        }

        /// <summary>
        /// Returns an address 127.a.b.c, where each of a, b and c runs from 1 to 254 because Next's
        /// upper bound is exclusive. The seed comes from a new Guid's hash, so each call gets its
        /// own seed.
        /// </summary>
        private static string UniqueIp()
        {
            var random = new Random(Guid.NewGuid().GetHashCode());
            return "127." + random.Next(1, 255) + "." + random.Next(1, 255) + "." + random.Next(1, 255);
        }

        /// <summary>
        /// A trap appears in this log as the recipient's address followed by :162. A missing file
        /// reads as empty, so polling before the first trap does not throw.
        /// </summary>
        private string TrapsLog()
        {
            string file = Path.Combine(m_web, "Logs", "traps.log");
            return File.Exists(file) ? File.ReadAllText(file) : "";
        }

        /// <summary>
        /// Checks the condition up to 60 times, 500 ms apart, and then once more, so it waits about
        /// 30 seconds before returning false. It returns true as soon as a check passes.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 60; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(500);
            }
            return condition();
        }

        /// <summary>
        /// Returns the text after the first start, up to the next end. For example, with start
        /// "Id": and end a comma, the answer {"trapClient":{"Id":7,"Ip":... gives 7.
        /// </summary>
        private static string Between(string text, string start, string end)
        {
            int from = text.IndexOf(start, StringComparison.Ordinal) + start.Length;
            return text.Substring(from, text.IndexOf(end, from, StringComparison.Ordinal) - from);
        }

        /// <summary>
        /// Signs in through the login endpoint with the name and password in the query string. The
        /// server must answer true, and the cookies it sets in the new container carry the session
        /// for later calls.
        /// </summary>
        private CookieContainer SignIn(string login, string password)
        {
            var session = new CookieContainer();
            Assert.Equal("true", m_program.Send("POST", m_program.Https("api/Authentication/login?loginName=" + login + "&password=" + password), session).Item2);
            return session;
        }

        /// <summary>
        /// Sends the JSON text as UTF-8 with content type application/json, or no body when json is
        /// null. Only the status and body of the fixture's answer are kept.
        /// </summary>
        private Tuple<HttpStatusCode, string> Send(string method, string path, CookieContainer session, string json = null)
        {
            var answer = m_program.Send(method, m_program.Https(path), session, json == null ? null : Encoding.UTF8.GetBytes(json), "application/json");
            return Tuple.Create(answer.Item1, answer.Item2);
        }
    }
}
