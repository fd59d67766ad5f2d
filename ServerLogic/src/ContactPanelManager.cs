/*
 * Contact-panel versions of the BasePanelManager hooks, reached through a single shared instance.
 * Panels are loaded with their scanner port and ports. Updates may not change version or hardware
 * type, and in online mode a scanner-attached panel must keep its type and architecture. Clearing
 * resets each port's partner address, port use and LED before detaching its connections, and the
 * LED hook switches one port's LED.
 */
using System;
using System.Linq;
using CommonServersLib.Translations;
using ServerLogic.Managers;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;

namespace ServerLogic
{
  public class ContactPanelManager : BasePanelManager
  {
    /// <summary>
    /// Created once when the class is first used and returned by Instance, so every caller shares
    /// this object.
    /// </summary>
    private static ContactPanelManager m_Instance = new ContactPanelManager();

    #region public properties

    public static ContactPanelManager Instance
    {
      get { return m_Instance; }
    }

    #endregion

    #region Panel Manage

    #region Virtual Methods

    protected override BasePanel GetPanel(int panelID, WebEntities context)
    {
      // Include pulls in the ScannerPort link, which ValidatePanelProperties checks against null.
      var panel = context.RackEquipment.OfType<ContactPanel>().Include("ScannerPort").FirstOrDefault(s => s.EquipID == panelID);
      if (panel == null)
        throw new InvalidOperationException(string.Format(TranslationManager.GetException("Panel_NotExists"), panelID));
      // Runs the query for the panel's ports so they are loaded into the context with the panel;
      // the list itself is thrown away.
      panel.Ports.CreateSourceQuery().ToList();
      return panel;
    }

    public override void UpdatePanelVersion(BasePanel panelToUpdate, BasePanel attachedPanel, WebEntities context)
    {
      // Only a check: a version mismatch throws and nothing is written.
      if (attachedPanel.PanelVersion != panelToUpdate.PanelVersion)
        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_CannotChangePanelVersion"));
    }

    protected override void ValidatePanelProperties(BasePanel panelToUpdate, BasePanel attachedPanel)
    {
      if (attachedPanel.HwType != panelToUpdate.HwType)
        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_CannotChangeHwType"));
      // The duplicate HwType test here is always true, so only panel type and architecture can
      // fail.
      if ((LicensingManager.Instance.IsServerOnlineMode()) && attachedPanel.ScannerPort != null)
      {
        //Comparison with null current should be without PanelVersion, because sometimes panelToUpdate don't contains PanelVersion
        if (!(((attachedPanel.PanelType == panelToUpdate.PanelType) && (attachedPanel.HwType == panelToUpdate.HwType) &&
             (attachedPanel.Architecture == panelToUpdate.Architecture))))
          throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachFromScanner"));
      }
    }

    protected override void ClearPanelPorts(BasePanel panel, WebEntities context)
    {
      // The explicit cast throws InvalidCastException for any port that is not a ContactPanelPort.
      foreach (ContactPanelPort port in panel.Ports)
      {
        var parnter = port.AttachedTermEquipment();
        if (parnter != null)
          (parnter as Port).ClearMacIpOld();
        // Only ports reported as connected get their port use cleared in the database.
        if ((port as IScannedPort)?.IsConnected == true)
          context.PanelPortUpdatePortUse(port.PortId, port.EnablePortUse, false);
        port.LedStatus = false;
      }
      // Saves the port changes before detaching connections, so both steps use the same context.
      context.SaveChanges();
      PortConnectionManager.DetachAllConnections(panel.Ports, context);
    }

    protected override void SetPortLed(int contactPanelPortId, bool isLedOn, WebEntities context)
    {
      var contactPanelPort = context.Ports.OfType<ContactPanelPort>().FirstOrDefault(cp => cp.PortId == contactPanelPortId);
      if (contactPanelPort == null)
        throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), contactPanelPortId));
      // Asking for the LED state it already has is an error, not a no-op.
      if (contactPanelPort.LedStatus == isLedOn)
        throw new ArgumentNullException("Cannot set panel port " + contactPanelPortId + " led to " + ((isLedOn) ? "On" : "Off"));
      contactPanelPort.SendLedCommand(isLedOn, false);
    }

    #endregion

    #endregion
  }
}
