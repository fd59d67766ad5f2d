/*
 * Provides the cluster endpoints: listing all clusters, adding one from a name and its switches,
 * deleting one or several by id, and editing a cluster together with its switches. Each action
 * passes its work to Cluster or ClusterManager and wraps the outcome in an HTTP result. Any
 * exception is logged and answered with a 500 result carrying it.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Description;
using CommonServersLib;
using Newtonsoft.Json.Linq;
using ServerLogic;
using ServerLogic.Models;

namespace ObnoLix.Controllers
{
    public class ClustersController : ApiController
    {
        [HttpGet]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(List<Cluster>))]
        public IHttpActionResult GetClusters()
        {
            try
            {
                return Ok(Cluster.GetClusters());
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpPost]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(Cluster))]
        public IHttpActionResult AddCluster(string name, List<Switch> switches)
        {
            try
            {
                // The name comes from the URI. Because switches is a complex type, Web API's
                // default binding reads it from the request body.
                return Ok(ClusterManager.AddCluster(name, switches));
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpDelete]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public IHttpActionResult DeleteCluster(int id)
        {
            try
            {
                ClusterManager.DeleteCluster(id);

                return Ok();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpDelete]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public IHttpActionResult DeleteClusters(List<int> ids)
        {
            try
            {
                // Ids are deleted one at a time, with no rollback here. For ids [3, 5, 9], a
                // failure on 5 leaves 3 deleted, skips 9 and returns the 500 result. A null list
                // throws at once and ends in the same branch.
                foreach (var id in ids)
                    ClusterManager.DeleteCluster(id);

                return Ok();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpPut]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(Cluster))]
        public IHttpActionResult UpdateCluster(JObject jsonClusterData)
        {
            try
            {
                // Reading a property through dynamic yields that property's token, or null when
                // the body has no such property.
                dynamic clusterData = jsonClusterData;
                JObject clusterToken = clusterData.cluster;
                JArray switchesToken = clusterData.switches;

                // A body without "cluster" passes null to EditCluster, and one without "switches"
                // passes an empty list. So a body of {"cluster":{...}} alone edits the cluster
                // with no switches. A "cluster" or "switches" value of another JSON kind fails the
                // conversion above and ends in the 500 branch.
                Cluster clusterToEdit = clusterToken != null ? clusterToken.ToObject<Cluster>() : null;
                List<Switch> switchesToEdit = switchesToken != null ? switchesToken.ToObject<List<Switch>>() : new List<Switch>();

                var cluster = ClusterManager.EditCluster(clusterToEdit, switchesToEdit);

                return Ok(cluster);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }
    }
}
