/*
 * Models a work order that attaches or detaches a panel on one scanner port, and drives it through
 * the Current, Done and Cancelled states. A constructor links the port and its scanner through
 * Create. AddToScanner queues a scan command and marks the order as sent to the scanner.
 * FindToComplete and FindToCancel each run in their own context, find the port's Current order,
 * and either complete it through CheckToComplete or detach the panel. CheckToComplete checks that
 * the panel matches the port, queues an attach command (with a site-license check when the panel
 * needs one) and then calls MakeDone. MakeCancel undoes the scan command and the panel link.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Models
{
    [Serializable]
    [DataContract(IsReference = true)]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="ScannerPortPanelWorkOrder")]
    public class ScannerPortPanelWorkOrder : WorkOrder
    {
        #region Factory Method
        /// <summary>
        /// Create a new ScannerPortPanelWorkOrder object.
        /// </summary>
        /// <param name="woID">Initial value of the WoID property.</param>
        /// <param name="status">Initial value of the Status property.</param>
        /// <param name="startDate">Initial value of the StartDate property.</param>
        public static ScannerPortPanelWorkOrder CreateScannerPortPanelWorkOrder(global::System.Int32 woID, global::System.Int32 status, global::System.DateTime startDate)
        {
            ScannerPortPanelWorkOrder scannerPortPanelWorkOrder = new ScannerPortPanelWorkOrder();
            scannerPortPanelWorkOrder.WoID = woID;
            scannerPortPanelWorkOrder.Status = status;
            scannerPortPanelWorkOrder.StartDate = startDate;
            return scannerPortPanelWorkOrder;
        }
        #endregion

        #region Constructors
        public ScannerPortPanelWorkOrder()
        {
        }

        /// <summary>
        /// Looks the port up by ID in the given context and throws with a translated message when
        /// it is not found, so Create is only reached with a loaded port.
        /// </summary>
        public ScannerPortPanelWorkOrder(int scannerPortID, bool isConnect,
        int createdUser, int assignedUser, string details, WebEntities context)
            : base(isConnect, createdUser, assignedUser, details, context, false)
        {
            ScannerPort scannerPort = ScannerPort.GetScannerPort(scannerPortID,context);
            if (scannerPort == null)
            {
                throw new ArgumentNullException(
                    String.Format(
                        TranslationManager.GetException("ScannerPort_NotExists"),
                        scannerPortID));
            }
            Create(scannerPort);
        }

        public ScannerPortPanelWorkOrder(ScannerPort scannerPort, bool isConnect,
        int createdUser, int assignedUser, string details, WebEntities context) :
            base(isConnect, createdUser, assignedUser, details, context, false)
        {
            Create(scannerPort);
        }

        /// <summary>
        /// Always links the port. Scanner, both dates and the Current status are set only when the
        /// port's scanner reference loads to a non-null scanner, so a port without a scanner leaves
        /// those fields untouched.
        /// </summary>
        private void Create(ScannerPort scannerPort)
        {
            ScannerPort = scannerPort;
            WebEntities.LoadReference(scannerPort.ScannerReference);
            if (scannerPort.Scanner != null)
            {
                Scanner = scannerPort.Scanner;
                // Start and due dates are taken from separate DateTime.Now reads, so they can
                // differ by a tick.
                StartDate = DateTime.Now;
                DueDate = DateTime.Now;
                SetStatus(WoStatus.Current);
                StatusInScanner = 0; // notice!
            }

            
        }
        #endregion

        /// <summary>
        /// Sets Done, clears StatusInScanner and stamps the completion time. An update change is
        /// recorded only when isNew is false, so a brand-new order is not flagged as updated here.
        /// </summary>
        public override void MakeDone(WebEntities context, bool isNew)
        {
            SetStatus(WoStatus.Done);
            StatusInScanner = 0; // notice!
            CompletionDate = DateTime.Now;

            if (!isNew)
            {
                SetChanges(context, ChangeStatus.Update);
            }
        }

        public override void MakeCancel(WebEntities context, bool cancelMixed = false)
        {
            // Check if exsits in Scanner
            if (StatusInScanner == (int)WoInScanner.InScanner)
            {
                // A reversing scan command is sent only for an order whose command was already
                // queued to the scanner.
                WebEntities.LoadReference(ScannerReference);

                Scanner scanner =
                ScannerManager.Instance.GetScanner(Scanner.EquipID, context);

                AddToScanner(false); // notice- as an isConnect- opposite to scannerPortPanelWo !!
            }

            SetStatus(WoStatus.Cancelled);
            // Cancelling clears CompletionDate, while MakeDone stamps it.
            CompletionDate = null;

            WebEntities.LoadReference(ScannerPort.BasePanelReference);
            // Everything below runs only while a panel is still linked to the port; with no panel,
            // the status change is neither flagged nor saved here.
            if (ScannerPort.BasePanel != null)
            {
                //cancel the change from the panels side

                if (ScannerPort.BasePanel is ContactPanel)
                {
                    // For a contact panel, every port on it that has a front-side attached port is
                    // flagged, together with that attached port, so both ends of each live
                    // connection are reported as updated.
                    int contactPanelId = (ScannerPort.BasePanel as ContactPanel).EquipID;

                    var cPorts = context.Ports.OfType<ContactPanelPort>()
                                .Include("RackEquipment")
                                .Where(p => p.RackEquipment.EquipID == contactPanelId)
                                .ToList();

                    foreach (var contactPanelPort in cPorts)
                    {
                        Port connectedPort = contactPanelPort.GetAttachedPort(Port.Side.Front, false);

                        if (connectedPort != null)
                        {
                            ChangeMonitor.Instance.SetChange(context, contactPanelPort,
                                             ChangeStatus.Update);
                            ChangeMonitor.Instance.SetChange(context, connectedPort,
                                             ChangeStatus.Update);
                        }
                    }
                }

                // The panel is flagged before the link is cleared, so the change is recorded
                // against the panel the port was using.
                ChangeMonitor.Instance.SetChange(context, ScannerPort.BasePanel,
                                             ChangeStatus.Update);
                ScannerPort.BasePanel = null;
                ScannerPort.SendLedCommand(false);
                SetChanges(context, ChangeStatus.Update);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Returns false while a panel is attached to the port, or while any other order on the
        /// same port is Current, Prospective or PastDue. This order is skipped by comparing WoID.
        /// </summary>
        public override bool CanBeUpdated(WebEntities context)
        {
            // Runs the port reference's source query with BasePanel and WorkOrders included, so
            // those related objects are fetched before the checks below read them.
            var scanner=ScannerPortReference.CreateSourceQuery().Include("BasePanel").Include("WorkOrders").ToList();

            if (ScannerPort.BasePanel != null && ScannerPort.IsAttached == true)
            {
                return false;
            }

            var scannerPortWorkOrder = ScannerPort.WorkOrders.
                FirstOrDefault(wo => wo.WoID != WoID && (wo.Status == (int)WoStatus.Current ||
                    wo.Status == (int)WoStatus.Prospective ||
                    wo.Status == (int)WoStatus.PastDue));

            if (scannerPortWorkOrder != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the order's own IsConnect, which must have a value. MakeCancel calls the private
        /// overload with false instead.
        /// </summary>
        public void AddToScanner()
        {
            AddToScanner(IsConnect.Value);
        }

        /// <summary>
        /// Nothing is queued, and StatusInScanner is left as it was, when either the scanner or the
        /// port fails to load.
        /// </summary>
        private void AddToScanner(bool isConnect)
        {
            WebEntities.LoadReference(ScannerReference);
            if (Scanner != null)
            {
                // The scanner's LEDs are switched off before the new scan command is queued.
                Scanner.SetLedsToOff();

                WebEntities.LoadReference(ScannerPortReference);
                if (ScannerPort != null)
                {
                    ScannerPortScanCommand command = new ScannerPortScanCommand(
                        ScannerPort.PortNum,
                        (ScannerPortType)ScannerPort.Type, isConnect);

                    ScannerManager.Instance.AddCommand(command, Scanner.EquipID);
                    // Marks the order as sent, so a later MakeCancel knows it has to queue a
                    // reversing command.
                    StatusInScanner = (int)WoInScanner.InScanner;
                }
            }
        }


        //-----------------TECHNICAIN FUNCTIONS--------
        public static void FindToComplete(ScannerPort port)
        {
            // Uses a context of its own. At most one Current order for the port is handled, namely
            // the first one the query returns.
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                int current = (int)WoStatus.Current;
                ScannerPortPanelWorkOrder wo = null;

                wo = context.WorkOrders.OfType<ScannerPortPanelWorkOrder>()
                        .Include("ScannerPort.BasePanel")
                        .FirstOrDefault(
                            order => order.ScannerPort.ScannerPortID == port.ScannerPortID &&
                                 order.Status == current);

                if (wo == null)
                {
                    return;
                }
                else
                {
                    try
                    {
                        // Passes a null outlet status and isNew false, so MakeDone records an
                        // update change for the found order.
                        wo.CheckToComplete(null,context, false);
                        ChangeMonitor.Instance.SetChange(context, wo.ScannerPort.BasePanel,
                        ChangeStatus.Update);
                        context.SaveChanges();
                        NotifyManager.Instance.RaiseWoAlarm(port.Scanner.EquipID, wo, context);
                        // After saving, G2Smart panels also get their switch-port changes updated
                        // by the panel's EquipID.
                        if (wo.ScannerPort.BasePanel.PanelVersion == (int)PanelVersion.G2Smart)
                        {
                            context.UpdatePanelSwitchPortsChanges(wo.ScannerPort.BasePanel.EquipID);
                        }
                    }
                    catch (HwTypeException)
                    {
                        // When CheckToComplete throws a hardware mismatch, it is only logged.
                        // SaveChanges above is then never reached, so nothing from this context is
                        // saved.
                        LogDebug.WriteDebug(ConfigurationManager.Instance.IsDebugLogEnabled,
                            String.Format(
                                TranslationManager.GetException("Panel_CannotAttachInvalidTypes"),
                                port.PanelHWType,
                                ((PanelHWType)(byte)port.BasePanel.HwType).ToString()));
                    }
                    catch(LicensingException lex)
                    {
                        // A rejected site license is turned into a licensing alarm carrying the
                        // response result, and nothing is saved.
                        NotifyManager.Instance.RaiseLicensingAlarm(lex.Result);
                    }
                }
            }
        }

        /// <summary>
        /// Does not cancel the order itself. When a Current order exists for the port, it detaches
        /// the panel from the port instead.
        /// </summary>
        public static void FindToCancel(ScannerPort port)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                int current = (int)WoStatus.Current;

                ScannerPortPanelWorkOrder wo =
                    context.WorkOrders.OfType<ScannerPortPanelWorkOrder>()
                        .Include("ScannerPort.BasePanel")
                        .FirstOrDefault(
                            order => order.ScannerPort.ScannerPortID == port.ScannerPortID &&
                                 order.Status == current);

                if (wo != null)
                    port.DisattachPanel(true,context);
            }
        }


        /// <summary>
        /// The command is sent only when the requested state differs from the port's attached
        /// state. If a panel is present, MakeDone is then called whether or not anything was sent.
        /// </summary>
        public override void CheckToComplete(OutletStatus? status,WebEntities context, bool isNew)
        {
            if (IsConnect != this.ScannerPort.IsAttached) //the attach state is changed
            {
                WebEntities.LoadReference(ScannerPort.BasePanelReference);

                // Panels that are neither SmartPanel nor ContactPanel keep the CrossConnect
                // default. The other two take their Architecture value as the connect type.
                ConnectType panelConnectType = ConnectType.CrossConnect;

                // With no panel linked, the method returns before MakeDone, so the order stays in
                // its current status.
                if (ScannerPort.BasePanel == null)
                    return;

                if (ScannerPort.BasePanel is SmartPanel)
                {
                    int? panelArc = (ScannerPort.BasePanel as SmartPanel).Architecture;

                    panelConnectType = (ConnectType)(byte)panelArc;
                }

                if (ScannerPort.BasePanel is ContactPanel)
                {
                    int? panelArc = (ScannerPort.BasePanel as ContactPanel).Architecture;
                    panelConnectType = (ConnectType)(byte)panelArc;
                }


                // The panel's hardware type and version must both equal those configured on the
                // port. Any matching failure from VerifyScannerPortAndPanelMatching is also turned
                // into HwTypeException, which FindToComplete catches.
                if ((byte)ScannerPort.BasePanel.HwType != (byte)ScannerPort.PanelHWType.Value)
                {
                    throw new HwTypeException();
                }

                if (ScannerPort.BasePanel.PanelVersion != ScannerPort.PanelVersion.Value)
                {
                    throw new HwTypeException();
                }

                try
                {
                    ScannerPort.VerifyScannerPortAndPanelMatching(ScannerPort.BasePanel);
                }
                catch
                {
                    throw new HwTypeException();
                }


                WebEntities.LoadReference(ScannerPort.ScannerReference);

                var command = new ScannerPortAttachCommand
                          (
                              ScannerPort.PortNum,
                              (ScannerPortType)(byte)ScannerPort.Type,
                              IsConnect.Value,
                              panelConnectType,
                              Scanner,
                              ScannerPort.BasePanel.NumOfPorts
                          );

                // The license check runs before the command is queued. A response other than Ack
                // throws, so the scanner never gets the command.
                if (ScannerPort.BasePanel.ManagedInSiteLicense)
                {
                    LicenseResponseResult licRes =
                        command.AddToLicenseSite(
                        (EquipmentType)ScannerPort.BasePanel.EquipType);
                    if (licRes != LicenseResponseResult.Ack)
                    {
                        throw new LicensingException(licRes);
                    }
                }
                // The command is addressed by the scanner's EquipID, taken from the scanner
                // reference loaded just above.
                ScannerManager.Instance.AddCommand(command,
                                                        ScannerPort.Scanner.EquipID);


                //Update ScannerID on the panels patchcord ports
                ScannerPort.SetScannerIdToPatchCords(ScannerPort.BasePanel);

                // The panel is activated only when connecting. On disconnect only the command and
                // the patch-cord scanner IDs are updated.
                if (IsConnect == true) {
                    ScannerPort.ActivatePanel(true);
                }
            }
            MakeDone(context, isNew);
        }
    }
}
