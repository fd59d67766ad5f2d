using System;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Channel Port class
    /// </summary>
    [DataContract]
    public class ChannelPort
    {
        [DataMember]
        public Port Port { get; set; }

        [DataMember]
        public ErrorCode Error { get; set; }

        [DataMember]
        public Port.BackState ChannelBack { get; set; }

        [DataMember]
        public Port.FrontState ChannelFront { get; set; }

        /// <summary>
        /// Get Port Type
        /// </summary>
        [DataMember]
        public string PortType
        {
            get
            {
                // Name of the concrete port subclass, or empty when Port is null.
                return Port != null ? Port.GetType().Name : string.Empty;
            }
        }

        /// <summary>
        /// Returns Or sets a channel port name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the ChannelPort class
        /// </summary>
        /// <param name="port"></param>
        public ChannelPort(Port port)
        {
            // IsCompatible and PortUse dereference Port without a null check and rely on this.
            if (port == null)
                throw new InvalidOperationException("ChannelPort Port cannot be null");

            Port = port;
            Error = ErrorCode.OK;
            Name = string.Empty;
            // Channel states start as copies of the port's own states and are set independently
            // afterwards.
            ChannelFront = port.Front;
            ChannelBack = port.Back;
        }

        /// <summary>
        /// Returns Port compatibility
        /// </summary>
        public bool IsCompatible
        {
            get
            {
                // A port with PortId 0 counts as compatible whatever its type.
                if (Port.PortId == 0)
                    return true;
                
                if (Port is RackEndDevicePort && (Port as RackEndDevicePort).IsCompatible)
                    return true;
                
                if (Port is DevicePort && (Port as DevicePort).IsCompatible)
                    return true;
                
                // Any other port type with a nonzero id is incompatible.
                return false;
            }
        }

        /// <summary>
        /// Returns Port use
        /// </summary>
        public Boolean? PortUse
        {
            get
            {
                // Null means not applicable: PortId 0, or a port that is not an IScannedPort.
                if (Port.PortId == 0)
                    return null;
                if (Port is IScannedPort == false)
                    return null;
                return (Port as IScannedPort).IsConnected;
            }
        }

        /// <summary>
        /// Gets the Client State info
        /// </summary>
        public System.Data.EntityState CloneState
        {
            // Always Unchanged, whatever the state of the underlying entity.
            get { return System.Data.EntityState.Unchanged; }
        }
    }
}
