#pragma warning disable 1591

using System;

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// Links a location to the dashboard template its dashboard follows; one row per location.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="LocationDashboardTemplate")]
    public partial class LocationDashboardTemplate : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Primitive Properties
        
        /// <summary>
        /// Key: the location, set by the caller (1 stands for the global dashboard).
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 LocationID
        {
            get
            {
                return _LocationID;
            }
            set
            {
                if (_LocationID != value)
                {
                    OnLocationIDChanging(value);
                    ReportPropertyChanging("LocationID");
                    _LocationID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "LocationID");
                    ReportPropertyChanged("LocationID");
                    OnLocationIDChanged();
                }
            }
        }
        private global::System.Int32 _LocationID;
        partial void OnLocationIDChanging(global::System.Int32 value);
        partial void OnLocationIDChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// The template the location's dashboard follows.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "LocationDashboardTemplateDashboardTemplate", "DashboardTemplate")]
        public DashboardTemplate DashboardTemplate
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DashboardTemplate>("ServerLogic.LocationDashboardTemplateDashboardTemplate", "DashboardTemplate").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DashboardTemplate>("ServerLogic.LocationDashboardTemplateDashboardTemplate", "DashboardTemplate").Value = value;
            }
        }

        #endregion
    }

    #endregion
    
}

#pragma warning restore 1591
