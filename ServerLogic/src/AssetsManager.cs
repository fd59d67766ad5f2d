using System;
using ServerLogic.Models;

namespace ServerLogic
{
    /// <summary>
    /// Tells which locations and which port connections the server can keep.
    /// </summary>
    public class AssetsManager
    {
        private static AssetsManager m_Instance = new AssetsManager();

        public static AssetsManager Instance
        {
            get { return m_Instance; }
        }

        private AssetsManager() {}

        /// <summary>
        /// A location is supported when its type is a known location type other than Undefined.
        /// </summary>
        public bool IsLocationSupported(Location location)
        {
            return Enum.IsDefined(typeof(LocationType), location.Type) && location.Type != (int)LocationType.Undefined;
        }

        /// <summary>
        /// Two port sides can be joined when they are not the same side of one port and the ports
        /// are not copper (0) on one end and fiber (1) on the other.
        /// </summary>
        public bool IsConnectionSupported(Port sourcePort, Port.Side sourceSide, Port targetPort, Port.Side targetSide)
        {
            if (sourcePort.PortId == targetPort.PortId && sourceSide == targetSide)
                return false;
            return !((sourcePort.HwType == (int)PanelHWType.Copper && targetPort.HwType == (int)PanelHWType.FiberOptics)
                || (sourcePort.HwType == (int)PanelHWType.FiberOptics && targetPort.HwType == (int)PanelHWType.Copper));
        }
    }
}
