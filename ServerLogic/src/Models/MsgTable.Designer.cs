#pragma warning disable 1591

using System;

namespace ServerLogic.Models
{
    #region Entities
    
    /// <summary>
    /// Entity of the MsgTables set; the code uses only the set itself, so only its key is mapped.
    /// </summary>
    [global::System.Runtime.Serialization.DataContractAttribute(IsReference=true)]
    [global::System.Serializable()]
    [global::System.Data.Objects.DataClasses.EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="MsgTable")]
    public partial class MsgTable : global::System.Data.Objects.DataClasses.EntityObject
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
    }

    #endregion
    
}

#pragma warning restore 1591
