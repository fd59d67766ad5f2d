using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ServerLogic.Utility
{
    /// <summary>
    /// An IPv4 address of one of this machine's network interfaces, with the MAC address of that
    /// interface written lower-case and dash-separated (00-1a-2b-3c-4d-5e).
    /// </summary>
    public class IPInfo
    {
        public string MacAddress { get; set; }

        public string IPAddress { get; set; }

        /// <summary>
        /// One entry per IPv4 address of every interface that is up and has a 6-byte MAC address.
        /// </summary>
        public static List<IPInfo> GetIPInfo()
        {
            List<IPInfo> result = new List<IPInfo>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
                if (nic.OperationalStatus != OperationalStatus.Up || mac.Length != 6)
                {
                    continue;
                }
                string macAddress = string.Join("-", mac.Select(b => b.ToString("x2")));
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        result.Add(new IPInfo { MacAddress = macAddress, IPAddress = address.Address.ToString() });
                    }
                }
            }
            return result;
        }
    }
}
