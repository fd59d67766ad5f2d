using System;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace ServerLogic
{
    /// <summary>
    /// Base of all commands queued for a scanner. A command is stored in the Command row with
    /// BinaryFormatter and sent to the scanner as XML by ScannerService, so every subclass must be
    /// [Serializable], keep public fields and a parameterless constructor, and be listed here with
    /// XmlInclude. Execute applies the server-side effect once the scanner reports success.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(ScannerPortCommand))]
    [XmlInclude(typeof(PanelPortCommand))]
    [XmlInclude(typeof(PatchCordCommand))]
    [XmlInclude(typeof(ScannerPortAttachCommand))]
    [XmlInclude(typeof(ScannerPortActivateCommand))]
    [XmlInclude(typeof(ScannerPortScanCommand))]
    [XmlInclude(typeof(RescanPanelPatchCordsCommand))]
    [XmlInclude(typeof(SetScannerPortLedCommand))]
    [XmlInclude(typeof(PanelLedCommand))]
    [XmlInclude(typeof(PoeModeCommand))]
    [XmlInclude(typeof(SetPortLedCommand))]
    [XmlInclude(typeof(EnablePortCommand))]
    [XmlInclude(typeof(EnableOutletCommand))]
    [XmlInclude(typeof(EnablePatchcordCommand))]
    [XmlInclude(typeof(RescanOutletCommand))]
    [XmlInclude(typeof(PortPoeModeCommand))]
    [XmlInclude(typeof(DesignPatchCordCommand))]
    [XmlInclude(typeof(PatchCordWorkOrderCommand))]
    [XmlInclude(typeof(RemovePatchCordWorkOrderCommand))]
    [XmlInclude(typeof(MovePanelCommand))]
    [XmlInclude(typeof(SetScannerStateCommand))]
    [XmlInclude(typeof(PanelScanCommand))]
    [XmlInclude(typeof(PatchCordScanCommand))]
    [XmlInclude(typeof(RescanScannerPatchCordsCommand))]
    [XmlInclude(typeof(GetScannerConnectTypeCommand))]
    public abstract class ScannerCommand
    {
        private static int s_counter;

        /// <summary>
        /// The generated ID until the command is stored; then "databaseID_generatedID", which is
        /// what the scanner sends back in CommandAck.
        /// </summary>
        public string m_commandID;

        /// <summary>
        /// Builds an ID from the scanner hardware ID, the current time and a running counter, so
        /// two commands made in the same millisecond still differ. It never contains '_', which
        /// separates the database ID.
        /// </summary>
        public void GenerateID(short scannerHWID)
        {
            int counter = Interlocked.Increment(ref s_counter) & 0xFFFF;
            m_commandID = string.Format("{0}{1:yyMMddHHmmssfff}{2:X4}", scannerHWID, DateTime.Now, counter);
        }

        /// <summary>
        /// Applies the command on the server once the scanner has executed it. Commands whose
        /// effect is already stored when they are queued, or that the scanner reports back
        /// itself, do nothing here.
        /// </summary>
        public virtual void Execute(int scannerEquipId)
        {
        }
    }

    /// <summary>
    /// A command addressed to one scanner port. Scanner.MoveScannerPortCommands renumbers it.
    /// </summary>
    [Serializable]
    public abstract class ScannerPortCommand : ScannerCommand
    {
        public byte m_number;
        public ScannerPortType m_scannerPortType;

        protected ScannerPortCommand()
        {
        }

        protected ScannerPortCommand(int portNum, ScannerPortType portType)
        {
            m_number = (byte)portNum;
            m_scannerPortType = portType;
        }

        /// <summary>
        /// Loads the command's scanner port of the scanner, makes the change and, when the change
        /// gives the entity it changed, records and saves it. Nothing happens without the port.
        /// </summary>
        protected void UpdatePort(int scannerEquipId, Func<Models.ScannerPort, EntityObject> change)
        {
            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                Models.ScannerPort port = Models.ScannerPort.GetScannerPort(m_number, (byte)m_scannerPortType, scannerEquipId, context);
                if (port == null)
                    return;

                EntityObject changed = change(port);
                if (changed == null)
                    return;
                ChangeMonitor.Instance.SetChange(context, changed, Models.ChangeStatus.Update);
                context.SaveChanges();
            }
        }
    }

    /// <summary>
    /// A command addressed to one port of the panel behind a scanner port.
    /// </summary>
    [Serializable]
    public abstract class PanelPortCommand : ScannerCommand
    {
        public byte m_scannerPortNum;
        public ScannerPortType m_scannerPortType;
        public byte m_panelPortNum;

        protected PanelPortCommand()
        {
        }

        protected PanelPortCommand(int scannerPortNum, ScannerPortType portType, int panelPortNum)
        {
            m_scannerPortNum = (byte)scannerPortNum;
            m_scannerPortType = portType;
            m_panelPortNum = (byte)panelPortNum;
        }
    }

    /// <summary>
    /// A command about a patch cord between the PP panel of one scanner port and the CC panel of
    /// another.
    /// </summary>
    [Serializable]
    public abstract class PatchCordCommand : ScannerCommand
    {
        public byte m_scannerPpPort;
        public byte m_scannerCcPort;
        public byte m_panelPpPort;
        public byte m_panelCcPort;
    }

    /// <summary>
    /// Attaches a panel to a scanner port, or detaches it. The scanner's licence slot for the
    /// port is taken or released through AddToLicenseSite before the command is queued.
    /// </summary>
    [Serializable]
    public class ScannerPortAttachCommand : ScannerPortCommand
    {
        public bool m_isAttached;
        public ConnectType m_connectType;
        public int m_panelNumOfPorts;

        // Kept for the licence calls only; not sent to the scanner.
        private int m_scannerEquipId;
        private int m_scannerArchitecture;

        public ScannerPortAttachCommand()
        {
        }

        public ScannerPortAttachCommand(int portNum, ScannerPortType portType, bool isAttach, ConnectType connectType, Models.Scanner scanner, int panelNumOfPorts)
            : base(portNum, portType)
        {
            m_isAttached = isAttach;
            m_connectType = connectType;
            m_panelNumOfPorts = panelNumOfPorts;
            if (scanner != null)
            {
                m_scannerEquipId = scanner.EquipID;
                m_scannerArchitecture = scanner.Architecture;
            }
        }

        /// <summary>
        /// Takes (attach) or releases (detach) this scanner port in the site licence and returns
        /// the licence answer. As in LicensingManager.GetPortsArray, CC ports of a cross-connect
        /// scanner hold no licence, and a detach with no panel (a type that is not a panel) has
        /// nothing to release; both answer Ack. A release is not refused by the site, so its
        /// errors are only logged.
        /// </summary>
        public SiteLicenseService.LicenseResponseResult AddToLicenseSite(EquipmentType equipType)
        {
            if (m_scannerArchitecture == (int)ConnectType.CrossConnect && m_scannerPortType == ScannerPortType.CC)
            {
                return SiteLicenseService.LicenseResponseResult.Ack;
            }

            var portType = (SiteLicenseService.ScannerPortType)(byte)m_scannerPortType;
            if (m_isAttached)
            {
                return SiteLicenseService.LicensingManager.Instance.AddScannerPort(GetScannerHWID(), portType, m_number, m_panelNumOfPorts);
            }

            if (equipType == EquipmentType.SmartPanel || equipType == EquipmentType.ContactPanel || equipType == EquipmentType.PassivePanel)
            {
                try
                {
                    SiteLicenseService.LicensingManager.Instance.RemoveScannerPort(GetScannerHWID(), portType, m_number);
                }
                catch (Exception ex)
                {
                    CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                }
            }
            return SiteLicenseService.LicenseResponseResult.Ack;
        }

        /// <summary>
        /// Marks the scanner port as no longer attached nor active, so a detach ends on the server
        /// even when the scanner did not carry it out.
        /// </summary>
        public void CompleteDetach(int equipId)
        {
            SetAttached(equipId, false);
        }

        public override void Execute(int scannerEquipId)
        {
            if (m_isAttached)
                SetAttached(scannerEquipId, true);
            else
                CompleteDetach(scannerEquipId);
        }

        private void SetAttached(int scannerEquipId, bool isAttached)
        {
            UpdatePort(scannerEquipId, port =>
            {
                port.IsAttached = isAttached;
                if (!isAttached)
                    port.IsActive = false;
                return port;
            });
        }

        /// <summary>
        /// The licence site knows scanners by hardware ID, not by equipment ID.
        /// </summary>
        private int GetScannerHWID()
        {
            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                int equipId = m_scannerEquipId;
                Models.Scanner scanner = context.RackEquipment.OfType<Models.Scanner>().Include("ScannerLicense").FirstOrDefault(s => s.EquipID == equipId);
                if (scanner == null || scanner.ScannerLicense == null)
                    throw new InvalidOperationException("Scanner " + equipId + " has no license");
                return scanner.ScannerLicense.ScannerHWID;
            }
        }
    }

    /// <summary>
    /// Activates or deactivates the panel on a scanner port. m_panelPorts holds one row per panel
    /// port (port_num, outlet_scan, port_use, poe_type); it is empty on deactivation.
    /// </summary>
    [Serializable]
    public class ScannerPortActivateCommand : ScannerPortCommand
    {
        public bool m_isActive;
        public DataTable m_panelPorts;

        public ScannerPortActivateCommand()
        {
        }

        public ScannerPortActivateCommand(int portNum, ScannerPortType portType, bool isActive, DataTable panelPorts)
            : base(portNum, portType)
        {
            m_isActive = isActive;
            m_panelPorts = panelPorts;
        }

        public override void Execute(int scannerEquipId)
        {
            UpdatePort(scannerEquipId, port =>
            {
                port.IsActive = m_isActive;
                return port;
            });
        }
    }

    /// <summary>
    /// Starts (or, with m_isEnabled false, stops) the scan of a scanner port for a panel work
    /// order. The result comes back as a ScannerPortReport.
    /// </summary>
    [Serializable]
    public class ScannerPortScanCommand : ScannerPortCommand
    {
        public bool m_isEnabled;

        public ScannerPortScanCommand()
        {
        }

        public ScannerPortScanCommand(int portNum, ScannerPortType portType, bool isEnabled)
            : base(portNum, portType)
        {
            m_isEnabled = isEnabled;
        }
    }

    /// <summary>
    /// Rescans the patch cords of the panel on one scanner port.
    /// </summary>
    [Serializable]
    public class RescanPanelPatchCordsCommand : ScannerPortCommand
    {
        public RescanPanelPatchCordsCommand()
        {
        }

        public RescanPanelPatchCordsCommand(int portNum, ScannerPortType portType)
            : base(portNum, portType)
        {
        }
    }

    /// <summary>
    /// Turns the LED of a scanner port on or off.
    /// </summary>
    [Serializable]
    public class SetScannerPortLedCommand : ScannerPortCommand
    {
        public bool m_ledState;

        public SetScannerPortLedCommand()
        {
        }

        public SetScannerPortLedCommand(int portNum, ScannerPortType portType, bool ledState)
            : base(portNum, portType)
        {
            m_ledState = ledState;
        }

        public override void Execute(int scannerEquipId)
        {
            UpdatePort(scannerEquipId, port =>
            {
                port.LedStatus = m_ledState;
                return port;
            });
        }
    }

    /// <summary>
    /// Turns the LED of the panel on a scanner port on or off.
    /// </summary>
    [Serializable]
    public class PanelLedCommand : ScannerPortCommand
    {
        public bool m_ledState;

        public PanelLedCommand()
        {
        }

        public PanelLedCommand(int portNum, ScannerPortType portType, bool ledState)
            : base(portNum, portType)
        {
            m_ledState = ledState;
        }

        public override void Execute(int scannerEquipId)
        {
            UpdatePort(scannerEquipId, port =>
            {
                if (port.BasePanel == null)
                    return null;
                port.BasePanel.LedStatus = m_ledState;
                return port.BasePanel;
            });
        }
    }

    /// <summary>
    /// Sets the PoE mode for the whole panel on a scanner port.
    /// </summary>
    [Serializable]
    public class PoeModeCommand : ScannerPortCommand
    {
        public PoeMode m_mode;

        public PoeModeCommand()
        {
        }

        public PoeModeCommand(int portNum, ScannerPortType portType, PoeMode mode)
            : base(portNum, portType)
        {
            m_mode = mode;
        }
    }

    /// <summary>
    /// Turns the LED of one panel port on or off.
    /// </summary>
    [Serializable]
    public class SetPortLedCommand : PanelPortCommand
    {
        public bool m_ledState;

        public SetPortLedCommand()
        {
        }

        public SetPortLedCommand(int scannerPortNum, ScannerPortType portType, int panelPortNum, bool ledState)
            : base(scannerPortNum, portType, panelPortNum)
        {
            m_ledState = ledState;
        }

        public override void Execute(int scannerEquipId)
        {
            using (var webEntities = new Models.WebEntityWrapper())
            {
                LedStateReport.SetPanelPortLed(scannerEquipId, m_scannerPortType, m_scannerPortNum, m_panelPortNum, m_ledState, webEntities.Context);
            }
        }
    }

    /// <summary>
    /// Enables or disables port-use scanning of one panel port.
    /// </summary>
    [Serializable]
    public class EnablePortCommand : PanelPortCommand
    {
        public bool m_isEnabled;

        public EnablePortCommand()
        {
        }

        public EnablePortCommand(int scannerPortNum, ScannerPortType portType, byte panelPortNum, bool isEnabled)
            : base(scannerPortNum, portType, panelPortNum)
        {
            m_isEnabled = isEnabled;
        }
    }

    /// <summary>
    /// Enables or disables the outlet (channel) scan of one panel port.
    /// </summary>
    [Serializable]
    public class EnableOutletCommand : PanelPortCommand
    {
        public bool m_isEnabled;

        public EnableOutletCommand()
        {
        }

        public EnableOutletCommand(int scannerPortNum, ScannerPortType portType, byte panelPortNum, bool isEnabled)
            : base(scannerPortNum, portType, panelPortNum)
        {
            m_isEnabled = isEnabled;
        }
    }

    /// <summary>
    /// Enables or disables patch cord scanning of one panel port.
    /// </summary>
    [Serializable]
    public class EnablePatchcordCommand : PanelPortCommand
    {
        public bool m_isEnabled;
    }

    /// <summary>
    /// Asks the scanner to scan the outlet of one panel port again. The result comes back as an
    /// OutletReport.
    /// </summary>
    [Serializable]
    public class RescanOutletCommand : PanelPortCommand
    {
        public RescanOutletCommand()
        {
        }

        public RescanOutletCommand(int scannerPortNum, ScannerPortType portType, int panelPortNum)
            : base(scannerPortNum, portType, panelPortNum)
        {
        }
    }

    /// <summary>
    /// Sets the PoE mode of one panel port.
    /// </summary>
    [Serializable]
    public class PortPoeModeCommand : PanelPortCommand
    {
        public PoeMode m_mode;

        public PortPoeModeCommand()
        {
        }

        public PortPoeModeCommand(int scannerPortNum, ScannerPortType portType, int panelPortNum, PoeMode mode)
            : base(scannerPortNum, portType, panelPortNum)
        {
            m_mode = mode;
        }
    }

    /// <summary>
    /// Adds a patch cord to the scanner's design, or removes it. The cord's IsDesigned follows
    /// once the scanner has done it.
    /// </summary>
    [Serializable]
    public class DesignPatchCordCommand : PatchCordCommand
    {
        public bool m_isDesigned;

        public DesignPatchCordCommand()
        {
        }

        public DesignPatchCordCommand(int scannerPpPort, int scannerCcPort, int panelPpPort, int panelCcPort, bool isDesigned)
        {
            m_scannerPpPort = (byte)scannerPpPort;
            m_scannerCcPort = (byte)scannerCcPort;
            m_panelPpPort = (byte)panelPpPort;
            m_panelCcPort = (byte)panelCcPort;
            m_isDesigned = isDesigned;
        }

        public override void Execute(int scannerEquipId)
        {
            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                // As in PatchcordReport, the PP end is on a type 0 scanner port and the CC end on
                // a type 1 scanner port.
                Models.ScannerPort scannerPpPort = Models.ScannerPort.GetScannerPort(m_scannerPpPort, (byte)ScannerPortType.PP, scannerEquipId, context);
                Models.ScannerPort scannerCcPort = Models.ScannerPort.GetScannerPort(m_scannerCcPort, (byte)ScannerPortType.CC, scannerEquipId, context);
                if (scannerPpPort == null || scannerCcPort == null || scannerPpPort.BasePanel == null || scannerCcPort.BasePanel == null)
                    return;

                Models.PatchCord pc = PortConnectionManager.GetPatchCord(scannerPpPort.BasePanel.EquipID, scannerCcPort.BasePanel.EquipID,
                    m_panelPpPort, m_panelCcPort, context);
                if (pc == null)
                    return;

                pc.IsDesigned = m_isDesigned;
                ChangeMonitor.Instance.SetChange(context, pc, Models.ChangeStatus.Update);
                context.SaveChanges();
            }
        }
    }

    /// <summary>
    /// A patch cord work order held by the scanner: connect or disconnect the cord between the
    /// given ports.
    /// </summary>
    [Serializable]
    public class PatchCordWorkOrderCommand : PatchCordCommand
    {
        public int m_id;
        public bool m_isConnect;
    }

    /// <summary>
    /// Removes the patch cord work order m_id from the scanner.
    /// </summary>
    [Serializable]
    public class RemovePatchCordWorkOrderCommand : ScannerCommand
    {
        public int m_id;

        public RemovePatchCordWorkOrderCommand()
        {
        }

        public RemovePatchCordWorkOrderCommand(int woId)
        {
            m_id = woId;
        }
    }

    /// <summary>
    /// Tells the scanner that the panel known on m_oldPort now sits on m_newPort (both of
    /// m_scannerPortType). Once done, the server moves the panel, with its attach and active
    /// state, to the new port (a panel found on the new port goes to the old one) and renumbers
    /// the waiting commands of the old port.
    /// </summary>
    [Serializable]
    public class MovePanelCommand : ScannerCommand
    {
        public byte m_oldPort;
        public byte m_newPort;
        public ScannerPortType m_scannerPortType;

        public MovePanelCommand()
        {
        }

        public MovePanelCommand(int newPort, int oldPort, ScannerPortType portType)
        {
            m_newPort = (byte)newPort;
            m_oldPort = (byte)oldPort;
            m_scannerPortType = portType;
        }

        public override void Execute(int scannerEquipId)
        {
            using (var webEntities = new Models.WebEntityWrapper())
            {
                var context = webEntities.Context;
                byte type = (byte)m_scannerPortType;
                Models.ScannerPort oldPort = Models.ScannerPort.GetScannerPort(m_oldPort, type, scannerEquipId, context);
                Models.ScannerPort newPort = Models.ScannerPort.GetScannerPort(m_newPort, type, scannerEquipId, context);
                if (oldPort == null || newPort == null || oldPort.BasePanel == null)
                    return;

                Models.BasePanel movedPanel = oldPort.BasePanel;
                Models.BasePanel otherPanel = newPort.BasePanel;
                bool? isAttached = oldPort.IsAttached;
                bool? isActive = oldPort.IsActive;

                oldPort.BasePanel = null;
                newPort.BasePanel = movedPanel;
                oldPort.BasePanel = otherPanel;
                oldPort.IsAttached = newPort.IsAttached;
                oldPort.IsActive = newPort.IsActive;
                newPort.IsAttached = isAttached;
                newPort.IsActive = isActive;

                ChangeMonitor.Instance.SetChange(context, oldPort, Models.ChangeStatus.Update);
                ChangeMonitor.Instance.SetChange(context, newPort, Models.ChangeStatus.Update);
                ChangeMonitor.Instance.SetChange(context, movedPanel, Models.ChangeStatus.Update);
                context.SaveChanges();
            }

            Models.Scanner scanner = ScannerManager.Instance.GetScanner(scannerEquipId);
            if (scanner != null)
                scanner.MoveScannerPortCommands(m_oldPort, m_newPort, m_scannerPortType);
        }
    }

    /// <summary>
    /// Puts the scanner into a state. The scanner reports its new state itself
    /// (UpdateScannerState).
    /// </summary>
    [Serializable]
    public class SetScannerStateCommand : ScannerCommand
    {
        public ScannerState m_state;

        public SetScannerStateCommand()
        {
        }

        public SetScannerStateCommand(ScannerState state)
        {
            m_state = state;
        }
    }

    /// <summary>
    /// Scans all panels of the scanner; results come back as reports.
    /// </summary>
    [Serializable]
    public class PanelScanCommand : ScannerCommand
    {
    }

    /// <summary>
    /// Scans all patch cords of the scanner; results come back as reports.
    /// </summary>
    [Serializable]
    public class PatchCordScanCommand : ScannerCommand
    {
    }

    /// <summary>
    /// Rescans all patch cords of the scanner after the design cords were removed.
    /// </summary>
    [Serializable]
    public class RescanScannerPatchCordsCommand : ScannerCommand
    {
    }

    /// <summary>
    /// Asks the scanner for its connect type; it answers with a ScannerConnectTypeReport.
    /// </summary>
    [Serializable]
    public class GetScannerConnectTypeCommand : ScannerCommand
    {
    }
}
