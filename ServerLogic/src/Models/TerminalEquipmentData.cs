/*
 * Defines a stored record of SNMP and network details (name, contact, description, location, IP
 * and MAC) for a piece of terminal equipment, keyed by Id. The text fields are independent, all
 * nullable, and report every change to the Entity Framework change tracker. Ports exposes the
 * ports linked to this record through the FK_Port_TerminalEquipmentData relationship, and
 * ShouldSerializePorts keeps that collection out of serializers that honour the ShouldSerialize
 * naming pattern.
 */
using System;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [Serializable()]
    [EdmEntityType(NamespaceName = "ServerLogic", Name = "TerminalEquipmentData")]
    [DataContract(IsReference = true)]
    public class TerminalEquipmentData : EntityObject
    {
        public static TerminalEquipmentData CreateTerminalEquipmentData(int id)
        {
            return new TerminalEquipmentData()
            {
                Id = id,
            };
        }

        /// <summary>
        /// Key column. The setter skips change reporting when the value is unchanged, unlike the
        /// text setters below.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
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


        /// <summary>
        /// Each text setter passes true as the nullable flag, so null is stored as is and no value
        /// is required.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string SnmpName
        {
            get
            {
                return _SnmpName;
            }
            set
            {
                ReportPropertyChanging("SnmpName");
                _SnmpName = StructuralObject.SetValidValue(value, true, "SnmpName");
                ReportPropertyChanged("SnmpName");
            }
        }
        private string _SnmpName;


        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string SnmpContact
        {
            get
            {
                return _SnmpContact;
            }
            set
            {
                ReportPropertyChanging("SnmpContact");
                _SnmpContact = StructuralObject.SetValidValue(value, true, "SnmpContact");
                ReportPropertyChanged("SnmpContact");
            }
        }
        private string _SnmpContact;


        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string SnmpDesc
        {
            get
            {
                return _SnmpDesc;
            }
            set
            {
                ReportPropertyChanging("SnmpDesc");
                _SnmpDesc = StructuralObject.SetValidValue(value, true, "SnmpDesc");
                ReportPropertyChanged("SnmpDesc");
            }
        }
        private string _SnmpDesc;


        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string SnmpLocation
        {
            get
            {
                return _SnmpLocation;
            }
            set
            {
                ReportPropertyChanging("SnmpLocation");
                _SnmpLocation = StructuralObject.SetValidValue(value, true, "SnmpLocation");
                ReportPropertyChanged("SnmpLocation");
            }
        }
        private string _SnmpLocation;


        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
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
        private string _IP;


        /// <summary>
        /// The MAC is held exactly as given; nothing here normalizes case or separators.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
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
        private string _MAC;


        /// <summary>
        /// Many-side of the relationship. The collection is empty until it is loaded or filled.
        /// </summary>
        [DataMember]
        [XmlIgnore]
        [SoapIgnore]
        [EdmRelationshipNavigationProperty("ServerLogic", "FK_Port_TerminalEquipmentData", "Port")]
        public EntityCollection<Port> Ports
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Port>("ServerLogic.FK_Port_TerminalEquipmentData", "Port");
            }
            // Assigning null is ignored, so the current collection stays in place.
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Port>("ServerLogic.FK_Port_TerminalEquipmentData", "Port", value);
                }
            }
        }

        /// <summary>
        /// XmlSerializer and Json.NET call this by name and leave Ports out when it returns false.
        /// DataContractSerializer ignores it, so Ports still appears in data contract output
        /// through its DataMember attribute.
        /// </summary>
        public bool ShouldSerializePorts()
        {
            return false;
        }
    }
}
