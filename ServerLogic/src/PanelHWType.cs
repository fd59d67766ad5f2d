using System.Web;
using System.Runtime.Serialization;

namespace ServerLogic
{
    [DataContract]
    public enum PanelHWType : byte
    {
        [EnumMember]
        Copper,
        /// <summary>
        /// The wire name is "Fiber Optics", but ToString gives "FiberOptics", which filters store.
        /// </summary>
        [EnumMember(Value = "Fiber Optics")]
        FiberOptics,
        /// <summary>
        /// No hardware on the port; its connector type is then Default.
        /// </summary>
        [EnumMember]
        HWNotExist
    }
}
