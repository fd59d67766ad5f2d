/*
 * Handles individual ports: reading a port or its connection on one side, saving edits to each
 * concrete port kind, switching panel port LEDs, rescanning a copper port's channel state, and
 * updating an MPO. The typed update actions cast the bound body to Port and return the result of
 * Update without a try/catch, so Web API's default handling deals with their exceptions. The
 * remaining actions log through LogDebug.Write with the configured debug-log flag and answer with
 * a 500 that carries the exception.
 */
using System;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Managers;
using ServerLogic.Models;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{

    public class PortsController : ApiController
    {
        [Route("api/ports/pc/{portId}"), HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(PortConnection))]
        public IHttpActionResult GetPortConnection(int portId, Port.Side side)
        {
            try
            {
                // The port is loaded by id and then asked for its connection on the requested
                // side. The second argument is fixed at false here.
                var connection = Port.GetPortNoRef(portId).GetPortConnection(side, false);
                return Ok(connection);
            }
            catch (Exception e)
            {

                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
        [HttpGet, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult GetNoRef(int id)
        {
            try
            {
                // This action has no Route attribute, so it is reached through conventional
                // routing, with id as the port id.
                var ports = Port.GetPortNoRef(id);
                return Ok(ports);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
 

        [Route("api/G2Port/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdateG2Port(int id, G2Port port)
        {
            // Every typed update action has this shape. The body binds as the concrete port class,
            // so the JSON is read with that type's properties. The body is then cast to Port to
            // call Update, and Update's return value is sent in a 200.
            return Ok(((Port)port).Update());
        }
        [Route("api/contactPanelPort/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdateContactPanelPort(int id, ContactPanelPort port)
        {
            return Ok(((Port)port).Update());
        }
        [Route("api/passivePort/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdatePassivePort(int id, PassivePort port)
        {
            return Ok(((Port)port).Update());
        }
        [Route("api/switchPort/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdateSwitchPort(int id, SwitchPort port)
        {
            return Ok(((Port)port).Update());
        }
        [Route("api/serverPort/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdateServerPort(int id, ServerPort port)
        {
            return Ok(((Port)port).Update());
        }


        [Route("api/outletPort/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdateOutletPort(int id, OutletPort port)
        {
            return Ok(((Port)port).Update());
        }


        [Route("api/devicePort/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdateDevicePort(int id, DevicePort port)
        {
            return Ok(((Port)port).Update());
        }









        [Route("api/contactPorts/{id}/led"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult SetContactPortLed(int id, bool isOn)
        {
            try
            {
                // Contact-panel ports are switched through ContactPanelManager, while smart panel
                // ports below go through PanelManager. Both take the port id and the desired LED
                // state.
                ContactPanelManager.Instance.SetPanelPortLed(id, isOn);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
        [Route("api/smartPorts/{id}/led"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult SetsmartPortLed(int id, bool isOn)
        {
            try
            {
                PanelManager.Instance.SetPanelPortLed(id, isOn);
                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
        [Route("api/smartPorts/{id}/rescanChannelState"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult rescanChannelState(int id)
        {
            try
            {
                // The as-cast yields null when GetPort returns null or returns a port that is not
                // a CopperPort. In that case nothing is rescanned, but the call still answers with
                // an empty 200.
                var copperPort = SmartPanelPort.GetPort(id) as CopperPort;
                if (copperPort != null)
                {
                    copperPort.Rescan();
                }

                return Ok();
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/mpo/{id}"), HttpPut, IsAuthenticated, RequireHttps]
        public IHttpActionResult UpdateMpo(int id, MPO mpo)
        {
            try
            {
                // The update runs only when a body was bound and its Id equals the route id, so a
                // body for MPO 7 sent to /api/mpo/8 is not saved.
                if (mpo == null || mpo.Id != id)
                {
                    return null;
                }
                // When the body matches, the value returned by MPO.Update is what goes back in the
                // 200.
                return Ok(mpo.Update());
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/lanPort/{id}"), HttpPut, IsAuthenticated, RequireHttps, ResponseType(typeof(Port))]
        public IHttpActionResult UpdateLANPort(int id, LanPort port)
        {
            return Ok(((Port)port).Update());
        }

    }
}
