#pragma warning disable 1591

using System;

namespace ServerLogic.Models
{
    #region Entities
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Cassette")]
    public partial class Cassette : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Cassette object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        /// <param name="orientation">Initial value of the Orientation property.</param>
        /// <param name="numOfPortsInFrontRow">Initial value of the NumOfPortsInFrontRow property.</param>
        /// <param name="numOfPortsInFrontColumn">Initial value of the NumOfPortsInFrontColumn property.</param>
        /// <param name="numOfPortsInBackRow">Initial value of the NumOfPortsInBackRow property.</param>
        /// <param name="numOfPortsInBackColumn">Initial value of the NumOfPortsInBackColumn property.</param>
        /// <param name="portOrientation">Initial value of the PortOrientation property.</param>
        public static Cassette CreateCassette(global::System.Int32 id, global::System.Int32 type, global::System.Int32 orientation, global::System.Int32 numOfPortsInFrontRow, global::System.Int32 numOfPortsInFrontColumn, global::System.Int32 numOfPortsInBackRow, global::System.Int32 numOfPortsInBackColumn, global::System.Int32 portOrientation)
        {
            Cassette cassette = new Cassette();
            cassette.Id = id;
            cassette.Type = type;
            cassette.Orientation = orientation;
            cassette.NumOfPortsInFrontRow = numOfPortsInFrontRow;
            cassette.NumOfPortsInFrontColumn = numOfPortsInFrontColumn;
            cassette.NumOfPortsInBackRow = numOfPortsInBackRow;
            cassette.NumOfPortsInBackColumn = numOfPortsInBackColumn;
            cassette.PortOrientation = portOrientation;
            return cassette;
        }

        #endregion
        #region Primitive Properties
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get
            {
                return _Id;
            }
            set
            {
                if (_Id != value)
                {
                    OnIdChanging(value);
                    ReportPropertyChanging("Id");
                    _Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                    OnIdChanged();
                }
            }
        }
        private global::System.Int32 _Id;
        partial void OnIdChanging(global::System.Int32 value);
        partial void OnIdChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Type
        {
            get
            {
                return _Type;
            }
            set
            {
                OnTypeChanging(value);
                ReportPropertyChanging("Type");
                _Type = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Type");
                ReportPropertyChanged("Type");
                OnTypeChanged();
            }
        }
        private global::System.Int32 _Type;
        partial void OnTypeChanging(global::System.Int32 value);
        partial void OnTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Orientation
        {
            get
            {
                return _Orientation;
            }
            set
            {
                OnOrientationChanging(value);
                ReportPropertyChanging("Orientation");
                _Orientation = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Orientation");
                ReportPropertyChanged("Orientation");
                OnOrientationChanged();
            }
        }
        private global::System.Int32 _Orientation;
        partial void OnOrientationChanging(global::System.Int32 value);
        partial void OnOrientationChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<global::System.Double> Usize
        {
            get
            {
                return _Usize;
            }
            set
            {
                OnUsizeChanging(value);
                ReportPropertyChanging("Usize");
                _Usize = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Usize");
                ReportPropertyChanged("Usize");
                OnUsizeChanged();
            }
        }
        private Nullable<global::System.Double> _Usize;
        partial void OnUsizeChanging(Nullable<global::System.Double> value);
        partial void OnUsizeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 NumOfPortsInFrontRow
        {
            get
            {
                return _NumOfPortsInFrontRow;
            }
            set
            {
                OnNumOfPortsInFrontRowChanging(value);
                ReportPropertyChanging("NumOfPortsInFrontRow");
                _NumOfPortsInFrontRow = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumOfPortsInFrontRow");
                ReportPropertyChanged("NumOfPortsInFrontRow");
                OnNumOfPortsInFrontRowChanged();
            }
        }
        private global::System.Int32 _NumOfPortsInFrontRow;
        partial void OnNumOfPortsInFrontRowChanging(global::System.Int32 value);
        partial void OnNumOfPortsInFrontRowChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 NumOfPortsInFrontColumn
        {
            get
            {
                return _NumOfPortsInFrontColumn;
            }
            set
            {
                OnNumOfPortsInFrontColumnChanging(value);
                ReportPropertyChanging("NumOfPortsInFrontColumn");
                _NumOfPortsInFrontColumn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumOfPortsInFrontColumn");
                ReportPropertyChanged("NumOfPortsInFrontColumn");
                OnNumOfPortsInFrontColumnChanged();
            }
        }
        private global::System.Int32 _NumOfPortsInFrontColumn;
        partial void OnNumOfPortsInFrontColumnChanging(global::System.Int32 value);
        partial void OnNumOfPortsInFrontColumnChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 NumOfPortsInBackRow
        {
            get
            {
                return _NumOfPortsInBackRow;
            }
            set
            {
                OnNumOfPortsInBackRowChanging(value);
                ReportPropertyChanging("NumOfPortsInBackRow");
                _NumOfPortsInBackRow = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumOfPortsInBackRow");
                ReportPropertyChanged("NumOfPortsInBackRow");
                OnNumOfPortsInBackRowChanged();
            }
        }
        private global::System.Int32 _NumOfPortsInBackRow;
        partial void OnNumOfPortsInBackRowChanging(global::System.Int32 value);
        partial void OnNumOfPortsInBackRowChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 NumOfPortsInBackColumn
        {
            get
            {
                return _NumOfPortsInBackColumn;
            }
            set
            {
                OnNumOfPortsInBackColumnChanging(value);
                ReportPropertyChanging("NumOfPortsInBackColumn");
                _NumOfPortsInBackColumn = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "NumOfPortsInBackColumn");
                ReportPropertyChanged("NumOfPortsInBackColumn");
                OnNumOfPortsInBackColumnChanged();
            }
        }
        private global::System.Int32 _NumOfPortsInBackColumn;
        partial void OnNumOfPortsInBackColumnChanging(global::System.Int32 value);
        partial void OnNumOfPortsInBackColumnChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 PortOrientation
        {
            get
            {
                return _PortOrientation;
            }
            set
            {
                OnPortOrientationChanging(value);
                ReportPropertyChanging("PortOrientation");
                _PortOrientation = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "PortOrientation");
                ReportPropertyChanged("PortOrientation");
                OnPortOrientationChanged();
            }
        }
        private global::System.Int32 _PortOrientation;
        partial void OnPortOrientationChanging(global::System.Int32 value);
        partial void OnPortOrientationChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Cassette_RackEquipment", "RackEquipment")]
        public RackEquipment RackEquipment
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Cassette_RackEquipment", "RackEquipment").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Cassette_RackEquipment", "RackEquipment").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.ComponentModel.Browsable(false)]
        public global::System.Data.Objects.DataClasses.EntityReference<RackEquipment> RackEquipmentReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<RackEquipment>("ServerLogic.FK_Cassette_RackEquipment", "RackEquipment");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<RackEquipment>("ServerLogic.FK_Cassette_RackEquipment", "RackEquipment", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_MPO_Cassette", "MPO")]
        public global::System.Data.Objects.DataClasses.EntityCollection<MPO> MPOes
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<MPO>("ServerLogic.FK_MPO_Cassette", "MPO");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<MPO>("ServerLogic.FK_MPO_Cassette", "MPO", value);
                }
            }
        }
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Port_Cassette", "Port")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Port> Ports
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Port>("ServerLogic.FK_Port_Cassette", "Port");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Port>("ServerLogic.FK_Port_Cassette", "Port", value);
                }
            }
        }

        #endregion
    }

    public partial class Cassette
    {
        #region parentEquipment
        
        public bool ShouldSerializeRackEquipment()
        {
            return false;
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Nullable<System.Int32> RackEquipmentParentId
        {
            get
            {
                if (RackEquipmentReference.EntityKey != null)
                    return Int32.Parse(RackEquipmentReference.EntityKey.EntityKeyValues[0].Value.ToString());
                if (this.RackEquipment != null)
                    return this.RackEquipment.EquipID;
                return null;
            }
        }
        #endregion

        #region parentEquipment
        
        public bool ShouldSerializePorts()
        {
            return false;
        }
        #endregion

        #region properties
        public static int LC_TO_LC_6X6_NUM_OF_PORTS = 6;
        public static int LC_TO_LC_12X12_NUM_OF_PORTS = 12;
        public static int LC_TO_MPO_NUM_OF_PORTS_FOR_MPO = 6;
        public static int LC_TO_MPO_NUM_OF_MPOS = 2;
        public static int MPO_TO_MPO_NUM_OF_PORTS_IN = 6;

        public int NumOfMPOsFront
        {
            get
            {
                switch ((CassetteType)Type)
                {
                    case CassetteType.LCtoLC_6X6:
                    case CassetteType.LCtoMPO_12X2:
                    case CassetteType.LCtoLC_12X12:
                        return 0;

                    case CassetteType.MPOtoMPO_1X1:
                        return 1;

                    case CassetteType.MPOtoMPO_2X1:
                    case CassetteType.MPOtoMPO_2X2:
                        return 2;

                    case CassetteType.MPOtoMPO_3X1:
                    case CassetteType.MPOtoMPO_3X2:
                        return 3;
                    case CassetteType.Empty:
                        return 0;
                    case CassetteType.Default:
                        return 0;
                    default:
                        throw new InvalidCastException();
                }
            }
        }

        public int NumOfMPOsBack
        {
            get
            {
                switch ((CassetteType)Type)
                {
                    case CassetteType.LCtoLC_6X6:
                    case CassetteType.LCtoLC_12X12:
                        return 0;
                    case CassetteType.LCtoMPO_12X2:
                        return NumOfPorts / LC_TO_MPO_NUM_OF_PORTS_FOR_MPO; // ports/mpo in lc to mpo cassette
                    case CassetteType.MPOtoMPO_1X1:
                    case CassetteType.MPOtoMPO_2X1:
                    case CassetteType.MPOtoMPO_3X1:
                        return 1;
                    case CassetteType.MPOtoMPO_2X2:
                    case CassetteType.MPOtoMPO_3X2:
                        return 2;
                    case CassetteType.Empty:
                        return 0;
                    case CassetteType.Default:
                        return 0;
                    default:
                        throw new InvalidCastException();
                }
            }
        }

        public int NumOfPorts
        {
            get
            {
                switch ((CassetteType)Type)
                {
                    case CassetteType.LCtoLC_6X6:
                        return LC_TO_LC_6X6_NUM_OF_PORTS; // 6
                    case CassetteType.LCtoLC_12X12:
                        return LC_TO_LC_12X12_NUM_OF_PORTS; // 12
                    case CassetteType.LCtoMPO_12X2:
                        return LC_TO_MPO_NUM_OF_MPOS * LC_TO_MPO_NUM_OF_PORTS_FOR_MPO; // 2*6=12
                    case CassetteType.MPOtoMPO_1X1:
                    case CassetteType.MPOtoMPO_2X1:
                    case CassetteType.MPOtoMPO_3X1:
                    case CassetteType.MPOtoMPO_2X2:
                    case CassetteType.MPOtoMPO_3X2:
                        return NumOfMPOsBack * MPO_TO_MPO_NUM_OF_PORTS_IN;
                    case CassetteType.Empty:
                        return 0;
                    case CassetteType.Default:
                        return NumOfPortsInFrontRow * NumOfPortsInFrontColumn;
                    default:
                        throw new InvalidCastException();
                }
            }
        }
        #endregion
    }
    #endregion
    
}

#pragma warning restore 1591
