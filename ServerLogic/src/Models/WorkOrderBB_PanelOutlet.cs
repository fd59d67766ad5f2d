/*
 * Represents a work order for a patch between a panel port and an outlet port, stored as one
 * PortConnection whose two ends are told apart by type. The server-side constructor runs Create,
 * which loads related entities, rejects unsupported panel setups, looks up a scanner, and adopts
 * the outlet's back-side connection only if it reaches the given panel port. CheckToComplete
 * decides completion for connect orders from the reported outlet status or the panel port's live
 * channel, then calls MakeDone and saves the context. Both done and cancel go through SetStatus
 * and SetChanges from the base class.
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
    [Serializable, EdmEntityType(NamespaceName = "ServerLogic", Name = "WorkOrderBB_PanelOutlet"), DataContract(IsReference = true)]
    public class WorkOrderBB_PanelOutlet : WorkOrder
    {
        /// <summary>
        /// Builds an instance with only its key, status code and start date set; no ports,
        /// connection or scanner are loaded or checked.
        /// </summary>
        public static WorkOrderBB_PanelOutlet CreateWorkOrderBB_PanelOutlet(int woID, int status, DateTime startDate)
        {
            return new WorkOrderBB_PanelOutlet { WoID = woID, Status = status, StartDate = startDate };
        }

        public OutletPort GetOutletPort()
        {
            try
            {
                if (PortConnection == null)
                {
                    // The query result is discarded; running it with both ports included loads the
                    // connection and its two ports into the context, and the checks below rely on
                    // PortConnection being filled in by that load.
                    PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                }

                // Port1 is tested before Port2, so if both ends were outlet ports the Port1 end is
                // returned.
                if (PortConnection.Port1 is OutletPort)
                {
                    return PortConnection.Port1 as OutletPort;
                }
                else if (PortConnection.Port2 is OutletPort)
                {
                    return (PortConnection.Port2 as OutletPort);
                }
                else
                {
                    throw new NullReferenceException("DB ERROR");
                }
            }
            catch (Exception ex)
            {
                // Any failure inside the try, including the explicit throws above or a
                // PortConnection still null after loading, leaves this method as a
                // NullReferenceException with the message DB ERROR.
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Returns whichever end of the connection is a BasePanelPort, preferring Port1;
        /// CheckToComplete uses it for the channel lookup.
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

        public WorkOrderBB_PanelOutlet()
            : base()
        {
        }

        /// <summary>
        /// Constructor for the server side only.
        /// </summary>
        /// <param name="isPreloaded">To mark if this creation of WO was created usign a preloading array</param>
        public WorkOrderBB_PanelOutlet(BasePanelPort panelPort, OutletPort outletPort, bool isConnect, int createdUser, int assignedUser, string details, WebEntities context, bool isPreloaded = false)
            : base(isConnect, createdUser, assignedUser, details, context, false)
        {
            // Create runs after the base constructor, so the shared fields set there are in place
            // before the connection and status are assigned.
            Create(panelPort, outletPort, isPreloaded);
        }

        /// <summary>
        /// Validates if the REX is connected
        /// </summary>
        public static void ValidateScannerConnection(BasePanelPort panelPort, OutletPort outletPort,
            ref Scanner scanner, bool assignScanner)
        {
            // When CAS is in Local Mode
            if (LicensingManager.Instance.IsServerOnlineMode() && assignScanner)
            {
                // Checks if scanner is assigned to outlet port
                panelPort.GetOrTestAttachedScanner(ref scanner, assignScanner);
                // Checks if scanner connected to its chanel
                panelPort.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner);
            }
        }

        /// <summary>
        /// Creates all the workorders and changes needed to create a work order
        /// </summary>
        private void Create(BasePanelPort panelPort, OutletPort outletPort, bool isPreloaded)
        {
            // The rack equipment and location references are loaded before they are read in the
            // check below.
            WebEntities.LoadReference(panelPort.RackEquipmentReference);
            WebEntities.LoadReference(outletPort.LocationReference);
            // A panel port with no rack equipment or an outlet port with no outlet stops creation
            // with a translated message; right after, a panel of type CC whose port architecture
            // is CrossConnect is also rejected.
            if (panelPort.RackEquipment == null || outletPort.GetOutlet() == null)
            {
                throw new InvalidOperationException(TranslationManager.GetException("WO_OutletPort_CannotCreate"));
            }

            // Cross-Connect Central Office Panel port to Outlet, should not be created
            if(panelPort.GetPanel().PanelType == (int)ScannerPortType.CC &&
                (ConnectType)panelPort.Architecture == ConnectType.CrossConnect)
                throw new InvalidOperationException(TranslationManager.GetException("WO_Outlet_CrossConnectCC"));

            // Retrieve REX
            Scanner scanner = null;
            // With assignScanner true, the lookup runs only when the server is in online mode;
            // otherwise scanner stays null and the order is stored with no scanner.
            ValidateScannerConnection(panelPort, outletPort, ref scanner, true);
            Scanner = scanner;

            // Create the connections
            PortConnection portConn = outletPort.GetPortConnection(Port.Side.Back, isPreloaded);
            // The outlet's back-side connection must have the panel port at one of its ends; for
            // example, a connection between ports 10 and 42 is accepted for panel port 42 and
            // rejected with a message-less InvalidOperationException for panel port 43.
            if (portConn.Port1Id != panelPort.PortId && portConn.Port2Id != panelPort.PortId)
            {
                throw new InvalidOperationException();
            }
            PortConnection = portConn;

            // Update WO  status
            StartDate = DateTime.Now;
            // A new order goes straight to Current, with its start date set to the creation time.
            SetStatus(WoStatus.Current);
        }
        #endregion

        public override bool CanBeUpdated(WebEntities context)
        {
            return this.CanUpdatePortToPortWorkOrder();
        }

        /// <summary>
        /// Marks the workorder Done, verifying if the connection is made/removed
        /// </summary>
        public override void MakeDone(WebEntities context, bool isNew)
        {
            SetStatus(WoStatus.Done);
            StatusInScanner = (int)WoInScanner.NotInScanner;
            CompletionDate = DateTime.Now;
            // For an order that is still new, no change record is written; only existing orders
            // record an update.
            if (!isNew)
            {
                SetChanges(context, ChangeStatus.Update);
            }
        }

        /// <summary>
        /// Marks the workorder Cancelled
        /// </summary>
        public override void MakeCancel(WebEntities context, bool cancelMixed = false)
        {
            // Cancelling clears any completion date and always records an update, whether or not
            // the order is new.
            SetStatus(WoStatus.Cancelled);
            CompletionDate = null;
            SetChanges(context, ChangeStatus.Update);
        }

        /// <summary>
        /// Encapsulates the behavior for Panel/Outlet Workorder navigation
        /// If at intialization
        /// </summary>
        public static void FindToComplete(BasePanelPort panelPort, bool isConnect, OutletStatus? status, bool discoveryTrigger)
        {
            WorkOrder.FindToComplete(panelPort, typeof (WorkOrderBB_PanelOutlet), isConnect, status, discoveryTrigger);
        }

        public override void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew)
        {
            bool complete = false;
            // Any order whose IsConnect is not true, such as a disconnect order, returns here
            // without being completed.
            if (IsConnect != true)
            {
                return;
            }

            // Cross Connecting to PatchCord
            if (status != null && (status == OutletStatus.DeviceAndSwitch || status == OutletStatus.Outlet))
            {
                // A reported outlet status of DeviceAndSwitch or Outlet completes the order
                // without consulting the channel.
                complete = true;
            }
            else
            {
                Channel channel = ChannelManager.Instance.GetChannel(GetPanelPort().PortId, true);
                if (channel != null && channel.OnlineChannel)
                {
                    // Only an online channel in FullChannel or Detected state counts as complete;
                    // a missing or offline channel leaves the order as it is.
                    if (channel.ChannelState == OutletServerStatus.FullChannel
                        || channel.ChannelState == OutletServerStatus.Detected)
                    {
                        complete = true;
                    }
                }
            }

            if (complete)
            {
                MakeDone(context, isNew);
                // MakeDone only changes the entity; saving the passed context here is what
                // persists the completed state.
                context.SaveChanges();
            }
        }
    }
}
