using System;
using System.Data;
using System.Runtime.Serialization;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="ReportTemplate")]
    public class ReportTemplate : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new ReportTemplate object.
        /// </summary>
        /// <param name="reportTemplateID">Initial value of the ReportTemplateID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="category">Initial value of the Category property.</param>
        public static ReportTemplate CreateReportTemplate(global::System.Int32 reportTemplateID, global::System.String name, global::System.Int32 category)
        {
            ReportTemplate reportTemplate = new ReportTemplate();
            reportTemplate.ReportTemplateID = reportTemplateID;
            reportTemplate.Name = name;
            reportTemplate.Category = category;
            return reportTemplate;
        }
        private global::System.Int32 _ReportTemplateID;
        /// <summary>
        /// There are no comments for ReportTemplateID in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ReportTemplateID
        {
            get
            {
                return _ReportTemplateID;
            }
            set
            {
                if (_ReportTemplateID != value)
                {
                    ReportPropertyChanging("ReportTemplateID");
                    _ReportTemplateID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportTemplateID");
                    ReportPropertyChanged("ReportTemplateID");
                }
            }
        }
    
        private global::System.String _Name;
        /// <summary>
        /// There are no comments for Name in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }

        private global::System.Int32 _Category;
        /// <summary>
        /// There are no comments for Category in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Category
        {
            get
            {
                return _Category;
            }
            set
            {
                ReportPropertyChanging("Category");
                _Category = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Category");
                ReportPropertyChanged("Category");
            }
        }
    
        private global::System.String _Filtering;
        /// <summary>
        /// There are no comments for Filtering in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Filtering
        {
            get
            {
                return _Filtering;
            }
            set
            {
                ReportPropertyChanging("Filtering");
                _Filtering = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Filtering");
                ReportPropertyChanged("Filtering");
            }
        }
    
        private global::System.String _Charts;
        /// <summary>
        /// There are no comments for Charts in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Charts
        {
            get
            {
                return _Charts;
            }
            set
            {
                ReportPropertyChanging("Charts");
                _Charts = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Charts");
                ReportPropertyChanged("Charts");
            }
        }
    
        private global::System.String _Status;
        /// <summary>
        /// There are no comments for Status in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Status
        {
            get
            {
                return _Status;
            }
            set
            {
                ReportPropertyChanging("Status");
                _Status = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Status");
                ReportPropertyChanged("Status");
            }
        }
    
        /// <summary>
        /// There are no comments for ServerLogic.FK_GeneratedReport_ReportTemplate in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_GeneratedReport_ReportTemplate", "GeneratedReport")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityCollection<GeneratedReport> GeneratedReports
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<GeneratedReport>("ServerLogic.FK_GeneratedReport_ReportTemplate", "GeneratedReport");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<GeneratedReport>("ServerLogic.FK_GeneratedReport_ReportTemplate", "GeneratedReport", value);
                }
            }
        }
        /// <summary>
        /// There are no comments for ServerLogic.FK_ReportTemplate_ScheduledBackup in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_ReportTemplate_ScheduledBackup", "ScheduledBackup")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ScheduledBackup Schedule
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScheduledBackup>("ServerLogic.FK_ReportTemplate_ScheduledBackup", "ScheduledBackup").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScheduledBackup>("ServerLogic.FK_ReportTemplate_ScheduledBackup", "ScheduledBackup").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for Schedule in the schema.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<ScheduledBackup> ScheduleReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<ScheduledBackup>("ServerLogic.FK_ReportTemplate_ScheduledBackup", "ScheduledBackup");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<ScheduledBackup>("ServerLogic.FK_ReportTemplate_ScheduledBackup", "ScheduledBackup", value);
                }
            }
        }
        #region Custom code
        private global::System.DateTime m_timestamp;

        /// <summary>
        /// Definition of the timestamp of the report template. 
        /// When the report template is constructed, a timestamp is created.
        /// </summary>
        public global::System.DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        /// <summary>
        /// Constructor - constructs a new Report Template object
        /// Set's the timestamp to when the object was created 
        /// </summary>
        public ReportTemplate()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }
        
        /// <summary>
        /// When a report template object is deserialized, timestamp is set
        /// to current time
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Build function for building the entity key of a Report Template.
        /// </summary>
        /// <param name="reportTemplateId">Identifier for the Report Template.</param>
        /// <returns>Entity key for Report Template.</returns>
        public static EntityKey BuildEntityKey(Int32 reportTemplateId)
        {
            // Build and return the key, the function from the base class BuildEntityKey
            // Includes the namespace and EntityType:
            return WebEntities.BuildEntityKey(reportTemplateId, "WebEntities.ReportTemplates", "ReportTemplateID");
        }

        /// <summary>
        /// Static method to retrieve a specific report template from a context. 
        /// </summary>
        /// <param name="reportTemplateId">Report template identifier to extract from.</param>
        /// <param name="context">Context to extract from.</param>
        /// <returns>Reference to the object.</returns>
        public static ReportTemplate GetReportTemplateById(Int32 reportTemplateId, WebEntities context)
        {
            // Build the key to use
            EntityKey key = ReportTemplate.BuildEntityKey(reportTemplateId);

            object foundEntry;
            if (!context.TryGetObjectByKey(key, out foundEntry))
                throw new InvalidOperationException(
                    String.Format(TranslationManager.GetException("Report_TemplateNotExists"), reportTemplateId));

            // Eager load schedule information
            ((ReportTemplate)foundEntry).ScheduleReference.Load();

            return (ReportTemplate)foundEntry;
        }
        #endregion
    }
}
