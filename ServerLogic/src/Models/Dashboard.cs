/*
 * Entity Framework entity describing a dashboard by its address, refresh period, configuration
 * time and optional authorization and virtual path, plus the DashboardGraph rows linked through
 * FK_DashboardGraph_Dashboard. Scalar setters bracket each assignment with ReportPropertyChanging
 * and ReportPropertyChanged so the context tracks edits, and SetValidValue enforces each column's
 * nullability. A separate, unmapped Timestamp records when the instance was built or deserialized.
 * GetDashboard looks a dashboard up by id in a context the caller supplies.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// DataContract with IsReference keeps object identity when a dashboard and its graphs refer to
    /// each other in one serialized graph.
    /// </summary>
    [Serializable]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "Dashboard")]
    [System.Runtime.Serialization.DataContractAttribute(IsReference = true)]
    public class Dashboard : global::System.Data.Objects.DataClasses.EntityObject
    {
        private global::System.Int32 _Id;
        private global::System.String _Url;
        private global::System.Int32 _UpdatePeriod;
        private global::System.DateTime _ConfigTimestamp;
        private global::System.Nullable<global::System.Boolean> _Authorized;
        private global::System.String _VirtualPath;
        private DateTime m_timestamp;

        public static Dashboard CreateDashboard(global::System.Int32 id, global::System.String url, global::System.Int32 updatePeriod, global::System.DateTime configTimestamp)
        {
            return new Dashboard
            {
                Id = id,
                Url = url,
                UpdatePeriod = updatePeriod,
                ConfigTimestamp = configTimestamp
            };
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Id
        {
            get { return _Id; }
            set
            {
                // Key setter: notifications are raised only for a different value, so assigning
                // the same id again leaves change tracking untouched.
                if (_Id != value)
                {
                    ReportPropertyChanging("Id");
                    _Id = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Id");
                    ReportPropertyChanged("Id");
                }
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String Url
        {
            get { return _Url; }
            set
            {
                ReportPropertyChanging("Url");
                // The false argument makes SetValidValue reject a null Url, matching the
                // non-nullable column.
                _Url = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Url");
                ReportPropertyChanged("Url");
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 UpdatePeriod
        {
            get { return _UpdatePeriod; }
            set
            {
                ReportPropertyChanging("UpdatePeriod");
                // Stored as given; no range or unit is checked here.
                _UpdatePeriod = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "UpdatePeriod");
                ReportPropertyChanged("UpdatePeriod");
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime ConfigTimestamp
        {
            get { return _ConfigTimestamp; }
            set
            {
                ReportPropertyChanging("ConfigTimestamp");
                _ConfigTimestamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ConfigTimestamp");
                ReportPropertyChanged("ConfigTimestamp");
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Nullable<global::System.Boolean> Authorized
        {
            get { return _Authorized; }
            set
            {
                ReportPropertyChanging("Authorized");
                _Authorized = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Authorized");
                ReportPropertyChanged("Authorized");
            }
        }

        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String VirtualPath
        {
            get { return _VirtualPath; }
            set
            {
                ReportPropertyChanging("VirtualPath");
                // The true argument allows VirtualPath to be null.
                _VirtualPath = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, true, "VirtualPath");
                ReportPropertyChanged("VirtualPath");
            }
        }

        /// <summary>
        /// Kept out of XML and SOAP serialization but still a data member, so only the DataContract
        /// path carries the related graphs.
        /// </summary>
        [XmlIgnore]
        [System.Xml.Serialization.SoapIgnore]
        [System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_DashboardGraph_Dashboard", "DashboardGraph")]
        public global::System.Data.Objects.DataClasses.EntityCollection<global::ServerLogic.Models.DashboardGraph> DashboardGraphs
        {
            get
            {
                // Reads the related DashboardGraph collection from the relationship manager on
                // each access, by relationship and role name.
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.GetRelatedCollection<global::ServerLogic.Models.DashboardGraph>("ServerLogic.FK_DashboardGraph_Dashboard", "DashboardGraph");
            }
            set {
                // A null value is ignored, leaving the existing collection in place; a non-null
                // one is wired in through InitializeRelatedCollection.
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)(this)).RelationshipManager.InitializeRelatedCollection<global::ServerLogic.Models.DashboardGraph>("ServerLogic.FK_DashboardGraph_Dashboard", "DashboardGraph", value);
                }
            }
        }

        /// <summary>
        /// Stamps Timestamp with the current UTC time for instances created through this
        /// constructor.
        /// </summary>
        public Dashboard(){
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Has no EDM or data-member attribute, so it is neither stored nor part of the data
        /// contract.
        /// </summary>
        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }


        [System.Runtime.Serialization.OnDeserialized]
        void OnDeserialized(System.Runtime.Serialization.StreamingContext context) {
            // Deserialization skips the constructor, so the timestamp is reset here to when the
            // copy was rebuilt.
            m_timestamp = DateTime.Now.ToUniversalTime();
            
        }

        /// <summary>
        /// Returns the first dashboard with the given id from the supplied context, or null when
        /// none exists; the caller owns the context and its lifetime.
        /// </summary>
        public static Dashboard GetDashboard(int id, WebEntities context) {
            var dashboard = context.Dashboards.FirstOrDefault(d => d.Id == id);
            return dashboard;
        }
    }
}
