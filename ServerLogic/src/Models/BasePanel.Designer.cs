using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SerializationContext = System.Data.Objects.DataClasses.StructuralObject; 
using System.Data.SqlClient;
using CommonServersLib;
using System.Linq.Expressions;
using CommonServersLib.Translations;
using ServerLogic;


namespace ServerLogic.Models
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [Serializable()]
    [EdmEntityType(NamespaceName="ServerLogic", Name="BasePanel")]
    [DataContract(IsReference=true)]
    [KnownType(typeof(ContactPanel))]
    [KnownType(typeof(PassivePanel))]
    [KnownType(typeof(SmartPanel))]
    public abstract partial class BasePanel : RackEquipment
    {
        #region Primitive Properties

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public int NumOfPorts
        {
            get
            {
                return _NumOfPorts;
            }
            set
            {
                ReportPropertyChanging("NumOfPorts");
                _NumOfPorts = StructuralObject.SetValidValue(value, "NumOfPorts");
                ReportPropertyChanged("NumOfPorts");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public int HwType
        {
            get
            {
                return _HwType;
            }
            set
            {
                ReportPropertyChanging("HwType");
                _HwType = StructuralObject.SetValidValue(value, "HwType");
                ReportPropertyChanged("HwType");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public bool? LedStatus
        {
            get
            {
                return _LedStatus;
            }
            set
            {
                ReportPropertyChanging("LedStatus");
                _LedStatus = StructuralObject.SetValidValue(value, "LedStatus");
                ReportPropertyChanged("LedStatus");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public int? PanelVersion
        {
            get
            {
                return _PanelVersion;
            }
            set
            {
                ReportPropertyChanging("PanelVersion");
                _PanelVersion = StructuralObject.SetValidValue(value, "PanelVersion");
                ReportPropertyChanged("PanelVersion");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public int ConnectorType
        {
            get
            {
                return _ConnectorType;
            }
            set
            {
                ReportPropertyChanging("ConnectorType");
                _ConnectorType = StructuralObject.SetValidValue(value, "ConnectorType");
                ReportPropertyChanged("ConnectorType");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public int? Architecture
        {
            get
            {
                return _Architecture;
            }
            set
            {
                OnArchitectureChanging(value);
                ReportPropertyChanging("Architecture");
                _Architecture = StructuralObject.SetValidValue(value, "Architecture");
                ReportPropertyChanged("Architecture");
                OnArchitectureChanged();
            }
        }

        private void OnArchitectureChanging(int? value)
        {
            if (this.Architecture != null)
            {
                if (this.Architecture != value)
                {
                    VerifyPanelArchitectureChange(value);
                }
            }
            _oldArchitecture = this.Architecture;
        }
        private int? _oldArchitecture;

        private void OnArchitectureChanged()
        {
            if (_oldArchitecture != null)
            {
                if (_oldArchitecture != this.Architecture)
                {
                    // Update ports whose architecture differs from the panel's
                    using (WebEntityWrapper webEntityWrapper = new WebEntityWrapper())
                    {
                        WebEntities context = webEntityWrapper.Context;

                        foreach (BasePanelPort port in Ports)
                        {
                            if (port.Architecture != Architecture)
                            {
                                // Update the port together with the panel
                                port.Architecture = null;
                                port.Architecture = Architecture;
                                ChangeMonitor.Instance.SetChange(context, port, ChangeStatus.Update);
                            }
                        }
                    }
                }
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public int PanelType
        {
            get
            {
                return _PanelType;
            }
            set
            {
                ReportPropertyChanging("PanelType");
                _PanelType = StructuralObject.SetValidValue(value, "PanelType");
                ReportPropertyChanged("PanelType");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=true)]
        [DataMember]
        public int? PanelIDInSiteLicense
        {
            get
            {
                return _PanelIDInSiteLicense;
            }
            set
            {
                ReportPropertyChanging("PanelIDInSiteLicense");
                _PanelIDInSiteLicense = StructuralObject.SetValidValue(value, "PanelIDInSiteLicense");
                ReportPropertyChanged("PanelIDInSiteLicense");
            }
        }

        [EdmScalarProperty(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public int LedColor
        {
            get
            {
                return _LedColor;
            }
            set
            {
                ReportPropertyChanging("LedColor");
                _LedColor = StructuralObject.SetValidValue(value, "LedColor");
                ReportPropertyChanged("LedColor");
            }
        }

        #endregion

        #region Navigation Properties

        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_ScannerPort_BasePanel", "ScannerPort")]
        public ScannerPort ScannerPort
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_ScannerPort_BasePanel", "ScannerPort").Value;
            }
            
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_ScannerPort_BasePanel", "ScannerPort").Value = value;
            }
        }

        [Browsable(false)]
        [DataMember]
        public EntityReference<ScannerPort> ScannerPortReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScannerPort>("ServerLogic.FK_ScannerPort_BasePanel", "ScannerPort");
            }
            set
            {
                if ((null != value))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ScannerPort>("ServerLogic.FK_ScannerPort_BasePanel", "ScannerPort", value);
                }
            }
        }

        public bool ShouldSerializeScannerPort()
        {
            return false;
        }

        public virtual bool ShouldSerializeAttachedScannerPortId()
        {
            return true;
        }

        [DataMember]
        public int? AttachedScannerPortId
        {
            get
            {
                if (this.ScannerPortReference.EntityKey != null)
                {
                    return int.Parse(this.ScannerPortReference.EntityKey.EntityKeyValues[0].Value.ToString());
                }
                else if (this.ScannerPort != null)
                {
                    return this.ScannerPort.ScannerPortID;
                }
                return null;
            }
        }

        #endregion

        public static bool IsPortUseSupported(ServerLogic.PanelVersion panelVersion, PanelHWType panelHwType)
        {
            if (panelVersion == ServerLogic.PanelVersion.G1Smart && panelHwType != PanelHWType.FiberOptics)
            {
                return false;
            }

            return true;
        }

        public static bool IsPatchCordSupported(ServerLogic.PanelVersion panelVersion, PanelHWType panelHwType)
        {
            // Only CCA and Smart panels support patch cords
            return panelVersion == ServerLogic.PanelVersion.G1Smart || panelVersion == ServerLogic.PanelVersion.G2Smart;
        }

        public static bool IsOutletScanSupported(ServerLogic.PanelVersion panelVersion, PanelHWType panelHwType)
        {
            // Only CCA and Smart panels with copper interface support outlet scan
            if (panelVersion == ServerLogic.PanelVersion.G1Smart || panelVersion == ServerLogic.PanelVersion.G2Smart)
            {
                if (panelHwType == PanelHWType.Copper)
                {
                    return true;
                }
            }

            return false;
        }

        public bool SupportsPortUse
        {
            get
            {
                return IsPortUseSupported((ServerLogic.PanelVersion)PanelVersion.Value, (PanelHWType)HwType);
            }
        }

        public virtual bool ManagedInSiteLicense
        {
            get
            {
                throw new InvalidOperationException("ManagedInSiteLicense accessed in abstract class BasePanel");
            }
        }

        public virtual bool SupportsPatchCords
        {
            get
            {
                return IsPatchCordSupported((ServerLogic.PanelVersion)PanelVersion.Value, (PanelHWType)HwType);
            }
        }

        // Only CCA and Smart panels with copper interface support outlet scan
        public virtual bool SupportsOutletScan
        {
            get
            {
                return IsOutletScanSupported((ServerLogic.PanelVersion)PanelVersion.Value, (PanelHWType)HwType);
            }
        }

        private void VerifyPanelArchitectureChange(int? newValue)
        {
            // if the panel is being switched from default architecture
            if (this.Architecture != newValue)
            {
                if (this.Architecture == (int)ServerLogic.ConnectType.CrossConnect)
                {
                    List<Port> ports = Ports.CreateSourceQuery().ToList();
                    bool panelFrontPortsAttached = this.ArePortsAttached(Port.Side.Front);
                    bool panelBackPortsAttached = this.ArePortsAttached(Port.Side.Back);
                    // if both sides are attached, error out
                    if (panelFrontPortsAttached && panelBackPortsAttached)
                    {
                        // ports are attached 
                        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                    }
                    // audit only ports are attached, error out
                    if (this.PanelType == (int)ServerLogic.ScannerPortType.CC && panelBackPortsAttached)
                    {
                        // ports are attached 
                        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                    }
                    // if Provisioning only ports are attached, error out
                    if (this.PanelType == (int)ServerLogic.ScannerPortType.PP && panelFrontPortsAttached)
                    {
                        // ports are attached 
                        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DetachPorts"));
                    }
                }
                else
                {
                    List<Port> ports = Ports.CreateSourceQuery().ToList();
                    if (this.ArePortsAttached(Port.Side.Front))
                    {
                        // ports are attached 
                        throw new InvalidOperationException(TranslationManager.GetException("Panel_UpdateFailed_DisconnectPatchCords"));
                    }
                }
            }
        }

        public bool ArePortsAttached(Port.Side side)
        {
            foreach (Port panelPort in Ports)
            {
                if (null != panelPort.GetAttachedPort(side, false))
                {
                    return true;
                }
            }
            return false;
        }

        public static void ClearScannedConnections(List<int> panelIds)
        {
            using (WebEntityWrapper webEntityWrapper = new WebEntityWrapper())
            {
                WebEntities context = webEntityWrapper.Context;

                // Fetch all panels, including their ports
                IEnumerable<BasePanel> panels = context.RackEquipment.OfType<BasePanel>()
                        .Include("Ports")
                        .Where(WebEntities.BuildContainsExpression<BasePanel, int>(s => s.EquipID, panelIds));

                using (SqlConnection connection = new SqlConnection(ConfigurationManager.Instance.ConnectionString))
                {
                    connection.Open();

                    SqlCommand command = connection.CreateCommand();
                    command.CommandText = "ClearScannedPorts";
                    command.CommandType = CommandType.StoredProcedure;

                    SqlParameter paramIds = new SqlParameter("@IDs", SqlDbType.Structured);

                    // Create the data table and columns
                    DataTable dataTable = new DataTable("DataType");
                    dataTable.Columns.Add("Id", typeof(int));

                    try
                    {
                        foreach (BasePanel panel in panels)
                        {
                            dataTable.Rows.Add(panel.EquipID);   // Add row to table
                        }

                        paramIds.Value = dataTable;
                        command.Parameters.Add(paramIds);

                        command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }

                context.SaveChanges();  // Apply changes to underlying context
            }
        }

        #region Private members

        private int _NumOfPorts;
        private int _HwType;
        private Nullable<bool> _LedStatus;
        private Nullable<int> _PanelVersion;
        private int _ConnectorType;
        private Nullable<int> _Architecture;
        private int _PanelType;
        private Nullable<int> _PanelIDInSiteLicense;
        private int _LedColor;

        #endregion

        #endregion
    }
}
