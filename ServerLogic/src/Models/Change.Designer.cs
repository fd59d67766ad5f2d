#pragma warning disable 1591

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// No Metadata Documentation available.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Change")]
    public partial class Change : global::System.Data.Objects.DataClasses.EntityObject
    {
        #region Factory Method
        
        /// <summary>
        /// Create a new Change object.
        /// </summary>
        /// <param name="entityType">Initial value of the EntityType property.</param>
        /// <param name="entityID">Initial value of the EntityID property.</param>
        /// <param name="parentEntityType">Initial value of the ParentEntityType property.</param>
        /// <param name="parentID">Initial value of the ParentID property.</param>
        /// <param name="oldParentID">Initial value of the OldParentID property.</param>
        /// <param name="status">Initial value of the Status property.</param>
        /// <param name="timeStamp">Initial value of the TimeStamp property.</param>
        public static Change CreateChange(global::System.String entityType, global::System.Int32 entityID, global::System.String parentEntityType, global::System.Int32 parentID, global::System.Int32 oldParentID, global::System.Int32 status, global::System.DateTime timeStamp)
        {
            Change change = new Change();
            change.EntityType = entityType;
            change.EntityID = entityID;
            change.ParentEntityType = parentEntityType;
            change.ParentID = parentID;
            change.OldParentID = oldParentID;
            change.Status = status;
            change.TimeStamp = timeStamp;
            return change;
        }

        #endregion
        #region Primitive Properties
        
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String EntityType
        {
            get
            {
                return _EntityType;
            }
            set
            {
                if (_EntityType != value)
                {
                    OnEntityTypeChanging(value);
                    ReportPropertyChanging("EntityType");
                    _EntityType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "EntityType");
                    ReportPropertyChanged("EntityType");
                    OnEntityTypeChanged();
                }
            }
        }
        private global::System.String _EntityType;
        partial void OnEntityTypeChanging(global::System.String value);
        partial void OnEntityTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 EntityID
        {
            get
            {
                return _EntityID;
            }
            set
            {
                if (_EntityID != value)
                {
                    OnEntityIDChanging(value);
                    ReportPropertyChanging("EntityID");
                    _EntityID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "EntityID");
                    ReportPropertyChanged("EntityID");
                    OnEntityIDChanged();
                }
            }
        }
        private global::System.Int32 _EntityID;
        partial void OnEntityIDChanging(global::System.Int32 value);
        partial void OnEntityIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.String ParentEntityType
        {
            get
            {
                return _ParentEntityType;
            }
            set
            {
                if (_ParentEntityType != value)
                {
                    OnParentEntityTypeChanging(value);
                    ReportPropertyChanging("ParentEntityType");
                    _ParentEntityType = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, false, "ParentEntityType");
                    ReportPropertyChanged("ParentEntityType");
                    OnParentEntityTypeChanged();
                }
            }
        }
        private global::System.String _ParentEntityType;
        partial void OnParentEntityTypeChanging(global::System.String value);
        partial void OnParentEntityTypeChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 ParentID
        {
            get
            {
                return _ParentID;
            }
            set
            {
                if (_ParentID != value)
                {
                    OnParentIDChanging(value);
                    ReportPropertyChanging("ParentID");
                    _ParentID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "ParentID");
                    ReportPropertyChanged("ParentID");
                    OnParentIDChanged();
                }
            }
        }
        private global::System.Int32 _ParentID;
        partial void OnParentIDChanging(global::System.Int32 value);
        partial void OnParentIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 OldParentID
        {
            get
            {
                return _OldParentID;
            }
            set
            {
                if (_OldParentID != value)
                {
                    OnOldParentIDChanging(value);
                    ReportPropertyChanging("OldParentID");
                    _OldParentID = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "OldParentID");
                    ReportPropertyChanged("OldParentID");
                    OnOldParentIDChanged();
                }
            }
        }
        private global::System.Int32 _OldParentID;
        partial void OnOldParentIDChanging(global::System.Int32 value);
        partial void OnOldParentIDChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Int32 Status
        {
            get
            {
                return _Status;
            }
            set
            {
                if (_Status != value)
                {
                    OnStatusChanging(value);
                    ReportPropertyChanging("Status");
                    _Status = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "Status");
                    ReportPropertyChanged("Status");
                    OnStatusChanged();
                }
            }
        }
        private global::System.Int32 _Status;
        partial void OnStatusChanging(global::System.Int32 value);
        partial void OnStatusChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Data.Objects.DataClasses.EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                OnTimeStampChanging(value);
                ReportPropertyChanging("TimeStamp");
                _TimeStamp = global::System.Data.Objects.DataClasses.StructuralObject.SetValidValue(value, "TimeStamp");
                ReportPropertyChanged("TimeStamp");
                OnTimeStampChanged();
            }
        }
        private global::System.DateTime _TimeStamp;
        partial void OnTimeStampChanging(global::System.DateTime value);
        partial void OnTimeStampChanged();
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public global::System.Data.Objects.DataClasses.EntityObject RelatedObject
        {
            get
            {
                return m_relatedObject;
            }
            set
            {
                m_relatedObject = value;
            }
        }
        private global::System.Data.Objects.DataClasses.EntityObject m_relatedObject;

        #endregion

    }

    #endregion

    public partial class Change
    {
        public class Comparer : global::System.Collections.Generic.IEqualityComparer<Change>
        {
            public bool Equals(Change x, Change y)
            {
                if (x.EntityType == y.EntityType
                    && x.EntityID == y.EntityID
                    && x.Status == y.Status
                    && x.ParentEntityType == y.ParentEntityType
                    && x.ParentID == y.ParentID
                    && x.OldParentID == y.OldParentID
                    )
                    return true;
                else
                    return false;
            }

            public int GetHashCode(Change obj)
            {
                return obj.EntityType.GetHashCode() ^
                       obj.ParentEntityType.GetHashCode() ^
                       obj.EntityID ^
                       ((obj.ParentID << 12) | (obj.ParentID >> 20)) ^
                       ((obj.OldParentID << 20) | (obj.OldParentID >> 12)) ^
                       (obj.Status << 28)
                 ;
            }
        }

        public int TempId = 0;
    }

}

#pragma warning restore 1591
