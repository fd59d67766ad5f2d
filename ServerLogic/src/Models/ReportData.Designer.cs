using System;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="ReportData")]
    public class ReportData : global::System.Data.Objects.DataClasses.EntityObject
    {
        /// <summary>
        /// Create a new ReportData object.
        /// </summary>
        /// <param name="reportDataID">Initial value of the ReportDataID property.</param>
        public static ReportData CreateReportData(global::System.Int32 reportDataID)
        {
            ReportData reportData = new ReportData();
            reportData.ReportDataID = reportDataID;
            return reportData;
        }

        private global::System.Int32 _ReportDataID;
        /// <summary>
        /// There are no comments for ReportDataID in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ReportDataID
        {
            get
            {
                return _ReportDataID;
            }
            set
            {
                if (_ReportDataID != value)
                {
                    ReportPropertyChanging("ReportDataID");
                    _ReportDataID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ReportDataID");
                    ReportPropertyChanged("ReportDataID");
                }
            }
        }
        
        private global::System.Byte[] _Data;
        /// <summary>
        /// There are no comments for Data in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Byte[] Data
        {
            get
            {
                return global::System.Data.Objects.DataClasses.StructuralObject.GetValidValue(_Data);
            }
            set
            {
                ReportPropertyChanging("Data");
                _Data = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "Data");
                ReportPropertyChanged("Data");
            }
        }
    
        
        /// <summary>
        /// There are no comments for ServerLogic.FK_ReportData_GeneratedReport in the schema.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_ReportData_GeneratedReport", "GeneratedReport")]
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public GeneratedReport GeneratedReport
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneratedReport>("ServerLogic.FK_ReportData_GeneratedReport", "GeneratedReport").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneratedReport>("ServerLogic.FK_ReportData_GeneratedReport", "GeneratedReport").Value = value;
            }
        }
        /// <summary>
        /// There are no comments for GeneratedReport in the schema.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityReference<GeneratedReport> GeneratedReportReference
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<GeneratedReport>("ServerLogic.FK_ReportData_GeneratedReport", "GeneratedReport");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<GeneratedReport>("ServerLogic.FK_ReportData_GeneratedReport", "GeneratedReport", value);
                }
            }
        }
    
        #region Custom code
        private global::System.DateTime m_timestamp;

        /// <summary>
        /// Definition of the timestamp of the report data.
        /// When the report data is constructed, a timestamp is created.
        /// </summary>
        public global::System.DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        /// <summary>
        /// Constructor - constructs a new Report Data object
        /// Set's the timestamp to when the object was created 
        /// </summary>
        public ReportData()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// When a report data object is deserialized, timestamp is set
        /// to current time
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }
        #endregion
    }
}
