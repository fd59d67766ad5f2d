/*
 * Represents a work order for a front-side patch between a rack end-device port and a panel port,
 * stored as one PortConnection whose ends are told apart by type. The server-side constructor sets
 * the start date and runs Create, which acts only when the panel port has rack equipment: it
 * rejects some switch-to-smart-panel setups, requires a scanner in online mode, and adopts the end
 * device's front connection if it reaches the panel port. FindToComplete may move the search from
 * a cross-connected smart panel port to its patch cord port. CheckToComplete completes connect
 * orders from the outlet status or a full channel.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib.Translations;
using ServerLogic;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
    [Serializable, EdmEntityType(NamespaceName = "ServerLogic", Name = "WorkOrderFB_EndDevicePanel"), DataContract(IsReference = true)]
    public class WorkOrderFB_EndDevicePanel : WorkOrder
    {
        /// <summary>
        /// Sets only the key, status code and start date, without loading or checking any ports.
        /// </summary>
        public static WorkOrderFB_EndDevicePanel CreateWorkOrderFB_EndDevicePanel(int woID, int status, DateTime startDate)
        {
            return new WorkOrderFB_EndDevicePanel { WoID = woID, Status = status, StartDate = startDate };
        }

        /// <summary>
        /// Returns whichever end is a RackEndDevicePort, testing Port1 before Port2.
        /// </summary>
        public RackEndDevicePort GetEndDevicePort()
        {
            try
            {
                if (PortConnection == null)
                {
                    // The list is discarded; running the query with both ports included loads them
                    // into the context so PortConnection can be read below.
                    PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                }

                if (PortConnection.Port1 is RackEndDevicePort)
                {
                    return PortConnection.Port1 as RackEndDevicePort;
                }
                else if (PortConnection.Port2 is RackEndDevicePort)
                {
                    return (PortConnection.Port2 as RackEndDevicePort);
                }
                else
                {
                    throw new NullReferenceException("DB ERROR");
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including the explicit throw above, surfaces as a
                // NullReferenceException with the message DB ERROR.
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Returns whichever end is a BasePanelPort, Port1 first; CheckToComplete uses it to look
        /// up the channel.
        /// </summary>
        public BasePanelPort GetPanelPort()
        {
            try
            {
                if (PortConnection == null)
                {
                    PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                }

                if (PortConnection.Port1 is BasePanelPort)
                {
                    return PortConnection.Port1 as BasePanelPort;
                }
                else if (PortConnection.Port2 is BasePanelPort)
                {
                    return (PortConnection.Port2 as BasePanelPort);
                }
                else
                {
                    throw new NullReferenceException("DB ERROR");
                }
            }
            catch (Exception ex)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        #region CTOR

        public WorkOrderFB_EndDevicePanel()
            : base()
        {
        }

        /// <summary>
        /// Constructor for the server side only.
        /// </summary>
        /// <param name="isPreloaded">To mark if this creation of WO was created usign a preloading array</param>
        public WorkOrderFB_EndDevicePanel(BasePanelPort panelPort, RackEndDevicePort endDevicePort, bool isConnect, DateTime start, DateTime end,
                                    int createdUser, int assignedUser, string details, WebEntities context, bool isPreloaded = false)
            : base(isConnect, createdUser, assignedUser, details, context, false)
        {
            // The start date comes from the caller and is set before Create, which does not change
            // it.
            StartDate = start;
            Create(panelPort, endDevicePort, isPreloaded);
        }

        /// <summary>
        /// Validates if the REX is connected
        /// </summary>
        public static void ValidateScannerConnection(BasePanelPort panelPort, RackEndDevicePort endDevicePort,
            ref Scanner scanner, bool assignScanner)
        {
            // When CAS is in Local Mode
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                // The channel test runs only when the attachment test returns false, because &&
                // short-circuits; in online mode creation fails unless one of the two returns
                // true. Here assignScanner does not gate the check, unlike the panel-to-outlet
                // order.
                if (!panelPort.GetOrTestAttachedScanner(ref scanner, assignScanner) &&
                    !panelPort.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner))
                {
                    throw new InvalidOperationException(TranslationManager.GetException("WO_EndDevicePort_CannotCreate"));
                }
            }
        }

        /// <summary>
        /// Creates all the workorders and changes needed to create a work order
        /// </summary>
        /// <param name="isPreloaded">To mark if this creation of WO was created usign a preloading array</param>
        private void Create(BasePanelPort panelPort, RackEndDevicePort endDevicePort, bool isPreloaded)
        {
            WebEntities.LoadReference(panelPort.RackEquipmentReference);
            // When the panel port has no rack equipment, none of the steps below run: no scanner,
            // connection or status is set and no exception is raised.
            if (panelPort.RackEquipment != null)
            {
                // Switch Port cannot be patched into a Smart Panel if the  patch has been previously cross
                // connected to another patch cord
                if (endDevicePort is SwitchPort && panelPort is SmartPanelPort)
                {
                    // A switch port going into a smart panel port is rejected when the panel is of
                    // type PP with CrossConnect architecture, and also whenever the architecture
                    // is InterConnect; any other combination carries on.
                    if ( panelPort.GetPanel().PanelType == (int)ScannerPortType.PP 
                        && (ConnectType)panelPort.Architecture == ConnectType.CrossConnect )
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("WO_SwitchPort_CrossConnectPP"));
                    }
                    
                    if( (ConnectType)panelPort.Architecture == ConnectType.InterConnect )
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("PortConnections_InvalidPortAttachment"));
                    }
                }

                // Retrieve REX
                Scanner scanner = null;
                // The lookup result is stored on the order even when null, which is the case
                // whenever the server is not in online mode.
                ValidateScannerConnection(panelPort, endDevicePort, ref scanner, true);
                Scanner = scanner;

                // Create the connections
                PortConnection portConn = endDevicePort.GetPortConnection(Port.Side.Front, isPreloaded);
                // The end device's front-side connection must include the panel port at one of its
                // ends; otherwise creation throws an InvalidOperationException with no message.
                if (portConn.Port1Id != panelPort.PortId && portConn.Port2Id != panelPort.PortId)
                {
                    throw new InvalidOperationException();
                }
                // The stored connection is what GetPanelPort and GetEndDevicePort read afterwards;
                // the status then becomes Current.
                PortConnection = portConn;

                // Update WO  status
                SetStatus(WoStatus.Current);
            }
        }
        #endregion


        public override bool CanBeUpdated(WebEntities context)
        {
            return this.CanUpdatePortToPortWorkOrder();
        }

        /// <summary>
        /// Marks the workorder Cancelled
        /// </summary>
        public override void MakeCancel(WebEntities context, bool cancelMixed = false)
        {
            // The scanner flag is cleared first, then the status becomes Cancelled and any
            // completion date is removed; an update is always recorded.
            StatusInScanner = (int)WoInScanner.NotInScanner;
            SetStatus(WoStatus.Cancelled);
            CompletionDate = null;
            SetChanges(context, ChangeStatus.Update);
        }

        /// <summary>
        /// Encapsulates the behavior for Panel/End Device Workorder navigation
        /// If at intialization
        /// </summary>
        public static void FindToComplete(Port port, bool isConnect, OutletStatus? status, bool discoveryTrigger)
        {
            // The wrapper is disposed when the method leaves, including the early return for a
            // missing patch cord port.
            using (WebEntityWrapper eWrapper = new WebEntityWrapper())
            {
                WebEntities context = eWrapper.Context;

                // Tests for orphan jack  special case
                // When the WO is connecting to an orphan jack, will only operate in the Orphan Jack (on its 
                // else associated Smart Panel Port) if it's a static Smart Panel 
                if (port is SmartPanelPort 
                    && (port as SmartPanelPort).Architecture == (int) ConnectType.CrossConnect
                    && (port as SmartPanelPort).GetSmartPanel().PanelType == (int)ScannerPortType.PP)
                {
                    // For a smart panel port on a PP panel with CrossConnect architecture, the
                    // search moves to the patch cord port connected to it; with no such port the
                    // method returns without searching.
                    port = (port as SmartPanelPort).GetConnectedPatchCordPort();
                    if( port == null )
                    {
                        return;
                    }
                }

                // port is now either the original port or the substituted patch cord port.
                WorkOrder.FindToComplete(port, typeof(WorkOrderFB_EndDevicePanel), isConnect, status, discoveryTrigger);
            }
        }

        public override void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew)
        {
            bool complete = false;
            // Any order whose IsConnect is not true returns without being completed.
            if (IsConnect != true)
            {
                return;
            }

            // Only DeviceAndSwitch completes from the reported status; Outlet, which completes the
            // panel-to-outlet order, does not count here.
            if (status != null && (status == OutletStatus.DeviceAndSwitch))
            {
                complete = true;
            }
            else
            {
                // Otherwise the panel port's channel must be online and in FullChannel; Detected
                // alone is not enough for this order.
                Channel channel = ChannelManager.Instance.GetChannel(GetPanelPort().PortId, true);
                if (channel != null && channel.OnlineChannel
                    && (channel.ChannelState == OutletServerStatus.FullChannel))
                {
                    complete = true;
                }
            }

            if (complete)
            {
                MakeDone(context, isNew);
                // The passed context is saved here, since MakeDone only changes the entity.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Marks the workorder Done, verifying if the connection is made/removed
        /// </summary>
        public override void MakeDone(WebEntities context, bool isNew)
        {
            SetStatus(WoStatus.Done);
            StatusInScanner = (int)WoInScanner.NotInScanner;
            CompletionDate = DateTime.Now;
            // New orders skip the change record; existing ones record an update.
            if (!isNew)
            {
                SetChanges(context, ChangeStatus.Update);
            }
        }
    }
}
