/*
 * Outlet status for data contracts, from Unused as -1 through Unstable as 4, with Undefined fixed
 * at 255; FullChannel is named "Full Channel".
 */
using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    [DataContract]
    public enum OutletServerStatus
    {
        [EnumMember]
        Unused = -1,
        [EnumMember]
        Undetected,
        [EnumMember]
        Detected,
        [EnumMember]
        Partial,
        [EnumMember(Value = "Full Channel")]
        FullChannel,
        [EnumMember]
        Unstable,
        [EnumMember]
        Undefined = 255
    }
}
