/*
 * Byte-valued connect type whose data-contract names contain a space, such as "Cross Connect".
 */
using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    [DataContract]
    public enum ConnectType : byte
    {
        [EnumMember(Value = "Cross Connect")]
        CrossConnect = 0,
        [EnumMember(Value = "Inter Connect")]
        InterConnect = 1
    }
}
