/*
 * Drives panel update, deletion, scanner attach/detach, activation and LED commands, while
 * subclasses supply how a panel is loaded, validated and has its ports cleared. UpdatePanel runs
 * on the caller's context: it reloads the panel, validates it, then applies version, license,
 * architecture, type, connector and LED changes in that order. Every other instance or static
 * operation opens its own WebEntityWrapper context and disposes it when done. DeletePanel clears
 * ports, patch cords and work orders, records a change, detaches the panel from its scanner and
 * deletes its ports, retrying the final save once after a concurrency conflict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerLogic.Models;
using System.Data;
using System.Data.Objects;
using ServerLogic.SiteLicenseService;

namespace ServerLogic.Managers
{
    public abstract class BasePanelManager
    {
        /// <summary>
        /// Loads the panel by ID within the given context; the rest of this class works on the
        /// returned tracked entity.
        /// </summary>
        protected abstract BasePanel GetPanel(int panelID, WebEntities context);
        /// <summary>
        /// Runs before any property is changed, so a throw here leaves the attached panel
        /// untouched.
        /// </summary>
        protected abstract void ValidatePanelProperties(BasePanel panelToUpdate, BasePanel attachedPanel);
        protected abstract void ClearPanelPorts(BasePanel panel, WebEntities context);

        public BasePanel UpdatePanel(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
        {
            // The passed attachedPanel is used only for its EquipID; the tracked copy from this
            // context is what gets modified and returned.
            attachedPanel = GetPanel(attachedPanel.EquipID, context);
            ValidatePanelProperties(panelToUpdate, attachedPanel);
            UpdatePanelProperties(panelToUpdate, attachedPanel, context);
            return attachedPanel;
        }

        public void DeletePanel(int panelID)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                var panel = GetPanel(panelID, context);

                List<WorkOrder> workOrders = new List<WorkOrder>();
                if (panel != null)
                {
                    // Both queries load every port and port connection into the context so
                    // relationship fix-up fills the panel's navigation collections before
                    // ClearPanelPorts and RemovePatchCords walk them.
                    context.Ports.ToList();
                    context.PortConnections.ToList();
                    ClearPanelPorts(panel, context);
                    RemovePatchCords(panel, context);
                    // The deleted work orders are kept so the concurrency handler below can
                    // refresh them.
                    workOrders = WorkOrdersManager.Instance.DeleteWorkOrdersByRackEquipment(panel, context);
                    if (panel != null)
                    {
                        // The change record is saved while the panel still has its ports and
                        // scanner link, before DetachFromScanner and DeletePorts run.
                        ChangeMonitor.Instance.SetChange(context, panel, ChangeStatus.Update);
                        context.SaveChanges();
                    }

                    DetachFromScanner(context, panel);
                    panel.DeletePorts(context);
                }

                // When no panel was found, this save runs with nothing pending from this method.
                try
                {
                    context.SaveChanges();
                }
                catch (OptimisticConcurrencyException)
                {
                    foreach (WorkOrder workOrder in workOrders)
                    {
                        context.Refresh(RefreshMode.StoreWins, workOrder);
                    }
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Attaching / Detaches a panel to a port on BaseScanner.
        /// </summary>
        /// <param name="scannerPortID">Id of the port ot attach/detach panel from/to</param>
        /// <param name="basePanelID">Id of the panel to attach</param>
        /// <param name="createdUserId">Id of the user that created the WorkOrder</param>
        /// <param name="assignedUserId">Id of the user that will handle this WorkOrder</param>
        /// <param name="isAttach">if true -> attach, otherwise detach</param>
        public static void AttachBasePanelToScanner(int scannerPortID, int basePanelID, int createdUserId, int assignedUserId, string details, bool isAttach, bool isActive, bool isWorkOrder)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                ScannerPort scannerPort = ScannerPort.GetScannerPort(scannerPortID, context);
                if (scannerPort == null)
                {
                    throw new ArgumentNullException(String.Format(CommonServersLib.Translations.TranslationManager.GetException("ScannerPort_NotExists"), scannerPortID));
                }

                var panel = context.RackEquipment.OfType<BasePanel>().FirstOrDefault(bp => bp.EquipID == basePanelID);
                // Passive panels are rejected for both attach and detach.
                if (panel is PassivePanel)
                {
                    throw new InvalidOperationException(CommonServersLib.Translations.TranslationManager.GetException("ScannerPort_CannotAttachPassivePanel"));
                }

                // An unknown basePanelID changes nothing here, but when isWorkOrder is true the
                // work order below is still created.
                if (isAttach)
                {
                    if (panel != null)
                    {
                        scannerPort.AttachBasePanel(basePanelID, isWorkOrder, isActive, context);
                    }
                }
                else
                {
                    // Detach is chosen by panel type: smart panels and contact panels use
                    // different scanner-port calls, and any other type is left as is.
                    if (panel != null && panel is SmartPanel)
                    {
                        scannerPort.DisattachPanel(isWorkOrder, context);
                    }
                    else if (panel != null && panel is ContactPanel)
                    {
                        scannerPort.DisattachContactPanel(isWorkOrder, context);
                    }
                }
            }

            // The work order is written in its own context after the attach/detach context has
            // been disposed.
            if (isWorkOrder)
            {
                CreateWorkOrderScannerBasePanel(scannerPortID, createdUserId, assignedUserId, details, isAttach);
            }
            
        }

        /// <summary>
        /// Creates a worker WO between base scanner to base panel.
        /// </summary>
        private static void CreateWorkOrderScannerBasePanel(int scannerPortID, int createdUserId, int assignedUserId, string details, bool isAttach)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // The work order is added and saved first, and its change record is written by a
                // second save.
                ScannerPortPanelWorkOrder workOrder = new ScannerPortPanelWorkOrder(scannerPortID, isAttach, createdUserId, assignedUserId, details, context);

                context.AddToWorkOrders(workOrder);
                context.SaveChanges();

                workOrder.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }

        public virtual void ActivatePanel(int scannerPortID, bool isActive)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // Looks the port up directly in ScannerPorts, and throws the same
                // ArgumentNullException as AttachBasePanelToScanner when it is missing.
                ScannerPort scannerPort = context.ScannerPorts.FirstOrDefault(s => s.ScannerPortID == scannerPortID);
                if (scannerPort == null)
                {
                    throw new ArgumentNullException(String.Format(CommonServersLib.Translations.TranslationManager.GetException("ScannerPort_NotExists"), scannerPortID));
                }

                scannerPort.ActivatePanel(isActive);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Passes false to the scanner-port detach, as DeletePanel does for every deleted panel
        /// that has a scanner port.
        /// </summary>
        protected virtual void DetachFromScanner(WebEntities context, BasePanel panel)
        {
            if (panel.ScannerPort != null)
            {
                panel.ScannerPort.DisattachPanelFromScanner(false, context);
            }
        }

        public void SetPanelLed(int panelId, bool isLedOn)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                BasePanel panel = GetPanel(panelId, context);
                // No command is queued when the panel has no scanner port or the port has no
                // scanner.
                if (panel.ScannerPort != null)
                {
                    ScannerPort scannerPort = panel.ScannerPort;
                    // Loads the Scanner reference so its EquipID is available to address the
                    // command.
                    WebEntities.LoadReference(scannerPort.ScannerReference);
                    if (scannerPort.Scanner != null)
                    {
                        // The port type is cast through byte to ScannerPortType; the command goes
                        // to the scanner's queue rather than being sent here.
                        PanelLedCommand logicCommand = new PanelLedCommand(scannerPort.PortNum, (ScannerPortType)(byte)scannerPort.Type, isLedOn);
                        ScannerManager.Instance.AddCommand(logicCommand, scannerPort.Scanner.EquipID);
                    }
                }
            }
        }

        /// <summary>
        /// SetPortLed is empty in this class, so this does nothing unless a subclass overrides it.
        /// </summary>
        public virtual void SetPanelPortLed(int panelPortId, bool isLedOn)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                SetPortLed(panelPortId, isLedOn, context);
            }
        }

        protected virtual void UpdatePanelProperties(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
        {
            if (panelToUpdate == null || attachedPanel == null)
            {
                throw new InvalidOperationException(string.Format(CommonServersLib.Translations.TranslationManager.GetException("Panel_NotExists"), panelToUpdate.EquipID));
            }

           
            UpdatePanelVersion(panelToUpdate, attachedPanel, context);

            // The site license is updated only when the server is not in online mode; in that case
            // panelToUpdate.Architecture must have a value, or .Value throws.
            if (!LicensingManager.Instance.IsServerOnlineMode())
            {
                // A panel with no license ID sends 0, and the call can return a new ID through
                // ref; for example, null becomes 0, the service returns 57, and 57 is stored
                // below.
                int siteLicensePanelID = attachedPanel.PanelIDInSiteLicense ?? 0;
                var res = LicensingManager.Instance.UpdatePanelInSiteLicense(ref siteLicensePanelID, panelToUpdate.EquipID, panelToUpdate.PanelType, panelToUpdate.Architecture.Value, panelToUpdate.NumOfPorts);
                // A non-Ack result throws before architecture, type or connector changes are
                // applied.
                var errorMsg = GetLicenseErrorMsg(res);
                if (!string.IsNullOrEmpty(errorMsg))
                {
                    throw new InvalidOperationException(errorMsg);
                }

                if ((attachedPanel.PanelIDInSiteLicense == null || attachedPanel.PanelIDInSiteLicense != siteLicensePanelID))
                {
                    attachedPanel.PanelIDInSiteLicense = siteLicensePanelID;
                }
            }

            UpdateArchitecture(panelToUpdate, attachedPanel, context);
            UpdatePanelType(panelToUpdate, attachedPanel);

            // A connector type change is copied to every port, and each port gets its own update
            // change record.
            if (attachedPanel.ConnectorType != panelToUpdate.ConnectorType)
            {
                foreach (var port in attachedPanel.Ports)
                {
                    if (attachedPanel.ConnectorType != panelToUpdate.ConnectorType)
                    {
                        port.ConnectorType = panelToUpdate.ConnectorType;
                    }

                    ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                }
                attachedPanel.ConnectorType = panelToUpdate.ConnectorType;
            }

            attachedPanel.LedColor = panelToUpdate.LedColor;

            // On UpdateException, duplicate change records are deleted and the method continues
            // without saving again.
            try
            {
                context.SaveChanges();
            }
            catch (UpdateException)
            {
                ChangeMonitor.Instance.DeleteDuplicateChanges(context);
            }
            
            // These two assignments come after the save, so they reach the store only on a later
            // SaveChanges of the same context.
            attachedPanel.PanelType = panelToUpdate.PanelType;
            attachedPanel.ModelNumber = panelToUpdate.ModelNumber;
        }

        public virtual void UpdatePanelType(BasePanel panelToUpdate, BasePanel attachedPanel)
        {
            // Changing type is blocked only when Architecture is 0 and some port has a back-side
            // attachment.
            if (attachedPanel.PanelType != panelToUpdate.PanelType)
            {
                if (attachedPanel.Architecture == 0)
                {
                    // Loading ports with Location lets ArePortsAttached inspect them without
                    // further lazy loads.
                    attachedPanel.Ports.CreateSourceQuery().Include("Location").ToList();
                    if (attachedPanel.ArePortsAttached(Port.Side.Back))
                    {
                        throw new InvalidOperationException(CommonServersLib.Translations.TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                    }
                }
            }
        }

        public virtual void UpdateArchitecture(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
        {
            // A null and a set architecture count as different, so a null current value takes the
            // else branch.
            if (attachedPanel.Architecture != panelToUpdate.Architecture)
            {
                // Leaving CrossConnect is blocked only when ports are attached on both the front
                // and the back.
                if (attachedPanel.Architecture != null && attachedPanel.Architecture == (int)ConnectType.CrossConnect)
                {

                    attachedPanel.Ports.CreateSourceQuery().Include("Location").ToList();
                    if (attachedPanel.ArePortsAttached(Port.Side.Front) && attachedPanel.ArePortsAttached(Port.Side.Back))
                    {
                        throw new InvalidOperationException(CommonServersLib.Translations.TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                    }
                }
                else
                {
                    // Leaving any other architecture is blocked by any port with a patch cord from
                    // GetPatchCord(false) or by any panel-to-panel work order on this equipment.
                    attachedPanel.Ports.CreateSourceQuery().ToList();
                    if (attachedPanel.Ports.FirstOrDefault(p => p.GetPatchCord((false)) != null) != null)
                    {
                        throw new InvalidOperationException(CommonServersLib.Translations.TranslationManager.GetException("Panel_UpdateFailed_DisconnectPatchCords"));
                    }
                    if (WorkOrdersManager.Instance.GetWorkOrdersByRackEquipment(attachedPanel.EquipID, context).OfType<WorkOrderFF_PanelPanel>().Count() > 0)
                    {
                        throw new InvalidOperationException(CommonServersLib.Translations.TranslationManager.GetException("Panel_UpdateFailed_DisconnectPatchCords"));
                    }
                }

                attachedPanel.Architecture = panelToUpdate.Architecture;

            }
        }

        /// <summary>
        /// Empty hook, run first in UpdatePanelProperties before licensing and architecture checks.
        /// </summary>
        public virtual void UpdatePanelVersion(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
        {
        }


        /// <summary>
        /// Ack maps to null, which callers treat as success; the channel-limit result gets its own
        /// message, and every other result gets the general license error.
        /// </summary>
        public string GetLicenseErrorMsg(LicenseResponseResult res)
        {
            if (res == LicenseResponseResult.Ack)
            {
                return null;
            }
            if (res == LicenseResponseResult.NAckChannelLimit)
            {
                return CommonServersLib.Translations.TranslationManager.GetException("Panel_UpdateFailed_ChannelsLimit");
            }
            else
            {
                return CommonServersLib.Translations.TranslationManager.GetException("Panel_UpdateFailed_LicenseError");
            }
        }
        /// <summary>
        /// Empty hook called by DeletePanel after ClearPanelPorts.
        /// </summary>
        protected virtual void RemovePatchCords(BasePanel panel, WebEntities context)
        {
        }

        /// <summary>
        /// Empty hook used by SetPanelPortLed; the context is disposed right after it returns.
        /// </summary>
        protected virtual void SetPortLed(int panelPortId, bool isLedOn, WebEntities context)
        {
        }
    }
}
