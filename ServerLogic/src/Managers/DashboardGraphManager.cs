/*
 * Turns stored graph configurations into Graph objects and manages those configurations and the
 * dashboard templates that fill them. Global configurations (ObjectId null) get their values from
 * DataHistory, either bucketed by time for "line" graphs or as the latest value per state.
 * Location configurations get their values from scanner states or from a stored procedure. Every
 * public method opens and disposes its own WebEntityWrapper context, so calls that nest, such as
 * template application calling UpdateGraphConfiguration, save through separate contexts. Applying
 * a template to locations first drops the template's location links, then maps the template
 * entries onto grid cells for each location.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.Data.Objects.SqlClient;
using System.Data.SqlClient;
using System.Linq;
using ServerLogic.Models;
using CommonServersLib.Translations;
using System.Threading;

namespace ServerLogic.Managers
{
    public class DashboardGraphManager
    {
        /// <summary>
        /// Static, so it is shared by all callers; only GetGraphs takes it (as a writer), so
        /// concurrent GetGraphs calls run one at a time while every other method runs unlocked.
        /// </summary>
        private static ReaderWriterLock m_locker = new ReaderWriterLock();
        /// <summary>
        /// Has no effect; every member is static.
        /// </summary>
        public DashboardGraphManager() { }

        /// <summary>
        /// get the graph configurations from DB , if id == null so get the global configuration,
        /// in the order of their ids (the flags of GetGraphs follow it)
        /// </summary>        
        /// <returns>the graph configurations</returns>
        public static List<GraphConfiguration> GetGraphConfigurationById(int? id)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // The ID ordering matters because GetGraphs pairs each configuration with
                // hasToPullGraph by position in this list.
                return (id == null) ? context.GraphConfigurations.Where(config => config.ObjectId == null).OrderBy(config => config.ID).ToList() : context.GraphConfigurations.Where(config => config.ObjectId == id).OrderBy(config => config.ID).ToList();
            }
        }

        /// <summary>
        /// Entry i of hasToPullGraph belongs to the i-th global configuration in ID order, so the
        /// list needs at least as many entries as there are global configurations, or the indexer
        /// throws ArgumentOutOfRangeException. The result has one Graph per configuration at the
        /// same position.
        /// </summary>
        public static List<Graph> GetGraphs(List<bool> hasToPullGraph)
        {
            // The write lock spans the database reads and the graph building, so two callers never
            // pull graphs at the same time.
            using (new Locker(m_locker, LockerType.Write))
            {
                // first of all get the graph configuration
                List<GraphConfiguration> graphConfigs = GetGraphConfigurationById(null);
                // list of graphs to be retured contains 3x3=9 graph
                List<Graph> graphs = new List<Graph>();
                // iterate over each of the 9(GraphConfigs.Count<9) graph configurations and fill the graphs list,
                for (int i = 0; i < graphConfigs.Count; i++)
                {
                    GraphConfiguration graphConfig = graphConfigs[i]; // current graph                  
                    Graph graph = new Graph();
                    if (hasToPullGraph[i]) // only pull graph if neccessary (graph should have changed) makes process really fast
                    {
                        Dictionary<string, List<int>> graphValues = GetGraphByDateData(graphConfig);
                        graph = new Graph(graphConfig, graphValues);
                    }
                    // A default Graph is added even when nothing is pulled, so result positions
                    // stay aligned with the flags.
                    graphs.Add(graph);
                }//for

                return graphs;
            }//using          
        }

        /// <summary>
        /// Pulls every configuration for the given object id without flags or locking. Each
        /// configuration's values come from GetGraphDataById, which receives the same id.
        /// </summary>
        public static List<Graph> GetGraphsById(int? id)
        {            
            List<GraphConfiguration> graphConfigs = GetGraphConfigurationById(id);
            List<Graph> graphs = new List<Graph>();

            for (int i = 0; i < graphConfigs.Count; i++)
            {
                GraphConfiguration graphConfig = graphConfigs[i];
                Graph graph = new Graph();
                Dictionary<string, List<int>> graphValues = GetGraphDataById(graphConfig, id);
                graph = new Graph(graphConfig, graphValues);
                graphs.Add(graph);
            }

            return graphs;
        }
        /// <summary>
        /// Keeps records in the window whose weekday matches startDate's weekday. DatePart "dw"
        /// counts Sunday as 1 under SQL Server's default DATEFIRST, and DayOfWeek counts Sunday as
        /// 0, hence the +1. For example, a Wednesday start (DayOfWeek 3) keeps rows with dw 4. Rows
        /// are then grouped in memory by calendar day and state, and one record is kept per group.
        /// Groups are ordered by the state's position in statesList, so all rows of the first state
        /// come first, each state in date order.
        /// </summary>
        public static List<DataHistory> ProcessWeeklyData(IQueryable<DataHistory> query, DateTime startDate, DateTime endDate, List<string> statesList)
        {
            var groupedData = query
                .Where(d => d.Date >= startDate && d.Date <= endDate
                            && statesList.Contains(d.State)
                            && SqlFunctions.DatePart("dw", d.Date) == (int)startDate.DayOfWeek + 1)
                .Select(d => new { Date = EntityFunctions.TruncateTime(d.Date), Record = d })
                .OrderBy(d => d.Date)
                .ToList()
                .GroupBy(d => new { Date = d.Date, State = d.Record.State })
                .OrderBy(group => statesList.IndexOf(group.Key.State))
                .Select(group => group.Select(g => g.Record).FirstOrDefault())
                .ToList();

            return groupedData;
        }

        /// <summary>
        /// Same as the weekly pass without the weekday filter. The result holds one record per
        /// calendar day and state, ordered by state position in statesList and then by day. Sorting
        /// is on the truncated date, so which record within a day is taken is not fixed by the
        /// query.
        /// </summary>
        public static List<DataHistory> ProcessDailyData(IQueryable<DataHistory> query, DateTime startDate, DateTime endDate, List<string> statesList)
        {
            var groupedData = query
                .Where(d => d.Date >= startDate && d.Date <= endDate
                            && statesList.Contains(d.State))
                .Select(d => new { Date = EntityFunctions.TruncateTime(d.Date), Record = d })
                .OrderBy(d => d.Date)
                .ToList()
                .GroupBy(d => new { Date = d.Date, State = d.Record.State })
                .OrderBy(group => statesList.IndexOf(group.Key.State))
                .Select(group => group.Select(g => g.Record).FirstOrDefault())
                .ToList();

            return groupedData;
        }

        /// <summary>
        /// Sorting happens on the full timestamp before bucketing, so FirstOrDefault takes the
        /// earliest record of each bucket. The bucket is Hour / 4, which gives six four-hour slots
        /// a day; for example, 09:30 falls in slot 2 (08:00–11:59). The key includes the day of the
        /// month, which keeps the two calendar dates of the roughly 24-hour window apart.
        /// </summary>
        public static List<DataHistory> ProcessHourlyData(IQueryable<DataHistory> query, DateTime startDate, DateTime endDate, List<string> statesList)
        {
            var groupedData = query
                .Where(d => d.Date >= startDate && d.Date <= endDate
                            && statesList.Contains(d.State))
                .OrderBy(d => d.Date)
                .Select(d => new { Date = d.Date.Hour / 4, Record = d })
                .ToList()
                .GroupBy(d => new { Date = d.Date, Day = d.Record.Date.Day, State = d.Record.State })
                .OrderBy(group => statesList.IndexOf(group.Key.State))
                .Select(group => group.Select(g => g.Record).FirstOrDefault())
                .ToList();

            return groupedData;
        }
        /// <summary>
        /// Processes minute collected data
        /// </summary>
        public static List<DataHistory> ProcessMinutelyData(IQueryable<DataHistory> query, DateTime startDate, DateTime endDate, List<string> statesList)
        {
            var groupedData = query
                .Where(d => d.Date >= startDate && d.Date <= endDate
                            && statesList.Contains(d.State))
                .OrderBy(d => d.Date)
                .Select(d => new { Date = d.Date.Minute / 10, Record = d })
                .ToList()
                .GroupBy(d => new { Date = d.Date, State = d.Record.State })
                .OrderBy(group => statesList.IndexOf(group.Key.State))
                .Select(group => group.Select(g => g.Record).FirstOrDefault())
                .ToList();

            return groupedData;
        }

        /// <summary>
        /// Returns label-to-values data for a global configuration. Line graphs map a date or time
        /// label to values. Other graph types map each state to its latest value. A null States
        /// gives an empty result.
        /// </summary>
        public static Dictionary<string, List<int>> GetGraphByDateData(GraphConfiguration graphConfig)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Dictionary<string, List<int>> graphValues = new Dictionary<string, List<int>>();

                if (graphConfig.States == null) return graphValues;

                // Splits on commas without trimming, so "A, B" yields the state " B", which must
                // match stored State values exactly.
                List<string> statesList = new List<string>(graphConfig.States.Split(','));

                IQueryable<DataHistory> query = context.DataHistory.Where(d => d.ObjectType == graphConfig.ObjectType);

                if (graphConfig.Category1 != null)
                {
                    query = query.Where(d => d.Category1 == graphConfig.Category1);
                }

                if (graphConfig.Category2 != null)
                {
                    query = query.Where(d => d.Category2 == graphConfig.Category2);
                }

                List<DataHistory> groupedData = new List<DataHistory>();

                // Only "line" uses time buckets; any other GraphType, null included, takes the
                // latest-per-state branch.
                if (graphConfig.GraphType == "line")
                {
                    // Uses local time. The 28-day start serves the "week" case, and the other
                    // intervals replace it. An unknown Interval leaves groupedData empty, so the
                    // result is empty.
                    DateTime endDate = DateTime.Now;
                    DateTime startDate = endDate.AddDays(-28);

                    switch (graphConfig.Interval)
                    {
                        case "week":
                            groupedData = ProcessWeeklyData(query, startDate, endDate, statesList);
                            break;

                        case "day":
                            startDate = endDate.AddDays(-7);
                            groupedData = ProcessDailyData(query, startDate, endDate, statesList);
                            break;

                        case "hour":
                            // Truncates to the hour 24 hours back; for example, at 14:37 the start
                            // is yesterday at 14:00.
                            startDate = endDate.AddDays(-1).Date.AddHours(endDate.Hour);
                            groupedData = ProcessHourlyData(query, startDate, endDate, statesList);
                            break;

                        case "minute":
                            startDate = endDate.AddHours(-1);
                            groupedData = ProcessMinutelyData(query, startDate, endDate, statesList);
                            break;
                    }

                    // groupedData is ordered by state position, so each label's list holds values
                    // in statesList order, but only for states that have a record there. For
                    // example, with states "A,B" and no B record on a day, that day's list is just
                    // [A]. Hour and minute labels use the record's own time, so A at 08:10 and B
                    // at 08:15 land under separate labels even in the same bucket.
                    foreach (var data in groupedData)
                    {
                        string key;
                        if (graphConfig.Interval == "week" || graphConfig.Interval == "day")
                        {
                            key = data.Date.ToString("yyyy-MM-dd"); // Label for week/day (use only dates)
                        }
                        else
                        {
                            key = data.Date.ToString("yyyy-MM-dd HH:mm"); // Label for hour/minute (use date-time)
                        }

                        int value = data.Value;

                        if (graphValues.ContainsKey(key))
                        {
                            graphValues[key].Add(value);
                        }
                        else
                        {
                            graphValues[key] = new List<int> { value };
                        }
                    }
                }
                else
                {
                    // Loads every matching record newest first. The first one seen per state wins,
                    // so each state maps to its most recent value, and states with no record are
                    // absent.
                    var latestEntries = query.OrderByDescending(d => d.Date).Where(d => statesList.Contains(d.State)).ToList();
                    foreach (var state in latestEntries)
                    {
                        if (!graphValues.ContainsKey(state.State))
                        {
                            graphValues[state.State] = new List<int> { state.Value };
                        }
                    }
                }

                return graphValues;
            }
        }

        /// <summary>
        /// Returns state-to-value data for one object id, one single-value list per state.
        /// </summary>
        public static Dictionary<string, List<int>> GetGraphDataById(GraphConfiguration graphConfig, int? id)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                Dictionary<string, List<int>> graphValues = new Dictionary<string, List<int>>();

                if (graphConfig.States == null) return graphValues;
                List<string> statesList = new List<string>(graphConfig.States.Split(','));

                if (graphConfig.ObjectType == "Scanners")
                {
                    // Gets the rack-type descendants of the location, which limit which scanners
                    // are counted.
                    var racks = context.GetDescendantsByIdAndType(id, (int)LocationType.Rack).ToList();
                    var scanners = ScannerManager.Instance.m_scanners;
                    // Keeps scanners whose RackId matches one of those racks; m_scanners is read
                    // directly from the ScannerManager singleton.
                    var filteredScanners = scanners.Where(scanner => racks.Any(rack => rack.DescendantID == scanner.Value.RackId)).ToList();
                    int online = 0;
                    int offline = 0;

                    foreach (var scanner in filteredScanners)
                    {
                        // Any state other than Off counts as online.
                        if (scanner.Value.State != ScannerState.Off)
                        {
                            online++;
                        }
                        else
                        {
                            offline++;
                        }
                    }

                    foreach (var state in statesList)
                    {
                        // "Online" gets the online count, and every other state name gets the
                        // offline count. For example, with states "Online,Offline", five scanners
                        // and two Off, the result is Online=[3] and Offline=[2].
                        graphValues[state] = state == "Online" ? new List<int> { online } : new List<int> { offline };
                    }
                }
                else
                {
                    var latestEntries = context.CollectDataByObjectId(id, graphConfig.ObjectType, graphConfig.Category1, graphConfig.Category2).ToList();

                    foreach (string state in statesList)
                    {
                        // Matches a stored-procedure row by name; a state with no matching row,
                        // or with a null Value, is left out of the graph.
                        var entry = latestEntries.FirstOrDefault(dev => dev.Name == state);
                        if (entry == null || !entry.Value.HasValue) continue;
                        graphValues[state] = new List<int>() { entry.Value.Value };
                    }
                }
                return graphValues;
            }
        }

        /// <summary>
        /// Writes the settings over the stored configuration with the same ID, records the change,
        /// saves, and returns the graph rebuilt with fresh values.
        /// </summary>
        public static Graph UpdateGraphConfiguration(GraphConfiguration graphSettings, bool manuallyUpdate)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                if (graphSettings == null)
                {
                    throw new ArgumentNullException("graphSettings", "Null reference");
                }
                // Besides checking existence, this lookup attaches the stored entity to the
                // context, which ApplyCurrentValues needs in order to find the object by key.
                GraphConfiguration oldGraphConfiguration = context.GraphConfigurations.FirstOrDefault(g => g.ID == graphSettings.ID);

                if (oldGraphConfiguration == null)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("GraphConfiguration_NotExists"));
                }
                
                // A manual edit removes the location's template link: the link of ObjectId for a
                // location configuration, or the link stored for LocationID 1 for a global one.
                if (manuallyUpdate)
                {
                    var oldDashboardTemplate = graphSettings.ObjectId != null ? context.LocationDashboardTemplates.FirstOrDefault(l => l.LocationID == graphSettings.ObjectId) : context.LocationDashboardTemplates.FirstOrDefault(l => l.LocationID == 1);
                    if (oldDashboardTemplate != null)
                    {
                        context.DeleteObject(oldDashboardTemplate);
                    }
                }
                // Copies scalar values from the detached settings onto the tracked entity loaded
                // above.
                context.ApplyCurrentValues<GraphConfiguration>("GraphConfigurations", graphSettings);

                // Records the change on this context before SaveChanges, so it is part of the same
                // save.
                ChangeMonitor.Instance.SetChange(context, graphSettings, ChangeStatus.Update);

                context.SaveChanges();

                // Values are built after the save, each through its own context. Global
                // configurations read history data, and location configurations read data by their
                // ObjectId.
                Dictionary<string, List<int>> graphValues = graphSettings.ObjectId == null ? GetGraphByDateData(graphSettings) : GetGraphDataById(graphSettings, graphSettings.ObjectId);

                return new Graph(graphSettings, graphValues);
            }
        }

        public static Graph AddGraphConfiguration(GraphConfiguration graphConfigs)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // Rejects an ID already stored. Values always come from the history path, whatever
                // ObjectId holds.
                if (context.GraphConfigurations.Count(g => g.ID == graphConfigs.ID) > 0)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("GraphConfiguration_SameGraphConfigurationExists"));
                }

                context.AddToGraphConfigurations(graphConfigs);
                context.SaveChanges();
                Dictionary<string, List<int>> graphValues = GetGraphByDateData(graphConfigs);

                return new Graph(graphConfigs, graphValues);
            }                       
        }

        /// <summary>
        /// receives an ID and delete the corrisponding graph configuration out of DB
        /// </summary>       
        /// <param name="graphConfigID">the graph configuration ID to be deleted</param>
        public static void DeleteGraphConfig(int graphConfigID)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                GraphConfiguration uiGraphConfig = context.GraphConfigurations.FirstOrDefault(g => g.ID == graphConfigID);

                if (uiGraphConfig == null)
                {
                    // The translated message is formatted with the ID.
                    throw new ArgumentException(String.Format(TranslationManager.GetException("GraphConfiguration_NotExists"), graphConfigID), "graphConfigID");
                }

                // The change is recorded while the entity is still attached, before it is marked
                // deleted.
                ChangeMonitor.Instance.SetChange(context, uiGraphConfig, ChangeStatus.Delete);

                context.DeleteObject(uiGraphConfig);
                try
                {
                    context.SaveChanges();
                }
                catch (Exception ex)
                {
                    // A SqlException underneath becomes a translated InvalidOperationException.
                    // Any other failure is rethrown with its original stack.
                    if (ex.InnerException != null && ex.InnerException is SqlException)
                    {
                        throw new InvalidOperationException(TranslationManager.GetException("GraphConfiguration_Delete"));
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Empties a grid cell: every content field is cleared, while ID, Row, Col and ObjectId
        /// stay. It returns a graph with no values.
        /// </summary>
        public static Graph CleanGraphConfig(int graphConfigID)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                GraphConfiguration uiGraphConfig = context.GraphConfigurations.FirstOrDefault(g => g.ID == graphConfigID);

                if (uiGraphConfig == null)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("GraphConfiguration_NotExists"));
                }

                uiGraphConfig.Title = null;
                uiGraphConfig.GraphType = null;
                uiGraphConfig.ObjectType = null;
                uiGraphConfig.States = null;
                uiGraphConfig.Category1 = null;
                uiGraphConfig.Category2 = null;
                uiGraphConfig.Interval = null;

                context.ApplyCurrentValues<GraphConfiguration>("GraphConfigurations", uiGraphConfig);

                ChangeMonitor.Instance.SetChange(context, uiGraphConfig, ChangeStatus.Update);

                context.SaveChanges();

                Dictionary<string, List<int>> values = new Dictionary<string, List<int>>();

                return new Graph(uiGraphConfig, values);
            }
        }

        /// <summary>
        /// Adds nine global cells in a 3×3 grid, row by row, then pulls them all. GetGraphs needs
        /// one flag per global configuration, and nine flags are passed, so this expects no other
        /// global configurations to exist.
        /// </summary>
        public static List<Graph> InitGraphConfigs()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                for (int row = 1; row <= 3; ++row)
                {
                    for (int col = 1; col <= 3; ++col)
                    {
                        GraphConfiguration graphConfiguration = new GraphConfiguration();
                        graphConfiguration.Row = row;
                        graphConfiguration.Col = col;
                        context.AddToGraphConfigurations(graphConfiguration);
                    }
                }
                context.SaveChanges();
                return GetGraphs(Enumerable.Repeat(true, 9).ToList());
            }
        }

        /// <summary>
        /// Adds one row of three cells for the location, then returns them with their values.
        /// </summary>
        public static List<Graph> InitGraphConfigs(int locationId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                for (int col = 1; col <= 3; ++col)
                {
                    GraphConfiguration graphConfiguration = new GraphConfiguration();
                    graphConfiguration.Row = 1;
                    graphConfiguration.Col = col;
                    graphConfiguration.ObjectId = locationId;
                    context.AddToGraphConfigurations(graphConfiguration);
                }
                context.SaveChanges();

                return GetGraphsById(locationId);
            }
        }

        public static DashboardTemplate AddDashboardTemplate(DashboardTemplate dashboardTemplate)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                context.AddToDashboardTemplates(dashboardTemplate);
                context.SaveChanges();
                return dashboardTemplate;
            }
        }

        /// <summary>
        /// Overwrites a stored template and its entries, then reapplies the template to every
        /// location linked to it.
        /// </summary>
        public static DashboardTemplate UpdateDashboardTemplate(DashboardTemplate dashboardTemplate)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // Loading the stored template attaches it, so ApplyCurrentValues below can find it
                // by key.
                DashboardTemplate existingDashboardTemplate = context.DashboardTemplates.FirstOrDefault(d => d.DashboardTemplateId == dashboardTemplate.DashboardTemplateId);
                // Loading the stored entries attaches them too. Their IDs are then paired with the
                // incoming entries by position, in the order this query returns them.
                var templateGraphConfigurations = context.GraphConfigurationTemplates.Where(g => g.DashboardTemplate.DashboardTemplateId == dashboardTemplate.DashboardTemplateId).ToList();
                var graphConfigIdC = dashboardTemplate.GraphConfigurationTemplates.Count();
                // The linked location ids are read before the save, because
                // SetDashboardTemplateToLocations deletes those links before reapplying the
                // template.
                int[] locationIds = context.LocationDashboardTemplates.Where(ldt => ldt.DashboardTemplate.DashboardTemplateId == dashboardTemplate.DashboardTemplateId).Select(ldt => ldt.LocationID).ToArray();

                for (int i = 0; i < graphConfigIdC; i++)
                {
                    // Gives each incoming entry the key of the stored entry at the same position.
                    // If there are more incoming entries than stored ones, ElementAt throws.
                    dashboardTemplate.GraphConfigurationTemplates.ElementAt(i).Id = templateGraphConfigurations.ElementAt(i).Id;
                    context.ApplyCurrentValues<GraphConfigurationTemplate>(
                    "GraphConfigurationTemplates", dashboardTemplate.GraphConfigurationTemplates.ElementAt(i));
                }

                context.ApplyCurrentValues<DashboardTemplate>("DashboardTemplates", dashboardTemplate);

                context.SaveChanges();
                SetDashboardTemplateToLocations(locationIds, dashboardTemplate.DashboardTemplateId);
                return dashboardTemplate;

            }
        }

        public static List<DashboardTemplate> GetDashboardTemplates()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // Both collections are loaded eagerly because the context is disposed on return,
                // and lazy loading would then fail.
                var templates = context.DashboardTemplates.Include("GraphConfigurationTemplates").Include("LocationDashboardTemplates");

                return templates.ToList();
            }
        }

        public static DashboardTemplate DeleteDashboardTemplate(int id)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                // An unknown id makes dashboardTemplate null, and the next line throws
                // NullReferenceException.
                DashboardTemplate dashboardTemplate = context.DashboardTemplates.Include("GraphConfigurationTemplates").FirstOrDefault(template => template.DashboardTemplateId == id);
                var templateGraphConfigurations = dashboardTemplate.GraphConfigurationTemplates;
                // The count is captured first because deleting an entry takes it out of the
                // collection. First() then returns the next remaining entry on each pass.
                int graphConfigIdC = templateGraphConfigurations.Count;

                for (int i = 0; i < graphConfigIdC; i++)
                {
                    context.DeleteObject(templateGraphConfigurations.First());
                }

                context.DeleteObject(dashboardTemplate);
                context.SaveChanges();

                return dashboardTemplate;
            }
        }

        /// <summary>
        /// Maps template fields to configuration fields (Display to GraphType, Type to ObjectType).
        /// It reuses the existing configuration's ID so the result can be applied as an update; the
        /// ID is 0 when there is none.
        /// </summary>
        private static GraphConfiguration CreateGraphConfiguration(int? locationId, GraphConfigurationTemplate template, int row, int col, GraphConfiguration existingConfiguration = null)
        {
            return new GraphConfiguration
            {
                ID = existingConfiguration?.ID ?? 0,
                Title = template.Title,
                GraphType = template.Display,
                ObjectType = template.Type,
                States = template.States,
                Category1 = template.Category1,
                Category2 = template.Category2,
                Interval = template.Interval,
                Row = row,
                Col = col,
                ObjectId = locationId
            };
        }

        /// <summary>
        /// Keeps one template link per location, either creating it or repointing the existing one.
        /// Nothing is saved here; the caller's SaveChanges does that.
        /// </summary>
        private static void AddToLocationDashboardTemplate(WebEntities context, int locationId, int dashboardTemplateId)
        {
            LocationDashboardTemplate existingTemplate = context.LocationDashboardTemplates.FirstOrDefault(l => l.LocationID == locationId);
            DashboardTemplate dashboardTemplate = context.DashboardTemplates.FirstOrDefault(d => d.DashboardTemplateId == dashboardTemplateId);
            if (existingTemplate == null)
            {
                existingTemplate = new LocationDashboardTemplate();
                existingTemplate.LocationID = locationId;
                existingTemplate.DashboardTemplate = dashboardTemplate;
                context.AddToLocationDashboardTemplates(existingTemplate);
            }
            else
            {
                existingTemplate.DashboardTemplate = dashboardTemplate;
                context.ApplyCurrentValues("LocationDashboardTemplates", existingTemplate);
            }
        }

        /// <summary>
        /// Fills a location's grid from the template. Location type 1 uses the global
        /// configurations and a 3×3 grid; any other type uses the location's own configurations and
        /// one row of three.
        /// </summary>
        public static DashboardTemplate SetDashboardTemplateToLocation(int locationId, int dashboardTemplateId)
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                DashboardTemplate dashboardTemplate = context.DashboardTemplates.Include("GraphConfigurationTemplates").Include("LocationDashboardTemplates").FirstOrDefault(d => d.DashboardTemplateId == dashboardTemplateId);
                if (dashboardTemplate == null)
                {
                    throw new InvalidOperationException("DashboardTemplate not found");
                }

                Location currentLocation = LocationManager.Instance.GetLocation(locationId, false);
                // Existing configurations are paired with template entries by position in the
                // order this query returns them.
                var existingConfigurations = currentLocation.Type == 1 ? context.GraphConfigurations.Where(g => g.ObjectId == null).ToList() : context.GraphConfigurations.Where(g => g.ObjectId == locationId).ToList();
                var graphConfigurations = new List<GraphConfiguration>();

                var rowsC = currentLocation.Type == 1 ? 3 : 1;
                var colsC = 3;
                int graphTemplateIndex = 0;



                for (int row = 1; row <= rowsC; ++row)
                {
                    for (int col = 1; col <= colsC; ++col)
                    {
                        // This break leaves only the inner loop, but every later row also breaks
                        // at once. For example, four entries on a type-1 location fill (1,1),
                        // (1,2), (1,3) and (2,1).
                        if (graphTemplateIndex >= dashboardTemplate.GraphConfigurationTemplates.Count)
                            break;

                        var graphTemplate = dashboardTemplate.GraphConfigurationTemplates.ElementAtOrDefault(graphTemplateIndex);
                        GraphConfiguration graphConfiguration = currentLocation.Type == 1 ?
                            CreateGraphConfiguration(null, graphTemplate, row, col, existingConfigurations.ElementAtOrDefault(graphTemplateIndex)) :
                            CreateGraphConfiguration(locationId, graphTemplate, row, col, existingConfigurations.ElementAtOrDefault(graphTemplateIndex));

                        graphConfigurations.Add(graphConfiguration);
                        graphTemplateIndex++;

                    }
                }

                // The location link is saved by SaveChanges on the add path; on the update path it
                // is saved after the configurations are updated.
                AddToLocationDashboardTemplate(context, locationId, dashboardTemplateId);

                // With no stored configurations, new ones are added. Otherwise each one is updated
                // by position, and an entry without a stored counterpart carries ID 0, which
                // UpdateGraphConfiguration rejects.
                if (existingConfigurations.Count == 0)
                {
                    foreach (var graphConfiguration in graphConfigurations)
                    {
                        context.AddToGraphConfigurations(graphConfiguration);
                    }
                    context.SaveChanges();
                }
                else
                {
                    foreach (var graphConfiguration in graphConfigurations)
                    {
                        // Each update runs and saves through its own context, and passing false
                        // keeps the new template link.
                        UpdateGraphConfiguration(graphConfiguration, false);
                    }
                    context.SaveChanges();
                }
                return dashboardTemplate;
            }
        }


        /// <summary>
        /// Drops every location link to the template and saves, then applies the template to each
        /// given location. Linked locations left out of locationIds lose their link. The return
        /// value is the template loaded for the last location, or an empty DashboardTemplate when
        /// the array is empty.
        /// </summary>
        public static DashboardTemplate SetDashboardTemplateToLocations(int[] locationIds, int dashboardTemplateId)
        {
            var dashboardTemplate = new DashboardTemplate();
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                var allLocationDashboardTemplates = context.LocationDashboardTemplates.Where(ldt => ldt.DashboardTemplate.DashboardTemplateId == dashboardTemplateId).ToList();
                foreach (var locationDashboardTemplate in allLocationDashboardTemplates)
                {
                    context.DeleteObject(locationDashboardTemplate);
                }

                context.SaveChanges();
            }

            foreach (int locationId in locationIds)
            {
                dashboardTemplate = SetDashboardTemplateToLocation(locationId, dashboardTemplateId);
            }

            return dashboardTemplate;
        }
    }//class
}//namespace
