/*
 * Rack equipment kinds numbered from 1. All but InvalidType, valued 9, are data-contract members,
 * so InvalidType has no name in the serialized contract.
 */
using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    [DataContract]
    public enum EquipmentType
    {
        [EnumMember]
        Scanner = 1,
        [EnumMember]
        SmartPanel = 2,
        [EnumMember]
        Switch = 3,
        [EnumMember]
        WireMng = 4,
        [EnumMember]
        Spacer = 5,
        [EnumMember]
        Server = 6,
        [EnumMember]
        PassivePanel = 7,
        [EnumMember]
        ContactPanel = 8,
        InvalidType = 9
    }
}
