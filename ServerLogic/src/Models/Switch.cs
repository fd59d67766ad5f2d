/*
 * Models a network switch as an Entity Framework entity derived from RackEndDevice. It adds
 * nullable mapped columns for address, management port, PoE mode, port offset, master/member and
 * discovery flags, a link to one Cluster and a many-to-many set of Subnets. AddPorts creates and
 * saves the switch's port rows. CheckPoE rejects a PoE mode that would mix opposing types on this
 * switch's ports or on a panel it shares with another switch. UpdateSubnets and GetCommunityWoVlan
 * work with subnets through their own WebEntityWrapper contexts, and PortsData is an in-memory
 * list outside the mapping.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CommonServersLib.Translations;
using SnmpProxyAPI;

namespace ServerLogic.Models
{
    [Serializable]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "Switch")]
    [DataContract(IsReference = true)]
    public class Switch : RackEndDevice
    {
        /// <summary>
        /// These back the nullable mapped columns below; their setters report a change even when
        /// the new value equals the old one.
        /// </summary>
        private string _IP;
        private string _MAC;
        private Nullable<int> _ManagementPort;
        private Nullable<int> _PoeMode;
        private Nullable<int> _PortOffset;
        private Nullable<bool> _IsMaster;
        private Nullable<int> _MemberNum;
        private Nullable<int> _SnmpNum;
        private Nullable<bool> _DiscoveryRunning;

        private const int MAX_U_SIZE = 8;
        private const int MAX_NUM_OF_PORTS_IN_ROW = 24;

        /// <summary>
        /// Fills the required columns of the base types; every nullable Switch column, such as IP,
        /// PoeMode and PortOffset, starts null.
        /// </summary>
        public static Switch CreateSwitch(int equipID, int equipType, int numOfPorts, int connectorType
            , bool isCompatible, int hwType)
        {
            return new Switch
            {
                EquipID = equipID,
                EquipType = equipType,
                NumOfPorts = numOfPorts,
                ConnectorType = connectorType,
                IsCompatible = isCompatible,
                HwType = hwType
            };
        }

        #region Properties
        [DataMember, XmlIgnore, SoapIgnore]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Switch_Cluster", "Cluster")]
        public Cluster Cluster
        {
            get
            {
                // Reads the target of FK_Switch_Cluster, which is null when no cluster is related
                // or the reference has not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cluster>("ServerLogic.FK_Switch_Cluster", "Cluster").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cluster>("ServerLogic.FK_Switch_Cluster", "Cluster").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<Cluster> ClusterReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cluster>("ServerLogic.FK_Switch_Cluster", "Cluster");
            }
            set
            {
                // A null is ignored; otherwise InitializeRelatedReference attaches the given
                // reference, which lets a deserialized switch keep its cluster link.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Cluster>("ServerLogic.FK_Switch_Cluster", "Cluster", value);
                }
            }
        }

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the collection out of XML and SOAP serialization, while
        /// DataMember keeps it in data contract serialization.
        /// </summary>
        [DataMember, XmlIgnore, SoapIgnore]
        [EdmRelationshipNavigationProperty("ServerLogic", "SwitchSubnets", "Subnet")]
        public EntityCollection<Subnet> Subnets
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Subnet>("ServerLogic.SwitchSubnets", "Subnet");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Subnet>("ServerLogic.SwitchSubnets", "Subnet", value);
                }
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public string IP
        {
            get
            {
                return _IP;
            }
            set
            {
                ReportPropertyChanging("IP");
                _IP = StructuralObject.SetValidValue(value, true, "IP");
                ReportPropertyChanged("IP");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public string MAC
        {
            get
            {
                return _MAC;
            }
            set
            {
                ReportPropertyChanging("MAC");
                _MAC = StructuralObject.SetValidValue(value, true, "MAC");
                ReportPropertyChanged("MAC");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<int> ManagementPort
        {
            get
            {
                return _ManagementPort;
            }
            set
            {
                ReportPropertyChanging("ManagementPort");
                _ManagementPort = StructuralObject.SetValidValue(value, "ManagementPort");
                ReportPropertyChanged("ManagementPort");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<int> PoeMode
        {
            get
            {
                return _PoeMode;
            }
            set
            {
                ReportPropertyChanging("PoeMode");
                _PoeMode = StructuralObject.SetValidValue(value, "PoeMode");
                ReportPropertyChanged("PoeMode");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<int> PortOffset
        {
            get
            {
                return _PortOffset;
            }
            set
            {
                ReportPropertyChanging("PortOffset");
                _PortOffset = StructuralObject.SetValidValue(value, "PortOffset");
                ReportPropertyChanged("PortOffset");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<bool> IsMaster
        {
            get
            {
                return _IsMaster;
            }
            set
            {
                ReportPropertyChanging("IsMaster");
                _IsMaster = StructuralObject.SetValidValue(value, "IsMaster");
                ReportPropertyChanged("IsMaster");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<int> MemberNum
        {
            get
            {
                return _MemberNum;
            }
            set
            {
                ReportPropertyChanging("MemberNum");
                _MemberNum = StructuralObject.SetValidValue(value, "MemberNum");
                ReportPropertyChanged("MemberNum");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<int> SnmpNum
        {
            get
            {
                return _SnmpNum;
            }
            set
            {
                ReportPropertyChanging("SnmpNum");
                _SnmpNum = StructuralObject.SetValidValue(value, "SnmpNum");
                ReportPropertyChanged("SnmpNum");
            }
        }

        [DataMember, EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        public Nullable<bool> DiscoveryRunning
        {
            get
            {
                return _DiscoveryRunning;
            }
            set
            {
                ReportPropertyChanging("DiscoveryRunning");
                _DiscoveryRunning = StructuralObject.SetValidValue(value, "DiscoveryRunning");
                ReportPropertyChanged("DiscoveryRunning");
            }
        }
        #endregion

        public override int MaxNumOfPorts
        {
            // This is a fixed ceiling of 24 * 16 = 384 ports, returned whatever the switch's own
            // port count.
            get { return 24 * 16; }
        }

        public override int MaxNumOfCassettes
        {
            get { return 4; }
        }

        private List<SwitchPortData> m_portsData = new List<SwitchPortData>();

        public List<SwitchPortData> PortsData
        {
            get
            {
                // The field initializer does not run when the data contract serializer creates the
                // object, so the list is rebuilt here on first use after deserialization.
                if (m_portsData == null)
                {
                    m_portsData = new List<SwitchPortData>();
                }

                // The lock covers only returning the reference; AddPortData and ClearPortData
                // change the list after the lock is released.
                lock (m_portsData)
                {
                    return m_portsData;
                }
            }
        }

        public Switch()
        { }

        /// <summary>
        /// Add ports to this switch
        /// </summary>
        /// <param name="context">The context to which to add to ports</param>
        public override void AddPorts(WebEntities context)
        {
            // NumOfPorts is recomputed first, so the loop bounds come from CalculateNumOfPorts
            // rather than from any value passed to CreateSwitch.
            NumOfPorts = CalculateNumOfPorts();

            PortOffset = PortOffset ?? 0;
            // Both defaults are written back to the entity; without the uplink default, a null
            // count would make the loop bound null and the comparison false, so no ports would be
            // created.
            NumOfUplinkPorts = NumOfUplinkPorts ?? 0;

            // Regular ports are numbered 1 to NumOfPorts and uplinks follow; for example, 24 ports
            // and 2 uplinks give ports 1 to 26, with 25 and 26 marked as uplinks.
            for (int portIndex = 1; portIndex <= NumOfPorts + NumOfUplinkPorts; portIndex++)
            {
                // Create new port
                SwitchPort port = new SwitchPort();
                port.PortNum = portIndex;
                // Each port is linked to this switch and copies the switch's current PoE mode,
                // compatibility flag, hardware type and connector type.
                port.RackEquipmentReference.Value = this;
                port.PoeType = PoeMode;
                port.IsCompatible = IsCompatible;
                port.HwType = HwType;
                port.ConnectorType = ConnectorType;
                if (portIndex > NumOfPorts)
                {
                    port.IsUplinkPort = true;
                }

                context.AddToPorts(port);
                // SaveChanges runs once per port, so a failure partway through leaves the earlier
                // ports already stored.
                context.SaveChanges();
            }
        }

        public static Switch GetSwitch(int switchID, WebEntities context)
        {
            // Restricts RackEquipment to the Switch subtype and eager-loads Ports; returns null
            // when no switch has the given EquipID.
            return context.RackEquipment
                .OfType<Switch>()
                .Include("Ports")
                .FirstOrDefault(s => s.EquipID == switchID);
        }

        public void CheckPoE(PoeMode newMode, int? switchPortNum = null)
        {
            // only when we give PoE mode to the switch we need to check
            if (newMode == ServerLogic.PoeMode.Default)
            {
                // Default imposes no restriction, so nothing is loaded or checked.
                return;
            }

            if (!Ports.IsLoaded)
            {
                Ports.Load();
            }

            // This is the opposing type: TypeA conflicts with TypeB and TypeB with TypeA, while
            // any other mode maps to Default.
            PoeMode invalidPoE = GetInvalidPoe(newMode);

            // if specific switch port is given we check only it
            if (switchPortNum != null)
            {
                // Fails if any port of this switch other than the named one already has the
                // opposing type; the named port's current type is not counted.
                if (Ports.OfType<SwitchPort>().FirstOrDefault(sp => sp.PoeType == (int)invalidPoE && sp.PortNum != switchPortNum) != null)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("POE_InvalidSwitchPortType"));
                }
            }

            else
            {
                // we check if all switch ports has invalid poe mode
                var count = Ports.OfType<SwitchPort>().Count(sp => sp.PoeType == (int)invalidPoE && sp.IsUplinkPort != true);
                // Only a mix is rejected: on a 24-port switch set to TypeA, 3 TypeB regular ports
                // throw, while 0 or all 24 pass; ports whose IsUplinkPort is null count as regular
                // ports.
                if (count != NumOfPorts && count > 0)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("POE_InvalidSwitchPortType"));
                }
            }

            using (WebEntityWrapper contextWrapper = new WebEntityWrapper())
            {
                WebEntities context = contextWrapper.Context;

                var smarts = context.Ports
                    .OfType<SwitchPort>().ToList();
                foreach (Port port in Ports)
                {
                    // For each port whose front side connects to a copper port, every port on that
                    // copper port's panel is followed to its switch port; a port of another switch
                    // there with the opposing type throws Poe_InvalidType.
                    Port attached = ((SwitchPort)port).GetAttachedPort(Port.Side.Front);
                    if ((attached != null) && (attached is CopperPort))
                    {
                        foreach (Port smartPort in (attached as CopperPort).GetSmartPanel().Ports)
                        {
                            SwitchPort spAttached = ((CopperPort)smartPort).GetAttachedSwitchPort(false);
                            if (spAttached != null &&
                                spAttached.PoeType == (int) invalidPoE &&
                                spAttached.GetSwitch().EquipID != EquipID)
                            {
                                throw new InvalidOperationException(TranslationManager.GetException("Poe_InvalidType"));
                            }
                        }
                    }
                }
            }
            
        }
        
        /// <summary>
        /// TypeA returns TypeB, TypeB returns TypeA, and Default or any other value returns
        /// Default; CheckPoE treats the result as the type that may not coexist with newMode.
        /// </summary>
        public static PoeMode GetInvalidPoe(PoeMode newMode)
        {
            PoeMode invalidPoE;
            switch (newMode)
            {
                case ServerLogic.PoeMode.TypeA:
                    invalidPoE = ServerLogic.PoeMode.TypeB;
                    break;
                case ServerLogic.PoeMode.TypeB:
                    invalidPoE = ServerLogic.PoeMode.TypeA;
                    break;
                default:
                    invalidPoE = ServerLogic.PoeMode.Default;
                    break;
            }

            return invalidPoE;
        }

        public string GetSwitchTrapDetails()
        {
            // Gives the equipment name, a comma and a space, then the enum name of the PoE mode,
            // or of Default when PoeMode is null; the stored int is narrowed to byte before the
            // enum cast.
            return EquipName + ", " + (PoeMode.HasValue ? Helper.GetEnumValueName((PoeMode)(byte)PoeMode.Value) : Helper.GetEnumValueName(ServerLogic.PoeMode.Default));
        }

        internal void ClearDiscoveryData(WebEntities context)
        {
            foreach (SwitchPort sp in Ports.OfType<SwitchPort>())
            {
                // ToList takes a snapshot, so deleting entries does not change the collection
                // being enumerated.
                var macIpsForDelete = sp.MacIps.ToList();

                if (macIpsForDelete.Count != 0)
                {
                    foreach (MacIp mip in macIpsForDelete)
                    {
                        mip.DeleteMacIp(null);
                    }
                }
            }
        }

        public void AddPortData(SwitchPortData[] portsData)
        {
            // Only the in-memory list changes; nothing here reaches the database.
            this.PortsData.AddRange(portsData);
        }

        public void ClearPortData()
        {
            this.PortsData.Clear();
        }

        /// <summary>
        /// subnetIds is the full desired set: linked subnets missing from it are removed and listed
        /// ones not yet linked are added, so an empty list removes every link.
        /// </summary>
        public void UpdateSubnets(List<int> subnetIds)
        {
            using (WebEntityWrapper contextWrapper = new WebEntityWrapper())
            {
                WebEntities context = contextWrapper.Context;

                // This query is deferred: the Id filter runs against the store when the add loop
                // enumerates it, and ids with no matching subnet row are skipped without error.
                IEnumerable<Subnet> subnetsToAdd = context.Subnets.Where(WebEntities.BuildContainsExpression<Subnet, int>(s => s.Id, subnetIds));
                List<Subnet> subnetsToDelete = new List<Subnet>();
                // Removals are collected first and applied in a second loop, so Subnets is not
                // modified while it is being indexed.
                for (int i = 0; i < Subnets.Count(); i++)
                {
                    if (!subnetIds.Contains(Subnets.ElementAt(i).Id))
                    {
                        subnetsToDelete.Add(Subnets.ElementAt(i));
                    }
                }

                foreach (var subnetToDelete in subnetsToDelete)
                {
                    if (Subnets.Contains(subnetToDelete))
                    {
                        // Each subnet that gains or loses the link is flagged as updated in
                        // ChangeMonitor, as is the switch itself, and one SaveChanges commits all
                        // of it.
                        ChangeMonitor.Instance.SetChange(context, subnetToDelete, ChangeStatus.Update);
                        Subnets.Remove(subnetToDelete);
                    }
                }

                foreach (var subnet in subnetsToAdd)
                {
                    // The Contains check keeps an already linked subnet from being added twice, so
                    // repeated ids are harmless.
                    if (!Subnets.Contains(subnet))
                    {
                        ChangeMonitor.Instance.SetChange(context, subnet, ChangeStatus.Update);
                        Subnets.Add(subnet);
                    }
                }

                ChangeMonitor.Instance.SetChange(context, this, ChangeStatus.Update);
                context.SaveChanges();
            }
        }
        
        public string GetCommunityWoVlan()
        {
            List<Subnet> subnets = new List<Subnet>();
            Subnet subnet;
            System.Net.IPAddress switchIP;
            int vlanDelimiter;
            using (WebEntityWrapper contextWrapper = new WebEntityWrapper())
            {
                WebEntities context = contextWrapper.Context;
                // All subnets are read into memory and the context is disposed before use; only
                // their loaded StartIp and Community values are read below.
                subnets = context.Subnets.ToList();
            }
            subnet = Subnets.FirstOrDefault();
            // IP must hold a valid address or Parse throws, and this runs even when a linked
            // subnet exists.
            switchIP = System.Net.IPAddress.Parse(IP);
            if (subnet == null)
            {
                foreach (var snet in subnets)
                {
                    System.Net.IPAddress snetIP = System.Net.IPAddress.Parse(snet.StartIp);
                    if (switchIP.IsInSameSubnet(snetIP, System.Net.IPAddress.Parse("255.255.255.0")))
                    {
                        subnet = snet;
                        break;
                    }
                }
            }
            // If no subnet was found, subnet is still null here and this line throws.
            vlanDelimiter = subnet.Community.IndexOf('@');
            // Drops the first '@' and everything after it, so "public@10" gives "public"; a
            // community with no '@', or starting with one (index 0), is returned whole.
            return vlanDelimiter > 0 ? subnet.Community.Substring(0, vlanDelimiter) : subnet.Community;
        }
    }
}
