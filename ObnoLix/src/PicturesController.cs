/*
 * Serves picture records through LocationManager.Instance: listing all of them, fetching one by id
 * or by location, updating a picture's file name and description, and deleting one or several.
 * Each action passes its arguments to the manager unchanged and returns the manager's result or an
 * empty 200. Any exception becomes a LogDebug.Write call, with the configured debug-log flag,
 * followed by a 500 that carries the exception.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;

namespace ObnoLix.Controllers
{
    public class PicturesController : ApiController
    {
        // GET: api/Pictures
        [HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(IEnumerable<Picture>))]
        public IHttpActionResult Get()
        {
            try
            {
                var pictures = LocationManager.Instance.GetAllPicture();
                return Ok(pictures);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }

        }

        // GET: api/Pictures/5
        [HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(Picture))]
        public IHttpActionResult Get(int id)
        {
            try
            {
                var picture = LocationManager.Instance.GetPicture(id);
                return Ok(picture);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpGet, IsAuthenticated, RequireHttps,  ResponseType(typeof(Picture))]
        public IHttpActionResult GetByLocation(int locationId)
        {
            try
            {
                // The lookup is by location id, not picture id. Whatever the manager returns is
                // sent with a 200, and that includes null.
                var picture = LocationManager.Instance.GetPictureByLocation(locationId);
                return Ok(picture);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult UpdatePicture(int id, string fileName, string description)
        {
            try
            {
                // id, fileName and description are all simple types, so all three come from the
                // URI or the query string, not the body.
                LocationManager.Instance.UpdatePicture(id, fileName, description);
                return Ok();
            }
            catch (Exception e)
            {
                
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpDelete, IsAuthenticated, RequireHttps]
        public IHttpActionResult DeletePicture(int id)
        {
            try
            {
                LocationManager.Instance.DeletePicture(id);
                return Ok();
            }
            catch (Exception e)
            {
                
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpDelete, IsAuthenticated, RequireHttps]
        public IHttpActionResult DeletePictures(int[] ids)
        {
            try
            {
                // The ids array is bound from the request body. Deletes run one at a time and
                // earlier ones are not undone: if the third of five ids fails, the first two stay
                // deleted, the last two are never tried, and the client gets a 500. A missing body
                // leaves ids null, so the foreach throws and that request also ends in a 500.
                foreach (var id in ids)
                {
                    LocationManager.Instance.DeletePicture(id);
                }
             
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
    }
}
