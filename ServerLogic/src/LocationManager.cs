/*
 * Reads and writes the location tree (company down to device), the addresses attached to locations
 * and the floor pictures used as maps, through one shared instance. Most methods open their own
 * WebEntityWrapper context, load related rows into it so navigation properties fill in, do their
 * work and dispose it before returning. Tree reads come from GetLocationByParentID and are
 * re-typed by ReplaceLocationClasses before parent and child links are set. Writes check their
 * input, add new entities or copy detached values onto attached ones with ApplyCurrentValues,
 * save, and report through ChangeMonitor and LogManager. Reparent, move and sort run stored
 * procedures over a separate EntityConnection, and reparent and move then call repositionLocation
 * to recompute floor-map X,Y in a fresh context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.Security;

namespace ServerLogic
{
    /// <summary>
    /// Work with all subclasses of Location (Company, Building, Floor (places for Picture), Network Centre, Computer Room, ECPM, Room, Rack, Outlet, Device).
    /// </summary>
    public class LocationManager : IDisposable
    {
        #region "Constructors"

        /// <summary>
        /// Created when the type is first used. With the private constructor below, this is the
        /// only LocationManager there is, reached through Instance.
        /// </summary>
        static LocationManager m_Instanse = new LocationManager();

        /// <summary>
        /// The static instance of the LocationManager. 
        /// </summary>
        public static LocationManager Instance
        {
            get { return m_Instanse; }
        }

        #endregion
        private ReaderWriterLock m_locker = new ReaderWriterLock();

        #region "(Private) Constructors"

        /// <summary>
        /// Private so that no code outside the class can create a second manager; everything goes
        /// through Instance.
        /// </summary>
        private LocationManager() { }

        #endregion
        #region "Functions"

        /// <summary>
        /// Destructor of LocationManager.
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Returns all locations in db as flat list ordered by SequentialNum (used for the sort).
        /// </summary>
        public List<Location> GetLocations()
        {
            // Include("Address") fetches each location's Address in the same query, so the address
            // is already filled when the list is used after the context is disposed.
            using (WebEntityWrapper dbWrapper = new WebEntityWrapper())
            {
                WebEntities context = dbWrapper.Context;
                // Ordering by SequentialNum gives sibling order as kept by SetSequentialNum on
                // insert and by the move and sort stored procedures.
                return context.Locations.Include("Address").OrderBy(location => location.SequentialNum).ToList();
            }
        }

        /// <summary>
        /// Returns locations in db as flat list ordered by SequentialNum (used for the sort).
        /// This method include ports
        /// </summary>
        public List<Location> GetLocationWithPorts(List<int> ids)
        {
            using (WebEntityWrapper dbWrapper = new WebEntityWrapper())
            {
                WebEntities context = dbWrapper.Context;
                // Ports are loaded eagerly for each matched location. An empty id list matches
                // nothing and returns an empty list.
                return context.Locations.Include("Ports").OrderBy(location => location.SequentialNum).Where(l => ids.Contains(l.LocationID)).ToList();
            }
        }

        /// <summary>
        /// Return the nearest location of a given type, starting with the location itself and going up through its parents.
        /// </summary>
        public Location GetAncestorOfType(int locationId, LocationType ancestorType)
        {
            Location ancestorLocation;
            using (WebEntityWrapper dbWrapper = new WebEntityWrapper())
            {
                WebEntities context = dbWrapper.Context;

                // The search starts with the location itself, so a location that already has the
                // wanted type is returned as is.
                ancestorLocation = context.Locations.FirstOrDefault(l => l.LocationID == locationId);

                // An unknown id gives null without walking any further.
                if (ancestorLocation == null)
                    return null;

                // Each pass runs one query for the parent. Example: Device -> Rack -> Room ->
                // Floor with ancestorType Floor takes three parent lookups after the first read.
                // If the root is reached (ParentID null), the lookup finds nothing, the loop ends
                // and null is returned.
                while (ancestorLocation != null && ancestorLocation.Type != (int)ancestorType)
                    ancestorLocation = context.Locations.FirstOrDefault(l => l.LocationID == ancestorLocation.ParentID);
            }
            return ancestorLocation;
        }

        /// <summary>
        /// Returns the locations retrieved from db corresponding to the specified levels.
        /// </summary>
        public List<Location> GetLocations(int locationParentId, int levels, bool asTree)
        {
            using (WebEntityWrapper dbWrapper = new WebEntityWrapper())
            {
                WebEntities context = dbWrapper.Context;
                // Loading every address into this context lets the context link each location
                // fetched below to its Address without one query per location.
                context.Addresses.ToList(); // prefetch Address

                List<Location> locations = new List<Location>();

                // The locations under locationParentId, down to the given number of levels, are
                // keyed by LocationID so that parents can be looked up in the loop. ToDictionary
                // throws if the same id is returned twice.
                Dictionary<int, Location> dictLocation = context.GetLocationByParentID(locationParentId, levels).ToDictionary(loc => loc.LocationID);
                // Rack, outlet and device entries are swapped for their typed entities, with
                // ports, before any links are made. Linking first would tie children to objects
                // that are then thrown away.
                ReplaceLocationClasses(context, dictLocation, false);

                // Loads all ports and port connections into the context so that RefreshPortsStates
                // below can follow port links without a query per port.
                context.Ports.ToList();
                context.PortConnections.ToList();

                foreach (Location location in dictLocation.Values)
                {

                    if (location.ParentID != null)
                    {
                        // As a tree, only direct children of locationParentId become top-level
                        // entries, and deeper ones are reached through Children. As a flat list,
                        // every location that has a parent is added. Example: parent 5 with child
                        // 10 and grandchild 20 (parent 10) gives [10] with 20 under 10 as a tree,
                        // and [10, 20] flat.
                        if (location.ParentID.Value == locationParentId || !asTree)
                            locations.Add(location);
                        // A parent that is not in the fetched set is not linked, so Parent stays
                        // unset for that entry.
                        if (dictLocation.ContainsKey(location.ParentID.Value))
                        {
                            Location parentLocation = dictLocation[location.ParentID.Value];

                            parentLocation.AddChild(location);
                            location.Parent = parentLocation;
                        }
                    }
                    else
                    {
                        // A location with no parent is always added at the top level, whatever
                        // asTree is.
                        locations.Add(location);
                    }

                    // Only outlets and devices carry port state, so only they are refreshed.
                    if ((location is Outlet) || (location is Device))
                    {
                        location.RefreshPortsStates(context, true);
                    }
                }

                return locations;
            }//End of using.
        }

        /// <summary>
        /// Returns the location with the given id, optionally refreshing its port states.
        /// </summary>
        public Location GetLocation(int locationId, bool includingPortStates)
        {
            using (WebEntityWrapper dbWrapper = new WebEntityWrapper())
            {
                WebEntities context = dbWrapper.Context;

                // Every port, with its MacIps and TerminalEquipmentData, is loaded into the
                // context first, so the location returned below has its ports and their data
                // filled.
                context.Ports.Include("MacIps").Include("TerminalEquipmentData").ToList();

                Location location = Location.GetLocationById(locationId, context);

                // An unknown id gives null rather than an exception.
                if (location == null) return null;

                // All work orders are loaded into the same context before port states are
                // refreshed against it.
                context.WorkOrders.ToList();

                if (includingPortStates)
                {
                    location.RefreshPortsStates(context, false);
                }

                return location;
            }//End of using.
        }

        /// <summary>
        /// Returns list of floor children from database.
        /// </summary>
        public List<FloorChildren> GetFloorChildren(int buildingID)
        {
            using (WebEntityWrapper dbWrapper = new WebEntityWrapper())
            {
                WebEntities context = dbWrapper.Context;

                // Returns an empty list when the building has no floor children.
                List<FloorChildren> locationFloorChildren = context.FloorChildrens.Where(b => b.BuildingID == buildingID).ToList();
                return locationFloorChildren;
            }//End of using.
        }


        /// <summary>
        /// Adds the specified location to db without padding.
        /// </summary>
        public static Location AddLocation(Location location, Location parentFloor, List<Location> parentFloorObjects)
        {
            // Types that AssetsManager does not support are turned down before any database work.
            if (!AssetsManager.Instance.IsLocationSupported(location))
                throw new InvalidOperationException(TranslationManager.GetException("Location_InvalidType"));
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                // When both Parent and ParentID are set they must agree. After this check ParentID
                // always comes from Parent.
                if (location.Parent != null)
                {
                    if (location.ParentID != null)
                        if (location.ParentID != location.Parent.LocationID)
                            throw new InvalidOperationException("ParentID does not correspond to LocationID of the Parent");
                    location.ParentID = location.Parent.LocationID;
                }

                if (location.ParentID != null)
                {
                    // Checks that the parent row exists before the insert, using the same context.
                    Location.CheckEntityExist(context, location.ParentID.Value);
                }

                // Only a new address (AddressID 0) can come along with a new location. An address
                // that is already stored can't be shared, so it is refused.
                if (location.Address != null)
                {
                    if (location.Address.AddressID == 0)
                        location.AddressReference.Value = location.Address;
                    else
                        throw new InvalidOperationException(TranslationManager.GetException("Address_ExistingCannotBeAssigned"));
                }

                Rack rack = location as Rack;
                if (rack != null)
                {
                    // A rack must have at least one unit; zero or negative NumberOfU is refused.
                    if (rack.NumberOfU <= 0)
                        throw new InvalidOperationException(TranslationManager.GetException("Rack_InvalidNumOfU"));
                }

                // X,Y are worked out against the floor and the objects already on it.
                // AddMultipleLocations passes a null floor and list when the location has no floor
                // ancestor.
                location.SetXYLocation(parentFloor, parentFloorObjects);
                // The sequence number is set from the same context before the insert, so the new
                // location sorts among its siblings.
                location.SetSequentialNum(context);

                context.AddToLocations(location);
                context.SaveChanges();

                // Logged only after SaveChanges succeeds, with the user found through this
                // context.
                LogManager.AddLog(Category.User, LogCategory.Location, string.Format(TranslationManager.GetLog("Log_LocationAdded"), Helper.GetEnumValueName((LocationType)location.Type), location.Name), UserManager.GetCurrentUser(context), TraceEventType.Information);

                return location;
            }
        }

        /// <summary>
        /// Copy location. Currently used only to add multuple buildings\floors.
        /// </summary>
        public static List<Location> AddMultipleLocations(int? objCount, int? startIndex, Location location)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                List<Location> addedLocations = new List<Location>();
                // Requires location.ParentID to be set, since .Value throws on null. The floor
                // ancestor is looked up through the parent.
                Location parentFloor = Instance.GetAncestorOfType(location.ParentID.Value, LocationType.Floor);
                List<Location> parentFloorObjects = null;
                double addressShift = 0;
                if (parentFloor != null)
                {
                    // The floor's Picture is loaded so that SetXYLocation in AddLocation can use
                    // the map dimensions.
                    parentFloor.PictureReference.Load();
                    // Objects within three levels of the floor, used to place each copy apart from
                    // what is already there.
                    parentFloorObjects = Instance.GetLocations(parentFloor.LocationID, 3, false);
                }
                // A null objCount makes the comparison false, so nothing is added and an empty
                // list is returned.
                for (int i = 0; i < objCount; i++)
                {
                    Location loc = CloneManager.ShallowCopy(context, location, false);
                    Floor f = loc as Floor;
                    // Copied floors get consecutive positions. Example: Position 3 and three
                    // copies give 3, 4, 5.
                    if (f != null) f.Position = f.Position + i;
                    if ((loc.Type == (int)LocationType.Building) || (loc.Type == (int)LocationType.Site))
                    {
                        // Buildings and sites each get their own copy of the address, with
                        // latitude kept and longitude pushed east for each copy. This requires
                        // location.Address to be set.
                        loc.Address = CloneManager.ShallowCopy(context, location.Address, false);
                        loc.Address.Latitude = location.Address.Latitude;
                        loc.Address.Longitude = location.Address.Longitude + addressShift;

                        // Type value 2 is shifted by 0.002 per copy and the other type by 0.0005.
                        // Example: longitude 10 and three copies of type 2 give 10, 10.002 and
                        // 10.004.
                        addressShift += loc.Type == 2 ? 0.002 : 0.0005;
                    }
                    // The running index is appended to the name. Example: "Floor " with startIndex
                    // 1 gives "Floor 1", "Floor 2". A null startIndex makes the sum null, which
                    // appends nothing.
                    loc.Name = loc.Name + (startIndex + i);

                    // Only the first port of the template is copied onto each copy.
                    if (location.Ports.Count() > 0)
                    {
                        Port port = CloneManager.ShallowCopy(context, location.Ports.First(), false);
                        loc.Ports.Add(port);
                    }

                    // Each copy is saved on its own by AddLocation in its own context, so copies
                    // that were saved stay saved if a later one fails.
                    addedLocations.Add(AddLocation(f ?? loc, parentFloor, parentFloorObjects));
                    // Adding the new copy to the floor objects makes the next copy's placement
                    // avoid it.
                    if (parentFloorObjects != null)
                        parentFloorObjects.Add(loc);
                }
                return addedLocations;
            }
        }

        /// <summary>
        /// Updates the specified location. (if location is outlet (therefore it shows network), it updates all devices on outlet, if this device has not fixed ip address yet)
        /// </summary>
        public Location UpdateLocation(Location location)
        {

            // The incoming address is kept here because location.Address is set to null further
            // down before ApplyCurrentValues.
            Address attachedAddress = location.Address;

            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Location attachedLocation = null;
                // Outlets and devices are loaded with their ports so the state refresh at the end
                // works on the attached ports.
                if (location is Outlet || location is Device)
                    attachedLocation = context.Locations.Include("Ports").FirstOrDefault(l => l.LocationID == location.LocationID);
                else
                    attachedLocation = Location.GetLocationById(location.LocationID, context);

                WebEntities.LoadReference(attachedLocation.AddressReference);

                // ParentID and SequentialNum are copied from the stored row, so ApplyCurrentValues
                // can never move or reorder a location. Those changes go through ReparentLocation,
                // MoveLocation and SortLocation.
                location.ParentID = attachedLocation.ParentID;
                location.SequentialNum = attachedLocation.SequentialNum;

                // A null incoming address deletes the stored address, if there is one.
                if (attachedAddress == null)
                {
                    //If we have set to null and the entry is non null right now
                    if (attachedLocation.Address != null)
                    {
                        context.DeleteObject(attachedLocation.Address);
                        attachedLocation.Address = null;
                    }
                }
                else
                {
                    //If the address is not to be deleted, then either it exist and should not be updated; or it doesn't and need to be updated;
                    if (attachedAddress.AddressID != 0 && attachedAddress.AddressID != attachedLocation.Address.AddressID)
                        throw new InvalidOperationException(TranslationManager.GetException("Address_ExistingCannotBeAssigned"));
                    // A new address (id 0) replaces whatever is stored: the old row is deleted and
                    // the new one added and linked.
                    if (attachedAddress.AddressID == 0)
                    {
                        location.Address = null; //Set to null, so when ApplyCurrentValues is called it doesn't reset the database to null values
                        if (attachedLocation.Address != null)
                        {
                            context.DeleteObject(attachedLocation.Address);
                        }
                        context.AddToAddresses(attachedAddress);
                        attachedLocation.Address = attachedAddress;
                    }
                    else
                    {
                        // The same stored address: its values are copied onto the attached row.
                        context.ApplyCurrentValues("Addresses", attachedAddress);
                    }
                }

                // Only the first incoming port's values are applied.
                Port attachedPort = location.Ports.Count > 0 ? location.Ports.First() : null;
                if (attachedPort != null)
                {
                    context.ApplyCurrentValues("Ports", attachedPort);
                }
                // Both checks compare against the stored values, so they run before
                // ApplyCurrentValues overwrites them.
                UpdateLocationAsRack(context, location, attachedLocation);
                UpdateLocationAsDevice(context, location, attachedLocation);

                context.ApplyCurrentValues("Locations", location);

                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.Location, string.Format(TranslationManager.GetLog("Log_LocationUpdated"), Helper.GetEnumValueName((LocationType)location.Type), location.Name), UserManager.GetCurrentUser(context), TraceEventType.Information);

                // After saving, each port's state is recomputed, and outlet ports also refresh
                // their channel state.
                foreach (Port port in attachedLocation.Ports)
                {
                    port.RefreshState(context, false);

                    if (port is OutletPort)
                        (port as OutletPort).RefreshChannelState();
                }

                // The attached entity is returned, not the object passed in.
                return attachedLocation;
            }
        }

        /// <summary>
        /// Updates the locations positions.
        /// </summary>
        public void UpdateLocationsPosition(Location[] locations)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // Only X and Y are copied onto each stored location. A log entry is written for
                // each one, and all of them are saved together by the single SaveChanges at the
                // end.
                for (int i = 0; i < locations.Length; ++i)
                {
                    Location attachedLocation = null;
                    attachedLocation = Location.GetLocationById(locations[i].LocationID, context);

                    attachedLocation.X = locations[i].X;
                    attachedLocation.Y = locations[i].Y;

                    context.ApplyCurrentValues("Locations", attachedLocation);
                    LogManager.AddLog(Category.User, LogCategory.Location, string.Format(TranslationManager.GetLog("Log_LocationUpdated"), Helper.GetEnumValueName((LocationType)locations[i].Type), locations[i].Name), UserManager.GetCurrentUser(context), TraceEventType.Information);
                }
                context.SaveChanges();
            }
        }

        // Registers a change for a rack whose number of units was modified.
        private void UpdateLocationAsRack(WebEntities context, Location location, Location attachedLocation)
        {
            // A change is recorded only when the unit count differs. Both objects are cast to
            // Rack, so the stored row must also be a rack.
            if (location is Rack && ((Rack)location).NumberOfU != ((Rack)attachedLocation).NumberOfU)
            {
                ChangeMonitor.Instance.SetChange(context, location, ChangeStatus.Update);
            }

        }

        // Registers a change for an updated device.
        private void UpdateLocationAsDevice(WebEntities context, Location location, Location attachedLocation)
        {
            // Every device update is recorded, whatever fields changed.
            if (location is Device)
            {
                ChangeMonitor.Instance.SetChange(context, location, ChangeStatus.Update);
            }
        }

        /// <summary>
        /// Updates the parent of the location.
        /// </summary>
        public Location ReparentLocation(int locationId, int newParentId)
        {
            // The old parent is read before the procedure runs, so repositionLocation can tell
            // whether the parent really changed. A location with no parent throws here.
            int prevParentId = Instance.GetLocation(locationId, false).ParentID.Value;

            using (EntityConnection conn = new EntityConnection(ConfigurationManager.Instance.EntityConnectionString))
            {
                conn.Open();
                using (EntityCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "WebEntities.LocationReparent"; // This is the registered SP in the model
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("LocationID", locationId);
                    cmd.Parameters.AddWithValue("NewParentID", newParentId);
                    // The procedure runs on its own EntityConnection, outside any WebEntities
                    // context. Its result is seen by the fresh context that repositionLocation
                    // opens.
                    cmd.ExecuteNonQuery();
                }
            }

            return repositionLocation(locationId, newParentId, prevParentId);
        }

        /// <summary>
        /// Repositions the location to a given parent.
        /// </summary>
        public Location repositionLocation(int locationId, int newParentId, int prevParentId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Location location = null;
                // When the parent is unchanged nothing is placed and null is returned.
                if (prevParentId != newParentId)
                {
                    Location parent = Instance.GetLocation(newParentId, false);

                    // If parent type is "Floor", then we could use X,Y coordinates of new parent for correct floor object placement, 
                    // otherwise, use X,Y coordinates of grand parent(parent of new parent).
                    if (parent.Type != (int)ServerLogic.Models.LocationType.Floor)
                    {
                        // X,Y belong to a floor map, so when the new parent is not a floor the
                        // grandparent is tried instead. This requires the new parent to have a
                        // parent.
                        parent = Instance.GetLocation(parent.ParentID.Value, false);

                        // If grand parent type is "Floor", (our desired one), load everything.
                        if (parent.Type == (int)ServerLogic.Models.LocationType.Floor)
                        {
                            // Reloaded with Picture in this context so SetXYLocation can use the
                            // map size.
                            parent = context.Locations.Include("Picture").FirstOrDefault(loc => loc.LocationID == parent.LocationID);
                        }
                    }
                    else
                    {
                        // load "Picture" reference, so we could use X,Y coordinates of Floor image in the "SetXYLocation" method
                        parent = context.Locations.Include("Picture").FirstOrDefault(loc => loc.LocationID == parent.LocationID);
                    }

                    // Update object position(consider parent chnage) only when it was re-parented to the "Floor" object
                    if (parent.Type == (int)ServerLogic.Models.LocationType.Floor)
                    {
                        List<ServerLogic.Models.Location> parentFloorObjects = Instance.GetLocations(parent.LocationID, 3, false);

                        location = Location.GetLocationById(locationId, context);
                        // X and Y are cleared so SetXYLocation picks a fresh spot on the new floor
                        // instead of keeping the old coordinates.
                        location.X = null;
                        location.Y = null;
                        location.ParentID = newParentId;
                        location.SetXYLocation(parent, parentFloorObjects);
                        // Adding the moved location to the list lets its children, placed below,
                        // avoid its spot.
                        if (!parentFloorObjects.Contains(location))
                            parentFloorObjects.Add(location);

                        context.ApplyCurrentValues("Locations", location);
                        context.SaveChanges();

                        // If the moved object is a Room, NetworkRoom or DataCenterRoom,
                        // set new X,Y coordinates for each children object on the Floor map image based on the parent location
                        if (location.Type == (int)LocationType.Room || location.Type == (int)LocationType.NetworkRoom || location.Type == (int)LocationType.DataCenterRoom)
                        {
                            for (int i = 0; i < location.Children.Count; i++)
                            {
                                location.Children[i].X = null;
                                location.Children[i].Y = null;
                                location.Children[i].SetXYLocation(parent, parentFloorObjects);
                                if (!parentFloorObjects.Contains(location.Children[i]))
                                    parentFloorObjects.Add(location.Children[i]);
                                context.ApplyCurrentValues("Locations", location.Children[i]);
                                context.SaveChanges();
                            }
                        }
                    }
                }
                return location;
            } // End of using.
        } // End of RepositionLocation


        /// <summary>
        /// Moves the location given before a given sibling.
        /// </summary>
        public Location MoveLocation(int locationId, int beforeLocationId, int newParentId)
        {
            // Same pattern as ReparentLocation: read the old parent, run the procedure, then
            // re-place on the floor map. The procedure also takes the sibling to insert before.
            int prevParentId = Instance.GetLocation(locationId, false).ParentID.Value;

            using (EntityConnection conn = new EntityConnection(ConfigurationManager.Instance.EntityConnectionString))
            {
                conn.Open();
                using (EntityCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "WebEntities.LocationMove"; // This is the registered SP in the model
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("LocationID", locationId);
                    cmd.Parameters.AddWithValue("BeforeLocationID", beforeLocationId);
                    cmd.Parameters.AddWithValue("NewParentID", newParentId);
                    cmd.ExecuteNonQuery();
                }
            }

            return repositionLocation(locationId, newParentId, prevParentId);
        }

        /// <summary>
        /// Sorts the location children alphabetically (it updates sequence number).
        /// </summary>
        public void SortLocation(int parentId)
        {
            // Only sibling order changes, so no repositioning follows.
            using (EntityConnection conn = new EntityConnection(ConfigurationManager.Instance.EntityConnectionString))
            {
                conn.Open();
                using (EntityCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "WebEntities.LocationSort"; // This is the registered SP in the model
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("ParentId", parentId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes location from db.
        /// </summary>
        public void DeleteLocation(int locationId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Location locationToDelete = Location.GetLocationById(locationId, context);
                // Company locations can never be deleted.
                if (locationToDelete.Type == (int)LocationType.Company)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("Location_CannotDeleteCompany"));
                }

                // Up to ten levels of descendants are gathered, and the root is added so that it
                // is cleaned up the same way.
                Dictionary<int, Location> dLocations = context.GetLocationByParentID(locationId, 10).ToDictionary(loc => loc.LocationID);

                dLocations.Add(locationToDelete.LocationID, locationToDelete);

                foreach (Location location in dLocations.Values)
                {
                    // Each location loses its work orders, then its type-specific ports,
                    // connections or rack equipment, before a delete change is recorded.
                    WorkOrdersManager.Instance.DeleteWorkOrdersByLocation(location.LocationID, context);
                    CleanupIfOutlet(location, context);
                    CleanupIfDevice(location, context);
                    CleanupIfRack(location, context);

                    ChangeMonitor.Instance.SetChange(context, location, ChangeStatus.Delete);
                    context.SaveChanges(); // Needed to support multiple foreigh keys refercing the same object.
                }
                // The root is fetched from the dictionary again, the object the cleanup steps
                // worked on, including the one CleanupIfRack detaches and attaches again.
                locationToDelete = dLocations[locationId];
                // The Address is loaded so it is tracked by the context when the location is
                // deleted.
                if (!locationToDelete.AddressReference.IsLoaded) locationToDelete.AddressReference.Load();

                // Only the root is passed to DeleteObject. The descendants are not deleted one by
                // one here.
                context.DeleteObject(locationToDelete);

                context.SaveChanges();

                // Logged only after the delete is saved.
                LogManager.AddLog(Category.User, LogCategory.Location, string.Format(TranslationManager.GetLog("Log_LocationDeleted"), Helper.GetEnumValueName((LocationType)locationToDelete.Type), locationToDelete.Name), UserManager.GetCurrentUser(context), TraceEventType.Information);
            }
        }
        #endregion

        #region "Address"
        /// <summary>
        /// Adds address to db.
        /// </summary>
        public Address AddAddress(Address address)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // After saving, the returned address has its database-generated AddressID.
                context.AddToAddresses(address);
                context.SaveChanges();

                return address;
            }
        }

        /// <summary>
        /// Updates address already stored in db.
        /// </summary>
        public void UpdateAddress(Address address)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // The stored address must be attached before ApplyCurrentValues, which copies
                // values onto a tracked entity with the same key.
                Address attachedAddress = Address.GetAddressById(address.AddressID, context);

                context.ApplyCurrentValues("Addresses", address);

                context.SaveChanges();
            }
        }

        #endregion
        #region "Picture"

        /// <summary>
        /// Adds picture to db.
        /// </summary>
        public Picture AddPicture(string fileName, string description, byte[] imageBytes, int width, int height)
        {
            // Only .jpeg, .jpg and .png names are accepted, in any letter case. Other names give
            // null and nothing is stored.
            if (!(fileName.ToLower().EndsWith(".jpeg") || fileName.ToLower().EndsWith(".jpg") || fileName.ToLower().EndsWith(".png")))
                return null;

            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // A status message for the map upload is set while the picture is stored and
                // cleared after.
                StatusLogManager.AddMessage(StatusLogCategory.UploadMap);

                Picture picture = new Picture();
                picture.Image = imageBytes;
                picture.Description = description;
                picture.FileName = fileName;
                picture.Width = width;
                picture.Height = height;

                context.AddToPictures(picture);
                // Saved first so the picture has its generated ID before the change is recorded.
                // The second SaveChanges stores the change record.
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, picture, ChangeStatus.Insert);

                StatusLogManager.ClearMessage(StatusLogCategory.UploadMap);

                context.SaveChanges();
                // The image bytes are emptied on the returned object only, after saving, so the
                // caller does not get the full image back.
                picture.Image = new byte[0];

                return picture;
            }
        }

        /// <summary>
        /// Returns all pictures from db.
        /// </summary>
        public List<Picture> GetAllPicture()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                // AsEnumerable loads every location and filters in memory for those with a
                // picture.
                List<Location> pictureLocations = context.Locations.AsEnumerable().Where(l => l.PictureID != null).ToList();

                List<Picture> locationsPictures = context.Pictures.OrderBy(picture => picture.FileName).ToList();
                foreach (Location location in pictureLocations)
                {
                    // Each location is added to its picture's Locations so that IsUsed can be set
                    // from the count.
                    locationsPictures.Find(p => p.ID == location.PictureID).Locations.Add(location);
                }
                foreach (Picture picture in locationsPictures)
                {
                    picture.IsUsed = picture.Locations.Count > 0;
                    picture.CheckDimentions(context);
                    // Bytes are stripped from every picture in the list; GetPicture is the one
                    // that returns them.
                    picture.Image = new byte[0];
                }
                return locationsPictures;
            }
        }

        /// <summary>
        /// Returns picture from db based on id.
        /// </summary>
        public Picture GetPicture(int pictureId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Picture picture = context.Pictures.FirstOrDefault(pic => pic.ID == pictureId);

                // An unknown id throws instead of returning null.
                if (picture == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Picture_NotExists"), pictureId));

                picture.CheckDimentions(context);
                return picture;
            }
        }

        /// <summary>
        /// Assigns a picture to a location.
        /// </summary>
        public Location AssignPictureToLocation(int locationId, int pictureId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Location location = context.Locations.Include("Picture").FirstOrDefault(loc => loc.LocationID == locationId);
                if (location == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Location_NotExists"), locationId));

                Picture picture = context.Pictures.Include("Locations").FirstOrDefault(pic => pic.ID == pictureId);
                if (picture == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Picture_NotExists"), pictureId));

                // The picture being replaced is marked as updated, along with the new one.
                if (location.Picture != null)
                    ChangeMonitor.Instance.SetChange(context, location.Picture, ChangeStatus.Update);

                location.Picture = picture;

                ChangeMonitor.Instance.SetChange(context, picture, ChangeStatus.Update);

                context.SaveChanges();
                location.Picture.CheckDimentions(context);

                // Set new X,Y coordinates for each children object on the Floor map image
                List<Location> locationsWithoutXY = Instance.GetLocations(location.LocationID, 3, false).Where(l => !l.X.HasValue || !l.Y.HasValue).ToList();
                foreach (Location l in locationsWithoutXY)
                {
                    // The location itself serves as the floor, and the list holds only the
                    // unplaced objects. Each object is copied to its attached row and saved before
                    // the next one.
                    l.SetXYLocation(location, locationsWithoutXY);
                    Location attachedChild = Location.GetLocationById(l.LocationID, context);
                    attachedChild.X = l.X;
                    attachedChild.Y = l.Y;
                    context.SaveChanges();
                }

                return location;
            }
        }

        /// <summary>
        /// Removes a picture for a given location.
        /// </summary>
        public Location RemovePictureFromLocation(int locationId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Location location = context.Locations.Include("Picture").FirstOrDefault(loc => loc.LocationID == locationId);
                if (location == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Location_NotExists"), locationId));

                // Only the picture being removed is recorded as a change. The picture itself stays
                // in the database.
                if (location.Picture != null)
                    ChangeMonitor.Instance.SetChange(context, location.Picture, ChangeStatus.Update);
                location.Picture = null;
                context.SaveChanges();

                return location;
            }
        }

        /// <summary>
        /// Gets picture based on location.
        /// </summary>
        public Picture GetPictureByLocation(int locationId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Location location = context.Locations.Include("Picture").FirstOrDefault(loc => loc.LocationID == locationId);
                // Missing location and missing picture both throw the same exception.
                if (location == null || location.Picture == null)
                    throw new InvalidOperationException(string.Format("Location with ID={0} does not exist or has no picture", locationId));

                location.Picture.CheckDimentions(context);
                return location.Picture;
            }
        }

        /// <summary>
        /// Updates picture.
        /// </summary>
        public void UpdatePicture(int pictureId, string fileName, string description)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Picture picture = context.Pictures.FirstOrDefault(pic => pic.ID == pictureId);
                if (picture == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Picture_NotExists"), pictureId));

                // Only the name and description change; image and dimensions are left as they are.
                picture.FileName = fileName;
                picture.Description = description;

                ChangeMonitor.Instance.SetChange(context, picture, ChangeStatus.Update);

                context.SaveChanges();
                picture.CheckDimentions(context);
            }
        }

        /// <summary>
        /// Deletes picture from db.
        /// </summary>
        public void DeletePicture(int pictureId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;

                Picture picture = context.Pictures.Include("Locations").FirstOrDefault(pic => pic.ID == pictureId);
                if (picture == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Picture_NotExists"), pictureId));

                // A picture still assigned to any location can't be deleted.
                if (picture.Locations.Count > 0)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Picture_AssignedToFloor"), pictureId));

                ChangeMonitor.Instance.SetChange(context, picture, ChangeStatus.Delete);
                context.DeleteObject(picture);
                context.SaveChanges();
            }
        }
        #endregion

        /// <summary>
        /// Swaps base Location entries in locationDict for typed Rack, Outlet and Device entities
        /// under the same key. Outlets and devices come with their ports, so later port-state code
        /// has them. Other types are left as they are.
        /// </summary>
        public void ReplaceLocationClasses(WebEntities context, Dictionary<int, Location> locationDict, bool isFullLoad)
        {
            List<int> RackId = new List<int>();
            List<int> OutletId = new List<int>();
            List<int> DeviceId = new List<int>();

            foreach (Location location in locationDict.Values)
            {
                switch (location.Type)
                {
                    case 7:
                        RackId.Add(location.LocationID);
                        // The codes collected here are queried again below as Rack, Outlet and
                        // Device. Detaching the base entity lets the typed query create a new
                        // tracked entity with the same key.
                        context.Detach(location);
                        break;
                    case 8:
                        OutletId.Add(location.LocationID);
                        context.Detach(location);
                        break;
                    case 9:
                        DeviceId.Add(location.LocationID);
                        context.Detach(location);
                        break;
                }
            }
            // Not prefetching will bring Rack With Off by One Unit error
            if (RackId.Count > 0)
            {
                foreach (Rack r in context.Locations.OfType<Rack>().Where(WebEntities.BuildContainsExpression<Rack, int>(r => r.LocationID, RackId)))
                {
                    locationDict[r.LocationID] = r;
                }
            }

            if (OutletId.Count > 0)
            {
                IEnumerable<Outlet> lo;
                // Below 1000 ids a Contains filter is used. At 1000 or more every outlet is
                // fetched, and the dictionary check below keeps only the ones that were asked for.
                if (OutletId.Count < 1000)
                    lo = context.Locations.OfType<Outlet>().Include("Ports").Include("Ports.MacIps").Include("Ports.TerminalEquipmentData").Where(WebEntities.BuildContainsExpression<Outlet, int>(o => o.LocationID, OutletId));
                else
                    lo = context.Locations.OfType<Outlet>().Include("Ports").Include("Ports.MacIps").Include("Ports.TerminalEquipmentData");

                foreach (Outlet lOutlet in lo)
                {
                    if (locationDict.ContainsKey(lOutlet.LocationID))
                        locationDict[lOutlet.LocationID] = lOutlet;
                }
                    context.SaveChanges();
            }
           
            if (DeviceId.Count > 0)
            {
                // Bring All Devices when there are too many ids, to work around the parameter limit of the Contains query
                IEnumerable<Device> ld = null;
                if (DeviceId.Count < 1000)
                    ld = context.Locations.OfType<Device>().Include("Ports").Include("Ports.TerminalEquipmentData").Where(WebEntities.BuildContainsExpression<Device, int>(d => d.LocationID, DeviceId));
                else
                    ld = context.Locations.OfType<Device>().Include("Ports").Include("Ports.TerminalEquipmentData");

                foreach (Device ldevice in ld)
                {
                    // As with outlets, only devices already in the dictionary are replaced.
                    if (locationDict.ContainsKey(ldevice.LocationID))
                        locationDict[ldevice.LocationID] = ldevice;
                }
            }
        }

        // Called only by DeleteLocation method.
        private static void CleanupIfOutlet(Location locationToDelete, WebEntities context)
        {
            // If it is outlet
            if (locationToDelete.Type == (int)LocationType.Outlet)
            {
                
                // All outlet ports of the outlet are loaded. The code expects at least one, as it
                // uses the first.
                List<OutletPort> ol = context.Ports.OfType<OutletPort>().Where(port => port.Location.LocationID == locationToDelete.LocationID ).ToList();
                OutletPort outlet = ol.FirstOrDefault();
                // Clear the device mac/ip of the port connected to the outlet
                
                if (outlet.GetDevicePort() != null)
                {
                    // Done before the connections are detached, while the device port can still be
                    // found through them.
                    outlet.GetDevicePort().ClearMacIpOld();
                }

                // All connections of the outlet's ports are detached and stale connection rows
                // removed before the port is deleted.
                PortConnectionManager.DetachAllConnections(ol, context);
                CleanupManager.Instance.DeleteObsoletePortConnections(context);
                context.DeleteObject(outlet);

            }
        }

        // Called only by DeleteLocation method.
        private static void CleanupIfDevice(Location locationToDelete, WebEntities context)
        {
            if (locationToDelete.Type == (int)LocationType.Device)
            {
                // Same steps as for outlets, without the MAC/IP clearing.
                List<DevicePort> lp = context.Ports.OfType<DevicePort>().Where(port => port.Location.LocationID == locationToDelete.LocationID ).ToList(); ;

                DevicePort devicePort = lp.FirstOrDefault();

                PortConnectionManager.DetachAllConnections(lp , context);
                CleanupManager.Instance.DeleteObsoletePortConnections(context);
                context.DeleteObject(devicePort);
                    
                
        }
        }
        /// <summary>
        /// During cascade delete, move all rack equipment to be notrackequipmnet.
        /// </summary>
        private static void CleanupIfRack(Location locationToDelete, WebEntities context)
        {
            // if Rack is deleted, move the rack equipment to be notrackequipment
            if (locationToDelete.Type == (int)LocationType.Rack)
            {
                // The base entity is detached so the Rack-typed query can load the same row with
                // its RackEquipment.
                context.Detach(locationToDelete);

                Rack rack = context.Locations.OfType<Rack>().FirstOrDefault(r => r.LocationID == locationToDelete.LocationID);
                List<int> lregr = new List<int>();

                if (!rack.RackEquipment.IsLoaded) rack.RackEquipment.Load();

                // Equipment ids are copied to a list first, so the loop below does not enumerate
                // the collection while equipment is being removed.
                foreach (ServerLogic.Models.RackEquipment regr in rack.RackEquipment)
                {
                    lregr.Add(regr.EquipID);
                }
                // move them to be notrackequipment
                foreach (int RegrId in lregr)
                {
                    // Each piece of equipment is handed to RackEquipmentManager by id.
                    ServerLogic.RackEquipmentManager.DeleteRackEquipment(RegrId);
                }

                // The typed rack is detached and the original object attached again, so
                // DeleteLocation carries on with the object it holds in its dictionary.
                context.Detach(rack);

                context.Attach(locationToDelete);
            }
        }

        public List<Outlet> RefreshOutletsState(List<int> ids)
        {
            using (WebEntityWrapper dbWrapper = new WebEntityWrapper())
            {
                WebEntities context = dbWrapper.Context;
                
                // All ports and connections are loaded so that channel-state refresh can follow
                // links within this context.
                context.Ports.ToList();
                context.PortConnections.ToList();

                List<Outlet> lo = context.Locations.OfType<Outlet>().Include("Ports")
                    .Where(WebEntities.BuildContainsExpression<Outlet, int>(s => s.LocationID, ids)).ToList();

                foreach (Outlet o in lo)
                {
                    // Uses each outlet's Port property to refresh its channel state. The outlets
                    // are returned with updated state.
                    o.Port.RefreshChannelState();
                }

                return lo;
            }
        } // End of RefreshOutletsState
    } //End of class LocationManager.
}
