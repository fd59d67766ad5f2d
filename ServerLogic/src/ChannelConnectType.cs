/*
 * Data-contract channel connection kind, Network as 0 or DataCenter as 1.
 */
using System.Web;
using System.Runtime.Serialization;
namespace ServerLogic
{
    [DataContract]
    public enum ChannelConnectType
    {
        [EnumMember]
        Network,
        [EnumMember]
        DataCenter
    }
}
