/*
 * Holds one row returned by the category-based alarm cleanup: a nullable category id and a
 * nullable count of deleted rows. It is mapped as an Entity Framework complex type and marked for
 * binary and data-contract serialization.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [EdmComplexType(NamespaceName = "ServerLogic", Name = "AlarmsCleanupByCategory_Result")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class AlarmsCleanupByCategory_Result : ComplexObject
    {
        #region Primitive Properties
    
        private Nullable<int> _CategoryID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> CategoryID
        {
            get
            {
                return _CategoryID;
            }
            set
            {
                // The Changing report must run before the field is written and the Changed report
                // after it, so change tracking sees the old value and then the new one; the same
                // pattern guards DelCount below.
                ReportPropertyChanging("CategoryID");
                _CategoryID = StructuralObject.SetValidValue(value, "CategoryID");
                ReportPropertyChanged("CategoryID");
            }
        }
        
        private Nullable<int> _DelCount;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> DelCount
        {
            get
            {
                return _DelCount;
            }
            set
            {
                ReportPropertyChanging("DelCount");
                _DelCount = StructuralObject.SetValidValue(value, "DelCount");
                ReportPropertyChanged("DelCount");
            }
        }

        #endregion
    
    }

}
