/*
 * Entity for a smart patch panel stored through WebEntities, which creates the panel's port rows,
 * resets channel and scanner state for groups of panels, and turns off port LEDs. AddPorts writes
 * one port per position into the caller's context. ClearChannelStates and ClearPanelLeds open
 * their own context through WebEntityWrapper and save once at the end. SetLedsToOff works on this
 * instance's Ports collection and hands the LED change to PanelManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;

namespace ServerLogic.Models
{
    [Serializable()]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "SmartPanel")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public class SmartPanel : BasePanel
    {
        public static SmartPanel CreateSmartPanel(int equipID,
            int equipType,
            int numOfPorts,
            int hwType,
            int connectorType,
            int panelType,
            int ledColor)
        {
            return new SmartPanel
            {
                EquipID = equipID,
                EquipType = equipType,
                NumOfPorts = numOfPorts,
                HwType = hwType,
                ConnectorType = connectorType,
                PanelType = panelType,
                LedColor = ledColor
            };
        }

        public override int MaxNumOfPorts
        {
            get { return 24; }
        }

        public override bool ManagedInSiteLicense
        {
            get { return true; }
        }

        public override bool SupportsPatchCords
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// NumOfPorts is recomputed first, so the loop creates ports numbered 1 to NumOfPorts; a
        /// count of zero creates none. SaveChanges runs inside the loop, once for each port added.
        /// </summary>
        public override void AddPorts(WebEntities context)
        {
            NumOfPorts = CalculateNumOfPorts();

            for (int i = 1; i <= NumOfPorts; i++)
            {
                // Copper is the default. Fiber hardware is checked before the G2Smart version, so
                // a fiber panel always gets fiber ports. Fiber and G2 ports start not connected
                // and enabled for use.
                SmartPanelPort port = new CopperPort();

                if ((byte)HwType == (byte)PanelHWType.FiberOptics)
                {
                    port = new FiberPort();
                    (port as IScannedPort).IsConnected = false;
                    (port as IScannedPort).EnablePortUse = true;
                }
                else if ((byte)this.PanelVersion.Value == (byte)ServerLogic.PanelVersion.G2Smart)
                {
                    port = new G2Port();
                    (port as IScannedPort).IsConnected = false;
                    (port as IScannedPort).EnablePortUse = true;
                }

                port.PortNum = i;
                port.RackEquipment = this;
                port.Architecture = Architecture;
                port.ConnectorType = ConnectorType;
                // Only copper ports get channel scanning enabled, while every new port starts as
                // Unused.
                if (port is CopperPort)
                    (port as CopperPort).EnableChannelScan = true;
                port.ChannelState = (int)OutletServerStatus.Unused;

                context.AddToPorts(port);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Marks each copper port on the listed panels as Undefined and clears its ScannerStatus,
        /// with a single SaveChanges for all of them.
        /// </summary>
        public static void ClearChannelStates(List<int> panelIds)
        {
            using (WebEntityWrapper container = new WebEntityWrapper())
            {
                WebEntities context = container.Context;
                foreach (var port in context.Ports.OfType<CopperPort>().Include("RackEquipment").Where(WebEntities.BuildContainsExpression<CopperPort, int>(x => x.RackEquipment.EquipID, panelIds)))
                {
                    port.ChannelState = (int)OutletServerStatus.Undefined;
                    port.ScannerStatus = default(int?);
                }

                context.SaveChanges();
            }
        }
        public static void ClearAttachedSwPorts(List<int> panelIds)
        {

        }

        /// <summary>
        /// Returns null when no SmartPanel has this ID; ScannerPort is loaded eagerly with the
        /// panel.
        /// </summary>
        public static SmartPanel GetPanel(int panelID, WebEntities context)
        {
            return context.RackEquipment.OfType<SmartPanel>().Include("ScannerPort").Where(p => p.EquipID == panelID).FirstOrDefault();
        }


        /// <summary>
        /// Only the first lit port found is switched off through PanelManager; any other lit ports
        /// stay as they are.
        /// </summary>
        public void SetLedsToOff()
        {
            if (!Ports.IsLoaded)
                Ports.Load();

            SmartPanelPort portItem = Ports.OfType<SmartPanelPort>().Where(p => p.LedStatus == true).FirstOrDefault();
            if (portItem != null)
            {
                PanelManager.Instance.SetPanelPortLed(portItem.PortId, false);
            }
        }

        public void ClearPanelLeds()
        {
            using (WebEntityWrapper container = new WebEntityWrapper())
            {
                WebEntities context = container.Context;

                // Queries a fresh context by EquipID rather than this instance's Ports. ToList
                // fetches the ports before the loop changes them, and each change is recorded with
                // ChangeMonitor before the save.
                foreach (SmartPanelPort port in context.Ports.OfType<SmartPanelPort>().Include("RackEquipment").Where(p => p.LedStatus == true && p.RackEquipment.EquipID == EquipID).ToList())
                {
                    port.LedStatus = false;
                    ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                }

                context.SaveChanges();
            }
        }
    }
}
