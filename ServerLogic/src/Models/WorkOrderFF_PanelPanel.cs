/*
 * Models a work order that patches or unpatches a cord between the front sides of two panel ports,
 * one on a panel of type PP and one on a panel of type CC. The constructor calls Create. Create
 * checks scanner reachability online and requires the CC port at the other end of the PP port's
 * front connection. It also rejects smart panel ports and architecture 1. AddToScanner sends LED
 * on commands to contact panel ends, and cancelling, becoming past due or being done turns the
 * LEDs off under the checks each of those methods makes. Every step finds both ends through
 * GetPPPort and GetCCPort, which lazily load the shared PortConnection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using ServerLogic.SiteLicenseService;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
	#region WorkOrderFF_PanelPanel object.

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "WorkOrderFF_PanelPanel")]
	[Serializable()]
	[DataContractAttribute(IsReference = true)]
	public class WorkOrderFF_PanelPanel : WorkOrder, IExecutableWo
	{
        /// <summary>
        /// Initializes a new WorkOrderFF_PanelPanel object.
        /// </summary>
        public static WorkOrderFF_PanelPanel CreateWorkOrderFF_PanelPanel(global::System.Int32 woID, global::System.Int32 status, global::System.DateTime startDate)
        {
            // The factory fills only the key, the status and the start date; every other field
            // keeps what the parameterless constructor leaves.
            WorkOrderFF_PanelPanel workOrderFF_PanelPanel = new WorkOrderFF_PanelPanel();
            workOrderFF_PanelPanel.WoID = woID;
            workOrderFF_PanelPanel.Status = status;
            workOrderFF_PanelPanel.StartDate = startDate;
            return workOrderFF_PanelPanel;
        }
        #region Primitive Properties
        #endregion

        #region Navigation Properties

        #endregion
        #region --- PATCHCORD ---
        /// <summary>
        /// Returns the end whose panel has type PP, checking Port1 first. It returns a port or
        /// throws and never returns null: a missing match or any load failure becomes a
        /// NullReferenceException with the message "DB ERROR".
        /// </summary>
        public BasePanelPort GetPPPort()
        {
            try
            {
                // Load from DB if null
                if (this.PortConnection == null)
                {
                    // The connection is loaded first and then each of its port references, because
                    // the panel type test below reads both ends.
                    WebEntities.LoadReference(this.PortConnectionReference);
                    WebEntities.LoadReference(this.PortConnection.Port1Reference);
                    WebEntities.LoadReference(this.PortConnection.Port2Reference);
                }

                if ((this.PortConnection.Port1 is BasePanelPort) && (this.PortConnection.Port1 as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.PP) return (this.PortConnection.Port1 as BasePanelPort);
                if ((this.PortConnection.Port2 is BasePanelPort) && (this.PortConnection.Port2 as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.PP) return (this.PortConnection.Port2 as BasePanelPort);
                throw new NullReferenceException("DB ERROR");
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Works like GetPPPort, but selects the end whose panel has type CC.
        /// </summary>
        public BasePanelPort GetCCPort()
        {
            try
            {
                // Load from DB if null
                if (this.PortConnection == null)
                {
                    WebEntities.LoadReference(this.PortConnectionReference);
                    WebEntities.LoadReference(this.PortConnection.Port1Reference);
                    WebEntities.LoadReference(this.PortConnection.Port2Reference);
                }

                if ((this.PortConnection.Port1 is BasePanelPort) && (this.PortConnection.Port1 as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.CC) return (this.PortConnection.Port1 as BasePanelPort);
                if ((this.PortConnection.Port2 is BasePanelPort) && (this.PortConnection.Port2 as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.CC) return (this.PortConnection.Port2 as BasePanelPort);
                throw new NullReferenceException("DB ERROR");
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }
        #endregion

        #region --- CREATE ---

        public WorkOrderFF_PanelPanel()
            : base()
        {
        }

        /// <summary>
        /// isSystemWo is passed to the base constructor and also assigned to IsSystemWo here. The
        /// dates are set before Create, which can throw.
        /// </summary>
        public WorkOrderFF_PanelPanel(BasePanelPort ppPort, BasePanelPort ccPort, bool isConnect,
            DateTime start, DateTime end, int createdUser, int assignedUser, string details, WebEntities context, bool isSystemWo = false, bool isPreloaded = false)
            : base(isConnect, createdUser, assignedUser, details, context, isSystemWo)
        {
            this.StartDate = start;
            this.DueDate = end;
            this.IsSystemWo = isSystemWo;
            Create(ppPort, ccPort, isPreloaded);
        }

        public static void ValidateScannerConnection(BasePanelPort ppPort, BasePanelPort ccPort, ref Scanner scanner, bool assignScanner)
        {
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                // Online only, validation stops at the first of four checks that succeeds, in this
                // order: a scanner attached to the PP port, one attached to the CC port, then a
                // connection through the PP channel, then through the CC channel. Because of
                // short-circuiting, later checks do not run once one succeeds. If all four fail, a
                // translated exception is thrown; offline, nothing is checked.
                if (ppPort.GetOrTestAttachedScanner(ref scanner, assignScanner) || ccPort.GetOrTestAttachedScanner(ref scanner, assignScanner) ||
                    ppPort.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner) || ccPort.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner))
                {
                    return;
                }
                throw new InvalidOperationException(TranslationManager.GetException("Panels_NotAttachedToScanner"));
            }
        }

        private void Create(BasePanelPort ppPort, BasePanelPort ccPort, bool isPreloaded)
        {
            WebEntities.LoadReference(ppPort.RackEquipmentReference);
            WebEntities.LoadReference(ccPort.RackEquipmentReference);

            Scanner scanner = null;
            ValidateScannerConnection(ppPort, ccPort, ref scanner, true);
            this.Scanner = scanner;

            PortConnection portConnection = ppPort.GetPortConnection(BasePanelPort.Side.Front, isPreloaded);
            // The CC port must be one end of the PP port's front connection. For example, with
            // Port1Id 5 and Port2Id 8, CC port 8 passes, while CC port 9 throws an
            // InvalidOperationException that has no message.
            if (portConnection.Port1Id != ccPort.PortId && portConnection.Port2Id != ccPort.PortId)
            {
                throw new InvalidOperationException();
            }

            // PortConnection is assigned before the checks below because GetPPPort and GetCCPort
            // read it to find the two ends.
            this.PortConnection = portConnection;

            // Smart panel ports are refused even after a matching connection has been found.
            if (ppPort is SmartPanelPort || ccPort is SmartPanelPort)
            {
                throw new InvalidOperationException(TranslationManager.GetException("PortConnections_InvalidPortAttachment"));
            }
            // Architecture is read from the ends that GetPPPort and GetCCPort resolve by panel
            // type, not from the arguments. A value of 1 on either end blocks creation.
            if (GetPPPort().Architecture.Value == 1 || GetCCPort().Architecture.Value == 1)
            {
                throw new InvalidOperationException(TranslationManager.GetException("WO_PatchCord_CannotCreateWithInter"));
            }

            this.SetStatus(WoStatus.Prospective);
        }

        #endregion


        #region --- ACTIONS ---

        public override bool CanBeUpdated(WebEntities context)
        {
            return this.CanUpdatePortToPortWorkOrder();
        }

        public override void MakeCancel(WebEntities context, bool cancelMixed = false)
        {
            // LED off commands go only to contact panel ends, and only when the order is in a
            // scanner and the server is online. The status changes below happen in every case.
            if (this.StatusInScanner == (int)WoInScanner.InScanner && LicensingManager.Instance.IsServerOnlineMode())
            {
                if (this.GetPPPort() is ContactPanelPort) (this.GetPPPort() as ContactPanelPort).SendLedCommand(false, true);
                if (this.GetCCPort() is ContactPanelPort) (this.GetCCPort() as ContactPanelPort).SendLedCommand(false, true);
            }
            this.StatusInScanner = (int)WoInScanner.NotInScanner;
            this.SetStatus(WoStatus.Cancelled);
            this.CompletionDate = null;
            this.SetChanges(context, ChangeStatus.Update);
        }

        public static void FindToComplete(Port port, bool isConnect, OutletStatus? status, bool discoveryTrigger)
        {
            // Passes this order type to the shared WorkOrder search along with the port and the
            // trigger flags.
            WorkOrder.FindToComplete(port, typeof(WorkOrderFF_PanelPanel), isConnect, status, discoveryTrigger);
        }

        public override void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew)
        {
            // CheckPortUse runs before the IsConnect test, so it can complete a disconnect order
            // too. The channel path below completes only a connect order and reads the CC port's
            // channel.
            if (CheckPortUse())
            {
                this.MakeDone(context, isNew);
                context.SaveChanges();
                return;
            }

            bool complete = false;
            if (!IsConnect.GetValueOrDefault(false)) return;

            if (status.HasValue && status == OutletStatus.DeviceAndSwitch)
            {
                complete = true;
            }
            else
            {
                Channel channel = ChannelManager.Instance.GetChannel(this.GetCCPort().PortId, true, false);
                if (channel != null && channel.OnlineChannel && channel.ChannelState == OutletServerStatus.FullChannel) complete = true;
            }

            if (complete)
            {
                this.MakeDone(context, isNew);
                context.SaveChanges();
            }
        }

        public override void MakeDone(WebEntities context, bool isNew)
        {
            // For an online order with a contact panel end, the LED is turned off on each contact
            // end. When that end's rack equipment reference has a key, it is loaded first.
            if (CanExecute() && LicensingManager.Instance.IsServerOnlineMode())
            {
                if (GetPPPort().RackEquipmentReference.EntityKey != null) WebEntities.LoadReference(this.GetPPPort().RackEquipmentReference);
                if (this.GetPPPort() is ContactPanelPort) (this.GetPPPort() as ContactPanelPort).SendLedCommand(false, true);
                if (GetCCPort().RackEquipmentReference.EntityKey != null) WebEntities.LoadReference(this.GetCCPort().RackEquipmentReference);
                if (this.GetCCPort() is ContactPanelPort) (this.GetCCPort() as ContactPanelPort).SendLedCommand(false, true);
            }

            bool statusChanged = this.SetStatus(WoStatus.Done);
            this.CompletionDate = DateTime.Now;

            this.StatusInScanner = (int)WoInScanner.NotInScanner;
            // The alarm is raised only when SetStatus returns true. It carries the loaded
            // Scanner's EquipID only online with a scanner key; otherwise the id is null.
            if (statusChanged)
            {
                int? scannerId = null;
                if (LicensingManager.Instance.IsServerOnlineMode() && ScannerReference.EntityKey != null)
                {
                    WebEntities.LoadReference(this.ScannerReference);
                    scannerId = this.Scanner.EquipID;
                }

                NotifyManager.Instance.RaiseWoAlarm(scannerId, this, context);
            }

            // An order passed as new is not queued as an update through SetChanges.
            if (!isNew)
            {
                this.SetChanges(context, ChangeStatus.Update);
            }

            // The port data is finished from the PP side toward the CC port on the front: attach
            // for a connect order, detach for any other.
            if (this.IsConnect.GetValueOrDefault(false)) this.GetPPPort().CompleteDataOnAttachFront(this.GetCCPort(), Port.Side.Front, context, false);
            else this.GetPPPort().CompleteDataOnDetachFront(this.GetCCPort(), Port.Side.Front, true, context, false);
        }


        /// <summary>
        /// Online only, each contact panel end gets an LED on command after its rack equipment is
        /// loaded. The order becomes InScanner if either command returns true; if neither does,
        /// StatusInScanner keeps its previous value.
        /// </summary>
        public void AddToScanner()
        {
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                if (this.GetPPPort() != null && (this.GetPPPort() is ContactPanelPort))
                {
                    ContactPanelPort ppContactPort = (this.GetPPPort() as ContactPanelPort);
                    WebEntities.LoadReference(ppContactPort.RackEquipmentReference);
                    if (ppContactPort.SendLedCommand(true, true)) this.StatusInScanner = (int)WoInScanner.InScanner;
                }
                if (this.GetCCPort() != null && (this.GetCCPort() is ContactPanelPort))
                {
                    ContactPanelPort ccContactPort = (this.GetCCPort() as ContactPanelPort);
                    WebEntities.LoadReference(ccContactPort.RackEquipmentReference);
                    if (ccContactPort.SendLedCommand(true, true)) this.StatusInScanner = (int)WoInScanner.InScanner;
                }
            }
        }

      
        public void Execute(WebEntities context)
        {
            // A missing connection is fetched through its source query before the status switch.
            // Only Prospective and Current orders change, each by one step.
            if (this.PortConnection == null) this.PortConnectionReference.CreateSourceQuery().FirstOrDefault();
            switch (this.Status)
            {
                case (int)WoStatus.Prospective:
                    this.MakeCurrent(context);
                    break;
                case (int)WoStatus.Current:
                    this.MakePastDue(context);
                    break;
            }
        }

        /// <summary>
        /// There are three paths. With a contact end online, the LEDs are turned off if the order
        /// is in a scanner, the order becomes PastDue and not in the scanner, and an alarm is
        /// raised. With a contact end offline, only the status changes and StatusInScanner stays as
        /// it is. With no contact end, the status and the scanner flag change and the alarm is
        /// raised whether online or not.
        /// </summary>
        public void MakePastDue(WebEntities context)
        {
            if (CanExecute())
            {
                if (LicensingManager.Instance.IsServerOnlineMode())
                {
                    if (this.StatusInScanner == (int)WoInScanner.InScanner)
                    {
                        if (GetPPPort() is ContactPanelPort) (this.GetPPPort() as ContactPanelPort).SendLedCommand(false, true);
                        if (GetCCPort() is ContactPanelPort) (this.GetCCPort() as ContactPanelPort).SendLedCommand(false, true);
                    }
                    this.SetStatus(WoStatus.PastDue);
                    this.StatusInScanner = (int)WoInScanner.NotInScanner;
                    // The scanner id is parsed from the first value of the entity key, so the
                    // Scanner entity is not loaded.
                    int? scannerId = ScannerReference.EntityKey != null ? (int?)int.Parse(this.ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString()) : null;
                    NotifyManager.Instance.RaiseWoAlarm(scannerId, this, context);
                }
                else
                {
                    this.SetStatus(WoStatus.PastDue);
                }
            }
            else
            {
                this.SetStatus(WoStatus.PastDue);
                this.StatusInScanner = (int)WoInScanner.NotInScanner;
                int? scannerId = ScannerReference.EntityKey != null ? (int?)int.Parse(this.ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString()) : null;
                NotifyManager.Instance.RaiseWoAlarm(scannerId, this, context);
            }
        }
        #endregion

        /// <summary>
        /// True when either end is a ContactPanelPort; this decides the LED handling in MakeDone
        /// and MakePastDue and the first branch of MakePastDue.
        /// </summary>
        public bool CanExecute()
        {
            if (GetPPPort() != null && GetPPPort() is ContactPanelPort) return true;
            if (GetCCPort() != null && GetCCPort() is ContactPanelPort) return true;
            return false;
        }

        /// <summary>
        /// Checks the scanner ports use for W.O.
        /// </summary>
        /// <returns>True to complete.</returns>
        private bool CheckPortUse()
        {
            // An end counts only if it is an IScannedPort whose panel has a ScannerPort key. The
            // order completes when at least one end counts and each counting end's IsConnected
            // equals IsConnect. For example, a connect order where only the PP end counts and
            // reads IsConnected true returns true; if the CC end also counts but reads false, the
            // result is false.
            bool ccContact = GetCCPort() is IScannedPort && GetCCPort().GetPanel().ScannerPortReference.EntityKey != null;
            bool ppContact = GetPPPort() is IScannedPort && GetPPPort().GetPanel().ScannerPortReference.EntityKey != null;
            // Invalid case
            if (!ccContact && !ppContact) return false;

            // Valid case -- use contact port
            if (ppContact && GetPPPort().IsConnected != IsConnect) return false;
            if (ccContact && GetCCPort().IsConnected != IsConnect) return false;

            return true;
        }
    }

	#endregion

}
