/*
 * Keeps locally stored dashboard website configurations in sync with remote dashboard services and
 * pushes server data and alarms to them. Callers add, update and delete dashboard rows through
 * Entity Framework contexts, and each change is recorded with ChangeMonitor and logged.
 * SendDataToDashboard visits every dashboard with a non-zero UpdatePeriod, calls KeepAlive,
 * rebuilds the graph rows when the service reports a new configuration, and then uploads one
 * series set per graph built from data history. SendAlarmToDashboard sends unsent alarm rows in
 * batches and then calls a stored procedure to mark each one as sent or not sent. A static flag
 * shared by all calls stops a second alarm send from starting while one is running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using ServerLogic.DashboardService;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;
using ServerLogic.Security;
using System.Data.Odbc;
using CommonServersLib.Translations;
using System.Data.SqlClient;
using System.Data.Objects;
using System.Linq.Expressions;
using CommonServersLib;

namespace ServerLogic.Managers
{
    /// <summary>
    /// Static manager; each public method opens its own WebEntityWrapper context and disposes it
    /// before returning, so entities it returns are detached from any live context.
    /// </summary>
    public class DashboardManager
    {
        /// <summary>
        /// Largest batch RetrieveAlarms takes per call; the send loop fetches another batch only
        /// when the service acknowledges every alarm of the current one.
        /// </summary>
        private const int MAX_ALARMS_COUNT = 100;

        /// <summary>
        /// Shared by all callers; set once a dashboard authorizes an alarm send, cleared in the
        /// finally block, and checked before any dashboard is contacted so an overlapping call
        /// returns at once.
        /// </summary>
        private static bool m_isSendingAlarmsInProgress = false;

        /// <summary>
        /// Return dashboard configurations, Ordered by Url name
        /// </summary>
        /// <returns></returns>
        public static List<Dashboard> GetDashboardConfigs()
        {
            using (WebEntityWrapper entityWrapper = new WebEntityWrapper())
            {
                // Graphs are loaded eagerly with the dashboards so the returned objects still
                // carry their graphs after the context is disposed.
                return entityWrapper.Context.Dashboards.Include("DashboardGraphs").OrderBy(dashboard => dashboard.Url).ToList();
            }
        }
        
        /// <summary>
        /// Stores a new dashboard and returns the same object; the Url is lowercased first so the
        /// duplicate check compares lowercase forms, and a match throws InvalidOperationException
        /// before anything is written.
        /// </summary>
        public static Dashboard AddDashboardConfig(Dashboard dashboard)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                dashboard.Url = dashboard.Url.ToLower();
                //Check that such a web site url doesn't already exist
                if (context.Dashboards.FirstOrDefault(d => d.Url == dashboard.Url) != null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Dashboard_UrlExists"), dashboard.Url));

                //Initially the web-site configuration hasn't been authorized yet
                if (!dashboard.Authorized.HasValue)
                    dashboard.Authorized = false;
                
                //Add new dashboard to the entity manager and to the DB
                context.AddToDashboards(dashboard);

                // The first save writes the dashboard before ChangeMonitor records the insert; the
                // second save persists that change record.
                context.SaveChanges();

                //Set change for all users
                ChangeMonitor.Instance.SetChange(context, dashboard, ChangeStatus.Insert);
                context.SaveChanges();

                // Logged only after both saves succeed, since any exception from them propagates
                // out of the method first.
                LogManager.AddLog(Category.User, LogCategory.Dashboard, string.Format(TranslationManager.GetLog("Log_DashboardAdded"), dashboard.Url), UserManager.GetCurrentUser(context), System.Diagnostics.TraceEventType.Information);

                return dashboard;
            }
        }

        /// <summary>
        /// Copies Url, VirtualPath and UpdatePeriod onto the stored row matched by Id; throws if no
        /// row has that Id or if another row already uses the lowercased Url.
        /// </summary>
        public static Dashboard UpdateDashboardConfig(Dashboard dashboard)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                dashboard.Url = dashboard.Url.ToLower();
                //Check that dashboard to edit exist
                var existedDashboard = context.Dashboards.FirstOrDefault(d => d.Id == dashboard.Id);
                // Authorization is cleared when the Url changes or when UpdatePeriod is set to
                // zero; for example, changing only VirtualPath keeps the current Authorized value.
                if (existedDashboard == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Dashboard_NotExists"), dashboard.Id));

                //Check that such a web site url doesn't already exist
                if (context.Dashboards.FirstOrDefault(d => d.Id != dashboard.Id && d.Url == dashboard.Url) != null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Dashboard_UrlExists"), dashboard.Url));

                //Check that web-site configuration a was edited
                if (existedDashboard.Url != dashboard.Url || dashboard.UpdatePeriod == 0)
                    existedDashboard.Authorized = false;

                //Set new dashboard configuration
                existedDashboard.Url = dashboard.Url;
                // Only these three fields are copied; Authorized and ConfigTimestamp from the
                // caller's object are ignored.
                existedDashboard.VirtualPath = dashboard.VirtualPath;
                existedDashboard.UpdatePeriod = dashboard.UpdatePeriod;
                
                // Same two-save order as the insert: the row first, then the ChangeMonitor record.
                context.SaveChanges();

                // Set change for all users
                ChangeMonitor.Instance.SetChange(context, dashboard, ChangeStatus.Update);
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.Dashboard, string.Format(TranslationManager.GetLog("Log_DashboardUpdated"), dashboard.Url), UserManager.GetCurrentUser(context), System.Diagnostics.TraceEventType.Information);

                // Returns the caller's object, not the tracked entity, so its Authorized value is
                // whatever the caller passed in.
                return dashboard;
            }
        }

        /// <summary>
        /// Removes a dashboard and all of its graph rows; throws InvalidOperationException when no
        /// row has the given Id.
        /// </summary>
        public static void DeleteDashboardConfig(Dashboard dashboard)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                dashboard.Url = dashboard.Url.ToLower();
                //Check that dashboard to delete exist
                var deleteDashboard = context.Dashboards.Include("DashboardGraphs").FirstOrDefault(d => d.Id == dashboard.Id);
                if (deleteDashboard == null)
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("Dashboard_NotExists"), dashboard.Id));

                //Remove all connected graphs                
                foreach (DashboardGraph graph in deleteDashboard.DashboardGraphs.ToList<DashboardGraph>())
                {
                    // The loop walks a ToList copy because DeleteObject also removes each graph
                    // from the navigation collection, which would change it during enumeration.
                    context.DeleteObject(graph);
                }

                //Remove all collections
                dashboard.DashboardGraphs.Clear();
                // Graph deletions are saved before the dashboard itself is deleted, so the child
                // rows are gone before the parent row is removed.
                context.SaveChanges();

                //Delete dashboard
                context.DeleteObject(deleteDashboard);

                //Set change for all users
                ChangeMonitor.Instance.SetChange(context, dashboard, ChangeStatus.Delete);
                // Persists the dashboard deletion and the ChangeMonitor delete record together.
                context.SaveChanges();

                LogManager.AddLog(Category.User, LogCategory.Dashboard, string.Format(TranslationManager.GetLog("Log_DashboardDeleted"), dashboard.Url), UserManager.GetCurrentUser(context), System.Diagnostics.TraceEventType.Information);
            }
        }

        /// <summary>
        /// Replaces every graph of a dashboard with one new graph per received ServerConfiguration,
        /// using the caller's context; the dashboard's DashboardGraphs must already be loaded so
        /// the old rows are found and deleted.
        /// </summary>
        private static void UpdateDashboardConfiguration(WebEntities context, Dashboard dashboard, ServerConfiguration[] configurations)
        {
            //Remove all connected graphs                
            foreach (DashboardGraph graph in dashboard.DashboardGraphs.ToList<DashboardGraph>())
            {
                context.DeleteObject(graph);
            }
                        
            dashboard.DashboardGraphs.Clear();

            foreach (ServerConfiguration item in configurations)
            {
                // Template, History and Id come from the configuration item; Category1 and
                // Category2 are copied to Param1 and Param2 below.
                var graph = DashboardGraph.CreateDashboardGraph(0, 0, 0, 0, 0, (int)item.Template, (int)item.History, item.Id);

                graph.Param1 = item.Category1;
                graph.Param2 = item.Category2;
                                                
                graph.Dashboard = dashboard;                
                dashboard.DashboardGraphs.Add(graph);
                context.AddToDashboardGraphs(graph);
            }

            // Saves the deletions and insertions together; an empty configurations array leaves
            // the dashboard with no graphs.
            context.SaveChanges();
        }

        /// <summary>
        /// Contacts each enabled dashboard in turn, refreshes its authorization and configuration,
        /// and uploads the current graph data; returns immediately when no dashboard key is
        /// licensed.
        /// </summary>
        public static void SendDataToDashboard(object state, bool addToStatusLog)
        {
            string dashboardKey = LicensingManager.Instance.GetDashboardKey();
            // Both null and empty keys stop the whole sync before any context is opened.
            if (dashboardKey == null || dashboardKey.Length == 0)
                return;

            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                foreach (Dashboard dashboard in context.Dashboards.Include("DashboardGraphs").ToList<Dashboard>())
                {
                    // An UpdatePeriod of zero means the dashboard is skipped entirely and its
                    // stored fields stay as they are.
                    if (dashboard.UpdatePeriod != 0)
                    {
                        // The service address joins the stored Url and VirtualPath with the fixed
                        // service file name over plain HTTP.
                        string serverAddress = "http://" + dashboard.Url + "/" + dashboard.VirtualPath + "/DashboardService.svc";
                        DashboardServiceClient svcClient = new DashboardServiceClient("CustomBinding_DashboardService", serverAddress);

                        try
                        {
                            if (addToStatusLog)
                                StatusLogManager.AddMessage(StatusLogCategory.SyncDashboard);

                            svcClient.Open();

                            // Send data to WebSite

                            string serverName = System.Environment.MachineName;
                            ConnectionStatus connectionStatus = ConnectionStatus.New;
                            DateTime serverTimestamp = dashboard.ConfigTimestamp;

                            // KeepAlive may overwrite both ref arguments: serverTimestamp with the
                            // service's configuration time and connectionStatus with the result
                            // used below.
                            svcClient.KeepAlive(serverName, LicensingManager.Instance.GetSiteId(), ref serverTimestamp, dashboardKey, ref connectionStatus, ServerParams.GetParams());
                            // Any status other than Unauthorized counts as authorized, including
                            // New when the service leaves it unchanged.
                            if (connectionStatus == ConnectionStatus.Unauthorized)
                            {
                                dashboard.Authorized = false;
                            }
                            else
                            {
                                dashboard.Authorized = true;

                                // New configuration arrived from the Dashboard service. Update config timestamp and graphs configuration
                                if (connectionStatus == ConnectionStatus.ConfigUpdated)
                                {
                                    // Fetching and applying the new configuration before
                                    // DataUpdates means the uploaded series already reflect the
                                    // new graph set.
                                    ServerConfiguration[] newConfiguration = svcClient.GetConfiguration(serverName);

                                    UpdateDashboardConfiguration(context, dashboard, newConfiguration);

                                    // The timestamp is stored only after the graphs were rebuilt,
                                    // so a failure in UpdateDashboardConfiguration leaves the old
                                    // timestamp and the update is requested again on the next
                                    // call.
                                    dashboard.ConfigTimestamp = serverTimestamp;
                                }

                                // RetreiveData reads graphs through its own context, so it sees
                                // the rebuilt graphs only because UpdateDashboardConfiguration
                                // already saved them.
                                svcClient.DataUpdates(serverName, RetreiveData(dashboard, serverName));
                            }
                            
                            // Recorded for every contacted dashboard, whether or not it turned out
                            // to be authorized.
                            ChangeMonitor.Instance.SetChange(context, dashboard, ChangeStatus.Update);
                        }
                        catch (Exception ex)
                        {                            
                            // A failure on one dashboard is logged and the loop moves on to the
                            // next; any field changes already made on it are still saved at the
                            // end.
                            LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                        }
                        finally
                        {
                            // Abort is the fallback when Close throws, so the channel is released
                            // either way.
                            try { svcClient.Close(); }
                            catch (Exception) { svcClient.Abort(); }

                            if (addToStatusLog)
                                StatusLogManager.ClearMessage(StatusLogCategory.SyncDashboard);
                        }
                    }
                }

                // One save at the end persists Authorized, ConfigTimestamp and the change records
                // for every visited dashboard.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Sends pending alarms to every enabled, authorized dashboard in batches; does nothing
        /// when no alarm has SendStatus 0, when no key is licensed, or while another send is
        /// running.
        /// </summary>
        public static void SendAlarmToDashboard(object state)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                // The unsent-alarm check runs before the key and the in-progress flag are read, so
                // an idle call costs one count query.
                if (context.DashboardAlarms.Where(al => al.SendStatus == 0).Count() > 0)
                {
                    String dashboardKey = LicensingManager.Instance.GetDashboardKey();
                    if (dashboardKey == null || dashboardKey.Length == 0 || m_isSendingAlarmsInProgress)
                        return;

                    foreach (Dashboard dashboard in context.Dashboards.Include("DashboardGraphs").ToList<Dashboard>())
                    {
                        if (dashboard.UpdatePeriod != 0)
                        {
                            string serverAddress = "http://" + dashboard.Url + "/" + dashboard.VirtualPath + "/DashboardService.svc";
                            DashboardServiceClient svcClient = new DashboardServiceClient("CustomBinding_DashboardService", serverAddress);

                            try
                            {
                                svcClient.Open();
                                // Send data to WebSite

                                string serverName = System.Environment.MachineName;
                                ConnectionStatus connectionStatus = ConnectionStatus.New;
                                DateTime serverTimestamp = dashboard.ConfigTimestamp;

                                svcClient.KeepAlive(serverName, LicensingManager.Instance.GetSiteId(), ref serverTimestamp, dashboardKey, ref connectionStatus, ServerParams.GetParams());
                                if (connectionStatus == ConnectionStatus.Unauthorized)
                                {
                                    dashboard.Authorized = false;
                                }
                                else
                                {
                                    dashboard.Authorized = true;
                                    // We are sending a bunch of messages to to server, set status to in-progress
                                    m_isSendingAlarmsInProgress = true;

                                    // Repeats until no unsent alarms remain or the service
                                    // acknowledges fewer than it received; for example, 100 sent
                                    // and 100 acknowledged fetches another batch, while 100 sent
                                    // and 97 acknowledged stops.
                                    while (true)
                                    {
                                        ServerLogic.DashboardService.DashboardAlarm[] alarms = RetrieveAlarms();
                                        if (alarms.Count() == 0)
                                            break;
                                       
                                        // The service returns the Ids it accepted;
                                        // UpdateAlarmsSendStatus marks those as sent and puts the
                                        // rest of the batch back to status 0.
                                        int[] succededAlarms = svcClient.AlarmUpdates(serverName, alarms);
                                        // If the dashboard send back a succeded array, set messages status
                                        if(succededAlarms != null)
                                            UpdateAlarmsSendStatus(alarms.ToDictionary(a => a.Id).Keys.ToArray(), succededAlarms);
                                        // A null reply leaves the batch's statuses untouched and
                                        // ends the loop.
                                        if (succededAlarms == null || succededAlarms.Length < alarms.Length)
                                            break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                
                            }
                            finally
                            {
                                // Cleared after each dashboard, so the next dashboard in the outer
                                // loop can send again.
                                m_isSendingAlarmsInProgress = false;
                                try { svcClient.Close(); }
                                catch (Exception) { svcClient.Abort(); }
                            }
                        }
                    }
                    // Persists the Authorized values set for each dashboard during the loop.
                    context.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Calls the DashboardAlarmsUpdateStatus procedure twice with a table-valued Id list:
        /// accepted Ids get status 2, and Ids sent but not accepted get status 0 so a later batch
        /// includes them again.
        /// </summary>
        private static void UpdateAlarmsSendStatus(int[] sentAlarms, int[] succededAlarms)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var alarms = context.DashboardAlarms.ToList();

                using (SqlConnection sqlConnection = new SqlConnection(ConfigurationManager.Instance.ConnectionString))
                {

                    sqlConnection.Open();

                    //SendStatus 0=NotSent 1=Sending, 2=SentSuccessfully
                    SqlCommand command = sqlConnection.CreateCommand();
                    // The Id table is passed as a structured parameter, so the DataTable's single
                    // int column must match the table type the procedure expects.
                    command.CommandText = "DashboardAlarmsUpdateStatus";
                    command.CommandType = CommandType.StoredProcedure;

                    SqlParameter parameter = new SqlParameter("@IDs", SqlDbType.Structured);
                    DataTable dataTable = new DataTable("DataType");
                    dataTable.Columns.Add("Id", typeof(int));

                    try
                    {
                        // This first call runs even when succededAlarms is empty, passing an empty
                        // Id table.
                        foreach (int alId in succededAlarms)
                            dataTable.Rows.Add(alId);

                        parameter.Value = dataTable;
                        command.Parameters.Add(parameter);

                        parameter = new SqlParameter("@Status", SqlDbType.Int);
                        parameter.Value = 2;
                        command.Parameters.Add(parameter);

                        command.ExecuteNonQuery();

                        // Parameters and rows are cleared so the same command and table can be
                        // reused for the second call.
                        command.Parameters.Clear();
                        dataTable.Rows.Clear();

                        // Example: with sent Ids 1, 2, 3 and accepted Ids 1, 3, only Id 2 is added
                        // and reset to status 0.
                        foreach (int alId in sentAlarms)
                            if (!succededAlarms.Contains(alId))
                                dataTable.Rows.Add(alId);
                        
                        // The second call is skipped when every sent alarm was accepted.
                        if (dataTable.Rows.Count > 0)
                        {
                            parameter = new SqlParameter("@IDs", SqlDbType.Structured);
                            parameter.Value = dataTable;
                            command.Parameters.Add(parameter);

                            parameter = new SqlParameter("@Status", SqlDbType.Int);
                            parameter.Value = 0;
                            command.Parameters.Add(parameter);

                            command.ExecuteNonQuery();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged, not rethrown, so the caller's send loop continues
                        // with the statuses as the procedure left them.
                        CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                    }
                    finally
                    {
                        sqlConnection.Close();
                    }
                }

                // Reloads the alarm entities from the database so this context reflects the
                // statuses the procedure wrote, overriding any in-memory values.
                context.Refresh(RefreshMode.StoreWins, context.DashboardAlarms);
            }
        }

        /// <summary>
        /// Builds up to MAX_ALARMS_COUNT service alarm objects from rows whose SendStatus is 0,
        /// each marked as a new system alarm.
        /// </summary>
        private static ServerLogic.DashboardService.DashboardAlarm[] RetrieveAlarms()
        {
            List<ServerLogic.DashboardService.DashboardAlarm> returnAlarms = new List<DashboardService.DashboardAlarm>();
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                //SendStatus 0=NotSent 1= Being Sent, 2=SentSuccessfully                
                foreach (ServerLogic.Models.DashboardAlarm al in wrapper.Context.DashboardAlarms.Where(a => a.SendStatus == 0).Take(MAX_ALARMS_COUNT).ToList())
                {
                    // Id, Message and CreateDate are copied as-is; a null Parameters value becomes
                    // an empty string.
                    ServerLogic.DashboardService.DashboardAlarm retAlarm = new DashboardService.DashboardAlarm();
                    retAlarm.Id = al.Id;
                    retAlarm.Message = al.Message;
                    retAlarm.Createdate = al.CreateDate;
                    retAlarm.Status = DashboardService.AlarmStatus.New;
                    retAlarm.Type = DashboardService.AlarmType.System;
                    
                    //Get parameters
                    if (al.Parameters != null)
                        retAlarm.Parameters = al.Parameters;
                    else
                        retAlarm.Parameters = "";

                    al.SendStatus = 1; //Sending
                    returnAlarms.Add(retAlarm);
                }
            }
            // Returns an empty array, never null, when nothing is pending, which the caller's loop
            // uses as its stop condition.
            return returnAlarms.ToArray();
        }

        /// <summary>
        /// Gets the Latest data recorded in the database for each graph entry.
        /// </summary>
        /// <returns></returns>
        private static ServerLogic.DashboardService.CollectionSeries[] RetreiveData(Dashboard dashboard, String machineName)
        {
            // Builds one CollectionSeries per graph of the dashboard, reading the graphs fresh
            // from the database rather than from the dashboard object passed in.
            List<ServerLogic.DashboardService.CollectionSeries> series = new List<ServerLogic.DashboardService.CollectionSeries>();
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                foreach (DashboardGraph dg in wrapper.Context.DashboardGraphs.Where(g => g.Dashboard.Id == dashboard.Id).ToList<DashboardGraph>())
                {
                    ServerLogic.DashboardService.CollectionSeries newSeries = new ServerLogic.DashboardService.CollectionSeries();
                    newSeries.ServerName = machineName;
                    // Every series gets the current local time, not the time of its newest data
                    // point.
                    newSeries.Timestamp = DateTime.Now;
                    newSeries.TemplateType = (TemplateType)dg.GrpahTemplate;
                    newSeries.HistoryType = (HistoryType)dg.GraphPeriodicity;                    
                    newSeries.Category1 = new ServerLogic.DashboardService.Category { Name = dg.Param1 };
                    newSeries.Category2 = new ServerLogic.DashboardService.Category { Name = dg.Param2 };
                    newSeries.Id = dg.GraphId;
                    
                    // A template type with no name in TemplateToObjectName yields a null object
                    // type for the history query.
                    string type = TemplateToObjectName(newSeries.TemplateType);
                    // A category named "None" is passed to the history query as null.
                    string cat1 =  dg.Param1 == "None" ? null : dg.Param1;
                    string cat2 =  dg.Param2 == "None" ? null : dg.Param2;

                    var dbSeries = wrapper.Context.GetDataHistory(type, cat1, cat2);                    
                    // Add multiple series, in case of multiple states
                    List<ServerLogic.DashboardService.SingleSeries> newSingleSeries = new List<ServerLogic.DashboardService.SingleSeries>();

                    // Data is grouped by State, giving one SingleSeries per state value; a graph
                    // with no history gets an empty DataSeries array.
                    foreach (var singleStateData in dbSeries.GroupBy(d => d.State))
                    {
                        var newSingle = GetSingleSeries(newSeries, singleStateData);
                        newSingleSeries.Add(newSingle);
                    }

                    newSeries.DataSeries = newSingleSeries.ToArray();
                    series.Add(newSeries);
                }
            }            
            return series.ToArray();
        }

        /// <summary>
        /// Maps each template type to the object type name stored in data history; any other value
        /// returns null.
        /// </summary>
        private static string TemplateToObjectName(TemplateType templateType)
        {
            string objectName = null;

            switch (templateType)
            {
                case TemplateType.Alarm:
                    objectName = "Alarms";
                    break;
                case TemplateType.Channel:
                    objectName = "Channels";
                    break;
                case TemplateType.Device:
                    objectName = "Devices";
                    break;
                case TemplateType.WO:
                    objectName = "Work Orders";
                    break;
                case TemplateType.SmartPort:
                    objectName = "Smart Ports";
                    break;
                case TemplateType.Scanner:
                    objectName = "Scanners";
                    break;
                case TemplateType.ScannerPort:
                    objectName = "Scanner Ports";
                    break;
                case TemplateType.SwitchPort:
                    objectName = "Switch Ports";
                    break;
                case TemplateType.PassivePort:
                    objectName = "Passive Ports";
                    break;
                case TemplateType.ContactPort:
                    objectName = "Contact Ports";
                    break;
                case TemplateType.ServerPort:
                    objectName = "Server Ports";
                    break;
            }

            return objectName;
        }

        /// <summary>
        /// GetDataHistoryFunction for linqExpressions, grouped by state and ordered by date.
        /// </summary> 
        static readonly Func<WebEntities, DashboardGraph, string, IQueryable<IGrouping<string, DataHistory>>> m_queryGetData =
                CompiledQuery.Compile<WebEntities, DashboardGraph, string, IQueryable<IGrouping<string, DataHistory>>>(
                (context, dashboardGraph, objectName) =>
                        from dh in context.DataHistory
                        where
                            dh.ObjectType == objectName &&
                            (((dashboardGraph.Param1 == "None" ? dh.Category1 == null : dh.Category1 == dashboardGraph.Param1) &&
                              (dashboardGraph.Param2 == "None" ? dh.Category2 == null : dh.Category2 == dashboardGraph.Param2)) ||
                             ((dashboardGraph.Param1 == "None" ? dh.Category1 == null : dh.Category1 == dashboardGraph.Param2) &&
                              (dashboardGraph.Param2 == "None" ? dh.Category2 == null : dh.Category2 == dashboardGraph.Param1)))
                        orderby dh.Date
                        group dh by dh.State
                );

        /// <summary>
        /// Turns one state's history into data points whose sampling depends on the series'
        /// HistoryType, then sorts them oldest first.
        /// </summary>
        private static SingleSeries GetSingleSeries(ServerLogic.DashboardService.CollectionSeries newSeries, IGrouping<string, DataHistory> singleStateData)
        {
            ServerLogic.DashboardService.SingleSeries newSingleSeries = new SingleSeries();
            newSingleSeries.Name = singleStateData.Key;

            IEnumerable<ServerLogic.DashboardService.DataEntry> queryResult;

            switch (newSeries.HistoryType)
            {
                // None keeps only the two newest entries with their exact times; the reverse
                // before Take(2) is what selects the newest rather than the oldest.
                case HistoryType.None:
                    // NONE: display with exact time
                    queryResult = singleStateData.OrderBy(d => d.Date).Reverse().Take(2).Select(dh => new ServerLogic.DashboardService.DataEntry { Value = dh.Value, TimeStamp = dh.Date });
                    break;
                // Hour keeps every entry from the last hour and truncates each time to the minute,
                // so 14:07:42 becomes 14:07:00.
                case HistoryType.Hour:
                    // 1 HOUR: display every minute
                    queryResult = singleStateData.OrderBy(d => d.Date).Reverse().Where(dh => dh.Date >= DateTime.Now.AddHours(-1))
                        .Select(dh => new ServerLogic.DashboardService.DataEntry { Value = dh.Value, TimeStamp = new DateTime(dh.Date.Year, dh.Date.Month, dh.Date.Day, dh.Date.Hour, dh.Date.Minute, 0) });
                    break;
                // Day keeps entries from the last 24 hours whose minute is 0 or 1 and truncates
                // them to the hour, so 14:01:30 becomes 14:00:00 and 14:05:00 is dropped.
                case HistoryType.Day:
                    // 1 DAY: display max every hour
                    queryResult = singleStateData.OrderBy(d => d.Date).Where(dh => dh.Date.Minute >= 0 && dh.Date.Minute < 2 && dh.Date >= DateTime.Now.AddDays(-1)).Reverse()
                        .Select(dh => new ServerLogic.DashboardService.DataEntry { Value = dh.Value, TimeStamp = new DateTime(dh.Date.Year, dh.Date.Month, dh.Date.Day, dh.Date.Hour, 0, 0) });
                    break;
                // Week keeps entries from the last seven days at minute 0 or 1 of hours 0, 6, 12
                // and 18, each truncated to the hour.
                case HistoryType.Week:
                    // 1 Week: display max every 6 hours
                    queryResult = singleStateData.OrderBy(d => d.Date).Where(dh => dh.Date.Minute >= 0 && dh.Date.Minute < 2 && dh.Date.Hour % 6 == 0 && dh.Date > DateTime.Now.AddDays(-7)).Reverse()
                        .Select(dh => new ServerLogic.DashboardService.DataEntry { Value = dh.Value, TimeStamp = new DateTime(dh.Date.Year, dh.Date.Month, dh.Date.Day, dh.Date.Hour, 0, 0) });
                    break;
                // Month keeps entries from the last month at minute 0 or 1 of hour 0, each
                // truncated to midnight of its day.
                case HistoryType.Month:
                    // 1 Month: display max every per day
                    queryResult = singleStateData.OrderBy(d => d.Date).Reverse().Where(dh => dh.Date.Minute >= 0 && dh.Date.Minute < 2 && dh.Date.Hour == 0 && dh.Date > DateTime.Now.AddMonths(-1))
                        .Select(dh => new ServerLogic.DashboardService.DataEntry { Value = dh.Value, TimeStamp = new DateTime(dh.Date.Year, dh.Date.Month, dh.Date.Day, 0, 0, 0) });
                    break;
                // Any other history type is treated like None: the two newest entries with exact
                // times.
                default:
                    // Default: display with exact time
                    queryResult = singleStateData.OrderBy(d => d.Date).Reverse().Take(2)
                        .Select(dh => new ServerLogic.DashboardService.DataEntry { Value = dh.Value, TimeStamp = dh.Date });
                    break;
            }

            // The final ascending sort undoes the Reverse calls above, so every series is returned
            // oldest first whatever branch built it.
            newSingleSeries.Data = queryResult.OrderBy(d => d.TimeStamp).ToArray();

            return newSingleSeries;
        }
    }
}
