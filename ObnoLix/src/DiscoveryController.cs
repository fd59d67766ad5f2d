/*
 * Exposes the network-discovery features as authenticated Web API endpoints. These cover reading
 * discovery results, MAC/IP pairs, switches and their subnets, creating, updating and deleting
 * discovery subnets, setting the discovery schedule, and starting manual runs for everything, one
 * switch or one SNMP address. Each action hands its work to SubnetManager, SwitchManager, MacIp or
 * the DiscoveryManager.Instance singleton and wraps that single call in the same try/catch. The
 * two subnet writes depend on call order: adding saves the subnet before assigning switches by id,
 * while updating assigns switches before saving the subnet data.
 */
using CommonServersLib;
using ServerLogic;
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
    public class DiscoveryController : ApiController
    {
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(DiscoveryInfo))]
        public IHttpActionResult GetDiscovery()
        {
            // Every action here uses this catch: the exception goes to LogDebug.Write together
            // with the debug-log flag from ConfigurationManager, then back to the caller as an
            // InternalServerError result carrying it.
            try
            {
                // Whatever SubnetManager.GetDiscovery returns is sent as a 200 body, documented as
                // DiscoveryInfo by the ResponseType attribute.
                return Ok(SubnetManager.GetDiscovery());
            }
            catch(Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/macips")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<MacIp>))]
        public IHttpActionResult GetMacIps()
        {
            try
            {
                return Ok(MacIp.GetMacIps());
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/switches")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<Switch>))]
        public IHttpActionResult GetAllSwitches(bool isFullLoad)
        {
            try
            {
                // isFullLoad is a simple type with no route segment, so Web API binds it from the
                // query string, for example ?isFullLoad=true, and passes it straight to
                // SwitchManager.
                return Ok(SwitchManager.GetSwitches(isFullLoad));
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/switches/{id}/subnets")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(IEnumerable<int>))]
        public IHttpActionResult GetSwitchSubnets(int id)
        {
            try
            {
                // id comes from the {id} route segment, and the result is documented as a list of
                // integer subnet ids.
                return Ok(SwitchManager.GetSubnets(id));
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/subnets")]
        [HttpPost]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Subnet))]
        public IHttpActionResult AddSubnet(Subnet subnet)
        {
            // The body's Switches list is emptied, so the subnet is stored with no switch objects.
            // Switches are then attached only by id through UpdateDiscoverySwitches, which needs
            // subnet.Id as set after AddDiscoverySubnet. The response body is what
            // UpdateDiscoverySwitches returns, not the add call's result.
            try
            {
                //clear the switches list 
                subnet.Switches.Clear();
                //add the subnet to regular subnets list
                SubnetManager.AddDiscoverySubnet(subnet);
                //Update the Switches - ONLY THEN the switches are assigned as part of the subnet
                return Ok( SubnetManager.UpdateDiscoverySwitches(subnet.Id, subnet.SwitchIds));
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
            
        }

        [Route("api/discovery/subnets/{id}")]
        [HttpDelete]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult DeleteSubnet(int id)
        {
            try
            {
                // The response is an empty 200 once the delete call returns without throwing.
                SubnetManager.DeleteDiscoverySubnet(id);
                return Ok();
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/subnets")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(Subnet))]
        public IHttpActionResult UpdateSubnet(Subnet subnet)
        {
            // Switches are reassigned before UpdateDiscoverySubnet runs, so the subnet data is
            // saved after each switch's subnets have been refreshed. The response body is the
            // value returned by UpdateDiscoverySubnet; the switch call's return value is
            // discarded.
            try
            {
                //Update the Switches first
                //That will give the change to refresh the subnets for each switch
                SubnetManager.UpdateDiscoverySwitches(subnet.Id, subnet.SwitchIds);
                //update the subnet data
                return Ok(SubnetManager.UpdateDiscoverySubnet(subnet));
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/schedule")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateScheduleDiscovery(SchedulingType type, int frequency, int monthInYear, DayOfWeek dayOfWeek, int dayInMonth, int hour)
        {
            // All six schedule values bind from the query string. The singleton is cast to
            // TimedJob to reach UpdateSchedulingTime; if the instance is not a TimedJob, the
            // InvalidCastException lands in the catch below and becomes a 500.
            try
            {
                ((TimedJob)DiscoveryManager.Instance).UpdateSchedulingTime(type, frequency, monthInYear, dayOfWeek, dayInMonth, hour);
                return Ok();
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult StartSpecificDiscovery()
        {
            try
            {
                // Starts a global run tagged RequestType.Manual, passing false as the second
                // argument; the 200 is sent once ExecuteGlobal returns.
                DiscoveryManager.Instance.ExecuteGlobal(RequestType.Manual, false);
                return Ok();
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/switch/{id}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult StartSwitchDiscovery(int id)
        {
            try
            {
                // Passes the route's switch id with RequestType.Manual to AddSwitchRequest and
                // answers with an empty 200 once that call returns.
                DiscoveryManager.Instance.AddSwitchRequest(id, RequestType.Manual);
                return Ok();
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/snmp")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult RefreshSnmpDetails(string ip)
        {
            try
            {
                // ip comes from the query string and reaches SnmpGet unchecked; if the parameter
                // is absent it arrives as null.
                DiscoveryManager.Instance.SnmpGet(ip);
                return Ok();
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        [Route("api/discovery/switches/{id}/subnets")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult UpdateSwitchSubnets(int id, List<int> subnetIds)
        {
            try
            {
                // id binds from the route, and subnetIds, being a complex type, binds from the
                // request body under default Web API rules.
                SwitchManager.UpdateSubnets(id, subnetIds);
                return Ok();
            }
            catch (Exception e)
            {
                //log the exception
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }
    }
}
