#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Cluster")]
    public partial class Cluster : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Cluster object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        public static Cluster CreateCluster(global::System.Int32 id, global::System.String name)
        {
            Cluster cluster = new Cluster();
            cluster.Id = id;
            cluster.Name = name;
            return cluster;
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
        public global::System.String Name
        {
            get
            {
                return _Name;
            }
            set
            {
                OnNameChanging(value);
                ReportPropertyChanging("Name");
                _Name = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
                OnNameChanged();
            }
        }
        private global::System.String _Name;
        partial void OnNameChanging(global::System.String value);
        partial void OnNameChanged();

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Switch_Cluster", "Switch")]
        public global::System.Data.Objects.DataClasses.EntityCollection<Switch> Switches
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Switch>("ServerLogic.FK_Switch_Cluster", "Switch");
            }
            set
            {
                if ((value != null))
                {
                    ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Switch>("ServerLogic.FK_Switch_Cluster", "Switch", value);
                }
            }
        }

        #endregion
    }

    #endregion

    public partial class Cluster
    {
        #region properties

        private DateTime m_timestamp;

        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
            set
            {
                m_timestamp = value;
            }
        }

        #endregion

        #region constructors

        public Cluster()
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        public Cluster(string name)
        {
            Name = name;
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        [global::System.Runtime.Serialization.OnDeserialized]
        private void OnDeserialized(global::System.Runtime.Serialization.StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }

        #endregion

        #region methods

        public static Cluster GetCluster(int id, WebEntities context)
        {
            return context.Clusters.Include("Switches").FirstOrDefault(mi => mi.Id == id);
        }

        public static List<Cluster> GetClusters()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                return wrapper.Context.Clusters.Include("Switches.Cluster")
                                              .OrderBy(cluster => cluster.Name)
                                              .ToList();
            }
        }

        #endregion
    }
    
}

#pragma warning restore 1591
