/*
 * Backs up the configured database as a scheduled job and can hand the backup file back as bytes.
 * Execute calls the WebEntities.Backup stored procedure with the database name and a per-day .BAK
 * path under the application's Backup folder. It stores the time of a successful run under
 * LastBackup and raises a general alarm on failure. Backup runs Execute on the caller's thread and
 * then reads the file whose path Execute left in _fileName, so that read depends on Execute having
 * run first.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Data;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.Diagnostics;
using CommonServersLib;
using ServerLogic.Models;
using ServerLogic.Utility;

namespace ServerLogic
{
    public class BackupManager : TimedJob
    {
        private const string BACKUP_JOB_NAME = "Backup";
        /// <summary>
        /// Created once at type initialisation; the TimedJob base constructor registers it with
        /// ScheduledEventManager.
        /// </summary>
        private static BackupManager m_Instanse = new BackupManager();
        public static BackupManager Instance
        {
            get
            {
                return m_Instanse;
            }
        }
        /// <summary>
        /// Path of the latest backup file; empty until Execute has run once.
        /// </summary>
        private string _fileName = "";

        private BackupManager() 
        {
            JobName = BACKUP_JOB_NAME;
        }

        public void BackupNow()
        {
            Execute();
        }

        public byte[] Backup()
        {
            Execute();
            return GetBackupStream();
        }

        protected override void Execute()
        {
            using (EntityConnection econ = new EntityConnection(ConfigurationManager.Instance.EntityConnectionString))
            {
                econ.Open();
                EntityCommand cmd = econ.CreateCommand();
                // 600 seconds, so a large backup has up to ten minutes before the command times
                // out.
                cmd.CommandTimeout = 600;
                cmd.CommandText = "WebEntities.Backup";
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("name", ConfigurationManager.Instance.DbName);
                string backupPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Backup") + Path.DirectorySeparatorChar;
                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }

                // Month and day are zero-padded, so each date gives its own name; repeated runs
                // on one day reuse the same name.
                _fileName = backupPath + ConfigurationManager.Instance.DbName + "_" + DateTime.Now.Year + DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + ".BAK";

                cmd.Parameters.AddWithValue("path", _fileName);
                try
                {
                    // Removes an earlier backup from the same day so a rerun leaves only the
                    // newest file under that name.
                    if (File.Exists(_fileName))
                    {
                        File.Delete(_fileName);
                    }
                    cmd.ExecuteNonQuery();
                    // Reached only when the stored procedure returned without throwing.
                    ConfigWrapper.Instance.Write("LastBackup", DateTime.Now.ToString());
                }
                catch (Exception e)
                {
                    NotifyManager.Instance.RaiseGeneralAlarm(CommonServersLib.Translations.TranslationManager.GetAlarm("Alarm_BackupFailed"), DateTime.Now);
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                }
                finally
                {
                    econ.Close();
                    // Runs whether the backup succeeded or failed: clears the DBBackup status
                    // message and logs an information entry naming the database.
                    StatusLogManager.ClearMessage(StatusLogCategory.DBBackup);
                    LogManager.AddLog(Category.User, LogCategory.General, string.Format(CommonServersLib.Translations.TranslationManager.GetLog("Log_DBBackup"), ConfigurationManager.Instance.DbName),
                                      null, TraceEventType.Information);
                }
            }
            Instance.GetScheduledBackup();
        }

        /// <summary>
        /// Loads the whole file at _fileName into one array sized to the file's length.
        /// </summary>
        private byte[] GetBackupStream()
        {
            FileInfo fileInfo = new FileInfo(_fileName);
            using (FileStream fs = fileInfo.OpenRead())
            {
                byte[] content = new byte[fs.Length];
                fs.Read(content, 0, content.Length);
                return content;
            }
        }
    }
}
