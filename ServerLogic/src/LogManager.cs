/*
 * Writes, reads and deletes application log records, with a singleton LogManager for the instance
 * methods and static helpers for the rest. AddLog builds an Enterprise Library LogEntry for every
 * call, but only uses it in two ways: General messages go to the Enterprise Library logger when
 * debug logging is on, and every other category becomes a Log row saved through the entity
 * context. Reads return rows newest first by LogID, and GetLogs pages backwards from a given id.
 * Deletes report each change to ChangeMonitor, except bulk id deletes, which call a stored
 * procedure in batches. LogId and LogsData are serializable shapes for passing ids and pages.
 */
using CommonServersLib;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using ServerLogic;
using ServerLogic.Models;
using ServerLogic.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;

namespace ServerLogic
{
    public class LogManager
    {
        /// <summary>
        /// Created eagerly when the class loads; the constructor is private, so Instance is the
        /// only way to reach the instance methods.
        /// </summary>
        private static LogManager m_Instanse = new LogManager();
        /// <summary>
        /// Largest number of ids sent to the delete procedure in one call.
        /// </summary>
        private const int DELETE_BULK = 5000;

        public static LogManager Instance
        {
            get { return m_Instanse; }
        }

        private LogManager() {}

        public static void AddLog(Category category, LogCategory logCategory, string message, User user,
                                  System.Diagnostics.TraceEventType severity)
        {
            // The wrapper owns the context, so it is disposed when this block exits, including on
            // the early return for General.
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                // The LogEntry fills in process, machine, app domain and thread details that are
                // copied into the Log row further down.
                var logEntry = new LogEntry()
                {
                    TimeStamp = DateTime.Now,
                }; 

                logEntry.Categories.Add(category.ToString());
                logEntry.Priority = (int) logCategory;
                if (user != null)
                {
                    // EventId stays at its default when there is no user, and AddLogToDb treats 0
                    // as that case.
                    logEntry.EventId = user.UserID;
                }
                logEntry.Severity = severity;
                logEntry.Message = message;

                // General messages never reach the database; with debug logging off they are
                // dropped.
                if (category == Category.General)
                {
                    if (ConfigurationManager.Instance.IsDebugLogEnabled)
                    {
                        Logger.Write(logEntry);
                    }
                    return;
                }

                var log = new Log()
                {
                    User = user,
                    Category = (int)logCategory,
                    Message = message,
                    Severity = severity.ToString(),
                    ProcessName = logEntry.ProcessName,
                    ProcessID = logEntry.ProcessId,
                    Title = logEntry.Title,
                    Timestamp = logEntry.TimeStamp,
                    MachineName = logEntry.MachineName,
                    AppDomainName = logEntry.AppDomainName,
                    ThreadName = logEntry.ProcessName,
                    Win32ThreadId = logEntry.Win32ThreadId
                };

                context.AddToLogs(log);
                // Saves the row first; the second SaveChanges persists what ChangeMonitor records
                // for that saved row.
                context.SaveChanges();

                ChangeMonitor.Instance.SetChange(context, log, ChangeStatus.Insert);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Sends one LogEntry to the WriteLog stored procedure on the local SQL Express instance
        /// named by DbName, using Windows authentication.
        /// </summary>
        private static void AddLogToDb(LogEntry le)
        {
            SqlConnection connection = new SqlConnection(
                "Data Source=.\\SQLEXPRESS;" +
                "Initial Catalog=" + ConfigurationManager.Instance.DbName + ";Integrated Security=True");

            try
            {
                SqlCommand cmd = new SqlCommand("WriteLog", connection);
                cmd.CommandType = CommandType.StoredProcedure;
                // An EventId of 0 is what AddLog leaves when no user was given, so it takes the
                // null branch instead of passing 0.
                if (le.EventId == 0)
                {
                    cmd.Parameters.Add(new SqlParameter("@eventID", SqlDbType.Int)).Value = null;
                }
                else
                {
                    cmd.Parameters.Add(new SqlParameter("@eventID", SqlDbType.Int)).Value = le.EventId;
                }
                cmd.Parameters.Add(new SqlParameter("@priority", SqlDbType.Int)).Value = le.Priority;
                cmd.Parameters.Add(new SqlParameter("@severity", SqlDbType.NVarChar)).Value = le.Severity;
                cmd.Parameters.Add(new SqlParameter("@title", SqlDbType.NVarChar)).Value = le.Title;
                cmd.Parameters.Add(new SqlParameter("@timestamp", SqlDbType.DateTime)).Value = le.TimeStamp;
                cmd.Parameters.Add(new SqlParameter("@machineName", SqlDbType.NVarChar)).Value = le.MachineName;
                cmd.Parameters.Add(new SqlParameter("@AppDomainName", SqlDbType.NVarChar)).Value = le.AppDomainName;
                cmd.Parameters.Add(new SqlParameter("@ProcessID", SqlDbType.NVarChar)).Value = le.ProcessId;
                cmd.Parameters.Add(new SqlParameter("@ProcessName", SqlDbType.NVarChar)).Value = le.ProcessName;
                cmd.Parameters.Add(new SqlParameter("@ThreadName", SqlDbType.NVarChar)).Value = le.ProcessName;
                cmd.Parameters.Add(new SqlParameter("@Win32ThreadId", SqlDbType.NVarChar)).Value = le.Win32ThreadId;
                cmd.Parameters.Add(new SqlParameter("@message", SqlDbType.NVarChar)).Value = le.Message;
                cmd.Parameters.Add(new SqlParameter("@formattedmessage", SqlDbType.NVarChar)).Value = le.Message;

                // The procedure declares an output id, so the parameter must be present for the
                // call to match.
                SqlParameter p = new SqlParameter("@LogId", SqlDbType.Int);
                p.Direction = ParameterDirection.Output;
                cmd.Parameters.Add(p);

                connection.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Errors are written to the debug log and not rethrown, so the caller never sees a
                // failed write.
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
            }
            finally
            {
                // Runs on success and failure alike, so the connection is released even when Open
                // or the call throws.
                connection.Close();
            }
        }

        public List<Log> GetLogByUser(int userId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                // Include loads each row's User with it; rows with no user are skipped, and the
                // newest id comes first.
                var query = context.Logs.Include("User").Where(l => l.User != null && l.User.UserID == userId).OrderByDescending(l => l.LogID);
                return query.ToList();
            }
        }

        /// <summary>
        /// Keyset paging: startId 0 returns the newest page, and any other value returns the page
        /// of ids just below it. With LogsCount 50 and the last page ending at LogID 900, passing
        /// 900 returns ids below 900, up to 50 of them.
        /// </summary>
        public static LogsData GetLogs(int startId, int count)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                List<Log> lastLogs = new List<Log>();

                if (startId == 0)
                {
                    // LogsCount is read from config on each call; int.Parse throws if the value is
                    // missing or not a number.
                    lastLogs = context.Logs
                            .Include("User")
                            .OrderByDescending(l => l.LogID).Take(int.Parse(ConfigWrapper.Instance.Read("LogsCount"))).ToList();
                }
                else
                {
                    lastLogs = context.Logs
                            .Include("User")
                            .Where(l => l.LogID < startId)
                            .OrderByDescending(l => l.LogID).Take(int.Parse(ConfigWrapper.Instance.Read("LogsCount"))).ToList();
                }
                    // Count is the total number of log rows, not the size of this page, so a
                    // caller can show the overall count.
                    return new LogsData(lastLogs, context.Logs.Count());
            }
        }

        public static int GetLogsCount()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;

                int count = context.Logs.Count();
                return count;
            }
        }

        public void ClearLogByUser(int userId)
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                var query = context.Logs.Include("User").Where(l => l.User != null && l.User.UserID == userId);

                // Each row is marked deleted and reported to ChangeMonitor; nothing reaches the
                // database until the single SaveChanges below.
                foreach (var item in query)
                {
                    context.DeleteObject(item);

                    ChangeMonitor.Instance.SetChange(context, item, ChangeStatus.Delete);
                }

                context.SaveChanges();
            }
        }

        public void ClearLog()
        {
            using (var wrapper = new WebEntityWrapper())
            {
                var context = wrapper.Context;
                // Read before the table is emptied, because afterwards there is no row left to
                // pass along with the DeleteAll change; it is null when the table is already
                // empty.
                var log = context.Logs.FirstOrDefault();

                // Removes every row outside the context, so the context's change tracking is not
                // involved in the delete itself.
                ConfigurationManager.Instance.DeleteAllFromTable("Log");

                ChangeMonitor.Instance.SetChange(context, log, ChangeStatus.DeleteAll);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes the given ids in batches of DELETE_BULK through a table-valued parameter. The
        /// caller's list is shortened as batches are sent. With 12000 ids, the first two calls send
        /// 5000 each and leave 2000, and the third call sends those 2000 and stops. An empty list
        /// makes no call.
        /// </summary>
        public void ClearLogRecords(List<LogId> ids)
        {
            using (SqlConnection connection = new SqlConnection(ConfigurationManager.Instance.ConnectionString))
            {
                connection.Open();
                SqlCommand sqlCmd = connection.CreateCommand();

                sqlCmd.CommandText = "LogsDeleteByIDList";
                sqlCmd.CommandType = CommandType.StoredProcedure;

                SqlParameter param = new SqlParameter("@IDs", SqlDbType.Structured);

                // The single int column "Id" is the row shape passed in @IDs.
                DataTable dtbl = new DataTable("DataType");
                dtbl.Columns.Add("Id", typeof(int));

                try
                {
                    while (ids.Count > 0)
                    {
                        // The same parameter object is reused, so it is detached before its table
                        // is refilled and added back.
                        sqlCmd.Parameters.Clear();
                        dtbl.Rows.Clear();

                        foreach (var id in ids.Take(DELETE_BULK))
                        {
                            dtbl.Rows.Add(id.Id);
                        }

                        param.Value = dtbl;
                        sqlCmd.Parameters.Add(param);
                        sqlCmd.ExecuteNonQuery();

                        // Removing only when more than a batch remains avoids emptying the list on
                        // the last pass; the break ends the loop instead.
                        if (ids.Count > DELETE_BULK)
                        {
                            ids.RemoveRange(0, DELETE_BULK);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error stops the loop, so batches already sent stay deleted and the rest
                    // remain in the list.
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }

    /// <summary>
    /// Data contract wrapper for a single log id, as received by ClearLogRecords.
    /// </summary>
    [DataContract]
    public class LogId
    {
        [DataMember]
        public int Id { get; set; }

        public LogId(int id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// Serializable page of logs together with the total row count, as built by GetLogs.
    /// </summary>
    [DataContract]
    public class LogsData
    {
        [DataMember]
        public List<Log> Logs { get; set; }

        [DataMember]
        public int Count { get; set; }

        public LogsData(List<Log> logs, int count)
        {
            Logs = logs;
            Count = count;
        }
    }
}
