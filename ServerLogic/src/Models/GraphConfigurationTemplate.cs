/*
 * Entity Framework entity for the "GraphConfigurationTemplate" type of the ServerLogic model. It
 * holds an integer key, seven nullable string columns and a many-to-one link to a
 * DashboardTemplate. Each scalar setter wraps its field write between ReportPropertyChanging and
 * ReportPropertyChanged, so the ObjectContext tracking the entity records the edit for the next
 * save. The two navigation members keep no field of their own. Both go through the entity's
 * RelationshipManager with the same relationship name and role, so they read and write one shared
 * EntityReference.
 */
using System;
using System.Data.Objects.DataClasses;
  
namespace ServerLogic.Models
{
    /// <summary>
    /// IsReference = true makes the DataContract serializer write an object met twice in one graph
    /// once and refer back to it, instead of copying it or failing on a cycle.
    /// </summary>
    [System.Runtime.Serialization.DataContract(IsReference = true), Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="GraphConfigurationTemplate")]
    public class GraphConfigurationTemplate : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new GraphConfigurationTemplate object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        public static GraphConfigurationTemplate CreateGraphConfigurationTemplate(int id)
        {
            return new GraphConfigurationTemplate {Id = id};
        }
        #endregion
        #region Primitive Properties
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // The equality guard means assigning the current key again raises no change
                // notifications at all.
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
        /// The true passed to SetValidValue marks the column nullable, so null is stored as is.
        /// Unlike Id, there is no equality check, so the notifications fire on every assignment,
        /// even one that repeats the current value.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value, true, "Type");
                ReportPropertyChanged("Type");
            }
        }
        private string _Type;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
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
        [System.Runtime.Serialization.DataMemberAttribute()]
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
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string States
        {
            get
            {
                return _States;
            }
            set
            {
                ReportPropertyChanging("States");
                _States = StructuralObject.SetValidValue(value, true, "States");
                ReportPropertyChanged("States");
            }
        }
        private string _States;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Display
        {
            get
            {
                return _Display;
            }
            set
            {
                ReportPropertyChanging("Display");
                _Display = StructuralObject.SetValidValue(value, true, "Display");
                ReportPropertyChanged("Display");
            }
        }
        private string _Display;
    
        /// <summary>
        /// Interval is kept as free text, like the other string columns; nothing in this entity
        /// parses or checks its content.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Interval
        {
            get
            {
                return _Interval;
            }
            set
            {
                ReportPropertyChanging("Interval");
                _Interval = StructuralObject.SetValidValue(value, true, "Interval");
                ReportPropertyChanged("Interval");
            }
        }
        private string _Interval;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                ReportPropertyChanging("Title");
                _Title = StructuralObject.SetValidValue(value, true, "Title");
                ReportPropertyChanged("Title");
            }
        }
        private string _Title;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// XmlIgnore and SoapIgnore keep the related dashboard out of XML and SOAP output, while
        /// DataMember keeps it in DataContract serialization. The getter yields null when no
        /// dashboard is linked or the link has not been loaded.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [System.Xml.Serialization.SoapIgnore]
        [System.Runtime.Serialization.DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_GraphConfigurationTemplate_DashboardTemplate", "DashboardTemplate")]
        public DashboardTemplate DashboardTemplate
        {
            get
            {
                // The relationship is named with its namespace prefix here, while the attribute
                // above gives namespace and name apart; both identify the same association and
                // role.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DashboardTemplate>("ServerLogic.FK_GraphConfigurationTemplate_DashboardTemplate", "DashboardTemplate").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DashboardTemplate>("ServerLogic.FK_GraphConfigurationTemplate_DashboardTemplate", "DashboardTemplate").Value = value;
            }
        }

        /// <summary>
        /// Returns the EntityReference itself, so callers can test IsLoaded, call Load or read
        /// EntityKey without touching the dashboard entity; Browsable(false) hides it from designer
        /// property grids.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EntityReference<DashboardTemplate> DashboardTemplateReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<DashboardTemplate>("ServerLogic.FK_GraphConfigurationTemplate_DashboardTemplate", "DashboardTemplate");
            }
            set
            {
                // A null assignment is ignored, so a deserializer writing null here leaves the
                // current reference in place; only a non-null reference is attached through
                // InitializeRelatedReference.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<DashboardTemplate>("ServerLogic.FK_GraphConfigurationTemplate_DashboardTemplate", "DashboardTemplate", value);
                }
            }
        }

        #endregion
    }
}
