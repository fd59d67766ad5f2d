/*
 * Sets the contact panel's capacity and capability overrides, creates its ports and turns off its
 * lit LEDs. AddPorts numbers new ports from 1 up to the computed count, and each port copies the
 * panel's connector type, hardware type and architecture. ClearContactPanelLeds works in its own
 * context and records every port it switches off with ChangeMonitor before saving.
 */
using System.Linq;

namespace ServerLogic.Models
{
    public partial class ContactPanel
    {
        #region override

        public override int MaxNumOfPorts // Maximum number of ports can be occupied on the panel
        {
            get
            {
                // Copper hardware allows 24 ports, and every other HwType allows 48.
                if (HwType == (int)PanelHWType.Copper)
                    return 24;

                return 48;
            }
        }

        public override int MaxNumOfCassettes // Maximum number of cassettes can be occupied on the panel
        {
            get
            {
                // Only the LIUMPO panel version holds cassettes, up to 4; every other version
                // holds none.
                return PanelVersion == (int)ServerLogic.PanelVersion.LIUMPO ? 4 : 0; 
            }
        }

        public override bool ManagedInSiteLicense
        {
            get
            {
                return true;
            }
        }

        public override bool SupportsPatchCords
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region methods

        public override void AddPorts(WebEntities context)
        {
            // NumOfPorts is recomputed first, so the loop's bound ignores any earlier value; zero
            // or less adds no ports.
            NumOfPorts = CalculateNumOfPorts();

            for (int portNum = 1; portNum <= NumOfPorts; ++portNum)
            {
                var contactPort = new ContactPanelPort();
                contactPort.PortNum = portNum;
                contactPort.RackEquipment = this;
                contactPort.ConnectorType = ConnectorType;
                contactPort.HwType = HwType;
                contactPort.LedStatus = false;
                contactPort.IsConnected = false;
                contactPort.EnablePortUse = true;
                contactPort.Architecture = Architecture;
                context.AddToPorts(contactPort);
                // Changes are saved once per port, inside the loop.
                context.SaveChanges();
            }
        }

        public void ClearContactPanelLeds()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                // Only ports on this panel whose LED is lit are loaded.
                var contactPorts = (from p in context.Ports.OfType<ContactPanelPort>()
                                    where ((p.LedStatus == true) && (p.RackEquipment.EquipID == EquipID))
                                    select p).ToList();
                foreach (ContactPanelPort port in contactPorts)
                {
                    port.LedStatus = false;
                    // Each update is registered before the single SaveChanges below.
                    ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                }
                
                context.SaveChanges();
            }
        }

        #endregion
    }

}
