using System.Collections.Generic;
using ServerLogic.Utility;

namespace ServerLogic.DashboardService
{
    public partial class ServerParams
    {
        /// <summary>
        /// This server's details for a keep-alive, read from Configuration.xml on every call so a
        /// change shows on the next keep-alive: its version, the name it is reached by from the
        /// WAN, and the contact and location set for its SNMP agent. A missing key gives "".
        /// </summary>
        public static ServerParams GetParams()
        {
            Dictionary<string, string> values = ConfigWrapper.Instance.Read(new string[] { ConfigWrapper.SERVER_VERSION, ConfigWrapper.SERVER_WAN_NAME, ConfigWrapper.SYS_CONTACT, ConfigWrapper.SYS_LOCATION });

            ServerParams serverParams = new ServerParams();
            serverParams.ServerVersion = values[ConfigWrapper.SERVER_VERSION];
            serverParams.ServerWanName = values[ConfigWrapper.SERVER_WAN_NAME];
            serverParams.SysContact = values[ConfigWrapper.SYS_CONTACT];
            serverParams.SysLocation = values[ConfigWrapper.SYS_LOCATION];
            return serverParams;
        }
    }
}
