/*
 * Holds one descendant, as a nullable id and name, found by the descendant lookup by id and type.
 * It is an Entity Framework complex type marked for binary and data-contract serialization.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [EdmComplexType(NamespaceName = "ServerLogic", Name = "GetDescendantsByIdAndType_Result")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class GetDescendantsByIdAndType_Result : ComplexObject
    {
        #region Primitive Properties
    
        private Nullable<int> _DescendantID;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> DescendantID
        {
            get
            {
                return _DescendantID;
            }
            set
            {
                ReportPropertyChanging("DescendantID");
                _DescendantID = StructuralObject.SetValidValue(value, "DescendantID");
                ReportPropertyChanged("DescendantID");
            }
        }
        
        private string _DescendantName;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string DescendantName
        {
            get
            {
                return _DescendantName;
            }
            set
            {
                ReportPropertyChanging("DescendantName");
                // The true argument lets a null name through. The Changing and Changed reports
                // must wrap the write in this order so that change tracking records the
                // transition.
                _DescendantName = StructuralObject.SetValidValue(value, true, "DescendantName");
                ReportPropertyChanged("DescendantName");
            }
        }

        #endregion
    
    }

}
