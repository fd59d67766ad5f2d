using System;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace ServerLogic.Models
{
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "ScannerLicense")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class ScannerLicense : EntityObject
    {
        ///<summary>
        /// Create a new ScannerLicense object.
        ///</summary>
        ///<param name="scannerHWID">Initial value of the ScannerHWID property.</param>
        public static ScannerLicense CreateScannerLicense(int scannerHWID)
        {
            // Only the key is set here; ActivationKey and Description start as null and Timestamp
            // is set by the constructor.
            return new ScannerLicense()
            {
                ScannerHWID = scannerHWID
            };
        }
        ///<summary>
        /// There are no comments for Property ScannerHWID in the schema.
        ///</summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [DataMemberAttribute()]
        public int ScannerHWID
        {
            get
            {
                return _ScannerHWID;
            }
            set
            {
                // Setting the key to its current value is skipped, so the change events fire only
                // on a real change.
                if (_ScannerHWID != value)
                {
                    // Change tracking needs ReportPropertyChanging before the field is written and
                    // ReportPropertyChanged after it; reversing the order breaks state tracking.
                    this.ReportPropertyChanging("ScannerHWID");
                    _ScannerHWID = StructuralObject.SetValidValue(value, "ScannerHWID");
                    this.ReportPropertyChanged("ScannerHWID");
                }
            }
        }
        private int _ScannerHWID;
        ///<summary>
        /// There are no comments for Property ActivationKey in the schema.
        ///</summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string ActivationKey
        {
            get
            {
                return _ActivationKey;
            }
            set
            {
                this.ReportPropertyChanging("ActivationKey");
                // The true argument allows null, matching IsNullable = true on the attribute
                // above.
                _ActivationKey = StructuralObject.SetValidValue(value, true, "ActivationKey");
                this.ReportPropertyChanged("ActivationKey");
            }
        }
        private string _ActivationKey;
        ///<summary>
        /// There are no comments for Property Description in the schema.
        ///</summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [DataMemberAttribute()]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                this.ReportPropertyChanging("Description");
                _Description = StructuralObject.SetValidValue(value, true, "Description");
                this.ReportPropertyChanged("Description");
            }
        }
        private string _Description;

        ///<summary>
        /// There are no comments for Scanner in the schema.
        ///</summary>
        [XmlIgnoreAttribute()]
        [SoapIgnore()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Scanner_ScannerLicense", "Scanner")]
        public Scanner Scanner
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_Scanner_ScannerLicense", "Scanner").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_Scanner_ScannerLicense", "Scanner").Value = value;
            }
        }
        ///<summary>
        /// There are no comments for Scanner in the schema.
        ///</summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Scanner> ScannerReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Scanner>("ServerLogic.FK_Scanner_ScannerLicense", "Scanner");
            }
            set
            {
                // A null assignment is ignored, so the existing reference stays in place;
                // InitializeRelatedReference attaches a reference created during deserialization.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Scanner>("ServerLogic.FK_Scanner_ScannerLicense", "Scanner", value);
                }
            }
        }

        //This is used to prevent the circular reference from occurring when serializing to SOAP
        public bool ShouldSerializeScanner()
        {
            // Returning false tells XmlSerializer to skip Scanner, so a licence serialized to SOAP
            // or XML never carries its scanner and cannot loop back through it.
            return false;
        }


        private DateTime m_timestamp;

        /// <summary>
        /// Timestamp has no Edm or DataMember attribute, so Entity Framework does not persist it
        /// and data contract serialization does not send it.
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        public ScannerLicense()
        {
            // The creation time is stored in UTC; DateTime.Now.ToUniversalTime() gives the same
            // instant as DateTime.UtcNow.
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        ///     Retrieves the ScannerLicense of a scanner.
        /// </summary>
        /// <param name="scannerHwId">The scanner HWID.</param>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        public static ScannerLicense GetScannerLicense(int scannerHwId, WebEntities context)
        {
            // Include("Scanner") loads the related scanner in the same query, so callers can read
            // Scanner without a second round trip or lazy load.
            var query = from sl in context.ScannerLicenses.Include("Scanner")
                where (sl.ScannerHWID == scannerHwId)
                select sl;

            // ScannerHWID is the entity key, so at most one row matches; an unknown id returns
            // null rather than throwing.
            return query.FirstOrDefault();
        }
    }
}
