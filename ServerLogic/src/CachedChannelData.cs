using System.Collections.Generic;
using System.Linq;

namespace ServerLogic
{
    /// <summary>
    /// Snapshot of a channel that keeps only port and connection IDs. Both lists are filled once,
    /// in the constructor.
    /// </summary>
    public class CachedChannelData
    {
        /// <summary>
        /// IDs of ordered ports
        /// </summary>
        public List<int> OrderedPorts;

        /// <summary>
        /// IDs of connections
        /// </summary>
        public List<int> Connections;

        public CachedChannelData(Models.ChannelData data)
        {
            OrderedPorts = data.OrderedPorts.Select(p => p.PortId).ToList();
            Connections = data.Connections.Select(c => c.Id).ToList();
        }
    }
}
