using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    [DataContract]
    public enum PanelVersion : byte
    {
        [EnumMember]
        G1Smart = 0,
        [EnumMember]
        G2Smart = 1,
        /// <summary>
        /// Implicit values follow: G2Contact 2, G1Passive 3, G3Contact 4, G3Passive 5, Undefined 6.
        /// </summary>
        [EnumMember]
        G2Contact,
        [EnumMember]
        G1Passive,
        [EnumMember]
        G3Contact,
        [EnumMember]
        G3Passive,
        [EnumMember]
        Undefined,
        /// <summary>
        /// Passive panel that takes cassettes (12 in the 4U size, else 4).
        /// </summary>
        [EnumMember]
        ArrayRevolution = 7,
        /// <summary>
        /// Contact panel that takes up to 4 MPO cassettes.
        /// </summary>
        [EnumMember]
        LIUMPO = 8
    }
}
