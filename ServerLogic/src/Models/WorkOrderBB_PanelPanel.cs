/*
 * Represents a work order for a back-side patch between two panel ports, held as one
 * PortConnection whose Port1 and Port2 are read as the first and second panel ports. The
 * server-side constructor runs Create, which loads both ports' rack equipment, searches for a
 * scanner across both ports in a fixed order of preference, and adopts the second port's back-side
 * connection only if it reaches the first port. CheckToComplete decides completion for connect
 * orders from the outlet status or the first port's channel, then calls MakeDone and saves. Done
 * and cancel update status through the base class.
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
    [Serializable, EdmEntityType(NamespaceName = "ServerLogic", Name = "WorkOrderBB_PanelPanel"), DataContract(IsReference = true)]
    public class WorkOrderBB_PanelPanel : WorkOrder
    {
        /// <summary>
        /// Sets only the key, status code and start date, without loading or checking any ports.
        /// </summary>
        public static WorkOrderBB_PanelPanel CreateWorkOrderBB_PanelPanel(int woID, int status, DateTime startDate)
        {
            return new WorkOrderBB_PanelPanel { WoID = woID, Status = status, StartDate = startDate };
        }

        /// <summary>
        /// Reads Port1 only, with no fallback to Port2, so a connection whose Port1 is not a panel
        /// port throws even when Port2 is one.
        /// </summary>
        public BasePanelPort GetPanelPort1()
        {
            try
            {
                if (PortConnection == null)
                {
                    // The list is discarded; running the query with both ports included loads them
                    // into the context so PortConnection can be read below.
                    PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                }

                if (PortConnection.Port1 is BasePanelPort)
                {
                    return PortConnection.Port1 as BasePanelPort;
                }
                else
                {
                    throw new NullReferenceException("DB ERROR");
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including a PortConnection still null after
                // loading, surfaces as a NullReferenceException with the message DB ERROR.
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Counterpart of GetPanelPort1 that reads Port2 only and throws the same way when Port2 is
        /// not a panel port.
        /// </summary>
        public BasePanelPort GetPanelPort2()
        {
            try
            {
                if (PortConnection == null)
                {
                    PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                }

                if (PortConnection.Port2 is BasePanelPort)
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

        public WorkOrderBB_PanelPanel()
            : base()
        {
        }

        /// <summary>
        /// Constructor for the server side only.
        /// </summary>
        /// <param name="panelPort1">First Panel</param>
        /// <param name="panelPort2">Second Panel</param>
        /// <param name="isPreloaded">To mark if this creation of WO was created usign a preloading array</param>
        public WorkOrderBB_PanelPanel(BasePanelPort panelPort1, BasePanelPort panelPort2, bool isConnect, int createdUser, int assignedUser, string details, WebEntities context, bool isPreloaded = false)
            : base(isConnect, createdUser, assignedUser, details, context, false)
        {
            // Create fills in the scanner, connection and status after the base constructor has
            // set the shared fields.
            Create(panelPort1, panelPort2, isPreloaded);
        }


         /// <summary>
        /// Validates if the REX is connected
        /// </summary>
        public static void ValidateScannerConnection(BasePanelPort panelPort1, BasePanelPort panelPort2,
            ref Scanner scanner, bool assignScanner)
        {
            // When CAS is in Local Mode
            if (LicensingManager.Instance.IsServerOnlineMode() && assignScanner)
            {
                // Checks if scanner is assigned to smart panel port
                if (panelPort1 is SmartPanelPort)
                {
                    // Smart panel ports are asked first; both of these two checks run whether or
                    // not the first one already found a scanner, and the null guards begin only
                    // with the fallbacks below.
                    panelPort1.GetOrTestAttachedScanner(ref scanner, assignScanner);
                }
                if (panelPort2 is SmartPanelPort)
                {
                    panelPort2.GetOrTestAttachedScanner(ref scanner, assignScanner);
                }

                // Checks if scanner is assigned to non-smart panel port
                if (scanner == null)
                {
                    // Fallback order once no scanner is set: attached scanner on port 1, then on
                    // port 2, then a scanner reached over port 1's channel, then port 2's; each
                    // step is skipped once scanner is set. For example, if neither port is smart
                    // and only port 2 has an attached scanner, the port 1 attachment test runs,
                    // port 2 then sets scanner, and both channel tests are skipped.
                    panelPort1.GetOrTestAttachedScanner(ref scanner, assignScanner);
                }
                if (scanner == null)
                {
                    panelPort2.GetOrTestAttachedScanner(ref scanner, assignScanner);
                }

                // Checks if any scanner connected;
                if (scanner == null)
                {
                    panelPort1.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner);
                }
                if (scanner == null)
                {
                    panelPort2.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner);
                }
            }
        }


        /// <summary>
        /// Creates all the workorders and changes needed to create a work order
        /// </summary>
        /// <param name="panelPort1">First Panel</param>
        /// <param name="panelPort2">Second Panel</param>
        /// <param name="isPreloaded">To mark if this creation of WO was created usign a preloading array</param>
        private void Create(BasePanelPort panelPort1, BasePanelPort panelPort2, bool isPreloaded = false)
        {
            // Both ports' rack equipment references are loaded before the check that either one is
            // missing.
            WebEntities.LoadReference(panelPort1.RackEquipmentReference);
            WebEntities.LoadReference(panelPort2.RackEquipmentReference);
            if (panelPort1.RackEquipment == null || panelPort2.RackEquipment == null)
            {
                // A missing rack equipment on either port stops creation with a translated
                // message.
                throw new InvalidOperationException(TranslationManager.GetException("WO_PanelPanel_CannotCreate"));
            }

            // Retrieve REX
            Scanner scanner = null;
            // With assignScanner true, the lookup runs only in online mode; in any other mode
            // scanner stays null and the order is stored without one.
            ValidateScannerConnection(panelPort1, panelPort2, ref scanner, true);
            Scanner = scanner;

            // Create the connections
            PortConnection portConn = panelPort2.GetPortConnection(Port.Side.Back, isPreloaded);
            // The connection comes from port 2's back side, so it must name port 1 at one of its
            // ends; otherwise creation throws an InvalidOperationException with no message.
            if (portConn.Port1Id != panelPort1.PortId && portConn.Port2Id != panelPort1.PortId)
            {
                throw new InvalidOperationException();
            }
            // From here GetPanelPort1 and GetPanelPort2 read the stored connection, so this
            // order's first port is whichever port the connection holds as Port1, which need not
            // be the panelPort1 argument.
            PortConnection = portConn;

            // Update WO  status
            StartDate = DateTime.Now;
            // The order becomes Current at creation, with the start date set to the creation time.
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
            // New orders skip the change record; existing ones record an update.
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

            SetStatus(WoStatus.Cancelled);
            CompletionDate = null;
            // Cancelling clears any completion date and always records an update.
            SetChanges(context, ChangeStatus.Update);
        }

        /// <summary>
        /// Encapsulates the behavior for Panel/Panel Workorder navigation
        /// If at intialization
        /// </summary>
        public static void FindToComplete(BasePanelPort panelPort, bool isConnect, OutletStatus? status, bool discoveryTrigger)
        {
            // Hands the search to the shared WorkOrder.FindToComplete, passing this type.
            WorkOrder.FindToComplete( panelPort, typeof (WorkOrderBB_PanelPanel), isConnect, status, discoveryTrigger);
        }

        public override void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew)
        {
            bool complete = false;
            // Only connect orders can complete here; any IsConnect value other than true returns
            // at once.
            if (IsConnect != true)
            {
                return;
            }

            // Cross Connecting to PatchCord
            if (status != null && (status == OutletStatus.DeviceAndSwitch || status == OutletStatus.Outlet))
            {
                // A reported status of DeviceAndSwitch or Outlet completes the order directly.
                complete = true;
            }
            else
            {
                // Only the channel of the connection's Port1 is consulted; Port2's channel does
                // not affect completion, and GetPanelPort1 throws if Port1 is not a panel port.
                Channel channel = ChannelManager.Instance.GetChannel(GetPanelPort1().PortId, true);
                if (channel != null && channel.OnlineChannel)
                {
                    // An online channel in FullChannel or Detected state completes the order; a
                    // null or offline channel does not.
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
                // The passed context is saved here, since MakeDone only changes the entity.
                context.SaveChanges();
            }
        }
    }
}
