/*
 * Location entity of the ServerLogic model: one node in a hierarchy keyed by LocationID and linked
 * upward by ParentID, with database helpers and a floor-plan placement routine. Scalar setters
 * report changes to Entity Framework tracking, and navigation members go through the
 * RelationshipManager. Parent and Children are plain fields outside the mapping and are filled
 * only by callers. The static lookups build a key with BuildEntityKey and throw
 * InvalidOperationException with a translated message when nothing matches. GetSequential numbers
 * siblings, and SetXYLocation searches a grid on the floor picture, testing each candidate against
 * other floor objects with checkIfFreePosition.
 */
using CommonServersLib.Translations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Objects.DataClasses;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.Xml.Serialization;
using CommonServersLib;

namespace ServerLogic.Models
{
    /// <summary>
    /// The KnownType entries let the DataContract serializer accept these subclasses wherever a
    /// Location is declared.
    /// </summary>
    [Serializable]
    [EdmEntityTypeAttribute(NamespaceName = "ServerLogic", Name = "Location")]
    [DataContract(IsReference = true)]
    [KnownType(typeof(Rack))]
    [KnownType(typeof(Device))]
    [KnownType(typeof(Outlet))]
    [KnownType(typeof(Floor))]
    [KnownType(typeof(Building))]
    public class Location : EntityObject
    {
        #region Factory Method
        /// <summary>
        /// Create a new Location object.
        /// </summary>
        /// <param name="locationID">Initial value of the LocationID property.</param>
        /// <param name="name">Initial value of the Name property.</param>
        /// <param name="type">Initial value of the Type property.</param>
        /// <param name="sequentialNum">Initial value of the SequentialNum property.</param>
        public static Location CreateLocation(int locationID, string name, int type, int sequentialNum)
        {
            return new Location {LocationID = locationID, Name = name, Type = type, SequentialNum = sequentialNum};
        }
        #endregion
        #region Primitive Properties

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int LocationID
        {
            get
            {
                return _LocationID;
            }
            set
            {
                // The equality guard means re-assigning the current key raises no change
                // notifications.
                if (_LocationID != value)
                {
                    ReportPropertyChanging("LocationID");
                    _LocationID = StructuralObject.SetValidValue(value, "LocationID");
                    ReportPropertyChanged("LocationID");
                }
            }
        }
        private int _LocationID;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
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
                // The false argument marks Name non-nullable, so SetValidValue rejects null with a
                // ConstraintException.
                _Name = StructuralObject.SetValidValue(value, false, "Name");
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;

        /// <summary>
        /// A null ParentID marks a top-level location; GetSequential groups siblings by this value,
        /// and SetXYLocation reads it to find the parent and the floor.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public int? ParentID
        {
            get
            {
                return _ParentID;
            }
            set
            {
                ReportPropertyChanging("ParentID");
                _ParentID = StructuralObject.SetValidValue(value, "ParentID");
                ReportPropertyChanged("ParentID");
            }
        }
        private int? _ParentID;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Type
        {
            get
            {
                return _Type;
            }
            set
            {
                ReportPropertyChanging("Type");
                _Type = StructuralObject.SetValidValue(value, "Type");
                ReportPropertyChanged("Type");
            }
        }
        private int _Type;

        /// <summary>
        /// SequentialNum is the location's ordinal among siblings, assigned by SetSequentialNum;
        /// ShouldSerializeSequentialNum keeps it out of XML output.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int SequentialNum
        {
            get
            {
                return _SequentialNum;
            }
            set
            {
                ReportPropertyChanging("SequentialNum");
                _SequentialNum = StructuralObject.SetValidValue(value, "SequentialNum");
                ReportPropertyChanged("SequentialNum");
            }
        }
        private int _SequentialNum;

        /// <summary>
        /// X and Y are floor-picture coordinates; SetXYLocation treats null as 0 and treats 0 as
        /// not yet placed.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public double? X
        {
            get
            {
                return _X;
            }
            set
            {
                ReportPropertyChanging("X");
                _X = StructuralObject.SetValidValue(value, "X");
                ReportPropertyChanged("X");
            }
        }
        private double? _X;

        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=true)]
        [DataMemberAttribute()]
        public double? Y
        {
            get
            {
                return _Y;
            }
            set
            {
                ReportPropertyChanging("Y");
                _Y = StructuralObject.SetValidValue(value, "Y");
                ReportPropertyChanged("Y");
            }
        }
        private double? _Y;

        #endregion
        #region Navigation Properties

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Address_Location", "Address")]
        public Address Address
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("ServerLogic.FK_Address_Location", "Address").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("ServerLogic.FK_Address_Location", "Address").Value = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        [DataMemberAttribute()]
        public EntityReference<Address> AddressReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Address>("ServerLogic.FK_Address_Location", "Address");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Address>("ServerLogic.FK_Address_Location", "Address", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Location_Picture", "Picture")]
        public Picture Picture
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Picture>("ServerLogic.FK_Location_Picture", "Picture").Value;
            }
            set
            {
                ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Picture>("ServerLogic.FK_Location_Picture", "Picture").Value = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        [DataMemberAttribute()]
        public EntityReference<Picture> PictureReference
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedReference<Picture>("ServerLogic.FK_Location_Picture", "Picture");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedReference<Picture>("ServerLogic.FK_Location_Picture", "Picture", value);
                }
            }
        }

        /// <summary>
        /// RefreshPortsStates iterates this collection, so it covers only the ports the collection
        /// holds at call time.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Port_Location", "Port")]
        public EntityCollection<Port> Ports
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Port>("ServerLogic.FK_Port_Location", "Port");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Port>("ServerLogic.FK_Port_Location", "Port", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_Alarm_Location", "Alarm")]
        public EntityCollection<Alarm> Alarms
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<Alarm>("ServerLogic.FK_Alarm_Location", "Alarm");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<Alarm>("ServerLogic.FK_Alarm_Location", "Alarm", value);
                }
            }
        }

        /// <summary>
        /// FloorChildrens and FloorChildrens1 come from two distinct foreign keys, the BuildingID
        /// one and the FloorID one, and are kept apart by relationship name.
        /// </summary>
        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_FloorChildren_BuildingID", "FloorChildren")]
        public EntityCollection<FloorChildren> FloorChildrens
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FloorChildren>("ServerLogic.FK_FloorChildren_BuildingID", "FloorChildren");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FloorChildren>("ServerLogic.FK_FloorChildren_BuildingID", "FloorChildren", value);
                }
            }
        }

        [XmlIgnore]
        [SoapIgnore]
        [DataMemberAttribute()]
        [EdmRelationshipNavigationPropertyAttribute("ServerLogic", "FK_FloorChildren_FloorID", "FloorChildren")]
        public EntityCollection<FloorChildren> FloorChildrens1
        {
            get
            {
                return ((IEntityWithRelationships)this).RelationshipManager.GetRelatedCollection<FloorChildren>("ServerLogic.FK_FloorChildren_FloorID", "FloorChildren");
            }
            set
            {
                if ((value != null))
                {
                    ((IEntityWithRelationships)this).RelationshipManager.InitializeRelatedCollection<FloorChildren>("ServerLogic.FK_FloorChildren_FloorID", "FloorChildren", value);
                }
            }
        }

        #endregion

        /// <summary>
        /// Not mapped to a column; ParentID is the stored link, and this field stays null unless a
        /// caller sets Parent.
        /// </summary>
        private Location m_parent;

        private DateTime m_timestamp;

        /// <summary>
        /// These methods follow the ShouldSerialize{Property} convention checked by XmlSerializer
        /// and component designers, and each returns false unconditionally.
        /// </summary>
        public bool ShouldSerializeSequentialNum()
        {
            return false;
        }

        public bool ShouldSerializeAlarms()
        {
            return false;
        }

        public bool ShouldSerializePicture()
        {
            return false;
        }

        /// <summary>
        /// PictureID is derived from the reference's EntityKey, so it is available without loading
        /// the Picture. The first key value is turned into a string and parsed: a key value of 42
        /// yields 42, and no key yields null.
        /// </summary>
        [DataMember]
        public int? PictureID
        {
            get
            {
                return PictureReference.EntityKey != null
                    ? int.Parse(PictureReference.EntityKey.EntityKeyValues[0].Value.ToString()) 
                    : (int?)null;
            }
        }

        /// <summary>
        /// The list starts empty, so Children and AddChild work before anything is added; only an
        /// explicit null assignment through Children leaves it null.
        /// </summary>
        private List<Location> m_children = new List<Location>();
        public Location()
        {
            this.m_timestamp = System.DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Gets a reference to the parent
        /// </summary>
        [DataMember]
        public Location Parent
        {
            get { return m_parent; }
            set { m_parent = value; }
        }

        /// <summary>
        /// Gets the sub locations belonging to the object
        /// </summary>
        [XmlIgnore, SoapIgnore]
        public List<Location> Children
        {
            get { return m_children; }
            set { m_children = value; }
        }

        /// <summary>
        /// Adds a child to the location
        /// </summary>
        /// <param name="newChild">The child to add</param>
        public void AddChild(Location newChild)
        {
            m_children.Add(newChild);
        }

        /// <summary>
        /// Gets or sets the instance timestamp
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
            set
            {
                m_timestamp = value;
            }
        }

        /// <summary>
        /// Deserialization skips the constructor, so this hook restores the fresh UTC timestamp on
        /// received copies.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.m_timestamp = System.DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Checks if the entity exists in the database
        /// </summary>
        /// <param name="context">The DB context to use</param>
        /// <param name="entityId">The entity to check</param>
        public static void CheckEntityExist(WebEntities context, int entityId)
        {
            object entity;
            // TryGetObjectByKey looks in the context's tracked entities first and queries the
            // database only when the key is not found there. The fetched entity is discarded here;
            // only its existence matters.
            if (!context.TryGetObjectByKey(BuildEntityKey(entityId), out entity))
            {
                throw new InvalidOperationException(
                    string.Format(TranslationManager.GetException("Location_NotExists"), entityId));
            }
        }

        /// <summary>
        /// Builds an entity key for a Location entity
        /// </summary>
        /// <param name="locationID">The entity ID</param>
        /// <returns>The new entity key</returns>
        public static EntityKey BuildEntityKey(int locationID)
        {
            // The key names the WebEntities.Locations entity set and the LocationID key member,
            // which is what TryGetObjectByKey needs for the lookups above and below.
            return WebEntities.BuildEntityKey(locationID, "WebEntities.Locations", "LocationID");
        }

        /// <summary>
        /// Gets a Location by ID from the DB
        /// </summary>
        /// <param name="locationId">The wanted location's ID</param>
        /// <param name="context">The DB context to use</param>
        /// <returns>The Location</returns>
        public static Location GetLocationById(int locationId, WebEntities context)
        {
            object entity;
            var key = BuildEntityKey(locationId);
            // This is the same lookup and failure as CheckEntityExist, but the found object is
            // returned, cast to Location.
            if (!context.TryGetObjectByKey(key, out entity))
            {
                throw new InvalidOperationException(
                    string.Format(TranslationManager.GetException("Location_NotExists"), locationId));
            }
            return (Location)entity;
        }

        /// <summary>
        /// Gets the sequential number of a Location, by its parent
        /// </summary>
        /// <returns>The sequential number</returns>
        public static int GetSequential(WebEntities context, int? parentId)
        {
            // The null case compares against a literal null, which LINQ to Entities translates to
            // IS NULL. Comparing with a null variable can translate to an equality that matches no
            // rows in SQL.
            var siblings = parentId == null
                               ? context.Locations.Where(l => l.ParentID == null)
                               : context.Locations.Where(l => l.ParentID == parentId);
            // Count and Max run as two queries. For siblings numbered 1, 2 and 5 the result is 6,
            // and with no siblings it is 1, so gaps are never refilled.
            return siblings.Count() == 0
                      ? 1
                      : 1 +
                        siblings.Max(l1 => l1.SequentialNum);
        }

        /// <summary>
        /// Gets the sequential number of a Location
        /// </summary>
        /// <returns>The sequential number</returns>
        public int GetSequential(WebEntities context)
        {
            return GetSequential(context, ParentID);
        }

        /// <summary>
        /// Sets the sequential number of a Location
        /// </summary>
        public void SetSequentialNum(WebEntities context)
        {
            // The number is only assigned to the entity; persisting it is left to the caller's
            // SaveChanges.
            SequentialNum = GetSequential(context);
        }

        /// <summary>
        /// Refreshes the ports' state.
        /// </summary>
        public void RefreshPortsStates(WebEntities context, bool isPreloaded = false)
        {
            foreach (var port in this.Ports)
            {
                // Each port refreshes with the same context and preload flag.
                port.RefreshState(context, isPreloaded);
            }
        }
        /// <summary>
        /// Sets a location's XY.
        /// </summary>
        /// <param name="floor">The floor the location is in.</param>
        /// <param name="floorObjects">The floor's objects.</param>
        public void SetXYLocation(Location floor, List<Location> floorObjects)
        {
            // Addresses, countries, states and buildings have no floor position, so their X and Y
            // are left untouched.
            if (Type == (int)LocationType.Address || Type == (int)LocationType.Country 
				|| Type == (int)LocationType.State || Type == (int)LocationType.Building)
			    return;


		    // Without a floor argument, the nearest Floor ancestor is looked up from ParentID. Its
		    // picture reference is loaded because the picture's size bounds the search.
		    if (floor == null)
		    {
                floor = LocationManager.Instance.GetAncestorOfType((int)ParentID, LocationType.Floor);
                if (floor == null)
                    return;
                floor.PictureReference.Load();
		    }
		
		    int width = 0;
            int height = 0;
            if (floor.Picture != null)
            {
                width = (int)floor.Picture.Width;
                height = (int)floor.Picture.Height;
            }
		    // A floor without a picture, or with a zero width or height, leaves the location
		    // unplaced.
		    if (width == 0 || height == 0)
			    return;

            var coordinates = new Position(X.HasValue ? X.Value : 0, Y.HasValue ? Y.Value : 0);
            var stepsToNext = new Position(0, 0);
            // Racks, cabinets and frames step 260 across and 80 down and start at (80, 80) when
            // unplaced.
            if (Type == (int)LocationType.Rack || Type == (int)LocationType.Cabinet || Type == (int)LocationType.Frame)
            {
                stepsToNext = new Position(260, 80);
                if (coordinates.X == 0)
                    coordinates.X = 80;
                if (coordinates.Y == 0)
                    coordinates.Y = 80;
            }
            else
            {
                // Other objects step 20 across and 25 down. Under a rack-like parent they start
                // one step below it, so a parent at (340, 80) gives a start of (340, 105);
                // otherwise they start at (20, 20).
                stepsToNext = new Position(20, 25);
                var parentObject = LocationManager.Instance.GetLocation((int)ParentID, true);
                if (parentObject != null && (parentObject.Type == (int)LocationType.Rack || parentObject.Type == (int)LocationType.Cabinet || parentObject.Type == (int)LocationType.Frame))
                {
                    if (coordinates.X == 0)
                        coordinates.X = parentObject.X.GetValueOrDefault(0);
                    if (coordinates.Y == 0)
                        coordinates.Y = parentObject.Y.GetValueOrDefault(0) + 25;
                }
                else
                {
                    if (coordinates.X == 0)
                        coordinates.X = 20;
                    if (coordinates.Y == 0)
                        coordinates.Y = 20;
                }
            }

		    // The start is clamped to the picture size, so a stored position beyond the floor edge
		    // is pulled back onto it.
		    coordinates.X = Math.Min(coordinates.X, width);
		    coordinates.Y = Math.Min(coordinates.Y, height);

		    // When the caller supplies no floor objects, they are fetched for this floor, which
		    // lets batch callers pass one list for many placements.
		    if (floorObjects == null)
                floorObjects = LocationManager.Instance.GetLocations(floor.LocationID, 3, false);	  

		    // nextLocation is the probe that moves; coordinates keeps the start of the current
		    // row, so each wrap returns to the same X.
		    var nextLocation = new Position(0, 0) {X = coordinates.X, Y = coordinates.Y};
		    bool freeLocation = true;
		    do
		    {
			    // An occupied probe advances one step to the right; a free probe ends the loop
			    // unless the wrap checks below force another pass.
			    freeLocation = checkIfFreePosition(nextLocation, floorObjects);
			    if (!freeLocation)
				    nextLocation.X += stepsToNext.X;

                if (Type == (int)LocationType.Rack || Type == (int)LocationType.Cabinet || Type == (int)LocationType.Frame)
				{
					// Rows of rack-like objects wrap once X reaches the width less one step. For a
					// width of 1000 starting at X 80, the probes are 80, 340 and 600; reaching 860
					// (at least 740) resets X to 80 and moves down 80.
					if (nextLocation.X >= (width - stepsToNext.X))
					{
						freeLocation = false;
						nextLocation.X = coordinates.X;
						nextLocation.Y += stepsToNext.Y;
					}
				}
				else
				{
					// Other objects fill rows of at most 12 slots. Starting at X 20, the slots are
					// 20 through 240; reaching 260 (above 240), or passing the width, wraps to a
					// new row 25 lower. Rows past the bottom start a new column 260 to the right
					// at the original Y.
					if (nextLocation.X > coordinates.X + (11 * stepsToNext.X) || nextLocation.X > width) 
					{
						freeLocation = false;
						nextLocation.X = coordinates.X;
						nextLocation.Y += stepsToNext.Y;

						if (nextLocation.Y > height)
						{
							coordinates.X += 260;
							nextLocation.X = coordinates.X;
							nextLocation.Y = coordinates.Y;
						}
					}
				}

                // Once the probe or the row start leaves the picture, the search gives up and
                // keeps the current X and Y, with null read as 0, even when that spot is occupied.
                if (nextLocation.X > width || nextLocation.Y > height ||
                    coordinates.X > width || coordinates.Y > height)
                {
                    nextLocation = new Position(X.GetValueOrDefault(0), Y.GetValueOrDefault(0));
                    break;
                }    // place the object on exiting object
		    }
		    while (freeLocation == false);
		
		    // Only the entity's properties change; saving them is left to the caller.
		    X = nextLocation.X;
		    Y = nextLocation.Y;
	    }

        private bool checkIfFreePosition(Position setLoc, List<Location> floorObjects)
        {
                // Every object uses a fixed 20 by 25 footprint, whatever its type. The location
                // itself is skipped by LocationID, and objects with a null X or Y never block a
                // position.
                foreach (Location loc in floorObjects)	
                {
					if (loc.LocationID == this.LocationID)
						continue;

                        // This is an axis-aligned overlap test. An object at (30, 30) blocks a
                        // probe at (20, 20), because 30 < 40, 50 > 20, 30 < 45 and 55 > 20. It
                        // does not block a probe at (50, 20), because 50 > 50 is false.
                        if (loc.X != null && loc.Y != null && loc.X < setLoc.X + 20 && loc.X + 20 > setLoc.X && loc.Y < setLoc.Y + 25 && loc.Y + 25 > setLoc.Y)
                            return false;
                }


                return true;
        }
    }
}
