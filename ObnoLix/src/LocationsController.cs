/*
 * Exposes the location hierarchy as an HTTP API: it reads, adds, updates, deletes, reparents,
 * moves, sorts and pictures locations by handing each request to the LocationManager singleton.
 * The typed endpoints for racks, floors, buildings, outlets and devices bind or build the matching
 * subtype and then call the shared Add or Update action, so those two actions hold the common
 * branching and error handling. Outlets and devices arrive as a JSON envelope with separate
 * "location" and "port" objects that are merged before delegation. The controller keeps no state
 * of its own. Every action carries [IsAuthenticated] and [RequireHttps], and the actions with a
 * try block pass any exception to LogDebug and answer with a 500 that carries it.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;
using Newtonsoft.Json.Linq;
using System.Web.Http.ModelBinding;

namespace ObnoLix.Controllers
{
    /// <summary>
    /// Holds no fields, so each request works only through LocationManager and
    /// ConfigurationManager.
    /// </summary>
    public class LocationsController : ApiController
    {
        /// <summary>
        /// Returns whatever the parameterless GetLocations yields, serialized as the response body.
        /// </summary>
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<Location>))]
        public IHttpActionResult Get()
        {
            try
            {
                return Ok(LocationManager.Instance.GetLocations());
            }
            catch (Exception e)
            {
                // The debug flag is passed along with the exception, so the decision to write the
                // log entry rests with LogDebug.Write, not with this controller.
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }

        }

        /// <summary>
        /// The id list is bound from the JSON body, for example [3, 8], and handed to
        /// GetLocationWithPorts unchanged, with no check for a null or empty list.
        /// </summary>
        [Route("api/locations/getLocationsWithPorts")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<Location>))]
        public IHttpActionResult GetLocationsWithPorts([FromBody] List<int> ids)
        {
            try
            {
               return Ok(LocationManager.Instance.GetLocationWithPorts(ids));
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult Get(int id)
        {
            try
            {
                // A null result is the only not-found signal used here; the false argument is
                // passed as is.
                var location = LocationManager.Instance.GetLocation(id, false);

                // Turns a missing location into a 404 instead of a 200 with an empty body.
                if (location == null)
                {
                    return NotFound();
                }

                return Ok(location);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }

        }

        /// <summary>
        /// All three values come from the query string and go straight to GetLocations; asTree and
        /// levels are not checked here.
        /// </summary>
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<Location>))]
        public IHttpActionResult Get(int parentId, int levels, bool asTree)
        {
            try
            {
                List<Location> locations = LocationManager.Instance.GetLocations(parentId, levels, asTree);

                return Ok(locations);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Shared by every typed add endpoint, which passes its subtype in as a Location.
        /// </summary>
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult Add(int? objCount, int? startIndex, Location location)
        {
            try
            {
                List<Location> result = new List<Location>();
                // Only a count above 1 takes the bulk path: objCount=3 calls AddMultipleLocations,
                // while null, 0, 1 or a negative count add the single location with null for both
                // extra arguments.
                if (objCount != null && objCount > 1)
                    result = LocationManager.AddMultipleLocations(objCount, startIndex, location);
                else
                    result.Add(LocationManager.AddLocation(location, null, null));

                // The response is always a list, even when a single location was added, so callers
                // handle both cases the same way.
                return Ok(result);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        /// <summary>
        /// Binding to Rack lets the body's rack-specific fields survive before the object is
        /// widened to Location in Add.
        /// </summary>
        [Route("api/racks")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult AddRack(int? objCount, int? startIndex, Rack location)
        {
            return Add(objCount, startIndex, location);
        }

        [Route("api/floors")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult AddFloor(int? objCount, int? startIndex, Floor location)
        {
            return Add(objCount, startIndex, location);
        }

        [Route("api/buildings")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult AddBuilding(int? objCount, int? startIndex, Building location)
        {
            return Add(objCount, startIndex, location);
        }

        [Route("api/outlets")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult AddOutlet(int? objCount, int? startIndex, [FromBody]JObject jsonData)
        {
            // Read through dynamic, so a missing "location" or "port" property gives null, and the
            // ToObject calls then throw before Add's try block is reached.
            dynamic parsedJsonData = jsonData;
            JObject locationData = parsedJsonData.location;
            JObject portData = parsedJsonData.port;
            Outlet location = locationData.ToObject<Outlet>();
            OutletPort port = portData.ToObject<OutletPort>();
            // Clearing first makes the outlet carry exactly one port, the one from the envelope,
            // whatever ports the location object listed.
            location.Ports.Clear();
            location.Ports.Add(port);
            return Add(objCount, startIndex, location);
        }

        [Route("api/devices")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult AddDevice(int? objCount, int? startIndex, [FromBody] JObject jsonData)
        {
            // Same envelope handling as AddOutlet, producing a Device with one DevicePort.
            dynamic parsedJsonData = jsonData;
            JObject locationData = parsedJsonData.location;
            JObject portData = parsedJsonData.port;
            Device location = locationData.ToObject<Device>();
            DevicePort port = portData.ToObject<DevicePort>();
            location.Ports.Clear();
            location.Ports.Add(port);
            return Add(objCount, startIndex, location);
        }

        [HttpDelete]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult Delete([FromBody] List<int> locationIds)
        {
            try
            {
                // Deletes one id at a time, so an exception part way through leaves the earlier
                // ids deleted and still returns a 500; a null list also throws here and ends in a
                // 500.
                foreach (int id in locationIds)
                {
                    LocationManager.Instance.DeleteLocation(id);
                }
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {
            }
        }


        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult Update(int id, Location location)
        {
            try
            {
                // A route id that differs from the body's LocationID gives a 404 before
                // UpdateLocation is called, for example PUT on id 7 with LocationID 9.
                if (location.LocationID != id)
                {
                    return NotFound();
                }

                // The manager's returned object replaces the bound one, so the response shows the
                // stored state rather than the request body.
                location = LocationManager.Instance.UpdateLocation(location);

                return Ok(location);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        [Route("api/outlets/{id}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult UpdateOutlet(int id, [FromBody] JObject jsonData)
        {
            // Builds the outlet the same way AddOutlet does, then uses the shared Update,
            // including its id check.
            dynamic parsedJsonData = jsonData;
            JObject locationData = parsedJsonData.location;
            JObject portData = parsedJsonData.port;
            Outlet location = locationData.ToObject<Outlet>();
            OutletPort port = portData.ToObject<OutletPort>();
            location.Ports.Clear();
            location.Ports.Add(port);

            return Update(id, location);
        }

        [Route("api/devices/{id}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult UpdateDevice(int id, [FromBody] JObject jsonData)
        {
            // Mirrors UpdateOutlet for devices and device ports.
            dynamic parsedJsonData = jsonData;
            JObject locationData = parsedJsonData.location;
            JObject portData = parsedJsonData.port;
            Device location = locationData.ToObject<Device>();
            DevicePort port = portData.ToObject<DevicePort>();
            location.Ports.Clear();
            location.Ports.Add(port);
            return Update(id, location);
        }

        [Route("api/racks/{id}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult UpdateRack(int id, Rack location)
        {
            return Update(id, location);
        }

        [Route("api/floors/{id}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult UpdateFloor(int id, Floor location)
        {
            return Update(id, location);
        }

        [Route("api/buildings/{id}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult UpdateBuilding(int id, Building location)
        {
            return Update(id, location);
        }

        [Route("api/locations/position")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateLocationsPosition(Location[] locations)
        {
            try
            {
                // The body binds as plain Location, so entries whose Type marks an outlet, device
                // or rack are rebuilt as that subtype before the manager sees them; other types
                // stay as Location.
                for (int i = 0; i < locations.Length; i++)
                {
                    if (locations[i].Type == (int)LocationType.Outlet)
                    {
                        // Round-trips through JSON to change the runtime type; only the data that
                        // the base Location serializes is carried into the new Outlet.
                        JObject jsonData = JObject.FromObject(locations[i]);
                        locations[i] = jsonData.ToObject<Outlet>();
                    }
                    else if (locations[i].Type == (int)LocationType.Device)
                    {
                        JObject jsonData = JObject.FromObject(locations[i]);
                        locations[i] = jsonData.ToObject<Device>();
                    }
                    else if (locations[i].Type == (int)LocationType.Rack)
                    {
                        JObject jsonData = JObject.FromObject(locations[i]);
                        locations[i] = jsonData.ToObject<Rack>();
                    }
                }
                // The whole array is passed in one call after conversion, and the converted array
                // is what the response echoes.
                LocationManager.Instance.UpdateLocationsPosition(locations);

                return Ok(locations);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        [Route("api/locations/parent")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult UpdateParent(int[] ids, int newParentId)
        {
            try
            {
                List<Location> result = new List<Location>();
                // Ids are reparented one by one in request order, and any id for which
                // ReparentLocation returns null is left out of the result.
                for (int i = 0; i < ids.Length; i++)
                {
                    Location l = LocationManager.Instance.ReparentLocation(ids[i], newParentId);
                    if (l != null)
                    {
                        result.Add(l);
                        // For rooms, floors and zones the direct children are appended after the
                        // parent, for example ids [5, 7] where 5 is a room with two children gives
                        // [room 5, child, child, location 7]; only one level of children is added.
                        if (l.Type == (int)LocationType.Room || l.Type == (int)LocationType.Floor || l.Type == (int)LocationType.Zone)
                        {
                            for (int j = 0; j < l.Children.Count; j++)
                            {
                                result.Add(l.Children[j]);
                            }
                        }
                    }
                }

                return Ok(result);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        [Route("api/locations/{id}/picture")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult AssignPicture(int id, int pictureId)
        {
            try
            {
                // Returns the location that AssignPictureToLocation hands back after linking the
                // picture.
                return Ok(ServerLogic.LocationManager.Instance.AssignPictureToLocation(id, pictureId));
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        [Route("api/locations/{id}/picture")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult RemovePicture(int id)
        {
            try
            {
                // Returns the location that RemovePictureFromLocation hands back.
                return Ok(ServerLogic.LocationManager.Instance.RemovePictureFromLocation(id));
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        [Route("api/locations/{id}/move")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(List<Location>))]
        public IHttpActionResult Move(int id, int beforeId, int newParentId)
        {
            try
            {
                List<Location> result = new List<Location>();

                // beforeId names the sibling the location is placed ahead of under newParentId; a
                // null return yields an empty list with a 200.
                Location updatedLocation = LocationManager.Instance.MoveLocation(id, beforeId, newParentId);
                if (updatedLocation != null)
                {
                    result.Add(updatedLocation);
                    // Same child expansion as UpdateParent, so a moved room, floor or zone is
                    // returned together with its direct children.
                    if (updatedLocation.Type == (int)LocationType.Room || updatedLocation.Type == (int)LocationType.Floor || updatedLocation.Type == (int)LocationType.Zone)
                    {
                        for (int i = 0; i < updatedLocation.Children.Count; i++)
                        {
                            result.Add(updatedLocation.Children[i]);
                        }
                    }
                }

                return Ok(result);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }




        [Route("api/locations/{id}/address")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateAddress(Address address)
        {
            try
            {
                // The body's Address is passed as is, and success returns an empty 200.
                LocationManager.Instance.UpdateAddress(address);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        [Route("api/locations/sortChildrenByName")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult SortChildrenByName(int parentId)
        {
            try
            {
                // Sorting is done entirely by SortLocation; this action returns no data, so
                // callers must fetch the children again to see the new order.
                LocationManager.Instance.SortLocation(parentId);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {

            }
        }

        /// <summary>
        /// This method is used to retrieve the floors and children related to floors.
        /// </summary>
        [Route("api/locations/getFloorChildren/{buildingID}")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Location))]
        public IHttpActionResult GetFloorChildren(int buildingID)
        {
            try
            {
                // Gets the per-floor groupings for one building id; the list is returned as is,
                // including when it is empty.
                List<FloorChildren> floorChildren = LocationManager.Instance.GetFloorChildren(buildingID);

                return Ok(floorChildren);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            finally
            {
            }
        }
    }
}
