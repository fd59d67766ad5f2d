/*
 * Data-contract enumeration of trap categories. Members with an EnumMember Value serialize as that
 * spaced text, such as "Patch Cord"; the others serialize under their member names.
 */
using System.Runtime.Serialization;

namespace ServerLogic.Discovery
{
    [DataContract]
    public enum TrapType
    {
        [EnumMember]
        Scanner = 0,
        [EnumMember]
        ScannerPort = 1,
        [EnumMember]
        Outlet = 2,
        [EnumMember(Value = "Patch Cord")]
        PatchCord = 3,
        [EnumMember(Value = "Work Order")]
        WorkOrder = 4,
        [EnumMember(Value = "Panel Port")]
        PanelPort = 5,
        [EnumMember]
        Discovery = 6,
        [EnumMember]
        Licensing = 7,
        [EnumMember]
        General = 8,
        [EnumMember(Value = "Active Directory")]
        ActiveDirectory = 9,
    }
}
