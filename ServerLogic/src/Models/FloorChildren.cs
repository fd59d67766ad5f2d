/*
 * Represents a FloorChildren row whose identity is the combination of BuildingID, FloorID and
 * Type, plus an optional integer Value. It is related twice to Location: through
 * FK_FloorChildren_BuildingID, exposed as Location and LocationReference, and through
 * FK_FloorChildren_FloorID, exposed as Location1 and Location1Reference. All relationship reads
 * and writes go through the entity's RelationshipManager. Scalar setters raise change
 * notifications around each store so the ObjectContext can track edits.
 */
using System;
using System.ComponentModel;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ServerLogic.Models
{
    /// <summary>
    /// Metadata class
    /// </summary>
    [DataContract(IsReference=true)]
    [Serializable()]
    [EdmEntityTypeAttribute(NamespaceName="ServerLogic", Name="FloorChildren")]
    public class FloorChildren : EntityObject
    {
        #region Factory Method
    
        /// <summary>
        /// Create a new FloorChildren object.
        /// </summary>
        /// <param name="buildingID">Initial value of the BuildingID property.</param>
        /// <param name="floorID">Initial value of the FloorID property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        public static FloorChildren CreateFloorChildren(int buildingID, int floorID, int type)
        {
            // Sets all three key parts. Value is left null because the factory takes no argument
            // for it.
            return new FloorChildren
            {
                BuildingID = buildingID,
                FloorID = floorID,
                Type = type
            }
        ;
        }
    
        #endregion
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public int BuildingID
        {
            get
            {
                return _BuildingID;
            }
            set
            {
                // Each of the three key setters notifies and stores only when the value differs,
                // so assigning the same number to a key part is a no-op.
                if (_BuildingID != value)
                {
                    ReportPropertyChanging("BuildingID");
                    _BuildingID = StructuralObject.SetValidValue(value, "BuildingID");
                    ReportPropertyChanged("BuildingID");
                }
            }
        }
        private int _BuildingID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public int FloorID
        {
            get
            {
                return _FloorID;
            }
            set
            {
                if (_FloorID != value)
                {
                    ReportPropertyChanging("FloorID");
                    _FloorID = StructuralObject.SetValidValue(value, "FloorID");
                    ReportPropertyChanged("FloorID");
                }
            }
        }
        private int _FloorID;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = true, IsNullable = false)]
        [DataMember()]
        public int Type
        {
            get
            {
                return _Type;
            }
            set
            {
                // Type is part of the key, so rows for the same building and floor coexist only
                // when their Type differs; for example, (BuildingID 5, FloorID 7, Type 1) and (5,
                // 7, 2) are distinct entities.
                if (_Type != value)
                {
                    ReportPropertyChanging("Type");
                    _Type = StructuralObject.SetValidValue(value, "Type");
                    ReportPropertyChanged("Type");
                }
            }
        }
        private int _Type;
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarProperty(EntityKeyProperty = false, IsNullable = true)]
        [DataMember()]
        public Nullable<int> Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Value is nullable. Unlike the key setters, this one raises notifications on
                // every assignment, even when the value is unchanged.
                ReportPropertyChanging("Value");
                _Value = StructuralObject.SetValidValue(value, "Value");
                ReportPropertyChanged("Value");
            }
        }
        private Nullable<int> _Value;

        #endregion
        #region Navigation Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_FloorChildren_BuildingID", "Location")]
        public Location Location
        {
            get
            {
                // Reads the Location at the far end of FK_FloorChildren_BuildingID. The
                // reference's Value is null when no related entity is set or loaded.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_FloorChildren_BuildingID", "Location").Value;
            }
            // Assigning through the reference's Value replaces the related Location, and assigning
            // null clears it. LocationReference's setter, by contrast, ignores null.
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_FloorChildren_BuildingID", "Location").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Location> LocationReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_FloorChildren_BuildingID", "Location");
            }
            set
            {
                // A null assignment leaves the current reference in place. A non-null
                // EntityReference is handed to InitializeRelatedReference to become this entity's
                // reference for the association.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Location>("ServerLogic.FK_FloorChildren_BuildingID", "Location", value);
                }
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [XmlIgnoreAttribute()]
        [SoapIgnoreAttribute()]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_FloorChildren_FloorID", "Location")]
        public Location Location1
        {
            get
            {
                // Uses FK_FloorChildren_FloorID rather than FK_FloorChildren_BuildingID. The two
                // properties share a CLR type, so only the association name decides which related
                // Location each returns, and they can point at different entities.
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_FloorChildren_FloorID", "Location").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_FloorChildren_FloorID", "Location").Value = value;
            }
        }
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [BrowsableAttribute(false)]
        [DataMemberAttribute()]
        public EntityReference<Location> Location1Reference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Location>("ServerLogic.FK_FloorChildren_FloorID", "Location");
            }
            set
            {
                // As with LocationReference, a null assignment is ignored.
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Location>("ServerLogic.FK_FloorChildren_FloorID", "Location", value);
                }
            }
        }
        #endregion

    }
}
