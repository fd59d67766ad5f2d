using System.Runtime.Serialization;
using System.Web;

namespace ServerLogic
{
	/// <summary>
	/// Default is serialized as "None"; TypeA and TypeB take implicit values 1 and 2.
	/// </summary>
	[DataContract]
    public enum PoeMode : byte
    {
        /// <summary>
        /// Unspecified = None
        /// </summary>
        [EnumMember(Value = "None")]
        Default = 0,

        /// <summary>
        /// 10BASE-T/100BASE-TX/1000BASE-TX - PSE_PAIRS='Signal'
        /// </summary>
        [EnumMember]
        TypeA,

        /// <summary>
        /// 1000BASE-T only - PSE_PAIRS='Spare'
        /// </summary>
        [EnumMember]
        TypeB
    };
}
