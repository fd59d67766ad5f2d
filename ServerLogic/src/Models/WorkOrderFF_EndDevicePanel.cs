/*
 * Represents a prospective work order for a front-side patch between a rack end-device port and a
 * panel port, which also drives the panel's scanner LEDs through IExecutableWo. Create requires a
 * scanner in online mode, adopts the end device's front connection if it reaches the panel port,
 * and leaves the order Prospective. Execute moves Prospective to Current and Current to PastDue.
 * AddToScanner lights the LED; MakeCancel, MakeDone and MakePastDue switch it off for contact and
 * smart panel ports before changing status. Completion comes from the port state or a full
 * channel, and MakeDone then updates the end device's front data.
 */
using System;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib.Translations;
using ServerLogic;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
    [Serializable, EdmEntityType(NamespaceName = "ServerLogic", Name = "WorkOrderFF_EndDevicePanel"), DataContract(IsReference = true)]
    public class WorkOrderFF_EndDevicePanel : WorkOrder, IExecutableWo
    {
        /// <summary>
        /// Sets only the key, status code and start date, without loading or checking any ports.
        /// </summary>
        public static WorkOrderFF_EndDevicePanel CreateWorkOrderFF_EndDevicePanel(int woID, int status, DateTime startDate)
        {
            return new WorkOrderFF_EndDevicePanel { WoID = woID, Status = status, StartDate = startDate };
        }

        /// <summary>
        /// Returns whichever end is a BasePanelPort, testing Port1 before Port2; nearly every
        /// method below calls it again rather than keeping the result.
        /// </summary>
        public BasePanelPort GetPanelPort()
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
                // Every failure inside the try, including the explicit throw above, surfaces as a
                // NullReferenceException with the message DB ERROR.
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Returns whichever end is a RackEndDevicePort, Port1 first; MakeDone uses it to attach or
        /// detach the front data.
        /// </summary>
        public RackEndDevicePort GetEndDevicePort()
        {
            try
            {
                if (PortConnection == null)
                {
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
                throw new NullReferenceException("DB ERROR");
            }
        }

        #region CTOR

        public WorkOrderFF_EndDevicePanel()
            : base()
        {
        }


        /// <summary>
        /// Constructor for the server side only.
        /// </summary>
        /// <param name="isPreloaded">To mark if this creation of WO was created usign a preloading array</param>
        public WorkOrderFF_EndDevicePanel(BasePanelPort panelPort, RackEndDevicePort endDevicePort, bool isConnect, DateTime start, DateTime end,
                                    int createdUser, int assignedUser, string details, WebEntities context, bool isPreloaded = false)
            : base(isConnect, createdUser, assignedUser, details, context, false)
        {
            // Start and due dates are both taken from the caller before Create runs.
            StartDate = start;
            DueDate = end;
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
                // The channel test runs only when the attachment test returns false; in online
                // mode creation fails with a translated message unless one of them returns true,
                // and outside online mode no test runs.
                if (!panelPort.GetOrTestAttachedScanner(ref scanner, assignScanner)
                   && !panelPort.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner))
                {
                    throw new InvalidOperationException(TranslationManager.GetException("WO_PanelEndDevice_CannotCreate"));
                }
            }
        }

        /// <summary>
        /// Creates all the workorders and changes needed to create a work order
        /// </summary>
        /// <param name="isPreloaded">To mark if this creation of WO was created usign a preloading array</param>
        private void Create(BasePanelPort panelPort, RackEndDevicePort endDevicePort, bool isPreloaded)
        {

            // Retrieve REX
            Scanner scanner = null;
            // Outside online mode no lookup runs and the order is stored with a null scanner.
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
            // Unlike the other panel work orders, this one is left Prospective and no rack
            // equipment check is made; Execute moves it on later.
            PortConnection = portConn;

            // Update WO  status
            SetStatus(WoStatus.Prospective);
        }
        #endregion

        public override bool CanBeUpdated(WebEntities context)
        {
            return this.CanUpdatePortToPortWorkOrder();
        }

        /// <summary>
        /// Marks the prospective/job advisory workorder Cancelled
        /// </summary>
        public override void MakeCancel(WebEntities context, bool cancelMixed = false)
        {
            // Turns Off some Scanner LED before Marking the WO as Done
            if (StatusInScanner == (int)WoInScanner.InScanner
                && CanExecute()
                && LicensingManager.Instance.IsServerOnlineMode())
            {
                // The LED is switched off only when the order is InScanner, its panel port is a
                // contact or smart panel port, and the server is online; contact ports take a
                // second argument of true, smart ports take none.
                if (GetPanelPort() is ContactPanelPort)
                {
                    (GetPanelPort() as ContactPanelPort).SendLedCommand(false, true);
                }
                else if (GetPanelPort() is SmartPanelPort)
                {
                    (GetPanelPort() as SmartPanelPort).SendLedCommand(false);
                }
            }

            // The scanner flag is cleared in every case, even when no LED command was sent.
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
            // Hands the search to the shared WorkOrder.FindToComplete, passing this type, with no
            // patch cord substitution.
            WorkOrder.FindToComplete(port, typeof(WorkOrderFF_EndDevicePanel), isConnect, status, discoveryTrigger);
        }

        public override void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew)
        {
            bool complete = false;

            // Same Port Completition - Moving LED to another scanner
            // if the port is used it will complete and will try to connect/disconnect
            if (CheckPortUse())
            {
                // CheckPortUse is tested first and for both connect and disconnect orders, so a
                // disconnect order completes here once the panel port reports it is not connected.
                complete = true;
            }
            else if (IsConnect == true)
            {
                // For connect orders not settled by the port state, only DeviceAndSwitch completes
                // from the reported status.
                if (status != null && (status == OutletStatus.DeviceAndSwitch))
                {
                    complete = true;
                }
                else
                {
                    // Otherwise the panel port's channel must be online and in FullChannel;
                    // Detected alone is not enough.
                    Channel channel = ChannelManager.Instance.GetChannel(GetPanelPort().PortId, true);
                    if (channel != null && channel.OnlineChannel
                        && (channel.ChannelState == OutletServerStatus.FullChannel))
                    {
                        complete = true;
                    }
                }
            }

            if (complete)
            {
                MakeDone(context, isNew);
                // The passed context is saved here, since MakeDone only changes entities.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// For a connect order, true only when the panel port is an IScannedPort and IsConnected is
        /// true; for a disconnect order, true only when IsConnected is false, so a null IsConnected
        /// never counts. For example, a connect order on a panel port that is not an IScannedPort
        /// always gets false and must complete through the status or the channel.
        /// </summary>
        private bool CheckPortUse()
        {
            if (IsConnect == true)
            {
                if ((GetPanelPort() as IScannedPort) == null)
                {
                    return false;
                }
                else if ((GetPanelPort() as IScannedPort) != null && GetPanelPort().IsConnected != true)
                {
                   return false;
                }
                return true;
            }
            else
            {
                if (GetPanelPort().IsConnected == false)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the workorder Done, verifying if the connection is made/removed
        /// </summary>
        public override void MakeDone(WebEntities context, bool isNew)
        {
            // Turns off some Scanner LED before Marking the WO as Done
            if (CanExecute()
                && LicensingManager.Instance.IsServerOnlineMode())
            {
                // Force load Port's PanelReference for the ChannelCode
                if (GetPanelPort().RackEquipmentReference.EntityKey != null)
                {
                    // The reference is loaded only when it carries an entity key; unlike
                    // MakeCancel, this path sends the LED-off command without requiring the order
                    // to be InScanner.
                    WebEntities.LoadReference(GetPanelPort().RackEquipmentReference);
                }
                // Contact panel ports get the LED-off command with a second argument of true,
                // smart panel ports without it.
                if (GetPanelPort() is ContactPanelPort)
                {
                    (GetPanelPort() as ContactPanelPort).SendLedCommand(false, true);
                }
                if (GetPanelPort() is SmartPanelPort)
                {
                    (GetPanelPort() as SmartPanelPort).SendLedCommand(false);
                }
            }

            // SetStatus returns a flag that decides whether the alarm below is raised.
            bool isNotifiable = SetStatus(WoStatus.Done);
            CompletionDate = DateTime.Now;
            // Forces Work orders to be gone from the Scanner LED Range when done
            StatusInScanner = (int)WoInScanner.NotInScanner;

            if (isNotifiable)
            {
                // The scanner ID is parsed from the first value of the scanner reference's entity
                // key, so a key value of 7 gives 7; with no key the alarm is raised with a null
                // target.
                int? targetID = ScannerReference.EntityKey == null ? null : (int?)int.Parse(ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString());
                NotifyManager.Instance.RaiseWoAlarm(targetID, this, context);
            }
            if (!isNew)
            {
                // New orders skip the change record; existing ones record an update.
                SetChanges(context, ChangeStatus.Update);
            }
            // Completing also updates the end device's front-side data against the panel port:
            // attach for connect orders, detach for any other, both using the passed context.
            if (IsConnect == true)
            {
                GetEndDevicePort().CompleteDataOnAttachFront(GetPanelPort(), Port.Side.Front, context);
            }
            else
            {
                GetEndDevicePort().CompleteDataOnDetachFront(GetPanelPort(), Port.Side.Front, true, context);
            }
        }

        #region Port Execution

        /// <summary>
        /// Sends notice to the scanner
        /// </summary>
        public void AddToScanner()
        {
            // Send alert to the Port
            if (GetPanelPort() != null && GetPanelPort() is ContactPanelPort)
            {
                // Contact panel port branch; the rack equipment reference is loaded before the LED
                // command is sent.
                ContactPanelPort port = (GetPanelPort() as ContactPanelPort);

                // Force load Port's PanelReference for the ChannelCode
                WebEntities.LoadReference(port.RackEquipmentReference);
                // The order is marked InScanner only when the LED command returns true; a failed
                // send leaves the flag unchanged.
                if (port.SendLedCommand(true, true))
                {
                    StatusInScanner = (int)WoInScanner.InScanner;
                }
            }

            // Separate check for smart panel ports, whose LED command takes no second argument.
            if (GetPanelPort() != null && GetPanelPort() is SmartPanelPort)
            {
                SmartPanelPort port = (GetPanelPort() as SmartPanelPort);

                // Force load Port's PanelReference for the ChannelCode
                WebEntities.LoadReference(port.RackEquipmentReference);
                if (port.SendLedCommand(true))
                {
                    StatusInScanner = (int)WoInScanner.InScanner;
                }
            }
        }

        /// <summary>
        /// Executes code for Prospectives/Job Advisories
        /// </summary>
        public void Execute(WebEntities context)
        {
            // Only Prospective and Current are handled; any other status leaves the order
            // unchanged. For example, a Prospective order needs two Execute calls to reach
            // PastDue.
            switch (Status)
            {
                case (int)WoStatus.Prospective:
                    MakeCurrent(context);
                    break;
                case (int)WoStatus.Current:
                    MakePastDue(context);
                    break;
            }
        }

        /// <summary>
        /// Wrap function for common behavior among all Workorders
        /// </summary>
        public void MakePastDue(WebEntities context)
        {
            // Three paths: executable and online switches the LED off if InScanner, then sets
            // PastDue, clears the flag and raises an alarm; executable but offline only sets
            // PastDue; not executable sets PastDue, clears the flag and raises an alarm.
            if (CanExecute())
            {
                if (LicensingManager.Instance.IsServerOnlineMode())
                {
                    if (StatusInScanner == (int)WoInScanner.InScanner)
                    {
                        // Turns off LEDS before marking the WO as Past Due
                        if (GetPanelPort() is ContactPanelPort)
                        {
                            (GetPanelPort() as ContactPanelPort).SendLedCommand(false, true);
                        }
                        else if (GetPanelPort() is SmartPanelPort)
                        {
                            (GetPanelPort() as SmartPanelPort).SendLedCommand(false);
                        }
                    }
                    SetStatus(WoStatus.PastDue);
                    StatusInScanner = (int)WoInScanner.NotInScanner;
                    // Same scanner ID parsing as in MakeDone: the first entity key value as an
                    // int, or null with no key.
                    int? targetID = ScannerReference.EntityKey == null ? null : (int?)int.Parse(ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString());
                    NotifyManager.Instance.RaiseWoAlarm(targetID, this, context);
                }
                else
                {
                    // Offline, only the status changes: StatusInScanner is left as it was and no
                    // alarm is raised.
                    SetStatus(WoStatus.PastDue);
                }
            }
            else
            {
                // A panel port type with no LED command still becomes PastDue, is taken out of the
                // scanner and raises an alarm.
                SetStatus(WoStatus.PastDue);
                StatusInScanner = (int)WoInScanner.NotInScanner;
                int? targetID = ScannerReference.EntityKey == null ? null : (int?)int.Parse(ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString());
                NotifyManager.Instance.RaiseWoAlarm(targetID, this, context);
            }
        }

        /// <summary>
        /// True only for contact and smart panel ports; for any other panel port type the LED steps
        /// in the methods above are skipped.
        /// </summary>
        public bool CanExecute()
        {
            if (GetPanelPort() != null)
            {
                if (GetPanelPort() is ContactPanelPort || GetPanelPort() is SmartPanelPort)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
