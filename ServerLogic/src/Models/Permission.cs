/*
 * Maps one node of a permission tree, keyed by TreeID with an optional name. A self-referencing
 * association links each node to one Parent and many Children, and a second association ties nodes
 * to any number of permission groups. All navigation goes through the entity's relationship
 * manager, so relations appear only as far as the related entities are loaded or attached.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Defines a node in a permission tree. A permission tree is a hierarchal tree of nodes that determine control to a user group's alarms.
    /// The tree of a page defines the data that the page can view.
    /// </summary>
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "Permission")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class Permission : EntityObject
    {
		#region Factory Method
		
        /// <summary>
        /// Create a new Permission object.
        /// </summary>
        /// <param name="treeID">Initial value of the TreeID property.</param>
        public static Permission CreatePermission(Int32 treeID)
        {
            // The initializer runs the TreeID setter; a treeID of 0 equals the default and raises
            // no notification.
            return new Permission { TreeID = treeID };
        }

		#endregion
		
        #region Simple Properties
        
		[EdmScalarPropertyAttribute(EntityKeyProperty = true, IsNullable = false)]
		[DataMemberAttribute()]
		public Int32 TreeID
        {
          get
          {
              return _TreeID;
          }
          set
          {
              // Only the key property skips notifications when the value is unchanged.
              if (_TreeID != value)
              {
                  ReportPropertyChanging("TreeID");
                  _TreeID = StructuralObject.SetValidValue(value, "TreeID");
                  ReportPropertyChanged("TreeID");
              }
          }
        }
        private Int32 _TreeID;
    
		
		[EdmScalarPropertyAttribute(EntityKeyProperty = false, IsNullable = true)]
		[DataMemberAttribute()]
		public String Name
        {
          get
          {
              return _Name;
          }
          set
          {
              ReportPropertyChanging("Name");
              // The true argument allows a null name, as the attribute declares.
              _Name = StructuralObject.SetValidValue(value, true, "Name");
              ReportPropertyChanged("Name");
          }
        }
        private String _Name;

        #endregion

        #region Navigation Properties

        /// <summary>
        /// FK_PermTree_PermTree links a node to itself; PermTree1 is the child end and PermTree the
        /// parent end, and these role names must stay paired with Parent and ParentReference.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_PermTree_PermTree", "PermTree1")]
        public EntityCollection<Permission> Children
        {
            get
            {
                // The collection can be empty until the child nodes are loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Permission>("ServerLogic.FK_PermTree_PermTree", "PermTree1");
            }
            set
            {
                // A null assignment is ignored rather than clearing the children.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Permission>("ServerLogic.FK_PermTree_PermTree", "PermTree1", value);
                }
            }
        }
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_PermTree_PermTree", "PermTree")]
        public Permission Parent
        {
            get
            {
                // Value is null for a root node or when the parent has not been loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Permission>("ServerLogic.FK_PermTree_PermTree", "PermTree").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Permission>("ServerLogic.FK_PermTree_PermTree", "PermTree").Value = value;
            }
        }
        /// <summary>
        /// ParentReference gives access to the reference object itself, for example to load the
        /// parent on demand or read its key; Browsable(false) hides it from designers.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Permission> ParentReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Permission>("ServerLogic.FK_PermTree_PermTree", "PermTree");
            }
            set
            {
                // A null assignment is ignored, so only a reference instance can be attached here.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Permission>("ServerLogic.FK_PermTree_PermTree", "PermTree", value);
                }
            }
        }
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "PermGroupNodes", "PermGroup")]
        public EntityCollection<PermGroup> PermGroup
        {
            get
            {
                // The PermGroup end of PermGroupNodes; a node can belong to several groups at
                // once.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<PermGroup>("ServerLogic.PermGroupNodes", "PermGroup");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<PermGroup>("ServerLogic.PermGroupNodes", "PermGroup", value);
                }
            }
        }
        #endregion
    }
}
