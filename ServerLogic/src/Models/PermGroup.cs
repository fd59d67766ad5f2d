/*
 * Maps a permission group entity for an Entity Framework object context. The key, name,
 * description and nullable type code each raise change-tracking notifications around their
 * assignment. Member users, user group alarm rows and Permission nodes are reached through
 * associations held by the entity's relationship manager, so these collections are filled only
 * when their related ends are loaded or attached. A UTC timestamp with no mapping attribute
 * records when the object was built or deserialized. Static helpers build the entity key from a
 * group id and resolve a group through a WebEntities context.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
    /// <summary>
    /// Defines a permission group that determines a user's access control to a user group's alarms 
    /// (as well as control access to the entire application).
    /// Permission groups can have a tree hierarchy of Permission Nodes that determine the access control.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "PermGroup")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class PermGroup : EntityObject
    {
		#region Factory Method
		
        /// <summary>
        /// Create a new PermGroup object.
        /// </summary>
        /// <param name="grpID">Initial value of the GrpID property.</param>
        public static PermGroup CreatePermGroup(Int32 grpID)
        {
            // The object initializer goes through the GrpID setter, so for a grpID of 0 the
            // setter's equality check finds no change and raises no notifications.
            return new PermGroup { GrpID = grpID };
        }

		#endregion
		
        #region Simple Properties
        
		[EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
		[DataMemberAttribute()]
		public Int32 GrpID
        {
          get
          {
              return this._GrpID;
          }
          set
          {
              // Only the key property skips notifications when the value is unchanged; Name,
              // Description and Type report a change on every assignment, even when assigning the
              // same value.
              if (this._GrpID != value)
              {
                  // The changing and changed calls bracket the store so the state manager sees
                  // both the old and the new value; dropping either one leaves tracking out of
                  // step with the field.
                  this.ReportPropertyChanging("GrpID");
                  this._GrpID = StructuralObject.SetValidValue(value, "GrpID");
                  this.ReportPropertyChanged("GrpID");
              }
          }
        }
        private Int32 _GrpID;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public string Name
        {
          get
          {
              return this._Name;
          }
          set
          {
              this.ReportPropertyChanging("Name");
              // The true argument lets SetValidValue accept null, which matches IsNullable = true
              // on the attribute.
              this._Name = StructuralObject.SetValidValue(value, true, "Name");
              this.ReportPropertyChanged("Name");
          }
        }
        private string _Name;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public string Description
        {
          get
          {
              return this._Description;
          }
          set
          {
              this.ReportPropertyChanging("Description");
              this._Description = StructuralObject.SetValidValue(value, true, "Description");
              this.ReportPropertyChanged("Description");
          }
        }
        private string _Description;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public Nullable<Int32> Type
        {
          get
          {
              return this._Type;
          }
          set
          {
              this.ReportPropertyChanging("Type");
              // Assigning null clears the type code, since both the property and its mapping are
              // nullable.
              this._Type = StructuralObject.SetValidValue(value, "Type");
              this.ReportPropertyChanged("Type");
          }
        }
        private Nullable<Int32> _Type;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// XmlIgnore and SoapIgnore keep the collection out of XML and SOAP output, while
        /// DataMember keeps it in data contract serialization.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_User_PermGroup", "User")]
        public EntityCollection<User> Members
        {
            get
            {
                // The relationship manager hands back the collection for the User end of
                // FK_User_PermGroup; it can be empty until the related users are loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<User>("ServerLogic.FK_User_PermGroup", "User");
            }
            set
            {
                // A null assignment is ignored, so a set can only attach a collection instance and
                // never detaches the relationship.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<User>("ServerLogic.FK_User_PermGroup", "User", value);
                }
            }
        }
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_UserGroupAlarms_PermGroup", "UserGroupAlarm")]
        public EntityCollection<UserGroupAlarm> UserGroupAlarms
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<UserGroupAlarm>("ServerLogic.FK_UserGroupAlarms_PermGroup", "UserGroupAlarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<UserGroupAlarm>("ServerLogic.FK_UserGroupAlarms_PermGroup", "UserGroupAlarm", value);
                }
            }
        }
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "PermGroupNodes", "PermTree")]
        public EntityCollection<Permission> Permissions
        {
            get
            {
                // The Permission end of PermGroupNodes uses the role name PermTree; Permission
                // reads the same association from its PermGroup role.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Permission>("ServerLogic.PermGroupNodes", "PermTree");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Permission>("ServerLogic.PermGroupNodes", "PermTree", value);
                }
            }
        }
        #endregion

        #region Timestamp
        private DateTime m_timestamp;

        public PermGroup()
        {
           // The factory method also runs this constructor, so every group created in code gets a
           // stamp.
           m_timestamp = DateTime.Now.ToUniversalTime();
        }

        public DateTime Timestamp
        {
            get { return m_timestamp; }
            set { m_timestamp = value; }
        }

        /// <summary>
        /// Data contract deserialization does not run the constructor, so this callback stamps the
        /// time again and replaces any timestamp carried in the serialized data.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            m_timestamp = DateTime.Now.ToUniversalTime();
        }
        #endregion

        /// <summary>
        /// TryGetObjectByKey checks entities already tracked by the context before querying the
        /// store; a missing id throws InvalidOperationException with a translated message formatted
        /// with the id, so callers get either a group or an exception, never null.
        /// </summary>
        public static PermGroup GetPermGroupById(int groupId, WebEntities context)
        {
            object e;
            if (!context.TryGetObjectByKey(BuildEntityKey(groupId), out e))
                throw new InvalidOperationException(String.Format(TranslationManager.GetException("PermGroup_NotExists"), groupId));
            // The cast matches the entity set named in the key that BuildEntityKey produces.
            return (PermGroup)e;
        }

        public static System.Data.EntityKey BuildEntityKey(int permGroupId)
        {
            // The qualified set name and the key member GrpID must match the container and the key
            // property, or lookups by this key find nothing.
            return WebEntities.BuildEntityKey(permGroupId, "WebEntities.PermGroup", "GrpID");
        }
    }
    
}
