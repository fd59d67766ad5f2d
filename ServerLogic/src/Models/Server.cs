using System;
using CommonServersLib;

namespace ServerLogic.Models
{
    [Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "Server")]
    public partial class Server : RackEndDevice
    {
        #region Factory Method

        /// <summary>
        /// Create a new Server object.
        /// </summary>
        /// <param name="equipID">Initial value of the EquipID property.</param>
        /// <param name="equipType">Initial value of the EquipType property.</param>
        /// <param name="numOfPorts">Initial value of the NumOfPorts property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="isCompatible">Initial value of the IsCompatible property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        public static Server CreateServer(global::System.Int32 equipID, global::System.Int32 equipType, global::System.Int32 numOfPorts, global::System.Int32 connectorType, global::System.Boolean isCompatible, global::System.Int32 hwType)
        {
            Server server = new Server();
            server.EquipID = equipID;
            server.EquipType = equipType;
            server.NumOfPorts = numOfPorts;
            server.ConnectorType = connectorType;
            server.IsCompatible = isCompatible;
            server.HwType = hwType;
            return server;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// A server has at most 24 ports.
        /// </summary>
        public override int MaxNumOfPorts
        {
            get { return 24; }
        }
        #endregion


        #region Constructors
        public Server()
        {

        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Calculate the number of ports
        /// Add ports to eqipment and database
        /// </summary>
        /// <param name="context"></param>
        public override void AddPorts(WebEntities context)
        {
            // Ports are numbered from 1 to NumOfPorts and copy the server's connector type,
            // compatibility and hardware type. Each one is saved on its own, so a failure leaves
            // the earlier ports stored.
            NumOfPorts = CalculateNumOfPorts();
            for (int i = 1; i <= NumOfPorts; i++)
            {
                ServerPort serverPort = new ServerPort();
                serverPort.PortNum = i;

                serverPort.RackEquipmentReference.Value = this;

                serverPort.ConnectorType = ConnectorType;
                serverPort.IsCompatible = IsCompatible;
                serverPort.HwType = HwType;

                context.AddToPorts(serverPort);
                context.SaveChanges();
            }

        }
        #endregion
    }
}
