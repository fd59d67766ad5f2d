/*
 * Answers an HTTPS POST with the changes that ChangeMonitor reports since a client-given time, for
 * the monitored objects in the request body. Any failure is logged and returned as a 500 result.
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
    public class ChangesController : ApiController
    {
        [HttpPost]
        [RequireHttpsAttribute]
        [IsAuthenticated]
        [ResponseType(typeof(IEnumerable<Change>))]
        public IHttpActionResult Post(DateTime requestTime, [FromBody] List<MonitoredObject> objects)
        {
            try
            {
                // If the body is missing, objects is null and ToArray throws, which ends in the
                // 500 branch below.
                return Ok(ChangeMonitor.Instance.GetChanges(requestTime, objects.ToArray()));
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }
    }
}
