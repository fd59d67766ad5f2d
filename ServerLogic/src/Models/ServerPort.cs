/*
 * Holds one port of a server: its entity properties, lookups by port ID, and front-side attach and
 * detach. Update takes this instance as a carrier of edited values, copies them onto the stored
 * port in a fresh context and saves. Attach and detach go through PortConnectionManager and then
 * complete the data on both ends. Timestamp is an unmapped field reset whenever the object is
 * constructed or deserialized.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib;
using System.Diagnostics;
using CommonServersLib.Translations;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using ServerLogic.Security;

namespace ServerLogic.Models
{
    [Serializable()]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "ServerPort")]
    public partial class ServerPort : RackEndDevicePort
    {
        #region Factory Method

        /// <summary>
        /// Create a new ServerPort object.
        /// </summary>
        /// <param name="portId">Initial value of the PortId property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="portNum">Initial value of the PortNum property.</param>
        /// <param name="orientation">Initial value of the Orientation property.</param>
        /// <param name="isCompatible">Initial value of the IsCompatible property.</param>
        public static ServerPort CreateServerPort(global::System.Int32 portId, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 portNum, global::System.Int32 orientation, global::System.Boolean isCompatible)
        {
            ServerPort serverPort = new ServerPort();
            serverPort.PortId = portId;
            serverPort.HwType = hwType;
            serverPort.ConnectorType = connectorType;
            serverPort.PortNum = portNum;
            serverPort.Orientation = orientation;
            serverPort.IsCompatible = isCompatible;
            return serverPort;
        }
        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public global::System.String MachineName
        {
            get
            {
                return _MachineName;
            }
            set
            {
                ReportPropertyChanging("MachineName");
                // Passing true lets MachineName be null.
                _MachineName = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "MachineName");
                ReportPropertyChanged("MachineName");
            }
        }
        private global::System.String _MachineName;
        #endregion
        #region Public Methods
        /// <summary>
        /// Any failure here, including rack equipment that is missing or is not a Server, surfaces
        /// as a NullReferenceException with the same message.
        /// </summary>
        public Server GetServer()
        {
            try
            {
                // The reference is loaded only when it has not been loaded already.
                if (RackEquipment == null)
                {
                    WebEntities.LoadReference(RackEquipmentReference);
                }
                Server server = RackEquipment as Server;
                if (server == null)
                {
                    throw new NullReferenceException("DB ERROR");
                }
                return server;
            }
            catch (Exception) //EF has bug in reading, cannot read empty entity
            {
                throw new NullReferenceException("DB ERROR");
            }
        }


        /// <summary>
        /// Not a data member, so its value is not carried through data-contract serialization.
        /// </summary>
        private DateTime m_timestamp;

        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }
        #endregion

        #region Constructors
        public ServerPort()
            : base()
        {
            m_timestamp = System.DateTime.Now.ToUniversalTime();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Resets the timestamp to the moment of deserialization, so it never holds the sender's
        /// value.
        /// </summary>
        [System.Runtime.Serialization.OnDeserializedAttribute]
        private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            m_timestamp = System.DateTime.Now.ToUniversalTime();
        }
        #endregion


        #region Data Access
        /// <summary>
        /// Opens a short-lived context that is disposed before the port is returned.
        /// </summary>
        public static ServerPort GetServerPort(int portID)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                return GetServerPort(portID, context);
            }
        }

        /// <summary>
        /// Includes RackEquipment and, for a found port, also calls LoadRelativeScannerPort.
        /// Returns null when no server port has the ID.
        /// </summary>
        public static ServerPort GetServerPort(int portID, WebEntities context)
        {
            ServerPort serverPort = context.Ports.OfType<ServerPort>().Include("RackEquipment").
                 FirstOrDefault(s => s.PortId == portID);
            if (serverPort != null)
            {
                serverPort.LoadRelativeScannerPort();
            }
            return serverPort;
        }
        #endregion

        /// <summary>
        /// Returns the stored copy, not this instance. A changed hardware type is refused while the
        /// front side has an attached port.
        /// </summary>
        public override Port Update()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                ServerPort portData = GetServerPort(PortId, context);
                if (portData == null)
                {
                    throw new ArgumentNullException(
                        String.Format(TranslationManager.GetException("Port_NotExists"),
                                        PortId));
                }
                if (portData.GetAttachedPort(Side.Front, false) != null &&
                     portData.HwType != HwType)
                {
                    throw new InvalidOperationException(
                            String.Format(TranslationManager.GetException("ServerPort_CannotUpdateHwType"),
                            (PanelHWType)(byte)HwType));
                }
                portData.HwType = HwType;
                // A port without hardware always gets the default connector type, whatever
                // connector was supplied.
                if (HwType == (int)PanelHWType.HWNotExist)
                {
                    portData.ConnectorType = (int)ServerLogic.ConnectorType.Default;
                }
                else
                {
                    portData.ConnectorType = ConnectorType;
                }
                portData.CableColor = CableColor;
                portData.CableLength = CableLength;
                portData.CableType = CableType;
                // The copied values are applied to the tracked "Ports" entity and flagged before
                // the first save.
                context.ApplyCurrentValues("Ports", portData);
                ChangeMonitor.Instance.SetChange(context, portData, ChangeStatus.Update);
                context.SaveChanges();

                // A change in compatibility is handled after the first save. The outlet status is
                // set through ChannelManager and saved a second time.
                if (portData.IsCompatible != IsCompatible)
                {
                    portData.IsCompatible = IsCompatible;
                    ChannelManager.Instance.SetOutletServerStatus(true, portData, false);
                    context.SaveChanges();
                }

                LogManager.AddLog(Category.User, LogCategory.ServerPort,
                        String.Format(TranslationManager.GetLog("Log_ServerPortUpdated"),
                        PortNum), UserManager.GetCurrentUser(context), TraceEventType.Information);
                //update the front port
                portData.RefreshState(context, false);

                return portData;
            }
        }

        /// <summary>
        /// Both the server port's front side and the given side of the panel port must be free, and
        /// the hardware types must match. The panel port is expected to be a BasePanelPort.
        /// </summary>
        public override PortConnection AttachFrontPort(Port panelPort, Side panelPortSide,
            WebEntities context, bool isWo, bool isPreloaded = false)
        {
            if (GetPortConnection(Side.Front, isPreloaded) != null)
            {
                throw new ArgumentNullException(
                    String.Format(TranslationManager.GetException("Port_AttachedAlready"),
                                    panelPort.PortId));
            }
            if (panelPort.GetPortConnection(panelPortSide, isPreloaded) != null)
            {
                throw new ArgumentNullException(
                    String.Format(TranslationManager.GetException("Port_AttachedAlready"),
                                    PortId));
            }
            if (HwType != (panelPort as BasePanelPort).GetPanel().HwType)
            {
                throw new InvalidOperationException(
                    TranslationManager.GetException("ServerPort_CannotAttach"));
            }

            PortConnection connection = PortConnectionManager.AttachPorts(this, Side.Front,
                panelPort, panelPortSide, isWo, false);
            // For a work-order attach, the data on both ends is completed only when the panel side
            // is Front.
            if (!isWo || panelPortSide == Side.Front)
            {
                CompleteDataOnAttachFront(panelPort, panelPortSide, context, isPreloaded);
            }
            return connection;
        }

        /// <summary>
        /// Returns null when the front side has no connection.
        /// </summary>
        public override PortConnection DetachFrontPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            PortConnection connection = GetPortConnection(Side.Front, isPreloaded);
            if (connection == null)
            {
                return null;
            }

            // Picks whichever end of the connection is not this port.
            Port attachedPort = connection.Port1.PortId == PortId ? connection.Port2 : connection.Port1;

            // A work-order detach actually runs only for a cross-connect panel port. Otherwise the
            // connection is returned without being detached.
            if (!isWo ||
                (attachedPort is BasePanelPort && (attachedPort as BasePanelPort).Architecture == (int)ConnectType.CrossConnect))
            {
                // The other end's side is read from the same position in the connection record as
                // the port found above.
                Side attachedPortSide = (Side)(connection.Port1.PortId == PortId
                    ? connection.Port2Side
                    : connection.Port1Side);
                PortConnectionManager.DetachPorts(connection, context, isWo);
                CompleteDataOnDetachFront(attachedPort, attachedPortSide, isWo, context, isPreloaded);
            }
            return connection;
        }
    }
}
