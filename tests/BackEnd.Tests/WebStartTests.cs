/*
 * End-to-end checks that run requests against one running back end over HTTPS and plain HTTP
 * through a shared StartedProgram. Send returns a tuple of status code, body text and response
 * headers, and each test asserts on these. Tests needing a signed-in state pass one
 * CookieContainer so the session cookie carries between calls; calls without one act as anonymous
 * callers.
 */
using System.Net;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Started program")]
    public class WebStartTests
    {
        private readonly StartedProgram m_program;

        /// <summary>
        /// xUnit passes in the collection's shared StartedProgram, so every test here talks to the
        /// same running program.
        /// </summary>
        public WebStartTests(StartedProgram program)
        {
            m_program = program;
        }

        [Fact]
        public void TheStartedProgramServesTheApiTheScannerServiceAndTheEntryPage()
        {
            var session = m_program.Send("GET", m_program.Https("api/authentication"));
            Assert.Equal(HttpStatusCode.OK, session.Item1);
            Assert.Equal("false", session.Item2);

            var startPage = m_program.Send("GET", m_program.Https("Home/StartPage"));
            // Found is a 302 redirect; only its Location header is checked, and the redirect is
            // not followed.
            Assert.Equal(HttpStatusCode.Found, startPage.Item1);
            Assert.EndsWith("/static/Index.html", startPage.Item3["Location"]);

            var wsdl = m_program.Send("GET", m_program.Https("ScannerService.asmx?wsdl"));
            Assert.Contains("GetWaitingCommands", wsdl.Item2);

            var translations = m_program.Send("GET", m_program.Https("api/translations/defaultLanguage"));
            // The body is JSON, so a string value arrives wrapped in quotes.
            Assert.Equal("\"en\"", translations.Item2);
        }

        [Fact]
        public void TheAdministratorSignsInSeesPermissionsAndSignsOut()
        {
            var session = new CookieContainer();
            // A wrong password answers "false" and leaves the session signed out, which the next
            // request confirms.
            Assert.Equal("false", m_program.Send("POST", m_program.Https("api/Authentication/login?loginName=admin&password=wrong"), session).Item2);
            Assert.Equal("false", m_program.Send("GET", m_program.Https("api/authentication"), session).Item2);

            Assert.Equal("true", m_program.Send("POST", m_program.Https("api/Authentication/login?loginName=admin&password=admin"), session).Item2);
            Assert.Equal("true", m_program.Send("GET", m_program.Https("api/authentication"), session).Item2);
            var permissions = m_program.Send("GET", m_program.Https("api/Authentication/permissions"), session);
            Assert.Equal(HttpStatusCode.OK, permissions.Item1);
            Assert.Contains("\"Configuration.Edit\"", permissions.Item2);

            // The logout reply is not checked; the next two requests show that the session ended.
            m_program.Send("POST", m_program.Https("api/Authentication/logout"), session);
            Assert.Equal("false", m_program.Send("GET", m_program.Https("api/authentication"), session).Item2);
            Assert.Equal(HttpStatusCode.Unauthorized, m_program.Send("GET", m_program.Https("api/Authentication/permissions"), session).Item1);
        }

        [Fact]
        public void RequireHttpsActionsRefusePlainHttpAndSignedOutCallersAreRefused()
        {
            var brand = m_program.Send("GET", m_program.Https("api/configuration/brand"));
            Assert.Equal(HttpStatusCode.OK, brand.Item1);
            Assert.Contains("\"BrandName\"", brand.Item2);

            // Plain HTTP gets 403 rather than a redirect to HTTPS.
            Assert.Equal(HttpStatusCode.Forbidden, m_program.Send("GET", m_program.Http("api/configuration/brand")).Item1);
            // No cookie container is passed, so this call is anonymous.
            Assert.Equal(HttpStatusCode.Unauthorized, m_program.Send("GET", m_program.Https("api/configuration/culture")).Item1);
        }
    }
}
