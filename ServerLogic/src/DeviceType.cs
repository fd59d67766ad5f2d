/*
 * End-device kinds for data contracts; Other is 0, and VoIPPhone is sent under the name "VoIP
 * Phone".
 */
using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    [DataContract]
    public enum DeviceType
    {
        [EnumMember]
        Other = 0,
        [EnumMember]
        PC = 1,
        [EnumMember]
        Laptop = 2,
        [EnumMember]
        Printer = 3,
        [EnumMember(Value = "VoIP Phone")]
        VoIPPhone = 4
    }
}
