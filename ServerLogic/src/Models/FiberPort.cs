using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="FiberPort")]
    public class FiberPort : SmartPanelPort, IScannedPort
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FiberPort object.
        /// </summary>
        /// <param name="portId">Initial value of the PortId property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="portNum">Initial value of the PortNum property.</param>
        /// <param name="orientation">Initial value of the Orientation property.</param>
        public static FiberPort CreateFiberPort(int portId, int hwType, int connectorType, int portNum, int orientation)
        {
            // HwType set here overrides the 1 assigned by the constructor, because object
            // initializers run after the constructor body.
            return new FiberPort
            {
                PortId = portId,
                HwType = hwType,
                ConnectorType = connectorType,
                PortNum = portNum,
                Orientation = orientation
            }
        ;
        }
        #endregion
        /// <summary>
        /// New fiber ports default HwType to 1 unless a factory or caller assigns another value
        /// afterwards.
        /// </summary>
        public FiberPort()
            : base()
        {
            this.HwType = (int)PanelHWType.FiberOptics;
        }
    }
}
