/*
 * Maps a UserGroupAlarm row for the Entity Framework and WCF data contracts. It pairs an Id key
 * with a CategoryId and links the row to one PermGroup through FK_UserGroupAlarms_PermGroup.
 * Scalar setters report changes to the context's change tracker around each write, and the
 * PermGroup navigation goes through the entity's RelationshipManager.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.Objects.DataClasses;

namespace ServerLogic.Models
{
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="UserGroupAlarm")]
    [Serializable()]
    [DataContract(IsReference=true)]
    public class UserGroupAlarm : EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new UserGroupAlarm object.
        /// </summary>
        /// <param name="id">Initial value of the Id property.</param>
        /// <param name="categoryId">Initial value of the CategoryId property.</param>
        public static UserGroupAlarm CreateUserGroupAlarm(int id, int categoryId)
        {
            // Both values are int, so no null checks apply; the PermGroup link is left unset.
            return new UserGroupAlarm
            {
                Id = id,
                CategoryId = categoryId
            };
        }

        #endregion
        #region Primitive Properties
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMember]
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                // Only writes when the value differs, so reassigning the current key raises no
                // change notifications.
                if (_Id != value)
                {
                    this.ReportPropertyChanging("Id");
                    _Id = StructuralObject.SetValidValue(value, "Id");
                    this.ReportPropertyChanged("Id");
                }
            }
        }
        private int _Id;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMember]
        public int CategoryId
        {
            get
            {
                return _CategoryId;
            }
            set
            {
                // There is no equality check here, so assigning the current CategoryId still
                // reports a change.
                this.ReportPropertyChanging("CategoryId");
                _CategoryId = StructuralObject.SetValidValue(value, "CategoryId");
                this.ReportPropertyChanged("CategoryId");
            }
        }
        private int _CategoryId;

        #endregion

        #region Navigation Properties
        
        [XmlIgnore]
        [SoapIgnore]
        [DataMember]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_UserGroupAlarms_PermGroup", "PermGroup")]
        public PermGroup PermGroup
        {
            get
            {
                // Value is the PermGroup at the other end of FK_UserGroupAlarms_PermGroup;
                // assigning it re-points that relationship in the context.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PermGroup>("ServerLogic.FK_UserGroupAlarms_PermGroup", "PermGroup").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PermGroup>("ServerLogic.FK_UserGroupAlarms_PermGroup", "PermGroup").Value = value;
            }
        }
        
        [Browsable(false)]
        [DataMember]
        public EntityReference<PermGroup> PermGroupReference
        {
            get
            {
                // Returns the EntityReference itself, so callers can Load it or read its EntityKey
                // without the PermGroup object.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<PermGroup>("ServerLogic.FK_UserGroupAlarms_PermGroup", "PermGroup");
            }
            set
            {
                // A null assignment is ignored; a non-null reference is attached with
                // InitializeRelatedReference, as happens when this DataMember is deserialized.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<PermGroup>("ServerLogic.FK_UserGroupAlarms_PermGroup", "PermGroup", value);
                }
            }
        }

        #endregion
    }
}
