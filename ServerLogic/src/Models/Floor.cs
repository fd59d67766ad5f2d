using System;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="Floor")]
    public class Floor : Location
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new Floor object.
        /// </summary>
        /// <param name="locationID">Initial value of the LocationID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        /// <param name="sequentialNum">Initial value of the SequentialNum property.</param>
        /// <param name="position">Initial value of the Position property.</param>
        public static Floor CreateFloor(int locationID, string name, int type, int sequentialNum, int position)
        {
            // Position is the only member declared here; the other values go to properties
            // inherited from Location.
            return new Floor
            {
                LocationID = locationID,
                Name = name,
                Type = type,
                SequentialNum = sequentialNum,
                Position = position
            }
        ;
        }
    
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = false)]
        [DataMember()]
        public int Position
        {
            get
            {
                return _Position;
            }
            set
            {
                // No equality check, unlike key setters, so assigning the same value still raises
                // change notifications and marks the entity modified.
                ReportPropertyChanging("Position");
                _Position = StructuralObject.SetValidValue(value, "Position");
                ReportPropertyChanged("Position");
            }
        }
        private int _Position;

        #endregion
    }
}
