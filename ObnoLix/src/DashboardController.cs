/*
 * Serves the dashboard client: dashboard configurations and templates, assigning templates to
 * locations, graph configurations, data-collection scheduling, pushing collected data to the
 * dashboard, clearing stored history and serving offline map tiles. Every action is marked
 * IsAuthenticated and RequireHttpsAttribute and passes its work to DashboardManager,
 * DashboardGraphManager, HistoryCollector, DashboardAlarmCollector, CleanupManager or MapsManager.
 * Apart from the tile action, each one wraps its work in a try/catch that logs any exception
 * through LogDebug with the configured debug flag. The caller therefore gets either the manager's
 * result in a 200 response or a 500 result carrying the exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Description;
using CommonServersLib;
using ServerLogic;
using ServerLogic.Backup;
using ServerLogic.Managers;
using ServerLogic.Models;

namespace ObnoLix.Controllers
{
    /// <summary>
    /// Dashboard controller contains the methods used by the dashboard client
    /// </summary>
    public class DashboardController : ApiController
    {
        #region Dashboard Config Controllers
        /// <summary>
        /// Gets list of dashboard configurations.
        /// </summary>
        /// <returns>Returns httpActionResult which contains list of dashboard configurations</returns>
        [HttpGet]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(List<Dashboard>))]
        public IHttpActionResult GetDashboardConfigs()
        {
            try
            {
                var dashboardConfigs = DashboardManager.GetDashboardConfigs();
                return Ok(dashboardConfigs);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Gets the data collection state.
        /// </summary>
        [HttpGet]
        [Route("api/dashboard/enableCollect")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(bool))]
        public IHttpActionResult GetDataCollectionState()
        {
            try
            {
                // The state comes only from HistoryCollector. UpdateDataCollectionState changes
                // both HistoryCollector and DashboardAlarmCollector, so the alarm collector's
                // schedule is not reflected in this value.
                return Ok(HistoryCollector.Instance.GetDataCollectionState());
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Saves dashboard configurations received from input.
        /// </summary>
        /// <param name="dashboard"> Dashboard configuration which will be saved </param>
        /// <returns>Returns httpActionResult with updated dashboard configuration settings</returns>
        [HttpPut]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(Dashboard))]
        public IHttpActionResult SaveDashboardConfig(Dashboard dashboard)
        {
            try
            {
                // Id 0 marks a dashboard that has not been stored yet. With Id 0 the dashboard
                // goes to AddDashboardConfig; any other Id, such as 7, goes to
                // UpdateDashboardConfig. A missing body leaves dashboard null, so reading Id
                // throws and the 500 branch answers.
                if (dashboard.Id == 0)
                {
                    var updatedDashboardConfig = DashboardManager.AddDashboardConfig(dashboard);
                    return Ok(updatedDashboardConfig);
                }

                return Ok(DashboardManager.UpdateDashboardConfig(dashboard));
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Adds new dashboard template from input.
        /// </summary>
        /// <param name="dashboardTemplate"> Dashboard template which will be saved </param>
        /// <returns>Returns httpActionResult with new dashboard template</returns>
        [HttpPost]
        [Route("api/dashboard/createDashboardTemplate")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(DashboardTemplate))]
        public IHttpActionResult CreateDashboardTemplate([FromBody]DashboardTemplate dashboardTemplate)
        {
            try
            {
                // This action both creates and updates. A DashboardTemplateId of 0 adds a new
                // template and any other id updates the existing one; both paths return the
                // manager's template. A null body throws here and ends in the 500 branch.
                if (dashboardTemplate.DashboardTemplateId == 0)
                {
                    var newDashboardTemplate = DashboardGraphManager.AddDashboardTemplate(dashboardTemplate);
                    return Ok(newDashboardTemplate);
                }

                return Ok(DashboardGraphManager.UpdateDashboardTemplate(dashboardTemplate));
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpPost]
        [Route("api/dashboard/setDashboardTemplate/{locationId}/{dashboardTemplateId}")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(DashboardTemplate))]
        public IHttpActionResult SetDashboardTemplate([FromUri]int locationId, [FromUri]int dashboardTemplateId)
        {
            try
            {
                // Both ids come from the route. For example,
                // api/dashboard/setDashboardTemplate/4/2 assigns template 2 to location 4.
                return Ok(DashboardGraphManager.SetDashboardTemplateToLocation(locationId, dashboardTemplateId));
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpPost]
        [Route("api/dashboard/setDashboardTemplates/{dashboardTemplateId}")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(DashboardTemplate))]
        public IHttpActionResult SetDashboardTemplates([FromBody]int[] locationIds, [FromUri]int dashboardTemplateId)
        {
            try
            {
                // The template id comes from the route and the location ids from a JSON array in
                // the body, so one request assigns a template to several locations. For example,
                // body [1, 4, 6] sent to api/dashboard/setDashboardTemplates/2 gives those three
                // locations template 2.
                return Ok(DashboardGraphManager.SetDashboardTemplateToLocations(locationIds, dashboardTemplateId));
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpGet]
        [Route("api/dashboard/getDashboardTemplates")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(List<DashboardTemplate>))]
        public IHttpActionResult GetDashboardTemplates()
        {
            try
            {
                return Ok(DashboardGraphManager.GetDashboardTemplates());
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpDelete]
        [Route("api/dashboard/deleteDashboardTemplate/{id}")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(DashboardTemplate))]
        public IHttpActionResult DeleteDashboardTemplate([FromUri]int id)
        {
            try
            {
                // Whatever DeleteDashboardTemplate returns for the id is sent back as the response
                // body.
                return Ok(DashboardGraphManager.DeleteDashboardTemplate(id));
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Deletes dashboard configurations received from input.
        /// </summary>
        /// <param name="dashboard"> Dashboard configuration which will be deleted </param>
        /// <returns>Returns httpActionResult</returns>
        [HttpPost]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public IHttpActionResult DeleteDashboardConfig(Dashboard dashboard)
        {
            try
            {
                // The whole Dashboard object arrives in the POST body and is passed on unchanged.
                // On success the response is an empty 200.
                DashboardManager.DeleteDashboardConfig(dashboard);
                return Ok();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Sync data from PM to Dashboard.
        /// </summary>
        /// <returns>Returns httpActionResult</returns>
        [HttpPost]
        [Route("api/dashboard/sync")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public IHttpActionResult SendDataToDashboard()
        {
            try
            {
                // History data is sent before alarm data. If the first call throws, the alarm
                // collector is never called and the 500 result is returned.
                HistoryCollector.Instance.SendDataToDashboard();
                DashboardAlarmCollector.Instance.SendDataToDashboard();
                return Ok();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpPut]
        [Route("api/dashboard/enableCollect/{isEnabled}")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public IHttpActionResult UpdateDataCollectionState([FromUri]bool isEnabled)
        {
            try
            {
                // true selects SchedulingType.Minutely and false selects SchedulingType.Nothing.
                // Both collectors get the same type together with their own DEFAULT_FREQUENCY, and
                // the remaining arguments are fixed and do not depend on isEnabled. For example,
                // PUT api/dashboard/enableCollect/false sets both collectors to Nothing.
                var schedulingType = isEnabled ? SchedulingType.Minutely : SchedulingType.Nothing;
                HistoryCollector.Instance.UpdateSchedulingTime(schedulingType, HistoryCollector.DEFAULT_FREQUENCY, 0, DayOfWeek.Sunday, 0, 0);
                // If the history collector update above throws, this line is skipped, leaving the
                // two collectors on different schedules while the 500 result is returned.
                DashboardAlarmCollector.Instance.UpdateSchedulingTime(schedulingType, DashboardAlarmCollector.DEFAULT_FREQUENCY, 0, DayOfWeek.Sunday, 0, 0);
                return Ok();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpDelete]
        [Route("api/dashboard/data")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public IHttpActionResult ClearDataHistory()
        {
            try
            {
                // The request carries no parameters, so the clearing is left entirely to
                // CleanupManager.
                CleanupManager.Instance.ClearDataHistory();
                return Ok();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [HttpGet]
        [Route("api/dashboard/tiles/{z}/{x}/{y}")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public HttpResponseMessage GetMapOffline([FromUri]int z, [FromUri]int x, [FromUri]int y)
        {
            // MapsManager turns the z/x/y tile coordinates into a file path. A null path means
            // there is no tile and becomes a plain 404, not an error.
            string filePath = MapsManager.GetTilePath(z, x, y);
            if (filePath != null)
            {
                var result = new HttpResponseMessage(HttpStatusCode.OK);
                // The whole file is read into memory and always labelled image/png, whatever it
                // contains. There is no try/catch in this action, so a read failure goes to the
                // framework's error handling and is not logged through LogDebug.
                var data = File.ReadAllBytes(filePath);
                result.Content = new ByteArrayContent(data);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("image/png");
                return result;
            }
            else
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
        }
        #endregion

        #region Dashboard Graphs

        /// <summary>
        /// Gets all the dashboard graphs.
        /// </summary>
        /// <param name="graphsUpdate">List of graphs to be updated from user</param>
        /// <returns>List of dashboard graphs</returns>
        [HttpPost]
        [Route("api/dashboard/getDashboardGraphs")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(List<Graph>))]
        public IHttpActionResult GetDashboardGraphs(List<bool> graphsUpdate)
        {
            try
            {
                // The boolean list arrives as the POST body and is handed to GetGraphs unchanged,
                // which decides what each entry means.
                var graphs = DashboardGraphManager.GetGraphs(graphsUpdate);

                return Ok(graphs);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Gets the dashboard graphs by their identifier.
        /// </summary>
        /// <param name="id">The dashboard graph identifier.</param>
        [HttpGet]
        [Route("api/dashboard/getDashboardGraphsById/{id}")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(List<Graph>))]
        public IHttpActionResult GetDashboardGraphsById([FromUri]int id)
        {
            try
            {
                // The route id is passed straight to GetGraphsById, and the response is a list of
                // graphs, not a single graph.
                var graphs = DashboardGraphManager.GetGraphsById(id);

                return Ok(graphs);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Updates the graph configs.
        /// </summary>
        /// <param name="graphConfig">The graph configuration.</param>
        [HttpPut]
        [Route("api/dashboard/updateGraphConfigs")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(GraphConfiguration))]
        public IHttpActionResult UpdateGraphConfigs(GraphConfiguration graphConfig)
        {
            try
            {
                // The second argument is always true for this endpoint. New configurations instead
                // go through PostGraphConfiguration, which calls AddGraphConfiguration.
                var updatedGraph = DashboardGraphManager.UpdateGraphConfiguration(graphConfig, true);
                return Ok(updatedGraph);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Adds the new graph configuration.
        /// </summary>
        /// <param name="graphConfig">The graph configuration.</param>
        [HttpPost]
        [Route("api/dashboard/postGraphConfigs")]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(GraphConfiguration))]
        public IHttpActionResult PostGraphConfiguration(GraphConfiguration graphConfig)
        {
            try
            {
                var updatedGraph = DashboardGraphManager.AddGraphConfiguration(graphConfig);
                return Ok(updatedGraph);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Deletes the graph configs.
        /// </summary>
        /// <param name="id">The graph configuration identifier.</param>
        [Route("api/dashboard/deleteGraphConfigs/{id}")]
        [HttpDelete]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        public IHttpActionResult Delete(int id)
        {
            try
            {
                // Unlike most routes here, id has no FromUri attribute. As a simple type named in
                // the route template it is still bound from the URI, e.g. DELETE
                // api/dashboard/deleteGraphConfigs/12.
                DashboardGraphManager.DeleteGraphConfig(id);
                return Ok();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        /// <summary>
        /// Inits the graph configurations.
        /// </summary>
        [Route("api/dashboard/initGraphConfigs")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(List<Graph>))]
        public IHttpActionResult InitGraphConfigurations()
        {
            try
            {
                // This is the parameterless InitGraphConfigs call. InitLocationGraphsConfiguration
                // below calls the overload that takes a location id.
                var graphs = DashboardGraphManager.InitGraphConfigs();

                return Ok(graphs);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [Route("api/dashboard/initLocationGraphsConfiguration/{locationId}")]
        [HttpGet]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(List<Graph>))]
        public IHttpActionResult InitLocationGraphsConfiguration([FromUri]int locationId)
        {
            try
            {
                var graphs = DashboardGraphManager.InitGraphConfigs(locationId);

                return Ok(graphs);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        [Route("api/dashboard/cleanGraphConfigs/{id}")]
        [HttpPut]
        [IsAuthenticated]
        [RequireHttpsAttribute]
        [ResponseType(typeof(Graph))]
        public IHttpActionResult CleanGraphConfigurations(int id)
        {
            try
            {
                // As in Delete, id is bound from the route without FromUri. The returned value is
                // sent back and is declared as a single Graph.
                var graphs = DashboardGraphManager.CleanGraphConfig(id);

                return Ok(graphs);
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return InternalServerError(ex);
            }
        }

        #endregion
    }
}
