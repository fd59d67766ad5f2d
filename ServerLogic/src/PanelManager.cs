/*
 * Smart-panel version of the BasePanelManager hooks, reached through a singleton. It loads panels
 * with their ports and scanner port, checks that an update does not change hardware type, and
 * checks that an architecture change does not conflict with attached ports, patch cords or
 * patch-cord work orders. It also resets port state before connections are detached, removes patch
 * cords, and sends LED commands. Separate methods copy site-license panel ids onto the stored
 * panels, clear those ids, and turn a license response into an error message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;
using ServerLogic.Managers;

namespace ServerLogic
{
    public class PanelManager : BasePanelManager
    {
        private static PanelManager m_Instanse = new PanelManager();

        public static PanelManager Instance
        {
            get { return m_Instanse; }
        }

        protected override BasePanel GetPanel(int panelID, WebEntities context)
        {
            // Only SmartPanel rows match, so an id that belongs to another kind of equipment is
            // reported as a missing panel.
            var panel = context.RackEquipment.OfType<SmartPanel>().Include("ScannerPort").FirstOrDefault(s => s.EquipID == panelID);
            if (panel == null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_NotExists"), panelID));
            }

            // Runs the ports query so the port entities are loaded into the context and
            // panel.Ports can be walked later without a further load.
            panel.Ports.CreateSourceQuery().ToList();

            return panel;
        }

        public override void UpdateArchitecture(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
        {
            // Nothing is checked or changed when the architecture stays the same. This method
            // changes only the tracked entity and does not save.
            if (attachedPanel.Architecture != panelToUpdate.Architecture)
            {
                // The current architecture decides the check: an InterConnect panel may not switch
                // while ports are attached on both sides, and any other panel may not switch while
                // it has patch cords or smart patch-cord work orders.
                if (attachedPanel.Architecture == (int)ConnectType.InterConnect)
                {
                    // check if ports attached on back and front of panel.
                    attachedPanel.Ports.CreateSourceQuery().Include("Location").ToList();
                    if (attachedPanel.ArePortsAttached(Port.Side.Front) && attachedPanel.ArePortsAttached(Port.Side.Back))
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                    }
                }
                else
                {
                    // check that there are no patch cords at the panel
                    attachedPanel.Ports.CreateSourceQuery().ToList();
                    if (attachedPanel.Ports.OfType<SmartPanelPort>().FirstOrDefault(p => p.GetPatchCord(false) != null) != null)
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DisconnectPatchCords"));
                    }

                    if (WorkOrdersManager.Instance.GetWorkOrdersByRackEquipment(attachedPanel.EquipID, context).OfType<WorkOrderFF_SmartPatchCord>().Count() > 0)
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DisconnectPatchCords"));
                    }
                }
                attachedPanel.Architecture = panelToUpdate.Architecture;
            }
        }

        protected override void ValidatePanelProperties(BasePanel basePanelToUpdate, BasePanel attachedBasePanel)
        {
            var panel = basePanelToUpdate as SmartPanel;
            var attachedPanel = attachedBasePanel as SmartPanel;
            // Both panels must be SmartPanel; the error reports the id of the requested panel.
            if (panel == null || attachedPanel == null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_NotExists"), basePanelToUpdate.EquipID));
            }

            if (attachedPanel.HwType != panel.HwType)
            {
                throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_CannotChangeHwType"));
            }

            // In online mode, a panel attached to a scanner port must keep its panel type,
            // hardware type and architecture.
            if (LicensingManager.Instance.IsServerOnlineMode() && attachedPanel.ScannerPort != null)
            {
                if (attachedPanel.PanelType != panel.PanelType ||
                    attachedPanel.HwType != panel.HwType ||
                    attachedPanel.Architecture != panel.Architecture)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachFromScanner"));
                }
            }
        }

        public override void UpdatePanelVersion(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
        {
            if (attachedPanel.PanelVersion != panelToUpdate.PanelVersion)
            {
                // The stored procedure receives the enum name of the new version, and the entity
                // is updated and saved in the same step.
                context.PanelUpdateVersion(attachedPanel.EquipID, ((PanelVersion)panelToUpdate.PanelVersion).ToString());
                attachedPanel.PanelVersion = panelToUpdate.PanelVersion;
                context.SaveChanges();
            }
        }

        /// <summary>
        /// For each panel in the database whose EquipID appears as an IDInServer, copies the
        /// matching IDInLicense onto it. If two entries share an IDInServer, the first one in the
        /// array wins.
        /// </summary>
        public void UpdatePanelsSiteLicenseID(SiteLicenseManagerAuthorizedPanel[] panels)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                int[] panelsInServer = Array.ConvertAll(panels, p => p.IDInServer);
                WebEntities context = wrapper.Context;

                foreach (var equip in context.RackEquipment.Where(WebEntities.BuildContainsExpression<RackEquipment, int>(e => e.EquipID, panelsInServer)))
                {
                    var panel = equip as BasePanel;
                    panel.PanelIDInSiteLicense = panels.FirstOrDefault(p1 => p1.IDInServer == panel.EquipID).IDInLicense;
                }

                context.SaveChanges();
            }
        }

        public void ErasePanelsSiteLicenseID()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // Clears the site-license id on every panel that has one, and saves once at the
                // end.
                foreach (var panel in context.RackEquipment.OfType<BasePanel>().Where(p => p.PanelIDInSiteLicense != null))
                {
                    panel.PanelIDInSiteLicense = null;
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Ack means no error and returns null; NAckChannelLimit gets its own message, and every
        /// other result gets the generic license error.
        /// </summary>
        public string GetLicenseErrorMsg(LicenseResponseResult res)
        {
            if (res == LicenseResponseResult.Ack)
            {
                return null;
            }
            if (res == LicenseResponseResult.NAckChannelLimit)
            {
                return TranslationManager.GetException("Panel_UpdateFailed_ChannelsLimit");
            }

            return TranslationManager.GetException("Panel_UpdateFailed_LicenseError");
        }

        protected override void ClearPanelPorts(BasePanel panel, WebEntities context)
        {
            // Each port is cast to SmartPanelPort by the foreach, so a port of any other type
            // throws InvalidCastException.
            foreach (SmartPanelPort port in panel.Ports)
            {
                port.ChannelState = (int)OutletServerStatus.Unused;

                if (port is CopperPort)
                {
                    (port as CopperPort).ScannerStatus = null;
                }

                // The port-use update goes straight to the database, and only for scanned ports
                // currently marked connected.
                if (port is IScannedPort && (port as IScannedPort).IsConnected == true)
                {
                    context.PanelPortUpdatePortUse(port.PortId, (port as IScannedPort).EnablePortUse, false);
                }

                port.LedStatus = false;

                // The back-side outlet is found here, before DetachAllConnections runs, so that it
                // can be flagged for change tracking.
                OutletPort attachedOutletPort = port.GetAttachedPort(Port.Side.Back, true) as OutletPort;
                if (attachedOutletPort != null)
                {
                    ChangeMonitor.Instance.SetChange(context, attachedOutletPort, ChangeStatus.Update);
                }
            }

            // Port state is saved first, and then the connections are detached.
            context.SaveChanges();

            PortConnectionManager.DetachAllConnections(panel.Ports, context);
        }

        protected override void RemovePatchCords(BasePanel basePanel, WebEntities context)
        {
            var panel = basePanel as SmartPanel;
            if (!(basePanel is SmartPanel))
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_NotExists"), basePanel.EquipID));
            }

            // Each patch cord on the panel is detached with the false flag, and the removals are
            // saved together.
            IEnumerable<PatchCord> patchCords = PortConnectionManager.GetPanelPatchCords(panel.EquipID, context);
            foreach (var patchCord in patchCords)
            {
                PortConnectionManager.DetachPorts(patchCord, context, false);
            }

            context.SaveChanges();
        }

        protected override void SetPortLed(int panelPortId, bool isLedOn, WebEntities context)
        {
            var port = context.Ports.OfType<SmartPanelPort>().FirstOrDefault(pp => pp.PortId == panelPortId);
            if (port == null)
            {
                throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), panelPortId));
            }

            // Asking for the state the LED already has is an error, not a no-op.
            if (port.LedStatus == isLedOn)
            {
                throw new ArgumentNullException("Cannot set panel port " + panelPortId + " led to " + (isLedOn ? "On" : "Off"));
            }

            // Loads the port's equipment with its ports, and the smart panel's scanner port with
            // its scanner, into the context before SendLedCommand runs.
            port.RackEquipmentReference.CreateSourceQuery().Include("Ports").ToList();

            if (port.GetSmartPanel() != null)
            {
                port.GetSmartPanel().ScannerPortReference.CreateSourceQuery().Include("Scanner").ToList();
            }

            port.SendLedCommand(isLedOn);
        }
    }
}
