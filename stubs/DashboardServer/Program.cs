// Stand-in for the dashboard server of the original installation (DashboardServer.Web, not to be
// had). It hosts the dashboard service the server's DashboardServiceClient calls, on
// http://127.0.0.1:<port>/<virtual path>/DashboardService.svc, over the binding of the client
// endpoint 'CustomBinding_DashboardService' (ObnoLix/ServiceModel.config). What it
// receives is appended to JSON-lines files in the data folder, and the graphs it hands out are read
// from configuration.json there (DashboardService.cs).
// Usage: mono DashboardServer.exe <port> <data folder> [<virtual path>, default DashboardServer]
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;

namespace DashboardServer
{
    /// <summary>
    /// Starts the dashboard service on 127.0.0.1 and the port given on the command line, and runs
    /// until it is stopped (Ctrl+C or a kill of its process).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 2 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("Usage: mono DashboardServer.exe <port> <data folder> [<virtual path>]");
                return 2;
            }
            string folder = Path.GetFullPath(args[1]);
            string virtualPath = args.Length > 2 ? args[2].Trim('/') : "DashboardServer";
            Directory.CreateDirectory(folder);

            Uri address = new Uri("http://127.0.0.1:" + port + "/" + virtualPath + "/DashboardService.svc");
            ServiceHost host = new ServiceHost(new DashboardService(folder));
            host.AddServiceEndpoint(typeof(ServerLogic.DashboardService.DashboardService), CreateBinding(), address);
            host.Open();
            Console.WriteLine("Dashboard server stand-in listening on " + address + ", data in " + folder);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            host.Close();
            return 0;
        }

        /// <summary>
        /// The binding of the client endpoint 'CustomBinding_DashboardService': binary messages over
        /// HTTP; a data update of many graphs may be large.
        /// </summary>
        private static Binding CreateBinding()
        {
            BinaryMessageEncodingBindingElement encoding = new BinaryMessageEncodingBindingElement();
            encoding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            encoding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            HttpTransportBindingElement transport = new HttpTransportBindingElement();
            transport.MaxReceivedMessageSize = int.MaxValue;
            transport.MaxBufferSize = int.MaxValue;
            return new CustomBinding(encoding, transport);
        }
    }
}
