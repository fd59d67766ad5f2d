using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
    /// <summary>
    /// A computed channel: its ports in path order (dummy ports fill the slots the user never
    /// recorded), the expected connection sides between them and the resulting state. It is the
    /// channel Web API response and one row of the channels report.
    /// </summary>
    [DataContract]
    public class Channel
    {
        [DataMember]
        public List<ChannelPort> Ports { get; set; }

        [DataMember]
        public List<ChannelConnection> Connections { get; set; }

        /// <summary>
        /// A field, not a property, because the state handlers pass it by ref. It starts Unused,
        /// like ChannelData.ServerStatus.
        /// </summary>
        [DataMember]
        public OutletServerStatus ChannelState = OutletServerStatus.Unused;

        /// <summary>
        /// True when at least one smart port of the channel reported a scanner status, so the
        /// state is confirmed by a scanner and not only taken from the recorded connections.
        /// </summary>
        [DataMember]
        public bool OnlineChannel { get; set; }

        /// <summary>
        /// Hardware id of the scanner of the first real panel port; set for the channels report.
        /// </summary>
        [DataMember]
        public string ScannerId { get; set; }

        /// <summary>
        /// Report value: translated name of ChannelState.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Report value: translated hardware type of the channel's first port.
        /// </summary>
        public string HwType { get; set; }

        /// <summary>
        /// Report value: name of the first recorded rack end device (switch or server) of the
        /// channel.
        /// </summary>
        public string RackEndDevice { get; set; }

        public Channel()
        {
            Ports = new List<ChannelPort>();
            Connections = new List<ChannelConnection>();
        }

        /// <summary>
        /// Fills the report values from the calculated state and ports. The ports' parents must
        /// still be loadable, so it is called while their context is open.
        /// </summary>
        public void InitReportValues()
        {
            Status = Helper.GetEnumValueName(ChannelState);

            // Dummy ports take the hardware type of the first real port, so any port will do.
            ChannelPort first = Ports.FirstOrDefault();
            HwType = first != null ? Helper.GetEnumValueName((PanelHWType)(byte)first.Port.HwType) : TranslationManager.GetCaption("NA");

            RackEndDevicePort device = Ports.Select(p => p.Port).OfType<RackEndDevicePort>().FirstOrDefault(p => p.PortId != WebEntities.DefaultEntityId);
            RackEndDevice = device != null ? device.ParentName : TranslationManager.GetCaption("NA");
        }
    }
}
