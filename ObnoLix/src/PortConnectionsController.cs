/*
 * Exposes port connections, channels, outlets and patch cords over HTTP, and each action delegates
 * to PortConnectionManager, ChannelManager or LocationManager. Read actions return the manager's
 * result in a 200. The attach and detach actions return the List<PortConnection> the manager
 * produces. The design, confirm and patch-cord attach actions return an empty 200 after the
 * manager call. Every action has the same failure path: the exception goes to LogDebug.Write with
 * the configured debug-log flag and reaches the client as a 500 that carries it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;

namespace ObnoLix.Controllers
{
    public class PortConnectionsController : ApiController
    {
        // GET: api/PortConnections
        [HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(IEnumerable<PortConnection>))]
        public IHttpActionResult Get()
        {
            try
            {
                var connections = PortConnectionManager.GetPortConnections();
                return Ok(connections);
            }
            catch (Exception e)
            {

                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
         

        [HttpGet, Route("api/channel/{id}"), RequireHttps,IsAuthenticated, ResponseType(typeof(Channel))]
        public IHttpActionResult GetChannel(int id)
        {
            try
            {
                // The channel id comes from the route segment. The two boolean arguments are fixed
                // here, so callers cannot vary them.
                var chennel = ServerLogic.ChannelManager.Instance.GetChannel(id, true, false);
                return Ok(chennel);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }


        }
        [HttpPut, Route("api/channel"),RequireHttps, IsAuthenticated, ResponseType(typeof(IEnumerable<Outlet>))]
        public IHttpActionResult GetChannelsByOutlets([FromBody] IEnumerable<int> outlets)
        {

            try
            {
                // FromBody reads the outlet ids from the request body. If the body is missing,
                // outlets is null, ToList throws ArgumentNullException, and the client gets a 500.
                var res = LocationManager.Instance.RefreshOutletsState(outlets.ToList());
                return Ok(res);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            } 
        }

        [Route("api/patchCords/{id}"), HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(PatchCord))]
        public IHttpActionResult GetNoRef(int id)
        {
            try
            {
                // Resolves a patch cord by the route id through GetPatchCordNoRef. The /full route
                // below uses GetPatchCord for the same id instead.
                var patchCord = PortConnectionManager.GetPatchCordNoRef(id);
                return Ok(patchCord);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
        [Route("api/patchCords"), HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(PatchCord))]
        public IHttpActionResult GetByPanelPort(int portId)
        {
            try
            {
                // portId is a query-string value on api/patchCords. This route differs from the
                // /{id} routes in having no path segment after patchCords.
                var patchCordendConnection = PortConnectionManager.GetPcByPanelPort(portId);
                return Ok(patchCordendConnection);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
        [Route("api/patchCords/{id}/full"), HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(PatchCord))]
        public IHttpActionResult GetPatchCord(int id)
        {
            try
            {
                var patchCord = PortConnectionManager.GetPatchCord(id);
                return Ok(patchCord);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }


        [Route("api/portConnections/validateScanner"), HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(bool))]
        public IHttpActionResult ValidateScanner(int portId)
        {
            try
            {
                // The boolean the manager computes for this port id is returned unchanged in a
                // 200.
                var res = PortConnectionManager.ValidateScanner(portId);
                return Ok(res);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }




        [Route("api/portConnections/attach"), HttpPost, IsAuthenticated, RequireHttps]
              public IHttpActionResult AttachPorts(int createdUserId, int assignedUserId,string details, bool isWo, List<PortToAttach> portsToAttach)
        {
            try
            {
                var ret = new List<PortConnection>();
                // The scalar arguments come from the query string and portsToAttach comes from the
                // body. The list the manager returns replaces the empty list created above before
                // it is sent.
                ret = PortConnectionManager.AttachPorts(portsToAttach, createdUserId, assignedUserId, details, isWo);
                return Ok(ret);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/portConnections/detach"), HttpPost, IsAuthenticated, RequireHttps]
                     public IHttpActionResult DetachPorts(int createdUserId, int assignedUserId, string details, bool isWo, List<PortToAttach> portsToDetach)
        {
            try
            {
                var ret = new List<PortConnection>();


                // Takes the same argument shape as AttachPorts, and returns the manager's
                // List<PortConnection> result as it is.
                ret= PortConnectionManager.DetachPorts(portsToDetach, createdUserId, assignedUserId, details, isWo);
                return Ok(ret);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }





        [Route("api/patchCords/{id}/design"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult Design(int id, bool isDesign)
        {
            try
            {
                // id comes from the route segment and isDesign from the query string. Success is
                // an empty 200, so the caller learns only that the manager call did not throw.
                PortConnectionManager.DesignPatchCord(id, isDesign);
                return Ok();
            }
            catch (Exception e)
            {

                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }

        }
        [Route("api/patchCords/design/mixed"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult Design(int patchedId, int designedId)
        {
            try
            {
                // Overloads Design by parameter list under its own route. Both patch-cord ids come
                // from the query string.
                PortConnectionManager.DesignMixedPatchCord(patchedId, designedId);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/patchCords/confirm"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult ConfirmInPanel(int panelId, bool isDesign)
        {
            try
            {
                // Works per panel: panelId selects whose patch cords the manager confirms, and
                // isDesign is passed through.
                PortConnectionManager.ConfirmPatchCordsInPanel(panelId, isDesign);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
        [Route("api/patchCords/confirm"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult ConfirmInScanner(int scannerId, bool isDesign)
        {
            try
            {
                // Performs the same confirmation as ConfirmInPanel but is keyed by scanner id. It
                // is declared on the same route template.
                PortConnectionManager.ConfirmPatchCordsInScanner(scannerId, isDesign);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }


        [Route("api/patchCords/attach"), HttpPost, IsAuthenticated, RequireHttps]
        public IHttpActionResult AttachPCs(List<PatchCordWoValue> workOrders, bool isWO)
        {
            try
            {
                // workOrders is bound from the body and isWO from the query string. The manager
                // call returns nothing to inspect, so success is an empty 200.
                PortConnectionManager.AddPatchCordsByUserRequest(workOrders, isWO);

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
