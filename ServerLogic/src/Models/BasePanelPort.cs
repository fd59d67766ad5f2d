/*
 * Models a patch-panel port as an Entity Framework entity that the DataContract serializer can
 * also carry as one of three known subtypes. The Architecture setter guards changes. Before a
 * non-null value replaces a different non-null one, panel and attachment rules are checked.
 * Afterwards, a front-side connection to a device is moved to the opposite side and saved through
 * its own context. The attach and detach overrides check panel type, occupancy and smart-port
 * limits, delegate to PortConnectionManager, then run the CompleteData hooks. Lookup helpers find
 * an attached switch, server or rack end device port, either directly by side or through
 * ChannelManager's channel port list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Runtime.Serialization;
using CommonServersLib;
using CommonServersLib.Translations;
using System.Data.Objects.DataClasses;

namespace ServerLogic.Models
{
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "BasePanelPort")]
    [KnownType(typeof(PassivePort))]
    [KnownType(typeof(ContactPanelPort))]
    [KnownType(typeof(SmartPanelPort))]
    [DataContract(IsReference = true)]
    public class BasePanelPort : Port
    {
        /// <summary>
        /// Holds the Architecture value captured in OnArchitectureChanging so that
        /// OnArchitectureChanged can compare old and new after the assignment; it is rewritten on
        /// every set.
        /// </summary>
        private Nullable<int> _oldArchitecture;

        /// <summary>
        /// Only the five required fields are set. Architecture stays null, so the first value
        /// assigned later skips both the verification and the connection move.
        /// </summary>
        public static BasePanelPort CreateBasePanelPort(int portId, int hwType, int connectorType, int portNum, int orientation)
        {
            return new BasePanelPort()
            {
                 PortId = portId,HwType = hwType,ConnectorType = connectorType,PortNum = portNum,Orientation = orientation,};
        }

        #region Primitive Properties

        /// <summary>
        /// Code here reads 0 and 1 differently. OnArchitectureChanged treats any non-zero value
        /// like 1, but the GetAttached lookups treat null and any value other than 1 like 0.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<int> Architecture
        {
            get
            {
                return _Architecture;
            }
            set
            {
                // The changing hook runs before ReportPropertyChanging. If verification throws,
                // the stored value and the change tracking stay untouched.
                OnArchitectureChanging(value);
                ReportPropertyChanging("Architecture");
                _Architecture = StructuralObject.SetValidValue(value, "Architecture");
                ReportPropertyChanged("Architecture");
                OnArchitectureChanged();
            }
        }
        private Nullable<int> _Architecture;

        private void OnArchitectureChanging(Nullable<int> value)
        {
            // Verification runs only when both the old and new values are non-null and differ.
            // Setting from null (for example when materialising a row) or to null is never
            // checked.
            if (Architecture != null && value != null && Architecture != value)
            {
                VerifyPanelPortArchitectureChange();
            }

            // The old value is recorded even when nothing changes, so OnArchitectureChanged can
            // return early on equal values.
            this._oldArchitecture = Architecture;
        }

        private void OnArchitectureChanged()
        {
            // Nothing is moved when either value is null, when the value is unchanged, or when the
            // port has no rack equipment key, for example a port not yet tied to a panel.
            if (Architecture == null || _oldArchitecture == null || _oldArchitecture == Architecture || RackEquipmentReference.EntityKey == null)
            {
                return;
            }

            // The connection update is saved through a separate context created here and disposed
            // at the end of the block, not through the caller's context.
            using (var webEnityWrapper = new WebEntityWrapper())
            {
                WebEntities context = webEnityWrapper.Context;

                Port.Side frontSide;
                Port.Side backSide;
                // This side mapping uses the new value. For example, changing from 1 to 0 looks up
                // the connection on Front and moves this port's end to Back; changing from 0 to 1
                // looks on Back and moves it to Front.
                if (Architecture == 0)
                {
                    frontSide = Port.Side.Front;
                    backSide = Port.Side.Back;
                }
                else
                {
                    frontSide = Port.Side.Back;
                    backSide = Port.Side.Front;
                }

                var portConnection = GetPortConnection(frontSide, false);

                // Only connections whose far end is a rack end device port or a device port are
                // moved; panel-to-panel and other connections keep their side.
                if (portConnection != null && (portConnection.Port1 is RackEndDevicePort || portConnection.Port1 is DevicePort
                    || portConnection.Port2 is RackEndDevicePort || portConnection.Port2 is DevicePort))
                {
                    // The connection stores two ends, so the end whose PortId matches this port is
                    // the one whose side is rewritten.
                    if (portConnection.Port1.PortId == PortId)
                    {
                        portConnection.Port1Side = (int)backSide;
                    }
                    else
                    {
                        portConnection.Port2Side = (int)backSide;
                    }

                    // The connection is registered with ChangeMonitor as an update before the
                    // save.
                    ChangeMonitor.Instance.SetChange(context, portConnection, ChangeStatus.Update);
                    context.SaveChanges();
                }
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<bool> EnablePortUse
        {
            get
            {
                return _EnablePortUse;
            }
            set
            {
                ReportPropertyChanging("EnablePortUse");
                _EnablePortUse = StructuralObject.SetValidValue(value, "EnablePortUse");
                ReportPropertyChanged("EnablePortUse");
            }
        }
        private Nullable<bool> _EnablePortUse;

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public Nullable<bool> IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                ReportPropertyChanging("IsConnected");
                _IsConnected = StructuralObject.SetValidValue(value, "IsConnected");
                ReportPropertyChanged("IsConnected");
            }
        }
        private Nullable<bool> _IsConnected;

        #endregion

        #region functions

        /// <summary>
        /// Loads the parent equipment only when the navigation property is empty. Returns null if
        /// the parent is not a BasePanel. Any exception raised while loading is rethrown as a
        /// NullReferenceException with the message "DB ERROR".
        /// </summary>
        public BasePanel GetPanel()
        {
            try
            {
                if (RackEquipment == null)
                {
                    LoadParent();
                }

                return RackEquipment as BasePanel;
            }
            catch (Exception)
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        #endregion

        #region private functions

        /// <summary>
        /// Called from OnArchitectureChanging while Architecture still holds the old value, so the
        /// test against 0 below checks the current architecture, not the requested one. Expects the
        /// parent to be a BasePanel.
        /// </summary>
        private void VerifyPanelPortArchitectureChange()
        {
            BasePanel basePanel = GetPanel();

            // Ports on an inter-connect panel can never change architecture, and neither can ports
            // on a cross-connect panel of type CC.
            if (basePanel.Architecture == (int)ConnectType.InterConnect)
            {
                throw new InvalidOperationException(TranslationManager.GetException("PanelPort_CannotChangeToCrossInInter"));
            }

            if (basePanel.Architecture == (int)ConnectType.CrossConnect && basePanel.PanelType == (int)ScannerPortType.CC)
            {
                throw new InvalidOperationException(TranslationManager.GetException("PanelPort_CannotChangeCcToInterInCross"));
            }

            // When leaving architecture 0, at most one side may be attached. A CC panel must have
            // its back free, and a PP panel must have its front free. When leaving any other
            // value, the front side must be free.
            if (Architecture == 0)
            {
                Port fPort = GetAttachedPort(Side.Front, false);
                Port bPort = GetAttachedPort(Side.Back, false);

                if (fPort != null && bPort != null)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                }

                if (basePanel.PanelType == (int)ScannerPortType.CC && bPort != null)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                }

                if (basePanel.PanelType == (int)ScannerPortType.PP && fPort != null)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                }
            }
            else if (GetAttachedPort(Side.Front, false) != null)
            {
                throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DisconnectPatchCords"));
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// With searchIndirect, returns the first SwitchPort anywhere in this port's channel.
        /// Otherwise it checks only the port directly attached on Front (Architecture 1) or on Back
        /// (any other value, including null).
        /// </summary>
        public SwitchPort GetAttachedSwitchPort(bool searchIndirect)
        {
            if (searchIndirect)
            {
                List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId, false);
                SwitchPort permPort = channelPorts.OfType<SwitchPort>().FirstOrDefault();

                return permPort;
            }

            // The parent reference is loaded before the attachment lookup.
            WebEntities.LoadReference(RackEquipmentReference);

            if (Architecture == 1)
            {
                var back = GetAttachedPort(Side.Front, false);

                if (back is SwitchPort)
                {
                    return back as SwitchPort;
                }
            }
            else
            {
                var back = GetAttachedPort(Side.Back, false);

                if (back is SwitchPort)
                {
                    return back as SwitchPort;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same lookup as GetAttachedSwitchPort, but filters for ServerPort.
        /// </summary>
        public ServerPort GetAttachedServerPort(bool searchIndirect)
        {
            if (searchIndirect)
            {
                List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId, false);
                ServerPort permPort = channelPorts.OfType<ServerPort>().FirstOrDefault();

                return permPort;
            }

            WebEntities.LoadReference(RackEquipmentReference);

            if (Architecture == 1)
            {
                var back = GetAttachedPort(Side.Front, false);

                if (back is ServerPort)
                {
                    return back as ServerPort;
                }
            }
            else
            {
                var back = GetAttachedPort(Side.Back, false);

                if (back is ServerPort)
                {
                    return back as ServerPort;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same lookup as GetAttachedSwitchPort, but filters for RackEndDevicePort.
        /// </summary>
        public RackEndDevicePort GetAttachedRackEndDevicePort(bool searchIndirect)
        {
            if (searchIndirect)
            {
                List<Port> channelPorts = ChannelManager.Instance.GetChannelPorts(PortId, false);
                RackEndDevicePort permPort = channelPorts.OfType<RackEndDevicePort>().FirstOrDefault();

                return permPort;
            }

            WebEntities.LoadReference(RackEquipmentReference);

            if (Architecture == 1)
            {
                var front = GetAttachedPort(Side.Front, false);

                if (front is RackEndDevicePort)
                {
                    return front as RackEndDevicePort;
                }
            }
            else
            {
                var back = GetAttachedPort(Side.Back, false);

                if (back is RackEndDevicePort)
                {
                    return back as RackEndDevicePort;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks run in this order: smart-panel type rules, both ends free, smart-port channel
        /// limit. Only then is the connection created with this port on Back, and
        /// CompleteDataOnAttachBack runs whatever the value of isWo.
        /// </summary>
        public override PortConnection AttachBackPort(Port otherPort, Port.Side otherPortSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            // ToList forces the query to run, loading the parent together with its Ports
            // collection, so the SmartPanel type check below sees loaded data.
            RackEquipmentReference.CreateSourceQuery().Include("Ports").ToList();
            // These restrictions apply only to ports at architecture 0 on a smart panel. A CC
            // panel rejects outlets and any non-passive panel port, and a PP panel rejects switch
            // ports.
            if (RackEquipment is SmartPanel)
            {
                if (Architecture == 0)
                {
                    if ((RackEquipment as SmartPanel).PanelType == (int)ScannerPortType.CC)
                    {
                        if (otherPort is OutletPort)
                        {
                            throw new InvalidOperationException(TranslationManager.GetException("PanelPort_CannotAttachCcCrossToOutlet"));
                        }

                        if (otherPort is BasePanelPort && !(otherPort is PassivePort))
                        {
                            throw new InvalidOperationException(TranslationManager.GetException(
                                "PanelPort_CannotAttachCcCrossToPanel"));
                        }
                    }
                    else
                    {
                        if (otherPort is SwitchPort)
                        {
                            throw new InvalidOperationException(TranslationManager.GetException("PanelPort_CannotAttachPpCrossToSwitch"));
                        }
                    }
                }
            }

            // Both this port's back side and the other port's given side must be free; the second
            // message quotes this port's id.
            if (GetPortConnection(Side.Back, isPreloaded) != null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), otherPort.PortId));
            }

            if (otherPort.GetPortConnection(otherPortSide, isPreloaded) != null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), this.PortId));
            }

            if (!ChannelManager.Instance.ValidateSmartPorts(PortId, otherPort.PortId, isPreloaded))
            {
                throw new InvalidOperationException(TranslationManager.GetException("Channel_TooManySmart"));
            }

            // The other port's parent is loaded before AttachPorts and the completion step run.
            otherPort.LoadParent();

            PortConnection portConnection = PortConnectionManager.AttachPorts(otherPort, otherPortSide, this,
                                                                              Side.Back,
                                                                              isWo, isPreloaded);

            CompleteDataOnAttachBack(otherPort, otherPortSide, context, isPreloaded);
            return portConnection;
        }

        /// <summary>
        /// Attaches a patch cord on this port's front. Unlike the back attach, the completion step
        /// is skipped when isWo is true.
        /// </summary>
        public override PortConnection AttachFrontPort(Port port, Port.Side portSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            if (GetPortConnection(Side.Front, isPreloaded) != null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), port.PortId));
            }

            if (port.GetPortConnection(portSide, isPreloaded) != null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("Port_AttachedAlready"), this.PortId));
            }

            // Loads the other port's parent only when it has a key but is not loaded yet, so the
            // GetPanel comparison below can read its panel type.
            if (port.RackEquipmentReference.EntityKey != null && port.RackEquipment == null)
            {
                WebEntities.LoadReference(port.RackEquipmentReference);
            }

            if (!ChannelManager.Instance.ValidateSmartPorts(PortId, port.PortId, isPreloaded))
            {
                throw new InvalidOperationException(TranslationManager.GetException("Channel_TooManySmart"));
            }

            // A patch cord between two panel ports must join different panel types, for example CC
            // to PP; two panels of the same type are rejected.
            if (port is BasePanelPort)
            {
                if (GetPanel().PanelType == (port as BasePanelPort).GetPanel().PanelType)
                {
                    throw new InvalidOperationException(TranslationManager.GetException(
                        "PanelPort_CannotAttachPcWithSamePanelType"));
                }
            }

            PortConnection portConnection = PortConnectionManager.AttachPorts(port, portSide, this,
                                                                              Side.Front,
                                                                              isWo, isPreloaded);
            if (!isWo)
            {
                CompleteDataOnAttachFront(port, portSide, context, isPreloaded);
            }

            return portConnection;
        }

        /// <summary>
        /// Throws when nothing is attached on Back. The far end and its side are chosen by
        /// comparing Port1's id with this PortId; the side value is read before DetachPorts runs.
        /// </summary>
        public override PortConnection DetachBackPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            var otherPortWrapper = GetPortConnection(Side.Back, isPreloaded);

            if (otherPortWrapper == null)
            {
                throw new InvalidOperationException(string.Format(
                    TranslationManager.GetException("PanelPort_NotAttached"), this.PortId));
            }

            var otherPortSide = otherPortWrapper.Port1.PortId != PortId ? otherPortWrapper.Port1Side : otherPortWrapper.Port2Side;
            var otherPort = otherPortWrapper.Port1.PortId == PortId ? otherPortWrapper.Port2 : otherPortWrapper.Port1;

            PortConnectionManager.DetachPorts(otherPortWrapper, context, isWo);

            CompleteDataOnDetachBack(otherPort, (Side)otherPortSide, context, isPreloaded);
            return otherPortWrapper;
        }

        /// <summary>
        /// Unlike DetachBackPort, this returns null instead of throwing when the front is free.
        /// </summary>
        public override PortConnection DetachFrontPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            var otherPortWrapper = GetPortConnection(Side.Front, isPreloaded);

            if (otherPortWrapper == null)
                return null;

            var otherPortSide = (Side)(otherPortWrapper.Port1.PortId == PortId ? otherPortWrapper.Port2Side : otherPortWrapper.Port1Side);
            var otherPort = otherPortWrapper.Port1.PortId == PortId ? otherPortWrapper.Port2 : otherPortWrapper.Port1;

            PortConnectionManager.DetachPorts(otherPortWrapper, context, isWo);

            // isPreloaded is passed as false here whatever the caller supplied.
            CompleteDataOnDetachFront(otherPort, otherPortSide, isWo, context, false);

            return otherPortWrapper;
        }

        /// <summary>
        /// The first channel port that implements IChannelScanned is treated as the outlet. Its
        /// server status is set, it is marked updated, and so is its attached terminal equipment if
        /// there is any. UpdateChannelOnOutlet runs whether or not an outlet was found.
        /// </summary>
        public override void CompleteChannelStateOnAttach(List<Port> channelPorts, WebEntities context, bool isPreloaded = false)
        {
            var outletScan = channelPorts.FirstOrDefault(p => p is IChannelScanned);
            var outletStats = (outletScan == null) ? null : outletScan as IChannelScanned;

            if (outletStats != null)
            {
                ChannelManager.Instance.SetOutletServerStatus(true, this, isPreloaded);
                ChangeMonitor.Instance.SetChange(context, outletStats as Port, ChangeStatus.Update);

                if (outletStats.AttachedTermEquipment(isPreloaded, context) != null)
                {
                    // AttachedTermEquipment is evaluated a second time here rather than reused
                    // from the check above.
                    ChangeMonitor.Instance.SetChange(context, outletStats.AttachedTermEquipment(isPreloaded, context) as Port, ChangeStatus.Update);
                }
            }

            ChannelManager.Instance.UpdateChannelOnOutlet(context, channelPorts);
        }

        /// <summary>
        /// Works like the attach variant, but does not mark terminal equipment or update the
        /// channel.
        /// </summary>
        public override void CompleteChannelStateOnDetach(List<Port> channelPorts, WebEntities context, bool isPreloaded = false)
        {
            var outletScan = channelPorts.FirstOrDefault(p => p is IChannelScanned);
            var outletStats = (outletScan == null) ? null : outletScan as IChannelScanned;

            if (outletStats != null)
            {
                ChannelManager.Instance.SetOutletServerStatus(true, this, isPreloaded);
                ChangeMonitor.Instance.SetChange(context, outletStats as Port, ChangeStatus.Update);
            }
        }

        /// <summary>
        /// The base implementation reports false and leaves the scanner argument unchanged.
        /// </summary>
        public virtual bool GetOrTestAttachedScanner(ref Scanner scanner, bool isGetScanner = false)
        {
            return false;
        }

        /// <summary>
        /// Builds the trap text as "PatchCord: &lt;PP part&gt;, &lt;CC part&gt;". Only the side
        /// matching this port's panel type is filled from this port; the other side always gets the
        /// Trap_UnknownPanelPort text. For example, a port on a PP panel yields its PP details
        /// followed by the unknown-port text.
        /// </summary>
        public virtual string GetPcTrapDetails()
        {
            BasePanelPort conPort = null;
            BasePanelPort pPort = null;
            BasePanel conPp = null;
            BasePanel pPp = null;

            // Any panel type other than CC, including PP, puts this port in the PP slot.
            if (GetPanel().PanelType == (int)ScannerPortType.CC)
            {
                conPort = this;
                conPp = conPort.GetPanel();
            }
            else
            {
                pPort = this;
                pPp = pPort.GetPanel();
            }

            var stringBuilder = new System.Text.StringBuilder();
            stringBuilder.Append(Helper.GetEnumValueName(AlarmsCategory.PatchCord) + ": ");

            if (pPp != null)
            {
                // The PP part lists the PP label, equipment type name, quoted equipment name, the
                // default port label and the port number, in that order.
                stringBuilder.AppendFormat("{0} {1} '{2}' {3} {4}",
                    Helper.GetEnumValueName(ScannerPortType.PP),
                    Helper.GetEnumValueName((EquipmentType)pPp.EquipType), pPp.EquipName,
                    Helper.GetEnumValueName(EquipPortType.DefaultPort), pPort.PortNum);
            }
            else
            {
                stringBuilder.AppendFormat(TranslationManager.GetTrap("Trap_UnknownPanelPort"));
            }

            stringBuilder.Append(", ");

            if (conPp != null)
            {
                // The CC part uses the same five fields as the PP part, taken from this port when
                // its panel is CC.
                stringBuilder.AppendFormat("{0} {1} '{2}' {3} {4}",
                    Helper.GetEnumValueName(ScannerPortType.CC),
                    Helper.GetEnumValueName((EquipmentType)conPp.EquipType), conPp.EquipName,
                    Helper.GetEnumValueName(EquipPortType.DefaultPort), conPort.PortNum);
            }
            else
            {
                stringBuilder.AppendFormat(TranslationManager.GetTrap("Trap_UnknownPanelPort"));
            }

            return stringBuilder.ToString();
        }

        #endregion
    }
}
