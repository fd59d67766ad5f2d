/*
 * A LAN port entity built on RackEndDevicePort that adds an in-memory UTC timestamp, front-side
 * attach and detach against panel ports, and a database update path. AttachFrontPort and
 * DetachFrontPort inspect existing links through GetPortConnection and leave the link itself to
 * PortConnectionManager. They then call CompleteDataOnAttachFront or CompleteDataOnDetachFront
 * with the same context and preload flag. Update opens its own context, fetches the stored row
 * through GetLANPort, copies editable fields onto it and saves, saving a second time only when
 * IsCompatible changed. GetScanner and GetWoTrapDetails both resolve the owning RackEquipment,
 * loading it when needed.
 */
using System;
using CommonServersLib;
using System.Data.Objects.DataClasses;
using System.Data;
using System.Data.Entity;
using System.Linq;
using CommonServersLib.Translations;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace ServerLogic.Models
{
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "LanPort")]
    [DataContract(IsReference = true)]
    public class LanPort : RackEndDevicePort
    {
        /// <summary>
        /// Not a mapped column; set to the current UTC time by the constructor and again after
        /// deserialization, so it marks when this instance was created or received.
        /// </summary>
        private DateTime m_timestamp;
        /// <summary>
        /// Only port fields are filled; Timestamp comes from the parameterless constructor used by
        /// the initializer.
        /// </summary>
        public static LanPort CreateLanPort(global::System.Int32 portId, global::System.Int32 hwType, global::System.Int32 connectorType, global::System.Int32 portNum, global::System.Int32 orientation, global::System.Boolean isCompatible)
        {
            LanPort lanPort = new LanPort
            {
                PortId = portId,
                HwType = hwType,
                ConnectorType = connectorType,
                PortNum = portNum,
                Orientation = orientation,
                IsCompatible = isCompatible
            };
            return lanPort;
        }

        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
            set
            {
                m_timestamp = value;
            }
        }

        /// <summary>
        /// Object representation of LanPort.
        /// </summary>
        public LanPort()
		{
            // DateTime.Now.ToUniversalTime() gives the same instant as DateTime.UtcNow.
            this.m_timestamp = System.DateTime.Now.ToUniversalTime();
		}

        /// <summary>
        /// Returns the parenting Scanner.
        /// </summary>
        /// <returns></returns>
        public Scanner GetScanner()
        {
            // Every failure here ends as a NullReferenceException with the text "DB ERROR": a load
            // failure, missing equipment, or equipment that is not a Scanner. The throw inside the
            // try is caught below and replaced by an identical exception.
            try
            {
                // The reference is loaded only when the equipment is not yet present;
                // LoadReference is called on the WebEntities type, so no context instance is
                // needed here.
                if (this.RackEquipment == null)
                {
                    WebEntities.LoadReference(this.RackEquipmentReference);
                }                

                // The as cast yields null for equipment of any other type, which the next check
                // turns into an exception.
                Scanner scanner = this.RackEquipment as Scanner;

                if (scanner == null)
                {
                    throw new NullReferenceException("DB ERROR");
                }

                return scanner;                
            }
            catch (Exception) // reference not found
            {
                throw new NullReferenceException("DB ERROR");
            }
        }

        /// <summary>
        /// Deserialization does not run the constructor, so without this hook a received copy would
        /// carry default(DateTime) as its timestamp.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.m_timestamp = System.DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Attaches port in front of the given panel port.
        /// </summary>
        /// <param name="panelPort">Panel port</param>
        /// <param name="panelPortSide">panelPort's side</param>
        /// <param name="context"></param>
        /// <returns>Created PortConnection</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public override PortConnection AttachFrontPort(Port panelPort, Port.Side panelPortSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            // Both ends must be free before linking: this port's front side and the requested side
            // of the panel port. Either one already connected aborts the call with an exception
            // and nothing is changed.
            if (this.GetPortConnection(Port.Side.Front, isPreloaded) != null)
            {
                throw new ArgumentNullException(
                    string.Format(TranslationManager.GetException("Port_AttachedAlready"), panelPort.PortId));
            }

            if (panelPort.GetPortConnection(panelPortSide, isPreloaded) != null)
            {
                throw new ArgumentNullException(
                    string.Format(TranslationManager.GetException("Port_AttachedAlready"), PortId));
            }
            // The link is created first. The completion step then runs unless isWo is set with a
            // non-front panel side; for example, isWo true with a Rear panel side returns the new
            // connection without calling CompleteDataOnAttachFront.
            PortConnection connection = PortConnectionManager.AttachPorts(this, Port.Side.Front, panelPort, panelPortSide, isWo, false);
            if (!isWo || panelPortSide == Port.Side.Front)
            {
                CompleteDataOnAttachFront(panelPort, panelPortSide, context, isPreloaded);
            }
            return connection;

        }

        /// <summary>
        /// Detaches port from its panel port.(Which was attached in front of it)
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Destroyed PortConnection</returns>
        public override PortConnection DetachFrontPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            // No front connection means there is nothing to detach, and the method returns null
            // without side effects.
            PortConnection connection = this.GetPortConnection(Port.Side.Front, isPreloaded);

            if (connection == null)
            {
                return null;
            }

            // A connection stores two ends; comparing PortId picks the end that is not this port.
            Port port = connection.Port1.PortId == this.PortId ? connection.Port2 : connection.Port1;

            // With isWo set, a link to a BasePanelPort whose Architecture equals InterConnect is
            // returned untouched: nothing is detached and no completion step runs.
            if (isWo && port != null && port is BasePanelPort && (port as BasePanelPort).Architecture == (byte)ConnectType.InterConnect)
            {
                return connection;
            }

            // The far end's side is taken with the same Port1/Port2 choice as the port above, and
            // is read before DetachPorts runs.
            Port.Side panelPortSide = (Port.Side)(connection.Port1.PortId == this.PortId ? connection.Port2Side : connection.Port1Side);            
            PortConnectionManager.DetachPorts(connection, context, isWo);
            CompleteDataOnDetachFront(port, panelPortSide, isWo, context, isPreloaded);
                return connection;

        }


        public override string GetWoTrapDetails(bool includePortInfo = true)
        {
            // A key on the reference means equipment is linked. Load is then called even when the
            // equipment is already present, and the caption is built from it.
            if (this.RackEquipmentReference.EntityKey != null)
            {
                this.RackEquipmentReference.Load();

                if (includePortInfo)
                {
                    // Yields the equipment type name, the quoted equipment name, the default port
                    // name and the translated "LAN" caption, separated by spaces.
                    return string.Format("{0} '{1}' {2} {3}",
                                ((EquipmentType)this.RackEquipment.EquipType).GetEnumValueName(),
                                this.RackEquipment.EquipName,
                                EquipPortType.DefaultPort.GetEnumValueName(),
                                TranslationManager.GetCaption("LAN"));
                }
                else
                {
                    // This branch reads PanelType through a cast to BasePanel and prints it as a
                    // ScannerPortType name, followed by the equipment type and the quoted
                    // equipment name.
                    return string.Format("{0} {1} '{2}'",
                                ((ScannerPortType)(byte)(this.RackEquipment as BasePanel).PanelType).GetEnumValueName(),
                                ((EquipmentType)this.RackEquipment.EquipType).GetEnumValueName(),
                                this.RackEquipment.EquipName);
                }
            }

            // With no linked equipment, the base class builds the text.
            return base.GetWoTrapDetails(includePortInfo);
        }

        /// <summary>
        /// Replace this port with dbPort with the same ID.
        /// </summary>
        /// <returns></returns>
        public override Port Update()
        {
            // The wrapper's context ends with this block, and the port returned is the stored
            // entity from that context, not this instance.
            using (var wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                LanPort dbLanPort = GetLANPort(this.PortId, context);

                if (dbLanPort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("Port_NotExists"), this.PortId));
                }

                // A different HwType is refused only while the stored port has something attached
                // at its front; an unattached port may change type freely.
                if (dbLanPort.GetAttachedPort(Side.Front) != null)
                {
                    if(dbLanPort.HwType != this.HwType)
                        throw new InvalidOperationException(string.Format(TranslationManager.GetException("LANPort_CannotUpdateHwType"),
                            (PanelHWType)(byte)this.HwType));
                }

                dbLanPort.HwType = this.HwType;
                // ConnectorType is always reset to 0, whatever this instance holds; the cable
                // fields below are copied from this instance.
                dbLanPort.ConnectorType = 0;
                dbLanPort.CableColor = CableColor;
                dbLanPort.CableLength = CableLength;
                dbLanPort.CableType = CableType;
                context.ApplyCurrentValues("Ports", dbLanPort);
                // The change is registered on the same context before the first SaveChanges.
                ChangeMonitor.Instance.SetChange(context, dbLanPort, ChangeStatus.Update);
                
                context.SaveChanges();

                // A compatibility change is handled after the first save: the flag is written,
                // ChannelManager is told, and a second SaveChanges persists it.
                if (dbLanPort.IsCompatible != this.IsCompatible)
                {
                    dbLanPort.IsCompatible = this.IsCompatible;
                    ChannelManager.Instance.SetOutletServerStatus(true, dbLanPort);
                    context.SaveChanges();
                }

                // The stored port refreshes its state with the same context before it is returned.
                dbLanPort.RefreshState(context);

                return dbLanPort;
            }
        }


        /// <summary>
        /// Gets a LAN port from the database
        /// </summary>
        /// <param name="portID">The port ID</param>
        /// <param name="context">The DB context to use</param>
        /// <returns>The requested LAN port</returns>
        public static LanPort GetLANPort(int portID, WebEntities context)
        {
            // OfType restricts the query to LanPort rows. Include fetches the owning equipment in
            // the same query, and FirstOrDefault yields null when no row matches, in which case
            // the scanner port is not loaded.
            LanPort dbLanPort = context.Ports.OfType<LanPort>().Include("RackEquipment").FirstOrDefault(s=>s.PortId == portID);            
            if (dbLanPort != null)
                dbLanPort.LoadRelativeScannerPort();

            return dbLanPort;
        }
    }
}
