using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Expected sides of one link of a channel template: the side on the near port and the side
    /// on the far port, in path order.
    /// </summary>
    [DataContract]
    public class ChannelConnection
    {
        [DataMember]
        public Port.Side FromSide { get; set; }

        [DataMember]
        public Port.Side ToSide { get; set; }

        public ChannelConnection(Port.Side fromSide, Port.Side toSide)
        {
            FromSide = fromSide;
            ToSide = toSide;
        }
    }
}
