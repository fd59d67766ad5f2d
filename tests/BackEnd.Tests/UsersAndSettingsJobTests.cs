/*
 * Drives the user, permission-group, settings, activity-log, change-feed, translation and
 * static-file endpoints of a running program over HTTPS, the way the web client does, and checks
 * the status codes and JSON bodies it sends back. Every test goes through the private Send helper,
 * which turns a relative path into an HTTPS URL, serializes an optional JSON body and keeps the
 * session cookie in a CookieContainer. SignIn and AddUser build on Send to give each test its own
 * admin session and new users. Items and Deref resolve the serializer's $ref/$id links before the
 * tests read fields. All tests share one started program, so they give every new login and group
 * name a random suffix, and J04 restores the settings it changes.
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
    /// Jobs J01-J04, J30, J33-J36 through the started program's HTTP API, as the web client uses
    /// them: JSON bodies and the session cookie after sign-in.
    /// </summary>
    [Collection("Started program")]
    public class UsersAndSettingsJobTests
    {
        /// <summary>
        /// The program started once for the whole "Started program" collection; users, groups and
        /// settings created by one test are still there in the next.
        /// </summary>
        private readonly StartedProgram m_program;

        /// <summary>
        /// xUnit hands in the collection's shared program instance.
        /// </summary>
        public UsersAndSettingsJobTests(StartedProgram program)
        {
            m_program = program;
        }

        [Fact]
        public void J01_AUserSignsInWithHisOwnPasswordAndSeesHisGroupsPermissions()
        {
            // An admin session is needed to create the user whose own sign-in is tested below.
            CookieContainer admin = SignIn("admin", "admin");
            string login = Unique("signin");
            AddUser(admin, login, "Sign", "In", "first-pw", null);

            // Called without a cookie; only the answer's shape, a JSON array, is checked.
            var domainNames = Send("GET", "api/Authentication/domainNames", null, null);
            Assert.Equal(HttpStatusCode.OK, domainNames.Item1);
            Assert.Equal(JTokenType.Array, JToken.Parse(domainNames.Item2).Type);

            var session = new CookieContainer();
            // The same login with a domain prefix (%5C is an escaped backslash) is refused. The
            // container stays signed out, so the next call on it starts clean. Login answers are
            // the bare bodies "true" or "false" and are compared as text.
            Assert.Equal("false", Send("POST", "api/Authentication/login?loginName=NODOMAIN%5C" + login + "&password=first-pw", null, session).Item2);
            Assert.Equal("true", Send("POST", "api/Authentication/login?loginName=" + login + "&password=first-pw", null, session).Item2);
            // This endpoint tells whether the cookie in the given container belongs to a signed-in
            // session.
            Assert.Equal("true", Send("GET", "api/authentication", null, session).Item2);

            // A new user is in the ReadOnly group: view actions only.
            var actions = JArray.Parse(Send("GET", "api/Authentication/permissions", null, session).Item2).Select(a => (string)a).ToList();
            Assert.Contains("Users.View", actions);
            Assert.DoesNotContain("Users.Edit", actions);

            // Logging out on the same container ends the session the cookie points to, so the
            // check below reads "false".
            Send("POST", "api/Authentication/logout", null, session);
            Assert.Equal("false", Send("GET", "api/authentication", null, session).Item2);

            // A directory user signs in with the directory's password once the group is synchronized.
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/ad/sync", null, admin).Item1);
            // Each attempt uses a fresh container, so a failed try leaves no cookie that could
            // affect the next one.
            Assert.Equal("false", Send("POST", "api/Authentication/login?loginName=alice&password=wrong", null, new CookieContainer()).Item2);
            Assert.Equal("true", Send("POST", "api/Authentication/login?loginName=alice&password=alice", null, new CookieContainer()).Item2);
        }

        [Fact]
        public void J02_UsersAreAddedListedUpdatedGivenNewPasswordsAndDeleted()
        {
            CookieContainer admin = SignIn("admin", "admin");
            string first = Unique("ann");
            string second = Unique("ben");
            JObject ann = AddUser(admin, first, "Ann", "Smith", "ann-pw", null);
            // Passing group 1 puts Ben in the group the next assertion expects to be
            // Administrators; Ann gets null and ends up in ReadOnly.
            JObject ben = AddUser(admin, second, "Ben", "Jones", "ben-pw", 1);
            Assert.Equal("ReadOnly", (string)ann["PermGroup"]["Name"]);
            Assert.Equal("Administrators", (string)ben["PermGroup"]["Name"]);

            // The list may give a user as a $ref to an object written earlier in the answer, so
            // Items resolves those before Login is read.
            var logins = Items(Send("GET", "api/users", null, admin).Item2).Select(u => (string)u["Login"]).ToList();
            Assert.Contains(first, logins);
            Assert.Contains(second, logins);
            // currentUser answers for whoever owns the session cookie, here the admin.
            Assert.Equal("admin", (string)JObject.Parse(Send("GET", "api/currentUser", null, admin).Item2)["Login"]);

            // A login already taken is refused with the code's own message.
            var taken = Send("POST", "api/users", new JObject { ["user"] = new JObject { ["Login"] = first, ["FirstName"] = "A", ["LastName"] = "B", ["Active"] = true }, ["password"] = "x" }, admin);
            // The duplicate login comes back as status 500 with the exception serialized in the
            // body, so its message can be read from ExceptionMessage.
            Assert.Equal(HttpStatusCode.InternalServerError, taken.Item1);
            Assert.Contains("already exists", (string)JObject.Parse(taken.Item2)["ExceptionMessage"]);

            int annId = (int)ann["UserID"];
            // The update body wraps the user and a separate filter object. The filter's TrapTypes
            // are read back below from the user's Filter property.
            var update = new JObject
            {
                ["user"] = new JObject { ["UserID"] = annId, ["Login"] = first, ["FirstName"] = "Anne", ["LastName"] = "Smith", ["Phone"] = "555-0101", ["Active"] = true },
                ["filter"] = new JObject { ["TrapTypes"] = new JArray(1, 2) }
            };
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/users", update, admin).Item1);
            // Users are read back by login name, while DELETE below addresses them by numeric
            // UserID.
            JObject readBack = JObject.Parse(Send("GET", "api/users/" + first, null, admin).Item2);
            Assert.Equal("Anne", (string)readBack["FirstName"]);
            Assert.Equal("555-0101", (string)readBack["Phone"]);
            Assert.Equal(new[] { 1, 2 }, readBack["Filter"]["TrapTypes"].Select(t => (int)t).ToArray());

            // The user changes his own password; a wrong old one changes nothing.
            CookieContainer annSession = SignIn(first, "ann-pw");
            // Each change request carries the old and new password in the query string; a wrong
            // old one gives "false".
            Assert.Equal("false", Send("PUT", "api/users/" + first + "/changePassword?oldPassword=wrong&newPassword=ann-pw2", null, annSession).Item2);
            Assert.Equal("true", Send("PUT", "api/users/" + first + "/changePassword?oldPassword=ann-pw&newPassword=ann-pw2", null, annSession).Item2);
            // Once changed, the old password no longer signs in and the new one does.
            Assert.Equal("false", Send("POST", "api/Authentication/login?loginName=" + first + "&password=ann-pw", null, new CookieContainer()).Item2);
            Assert.Equal("true", Send("POST", "api/Authentication/login?loginName=" + first + "&password=ann-pw2", null, new CookieContainer()).Item2);

            // An admin resets another user's password without knowing the old one.
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/users/" + second + "/resetPassword?password=ben-new", null, admin).Item1);
            Assert.Equal("true", Send("POST", "api/Authentication/login?loginName=" + second + "&password=ben-new", null, new CookieContainer()).Item2);

            Assert.Equal(HttpStatusCode.OK, Send("DELETE", "api/users/" + (int)ben["UserID"], null, admin).Item1);
            // Once the user is deleted, reading it by login gives the JSON literal null with
            // status OK, not an error status.
            Assert.Equal("null", Send("GET", "api/users/" + second, null, admin).Item2);
            Assert.Equal("false", Send("POST", "api/Authentication/login?loginName=" + second + "&password=ben-new", null, new CookieContainer()).Item2);
        }

        [Fact]
        public void J03_PermissionGroupsGetPermissionsAndMembers()
        {
            CookieContainer admin = SignIn("admin", "admin");
            string techsName = Unique("Techs");
            // GrpID 0 asks the server to create a group. The answer carries the ID it assigned,
            // which must not be 0.
            JObject techs = JObject.Parse(Send("PUT", "api/groups", new JObject { ["GrpID"] = 0, ["Name"] = techsName, ["Description"] = "Technicians" }, admin).Item2);
            JObject guests = JObject.Parse(Send("PUT", "api/groups", new JObject { ["GrpID"] = 0, ["Name"] = Unique("Guests"), ["Description"] = "Guests" }, admin).Item2);
            int techsId = (int)techs["GrpID"];
            int guestsId = (int)guests["GrpID"];
            Assert.NotEqual(0, techsId);

            var names = Items(Send("GET", "api/groups", null, admin).Item2).Select(g => (string)g["Name"]).ToList();
            Assert.Contains(techsName, names);
            Assert.Contains((string)guests["Name"], names);

            string renamed = Unique("Guests2");
            // PUT with an existing GrpID updates that group instead of creating one, so the name
            // and description change in place.
            Send("PUT", "api/groups", new JObject { ["GrpID"] = guestsId, ["Name"] = renamed, ["Description"] = "Visitors" }, admin);
            JObject guestsBack = JObject.Parse(Send("GET", "api/groups/" + guestsId, null, admin).Item2);
            Assert.Equal(renamed, (string)guestsBack["Name"]);
            Assert.Equal("Visitors", (string)guestsBack["Description"]);

            // Permission IDs are looked up by name in group 1's tree rather than written into the
            // test.
            int viewId = PermissionId(admin, "Locations.View");
            int editId = PermissionId(admin, "Locations.Edit");
            // PUT on groupPermissions adds the listed TreeIDs; the /remove form below takes away
            // only those listed.
            Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/groupPermissions/" + techsId, new JArray(new JObject { ["TreeID"] = viewId }, new JObject { ["TreeID"] = editId }), admin).Item1);
            // GroupPermissionNames sorts the names, so "Locations.Edit" comes before
            // "Locations.View" whatever order the server uses.
            Assert.Equal(new[] { "Locations.Edit", "Locations.View" }, GroupPermissionNames(admin, techsId));
            Send("PUT", "api/groupPermissions/" + techsId + "/remove", new JArray(new JObject { ["TreeID"] = editId }), admin);
            Assert.Equal(new[] { "Locations.View" }, GroupPermissionNames(admin, techsId));

            // A member of the group may do what the group may do.
            string login = Unique("tech");
            int userId = (int)AddUser(admin, login, "Tom", "Tech", "tech-pw", null)["UserID"];
            // Membership is changed through query parameters on the group's addUser and removeUser
            // actions.
            Send("PUT", "api/groups/" + techsId + "/addUser?userId=" + userId, null, admin);
            Assert.Contains(login, JObject.Parse(Send("GET", "api/groups/" + techsId, null, admin).Item2)["Members"].Select(m => (string)m["Login"]));
            // The new member's own session is asked for its permissions, and the whole JSON text
            // is compared, so exactly one action is expected.
            Assert.Equal("[\"Locations.View\"]", Send("GET", "api/Authentication/permissions", null, SignIn(login, "tech-pw")).Item2);
            Send("PUT", "api/groups/" + techsId + "/removeUser?userId=" + userId, null, admin);
            // After removeUser the user reads back in the ReadOnly group.
            Assert.Equal("ReadOnly", (string)JObject.Parse(Send("GET", "api/users/" + login, null, admin).Item2)["PermGroup"]["Name"]);

            // Reading a deleted group fails with status 500 and a "does not exist" message rather
            // than answering null.
            Assert.Equal(HttpStatusCode.OK, Send("DELETE", "api/groups/" + guestsId, null, admin).Item1);
            var missing = Send("GET", "api/groups/" + guestsId, null, admin);
            Assert.Equal(HttpStatusCode.InternalServerError, missing.Item1);
            Assert.Contains("does not exist", (string)JObject.Parse(missing.Item2)["ExceptionMessage"]);
        }

        [Fact]
        public void J04_ServerSettingsAreReadAndTheWanNameAndCultureAreSet()
        {
            CookieContainer admin = SignIn("admin", "admin");
            // The WAN name read here is put back in the finally block.
            JObject configuration = JObject.Parse(Send("GET", "api/configuration", null, admin).Item2);
            string oldWanName = (string)configuration["ServerWanName"];
            Assert.False(string.IsNullOrEmpty((string)configuration["DbName"]));
            Assert.False(string.IsNullOrEmpty((string)configuration["DbVersion"]));

            // The server time arrives as a JSON string, so its quotes are trimmed before parsing.
            // Duration makes the five-minute bound hold whether the server clock is ahead or
            // behind.
            var serverTime = DateTimeOffset.Parse(Send("GET", "api/configuration/serverlocaltime", null, admin).Item2.Trim('"'));
            Assert.InRange((serverTime - DateTimeOffset.Now).Duration(), TimeSpan.Zero, TimeSpan.FromMinutes(5));
            // The brand endpoint answers without a session.
            Assert.Equal("ObnoLix", (string)JObject.Parse(Send("GET", "api/configuration/brand", null, null).Item2)["BrandName"]);

            // Culture and WAN name are program-wide settings shared with the other tests, so
            // finally puts them back even when an assertion fails.
            try
            {
                // Two different values are set one after the other, so the second read proves a
                // real change and not an earlier test's leftover.
                foreach (string wanName in new[] { "wan-a.example.net", "wan-b.example.net" })
                {
                    Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/wanName", new JObject { ["value"] = wanName }, admin).Item1);
                    Assert.Equal(wanName, (string)JObject.Parse(Send("GET", "api/configuration", null, admin).Item2)["ServerWanName"]);
                }
                // No body: the action fails with a server error.
                Assert.Equal(HttpStatusCode.InternalServerError, Send("PUT", "api/configuration/wanName", null, admin).Item1);

                // The culture code is part of the path; reading it back gives a JSON string,
                // quotes included.
                Assert.Equal(HttpStatusCode.OK, Send("PUT", "api/configuration/culture/fr", null, admin).Item1);
                Assert.Equal("\"fr\"", Send("GET", "api/configuration/culture", null, admin).Item2);
                // The public default-language endpoint follows the culture just set.
                Assert.Equal("\"fr\"", Send("GET", "api/translations/defaultLanguage", null, null).Item2);
            }
            finally
            {
                Send("PUT", "api/configuration/culture/en", null, admin);
                // With no earlier WAN name there is nothing to restore, so the last value set
                // above stays.
                if (oldWanName != null)
                    Send("PUT", "api/configuration/wanName", new JObject { ["value"] = oldWanName }, admin);
            }
            // Checked after the finally block, so this confirms the restore itself.
            Assert.Equal("\"en\"", Send("GET", "api/configuration/culture", null, admin).Item2);
        }

        [Fact]
        public void J30_TheActivityLogListsCountsAndDeletesTheRecordsOfOtherJobs()
        {
            CookieContainer admin = SignIn("admin", "admin");
            string first = Unique("loga");
            string second = Unique("logb");
            AddUser(admin, first, "Log", "A", "pw-a", null);
            AddUser(admin, second, "Log", "B", "pw-b", null);

            // The count is read before any deletion, so it includes the two additions just logged.
            int count = int.Parse(Send("GET", "api/log/count", null, admin).Item2);
            // The test relies on the two "was added" records being among the 50 returned for
            // startId 0; First throws if either is missing.
            JObject page = JObject.Parse(Send("GET", "api/log?startId=0&count=50", null, admin).Item2);
            JToken firstLog = page["Logs"].First(l => (string)l["Message"] == "User " + first + " was added.");
            JToken secondLog = page["Logs"].First(l => (string)l["Message"] == "User " + second + " was added.");
            // A record's User may be a $ref to an object written earlier in the page, so it is
            // resolved against the whole page.
            Assert.Equal("admin", (string)Deref(page, firstLog["User"])["Login"]);
            // The user object in the log must carry no Password value.
            Assert.Null(Deref(page, firstLog["User"])["Password"]);
            Assert.True(count >= 2);

            // The page below a record holds older records only.
            int secondId = (int)secondLog["LogID"];
            // Asking from the second record's ID returns records with smaller IDs, which includes
            // the first record added just before it.
            var older = JObject.Parse(Send("GET", "api/log?startId=" + secondId + "&count=50", null, admin).Item2)["Logs"].Select(l => (int)l["LogID"]).ToList();
            Assert.Contains((int)firstLog["LogID"], older);
            Assert.All(older, id => Assert.True(id < secondId));

            // Records are deleted by a JSON array of objects that carry only their Id.
            Assert.Equal(HttpStatusCode.OK, Send("DELETE", "api/log/records", new JArray(new JObject { ["Id"] = (int)firstLog["LogID"] }, new JObject { ["Id"] = secondId }), admin).Item1);
            var left = JObject.Parse(Send("GET", "api/log?startId=0&count=50", null, admin).Item2)["Logs"].Select(l => (int)l["LogID"]).ToList();
            Assert.DoesNotContain(secondId, left);
            Assert.DoesNotContain((int)firstLog["LogID"], left);

            // A start id that is not a number does not reach the action.
            Assert.Equal(HttpStatusCode.BadRequest, Send("GET", "api/log?startId=first&count=50", null, admin).Item1);
        }

        [Fact]
        public void J33_TheChangeFeedReturnsTheChangesOfTheMonitoredObjectsSinceTheRequestTime()
        {
            CookieContainer admin = SignIn("admin", "admin");
            // Server time is used so that the request time matches the server's clock. The
            // DateTime property drops the offset, one second is taken off, and the time is
            // formatted with milliseconds: 10:00:05.250 becomes 10:00:04.250.
            string serverTime = Send("GET", "api/configuration/serverlocaltime", null, admin).Item2.Trim('"');
            string since = DateTimeOffset.Parse(serverTime).DateTime.AddSeconds(-1).ToString("yyyy-MM-ddTHH:mm:ss.fff");

            // Both objects are created after the request time, so both must show up in the feed.
            int userId = (int)AddUser(admin, Unique("feed"), "Feed", "User", "pw", null)["UserID"];
            int groupId = (int)JObject.Parse(Send("PUT", "api/groups", new JObject { ["GrpID"] = 0, ["Name"] = Unique("FeedGroup") }, admin).Item2)["GrpID"];

            // Users are monitored with EntityID 0, yet the new user's change is expected back. The
            // group is monitored by its own ID.
            var monitored = new JArray(new JObject { ["EntityType"] = "User", ["EntityID"] = 0 }, new JObject { ["EntityType"] = "PermGroup", ["EntityID"] = groupId });
            var changes = JArray.Parse(Send("POST", "api/changes?requestTime=" + since, monitored, admin).Item2);
            JToken userChange = changes.Single(c => (string)c["EntityType"] == "User" && (int)c["EntityID"] == userId);
            // The test expects Status 0 for the user just added.
            Assert.Equal(0, (int)userChange["Status"]);
            // RelatedObject may be a $ref into the changes array, so it is resolved against the
            // whole answer, and the user it gives must have no Password.
            Assert.Equal(userId, (int)Deref(changes, userChange["RelatedObject"])["UserID"]);
            Assert.Null(Deref(changes, userChange["RelatedObject"])["Password"]);
            Assert.Contains(changes, c => (string)c["EntityType"] == "PermGroup" && (int)c["EntityID"] == groupId);

            // Objects of other types see none of these; a later request time sees none at all.
            var others = JArray.Parse(Send("POST", "api/changes?requestTime=" + since, new JArray(new JObject { ["EntityType"] = "Location", ["EntityID"] = groupId }), admin).Item2);
            Assert.DoesNotContain(others, c => (string)c["EntityType"] == "User" || (string)c["EntityType"] == "PermGroup");
            // A request time one day ahead of local time must return an empty list; this format
            // has no milliseconds.
            var later = JArray.Parse(Send("POST", "api/changes?requestTime=" + DateTime.Now.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ss"), monitored, admin).Item2);
            Assert.Empty(later);

            // Without a body the action fails with a server error.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", "api/changes?requestTime=" + since, null, admin).Item1);
        }

        [Fact]
        public void J34_TranslationFilesAreServedPerLanguageWithEnglishInPlaceOfAMissingOne()
        {
            // Translation files are served without a session; each key maps to an object holding
            // its text under "value".
            JObject captions = JObject.Parse(Send("GET", "api/translations/captions/en", null, null).Item2);
            Assert.Equal("Assigned to", (string)captions["ASSIGNEDTO"]["value"]);
            JObject alarms = JObject.Parse(Send("GET", "api/translations/alarms/en", null, null).Item2);
            Assert.NotEmpty(alarms.Properties());
            // The remaining files only need to be non-empty in English.
            foreach (string file in new[] { "exceptions", "messages", "properties" })
                Assert.NotEmpty(JObject.Parse(Send("GET", "api/translations/" + file + "/en", null, null).Item2).Properties());

            // No German file: the English one is sent.
            Assert.Equal(captions.ToString(), JObject.Parse(Send("GET", "api/translations/captions/de", null, null).Item2).ToString());
        }

        [Fact]
        public void J35_ImagesAreListedAndServedAndTheHelpLinkFallsBackToTheDefaultPage()
        {
            // Without a session the file list is refused with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/files", null, null).Item1);
            CookieContainer admin = SignIn("admin", "admin");
            var files = JArray.Parse(Send("GET", "api/files", null, admin).Item2).Select(f => (string)f["FileName"]).ToList();
            Assert.Contains("logo.png", files);

            // The shared program's own Send is used here because it also returns the response
            // headers as Item3, which the local Send drops. The file name and extension are
            // separate path segments.
            var logo = m_program.Send("GET", m_program.Https("files/logo/png"));
            Assert.Equal(HttpStatusCode.OK, logo.Item1);
            Assert.NotEmpty(logo.Item2);
            Assert.Equal("image/png", logo.Item3["Content-Type"]);
            // A random name makes sure no such image exists, so 404 is the only possible answer.
            Assert.Equal(HttpStatusCode.NotFound, Send("GET", "files/nothing" + Guid.NewGuid().ToString("N") + "/png", null, null).Item1);

            foreach (string lang in new[] { "en", "de" })
            {
                // The help link answer is a JSON string; for "en" and for "de" it points to the
                // same default page.
                string link = (string)JToken.Parse(Send("GET", "Files/help/" + lang, null, admin).Item2);
                Assert.Equal(m_program.Https("Help/index.html"), link);
            }
            // The help page itself is served without a session.
            Assert.Contains("<h1>Help</h1>", Send("GET", "Help/index.html", null, null).Item2);
        }

        [Fact]
        public void J36_TheHomePageLeadsToTheStaticStartPage()
        {
            // The home action's body must point to the static start page, which is then fetched
            // and checked for HTML.
            var home = Send("GET", "Home/Index", null, null);
            Assert.Equal(HttpStatusCode.OK, home.Item1);
            Assert.Contains("static/Index.html", home.Item2);
            var start = Send("GET", "static/Index.html", null, null);
            Assert.Equal(HttpStatusCode.OK, start.Item1);
            Assert.Contains("<html", start.Item2);
        }

        [Fact]
        public void SignedOutCallersAndUsersWhoAreNotAdministratorsAreRefused()
        {
            // Signed-out callers get 401 both on the user list and on the change feed.
            Assert.Equal(HttpStatusCode.Unauthorized, Send("GET", "api/users", null, null).Item1);
            Assert.Equal(HttpStatusCode.Unauthorized, Send("POST", "api/changes?requestTime=2000-01-01T00:00:00", new JArray(), null).Item1);

            CookieContainer admin = SignIn("admin", "admin");
            string login = Unique("plain");
            AddUser(admin, login, "Plain", "User", "plain-pw", null);
            CookieContainer plain = SignIn(login, "plain-pw");

            // A signed-in user without the right permission gets status 500 with a
            // SecurityException, not 401.
            var group = Send("PUT", "api/groups", new JObject { ["GrpID"] = 0, ["Name"] = Unique("NotAllowed") }, plain);
            Assert.Equal(HttpStatusCode.InternalServerError, group.Item1);
            Assert.Equal("System.Security.SecurityException", (string)JObject.Parse(group.Item2)["ExceptionType"]);
            // Changing another user's password is refused the same way, even with that user's
            // correct old password.
            var other = Send("PUT", "api/users/admin/changePassword?oldPassword=admin&newPassword=x", null, plain);
            Assert.Equal("System.Security.SecurityException", (string)JObject.Parse(other.Item2)["ExceptionType"]);

            // The admin user may not be deleted, and a deactivated user's session ends.
            var deleteAdmin = Send("DELETE", "api/users/" + (int)JObject.Parse(Send("GET", "api/users/admin", null, admin).Item2)["UserID"], null, admin);
            Assert.Contains("cannot be deleted", (string)JObject.Parse(deleteAdmin.Item2)["ExceptionMessage"]);
            JObject user = JObject.Parse(Send("GET", "api/users/" + login, null, admin).Item2);
            // The update carries no filter, only Active set to false. The plain user's existing
            // session then reports signed out, and a fresh login is refused.
            Send("PUT", "api/users", new JObject { ["user"] = new JObject { ["UserID"] = user["UserID"], ["Login"] = login, ["FirstName"] = "Plain", ["LastName"] = "User", ["Active"] = false } }, admin);
            Assert.Equal("false", Send("GET", "api/authentication", null, plain).Item2);
            Assert.Equal("false", Send("POST", "api/Authentication/login?loginName=" + login + "&password=plain-pw", null, new CookieContainer()).Item2);
        }

        private static string Unique(string prefix)
        {
            // A GUID's 32 hex digits are cut to 8, so "ann" becomes "ann" plus eight hex digits.
            // That keeps names distinct across tests and runs on the shared program.
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Each call returns a new container, so sessions of different users never share a cookie.
        /// </summary>
        private CookieContainer SignIn(string login, string password)
        {
            var session = new CookieContainer();
            // Login and password go into the query string unescaped, so callers pass only letters,
            // digits and hyphens. The sign-in must answer "true" or the calling test fails here.
            Assert.Equal("true", Send("POST", "api/Authentication/login?loginName=" + login + "&password=" + password, null, session).Item2);
            return session;
        }

        private JObject AddUser(CookieContainer admin, string login, string firstName, string lastName, string password, int? groupId)
        {
            // A null groupId leaves PermGroup out, so the server picks the group, which the tests
            // expect to be ReadOnly.
            var user = new JObject { ["Login"] = login, ["FirstName"] = firstName, ["LastName"] = lastName, ["Active"] = true };
            if (groupId != null)
                user["PermGroup"] = new JObject { ["GrpID"] = groupId.Value };
            var added = Send("POST", "api/users", new JObject { ["user"] = user, ["password"] = password }, admin);
            // Asserting OK here lets callers read UserID and PermGroup from the returned user
            // straight away.
            Assert.Equal(HttpStatusCode.OK, added.Item1);
            return JObject.Parse(added.Item2);
        }

        private int PermissionId(CookieContainer admin, string name)
        {
            // Group 1's permission tree is searched with a recursive JSONPath filter, so a
            // permission nested at any depth is found. First throws if the name is absent. The
            // name is put between single quotes in the path.
            JArray tree = JArray.Parse(Send("GET", "api/groupPermissions/1", null, admin).Item2);
            return tree.SelectTokens("$..[?(@.Name == '" + name + "')].TreeID").Select(t => (int)t).First();
        }

        private string[] GroupPermissionNames(CookieContainer admin, int groupId)
        {
            // The names are sorted so tests can compare against a fixed array regardless of server
            // order.
            return Items(Send("GET", "api/groupPermissions/" + groupId, null, admin).Item2).Select(p => (string)p["Name"]).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// The items of a JSON array answer; an item the serializer already wrote elsewhere in the
        /// answer (as {"$ref": id}) is replaced by the object of that $id.
        /// </summary>
        private static JToken[] Items(string json)
        {
            // The parsed array is kept as the root, so a $ref in one item can resolve to an $id
            // defined in another item.
            JArray items = JArray.Parse(json);
            return items.Select(item => Deref(items, item)).ToArray();
        }

        private static JToken Deref(JToken root, JToken token)
        {
            // An object without "$ref" gives null here and is returned as it is.
            string reference = (string)token["$ref"];
            if (reference == null)
                return token;
            // The search covers the root and all its descendants and takes the first object whose
            // $id matches; First throws if none does.
            return ((JContainer)root).DescendantsAndSelf().OfType<JObject>().First(o => (string)o["$id"] == reference);
        }

        /// <summary>Status code and body of a request with an optional JSON body.</summary>
        private Tuple<HttpStatusCode, string> Send(string method, string path, JToken body, CookieContainer session)
        {
            // The relative path is made into an HTTPS URL. A body is sent as compact UTF-8 JSON,
            // and the JSON content type is passed even when there is no body. Headers in the
            // answer are not passed on.
            var answer = m_program.Send(method, m_program.Https(path), session,
                body == null ? null : Encoding.UTF8.GetBytes(body.ToString(Newtonsoft.Json.Formatting.None)), "application/json");
            return Tuple.Create(answer.Item1, answer.Item2);
        }
    }
}
