using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The test classes that use the started program: one program for all of them, and they run
    /// one after another.
    /// </summary>
    [CollectionDefinition("Started program")]
    public class StartedProgramCollection : ICollectionFixture<StartedProgram>
    {
    }

    /// <summary>
    /// The program started by the README's start script (start.sh) on test ports, stopped by
    /// stop.sh when the tests of the class are done.
    /// </summary>
    public class StartedProgram : IDisposable
    {
        // OBNOLIX_TEST_PORT_OFFSET moves every port, so that several checkouts can test at once.
        private static readonly int Offset = int.Parse(Environment.GetEnvironmentVariable("OBNOLIX_TEST_PORT_OFFSET") ?? "0");
        public static readonly int HttpsPort = 18443 + Offset;
        public static readonly int HttpPort = 18080 + Offset;
        /// <summary>The port of the SMTP sink (stubs/SmtpSink), which keeps the mails in RunFolder/mail.</summary>
        public static readonly int SmtpPort = 2525 + Offset;
        private readonly string m_root;
        private readonly string m_run;

        public StartedProgram()
        {
            ServicePointManager.ServerCertificateValidationCallback = delegate { return true; };
            m_root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(m_root, "start.sh")))
                m_root = Path.GetDirectoryName(m_root.TrimEnd('/'));
            m_run = Path.Combine(Path.GetTempPath(), "obnolix-test-" + Guid.NewGuid().ToString("N"));
            Run("start.sh");
            // The program's classes used by the tests themselves reach the same database.
            Environment.SetEnvironmentVariable("SQLSTANDIN_PGPORT", (55442 + Offset).ToString());
        }

        /// <summary>The run folder of start.sh (OBNOLIX_RUN).</summary>
        public string RunFolder
        {
            get { return m_run; }
        }

        public string Https(string path)
        {
            return "https://127.0.0.1:" + HttpsPort + "/" + path;
        }

        public string Http(string path)
        {
            return "http://127.0.0.1:" + HttpPort + "/" + path;
        }

        /// <summary>
        /// Status code and body of a request, sent with the session cookie and the body (of the
        /// content type, for a SOAP call with its action) when given.
        /// </summary>
        public Tuple<HttpStatusCode, string, WebHeaderCollection> Send(string method, string url, CookieContainer session = null,
            byte[] body = null, string contentType = null, string soapAction = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.CookieContainer = session;
            request.AllowAutoRedirect = false;
            request.Timeout = 180000;
            request.ReadWriteTimeout = 180000;
            if (soapAction != null)
                request.Headers["SOAPAction"] = soapAction;
            if (body != null)
            {
                request.ContentType = contentType;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }
            else if (method != "GET")
                request.ContentLength = 0;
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
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return Tuple.Create(response.StatusCode, reader.ReadToEnd(), response.Headers);
            }
        }

        private void Run(string script)
        {
            var info = new ProcessStartInfo("sh", Path.Combine(m_root, script)) { UseShellExecute = false };
            info.EnvironmentVariables["OBNOLIX_PORT"] = HttpsPort.ToString();
            info.EnvironmentVariables["OBNOLIX_HTTP_PORT"] = HttpPort.ToString();
            info.EnvironmentVariables["OBNOLIX_RUN"] = m_run;
            info.EnvironmentVariables["SQLSTANDIN_PGPORT"] = (55442 + Offset).ToString();
            if (Offset != 0)
            {
                info.EnvironmentVariables["OBNOLIX_LICENSE_PORT"] = (8091 + Offset).ToString();
                info.EnvironmentVariables["OBNOLIX_DASHBOARD_PORT"] = (8092 + Offset).ToString();
                info.EnvironmentVariables["OBNOLIX_SMTP_PORT"] = SmtpPort.ToString();
                info.EnvironmentVariables["OBNOLIX_LDAP_PORT"] = (8389 + Offset).ToString();
            }
            using (Process process = Process.Start(info))
            {
                process.WaitForExit(300000);
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(script + " failed with " + process.ExitCode);
            }
        }

        public void Dispose()
        {
            Run("stop.sh");
        }
    }
}
