/*
 * Schedules, dispatches and maintains work orders for port connections and scanner ports, using
 * the WebEntities object context. A single shared instance starts a background thread. On each
 * pass that thread executes orders whose start or due time has passed and, in online mode, sends
 * at most one queued order of each kind to each scanner. Public methods open their own context to
 * read, change status (cancel, done, back to current, update) and delete, while the overloads that
 * take a context let callers join a larger unit of work. CreateWorkOrder and
 * ValidateScannerConnection pick a concrete order type from the two port types and their sides,
 * and the filtered queries keep their full result in the web session and return one page plus the
 * total.
 */
#region Namespaces




using System;
using System.Collections.Generic;
using System.Data;
using System.Data.EntityClient;
using System.Data.Objects;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using CommonServersLib;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.SiteLicenseService;
using ServerLogic.Utility;




#endregion

namespace ServerLogic
{
    /// <summary>
    /// Reached only through Instance, because the constructor is private. So there is one manager,
    /// and one run thread at a time unless ResumeWOThread starts a new one after the first has
    /// ended.
    /// </summary>
    public class WorkOrdersManager
    {
        /// <summary>
        /// Serializable result holding one page of orders and a count. Callers set Count:
        /// GetWorkOrders passes the number of all orders in the table, and the filtered queries
        /// pass the size of the whole filtered list, so Count can be larger than WorkOrders.Count.
        /// </summary>
        [DataContract]
        public class WorkOrdersData
        {
            [DataMember]
            public List<WorkOrder> WorkOrders { get; set; }

            [DataMember]
            public int Count { get; set; }

            public WorkOrdersData(List<WorkOrder> workOrders, int count)
            {
                WorkOrders = workOrders;
                Count = count;
            }
        }
        #region Instanse
        /// <summary>
        /// Configuration key whose value is parsed as an int and used as the page size by
        /// GetWorkOrders and both GetFilteredWorkOrders overloads. A missing or non-numeric value
        /// makes int.Parse throw.
        /// </summary>
        private const string WO_COUNT = "WorkOrdersCount";

        /// <summary>
        /// Largest number of ids sent to the delete stored procedure in one call; DeleteWorkOrders
        /// splits bigger lists into batches of this size.
        /// </summary>
        private const int DELETE_BULK = 5000;
        #endregion
        
        /// <summary>
        /// The thread running Run. InitWOThread replaces it with a new thread each time the loop is
        /// started again.
        /// </summary>
        private Thread m_workOrderThread;
        /// <summary>
        /// Created during static initialization, so the first use of the class builds the manager
        /// and starts the run thread.
        /// </summary>
        private static WorkOrdersManager m_Instanse = new WorkOrdersManager();
        
        /// <summary>
        /// Compiled once and reused by every pass of the run loop. A Prospective order becomes due when
        /// its start time passes, and a Current order becomes due when its due time passes.
        /// DateTime.Now is evaluated on each invocation, not once at compile time. Ordering by
        /// start date and then by id makes the execution order repeatable when two orders share a
        /// start time.
        /// </summary>
        private static readonly Func<WebEntities, IQueryable<WorkOrder>> m_queryGetWoToExecute = CompiledQuery.Compile((WebEntities context) => context.WorkOrders.Where(
            wo => 
                wo.Status == (int)WoStatus.Prospective && wo.StartDate <= DateTime.Now ||
                wo.Status == (int)WoStatus.Current && wo.DueDate <= DateTime.Now)
            .OrderBy(wo => wo.StartDate)
                .ThenBy(wo => wo.WoID));

        /// <summary>
        /// Selects every order that has a scanner and loads the scanner with it. Status is not
        /// filtered here; CheckCurrent groups the orders per scanner and keeps only the Current
        /// ones.
        /// </summary>
        private static readonly Func<WebEntities, IQueryable<WorkOrder>> m_queryGetCurrent = CompiledQuery.Compile((WebEntities context) => context.WorkOrders
            .Include("Scanner")
            .Where(wo => wo.Scanner != null));

        public static WorkOrdersManager Instance
        {
            get { return m_Instanse; }
        }

        /// <summary>
        /// Starting the thread in the constructor means the loop runs as soon as the singleton
        /// exists, with no separate start call.
        /// </summary>
        private WorkOrdersManager()
        {
            InitWOThread();
        }

        private void InitWOThread()
        {
            // A background thread does not keep the process alive at shutdown. The culture is
            // copied before Start so that every pass formats and parses with the server's culture.
            m_workOrderThread = new Thread(Run) { Name = "WOThread", IsBackground = true };
            // set the thread culture to the same as current culture
            ConfigurationManager.Instance.SetCulture(m_workOrderThread);
            m_workOrderThread.Start();
        }

        /// <summary>
        /// Resume WO Thread
        /// </summary>
        public void ResumeWOThread()
        {
            // A new thread is made only when the previous one has ended, for example after
            // StopWOThread. Calling this while the loop is running does nothing.
            if(!m_workOrderThread.IsAlive)
            {
                InitWOThread();
            }
        }

        public void StopWOThread()
        {
            // Abort raises ThreadAbortException inside Run. The catch there logs it, but the
            // runtime raises the exception again at the end of that catch block, so the endless
            // loop ends.
            if (m_workOrderThread.IsAlive)
            {
                m_workOrderThread.Abort();
            }
        }

        /// <summary>
        /// Endless polling loop. Each pass opens a fresh context, loads the due orders, executes
        /// each executable one and saves it, calls CheckCurrent in online mode, and then waits
        /// three seconds. An exception that escapes a pass is logged and the next pass starts.
        /// Because the wait is inside the try, a failed pass skips it and the next pass begins at
        /// once.
        /// </summary>
        private void Run()
        {
            while (true)
            {
                try
                {
                    // A new context for each pass, so entities from earlier passes are not reused
                    // and each pass reads current store data.
                    using (WebEntityWrapper db = new WebEntityWrapper())
                    {
                        WebEntities context = db.Context;

                            // Runs the compiled due-order query and materializes it, so the orders
                            // can be changed and saved one by one while the list is walked.
                            var woList = m_queryGetWoToExecute.Invoke(context).ToList();

                            foreach (var wo in woList)
                            {
                                // Orders that match the query but do not implement IExecutableWo
                                // are not acted on here.
                                if (wo is IExecutableWo)
                                {
                               
                                    // Adds a two-second margin to the start time. Example: an
                                    // order starts at T; a pass at T+1s skips it even if the query
                                    // already picked it, and a pass at T+2s or later executes it.
                                    if (wo.StartDate.AddSeconds(2) <= DateTime.Now)
                                    {
                                        // Loads the connection and its ports only when the
                                        // reference has a key but has not been loaded yet, so
                                        // Execute can use them. Orders with no connection key skip
                                        // this.
                                        if (wo.PortConnection == null && wo.PortConnectionReference.EntityKey != null)
                                        {
                                            wo.PortConnectionReference.Load();
                                            wo.PortConnection.LoadPorts();
                                        }
                                        // The same lazy load for the scanner port, for orders that
                                        // refer to one.
                                        if (wo.ScannerPort == null && wo.ScannerPortReference.EntityKey != null)
                                        {
                                            wo.ScannerPortReference.Load();
                                        }
                                        (wo as IExecutableWo).Execute(context);
                                        // Records an update change for the order after Execute has
                                        // changed it, so the save below stores both the order and
                                        // its change record.
                                        wo.SetChanges(context, ChangeStatus.Update);

                                        try
                                        {
                                            // Saving once per order means a failure on one order
                                            // does not undo the orders already executed in this
                                            // pass.
                                            context.SaveChanges(System.Data.Objects.SaveOptions.AcceptAllChangesAfterSave);
                                        }
                                        catch (Exception ex)
                                        {
                                            LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                                            // After a failed save, the due orders and the pending
                                            // change records are refreshed while keeping their
                                            // local values, and the save is tried again. This
                                            // second save is outside the inner try, so if it also
                                            // fails the pass ends in the outer catch.
                                            context.Refresh(RefreshMode.ClientWins, woList);
                                            context.Refresh(RefreshMode.ClientWins, context.Changes);
                                            context.SaveChanges();

                                        }
                                    }
                                }
                            }
                            // Orders are sent to scanners only when the server is in online mode.
                            if (LicensingManager.Instance.IsServerOnlineMode()) { 
                                CheckCurrent();
                            }
                            
                            // Pause between passes. An order therefore runs up to about three
                            // seconds after its two-second margin has passed.
                            Thread.Sleep(3000);
                    }


                }
                catch (Exception ex)
                {
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                }
            }
        }

        /// <summary>
        /// Each scanner gets at most one new executable order per call, plus at most one
        /// scanner-port order. An order is only sent when none of that scanner's orders of the same
        /// kind is still in the scanner. This keeps each scanner to a single outstanding order
        /// of each kind.
        /// </summary>
        public void CheckCurrent()
        {
            // CheckCurrent works in its own context, apart from the context of the run pass that
            // calls it.
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                var woList = m_queryGetCurrent.Invoke(context).ToList();
                
                if (woList.Count > 0)
                {
                    // Ids of the scanners that own at least one order. Distinct makes each id
                    // appear once.
                    int[] scannerIds = woList.Select(wo => wo.Scanner.EquipID).Distinct().ToArray();

                    // Maps each scanner id to that scanner's orders, so each scanner's state can
                    // be judged on its own.
                    Dictionary<int, List<WorkOrder>> wolistByScannerIdDictionary = new Dictionary<int, List<WorkOrder>>();

                    foreach (var scannerId in scannerIds)
                    {
                        if ( !wolistByScannerIdDictionary.Keys.Contains(scannerId) )
                        {
                            wolistByScannerIdDictionary.Add(scannerId, woList.Where(wo => wo.Scanner.EquipID == scannerId).ToList());
                        }
                    }

                    try
                    {
                        // Scanners are handled one after another. An exception stops the loop, so
                        // the remaining scanners wait until the next call.
                        foreach (int scannerId in wolistByScannerIdDictionary.Keys)
                        {
                            List<WorkOrder> woListScanner =
                                wolistByScannerIdDictionary[scannerId].OrderBy(wo => wo.StartDate).ThenBy(wo => wo.WoID).ToList()
                                .ToList();

                            // If any executable order for this scanner is still in the scanner,
                            // nothing new is sent. The earliest Current order that CanExecute is
                            // chosen, ordered by start date and then by id.
                            if (woListScanner.Where(wo => ((wo is IExecutableWo) && wo.StatusInScanner == (int)WoInScanner.InScanner)).Count() == 0)
                            {

                                // Only Current orders can be sent; Prospective, PastDue, Done and
                                // Cancelled ones are dropped here.
                                woListScanner = woListScanner.Where(wo => wo.Status == (int)WoStatus.Current).ToList();

                                var wo2Scanner = woListScanner
                                .OrderBy(wo => wo.StartDate)
                                .ThenBy(wo => wo.WoID).FirstOrDefault(wo => (wo is IExecutableWo) && (wo as IExecutableWo).CanExecute()) as IExecutableWo;

                                // Null when no Current executable order for this scanner reports
                                // CanExecute, and then nothing is sent.
                                if (wo2Scanner != null)
                                {
                                    // send Wo to scanner
                                    wo2Scanner.AddToScanner();
                                    // Saved at once, so each order sent is stored on its own save.
                                    context.SaveChanges();
                                }
                            }


                            // Scanner-port orders follow their own in-scanner rule, separate from
                            // the executable-order check above.
                            var scannerPortWOList = wolistByScannerIdDictionary[scannerId].OfType<ScannerPortPanelWorkOrder>().ToList();
                            
                            if (scannerPortWOList.Where(wo => wo.StatusInScanner == (int)WoInScanner.InScanner).Count() == 0)
                            {
                                scannerPortWOList = scannerPortWOList.Where(wo => wo.Status == (int)WoStatus.Current).ToList();
                                // The earliest Current scanner-port order by start date, then by
                                // id, is sent. Unlike the executable path, no CanExecute check is
                                // made.
                                var scannerPortWO2Scanner = scannerPortWOList
                                    .OrderBy(wo => wo.StartDate)
                                    .ThenBy(wo => wo.WoID).FirstOrDefault();

                                if (scannerPortWO2Scanner != null)
                                {
                                    scannerPortWO2Scanner.AddToScanner();
                                    context.SaveChanges();
                                }
                            }
                        }

                        
                
                    }
                    catch (Exception ex)
                    {
                        LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                        // On failure the local values are kept and the save is tried again before
                        // CheckCurrent returns.
                        context.Refresh(RefreshMode.ClientWins, wolistByScannerIdDictionary);
                        context.SaveChanges();

                    }
                    
                }
            }
        }


        /// <summary>
        /// Passes a port event to the FindToComplete of every order type that can involve this kind
        /// of port, so matching orders can be completed. Panel ports go to four order types and
        /// outlet ports go to one.
        /// </summary>
        public void FindWorkOrdersToComplete(Port port, bool isConnect, OutletStatus? status, bool discoveryTrigger)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                if (port is BasePanelPort)
                {
                    WorkOrderBB_PanelOutlet.FindToComplete(port as BasePanelPort, isConnect, status, discoveryTrigger);
                    WorkOrderBB_PanelPanel.FindToComplete(port as BasePanelPort, isConnect, status, discoveryTrigger);
                    WorkOrderFB_EndDevicePanel.FindToComplete(port as BasePanelPort, isConnect, status, discoveryTrigger);
                    // This call receives the port as a plain Port, while the three calls above
                    // receive it as a BasePanelPort.
                    WorkOrderFF_EndDevicePanel.FindToComplete(port, isConnect, status, discoveryTrigger);
                }
                else if (port is OutletPort)
                {
                    WorkOrderFF_OutletDevice.FindToComplete(port as OutletPort, isConnect, status, discoveryTrigger);
                }

                if (port is SmartPanelPort) {
                    // For smart panel ports, the offline completion check runs only when the
                    // server is not in online mode.
                    if (!LicensingManager.Instance.IsServerOnlineMode())
                    {
                        WorkOrderFF_SmartPatchCord.OfflineFindToComplete(port as SmartPanelPort, true);
                    }
                }
            }
        }
        /// <summary>
        /// Pages through orders from the newest id down. Example with page size 50: startId 0
        /// returns the 50 highest ids, and passing the lowest id of that page as startId returns
        /// the next 50 older ones.
        /// </summary>
        public WorkOrdersData GetWorkOrders(int startId, int count)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                // Loads every connection with both its ports, and every scanner port, into this
                // context. Relationship fix-up then fills these navigation properties on the
                // returned orders without more queries.
                context.PortConnections.Include("Port1").Include("Port2").ToList();
                context.ScannerPorts.ToList();
                List<WorkOrder> woData = new List<WorkOrder>();

                if (startId == 0)
                {
                    woData = context.WorkOrders.Include("Scanner").OrderByDescending(a
                                        => a.WoID).Take(int.Parse(ConfigWrapper.Instance.Read(WO_COUNT))).ToList();
                }
                else
                {
                    woData = context.WorkOrders.Include("Scanner").Where(a => a.WoID < startId).OrderByDescending(a
                                        => a.WoID).Take(int.Parse(ConfigWrapper.Instance.Read(WO_COUNT))).ToList();
                }
                // Total number of orders in the table, read in a separate context. startId does
                // not change it.
                var Count = GetWorkOrdersNum();

                WorkOrdersData workOrdersData = new WorkOrdersData(woData, Count);
                return workOrdersData;


            }
        }

        /// <summary>
        /// Returns null when no order has this id. The includes load the scanner with its license,
        /// the connection, the scanner port and both users in one query.
        /// </summary>
        public WorkOrder GetWorkOrder(int id)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                WorkOrder wo = context.WorkOrders.Include("Scanner.ScannerLicense").Include("PortConnection").Include("ScannerPort").Include("CreatedUser").Include("AssignedUser")
                    .FirstOrDefault(w => w.WoID == id);

                if (wo != null)
                {
                    if (wo.PortConnection != null)
                    {
                        // Loads the connection's two ports and each port's parent, so callers get
                        // the whole path without another round trip.
                        wo.PortConnection.LoadPorts();


                        wo.PortConnection.Port1.LoadParent();
                        wo.PortConnection.Port2.LoadParent();


                    }
                    if (wo.ScannerPort != null)
                    {
                        wo.ScannerPort.ScannerReference.CreateSourceQuery().Include("ScannerLicense");
                    }
                }

                return wo;
            }
        }
        /// <summary>
        /// Cancels the order in its own context and returns it after the save, or returns null for
        /// an unknown id.
        /// </summary>
        public WorkOrder Cancel(int id)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                // The order is loaded into this context so that the changes MakeCancel makes are
                // tracked and stored by the save below.
                WorkOrder wo = WorkOrder.GetWorkOrder(id, context);
                if (wo != null)
                {
                    wo.MakeCancel(context, true);
                    context.SaveChanges();

                }

                return wo;
            }
        }

        /// <summary>
        /// Looks up the port without its references, takes the first active order returned for the
        /// given side, and cancels it through Cancel in a new context. Returns null when the port
        /// or an active order is missing.
        /// </summary>
        public WorkOrder CancelByPort(int portId, Port.Side side)
        {
            var port = Port.GetPortNoRef(portId);

            if (port == null)
                return null;
            var wo = port.GetActiveWorkOrders(side).FirstOrDefault();
            if (wo == null)
                return null;
            return Cancel(wo.WoID);
        }
        /// <summary>
        /// Deletes one order together with its alarms. An unknown id returns quietly, and an order
        /// in Current status throws instead of being deleted.
        /// </summary>
        public void DeleteWo(int woId)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                var delt = context.WorkOrders.Include("Alarms").Include("PortConnection").FirstOrDefault(wo => wo.WoID == woId);
                if (delt == null)
                {
                    // no need to do anything  
                    return;
                }
                if (delt.Status == (int)WoStatus.Current)
                {
                    throw new InvalidOperationException(TranslationManager.GetException("WO_CannotDeleteCurrent"));
                }
                // Orders without a connection, such as scanner-port orders, have no ports to load.
                if (delt.PortConnection != null)
                    delt.PortConnection.LoadPorts();

                // The alarms are copied to a list first, so deleting them does not change the
                // collection the loop is walking.
                var alarms = delt.Alarms.ToList();
                for (int i = 0; i < alarms.Count(); i++)
                {
                    ChangeMonitor.Instance.SetChange(context, alarms[i], ChangeStatus.Delete);
                    context.DeleteObject(alarms[i]);
                }
                // The alarms and their change records are saved away first, so the order has no
                // alarms left when it is deleted.
                context.SaveChanges();
                 
                // The delete change is recorded while the order is still attached and readable,
                // before DeleteObject marks it deleted.
                delt.SetChanges(context, ChangeStatus.Delete);
                context.DeleteObject(delt);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Loads all the listed orders with their connections in one query. Ids with no matching
        /// order are ignored.
        /// </summary>
        public static void DeleteWorkOrders(List<int> ids)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                var workOrders = new List<WorkOrder>();

                workOrders = context.WorkOrders.Include("PortConnection").Where(wo => ids.Contains(wo.WoID)).ToList();

                DeleteWorkOrders(workOrders, context);
                
            }
        }

        /// <summary>
        /// Deletes a set of orders in two stages. First, each active order of the four listed types
        /// is cancelled through the entity model and saved. Then all the ids are removed by a
        /// stored procedure. An empty list returns before any database work.
        /// </summary>
        public static void DeleteWorkOrders(List<WorkOrder> workOrders, WebEntities context)
        {
            if (workOrders.Count == 0)
            {
                return;
            }
            {
                var ids = new List<WoId>();

                foreach (var wo in workOrders)
                {
                    // The ids list also removes duplicates, so an order that appears twice in the
                    // input is cancelled and deleted once. The check scans the list, so its cost
                    // grows with the square of the input size.
                    if (ids.FirstOrDefault(id => id.Id == wo.WoID) == null)
                    {
                        // Orders already Cancelled or Done, and orders of other types, skip
                        // MakeCancel and are only deleted.
                        if (wo.Status != (int)WoStatus.Cancelled && wo.Status != (int)WoStatus.Done)
                        {
                            if (wo is WorkOrderFF_SmartPatchCord || wo is WorkOrderFF_PanelPanel || wo is WorkOrderFF_EndDevicePanel || wo is ScannerPortPanelWorkOrder)
                            {
                                wo.MakeCancel(context, false);
                            }
                        }


                        ids.Add(new WoId(wo.WoID));

                        // Saves after each distinct order, so each cancellation is stored before
                        // the next order is handled.
                        context.SaveChanges();
                    }


                }



                using (SqlConnection conn = new SqlConnection(ConfigurationManager.Instance.ConnectionString))
                {
                    conn.Open();

                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "WorkOrdersDeleteByIDList";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    // Table-valued parameter. The DataTable below has one int column Id, which
                    // holds the ids of one batch.
                    SqlParameter param1 = new SqlParameter("@IDs", System.Data.SqlDbType.Structured);

                    DataTable dt = new DataTable("DataType"/*sql type name*/);
                    dt.Columns.Add("Id", typeof(int));

                    try
                    {
                        // Sends the ids in batches of DELETE_BULK. Example with 12000 ids: the
                        // first call takes 5000 and leaves 7000, the second takes 5000 and leaves
                        // 2000, and the third takes those 2000 and then breaks, since 2000 is not
                        // more than 5000.
                        while (ids.Count > 0)
                        {

                        
                        // The parameter is cleared and added again, and the table is refilled from
                        // scratch, so each call carries only the current batch.
                        cmd.Parameters.Clear();
                            dt.Rows.Clear();

                            foreach (var id in ids.Take(DELETE_BULK))
                            {
                                dt.Rows.Add(id.Id);
                            }

                            param1.Value = dt;
                            cmd.Parameters.Add(param1);
                            cmd.ExecuteNonQuery();
                            
                            if (ids.Count > DELETE_BULK) {
                                // Removing the batch just sent from the front of the list makes
                                // Take return the next batch on the following pass.
                                ids.RemoveRange(0, DELETE_BULK);
                            }
                            else {
                                break;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed batch is logged and not thrown again. Batches already sent stay
                        // deleted, and the rest are not tried.
                        LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                    }
                    finally
                    {
                        conn.Close();
                        // The cached channels are updated in finally, so this happens whether or
                        // not a batch failed.
                        ChannelManager.Instance.UpdateCachedChannels(null);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes every order of one scanner through a stored procedure imported into the context,
        /// then updates the cached channels.
        /// </summary>
        public void DeleteAll(int scannerEquipId)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                context.WorkOrdersDeleteByScannerID(scannerEquipId);
                ChannelManager.Instance.UpdateCachedChannels(null);
            }
        }

        public void DeleteWorkOrdersByLocation(int locationId, WebEntities context)
        {
                // Finds the orders whose connection has either port at the location and deletes
                // them in the caller's context.
                var wolist = Instance.GetWorkOrdersByLocation(locationId, context).ToList();
                DeleteWorkOrders(wolist, context);
                // After the stored procedure has deleted the rows, each order is refreshed from
                // the store, so values in the caller's context do not win over the store's.
                wolist.ForEach(wo => context.Refresh(RefreshMode.StoreWins, wo));

        }

        /// <summary>
        /// Marks the order done in its own context and returns it, or returns null for an unknown
        /// id.
        /// </summary>
        public WorkOrder MakeDone(int id)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                WorkOrder wo = WorkOrder.GetWorkOrder(id, context);
                if (wo != null)
                {
                    wo.MakeDone(context, false);
                    context.SaveChanges();

                }

                return wo;
            }
        }

        /// <summary>
        /// Like CancelByPort: takes the first active order returned for the side and marks it done
        /// through MakeDone. Returns null when the port or an order is missing.
        /// </summary>
        public WorkOrder MakeDoneByPort(int portId, Port.Side side)
        {
            var port = Port.GetPortNoRef(portId);

            if (port == null)
                return null;
            var wo = port.GetActiveWorkOrders(side).FirstOrDefault();
            if (wo == null)
                return null;
            return MakeDone(wo.WoID);
        }
        /// <summary>
        /// Brings a PastDue order back to Current with a fresh window. Example: called at time T,
        /// it sets the start to T and the due time to T plus one hour.
        /// </summary>
        public WorkOrder BackToCurrent(int id)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                WorkOrder wo = WorkOrder.GetWorkOrder(id, context);
                if (wo != null)
                {
                    // Orders in any other status, or orders that CanBeUpdated rejects, are
                    // returned unchanged without a save.
                    if (wo.CanBeUpdated(context) && wo.Status == (int)WoStatus.PastDue)
                    {
                        wo.DueDate = DateTime.Now.AddHours(1);
                        wo.StartDate = DateTime.Now;
                        wo.SetStatus(WoStatus.Current);
                        wo.SetChanges(context, ChangeStatus.Update);
                        context.SaveChanges();
                       
                    }

                }


                return wo;
            }
        }

        /// <summary>
        /// Creates a scanner-port order. It is saved once so that the order is stored before
        /// SetChanges records its insert, and then saved again to store that change record.
        /// </summary>
        public WorkOrder AddScannerPortPanelWorkOrder(int scannerPortID, bool isConnect, int createdUser, int assignedUser, string details)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                ScannerPortPanelWorkOrder wo;
                wo = new ScannerPortPanelWorkOrder(scannerPortID, isConnect, createdUser, assignedUser, details, context);
                context.AddToWorkOrders(wo);
                context.SaveChanges();
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();

                return wo;
            }
        }

        /// <summary>
        /// Applies the edited fields, then moves the order to the requested status.
        /// </summary>
        public WorkOrder Update(int workOrderId,
            int? assignedUserId,
            DateTime started,
            DateTime? due,
            DateTime? completion,
            string details,
            int status)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                WorkOrder wo = WorkOrder.GetWorkOrder(workOrderId, context);
                if (wo == null)
                {
                    // Throws when no order has this id, so nothing is changed.
                    throw new ArgumentNullException("null reference", "Work order");
                }

                User assignedUser = null;

                // A null assignedUserId clears the assignment. An id with no matching user clears
                // it too, because FirstOrDefault returns null.
                if (assignedUserId != null)
                {
                    assignedUser = context.Users.FirstOrDefault(u => u.UserID == assignedUserId);
                }
                wo.AssignedUser = assignedUser;
                wo.StartDate = started;
                wo.DueDate = due;
                wo.Details = details;
                // A Current order moved to a future start goes back to Prospective, so the run loop
                // starts it again when that time comes.
                if (wo.Status == (int)WoStatus.Current && wo.StartDate > DateTime.Now)
                {
                    wo.Status = (int)WoStatus.Prospective;
                }
                // A PastDue order whose new due time is in the future is brought back to Current
                // through BackToCurrent.
                if (wo.Status == (int)WoStatus.PastDue)
                {
                    if (wo.DueDate > DateTime.Now)
                    {
                        BackToCurrent(workOrderId);
                    }
                }
                // Done, Current and Cancelled each call the matching method, which loads the order
                // into its own context and saves there. Any other status value does nothing here.
                // This context then saves its own copy of the order with the edits made above.
                switch ((WoStatus)status)
                {
                    case WoStatus.Done:
                        // The completion date is set only when the requested status is Done.
                        wo.CompletionDate = completion;
                        MakeDone(workOrderId);
                        break;
                    case WoStatus.Current:
                        BackToCurrent(workOrderId);
                        break;
                    case WoStatus.Cancelled:
                        Cancel(workOrderId);
                        break;
                }
                context.SaveChanges();
                wo.SetChanges(context, ChangeStatus.Update);
                context.SaveChanges();
                
                return wo;
            }
        }

        /// <summary>
        /// Counts all orders of every status in a fresh context.
        /// </summary>
        public int GetWorkOrdersNum()
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                int count = context.WorkOrders.Count();
                return count;

            }
        }
        /// <summary>
        /// Finds orders touching the equipment in two ways: a connection with either port on it, or
        /// a scanner port whose panel has this equipment id. Orders of any status are returned.
        /// </summary>
        public List<WorkOrder> GetWorkOrdersByRackEquipment(int equipId, WebEntities context)
        {
            DateTime now = DateTime.Now;

            var wos = context.WorkOrders.Include("PortConnection").Include("ScannerPort").Where(
                wo => 
                    (
                        wo.PortConnection != null && (
                            wo.PortConnection.Port1.RackEquipment.EquipID == equipId || 
                            wo.PortConnection.Port2.RackEquipment.EquipID == equipId )

                    ) 
                    || 
                    (
                         wo.ScannerPort != null && 
                                   wo.ScannerPort.BasePanel != null &&
                                   wo.ScannerPort.BasePanel.EquipID  == equipId

                    ));

           
            return wos.ToList();
        }

        /// <summary>
        /// Orders whose connection has either port at the location, of any status.
        /// </summary>
        public List<WorkOrder> GetWorkOrdersByLocation(int locationId, WebEntities context)
        {
            return context.WorkOrders.Include("PortConnection").Where(
                wo => wo.PortConnection.Port1.Location.LocationID == locationId ||
                    wo.PortConnection.Port2.Location.LocationID == locationId).ToList();
        }

        public List<WorkOrder> GetScannerPortWorkOrders(int scannerPortId, WebEntities context)
        {
            // Loads all scanner ports into the context first, then returns the orders of any
            // status on the given scanner port.
            context.ScannerPorts.ToList();
            return context.WorkOrders.Where(
                wo => wo.ScannerPort.ScannerPortID == scannerPortId).ToList();
        }

        public List<WorkOrder> GetPortWorkOrders(int portId, WebEntities context)
        {
            DateTime now = DateTime.Now;
            // Orders of any status whose connection uses the port on either end.
            return context.WorkOrders.Include("PortConnection").Where(
                wo => wo.PortConnection.Port1.PortId == portId || wo.PortConnection.Port2.PortId == portId ).ToList();
        }
        /// <summary>
        /// Throws when the equipment is null. Otherwise it deletes every order touching the
        /// equipment, refreshes each one from the store, and returns the list it deleted.
        /// </summary>
        public List<WorkOrder> DeleteWorkOrdersByRackEquipment(RackEquipment equip, WebEntities context)
        {
            if (equip == null)
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("RackEquip_NotExists"), string.Empty));
            }

            var wos = Instance.GetWorkOrdersByRackEquipment(equip.EquipID, context);

            DeleteWorkOrders(wos, context);
             
            foreach (var wo in wos)
            {
                context.Refresh(RefreshMode.StoreWins, wo);
            }
            return wos;
        }

        /// <summary>
        /// Tells whether the port can reach a scanner. Offline mode always answers true. A panel
        /// port first tests its directly attached scanner, and when that fails, or for any other
        /// port type, the scanner connected through the port's channel is tested.
        /// </summary>
        public static bool ValidateScannerConnection(Port source)
        {
            Scanner sc = null;

            if (!LicensingManager.Instance.IsServerOnlineMode())
            {
                return true;
            }

            bool res = false;
            if (source is BasePanelPort)
            {
                
                res = (source as BasePanelPort).GetOrTestAttachedScanner(ref sc, false);
                
            }
            if (!res) 
            {
                res = source.GetOrTestConnectedScannerFromChannel(ref sc, false);
            }
            return res;
        }

        /// <summary>
        /// Sends the pair to the validator of the order type it would form. Only the first matching
        /// branch runs, and a pair that matches no branch is not checked. The method returns
        /// nothing; any outcome comes from the validator that is called.
        /// </summary>
        public static void ValidateScannerConnection(Port source, Port.Side sourcePortSide, Port target, Port.Side targetPortSide)
        {
            Scanner sc = null;


            // Any panel pair whose source is on the back side goes here, whatever the target side
            // is.
            if (source is BasePanelPort && target is BasePanelPort && sourcePortSide == Port.Side.Back)
            {
                WorkOrderBB_PanelPanel.ValidateScannerConnection(source as BasePanelPort, target as BasePanelPort, ref sc, false);
            }
            else if (source is BasePanelPort && target is OutletPort)
            {
                WorkOrderBB_PanelOutlet.ValidateScannerConnection(source as BasePanelPort, target as OutletPort, ref sc, false);
            }
            else if (target is BasePanelPort && source is OutletPort)
            {
                WorkOrderBB_PanelOutlet.ValidateScannerConnection(target as BasePanelPort, source as OutletPort, ref sc, false);
            }

            else if (source is RackEndDevicePort && target is BasePanelPort && targetPortSide == Port.Side.Front)
            {
                WorkOrderFF_EndDevicePanel.ValidateScannerConnection(target as BasePanelPort, source as RackEndDevicePort, ref sc, false);
            }

            else if (target is RackEndDevicePort && source is BasePanelPort && sourcePortSide == Port.Side.Front)
            {
                WorkOrderFF_EndDevicePanel.ValidateScannerConnection(source as BasePanelPort, target as RackEndDevicePort, ref sc, false);
            }

            else if (source is OutletPort && target is DevicePort)
            {
                WorkOrderFF_OutletDevice.ValidateScannerConnection(source as OutletPort, target as DevicePort, ref sc, false);
            }
            else if (target is OutletPort && source is DevicePort)
            {
                WorkOrderFF_OutletDevice.ValidateScannerConnection(target as OutletPort, source as DevicePort, ref sc, false);
            }
            else if (source is RackEndDevicePort && target is BasePanelPort && targetPortSide == Port.Side.Back)
            {
                WorkOrderFB_EndDevicePanel.ValidateScannerConnection(target as BasePanelPort, source as RackEndDevicePort, ref sc, false);
            }
            else if (target is RackEndDevicePort && source is BasePanelPort && sourcePortSide == Port.Side.Back)
            {
                WorkOrderFB_EndDevicePanel.ValidateScannerConnection(source as BasePanelPort, target as RackEndDevicePort, ref sc, false);
            }

            else if (source is BasePanelPort && target is BasePanelPort && targetPortSide == Port.Side.Front)
            {
                WorkOrderFF_PanelPanel.ValidateScannerConnection(target as BasePanelPort, source as BasePanelPort, ref sc, false);
            }
        }

        /// <summary>
        /// Creates the order type that fits the two port types and sides, testing them in a fixed
        /// order. The first match creates the order and returns, and a combination that matches
        /// nothing throws WO_IncorrectType.
        /// </summary>
        public static void CreateWorkOrder(Port source, Port.Side sourcePortSide, Port target, Port.Side targetPortSide, int createdUserId, int assignedUserId,
            string details, bool isAttach, DateTime start, DateTime end, bool isSystemWo = false, bool isPreloaded = false)
        {
            if (source is BasePanelPort && target is BasePanelPort && sourcePortSide == Port.Side.Back && targetPortSide == Port.Side.Back)
            {
                CreateWorkOrderBB_PanelPanel(source, target, createdUserId, assignedUserId, details, isAttach, isPreloaded);
                return;
            }
            // && binds tighter than ||, so this reads as panel source with outlet target, or
            // outlet source with panel target, in either order.
            if (source is BasePanelPort && target is OutletPort || target is BasePanelPort && source is OutletPort)
            {
                if (sourcePortSide == Port.Side.Back && targetPortSide == Port.Side.Back)
                {
                    CreateWorkOrderBB_PanelOutlet(source, target, createdUserId, assignedUserId, details, isAttach, isPreloaded);
                    return;
                }
            }

            if (source is RackEndDevicePort && target is BasePanelPort || target is RackEndDevicePort && source is BasePanelPort)
            {
                if (sourcePortSide == Port.Side.Front && targetPortSide == Port.Side.Front)
                {
                    CreateWorkOrderFF_PanelEndDevice(source, target, start, end, createdUserId, assignedUserId, details, isAttach, isPreloaded);
                    return;
                }
            }

            if (source is RackEndDevicePort && target is BasePanelPort || target is RackEndDevicePort && source is BasePanelPort)
            {
                // One side front and the other back, in either direction.
                if (sourcePortSide != targetPortSide)
                {
                    CreateWorkOrderFB_EndDevicePanel(source, target, start, end, createdUserId, assignedUserId, details, isAttach, isPreloaded);
                    return;
                }
            }

            if (source is OutletPort && target is DevicePort || target is OutletPort && source is DevicePort)
            {
                if (sourcePortSide == Port.Side.Front && targetPortSide == Port.Side.Front)
                {
                    CreateWorkOrderFF_OutletDevice(source, target, start, end, createdUserId, assignedUserId, details, isAttach, isPreloaded);
                    return;
                }
            }

            // G2 pairs are tested before plain panel pairs, so a front-to-front G2 pair never
            // reaches the panel-panel branch below.
            if (source is G2Port && target is G2Port && sourcePortSide == Port.Side.Front && targetPortSide == Port.Side.Front)
            {
                CreateWorkOrderFF_SmartPatchCord(source, target, start, end, createdUserId, assignedUserId, details, isAttach, isSystemWo, isPreloaded);
                return;
            }

            if (source is BasePanelPort && target is BasePanelPort && sourcePortSide == Port.Side.Front && targetPortSide == Port.Side.Front)
            {
                CreateWorkOrderFF_PanelPanel(source, target, start, end, createdUserId, assignedUserId, details, isAttach, isSystemWo, isPreloaded);
                return;
            }

            throw new InvalidOperationException(TranslationManager.GetException("WO_IncorrectType"));
            
        }

        #region Create_WO_SmartPatchCord

        /// <summary>
        /// Assigns roles by panel type: the port on a PP panel becomes the source and the port on a
        /// CC panel becomes the target. Example: a source on a CC panel with a target on a PP panel
        /// is swapped. If the port types don't fit these roles, the method returns without creating
        /// anything.
        /// </summary>
        private static void CreateWorkOrderFF_SmartPatchCord(Port sourcePort, Port targetPort, DateTime start, DateTime end, int createdUserId, int assignedUserId, string details, bool isAttach, bool isSystemWo = false, bool isPreloaded = false)
        {
            SmartPanelPort sourceSmartPort = null;
            SmartPanelPort targetSmartPort = null;

            if (!(sourcePort is G2Port) || !(targetPort is G2Port))
            {
                throw new InvalidCastException();
            }
            if ((sourcePort as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.PP)
            {
                sourceSmartPort = sourcePort as SmartPanelPort;
                if ((targetPort as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.CC)
                {
                    targetSmartPort = targetPort as SmartPanelPort;
                }
            }
            else
            {
                targetSmartPort = sourcePort as SmartPanelPort;
                if ((targetPort as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.PP)
                {
                    sourceSmartPort = targetPort as SmartPanelPort;
                }
            }

            // Two PP ports, or two ports on neither type, leave a role empty. The method then
            // returns quietly without creating an order.
            if (sourceSmartPort == null || targetSmartPort == null)
            {
                return;
            }
            
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
            
                // On this path the order is always marked as not coming from the portal.
                bool isFromPortal = false;

                var wo = new WorkOrderFF_SmartPatchCord(new PatchCordWoValue(sourceSmartPort.PortId, targetSmartPort.PortId, isAttach, isFromPortal, start, end, createdUserId, assignedUserId, details), context);
                context.AddToWorkOrders(wo);
                // The completion check runs on the new order before it is first saved, so what it
                // sets is stored with the insert.
                wo.CheckToComplete(null, context, true);
                try
                {
                    context.SaveChanges();
                    
                }
                catch (Exception )
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }
                // The insert change is recorded only after the first save attempt, and then saved
                // on its own.
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }
        #endregion





        /// <summary>
        /// Same PP/CC role assignment as the smart patch cord path, but for non-smart panel ports;
        /// smart panel ports are rejected with InvalidCastException.
        /// </summary>
        private static void CreateWorkOrderFF_PanelPanel(Port sourcePort, Port targetPort, DateTime start, DateTime end, int createdUserId, int assignedUserId, string details, bool isAttach, bool isSystemWo = false, bool isPreloaded = false)
        {
            BasePanelPort sourcePanelPort = null;
            BasePanelPort targetPanelPort = null;

            if (!(sourcePort is BasePanelPort) || !(targetPort is BasePanelPort) || sourcePort is SmartPanelPort || targetPort is SmartPanelPort)
            {
                throw new InvalidCastException();
            }
            if ((sourcePort as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.PP)
            {
                sourcePanelPort = sourcePort as BasePanelPort;
                if ((targetPort as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.CC)
                {
                    targetPanelPort = targetPort as BasePanelPort;
                }
            }
            else
            {
                targetPanelPort = sourcePort as BasePanelPort;
                if ((targetPort as BasePanelPort).GetPanel().PanelType == (int)ScannerPortType.PP)
                {
                    sourcePanelPort = targetPort as BasePanelPort;
                }
            }

            if (sourcePanelPort == null || targetPanelPort == null)
            {
                return;
            }
            
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
            
                WorkOrderFF_PanelPanel wo =
                    new WorkOrderFF_PanelPanel(sourcePanelPort, targetPanelPort, isAttach, start, end, createdUserId, assignedUserId, details, context, isSystemWo, isPreloaded);
                context.AddToWorkOrders(wo);
                wo.CheckToComplete(null, context, true);
                try
                {
                    context.SaveChanges();
                    
                }
                catch (Exception )
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Back-to-back panel pairs have no role check: source and target are used as given.
        /// </summary>
        private static void CreateWorkOrderBB_PanelPanel(Port sourcePort, Port targetPort, int createdUserId, int assignedUserId, string details, bool isAttach, bool isPreloaded = false)
        {
            if (!(sourcePort is BasePanelPort) || !(targetPort is BasePanelPort))
            {
                throw new InvalidCastException();
            }
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                WorkOrderBB_PanelPanel wo =
                    new WorkOrderBB_PanelPanel(sourcePort as BasePanelPort, targetPort as BasePanelPort, isAttach, createdUserId, assignedUserId, details, context, isPreloaded);
                context.AddToWorkOrders(wo);
                wo.CheckToComplete(null, context, true);
                
                try
                {
                    context.SaveChanges();
                    
                }
                catch (Exception )
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }

        private static void CreateWorkOrderBB_PanelOutlet(Port sourcePort, Port targetPort, int createdUserId, int assignedUserId, string details, bool isAttach, bool isPreloaded = false)
        {
            BasePanelPort panelPort = null;
            OutletPort outletPort = null;

            // Panel and outlet are accepted in either order and normalized, so the order always
            // gets the panel first.
            if (sourcePort is BasePanelPort && targetPort is OutletPort)
            {
                panelPort = sourcePort as BasePanelPort;
                outletPort = targetPort as OutletPort;
            }
            else if (targetPort is BasePanelPort && sourcePort is OutletPort)
            {
                panelPort = targetPort as BasePanelPort;
                outletPort = sourcePort as OutletPort;
            }
            if (panelPort == null || outletPort == null)
            {
                throw new InvalidCastException();
            }
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                WorkOrderBB_PanelOutlet wo =
                    new WorkOrderBB_PanelOutlet(panelPort, outletPort, isAttach, createdUserId, assignedUserId, details, context, isPreloaded);

                context.AddToWorkOrders(wo);
                wo.CheckToComplete(null, context, true);
                try
                {
                    context.SaveChanges();
                    
                }
                catch (Exception )
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Front-to-front pair of a rack end device and a panel port, accepted in either order. Any
        /// other pair throws InvalidCastException.
        /// </summary>
        private static void CreateWorkOrderFF_PanelEndDevice(Port sourcePort, Port targetPort, DateTime start, DateTime end, int createdUserId, int assignedUserId, string details, bool isAttach, bool isPreloaded = false)
        {
            RackEndDevicePort rackEndDevicePort = null;
            BasePanelPort panelPort = null;

            if (sourcePort is RackEndDevicePort && targetPort is BasePanelPort)
            {
                rackEndDevicePort = sourcePort as RackEndDevicePort;
                panelPort = targetPort as BasePanelPort;
            }
            else if (targetPort is RackEndDevicePort && sourcePort is BasePanelPort)
            {
                rackEndDevicePort = targetPort as RackEndDevicePort;
                panelPort = sourcePort as BasePanelPort;
            }
            if (rackEndDevicePort == null || panelPort == null)
            {
                throw new InvalidCastException();
            }
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                DateTime now = DateTime.Now;
                WebEntities context = db.Context;



            WorkOrder wo =
                new WorkOrderFF_EndDevicePanel(panelPort, rackEndDevicePort, isAttach, start, end, createdUserId, assignedUserId, details, context, isPreloaded);

                context.AddToWorkOrders(wo);
                wo.CheckToComplete(null, context, true);
                try
                {
                    context.SaveChanges();
                    
                }
                catch (Exception )
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }
        /// <summary>
        /// Front-to-front pair of an outlet and a device port, accepted in either order, with the
        /// outlet always passed first.
        /// </summary>
        private static void CreateWorkOrderFF_OutletDevice(Port sourcePort, Port targetPort, DateTime start, DateTime end, int createdUserId, int assignedUserId, string details, bool isAttach, bool isPreloaded = false)
        {
            OutletPort outlet = null;
            DevicePort device = null;

            if (sourcePort is OutletPort && targetPort is DevicePort)
            {
                outlet = sourcePort as OutletPort;

                device = targetPort as DevicePort;
            }
            else if (targetPort is OutletPort && sourcePort is DevicePort)
            {
                outlet = targetPort as OutletPort;
                device = sourcePort as DevicePort;
            }
            if (outlet == null || device == null)
            {
                throw new InvalidCastException();
            }
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                WorkOrderFF_OutletDevice wo = new WorkOrderFF_OutletDevice(outlet, device, start, end, isAttach, createdUserId, assignedUserId, details, context, isPreloaded);

                context.AddToWorkOrders(wo);
                wo.CheckToComplete(null, context, true);
                try
                {
                    context.SaveChanges();
                    
                }
                catch (Exception )
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Front-to-back pair of a panel port and a rack end device, accepted in either order, with
        /// the panel always passed first.
        /// </summary>
        private static void CreateWorkOrderFB_EndDevicePanel(Port sourcePort, Port targetPort, DateTime start, DateTime end, int createdUserId, int assignedUserId, string details, bool isAttach, bool isPreloaded = false)
        {
            BasePanelPort panelPort = null;
            RackEndDevicePort rackEndDevicePort = null;

            if (sourcePort is BasePanelPort && targetPort is RackEndDevicePort)
            {
                panelPort = sourcePort as BasePanelPort;
                rackEndDevicePort = targetPort as RackEndDevicePort;
            }
            else if (targetPort is BasePanelPort && sourcePort is RackEndDevicePort)
            {
                panelPort = targetPort as BasePanelPort;
                rackEndDevicePort = sourcePort as RackEndDevicePort;
            }
            if (panelPort == null || rackEndDevicePort == null)
            {
                throw new InvalidCastException();
            }
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                DateTime now = DateTime.Now;

                WebEntities context = db.Context;

                WorkOrderFB_EndDevicePanel wo = new WorkOrderFB_EndDevicePanel(panelPort, rackEndDevicePort, isAttach, start, end, createdUserId, assignedUserId, details, context, isPreloaded);

                context.AddToWorkOrders(wo);
                wo.CheckToComplete(null, context, true);
                
                try
                {
                    context.SaveChanges();
                    
                }
                catch (Exception )
                {
                    ChangeMonitor.Instance.DeleteDuplicateChanges(context);
                }
                wo.SetChanges(context, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Returns the orders on this connection that are still open, meaning neither Done nor
        /// Cancelled.
        /// </summary>
        public List<WorkOrder> GetWorkOrders(int connectionId)
        {

            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                var wos = context.WorkOrders.Include("PortConnection").Where(
                wo => wo.PortConnection.Id == connectionId && 
                    wo.Status != (int)WoStatus.Done && wo.Status != (int)WoStatus.Cancelled
                ).ToList();

                return wos;
            }
        }

        /// <summary>
        /// Gathers the orders that match any equipment or any location in the filter. Scanners
        /// match on the order's scanner, and other equipment matches through
        /// GetWorkOrdersByRackEquipment. A null or empty filter gives an empty result.
        /// </summary>
        public static WorkOrdersData GetFilteredWorkOrders(AdvancedSearchFilter filter)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;
                List<WorkOrder> data = new List<WorkOrder>();


                WorkOrdersManager me = Instance;

                if (filter != null && filter.Equipments != null && filter.Equipments.Count > 0)
                {
                    foreach (var equipment in filter.Equipments)
                    {
                        if (equipment.EquipType == (int)EquipmentType.Scanner)
                        {
                            data.AddRange(context.WorkOrders.Where(a => a.Scanner != null && a.Scanner.EquipID == equipment.EquipID));
                        }
                        else
                        {
                            data.AddRange(me.GetWorkOrdersByRackEquipment(equipment.EquipID, context));
                        }
                    }
                }
                if (filter != null && filter.Locations != null && filter.Locations.Count > 0)
                {
                    foreach (var location in filter.Locations)
                    {
                        data.AddRange(me.GetWorkOrdersByLocation(location.LocationID, context));
                    }
                }

                // Removes duplicates by id, keeping the first copy, and sorts newest first.
                // Example: an order matched by both an equipment and a location appears once.
                var fdata = data.GroupBy(a => a.WoID).Select(a => a.First()).OrderByDescending(a => a.WoID).ToList();

                // The whole filtered list is kept in the session under filteredWorkOrders. This
                // needs a current HTTP request, so it can't be called from the run thread.
                if (HttpContext.Current.Session["filteredWorkOrders"] != null)
                    HttpContext.Current.Session["filteredWorkOrders"] = fdata;
                else
                    HttpContext.Current.Session.Add("filteredWorkOrders", fdata);



                var Count = 0;
                if (fdata != null) Count = fdata.Count();

                // Returns the first page-size orders, while Count holds the size of the whole
                // filtered list.
                WorkOrdersData workOrdersData = new WorkOrdersData(fdata.Take(int.Parse(ConfigWrapper.Instance.Read(WO_COUNT))).ToList(), Count);
                return workOrdersData;
            }
        }

        /// <summary>
        /// Filter Work orders by sattus
        /// </summary>
        /// <param name="statusIds">Status ids: 0 - Next, 1 - Current, 2 - PastDue, 3 - Cancelled, 4 - Done</param>
        /// <returns>Filtered work orders</returns>
        public static WorkOrdersManager.WorkOrdersData GetFilteredWorkOrders(int[] statusIds)
        {
            using (WebEntityWrapper db = new WebEntityWrapper())
            {
                WebEntities context = db.Context;

                List<WorkOrder> data = new List<WorkOrder>();

                // Runs one query for each status id. Repeated ids load the same orders twice, and
                // the grouping below removes those duplicates.
                foreach (var statusId in statusIds)
                {
                    data.AddRange(context.WorkOrders.Where(wo => wo.Status == statusId));
                }

                var fdata = data.GroupBy(a => a.WoID).Select(a => a.First()).OrderByDescending(a => a.WoID).ToList();

                if (HttpContext.Current.Session["filteredWorkOrders"] != null)
                    HttpContext.Current.Session["filteredWorkOrders"] = fdata;
                else
                    HttpContext.Current.Session.Add("filteredWorkOrders", fdata);



                // Like the equipment filter: the whole list is stored in the session, and one page
                // of orders is returned with the total count.
                WorkOrdersData workOrdersData = new WorkOrdersData(fdata.Take(int.Parse(ConfigWrapper.Instance.Read(WO_COUNT))).ToList(), fdata.Count());
                return workOrdersData;
            }
        }
    }
}
