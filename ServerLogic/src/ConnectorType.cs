/*
 * Connector kinds sent by data contract: Default as 0, the fiber kinds LC and SC, then copper
 * categories CAT3 through CAT6A.
 */
using System.Runtime.Serialization;
using System.Web;

namespace ServerLogic
{
    [DataContract]
    public enum ConnectorType
    {
        [EnumMember]
        Default = 0,
        [EnumMember]
        LC = 1,
        [EnumMember]
        SC = 2,
        [EnumMember]
        CAT3 = 3,
        [EnumMember]
        CAT5e = 4,
        [EnumMember]
        CAT6 = 5,
        [EnumMember]
        CAT6A = 6
    }
}
