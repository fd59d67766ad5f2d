/*
 * Entity classes for dashboard graphs, dashboard templates, history records, devices and device
 * ports, each mapped by attributes to a type in the ServerLogic entity model and marked for
 * DataContract serialization with object references kept. Every scalar setter wraps a validated
 * assignment in ReportPropertyChanging and ReportPropertyChanged so the Entity Framework change
 * tracker sees the edit. Related entities are reached through the RelationshipManager by
 * association name rather than stored fields. DevicePort adds behaviour on top of the mapped data:
 * its SNMP, IP and MAC values live in a separate TerminalEquipmentData row that is created on
 * first write. It also has a static lookup, an Update that copies values onto a freshly loaded
 * copy and saves it, and front-side attach and detach with an outlet port that hand the link work
 * to PortConnectionManager. Several of these methods open their own short-lived WebEntityWrapper
 * context instead of using the caller's.
 */
namespace ServerLogic.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.EntityClient;
    using System.Data.Objects;
    using System.Data.Objects.DataClasses;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using CommonServersLib;
    using ServerLogic.Security;

    /// <summary>
    /// Entity keyed by Id that holds integer placement, size, template, periodicity and graph id
    /// values, two optional text parameters, and a single reference to the Dashboard it belongs to
    /// through the FK_DashboardGraph_Dashboard association.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="DashboardGraph")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DashboardGraph : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new DashboardGraph object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="x">Initial value of the X property.</param>
        /// <param name="y">Initial value of the Y property.</param>
        /// <param name="width">Initial value of the Width property.</param>
        /// <param name="height">Initial value of the Height property.</param>
        /// <param name="grpahTemplate">Initial value of the GrpahTemplate property.</param>
        /// <param name="graphPeriodicity">Initial value of the GraphPeriodicity property.</param>
        /// <param name="graphId">Initial value of the GraphId property.</param>
        public static DashboardGraph CreateDashboardGraph(int id, int x, int y, int width, int height, int grpahTemplate, int graphPeriodicity, int graphId)
        {
            // Only the non-nullable scalars are set here; Param1 and Param2 stay null and the
            // Dashboard reference stays empty until assigned. Each assignment runs through its
            // property setter, so the change notifications fire for the new object too.
            DashboardGraph dashboardGraph = new DashboardGraph();
            dashboardGraph.Id = id;
            dashboardGraph.X = x;
            dashboardGraph.Y = y;
            dashboardGraph.Width = width;
            dashboardGraph.Height = height;
            dashboardGraph.GrpahTemplate = grpahTemplate;
            dashboardGraph.GraphPeriodicity = graphPeriodicity;
            dashboardGraph.GraphId = graphId;
            return dashboardGraph;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Key setters report only a real change, so assigning the key its current value
                // leaves change tracking untouched; the tracker does not allow the key of an
                // attached entity to change.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private int _Id;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int X
        {
            get
            {
                return _X;
            }
            set
            {
                // Non-key setters report on every assignment, equal value or not, so setting X to
                // its current value still tells the change tracker about the property.
                ReportPropertyChanging("X");
                _X = StructuralObject.SetValidValue(value, "X");
                ReportPropertyChanged("X");
            }
        }
        private int _X;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Y
        {
            get
            {
                return _Y;
            }
            set
            {
                ReportPropertyChanging("Y");
                _Y = StructuralObject.SetValidValue(value, "Y");
                ReportPropertyChanged("Y");
            }
        }
        private int _Y;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Width
        {
            get
            {
                return _Width;
            }
            set
            {
                ReportPropertyChanging("Width");
                _Width = StructuralObject.SetValidValue(value, "Width");
                ReportPropertyChanged("Width");
            }
        }
        private int _Width;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Height
        {
            get
            {
                return _Height;
            }
            set
            {
                ReportPropertyChanging("Height");
                _Height = StructuralObject.SetValidValue(value, "Height");
                ReportPropertyChanged("Height");
            }
        }
        private int _Height;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int GrpahTemplate
        {
            get
            {
                return _GrpahTemplate;
            }
            set
            {
                ReportPropertyChanging("GrpahTemplate");
                _GrpahTemplate = StructuralObject.SetValidValue(value, "GrpahTemplate");
                ReportPropertyChanged("GrpahTemplate");
            }
        }
        private int _GrpahTemplate;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int GraphPeriodicity
        {
            get
            {
                return _GraphPeriodicity;
            }
            set
            {
                ReportPropertyChanging("GraphPeriodicity");
                _GraphPeriodicity = StructuralObject.SetValidValue(value, "GraphPeriodicity");
                ReportPropertyChanged("GraphPeriodicity");
            }
        }
        private int _GraphPeriodicity;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Param1
        {
            get
            {
                return _Param1;
            }
            set
            {
                ReportPropertyChanging("Param1");
                // Passing true to SetValidValue lets a null string through; the nullable columns
                // use this form, the required ones pass false.
                _Param1 = StructuralObject.SetValidValue(value, true, "Param1");
                ReportPropertyChanged("Param1");
            }
        }
        private string _Param1;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Param2
        {
            get
            {
                return _Param2;
            }
            set
            {
                ReportPropertyChanging("Param2");
                _Param2 = StructuralObject.SetValidValue(value, true, "Param2");
                ReportPropertyChanged("Param2");
            }
        }
        private string _Param2;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int GraphId
        {
            get
            {
                return _GraphId;
            }
            set
            {
                ReportPropertyChanging("GraphId");
                _GraphId = StructuralObject.SetValidValue(value, "GraphId");
                ReportPropertyChanged("GraphId");
            }
        }
        private int _GraphId;

        #endregion

        #region Navigation Properties
    
        /// <summary>
        /// Not written by XML or SOAP serialization, but still a data member for DataContract
        /// serialization.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_DashboardGraph_Dashboard", "Dashboard")]
        public Dashboard Dashboard
        {
            get
            {
                // Reads the Value of the association's EntityReference, which is null when the
                // related Dashboard has not been loaded or attached.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Dashboard>("ServerLogic.FK_DashboardGraph_Dashboard", "Dashboard").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Dashboard>("ServerLogic.FK_DashboardGraph_Dashboard", "Dashboard").Value = value;
            }
        }
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Dashboard> DashboardReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Dashboard>("ServerLogic.FK_DashboardGraph_Dashboard", "Dashboard");
            }
            set
            {
                // Null is ignored, so assigning null never clears the reference object; a non-null
                // reference is handed to InitializeRelatedReference, the path serializers use to
                // restore it.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Dashboard>("ServerLogic.FK_DashboardGraph_Dashboard", "Dashboard", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Entity keyed by DashboardTemplateId with a required Name and Size, an optional Configuration
    /// string, and two one-to-many collections: its GraphConfigurationTemplates and its
    /// LocationDashboardTemplates.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="DashboardTemplate")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DashboardTemplate : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new DashboardTemplate object.
        /// </summary>
        /// <param name="dashboardTemplateId">Initial value of the DashboardTemplateId property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="size">Initial value of the Size property.</param>
        public static DashboardTemplate CreateDashboardTemplate(int dashboardTemplateId, string name, string size)
        {
            DashboardTemplate dashboardTemplate = new DashboardTemplate();
            dashboardTemplate.DashboardTemplateId = dashboardTemplateId;
            dashboardTemplate.Name = name;
            dashboardTemplate.Size = size;
            return dashboardTemplate;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int DashboardTemplateId
        {
            get
            {
                return _DashboardTemplateId;
            }
            set
            {
                if (_DashboardTemplateId != value)
                {
                    ReportPropertyChanging("DashboardTemplateId");
                    _DashboardTemplateId = StructuralObject.SetValidValue(value, "DashboardTemplateId");
                    ReportPropertyChanged("DashboardTemplateId");
                }
            }
        }
        private int _DashboardTemplateId;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // Name and Size are required: SetValidValue with false throws a
                // ConstraintException when given null, including from the factory.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Size
        {
            get
            {
                return _Size;
            }
            set
            {
                ReportPropertyChanging("Size");
                _Size = StructuralObject.SetValidValue(value, false, "Size");
                ReportPropertyChanged("Size");
            }
        }
        private string _Size;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Configuration
        {
            get
            {
                return _Configuration;
            }
            set
            {
                ReportPropertyChanging("Configuration");
                _Configuration = StructuralObject.SetValidValue(value, true, "Configuration");
                ReportPropertyChanged("Configuration");
            }
        }
        private string _Configuration;

        #endregion

        #region Navigation Properties
    
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_GraphConfigurationTemplate_DashboardTemplate", "GraphConfigurationTemplate")]
        public EntityCollection<GraphConfigurationTemplate> GraphConfigurationTemplates
        {
            get
            {
                // Returns the live EntityCollection for the association; it holds only the rows
                // that have been loaded or attached, not necessarily every related row in the
                // database.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GraphConfigurationTemplate>("ServerLogic.FK_GraphConfigurationTemplate_DashboardTemplate", "GraphConfigurationTemplate");
            }
            set
            {
                // As with references, a null collection assignment is ignored and a non-null one
                // is handed to InitializeRelatedCollection.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GraphConfigurationTemplate>("ServerLogic.FK_GraphConfigurationTemplate_DashboardTemplate", "GraphConfigurationTemplate", value);
                }
            }
        }
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "LocationDashboardTemplateDashboardTemplate", "LocationDashboardTemplate")]
        public EntityCollection<LocationDashboardTemplate> LocationDashboardTemplates
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<LocationDashboardTemplate>("ServerLogic.LocationDashboardTemplateDashboardTemplate", "LocationDashboardTemplate");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<LocationDashboardTemplate>("ServerLogic.LocationDashboardTemplateDashboardTemplate", "LocationDashboardTemplate", value);
                }
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Entity keyed by Id that records an object type, a state, an integer value and a date, with
    /// two optional category strings; it has no relationships.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="DataHistory")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DataHistory : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new DataHistory object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="objectType">Initial value of the ObjectType property.</param>
        /// <param name="state">Initial value of the State property.</param>
        /// <param name="value">Initial value of the Value property.</param>
        /// <param name="date">Initial value of the Date property.</param>
        public static DataHistory CreateDataHistory(int id, string objectType, string state, int value, global::System.DateTime date)
        {
            // ObjectType and State are required strings, so passing null to the factory throws;
            // Category1 and Category2 are left null.
            DataHistory dataHistory = new DataHistory();
            dataHistory.Id = id;
            dataHistory.ObjectType = objectType;
            dataHistory.State = state;
            dataHistory.Value = value;
            dataHistory.Date = date;
            return dataHistory;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }
        private int _Id;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ObjectType
        {
            get
            {
                return _ObjectType;
            }
            set
            {
                ReportPropertyChanging("ObjectType");
                _ObjectType = StructuralObject.SetValidValue(value, false, "ObjectType");
                ReportPropertyChanged("ObjectType");
            }
        }
        private string _ObjectType;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string State
        {
            get
            {
                return _State;
            }
            set
            {
                ReportPropertyChanging("State");
                _State = StructuralObject.SetValidValue(value, false, "State");
                ReportPropertyChanged("State");
            }
        }
        private string _State;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
            }
        }
        private int _Value;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                ReportPropertyChanging("Date");
                // Date is a non-nullable DateTime, so an instance built without the factory keeps
                // DateTime.MinValue until assigned.
                _Date = StructuralObject.SetValidValue(value, "Date");
                ReportPropertyChanged("Date");
            }
        }
        private global::System.DateTime _Date;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Category1
        {
            get
            {
                return _Category1;
            }
            set
            {
                ReportPropertyChanging("Category1");
                _Category1 = StructuralObject.SetValidValue(value, true, "Category1");
                ReportPropertyChanged("Category1");
            }
        }
        private string _Category1;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Category2
        {
            get
            {
                return _Category2;
            }
            set
            {
                ReportPropertyChanging("Category2");
                _Category2 = StructuralObject.SetValidValue(value, true, "Category2");
                ReportPropertyChanged("Category2");
            }
        }
        private string _Category2;

        #endregion

    }
    
    /// <summary>
    /// Location subtype for a device, adding its device type, optional port count, identifying
    /// strings, cable attributes and asset tag to the inherited location columns.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Device")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class Device : Location
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Device object.
        /// </summary>
        /// <param name="locationID">Initial value of the LocationID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        /// <param name="sequentialNum">Initial value of the SequentialNum property.</param>
        /// <param name="deviceType">Initial value of the DeviceType property.</param>
        public static Device CreateDevice(int locationID, string name, int type, int sequentialNum, int deviceType)
        {
            Device device = new Device();
            // LocationID, Name, Type and SequentialNum are inherited from Location; only
            // DeviceType is declared on this class.
            device.LocationID = locationID;
            device.Name = name;
            device.Type = type;
            device.SequentialNum = sequentialNum;
            device.DeviceType = deviceType;
            return device;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int DeviceType
        {
            get
            {
                return _DeviceType;
            }
            set
            {
                ReportPropertyChanging("DeviceType");
                _DeviceType = StructuralObject.SetValidValue(value, "DeviceType");
                ReportPropertyChanged("DeviceType");
            }
        }
        private int _DeviceType;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> NumOfPorts
        {
            get
            {
                return _NumOfPorts;
            }
            set
            {
                ReportPropertyChanging("NumOfPorts");
                // The Nullable<int> overload of SetValidValue accepts null, matching the nullable
                // column.
                _NumOfPorts = StructuralObject.SetValidValue(value, "NumOfPorts");
                ReportPropertyChanged("NumOfPorts");
            }
        }
        private Nullable<int> _NumOfPorts;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Manufacturer
        {
            get
            {
                return _Manufacturer;
            }
            set
            {
                ReportPropertyChanging("Manufacturer");
                _Manufacturer = StructuralObject.SetValidValue(value, true, "Manufacturer");
                ReportPropertyChanged("Manufacturer");
            }
        }
        private string _Manufacturer;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string ModelNumber
        {
            get
            {
                return _ModelNumber;
            }
            set
            {
                ReportPropertyChanging("ModelNumber");
                _ModelNumber = StructuralObject.SetValidValue(value, true, "ModelNumber");
                ReportPropertyChanged("ModelNumber");
            }
        }
        private string _ModelNumber;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string SerialNumber
        {
            get
            {
                return _SerialNumber;
            }
            set
            {
                ReportPropertyChanging("SerialNumber");
                _SerialNumber = StructuralObject.SetValidValue(value, true, "SerialNumber");
                ReportPropertyChanged("SerialNumber");
            }
        }
        private string _SerialNumber;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> CableColor
        {
            get
            {
                return _CableColor;
            }
            set
            {
                ReportPropertyChanging("CableColor");
                _CableColor = StructuralObject.SetValidValue(value, "CableColor");
                ReportPropertyChanged("CableColor");
            }
        }
        private Nullable<int> _CableColor;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> CableType
        {
            get
            {
                return _CableType;
            }
            set
            {
                ReportPropertyChanging("CableType");
                _CableType = StructuralObject.SetValidValue(value, "CableType");
                ReportPropertyChanged("CableType");
            }
        }
        private Nullable<int> _CableType;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<double> CableLength
        {
            get
            {
                return _CableLength;
            }
            set
            {
                ReportPropertyChanging("CableLength");
                _CableLength = StructuralObject.SetValidValue(value, "CableLength");
                ReportPropertyChanged("CableLength");
            }
        }
        private Nullable<double> _CableLength;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string AssetTag
        {
            get
            {
                return _AssetTag;
            }
            set
            {
                ReportPropertyChanging("AssetTag");
                _AssetTag = StructuralObject.SetValidValue(value, true, "AssetTag");
                ReportPropertyChanged("AssetTag");
            }
        }
        private string _AssetTag;
        #endregion
    
        /// <summary>
        /// Takes the first entry of the inherited Ports collection; the result is null when the
        /// collection is empty or holds nothing loaded, or when that first entry is not a
        /// DevicePort.
        /// </summary>
        public DevicePort Port {
            get { return Ports.FirstOrDefault() as DevicePort; }
        }
    
        /// <summary>
        /// After deserialization, a device whose LocationID is 0 (one not yet given a key) has its
        /// Type forced to LocationType.Device, so a new device sent by a client is stored as a
        /// device even if Type arrived unset. A device with LocationID 42 keeps whatever Type it
        /// carried.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (LocationID == 0)
                Type = (int)LocationType.Device;
        }
    
        public string GetDeviceTrapDetails()
        {
            // Joins the device Name and the translated name of its DeviceType enum value with one
            // space, for example the name followed by the enum's display text.
            return Name + " " + CommonServersLib.Translations.Helper.GetEnumValueName((ServerLogic.DeviceType)DeviceType);
        }
    }
    
    
    /// <summary>
    /// Port subtype for a device's port that also implements ITerminalEquip, exposing SNMP, IP and
    /// MAC values stored in a related TerminalEquipmentData row and supporting front-side links to
    /// an outlet port.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="DevicePort")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class DevicePort : Port, ITerminalEquip
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new DevicePort object.
        /// </summary>
        /// <param name="portId">Initial value of the PortId property.</param>
        /// <param name="hwType">Initial value of the HwType property.</param>
        /// <param name="connectorType">Initial value of the ConnectorType property.</param>
        /// <param name="portNum">Initial value of the PortNum property.</param>
        /// <param name="orientation">Initial value of the Orientation property.</param>
        /// <param name="isCompatible">Initial value of the IsCompatible property.</param>
        public static DevicePort CreateDevicePort(int portId, int hwType, int connectorType, int portNum, int orientation, bool isCompatible)
        {
            // IsCompatible is the only argument declared on this class; the rest belong to Port.
            // MachineName is left null.
            DevicePort devicePort = new DevicePort();
            devicePort.PortId = portId;
            devicePort.HwType = hwType;
            devicePort.ConnectorType = connectorType;
            devicePort.PortNum = portNum;
            devicePort.Orientation = orientation;
            devicePort.IsCompatible = isCompatible;
            return devicePort;
        }

        #endregion

        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IsCompatible
        {
            get
            {
                return _IsCompatible;
            }
            set
            {
                ReportPropertyChanging("IsCompatible");
                _IsCompatible = StructuralObject.SetValidValue(value, "IsCompatible");
                ReportPropertyChanged("IsCompatible");
            }
        }
        private bool _IsCompatible;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string MachineName
        {
            get
            {
                return _MachineName;
            }
            set
            {
                ReportPropertyChanging("MachineName");
                _MachineName = StructuralObject.SetValidValue(value, true, "MachineName");
                ReportPropertyChanged("MachineName");
            }
        }
        private string _MachineName;

        #endregion
    
        /// <summary>
        /// Returns the Device that owns this port, loading the Location reference on demand.
        /// </summary>
        public Device GetDevice()
        {
            try
            {
                // Loads the reference only when Location is not already in memory, which needs the
                // entity to be attached to a context.
                if (Location == null)
                    WebEntities.LoadReference(LocationReference);
                Device dev = Location as Device;
                // A Location that is missing or not a Device is treated as a data error.
                if (dev == null)
                    throw new NullReferenceException("DB ERROR");
                return dev;
            }            
            catch (Exception)
            {
                // Every failure, whether from loading or from the check above, reaches the caller
                // as a NullReferenceException with the same "DB ERROR" message, so the original
                // exception is not passed on.
                throw new NullReferenceException("DB ERROR");
            }
        }
    
        public OutletPort GetOutletPort()
        {
           try
           {
               // Looks up the port linked to this port's front side; the result is null when
               // nothing is attached.
               Port portAtt = GetAttachedPort(Port.Side.Front);
               // An attached port of any other type counts as no outlet, so the method returns
               // null rather than throwing.
               if (portAtt == null || !(portAtt is OutletPort))
                    return null;
               return portAtt as OutletPort;
            }
            catch (Exception)
            {
                // Exceptions from the lookup are replaced by a NullReferenceException with the "DB
                // ERROR" message.
                throw new NullReferenceException("DB ERROR");
            }

        }
        
        /// <summary>
        /// Not mapped to the model and not a data member; it is set to the UTC time at construction
        /// and again after deserialization.
        /// </summary>
        private DateTime m_timestamp;
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }
    
        #region ITerminalEquip
        public string SnmpContact
        {
            get
            {
                // A non-null EntityKey on the reference means a TerminalEquipmentData row is
                // linked, so it is loaded and its value read; with no linked row the getter
                // returns an empty string rather than null.
                if (TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(TerminalEquipmentDataReference);
                    return TerminalEquipmentData.SnmpContact;
                }
                else
                    return "";
            }
            set
            {
                // Makes sure a linked TerminalEquipmentData row exists and is loaded before
                // writing to it; the value itself is only saved when the owning context saves.
                InitTerminalEquipmentData();
                TerminalEquipmentData.SnmpContact = value;
            }
        }
    
        /// <summary>
        /// Same read and write pattern as SnmpContact, for the SnmpDesc value.
        /// </summary>
        public string SnmpDesc
        {
            get
            {
                if (TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(TerminalEquipmentDataReference);
                    return TerminalEquipmentData.SnmpDesc;
                }
                else
                    return "";
            }
            set
            {
                InitTerminalEquipmentData();
                TerminalEquipmentData.SnmpDesc = value;
            }
        }
    
        /// <summary>
        /// Same read and write pattern as SnmpContact, for the SnmpLocation value.
        /// </summary>
        public string SnmpLocation
        {
            get
            {
                if (TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(TerminalEquipmentDataReference);
                    return TerminalEquipmentData.SnmpLocation;
                }
                else
                    return "";
            }
            set
            {
                InitTerminalEquipmentData();
                TerminalEquipmentData.SnmpLocation = value;
            }
        }
    
        /// <summary>
        /// Same read and write pattern as SnmpContact, for the SnmpName value; Update fills it from
        /// MachineName.
        /// </summary>
        public string SnmpName
        {
            get
            {
                if (TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(TerminalEquipmentDataReference);
                    return TerminalEquipmentData.SnmpName;
                }
                else
                    return "";
            }
            set
            {
                InitTerminalEquipmentData();
                TerminalEquipmentData.SnmpName = value;
            }
        }
    
        /// <summary>
        /// Same read and write pattern as SnmpContact, for the IP value; an empty string here is
        /// what CompleteDiscoveryDataOnAttach treats as unset.
        /// </summary>
        public string IP
        {
            get
            {
                if (TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(TerminalEquipmentDataReference);
                    return TerminalEquipmentData.IP;
                }
                else
                    return "";
            }
            set
            {
                InitTerminalEquipmentData();
                TerminalEquipmentData.IP = value;
            }
        }
    
        /// <summary>
        /// Same read and write pattern as SnmpContact, for the MAC value; an empty string here is
        /// what CompleteDiscoveryDataOnAttach treats as unset.
        /// </summary>
        public string MAC
        {
            get
            {
                if (TerminalEquipmentDataReference.EntityKey != null)
                {
                    WebEntities.LoadReference(TerminalEquipmentDataReference);
                    return TerminalEquipmentData.MAC;
                }
                else
                    return "";
            }
            set
            {
                InitTerminalEquipmentData();
                TerminalEquipmentData.MAC = value;
            }
        }
    
        private void InitTerminalEquipmentData()
        {
            // With no linked row, a new TerminalEquipmentData is linked to this port and saved at
            // once in a separate context so it gets a key; otherwise the existing row is loaded.
            if (TerminalEquipmentDataReference.EntityKey == null)
            {
                TerminalEquipmentData = new TerminalEquipmentData();
                using (WebEntityWrapper wrapper = new WebEntityWrapper())
                {
                    WebEntities ent = wrapper.Context;
                    ent.AddToTerminalEquipmentDatas(TerminalEquipmentData);
                    ent.SaveChanges();
                }
            }
            else
                WebEntities.LoadReference(TerminalEquipmentDataReference);
        }
    
        #endregion
    
        /// <summary>
        /// Stamps the creation time in UTC.
        /// </summary>
        public DevicePort()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }
    
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Overwrites whatever Timestamp the serializer produced with the UTC time of
            // deserialization.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }
    
        /// <summary>
        /// Reads a DevicePort by PortId in its own context, with Location loaded eagerly; returns
        /// null when no device port has that id.
        /// </summary>
        public static DevicePort GetDevicePort(int portID)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                // Filters Ports to DevicePort before matching, so an id that belongs to another
                // kind of port also yields null.
                DevicePort port = wrapper.Context.Ports.OfType<DevicePort>().Include("Location").FirstOrDefault(s => s.PortId == portID);
                // LoadRelativeScannerPort runs only on a found port and before the context is
                // disposed.
                if (port != null)
                    port.LoadRelativeScannerPort();
                return port;
            }
        }
        
        /// <summary>
        /// Saves this port's MAC, IP, machine name and compatibility flag by copying them onto a
        /// freshly read copy, then persists, reports, logs and refreshes it; the fresh copy is
        /// returned, not this instance.
        /// </summary>
        public override Port Update()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities objectContext = wrapper.Context;
                // GetDevicePort opens its own context, so dbPort is read separately from
                // objectContext.
                DevicePort dbPort = GetDevicePort(PortId);
    
                // A missing port is reported with the translated Device_NotExists message
                // formatted with this port's LocationID.
                if (dbPort == null)
                    throw new ArgumentNullException(string.Format(CommonServersLib.Translations.TranslationManager.GetException("Device_NotExists"), Location.LocationID));
    
                // Reading MAC and IP from this instance loads its TerminalEquipmentData; writing
                // them to dbPort creates a row for it first if it has none.
                dbPort.MAC = MAC;
                dbPort.IP = IP;
                // MachineName is stored as the SNMP name of the port.
                dbPort.SnmpName = MachineName;
                dbPort.IsCompatible = IsCompatible;
    
                // ApplyCurrentValues copies dbPort's scalar values onto the entity with the same
                // key that objectContext tracks in the Ports set.
                objectContext.ApplyCurrentValues("Ports", dbPort);
                // The change is recorded with ChangeMonitor before SaveChanges, so it is part of
                // the same save.
                ChangeMonitor.Instance.SetChange(objectContext, dbPort, ChangeStatus.Update);
                objectContext.SaveChanges();
    
                // The status call and log entry run only after SaveChanges returns; if the save
                // throws, neither happens.
                ChannelManager.Instance.SetOutletServerStatus(true, dbPort);
    
                LogManager.AddLog(Category.User, LogCategory.Location, string.Format(CommonServersLib.Translations.TranslationManager.GetLog("Log_LocationUpdated"), LocationType.Device, dbPort.GetDevice().Name), UserManager.GetCurrentUser(objectContext), System.Diagnostics.TraceEventType.Information);
    
                // State is refreshed through objectContext before the context is disposed at the
                // end of the using block.
                dbPort.RefreshState(objectContext);
                return dbPort;
            }
        }
    
        #region Connection Methods
    
        /// <summary>
        /// Links this port's front side to the front side of outletPort; only one front connection
        /// is allowed on either port.
        /// </summary>
        public override PortConnection AttachFrontPort(Port outletPort, Port.Side outletPortSide, WebEntities context, bool isWo, bool isPreloaded = false)
        {
            // A front connection already on this port stops the attach with the translated
            // Device_AttachedAlready message; isPreloaded is passed on to the lookup.
            if(GetPortConnection(Port.Side.Front, isPreloaded) != null)
                throw new ArgumentNullException(string.Format(CommonServersLib.Translations.TranslationManager.GetException("Device_AttachedAlready"), GetDevice().LocationID));
            // The same check runs on the other port, so a port already linked on its front side
            // cannot be linked again.
            if (outletPort.GetPortConnection(Port.Side.Front, isPreloaded) != null)
                throw new ArgumentNullException(string.Format(CommonServersLib.Translations.TranslationManager.GetException("Outlet_AttachedToDeviceAlready"), GetOutletPort().GetOutlet().LocationID));
    
            // Both sides passed to AttachPorts are Front; outletPortSide is used only by the
            // completion step below.
            PortConnection portConnection = PortConnectionManager.AttachPorts(this, Port.Side.Front,
                outletPort, Port.Side.Front, isWo, false);
            // The completion step runs only when isWo is false; with isWo true the connection is
            // still created and returned.
            if (!isWo)
            {
                CompleteDataOnAttachFront(outletPort, outletPortSide, context, isPreloaded);
            }
            return portConnection;
        }
    
        /// <summary>
        /// Fills in this port's MAC and IP from the attached outlet port's recorded MacIps when
        /// both are still empty.
        /// </summary>
        public override void CompleteDiscoveryDataOnAttach(List<Port> channelPorts, WebEntities context)
        {
           // MacIps is loaded only when it has not been loaded yet, so entries are not fetched
           // twice.
           if(!GetOutletPort().MacIps.IsLoaded)
               GetOutletPort().MacIps.Load();
            // An empty string counts as unset, and the getters return one when no
            // TerminalEquipmentData is linked. For example, with MAC and IP both empty and MacIps
            // holding entries A then B, the port takes B's Mac and IP; if either value is already
            // set, nothing changes.
            if(MAC == "" && IP == "" && GetOutletPort().MacIps.Count > 0)
            {
               MAC = GetOutletPort().MacIps.LastOrDefault().Mac;
               IP = GetOutletPort().MacIps.LastOrDefault().IP;
            }
        }
    
        /// <summary>
        /// Removes this port's front connection and returns it, or returns null when there is none.
        /// </summary>
        public override PortConnection DetachFrontPort(WebEntities context, bool isWo, bool isPreloaded = false)
        {
            PortConnection portConnection = GetPortConnection(Port.Side.Front, isPreloaded);
            if (portConnection == null)
                return null;
            // With isWo true, nothing is detached and the existing connection is only returned.
            if (!isWo)
            {
                // The connection stores two ends; whichever end is not this port is the outlet. If
                // Port1 is this port, Port2 and Port2Side are used, otherwise Port1 and Port1Side.
                Port.Side outletPortSide = portConnection.Port1.PortId == PortId ? (Port.Side)portConnection.Port2Side : (Port.Side)portConnection.Port1Side;
                Port outletPort = portConnection.Port1.PortId == PortId ? portConnection.Port2 : portConnection.Port1;
                // The outlet port and its side are read before DetachPorts runs, and
                // CompleteDataOnDetachFront runs after the link is removed.
                PortConnectionManager.DetachPorts(portConnection, context, isWo);
                CompleteDataOnDetachFront(outletPort, outletPortSide, isWo, context, isPreloaded);
            }
            return portConnection;     
        }
    
        /// <summary>
        /// Removes the linked TerminalEquipmentData row, and with it the stored SNMP, IP and MAC
        /// values, and records this port as updated; nothing happens when no row is linked.
        /// </summary>
        public override void ClearMacIpOld()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities objectContext = wrapper.Context;
                // Loads the reference first so the null check below sees whether a row is linked.
                WebEntities.LoadReference(TerminalEquipmentDataReference);
                if (TerminalEquipmentData != null)
                {
                    // The delete and the change record for this port go into the same SaveChanges
                    // on the new context.
                    objectContext.DeleteObject(TerminalEquipmentData);
                    ChangeMonitor.Instance.SetChange(objectContext, this, ChangeStatus.Update);
                    objectContext.SaveChanges();
                }
            }
        }
        #endregion
    }
}
