/*
 * Passive-panel version of the BasePanelManager hooks, reached through a singleton. Passive panels
 * are loaded with their ports and may not change hardware version or hardware type. In online
 * mode, a passive panel on a scanner port must also keep its panel type and architecture. Clearing
 * a panel resets MAC and IP data on attached terminal equipment before detaching connections, and
 * scanner activation and LED control throw InvalidOperationException.
 */
using System;
using System.Linq;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;
using ServerLogic.Managers;

namespace ServerLogic
{
    public class PassivePanelManager : BasePanelManager
    {
        private static PassivePanelManager m_Instance = new PassivePanelManager();

        public static PassivePanelManager Instance
        {
            get { return m_Instance; }
        }

        protected override BasePanel GetPanel(int panelID, WebEntities context)
        {
            PassivePanel panel = context.RackEquipment.OfType<PassivePanel>().FirstOrDefault(s => s.EquipID == panelID);

            if(panel == null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_NotExists"), panelID));
            }

            panel.Ports.CreateSourceQuery().ToList();

            return panel;
        }

        public override void UpdatePanelVersion(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
        {
            // Unlike smart panels, a passive panel's version cannot be changed, so any difference
            // is rejected.
            if (attachedPanel.PanelVersion != panelToUpdate.PanelVersion)
            {
                throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_CannotChangePanelVersion"));
            }
        }

        protected override void ValidatePanelProperties(BasePanel panelToUpdate, BasePanel attachedPanel)
        {
            if (attachedPanel.HwType != panelToUpdate.HwType)
            {
                throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_CannotChangeHwType"));
            }

            if (LicensingManager.Instance.IsServerOnlineMode() && attachedPanel.ScannerPort != null)
            {
                if (attachedPanel.PanelType != panelToUpdate.PanelType ||
                    attachedPanel.HwType != panelToUpdate.HwType ||
                    attachedPanel.Architecture != panelToUpdate.Architecture)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachFromScanner"));
                }
            } 
        }

        protected override void ClearPanelPorts(BasePanel panel, WebEntities context)
        {
            foreach (var port in panel.Ports)
            {
                // Each port is expected to be a PassivePort; the cast throws for any other type.
                ITerminalEquip termEquip = ((PassivePort)port).AttachedTermEquipment(true, null);

                if (termEquip != null)
                {
                    (termEquip as Port).ClearMacIpOld();
                }
            }

            // Changes from ClearMacIpOld are saved before DetachAllConnections removes the links.
            context.SaveChanges();

            PortConnectionManager.DetachAllConnections(panel.Ports, context);
        }

        public override void ActivatePanel(int scannerPortID, bool isActive) { throw new InvalidOperationException(); }

        /// <summary>
        /// Empty on purpose for this type: there is no scanner state to undo when detaching.
        /// </summary>
        protected override void DetachFromScanner(WebEntities context, BasePanel panel) { }
        public override void SetPanelPortLed(int panelPortId, bool isLedOn) { throw new InvalidOperationException(); }
    }
}
