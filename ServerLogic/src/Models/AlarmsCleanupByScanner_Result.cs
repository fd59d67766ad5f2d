/*
 * Holds one row returned by the scanner-based alarm cleanup: a nullable scanner id and a nullable
 * count of deleted rows. It is mapped as an Entity Framework complex type and marked for binary
 * and data-contract serialization.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [EdmComplexType(NamespaceName = "ServerLogic", Name = "AlarmsCleanupByScanner_Result")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class AlarmsCleanupByScanner_Result : ComplexObject
    {
        #region Primitive Properties
    
        private Nullable<int> _ScannerID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> ScannerID
        {
            get
            {
                return _ScannerID;
            }
            set
            {
                // The Changing report must run before the field is written and the Changed report
                // after it, so change tracking sees the old value and then the new one; DelCount
                // below follows the same order.
                ReportPropertyChanging("ScannerID");
                _ScannerID = StructuralObject.SetValidValue(value, "ScannerID");
                ReportPropertyChanged("ScannerID");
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
