/*
 * Models a work order that connects or disconnects the patch cord between a PP-type smart panel
 * port and a CC-type smart panel port. The constructor locates both ports and the patch cord that
 * joins them, checks them, and leaves the order Prospective. Execute then moves Prospective to
 * Current and Current to PastDue. CheckToComplete, FindToComplete and OfflineFindToComplete end in
 * MakeDone, and MakeCancel cancels the order. The licensing online mode decides whether scanner
 * commands are queued or whether MakeDone performs the attach or detach itself. Almost every
 * method reaches the ports through GetPPPort and GetCCPort, which read the shared PortConnection.
 */
using System;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib.Translations;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "WorkOrderFF_SmartPatchCord")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class WorkOrderFF_SmartPatchCord : WorkOrder, IExecutableWo
    {
        /// <summary>
        /// Sets only the key, the status and the start date; every other member keeps its default
        /// value.
        /// </summary>
        public static WorkOrderFF_SmartPatchCord CreateWorkOrderFF_SmartPatchCord(int woID, int status, DateTime startDate)
        {
            return new WorkOrderFF_SmartPatchCord { WoID = woID, Status = status, StartDate = startDate };
        }

        /// <summary>
        /// Loads the connection and both of its ports only when PortConnection is null. It then
        /// returns whichever side sits on a panel of type PP, checking Port1 before Port2. It never
        /// returns null: a connection with no PP side, or any exception raised while loading, ends
        /// in a NullReferenceException with the message "DB ERROR".
        /// </summary>
        public SmartPanelPort GetPPPort()
        {
            try
            {
                if (PortConnection == null)
                {
                    WebEntities.LoadReference(this.PortConnectionReference);
                    WebEntities.LoadReference(PortConnection.Port1Reference);
                    WebEntities.LoadReference(PortConnection.Port2Reference);
                }
                if (PortConnection.Port1 is SmartPanelPort && (PortConnection.Port1 as SmartPanelPort).GetSmartPanel().PanelType == (int)ScannerPortType.PP)
                {
                    return PortConnection.Port1 as SmartPanelPort;
                }
                if (PortConnection.Port2 is SmartPanelPort && (PortConnection.Port2 as SmartPanelPort).GetSmartPanel().PanelType == (int)ScannerPortType.PP)
                {
                    return PortConnection.Port2 as SmartPanelPort;
                }
                throw new NullReferenceException("DB ERROR");
            }
            catch (Exception e)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Works the same way as GetPPPort, but matches the CC panel type. Any failure, including
        /// the absence of a CC side, becomes a NullReferenceException with the message "DB ERROR".
        /// </summary>
        public SmartPanelPort GetCCPort()
        {
            try
            {

                if (PortConnection == null)
                {
                    WebEntities.LoadReference(this.PortConnectionReference);
                    WebEntities.LoadReference(PortConnection.Port1Reference);
                    WebEntities.LoadReference(PortConnection.Port2Reference);
                }
                if (PortConnection.Port1 is SmartPanelPort && (PortConnection.Port1 as SmartPanelPort).GetSmartPanel().PanelType == (int)ScannerPortType.CC)
                {
                    return PortConnection.Port1 as SmartPanelPort;
                }
                if (PortConnection.Port2 is SmartPanelPort && (PortConnection.Port2 as SmartPanelPort).GetSmartPanel().PanelType == (int)ScannerPortType.CC)
                {
                    return PortConnection.Port2 as SmartPanelPort;
                }
                throw new NullReferenceException("DB ERROR");
            }
            catch (Exception e)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }
        public WorkOrderFF_SmartPatchCord()
        {

        }

        /// <summary>
        /// The base constructor receives the direction, the users, the details and the context.
        /// Both ports are then looked up by id with their rack equipment included. If either id
        /// matches no port, Create fails on the null port.
        /// </summary>
        public WorkOrderFF_SmartPatchCord(PatchCordWoValue wo, WebEntities context)
            : base(wo.IsConnect, wo.CreatedUserId, wo.AssignedUserId, wo.Details, context)
        {
            var ppPort = context.Ports.OfType<SmartPanelPort>().Include("RackEquipment").FirstOrDefault(p => p.PortId == wo.PpId);
            var ccPort = context.Ports.OfType<SmartPanelPort>().Include("RackEquipment").FirstOrDefault(p => p.PortId == wo.CcId);
            StartDate = wo.Start;
            DueDate = wo.End;
            FullDisconnect = wo.FullDisconnect;
            Create(ppPort, ccPort);
        }


        /// <summary>
        /// Hides the base static method. The call passes only when both ports report an attached
        /// scanner. Because &amp;&amp; short-circuits, the PP test runs only after the CC test
        /// passes. CC is always tested with false, PP with assignScanner, and the scanner comes
        /// back through the ref parameter.
        /// </summary>
        new public static void ValidateScannerConnection(SmartPanelPort ppPort, SmartPanelPort ccPort, ref Scanner scanner, bool assignScanner)
        {
            if (ccPort.GetOrTestAttachedScanner(ref scanner, false) && ppPort.GetOrTestAttachedScanner(ref scanner, assignScanner))
            {
                return;
            }
            throw new InvalidOperationException(TranslationManager.GetException("Panels_NotAttachedToScanner"));
        }

        /// <summary>
        /// Picks, from the PP port's patch cords, the one whose two ends are exactly these two
        /// ports in either order. Assigning PortConnection here means the later GetPPPort and
        /// GetCCPort calls skip their own loading.
        /// </summary>
        void Create(SmartPanelPort ppPort, SmartPanelPort ccPort)
        {
            PortConnection = ppPort.GetPatchCords(false).FirstOrDefault(pc => (pc.Port1.PortId == ppPort.PortId && pc.Port2.PortId == ccPort.PortId) || (pc.Port2.PortId == ppPort.PortId && pc.Port1.PortId == ccPort.PortId));

            // No cord joins the two ports, so creation stops with an exception that carries no
            // message.
            if (PortConnection == null)
                throw new InvalidOperationException();
            if (GetPPPort() == null || GetCCPort() == null)
                throw new ArgumentNullException(TranslationManager.GetException("WO_PatchCord_NoPanelPorts"));
            // An order that touches an InterConnect port on either side is refused.
            if (GetPPPort().Architecture.Value == (sbyte)ConnectType.InterConnect || GetCCPort().Architecture.Value == (sbyte)ConnectType.InterConnect)
                throw new InvalidOperationException(TranslationManager.GetException("WO_PatchCord_CannotCreateWithInter"));
            // The scanner is checked and stored only in online mode and only when both ports
            // belong to smart panels; otherwise Scanner stays unset.
            if (GetPPPort().GetSmartPanel() != null && GetCCPort().GetSmartPanel() != null && LicensingManager.Instance.IsServerOnlineMode())
            {
                Scanner scanner = null;
                // second parm - assign scanner
                ValidateScannerConnection(ppPort, ccPort, ref scanner, true);
                Scanner = scanner;
            }
            // A new order starts outside the scanner, with status Prospective.
            StatusInScanner = (int)WoInScanner.NotInScanner;
            SetStatus(WoStatus.Prospective);
        }


        /// <summary>
        /// For a connect order, each port that already has a patch cord needs another Prospective
        /// or Current disconnect order of this type on the same port, or the update is refused. For
        /// example, if the PP port holds a cord and disconnect order 11, order 10 passes; without
        /// order 11 the count is 0 and the result is false. A disconnect order needs a connected
        /// cord on both ports and no other active disconnect order of this type on either port.
        /// </summary>
        public override bool CanBeUpdated(WebEntities context)
        {
            // Both ports are loaded here because GetPPPort and GetCCPort load them only when
            // PortConnection is null.
            WebEntities.LoadReference(PortConnection.Port1Reference);
            WebEntities.LoadReference(PortConnection.Port2Reference);

            if (this.IsConnect == true)
            {
                if (GetPPPort().GetPatchCord(false) != null)
                {
                    if (WorkOrdersManager.Instance.GetPortWorkOrders(GetPPPort().PortId, context).Count(wo => (wo.Status == (int)WoStatus.Prospective || wo.Status == (int)WoStatus.Current) && wo.WoID != this.WoID && wo is WorkOrderFF_SmartPatchCord && wo.IsConnect == false) == 0)
                        return false;
                }
                if (GetCCPort().GetPatchCord(false) != null)
                {
                    if (WorkOrdersManager.Instance.GetPortWorkOrders(GetCCPort().PortId, context).Count(wo => (wo.Status == (int)WoStatus.Prospective || wo.Status == (int)WoStatus.Current) && wo.WoID != this.WoID && wo is WorkOrderFF_SmartPatchCord && wo.IsConnect == false) == 0)
                        return false;
                }
            }
            else
            {
                var patchCordPP = GetPPPort().GetPatchCord(false);
                var patchCordCC = GetCCPort().GetPatchCord(false);
                if (patchCordPP == null || !patchCordPP.IsConnected || patchCordCC == null || !patchCordCC.IsConnected)
                {
                    return false;
                }

                if (GetPPPort().GetActiveWorkOrders().Count(wo => (wo.WoID != this.WoID) && (wo is WorkOrderFF_SmartPatchCord) && wo.IsConnect == this.IsConnect) > 0)
                    return false;
                if (GetCCPort().GetActiveWorkOrders().Count(wo => (wo.WoID != this.WoID) && (wo is WorkOrderFF_SmartPatchCord) && wo.IsConnect == this.IsConnect) > 0)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// With cancelMixed set, the paired connect order is cancelled first. The scanner work runs
        /// only in online mode when the order is in the scanner. Whatever happens before, the order
        /// always ends NotInScanner and Cancelled, with no completion date, and is recorded as an
        /// update.
        /// </summary>
        public override void MakeCancel(WebEntities context, bool cancelMixed = false)
        {
            if (cancelMixed)
            {
                CancelMixedWo(string.Format(TranslationManager.GetMessage("WorkOrder_CancelDetails_Cancelled"), WoID));
            }
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                if (StatusInScanner == (int)WoInScanner.InScanner)
                {
                    // The equipment, panel scanner-port and scanner references are loaded before
                    // the LED commands and before Scanner.EquipID is read below.
                    WebEntities.LoadReference(GetPPPort().RackEquipmentReference);
                    WebEntities.LoadReference(GetCCPort().RackEquipmentReference);
                    WebEntities.LoadReference(GetPPPort().GetSmartPanel().ScannerPortReference);
                    WebEntities.LoadReference(GetCCPort().GetSmartPanel().ScannerPortReference);
                    WebEntities.LoadReference(ScannerReference);
                    if (GetPPPort() != null)
                    {
                        GetPPPort().SendLedCommand(false);
                    }
                    if (GetCCPort() != null)
                    {
                        GetCCPort().SendLedCommand(false);
                    }

                    var ppPatch = GetPPPort().GetPatchCord(false);
                    var ccPatch = GetCCPort().GetPatchCord(false);


                    if (ppPatch != null && ccPatch != null)
                    {
                        // The remove command is queued only when both ports have a cord. Both
                        // flags on the CC cord are flipped, so a cord that is connected and not
                        // designed becomes disconnected and designed.
                        var cmd = new RemovePatchCordWorkOrderCommand(WoID);
                        ccPatch.IsConnected = !ccPatch.IsConnected;
                        ccPatch.IsDesigned = !ccPatch.IsDesigned;
                        ScannerManager.Instance.AddCommand(cmd, Scanner.EquipID);

                    }


                }

            }
            StatusInScanner = (int)WoInScanner.NotInScanner;
            SetStatus(WoStatus.Cancelled);
            CompletionDate = null;
            SetChanges(context, ChangeStatus.Update);
        }
        /// <summary>
        /// Does nothing in online mode. Otherwise, in its own context, it finds the first
        /// patch-cord order of this type that touches the port at either end, is Prospective,
        /// Current or PastDue, and matches the direction. It loads that order's ports, marks it
        /// done and saves.
        /// </summary>
        public static void OfflineFindToComplete(SmartPanelPort panelPort, bool isConnected)
        {
            if (!LicensingManager.Instance.IsServerOnlineMode())
            {
                using (var wrapper = new WebEntityWrapper())
                {
                    var context = wrapper.Context;
                    WorkOrderFF_SmartPatchCord wo = null;
                    int current = (int)WoStatus.Current;
                    int prospective = (int)WoStatus.Prospective;
                    int portId = panelPort.PortId;
                    wo = context.WorkOrders.OfType<WorkOrderFF_SmartPatchCord>().Include("PortConnection").FirstOrDefault(wob => (wob.PortConnection.Port1.PortId == portId || wob.PortConnection.Port2.PortId == portId) && 
                        (wob.Status == prospective || wob.Status == current || wob.Status == (int)WoStatus.PastDue) && wob.IsConnect == isConnected);
                    if (wo != null)
                    {
                        wo.PortConnection.LoadPorts();
                        wo.MakeDone(context, false);
                        context.SaveChanges();
                        
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the cord or the order is not found. A positive workOrderId selects an
        /// order by id alone; any other value selects the open order on this cord. For -1,
        /// Design(IsConnected, true) runs only when the order connects, or when it disconnects and
        /// the cord is designed; otherwise Design is skipped. Other values, such as 0 or 5, use
        /// Design(IsConnected, false).
        /// </summary>
        public static bool FindToComplete(int patchCordId, int workOrderId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var pc = PortConnectionManager.GetPatchCord(patchCordId, context);
                if (pc == null)
                    return false;
                WebEntities.LoadReference(pc.Port1Reference);
                WebEntities.LoadReference(pc.Port2Reference);
                WorkOrder wo = null;
                if (workOrderId > 0)
                {
                    wo = context.WorkOrders.Include("PortConnection").FirstOrDefault(t => t.WoID == workOrderId);
                }
                else
                {
                    wo = context.WorkOrders.Include("PortConnection").FirstOrDefault(t => t.PortConnection.Id == pc.Id && (t.Status == (int)WoStatus.Prospective || t.Status == (int)WoStatus.Current || t.Status == (int)WoStatus.PastDue));
                }
                if (wo == null)
                    return false;
                if (workOrderId == -1)
                {
                    if ((pc.IsDesigned && wo.IsConnect == false) || wo.IsConnect == true)
                        pc.Design(pc.IsConnected, true);
                }
                else
                    pc.Design(pc.IsConnected, false);
                // MakeDone is virtual, so the order found here completes through its own type's
                // logic before the save.
                wo.MakeDone(context, false);
                context.SaveChanges();
                return true;
            }
        }
        /// <summary>
        /// Completes at once when CheckPortUse confirms that the scanned ports already match the
        /// direction. Otherwise only a connect order can complete, either when the reported status
        /// is DeviceAndSwitch or when the CC port's channel is online and FullChannel. Each
        /// completion is saved right away.
        /// </summary>
        public override void CheckToComplete(OutletStatus? status, WebEntities context, bool isNew)
        {
            
            if (CheckPortUse())
            {
                MakeDone(context, isNew);
                context.SaveChanges();
            }
            else
            {
                var good = false;
                if (IsConnect != true) //Disconnect WO can only complete disconnected port
                    return;
                if (status.HasValue && status == OutletStatus.DeviceAndSwitch)
                    good = true;
                else
                {
                    // The channel is looked up by the CC port alone.
                    Channel returnValue = ChannelManager.Instance.GetChannel(GetCCPort().PortId, true);
                    if (returnValue != null && returnValue.OnlineChannel && returnValue.ChannelState == OutletServerStatus.FullChannel)
                    {
                        good = true;
                    }
                }
                if (good)
                {
                    MakeDone(context, isNew);
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// A side counts as scanned when its port implements IScannedPort and its panel has a
        /// scanner-port key. With no scanned side the result is false. Each scanned side must have
        /// a connection state equal to IsConnect. For example, a connect order whose PP side is
        /// scanned and connected and whose CC side is not scanned returns true.
        /// </summary>
        private bool CheckPortUse()
        {
            bool hasCC = GetCCPort() is IScannedPort && GetCCPort().GetPanel().ScannerPortReference.EntityKey != null;
            bool hasPP = GetPPPort() is IScannedPort && GetPPPort().GetPanel().ScannerPortReference.EntityKey != null;
            if (!hasCC && !hasPP)
            {
                return false;
            }
            if (hasPP)
            {
                if (GetPPPort().IsConnected != IsConnect)
                {
                    return false;
                }
            }
            if (hasCC)
            {
                if (GetCCPort().IsConnected != IsConnect)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// In offline mode the attach or detach is carried out here through Port1, and only when
        /// both ports are loaded. In every mode both LEDs are turned off and the order is marked
        /// Done with the current time as its completion date.
        /// </summary>
        public override void MakeDone(WebEntities context, bool isNew)
        {

            if (!LicensingManager.Instance.IsServerOnlineMode())
            {
                if (AssignedUserReference.EntityKey != null)
                {
                    WebEntities.LoadReference(AssignedUserReference);
                }

                if (PortConnection.Port1 != null && PortConnection.Port2 != null)
                {
                    if (IsConnect == true)
                        ((PortConnection.Port1 as SmartPanelPort)).CompletePatchCordAttach(PortConnection as PatchCord, context);
                    else
                        ((PortConnection.Port1 as SmartPanelPort)).DetachFrontPort(context, isWo: false);
                }
            }
            if (GetPPPort() != null)
            {
                GetPPPort().SendLedCommand(false);
            }
            if (GetCCPort() != null)
            {
                GetCCPort().SendLedCommand(false);
            }
            // The alarm is raised only when SetStatus returns true. A scanner id goes with it only
            // in online mode when a scanner key is set.
            var changeStatus = SetStatus(WoStatus.Done);
            StatusInScanner = 0;
            CompletionDate = DateTime.Now;
            if (changeStatus)
            {
                int? scannerID = null;
                if (LicensingManager.Instance.IsServerOnlineMode() && ScannerReference.EntityKey != null)
                {
                    WebEntities.LoadReference(ScannerReference);
                    scannerID = Scanner.EquipID;
                }
                NotifyManager.Instance.RaiseWoAlarm(scannerID, this, context);
            }

            // A new order skips SetChanges; an existing one is recorded as an update.
            if (!isNew)
            {
                SetChanges(context, ChangeStatus.Update);
            }
        }

        /// <summary>
        /// Acts only for a mixed order. It looks for another active connect order on the PP port
        /// when that port has more than one active order, and otherwise on the CC port. When the PP
        /// port has several orders, none of them a connect order, the CC port is not searched. The
        /// order found is cancelled in a separate context with the default cancelMixed of false, so
        /// the cancel does not recurse back here.
        /// </summary>
        private void CancelMixedWo(string details = "")
        {
            if (IsMixed)
            {

                WorkOrder wo = null;
                // Search for the connect WO
                if (GetPPPort().GetActiveWorkOrders().Count > 1)
                {
                    wo = GetPPPort().GetActiveWorkOrders().FirstOrDefault(w => w.WoID != this.WoID && w.IsConnect == true);
                }
                else
                {
                    if (GetCCPort().GetActiveWorkOrders().Count > 1)
                    {
                        wo = GetCCPort().GetActiveWorkOrders().FirstOrDefault(w => w.WoID != this.WoID && w.IsConnect == true);
                    }
                }
                if (wo != null)
                {
                    using (var wrapper = new WebEntityWrapper())
                    {
                        var context = wrapper.Context;
                        WebEntities.LoadReference(wo.PortConnectionReference);
                        WebEntities.LoadReference(wo.PortConnection.Port1Reference);
                        WebEntities.LoadReference(wo.PortConnection.Port2Reference);
                        wo.MakeCancel(context);
                        wo.Details = details;
                        context.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only in online mode. It lights the LED on each port after loading its rack
        /// equipment. StatusInScanner becomes 1, the value MakePastDue checks, when either LED
        /// command reports success.
        /// </summary>
        public void AddToScanner()
        {
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                if (GetPPPort() != null && GetPPPort() != null)
                {
                    var port = GetPPPort();
                    WebEntities.LoadReference(port.RackEquipmentReference);
                    if (port.SendLedCommand(true))
                    {
                        StatusInScanner = 1;
                    }
                }
                if (GetCCPort() != null && GetCCPort() != null)
                {
                    var port = GetCCPort();
                    WebEntities.LoadReference(port.RackEquipmentReference);
                    if (port.SendLedCommand(true))
                    {
                        StatusInScanner = 1;
                    }
                }
            }
        }

        /// <summary>
        /// When PortConnection is not loaded, the reference's source query runs and its result is
        /// not kept. Only Prospective and Current change here; every other status leaves the order
        /// as it is.
        /// </summary>
        public void Execute(WebEntities context)
        {

            if (PortConnection == null)
                PortConnectionReference.CreateSourceQuery().FirstOrDefault();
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
        /// In online mode a remove command goes to the scanner only when StatusInScanner is 1. The
        /// LEDs are then turned off and any paired connect order is cancelled with the overdue
        /// details, before the order becomes PastDue. The alarm carries the scanner id, or null
        /// when no scanner is set.
        /// </summary>
        public void MakePastDue(WebEntities context)
        {
            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                WebEntities.LoadReference(ScannerReference);
                if (StatusInScanner == 1)
                {
                    var cmd = new RemovePatchCordWorkOrderCommand(WoID);
                    ScannerManager.Instance.AddCommand(cmd, Scanner.EquipID);
                }
            }
            if (GetPPPort() != null)
                GetPPPort().SendLedCommand(false);
            if (GetCCPort() != null)
                GetCCPort().SendLedCommand(false);
            CancelMixedWo(string.Format(TranslationManager.GetMessage("WorkOrder_CancelDetails_OverDue"), WoID));

            SetStatus(WoStatus.PastDue);
            NotifyManager.Instance.RaiseWoAlarm(Scanner == null ? (int?)null : Scanner.EquipID, this, context);
        }


        /// <summary>
        /// Returns false in offline mode and true for an online disconnect order. For an online
        /// connect order it loads both ports through a source query and refuses when either end
        /// still has a patch cord.
        /// </summary>
        public bool CanExecute()
        {

            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                //In case of disconnect WO, ignore this check
                if (IsConnect == true)
                {
                    PortConnectionReference.CreateSourceQuery().Include("Port1").Include("Port2").ToList();
                    //if there are still Patch Cord connections (probably temporary), 
                    //then this scenario should be treated as a complete mux
                    if ((PortConnection.Port1.GetPatchCord(false) != null) || (PortConnection.Port2.GetPatchCord(false) != null))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only for a disconnect order with both ports present, when either port has more than
        /// one active order of this type, counting this one. For example, a PP port that holds this
        /// disconnect order and a connect order gives 2 &gt; 1, so the order is mixed.
        /// </summary>
        public bool IsMixed
        {
            get
            {
                if (GetPPPort() != null && GetCCPort() != null && IsConnect == false)
                {
                    var port1WorkOrders = GetPPPort().GetActiveWorkOrders();
                    if (port1WorkOrders.Count(wo => (wo is WorkOrderFF_SmartPatchCord)) > 1 || GetCCPort().GetActiveWorkOrders().Count(wo => (wo is WorkOrderFF_SmartPatchCord)) > 1)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
