using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "G2Port")]
    public class G2Port : CopperPort, IScannedPort
    {
        #region Factory Method

        /// <summary>
        /// Create a new G2Port object.
        /// </summary>
        /// <param name="portId">Initial value of the PortId property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="portNum">Initial value of the PortNum property.</param>
        /// <param name="orientation">Initial value of the Orientation property.</param>
        public static G2Port CreateG2Port(int portId, int hwType, int connectorType, int portNum, int orientation)
        {
            // Only the key and descriptive values are set; other inherited members keep their
            // defaults.
            return new G2Port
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
    }
}
