#pragma warning disable 1591

using System;
using System.Linq;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// One MPO connector of a cassette; the cassette's ports point at it as MPOFront or MPOBack.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="MPO")]
    public partial class MPO : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Primitive Properties
        
        /// <summary>
        /// Key, given by the database.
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

        #endregion

    
        #region Navigation Properties
    
        /// <summary>
        /// The cassette the MPO belongs to.
        /// </summary>
        [global::System.Xml.Serialization.XmlIgnoreAttribute()]
        [global::System.Xml.Serialization.SoapIgnoreAttribute()]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        [global::System.Data.Objects.DataClasses.EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_MPO_Cassette", "Cassette")]
        public Cassette Cassette
        {
            get
            {
                return ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cassette>("ServerLogic.FK_MPO_Cassette", "Cassette").Value;
            }
            set
            {
                ((global::System.Data.Objects.DataClasses.IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Cassette>("ServerLogic.FK_MPO_Cassette", "Cassette").Value = value;
            }
        }

        #endregion
    }

    #endregion

    public partial class MPO
    {
        #region methods

        /// <summary>
        /// Stores the values of this MPO, as received from a client, over the stored one with the
        /// same Id and returns the stored MPO with its cassette.
        /// </summary>
        public MPO Update()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                MPO dbMpo = context.MPOes.Include("Cassette").FirstOrDefault(m => m.Id == Id);

                if (dbMpo == null)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("MPO_NotExists"), Id));
                }

                // Copies the received values onto the tracked MPO with the same key.
                context.ApplyCurrentValues("MPOes", this);
                ChangeMonitor.Instance.SetChange(context, dbMpo, ChangeStatus.Update);
                context.SaveChanges();

                return dbMpo;
            }
        }

        #endregion
    }
    
}

#pragma warning restore 1591
