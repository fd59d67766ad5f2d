/*
 * Exposes the SNMP trap client list over a web API that requires authentication and HTTPS, and
 * hands every read and write to the TrapsManager singleton. GET returns the current clients. PUT
 * takes a JSON body with trapClient and trapFilter objects and adds or updates depending on the
 * client's Id. DELETE removes a client by id. Each action catches any exception, writes it to the
 * debug log when that log is enabled, and returns it as a 500 response.
 */
using CommonServersLib;
using Newtonsoft.Json.Linq;
using ServerLogic;
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;

namespace ObnoLix.Controllers
{
    public class SnmpController : ApiController
    {
        // GET: api/snmp
        [HttpGet]
        [IsAuthenticated]
        [RequireHttps]
        [ResponseType(typeof(TrapClient))]
        public IHttpActionResult Get()
        {
            try
            {
                List<TrapClient> trapClients = TrapsManager.Instance.GetTrapClients();
                return Ok(trapClients);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }

        // PUT: api/snmp
        [ResponseType(typeof(TrapClient))]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult Update([FromBody] JObject jsonData)
        {
            try
            {
                dynamic data = jsonData;
                // If the body has no trapClient or trapFilter property, the JObject is null and
                // the ToObject call throws, which the catch turns into a 500.
                JObject valTrapClient = data.trapClient;
                TrapClient trapClient = valTrapClient.ToObject<TrapClient>();
                JObject valTrapFilter = data.trapFilter;
                TrapClientFilter trapFilter = valTrapFilter.ToObject<TrapClientFilter>();
                // An Id of 0 marks a client that is not stored yet. For example, Id 0 goes to
                // AddTrapClient and Id 7 goes to UpdateTrapClient, both with the same filter.
                if (trapClient.Id == 0)
                {
                    return Ok(TrapsManager.Instance.AddTrapClient(trapClient, trapFilter));
                }
                return Ok(TrapsManager.Instance.UpdateTrapClient(trapClient, trapFilter));
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                return InternalServerError(e);
            }
        }


        // DELETE: api/snmp/5
        [HttpDelete]
        [IsAuthenticated]
        [RequireHttps]
        public IHttpActionResult Remove(int id)
        {
            try
            {
                // The result of the removal is not inspected, so success returns 200 with an empty
                // body.
                TrapsManager.Instance.RemoveTrapClient(id);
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
