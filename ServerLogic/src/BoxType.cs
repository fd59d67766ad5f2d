/*
 * Byte-valued box kinds, standard or cassette, for each connector family (copper, LC, SC, MPO,
 * mixed), with Undefined as 8; all are data-contract members.
 */
using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    [DataContract]
    public enum BoxType : byte
    {
        [EnumMember]
        Standard_Copper = 0,
        [EnumMember]
        Cassette_SC = 1,
        [EnumMember]
        Cassette_LC = 2,
        [EnumMember]
        Cassette_MPO = 3,
        [EnumMember]
        Cassette_Mixed = 4,
        [EnumMember]
        Standard_LC = 5,
        [EnumMember]
        Standard_SC = 6,
        [EnumMember]
        Standard_MPO = 7,
        [EnumMember]
        Undefined = 8
    }
}
