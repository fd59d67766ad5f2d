/*
 * An Entity Framework entity for an IP range to be scanned, holding an SNMP community, retry and
 * timeout settings, an optional enabled flag and an optional name, and related to Switch entities.
 * Each scalar setter reports the change around the assignment so the object context can track
 * edits. Timestamp and SwitchIds are plain fields outside the EDM model. Timestamp records, in
 * UTC, when the object was created or deserialized. SwitchIds is a flat copy of the related
 * switches' EquipID values that FillSwitchIds builds for serialization.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    [DataContract(IsReference = true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "Subnet")]
    public class Subnet : EntityObject
    {
        private DateTime m_timestamp;

        private int[] m_switchIds;

        private int _Id;

        private string _StartIp;

        private string _LastIp;

        private string _Community;

        private int _Retries;

        private int _Timeout;

        private bool? _IsEnabled;

        private string _Name;

        /// <summary>
        /// XmlSerializer recognizes the ShouldSerialize-plus-property-name pattern, and returning
        /// false makes it skip Switches.
        /// </summary>
        public bool ShouldSerializeSwitches()
        {
            return false;
        }

        /// <summary>
        /// Timestamp has no EDM attribute and no DataMember, so it is neither stored nor carried by
        /// data contract serialization.
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        /// <summary>
        /// Null until FillSwitchIds runs.
        /// </summary>
        [DataMember]
        public int[] SwitchIds
        {
            get { return m_switchIds; }
            set { m_switchIds = value; }
        }

        public Subnet()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// The data contract serializer does not run constructors, so without this callback a
        /// deserialized Subnet would keep a default Timestamp.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Returns null when no subnet has this Id.
        /// </summary>
        public static Subnet GetSubnet(int id, WebEntities context)
        {
            return context.Subnets.Where(l => l.Id == id).FirstOrDefault();
        }

        /// <summary>
        /// After this call the array is never null. If Switches is empty or not loaded, it is
        /// empty. Two related switches with EquipID 7 and 9 give [7, 9] in enumeration order.
        /// ToList takes a snapshot before the loop fills the array.
        /// </summary>
        public void FillSwitchIds()
        {
            m_switchIds = new int[0];
            if (this.Switches != null && this.Switches.Count > 0)
            {
                m_switchIds = new int[this.Switches.Count];
                int i = 0;
                foreach (Switch switchIns in this.Switches.ToList())
                {
                    m_switchIds[i] = switchIns.EquipID;
                    i++;
                }
            }
        }

        /// <summary>
        /// IsEnabled and Name are left null. Passing null for startIp, lastIp or community makes
        /// the corresponding setter throw, because those properties are declared non-nullable.
        /// </summary>
        public static Subnet CreateSubnet(int id, string startIp, string lastIp, string community, int retries, int timeout)
        {
            Subnet subnet = new Subnet
                                {
                                    Id = id,
                                    StartIp = startIp,
                                    LastIp = lastIp,
                                    Community = community,
                                    Retries = retries,
                                    Timeout = timeout
                                };
            return subnet;
        }

        /// <summary>
        /// Id is the entity key and the only setter that skips notification when the value is
        /// unchanged.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMember]
        public int Id
        {
            get { return _Id; }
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

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string StartIp
        {
            get { return _StartIp; }
            set
            {
                ReportPropertyChanging("StartIp");
                // The false argument marks the value non-nullable, so a null value is rejected
                // here instead of being stored.
                _StartIp = StructuralObject.SetValidValue(value, false, "StartIp");
                ReportPropertyChanged("StartIp");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string LastIp
        {
            get { return _LastIp; }
            set
            {
                ReportPropertyChanging("LastIp");
                _LastIp = StructuralObject.SetValidValue(value, false, "LastIp");
                ReportPropertyChanged("LastIp");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public string Community
        {
            get { return _Community; }
            set
            {
                ReportPropertyChanging("Community");
                _Community = StructuralObject.SetValidValue(value, false, "Community");
                ReportPropertyChanged("Community");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Retries
        {
            get { return _Retries; }
            set
            {
                ReportPropertyChanging("Retries");
                _Retries = StructuralObject.SetValidValue(value, "Retries");
                ReportPropertyChanged("Retries");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [DataMember]
        public int Timeout
        {
            get { return _Timeout; }
            set
            {
                ReportPropertyChanging("Timeout");
                _Timeout = StructuralObject.SetValidValue(value, "Timeout");
                ReportPropertyChanged("Timeout");
            }
        }

        /// <summary>
        /// Nullable, so null is a third state distinct from false, and neither the constructor nor
        /// CreateSubnet sets it.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public bool? IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                ReportPropertyChanging("IsEnabled");
                _IsEnabled = StructuralObject.SetValidValue(value, "IsEnabled");
                ReportPropertyChanged("IsEnabled");
            }
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set
            {
                ReportPropertyChanging("Name");
                // Unlike the other strings, Name accepts null.
                _Name = StructuralObject.SetValidValue(value, true, "Name");
                ReportPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Excluded from XML and SOAP serialization but included as a data member. The setter
        /// ignores null and only initializes the relationship collection from the given value.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "SwitchSubnets", "Switch")]
        public EntityCollection<Switch> Switches
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Switch>("ServerLogic.SwitchSubnets", "Switch");
            }
            set
            {
                if (value != null)
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Switch>("ServerLogic.SwitchSubnets", "Switch", value);
                }
            }
        }
    }
}
