using System;

namespace ServerLogic.Models
{
    /// <summary>
    /// One pair of port sides to connect or disconnect (body of portConnections/attach and
    /// detach). Start and End are the work order dates when the request makes a work order.
    /// </summary>
    public class PortToAttach
    {
        public int SourcePortId { get; set; }
        public Port.Side SourcePortSide { get; set; }
        public int TargetPortId { get; set; }
        public Port.Side TargetPortSide { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
