// Stand-in for the site licence server of the original installation (SiteLicenseServer, not to be
// had). It hosts the licence service the server's LicenseServiceClient calls, on
// http://127.0.0.1:<port>/SiteLicenseServer/LicenseService.svc, over the binding of the client
// endpoint 'CustomBinding_LicenseService' (ObnoLix/ServiceModel.config). It holds no
// licence: every request is refused (LicenseService.cs); each one is written to the console.
// Usage: mono LicenseServer.exe <port>
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace LicenseServer
{
    /// <summary>
    /// Starts the licence service on 127.0.0.1 and the port given on the command line, and runs
    /// until it is stopped (Ctrl+C or a kill of its process).
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The path of the service below the host, as the server builds it from SiteLicenseIP.
        /// </summary>
        public const string SERVICE_PATH = "/SiteLicenseServer/LicenseService.svc";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("Usage: mono LicenseServer.exe <port>");
                return 2;
            }

            Uri address = new Uri("http://127.0.0.1:" + port + SERVICE_PATH);
            ServiceHost host = new ServiceHost(new LicenseService());
            host.AddServiceEndpoint(typeof(ServerLogic.SiteLicenseService.LicenseService), CreateBinding(), address);
            host.Open();
            Console.WriteLine("Licence server stand-in (refuses every request) listening on " + address);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            host.Close();
            return 0;
        }

        /// <summary>
        /// The binding of the client endpoint 'CustomBinding_LicenseService': binary messages over HTTP.
        /// </summary>
        private static Binding CreateBinding()
        {
            HttpTransportBindingElement transport = new HttpTransportBindingElement();
            transport.MaxReceivedMessageSize = int.MaxValue;
            transport.MaxBufferSize = int.MaxValue;
            return new CustomBinding(new BinaryMessageEncodingBindingElement(), transport);
        }
    }
}
