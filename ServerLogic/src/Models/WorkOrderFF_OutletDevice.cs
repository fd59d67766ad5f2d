/*
 * Models a work order that connects or disconnects a device port and the front side of an outlet
 * port through one port connection. The constructor calls Create. Create checks in online mode
 * that a scanner can be reached, finds the outlet's front connection, requires the device port at
 * its other end, and then marks the order Prospective. Execute moves a Prospective order to
 * Current and a Current one to PastDue. CheckToComplete calls MakeDone for a connect order once
 * the outlet's state allows it. Both port getters lazily load the shared PortConnection and pick
 * its ends by port type.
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
	#region WorkOrderFF_OutletDevice object.

	/// <summary>
	/// No Metadata Documentation available.
	/// </summary>
	[EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "WorkOrderFF_OutletDevice")]
	[Serializable()]
	[DataContractAttribute(IsReference = true)]
	public class WorkOrderFF_OutletDevice : WorkOrder, IExecutableWo
	{
        /// <summary>
        /// Initializes a new WorkOrderFF_OutletDevice object.
        /// </summary>
        public static WorkOrderFF_OutletDevice CreateWorkOrderFF_OutletDevice(global::System.Int32 woID, global::System.Int32 status, global::System.DateTime startDate)
        {
            // The factory fills only the key, the status and the start date; every other field
            // keeps what the parameterless constructor leaves.
            WorkOrderFF_OutletDevice workOrderFF_OutletDevice = new WorkOrderFF_OutletDevice();
            workOrderFF_OutletDevice.WoID = woID;
            workOrderFF_OutletDevice.Status = status;
            workOrderFF_OutletDevice.StartDate = startDate;
            return workOrderFF_OutletDevice;
        }
        #region Primitive Properties
        #endregion

        #region Navigation Properties

        #endregion

        #region Custom Methods
        /// <summary>
        /// Returns whichever end of the connection is an OutletPort, checking Port1 before Port2.
        /// It never returns null: if neither end matches, or if loading fails, a
        /// NullReferenceException with the message "DB ERROR" is thrown.
        /// </summary>
        public OutletPort GetOutletPort()
        {
            try
            {
                // When the connection is not yet loaded, a source query that includes both ports
                // is run and materialized before either end is read below.
                if (this.PortConnection == null) PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                if (this.PortConnection.Port1 is OutletPort) return this.PortConnection.Port1 as OutletPort;
                if (this.PortConnection.Port2 is OutletPort) return this.PortConnection.Port2 as OutletPort;
                throw new NullReferenceException("DB ERROR");
            }
            catch (Exception)
            {
                // Every failure, including the throw just above, leaves as the same
                // NullReferenceException, so callers cannot tell a missing connection from a load
                // error.
                throw new NullReferenceException("DB ERROR");
            }
        }


        /// <summary>
        /// Mirrors GetOutletPort for the DevicePort end, with the same loading, the same
        /// Port1-then-Port2 order and the same exception behaviour.
        /// </summary>
        public DevicePort GetDevicePort()
        {
            try
            {
                if (this.PortConnection == null) PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                if (this.PortConnection.Port1 is DevicePort) return this.PortConnection.Port1 as DevicePort;
                if (this.PortConnection.Port2 is DevicePort) return this.PortConnection.Port2 as DevicePort;
                throw new NullReferenceException("DB ERROR");
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }
        #endregion


        #region --- CREATE ---
        // CONSTRUCTOR FOR DB CREATION
        public WorkOrderFF_OutletDevice()
            : base()
        {
        }

        /// <summary>
        /// The start and due dates are set before Create, and the base constructor is always told
        /// that this is not a system order. Create can throw, so a failed construction never
        /// reaches the Prospective status.
        /// </summary>
        public WorkOrderFF_OutletDevice(OutletPort outletPort, DevicePort devicePort, DateTime start, DateTime end,
            bool isConnect, int createdUser, int assignedUser, string details, WebEntities context, bool isPreloaded = false)
            : base(isConnect, createdUser, assignedUser, details, context, false)
        {
            this.StartDate = start;
            this.DueDate = end;
            Create(outletPort, devicePort, isPreloaded);
        }

        /// <summary>
        /// A scanner is required only in online mode. The outlet port must then find or test a
        /// connected scanner through its channel, with assignScanner passed through; otherwise
        /// creation fails with a translated message. Offline, the method returns and scanner keeps
        /// the value it came in with.
        /// </summary>
        public static void ValidateScannerConnection(OutletPort outletPort, DevicePort devicePort, ref Scanner scanner, bool assignScanner)
        {
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                if (outletPort.GetOrTestConnectedScannerFromChannel(ref scanner, assignScanner))
                {
                    return;
                }
                throw new InvalidOperationException(TranslationManager.GetException("WO_OutletDevice_CannotCreate"));
            }
        }

        private void Create(OutletPort outletPort, DevicePort devicePort, bool isPreloaded)
        {
            WebEntities.LoadReference(devicePort.LocationReference);
            WebEntities.LoadReference(outletPort.LocationReference);

            Scanner scanner = null;
            // Scanner starts as null and only the online check can fill it, so an order created
            // offline is stored without a scanner.
            ValidateScannerConnection(outletPort, devicePort, ref scanner, true);
            this.Scanner = scanner;

            PortConnection portConnection = outletPort.GetPortConnection(Port.Side.Front, isPreloaded);
            // The device port must be one end of the outlet's front connection. For example, with
            // Port1Id 10 and Port2Id 20, device port 20 passes, while device port 30 throws an
            // InvalidOperationException that has no message.
            if (portConnection.Port1Id != devicePort.PortId && portConnection.Port2Id != devicePort.PortId)
            {
                throw new InvalidOperationException();
            }

            this.PortConnection = portConnection;
            this.SetStatus(WoStatus.Prospective);
        }

        #endregion


        #region --- ACTIONS ---

        public override bool CanBeUpdated(WebEntities context)
        {
            return this.CanUpdatePortToPortWorkOrder();
        }

        /// <summary>
        /// Cancelling sends nothing to a scanner: it resets the scanner flag, sets Cancelled,
        /// clears any completion date and queues an update through SetChanges.
        /// </summary>
        public override void MakeCancel(WebEntities context, bool cancelMixed = false)
        {
            this.StatusInScanner = (int)WoInScanner.NotInScanner;
            this.SetStatus(WoStatus.Cancelled);
            this.CompletionDate = null;
            this.SetChanges(context, ChangeStatus.Update);
        }

        public static void FindToComplete(OutletPort port, bool isConnect, OutletStatus? status, bool discoveryTrigger)
        {
            // Passes this order type to the shared WorkOrder search along with the port and the
            // trigger flags.
            WorkOrder.FindToComplete(port, typeof(WorkOrderFF_OutletDevice), isConnect, status, discoveryTrigger);
        }

        /// <summary>
        /// Only a connect order can complete here; a disconnect order returns at once. A
        /// DeviceAndSwitch status completes the order directly. Otherwise the outlet port's channel
        /// must be online and in the FullChannel state. On completion the order is marked done and
        /// the context is saved at once.
        /// </summary>
        public override void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew)
        {
            bool complete = false;
            if (!IsConnect.GetValueOrDefault(false)) return;

            if (status.HasValue && status == OutletStatus.DeviceAndSwitch)
            {
                complete = true;
            }
            else
            {
                Channel channel = ChannelManager.Instance.GetChannel(this.GetOutletPort().PortId, true, false);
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
            // The alarm below is raised only when SetStatus returns true, but the completion date
            // and the scanner flag are set on every call.
            bool statusChanged = this.SetStatus(WoStatus.Done);
            CompletionDate = DateTime.Now;

            StatusInScanner = (int)WoInScanner.NotInScanner;
            if (statusChanged)
            {
                // The scanner id is parsed from the first value of the reference's entity key, so
                // the Scanner entity does not have to be loaded. With no key, the alarm gets null.
                int? scannerId = ScannerReference.EntityKey != null ? (int?)int.Parse(this.ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString()) : null;
                NotifyManager.Instance.RaiseWoAlarm(scannerId, this, context);
            }

            // An order passed as new is not queued as an update through SetChanges.
            if (!isNew)
            {
                this.SetChanges(context, ChangeStatus.Update);
            }

            // The port data is finished from the device port's side on the front: attach for a
            // connect order, detach for any other.
            if (this.IsConnect.GetValueOrDefault(false)) this.GetDevicePort().CompleteDataOnAttachFront(this.GetOutletPort(), Port.Side.Front, context, false);
            else this.GetDevicePort().CompleteDataOnDetachFront(this.GetOutletPort(), Port.Side.Front, true, context, false);
        }
        /// <summary>
        /// A status other than Prospective or Current is left unchanged, so each call moves an
        /// order forward by at most one step.
        /// </summary>
        public void Execute(WebEntities context)
        {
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

        public void MakePastDue(WebEntities context)
        {
            // The overdue alarm is only raised online, but the status becomes PastDue either way,
            // before the alarm, which reports the order's status.
            this.SetStatus(WoStatus.PastDue);
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                int? scannerId = ScannerReference.EntityKey != null ? (int?)int.Parse(this.ScannerReference.EntityKey.EntityKeyValues[0].Value.ToString()) : null;
                NotifyManager.Instance.RaiseWoAlarm(scannerId, this, context);
            }
        }

        public void AddToScanner()
        {
            //No scanner
        }

        public bool CanExecute()
        {
            return false;
        }

        #endregion
    }

	#endregion

}
