/*
 * Sends alarm notification emails on a timer and stores the single SMTP configuration they use.
 * The inherited TimedJob runs Execute. Execute reads the last send time from ConfigWrapper,
 * collects the alarms raised since then, and matches each one against the filter of every
 * mail-enabled user. It then builds one message per user: a per-category summary followed by up to
 * 100 formatted alarms. SendMail loads the first SmtpConfig row on every call, so a change saved
 * through UpdateSmtpConfig applies to the next message sent.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Text;

using CommonServersLib.Brands;
using CommonServersLib.Translations;

using ServerLogic.Models;
using ServerLogic.Utility;

using CommonServersLib;

#endregion

namespace ServerLogic.Managers
{
    public class SmtpManager : TimedJob
    {
        #region Variables

        /// <summary>
        /// Handed to the TimedJob base as JobName in the constructor.
        /// </summary>
        private const string JOB_NAME = "SendEmail";

        /// <summary>
        /// Created when the type is first used. The constructor stays public, so other instances
        /// can still be made, each with its own m_lastSentDate.
        /// </summary>
        private static SmtpManager m_Instanse = new SmtpManager();

        /// <summary>
        /// Exclusive lower bound of the alarm window in Execute. It starts at construction time, so
        /// with no stored EmailSent value only alarms raised after the manager was created are
        /// mailed.
        /// </summary>
        private DateTime m_lastSentDate;
        #endregion

        #region Properties

        public static SmtpManager Instance
        {
            get
            {
                return m_Instanse;
            }
           
        }
        #endregion

        #region Constractors

        public SmtpManager()
        {
            JobName = JOB_NAME;
            m_lastSentDate = DateTime.Now;
        }
        #endregion
        /// <summary>
        /// Add or update SMTP configuration
        /// </summary>
        /// <param name="smtpConfig"></param>
        /// <returns></returns>
        public static SmtpConfig UpdateSmtpConfig(SmtpConfig smtpConfig)
        {
            using (var entities = new WebEntityWrapper())
            {
                WebEntities dbEntities = entities.Context;

                // An Id of 0 marks a configuration not yet stored, so it is added and recorded
                // with ChangeMonitor as an insert.
                if (smtpConfig.Id == 0)
                {
                    dbEntities.AddToSmtpConfigs(smtpConfig);
                    ChangeMonitor.Instance.SetChange(dbEntities, smtpConfig, ChangeStatus.Insert);
                }
                else
                {
                    // The stored row is loaded first because ApplyCurrentValues copies the given
                    // values onto an entity this context already tracks. If no row has that Id,
                    // nothing is tracked, SaveChanges writes nothing and the argument is returned
                    // as passed.
                    var item = dbEntities.SmtpConfigs.FirstOrDefault(s => s.Id == smtpConfig.Id);
                    if (item != null)
                    {
                        dbEntities.ApplyCurrentValues("SmtpConfigs", smtpConfig);
                        ChangeMonitor.Instance.SetChange(dbEntities, smtpConfig, ChangeStatus.Update);
                    }
                }

                dbEntities.SaveChanges();

                return smtpConfig;
            }

        }
        /// <summary>
        /// Delete SMTP configuration
        /// </summary>
        public static void DeleteSmtpConfig()
        {
            using (var entities = new WebEntityWrapper())
            {
                WebEntities dbEntities = entities.Context;
                // The rows are removed through ConfigurationManager rather than through this
                // context, so the SaveChanges below has no pending changes from this method.
                ConfigurationManager.Instance.DeleteAllFromTable("SmtpConfig");
                dbEntities.SaveChanges();
            }
        }
        /// <summary>
        /// Get SMTP configuration
        /// </summary>
        /// <returns></returns>
        public static SmtpConfig GetSmtpConfig()
        {
            using (var entities = new WebEntityWrapper())
            {
                WebEntities dbEntities = entities.Context;
                // Only the first row is read, as in SendMail. The result is null when the table is
                // empty.
                return dbEntities.SmtpConfigs.FirstOrDefault();
            }
        }

        /// <summary>
        /// Send new alarms Mails to user.
        /// </summary>
        protected override void Execute()
        {
            #region Check the last time email sent

            // EmailSent holds the end of the previous run's window. An empty or unparsable value
            // leaves m_lastSentDate as it was.
            string sentDate = ConfigWrapper.Instance.Read("EmailSent");
            if (sentDate != "")
            {
                try
                {
                    m_lastSentDate = Convert.ToDateTime(sentDate);
                }
                catch { }
            }

            #endregion

            // Taken once so the query below and the value written at the end share one bound. With
            // a last send at 10:00 and a run at 10:05, alarms after 10:00 up to and including
            // 10:05 are taken, and the next run starts after 10:05, so no alarm is taken twice.
            DateTime runStartDate = DateTime.Now;

            using (var entities = new WebEntityWrapper())
            {
                WebEntities dbEntities = entities.Context;

                List<User> users = dbEntities.Users.Where(u => u.Email != "" && u.SendEmail == true).ToList();
                List<Alarm> alarms = dbEntities.Alarms.Where(a => a.Date > m_lastSentDate && a.Date <= runStartDate).ToList();

                // Returning here skips the EmailSent write, so the window start stays put and
                // alarms raised in the meantime remain inside the next run's window.
                if (users.Count == 0 || alarms.Count == 0) return;

                try
                {
                    var dictAlarms = new Dictionary<User, List<Alarm>>();
                    foreach (Alarm alarm in alarms)
                    {
                        TrapClientFilter alarmFilter;
                        try
                        {
                            alarmFilter = alarm.BuildFilter();
                            // The alarm is formatted here only as a check. An alarm that throws
                            // while formatting is dropped now, instead of throwing in the
                            // mail-building loop below, where the exception would stop every
                            // user's mail.
                            FormatMail(alarm, true);
                        }
                        catch (Exception e)
                        {
                            // An alarm that cannot be filtered or formatted is logged and left
                            // out, so the rest of the batch is still mailed.
                            LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                            continue;
                        }
                        foreach (User user in users)
                        {
                            // Each alarm goes to every user whose filter accepts it, so one alarm
                            // can appear in several users' lists. A user who accepts no alarm gets
                            // no entry and no mail.
                            if (!user.Filter.IsShouldSendOrLog(alarmFilter))
                                continue;
                            if (!dictAlarms.ContainsKey(user))
                                dictAlarms.Add(user, new List<Alarm> { alarm });
                            else
                                dictAlarms[user].Add(alarm);
                        }
                    }

                    var dictUserMailers = new Dictionary<User, StringBuilder>();
                    foreach (KeyValuePair<User, List<Alarm>> item in dictAlarms)
                    {
                        List<Alarm> userAlarms = item.Value;

                        if (!dictUserMailers.ContainsKey(item.Key))
                        {
                            // The summary counts all of the user's alarms, before the cap below.
                            dictUserMailers.Add(item.Key,
                                                new StringBuilder(this.FormatSummary(userAlarms)));
                        }

                        // Only the first 100 alarms are written out in full. With 150 matched, the
                        // summary still reports 150 while the body lists 100.
                        if (userAlarms.Count > 100)
                            userAlarms = userAlarms.Take(100).ToList();

                        foreach (Alarm alarm in userAlarms)
                        {
                            string message = FormatMail(alarm, true);
                            if (!dictUserMailers.ContainsKey(item.Key))
                            {
                                dictUserMailers.Add(item.Key, new StringBuilder(message));
                            }
                            else
                            {
                                dictUserMailers[item.Key].Append(message);
                            }
                        }
                    }

                    // SendMail reports failures through its return value and a general alarm
                    // rather than by throwing, so one failed recipient does not stop the others.
                    foreach (var pair in dictUserMailers)
                    {
                        SendMail(pair.Value.ToString(), pair.Key);
                    }
                }
                catch (Exception ee)
                {
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ee);
                }

            }

            // Written even after a caught exception, so the alarms of a failed run are not tried
            // again.
            ConfigWrapper.Instance.Write("EmailSent", runStartDate.ToString());
        }

        /// <summary>
        /// Send messageBody to user
        /// </summary>
        /// <param name="messageBody"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public String SendMail(String messageBody, User user)
        {
            using (var entities = new WebEntityWrapper())
            {
                WebEntities dbEntities = entities.Context;

                // The configuration is read again for each recipient.
                var smtpConfig = dbEntities.SmtpConfigs.FirstOrDefault();
                // Without a configuration no send is attempted. A general alarm is raised and its
                // text is returned instead of null.
                if (smtpConfig == null)
                {
                    NotifyManager.Instance.RaiseGeneralAlarm(TranslationManager.GetAlarm("Alarm_SmtpNotConfigured"), DateTime.Now, null, null);
                    return TranslationManager.GetAlarm("Alarm_SmtpNotConfigured");
                }

                #region Send Mail

                try
                {
                    MailMessage message = new MailMessage();

                    // Without a FromAddress, From is left unset on the message.
                    if (!String.IsNullOrEmpty(smtpConfig.FromAddress))
                    {
                        if (String.IsNullOrEmpty(smtpConfig.FromDisplayName))
                            message.From = new MailAddress(smtpConfig.FromAddress);
                        else
                            message.From = new MailAddress(smtpConfig.FromAddress, smtpConfig.FromDisplayName);
                    }

                    MailAddress to = new MailAddress(user.Email);
                    message.To.Add(to);

                    string systemName = BrandConfManager.Instance.Read("SystemName");
                    // The subject joins the brand's system name, the translated subject text and
                    // this machine's name.
                    message.Subject = systemName + " " + TranslationManager.GetException("Smtp_Subject") + Environment.MachineName;
                    message.Body = messageBody;
                    SmtpClient smtpClient = new SmtpClient(smtpConfig.ServerAddress);
                    smtpClient.Credentials = new System.Net.NetworkCredential(smtpConfig.AccountUsername, smtpConfig.AccountPassword);
                    smtpClient.EnableSsl = smtpConfig.EnableSsl;
                    // SmtpPort is nullable. A missing value throws here and is handled by the
                    // catch below like any send failure.
                    smtpClient.Port = smtpConfig.SmtpPort.Value;

                    smtpClient.Send(message);
                }
                catch (Exception ex)
                {
                    // Any failure, such as a malformed user address, raises a general alarm naming
                    // the user's login and returns the exception message.
                    NotifyManager.Instance.RaiseGeneralAlarm(String.Format(TranslationManager.GetAlarm("Alarm_SmtpFailure"), user.Login), DateTime.Now, ex.Message, user.Login);
                    return ex.Message;
                }
                #endregion
            }
            // Null means the message was handed to the SMTP server.
            return null;
        }

        /// <summary>
        /// Builds the text of one alarm. A header chosen by isNew comes first, then the Smtp_Msg
        /// template filled with id, status, category and date, then lines for completion date,
        /// assigned user, scanner, message and details where present. Execute always passes true;
        /// that header starts with a newline, which separates alarms appended into one body.
        /// </summary>
        private string FormatMail(Alarm alarm, bool isNew)
        {
            var sb = new StringBuilder();
            if (isNew)
            {
                sb.Append("\n" + TranslationManager.GetSmtp("SmtpHeader_NewAlarm") + "\n");
            }
            else
            {
                sb.Append(TranslationManager.GetSmtp("SmtpHeader_UpdateAlarm") + "\n");
            }
            sb.AppendFormat(TranslationManager.GetSmtp("Smtp_Msg"),
                            alarm.AlarmID + "\n",
                            Helper.GetEnumValueName((AlarmStatus)alarm.Status) + "\n",
                            Helper.GetEnumValueName((AlarmsCategory)alarm.CategoryID.Value) + "\n",
                            alarm.Date + "\n");
            if (alarm.CompletionDate != null)
            {
                sb.AppendFormat(TranslationManager.GetSmtp("Smtp_MsgCompletion") + "\n", alarm.CompletionDate.Value);
            }
            if (alarm.User != null)
            {
                sb.AppendFormat(TranslationManager.GetSmtp("Smtp_MsgAssignedUser")+ "\n", alarm.User.FirstName, alarm.User.LastName);
            }
            if (alarm.Scanner != null)
            {
                // The hardware id is the first key value of the license reference's EntityKey,
                // read from the reference itself rather than from a loaded license entity.
                sb.AppendFormat("{0}: {1}\n", Helper.GetStringName("ScannerHwId"), alarm.Scanner.ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value);
            }
            sb.AppendFormat(TranslationManager.GetSmtp("Smtp_MsgAlarm") + "\n", alarm.Message);
            if (!String.IsNullOrEmpty(alarm.Details))
            {
                sb.AppendFormat(TranslationManager.GetSmtp("Smtp_MsgDetails") + "\n", alarm.Details);
            }
            return sb.ToString();
        }

        private string FormatSummary(List<Alarm> alarms)
        {
            var sb = new StringBuilder();
            sb.Append(TranslationManager.GetSmtp("Smtp_Summary") + "\n");
            // Lists the AlarmsCategory members through their public static fields, in declaration
            // order, and writes a line only for categories with at least one alarm. Three alarms
            // in one category and one in another give two lines, with counts 3 and 1.
            foreach (Enum @enum in ((AlarmsCategory)0).GetType().GetFields(BindingFlags.Static | BindingFlags.Public).Select((gfield) => (Enum)gfield.GetValue((AlarmsCategory)0)))
            {
                // A null CategoryID would throw here, but such alarms already fail FormatMail and
                // were left out in Execute.
                int count = alarms.Count(a => a.CategoryID.Value == (int) (AlarmsCategory) @enum);
                if (count > 0)
                {
                    sb.AppendFormat(TranslationManager.GetSmtp("Smtp_AlarmSummary") + "\n",
                                    Helper.GetEnumValueName(@enum), count);
                }
            }
            return sb.ToString();
        }
    }
}
