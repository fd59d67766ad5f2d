/*
 * Port kinds valued 1 to 4, each given a spaced EnumMember name, with DefaultPort named just
 * "Port".
 */
using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    public enum EquipPortType
    {
        [EnumMember(Value = "Scanner port")] ScannerPort = 1,
        [EnumMember(Value = "Panel port")] PanelPort = 2,
        [EnumMember(Value = "Switch port")] SwitchPort = 3,
        [EnumMember(Value = "Port")] DefaultPort = 4
    }
}
