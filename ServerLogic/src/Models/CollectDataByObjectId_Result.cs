/*
 * Holds one name and value pair from the per-object data collection result, as an Entity Framework
 * complex type marked for binary and data-contract serialization. Both members may be null.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [EdmComplexType(NamespaceName = "ServerLogic", Name = "CollectDataByObjectId_Result")]
    [Serializable()]
    [DataContractAttribute(IsReference = true)]
    public class CollectDataByObjectId_Result : ComplexObject
    {
        #region Primitive Properties
    
        private string _Name;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                // The true argument declares the string nullable, so a null name is stored as is.
                // The change reports on either side of the write let change tracking see the old
                // value and then the new one.
                _Name = StructuralObject.SetValidValue(value, true, "Name");
                ReportPropertyChanged("Name");
            }
        }
        
        private Nullable<int> _Value;
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public Nullable<int> Value
        {
            get
            {
                return _Value;
            }
            set
            {
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
            }
        }

        #endregion
    
    }

}
