using System;

namespace ServerLogic.Models
{
    /// <summary>
    /// One slot of a channel template (ChannelData.GetOrderedTypes): the port class expected there
    /// and, for a panel port, the architecture its panel must have.
    /// </summary>
    public class ChannelPortType
    {
        /// <summary>
        /// Expected port class; a dummy port for the slot is created from it.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Architecture a panel port in this slot must have (compared with
        /// BasePanelPort.Architecture); not checked for other ports.
        /// </summary>
        public ConnectType Architecture { get; set; }

        public ChannelPortType(Type type, ConnectType architecture = ConnectType.CrossConnect)
        {
            Type = type;
            Architecture = architecture;
        }
    }
}
