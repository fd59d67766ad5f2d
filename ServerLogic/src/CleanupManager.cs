/*
 * Periodic cleanup job that trims database tables and old temporary report files. Execute works on
 * one context with a 600-second command timeout. It clears history, deletes changes by a cutoff
 * one hour back, removes dashboard alarms with status Recieved and commands that succeeded, and
 * deletes detached port connections with no work orders. It then runs per-scanner and per-category
 * alarm cleanups and raises a general alarm for each group where rows were removed. After the
 * context is disposed it deletes report_*.tmp files in the temp folder that were created more than
 * an hour ago.
 */
using ServerLogic.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.Objects;
using CommonServersLib;
#pragma warning disable 1591

namespace ServerLogic
{
    public class CleanupManager : TimedJob
    {
        private const string CLEANUP_JOB_NAME = "ChangeCleanup";
        private static CleanupManager m_Instanse = new CleanupManager();
        /// <summary>
        /// Count passed to both alarm cleanup procedures.
        /// </summary>
        private const int MAX_ALARMS_COUNT = 10000; 

        public static CleanupManager Instance
        {
            get
            {
                return m_Instanse;
            }
        }


        /// <summary>
        /// Public, so any extra instance is also registered with ScheduledEventManager by the
        /// TimedJob constructor.
        /// </summary>
        public CleanupManager()
        {
            JobName = CLEANUP_JOB_NAME;
        }

        protected override void Execute()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                WebEntities context = wrapper.Context;
                context.CommandTimeout = 600;
                DateTime clearTimestamp = DateTime.Now;
                context.ClearHistory(clearTimestamp);

                // Cutoff one hour before now; a run at 10:30 passes 09:30.
                clearTimestamp = DateTime.Now.AddHours(-1);
                context.ChangesDeleteByTimestamp(clearTimestamp);
                context.DashboardAlarmsDeleteByStatus((int)Managers.SendStatus.Recieved);
                context.CommandsDeleteByStatus((int)Status.Succeeded);

                DeleteObsoletePortConnections(context);

                // ToList runs the procedure fully before any alarm is raised; groups with a null
                // or zero delete count raise nothing.
                foreach (AlarmsCleanupByScanner_Result res in context.AlarmsCleanupByScanner(MAX_ALARMS_COUNT).ToList())
                {
                    if (res.DelCount.HasValue)
                    {
                        if (res.DelCount.Value > 0)
                        {
                            // The alarm names the scanner by the first key value of its license
                            // reference, parsed as an int, not by ScannerID.
                            int id = int.Parse(ScannerManager.Instance.GetScanner((int)res.ScannerID).ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value.ToString());
                            NotifyManager.Instance.RaiseGeneralAlarm(string.Format(CommonServersLib.Translations.TranslationManager.GetAlarm("Alarms_CleanupByScanner"), res.DelCount.Value, id), DateTime.Now);
                        }
                    }
                }

                foreach (AlarmsCleanupByCategory_Result res in context.AlarmsCleanupByCategory(MAX_ALARMS_COUNT).ToList())
                {
                    if (res.DelCount.HasValue)
                    {
                        if (res.DelCount.Value > 0)
                        {
                            NotifyManager.Instance.RaiseGeneralAlarm(string.Format(CommonServersLib.Translations.TranslationManager.GetAlarm("Alarms_CleanupByCategories"), res.DelCount, (AlarmsCategory)res.CategoryID.Value), DateTime.Now);
                        }
                    }
                }
            }

            string[] files = Directory.GetFiles(Path.GetTempPath(), "report_*.tmp");
            foreach (string file in files)
            {
                try
                {
                    // Compared with creation time, so a file created at 09:00 is removed by a run
                    // after 10:00; a file that cannot be checked or deleted is skipped by the
                    // empty catch and the loop goes on.
                    if (File.GetCreationTime(file) < DateTime.Now.AddHours(-1))
                    {
                        File.Delete(file);
                    }
                }
                catch { }    
            }  
        }

        /// <summary>
        /// Each connection is marked deleted in ChangeMonitor and saved on its own. On an
        /// optimistic concurrency error, work orders are refreshed from the store and the save is
        /// tried once more. Any other exception is logged and ends the loop.
        /// </summary>
        public void DeleteObsoletePortConnections(WebEntities context)
        {
            try
            {
                List<PortConnection> connectionsToDelete = context.PortConnections.Where(con => con.Status == (int)PortConnection.ConnectionStatus.Detached && con.WorkOrders.Count == 0).ToList();
                foreach (PortConnection cn in connectionsToDelete)
                {
                    ChangeMonitor.Instance.SetChange(context, cn, ChangeStatus.Delete);
                    context.DeleteObject(cn);
                    try
                    {
                        context.SaveChanges();
                    }
                    catch (OptimisticConcurrencyException)
                    {
                        context.Refresh(RefreshMode.StoreWins, context.WorkOrders); 
                        context.SaveChanges();
                    }
                }
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
        }

        public void ClearDataHistory()
        {
            using (WebEntityWrapper wrapper = new WebEntityWrapper())
            {
                wrapper.Context.ClearDataHistory();
            }
        }
    }
}
