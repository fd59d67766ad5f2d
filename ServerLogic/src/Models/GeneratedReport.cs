/*
 * Represents a generated report: its integer key, a required name and creation date, and
 * single-valued links to its ReportTemplate (FK_GeneratedReport_ReportTemplate) and ReportData
 * (FK_ReportData_GeneratedReport), held by the RelationshipManager. It also keeps an unmapped
 * Timestamp, set to the current UTC time on construction and again after data-contract
 * deserialization. BuildEntityKey and GetGeneratedReportById together look a report up by id in a
 * WebEntities context. When none exists, they throw a translated InvalidOperationException.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using System.Data;
using System.Data.EntityClient;


namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="GeneratedReport")]
    public class GeneratedReport : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new GeneratedReport object.
        /// </summary>
        /// <param name="generatedReportID">Initial value of the GeneratedReportID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="creationDate">Initial value of the CreationDate property.</param>
        public static GeneratedReport CreateGeneratedReport(int generatedReportID, string name, System.DateTime creationDate)
        {
            // Goes through the setters, so a null name is rejected. The template and data links
            // are left unset.
            return new GeneratedReport
            {
                GeneratedReportID = generatedReportID,
                Name = name,
                CreationDate = creationDate
            }
        ;
        }
    
        #endregion
        #region Primitive Properties

        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public int GeneratedReportID
        {
            get
            {
                return _GeneratedReportID;
            }
            set
            {
                // Key guard: no notifications when the same id is assigned again.
                if (_GeneratedReportID != value)
                {
                    ReportPropertyChanging("GeneratedReportID");
                    _GeneratedReportID = StructuralObject.SetValidValue(value, "GeneratedReportID");
                    ReportPropertyChanged("GeneratedReportID");
                }
            }
        }
        private int _GeneratedReportID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // False marks Name as non-nullable. A null makes SetValidValue throw before the
                // field changes, but after ReportPropertyChanging has already been raised.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public System.DateTime CreationDate
        {
            get
            {
                return _CreationDate;
            }
            set
            {
                ReportPropertyChanging("CreationDate");
                // CreationDate is stored as given, with no time-zone conversion, unlike Timestamp,
                // which is always taken in UTC.
                _CreationDate = StructuralObject.SetValidValue(value, "CreationDate");
                ReportPropertyChanged("CreationDate");
            }
        }
        private System.DateTime _CreationDate;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_GeneratedReport_ReportTemplate", "ReportTemplate")]
        public ReportTemplate ReportTemplate
        {
            get
            {
                // Value is null when no ReportTemplate is related or it has not been loaded into
                // the context.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportTemplate>("ServerLogic.FK_GeneratedReport_ReportTemplate", "ReportTemplate").Value;
            }
            // Assigning null through Value removes the link to the template.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportTemplate>("ServerLogic.FK_GeneratedReport_ReportTemplate", "ReportTemplate").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<ReportTemplate> ReportTemplateReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportTemplate>("ServerLogic.FK_GeneratedReport_ReportTemplate", "ReportTemplate");
            }
            set
            {
                // A null reference is ignored. A non-null one is installed through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ReportTemplate>("ServerLogic.FK_GeneratedReport_ReportTemplate", "ReportTemplate", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_ReportData_GeneratedReport", "ReportData")]
        public ReportData ReportData
        {
            get
            {
                // Reads the ReportData end of FK_ReportData_GeneratedReport in the same way as
                // ReportTemplate, so it is also null when nothing is related or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportData>("ServerLogic.FK_ReportData_GeneratedReport", "ReportData").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportData>("ServerLogic.FK_ReportData_GeneratedReport", "ReportData").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<ReportData> ReportDataReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ReportData>("ServerLogic.FK_ReportData_GeneratedReport", "ReportData");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ReportData>("ServerLogic.FK_ReportData_GeneratedReport", "ReportData", value);
                }
            }
        }

        #endregion

        #region Custom Properties


        /// <summary>
        /// Has no DataMember or EdmScalarProperty attribute, so it is neither serialized in the
        /// data contract nor stored.
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        private DateTime m_timestamp;

        #endregion

        public GeneratedReport()
            : base()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }


        #region Custom Setters


        /// <summary>
        /// The constructor does not run during data-contract deserialization, so this resets
        /// Timestamp to the time the object is received.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_timestamp = System.DateTime.Now.ToUniversalTime();
        }

        public static EntityKey BuildEntityKey(int generatedReportId)
        {
            // Names the entity set WebEntities.GeneratedReports and key member GeneratedReportID.
            // For example, id 42 yields the key GeneratedReportID = 42 in that set, which
            // GetGeneratedReportById then resolves.
            return WebEntities.BuildEntityKey(generatedReportId, "WebEntities.GeneratedReports", "GeneratedReportID");
        }

        public static GeneratedReport GetGeneratedReportById(int generatedReportId, WebEntities context)
        {
            object generatedReport;
            EntityKey key = GeneratedReport.BuildEntityKey(generatedReportId);
            // TryGetObjectByKey checks objects already tracked by the context before querying the
            // store, so a report loaded earlier in the same context is returned without another
            // query.
            if (!context.TryGetObjectByKey(key, out generatedReport))
            {
                // The Report_NotExists text is looked up through TranslationManager and formatted
                // with the requested id as its first argument.
                string exceptionMessage = String.Format(CommonServersLib.Translations.TranslationManager.GetException
                    ("Report_NotExists"), generatedReportId);
                throw new InvalidOperationException(exceptionMessage);
            }
            // The key names the GeneratedReports set, so a found object is cast to
            // GeneratedReport.
            return (GeneratedReport)generatedReport;
        }

        #endregion
    }
}
