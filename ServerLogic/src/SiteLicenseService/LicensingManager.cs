/*
 * Keeps this server's licence in step with a remote site licence service and stores the result in
 * the database. A five-second timer, the constructor's startup call and callers of ValidateAsync
 * all run Validate, which sends the scanners, ports and, in offline mode, panels to the service.
 * Replies arrive in SiteActionCompleted, which classifies the licence and passes it to SetLicense
 * and SaveLicense, or falls back to LocalCheck on the stored copy after repeated communication
 * errors. SaveLicense writes the licence, refreshes the cached keys, site id, retry period and
 * online flag, and raises LicenseUpdated. Scanner and panel operations call the service directly
 * or on one-shot timers, and some of them also save the returned licence.
 */
using System;
using System.Collections.Generic;
using System.Data.EntityClient;
using System.Data.SqlClient;
using System.Linq;
using System.ServiceModel;
using System.Timers;
using System.Web;
using CommonServersLib.Translations;
using ServerLogic.Models;
using ServerLogic.Utility;

namespace ServerLogic.SiteLicenseService
{
    /// <summary>
    /// Process-wide singleton, built eagerly through Instance, so the first access to the type
    /// creates the service client and starts the first validation.
    /// </summary>
    public class LicensingManager
    {
        #region Constants

        /// <summary>
        /// Consecutive failed calls allowed before falling back to the stored licence: the third
        /// failure in a row triggers LocalCheck.
        /// </summary>
        private const int MAX_COMM_RETRIES = 3;
        /// <summary>
        /// An expiry alarm is raised only while 1 to 9 whole days remain; the same value, read as
        /// minutes, sets the service call timeout.
        /// </summary>
        private const int START_EXPIRE_NOTIFY_DAYS = 10;

        #endregion

        # region Fields

        private LicenseServiceClient m_licenseService;
        private System.Timers.Timer m_licensingTimer;
        private bool m_isTimerRunning;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first timer tick after StartTimer always validates;
        /// holds UTC time.
        /// </summary>
        private DateTime m_lastValidatingDate;
        /// <summary>
        /// Reset to zero on any successful reply and when LocalCheck runs.
        /// </summary>
        private int m_connRetriesCount;
        /// <summary>
        /// Static count of pending status-log messages added by ValidateAsync, each cleared by one
        /// completion.
        /// </summary>
        private static int statusLogCounter = 0;
        /// <summary>
        /// Minutes between timer-driven validations; replaced by a positive value from the database
        /// or from a received licence.
        /// </summary>
        private int m_retryPeriod = 180;
        /// <summary>
        /// Starts as online, so Validate sends no panels until a saved licence says the server is
        /// offline.
        /// </summary>
        private bool m_isServerOnlineMode = true;
        private string m_dashboardKey;
        private string m_dataCenterKey;
        /// <summary>
        /// Stays -1 until a licence that is not marked corrupted has been saved.
        /// </summary>
        private int m_siteId = -1;

        private static LicensingManager m_Instanse = new LicensingManager();
        /// <summary>
        /// Guards m_isTimerRunning and serializes the timer ticks, so one tick's validation check
        /// finishes before the next one starts.
        /// </summary>
        private object m_lockObject = new object();

        #endregion

        #region Events

        /// <summary>
        /// Raised after the licence state in the database changes, by both SetNoLicense and a
        /// successful save in SaveLicense.
        /// </summary>
        public event Action LicenseUpdated;

        #endregion

        # region Ctor - Init

        private LicensingManager()
        {
            Init();

        }

        #region Getters

        /// <summary>
        /// The key, the data center key and the site id are taken from the last saved licence that
        /// was not marked corrupted.
        /// </summary>
        public string GetDashboardKey()
        {
            return m_dashboardKey;
        }
        public string GetDataCenterKey()
        {
            return m_dataCenterKey;
        }
        public bool IsServerOnlineMode()
        {
            return m_isServerOnlineMode;
        }
        public int GetSiteId()
        {
            return m_siteId;
        }


        #endregion

        /// <summary>
        /// Order matters: the client must exist before the timer can call Validate, and StartTimer
        /// must set the running flag before any tick does work.
        /// </summary>
        private void Init()
        {
            LoadSiteLicenseService();
            m_licensingTimer = new System.Timers.Timer();
            m_licensingTimer.Elapsed += LicensingTimer_Elapsed;
            // Ticks every 5 seconds, but a tick only validates once m_retryPeriod minutes have
            // passed since the last validation.
            m_licensingTimer.Interval = 5000;
            m_licensingTimer.AutoReset = true;
            m_licensingTimer.Enabled = true;
            // Applies the configured culture to the constructing thread, so translated alarm texts
            // use it.
            ConfigurationManager.Instance.SetCulture(System.Threading.Thread.CurrentThread);
            StartTimer();
        }

        /// <summary>
        /// Loads the retry period from the latest General row and then lets timer ticks run.
        /// </summary>
        public void StartTimer()
        {
            General general = GetGeneral();
            if (general != null)
            {
                if (general.RetryPeriod != null)
                {
                    // A zero or negative stored period is ignored, which keeps the current value
                    // (180 minutes by default).
                    if (general.RetryPeriod.Value > 0)
                    {
                        m_retryPeriod = general.RetryPeriod.Value;
                    }
                }
            }
            lock (m_lockObject)
            {
                m_isTimerRunning = true;
            }
        }

        public void StopTimer()
        {
            lock (m_lockObject)
            {
                m_isTimerRunning = false;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; the comparison uses UTC on both sides.
        /// </summary>
        private void LicensingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (m_lockObject)
            {
                if (m_isTimerRunning)
                {
                    DateTime now = DateTime.Now;
                    now = now.ToUniversalTime();
                    // With the default of 180 minutes, a tick at 12:00 after a validation at 09:00
                    // validates again.
                    if (now.Subtract(m_lastValidatingDate).TotalMinutes >= m_retryPeriod)
                    {
                        // The timestamp is taken before the call, so a slow or failed call does
                        // not cause a retry on the next tick.
                        m_lastValidatingDate = DateTime.Now.ToUniversalTime();
                        Validate();
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Shared handler for Validate and AddServer replies; it runs on the service client's
        /// completion thread.
        /// </summary>
        private void SiteActionCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Each completion clears at most one status message queued by ValidateAsync, and the
            // static counter never drops below zero.
            if (statusLogCounter > 0)
            {
                StatusLogManager.ClearMessage(StatusLogCategory.ValidateLicense);
                statusLogCounter--;
            }
            ConfigurationManager.Instance.SetCulture(System.Threading.Thread.CurrentThread);
            if (e.Error == null)
            {
                m_connRetriesCount = 0;
                // The licence is taken from the first public instance property declared on the
                // concrete event-args type and then cast to ServerLicense.
                System.Reflection.PropertyInfo[] progInfo = e.GetType().GetProperties(System.Reflection.BindingFlags.Public|System.Reflection.BindingFlags.DeclaredOnly| System.Reflection.BindingFlags.Instance);
                if (progInfo == null || progInfo.Length == 0)
                {
                    return;
                }
                ServerLicense receivedLicense = progInfo[0].GetValue(e, null) as ServerLicense;
                if (receivedLicense.Result == LicenseResponseResult.Ack)
                {
                    receivedLicense.LocalResult = LicenseLocalResult.Valid;
                    // The cast truncates the days: 7.9 days left gives 7, which raises the alarm,
                    // while 10.0 gives 10, which does not.
                    int days = (int)(receivedLicense.SiteLicenseExpirationDate - DateTime.Now.ToUniversalTime()).TotalDays;

                    if (days > 0 && days < START_EXPIRE_NOTIFY_DAYS)
                    {
                        NotifyManager.Instance.RaiseLicensingAlarm(string.Format(TranslationManager.GetAlarm("Alarm_License_WillExpire"), days));
                    }
                }
                else
                {
                    DateTime expirationDate = receivedLicense.LicenseExpirationDate;
                    // When the licence and site expiry dates match, a scanner or channel limit
                    // rejection gets a grace period of one retry period before blocking.
                    if (receivedLicense.LicenseExpirationDate == receivedLicense.SiteLicenseExpirationDate)
                    {
                        if (receivedLicense.Result == LicenseResponseResult.NAckScannerLimit || receivedLicense.Result == LicenseResponseResult.NAckChannelLimit)
                        {
                            // The server's RetryPeriod is used when it is not zero, otherwise the
                            // local period: with 180, expiry moves three hours later.
                            expirationDate = receivedLicense.LicenseExpirationDate.AddMinutes((receivedLicense.RetryPeriod != 0) ? receivedLicense.RetryPeriod : m_retryPeriod);
                        }
                    }

                    // The licence is marked SiteBlocked only when the grace period has passed;
                    // otherwise the reply's LocalResult is kept.
                    if (expirationDate <= DateTime.Now.ToUniversalTime())
                    {
                        receivedLicense.LocalResult = LicenseLocalResult.SiteBlocked;
                    }
                    NotifyManager.Instance.RaiseLicensingAlarm(receivedLicense.Result);
                }
                SetLicense(receivedLicense);
            }
            else
            {
                if (e.Error != null)         //Communication error
                {
                    m_connRetriesCount++;
                    if (m_connRetriesCount >= MAX_COMM_RETRIES)
                    {
                        // Falls back to the stored licence; LocalCheck also resets the counter, so
                        // the next error starts a new count of three.
                        LocalCheck();
                    }
                    else
                    {
                        if (e.UserState != null)
                        {
                            // For Validate the user state is the callback that calls Validate
                            // again, so the retry runs at once instead of waiting for the timer.
                            Action validateCallback = e.UserState as Action;
                            validateCallback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On success, hands the reply to the callback stored as user state by AddScannerLicense; a
        /// call that fails invokes no callback.
        /// </summary>
        private void AddScannerCompleted(object sender, AddScannerCompletedEventArgs e)
        {
            ConfigurationManager.Instance.SetCulture(System.Threading.Thread.CurrentThread);
            if (e.Error == null)
            {
                if (e.UserState != null)
                {
                    Action<ServerLicense> addScannerCallback = e.UserState as Action<ServerLicense>;
                    addScannerCallback(e.Result);
                }
            }
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Gathers the inventory synchronously and sends it asynchronously; the reply goes to
        /// SiteActionCompleted, along with a callback to run Validate again on a communication
        /// error.
        /// </summary>
        public void Validate()
        {
            string serverVersion = ConfigWrapper.Instance.Read("ServerVersion");
            Dictionary<int, SiteLicenseManagerPort[]> scannersAndPorts = GetScannersAndPorts();
            // Panels are sent only in offline mode; online mode sends null.
            SiteLicenseManagerAuthorizedPanel[] panels = IsServerOnlineMode() ? null : GetPanels();
            m_licenseService.ValidateAsync(GetComputerName(), serverVersion, scannersAndPorts, panels, new Action(() =>
            {
                Validate();
            }));
        }

        /// <summary>
        /// Queues a status message and runs Validate on a separate timer thread, so the caller does
        /// not wait while the database inventory is gathered.
        /// </summary>
        public void ValidateAsync()
        {

            StatusLogManager.AddMessage(StatusLogCategory.ValidateLicense);
            statusLogCounter++;
            var t = new Timer(1);
            // Fires once: an auto-reset 1 ms timer can elapse again before the handler stops it.
            t.AutoReset = false;
            t.Elapsed += (sender, e) =>
            {
                ((Timer)sender).Enabled = false;
                Instance.Validate();
            };
            t.Enabled = true;
        }

        /// <summary>
        /// Decides the local state from the stored licence when the service is unreachable, and
        /// raises an alarm only when that state changes.
        /// </summary>
        private void LocalCheck()
        {
            m_connRetriesCount = 0;
            ServerLicense license = GetOldLicense();
            if (license != null)
            {
                if (license.Verify())
                {
                    // Whole minutes are truncated, so a licence with 30 seconds left counts as 0
                    // and is blocked.
                    if ((int)(license.LicenseExpirationDate - DateTime.Now.ToUniversalTime()).TotalMinutes <= 0)
                    {
                        if (license.LocalResult != LicenseLocalResult.LocalBlocked)
                        {
                            license.LocalResult = LicenseLocalResult.LocalBlocked;
                            NotifyManager.Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_SiteUnavailable"));
                        }
                    }
                    else
                    {
                        if (license.LocalResult != LicenseLocalResult.SiteUnavailable)
                        {
                            license.LocalResult = LicenseLocalResult.SiteUnavailable;
                            NotifyManager.Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_SiteUnavailable"));
                        }
                    }
                }
                else
                {
                    // A stored licence whose Verify fails is marked LocalCorrupted.
                    if (license.LocalResult != LicenseLocalResult.LocalCorrupted)
                    {
                        license.LocalResult = LicenseLocalResult.LocalCorrupted;
                        NotifyManager.Instance.RaiseLicensingAlarm(TranslationManager.GetAlarm("Alarm_LicenseError_LocalCorrupted"));
                    }
                }
            }
            // A null stored licence reaches SetLicense and becomes the NoLicense state.
            SetLicense(license);
        }

        /// <summary>
        /// Returns the leading numeric part of a dotted version, such as 5 for "5.2.1", or -1 for
        /// null or a non-numeric start such as "x.1".
        /// </summary>
        private static int GetMajorVersion(string appVersion)
        {
            #region Validation
            if (appVersion == null)
                return -1;
            #endregion
            try
            {
                string[] splittedVersion = appVersion.Split('.');
                if (splittedVersion.Length == 0)
                    return -1;
                return System.Convert.ToInt32(splittedVersion[0]);
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Every non-null licence is saved; the checks only change its state first, and a version
        /// mismatch takes priority over a failed signature check.
        /// </summary>
        private void SetLicense(ServerLicense license)
        {
            if (license == null)
            {
                SetNoLicense();
            }
            else
            {
                //server license always have the correct MajorVersion
                //for server license signing you should remove ServerLicense.Version field

                if (license.SiteVersion == null || GetMajorVersion(license.SiteVersion) != GetMajorVersion(ConfigWrapper.Instance.Read("ServerVersion")))
                {
                    license.Result = LicenseResponseResult.NAckSiteLicenseCorrupted;
                }
                else if (!license.Verify())
                {
                    license.LocalResult = LicenseLocalResult.LocalCorrupted;
                }
                SaveLicense(license);
            }

        }

        /// <summary>
        /// Marks the newest General row (highest Id) as having no licence, records the change and
        /// notifies subscribers.
        /// </summary>
        private void SetNoLicense()
        {
            using (WebEntityWrapper wrap = new WebEntityWrapper())
            {
                WebEntities context = wrap.Context;
                General general = context.General.OrderByDescending(g => g.Id).FirstOrDefault();
                general.LocalState = LicenseLocalResult.NoLicense;
                ChangeMonitor.Instance.SetChange(context, general, ChangeStatus.Update);
                context.SaveChanges();

                if (LicenseUpdated != null)
                {
                    LicenseUpdated();
                }
            }
        }

        #endregion

        #region License

        /// <summary>
        /// Creates a new client for the configured address, subscribes the completion handlers and
        /// starts the first validation.
        /// </summary>
        public void LoadSiteLicenseService()
        {
            string ipAddress = ConfigWrapper.Instance.Read("SiteLicenseIP");
            string siteLicenseSite = "http://" + ipAddress + "/SiteLicenseServer/LicenseService.svc";
            m_licenseService = new LicenseServiceClient("CustomBinding_LicenseService", siteLicenseSite);
            // Each call made through this client may take up to ten minutes.
            m_licenseService.InnerChannel.OperationTimeout = new TimeSpan(0, START_EXPIRE_NOTIFY_DAYS, 0);
            m_licenseService.ValidateCompleted += new EventHandler<ValidateCompletedEventArgs>(SiteActionCompleted);
            m_licenseService.AddServerCompleted += new EventHandler<AddServerCompletedEventArgs>(SiteActionCompleted);
            m_licenseService.AddScannerCompleted += new EventHandler<AddScannerCompletedEventArgs>(AddScannerCompleted);

            ValidateAsync();
        }

        /// <summary>
        /// Runs the service call on a one-shot timer thread; the scanner is added locally only if
        /// the service acknowledges it and the returned licence verifies.
        /// </summary>
        public void AddScannerLicense(int scannerId, string description, string key)
        {
            // HttpContext.Current is captured here because the completion callback runs on another
            // thread, where it would otherwise be unset.
            var context = HttpContext.Current;
            string serverVersion = ConfigWrapper.Instance.Read("ServerVersion");
            var t = new Timer(1);
            // Fires once: an auto-reset 1 ms timer can elapse again before the handler stops it.
            t.AutoReset = false;
            t.Elapsed += new ElapsedEventHandler((sender, e) =>
            {
                ((Timer)sender).Enabled = false;
                m_licenseService.AddScannerAsync(GetComputerName(), serverVersion, scannerId, new Action<ServerLicense>((license) =>
                {
                    HttpContext.Current = context;
                    if (license.Result == LicenseResponseResult.Ack)
                    {
                        if (license.Verify())
                        {
                            ScannerManager.Instance.AddScannerLicense(scannerId, description, key);
                            license.LocalResult = LicenseLocalResult.Valid;
                        }
                    }
                    else
                    {
                        NotifyManager.Instance.RaiseLicensingAlarm(license.Result);
                    }
                    // The returned licence is saved whatever the result, so a rejection also
                    // updates the stored state.
                    SetLicense(license);
                }));
            });
            t.Enabled = true;
        }

        /// <summary>
        /// Fire-and-forget removal on a one-shot timer thread; the service's reply is not read.
        /// </summary>
        public void RemoveScannerLicense(int scannerId)
        {
            var t = new Timer(1);
            // Fires once: an auto-reset 1 ms timer can elapse again before the handler stops it.
            t.AutoReset = false;
            t.Elapsed += new ElapsedEventHandler((sender, e) =>
            {
                ((Timer)sender).Enabled = false;
                m_licenseService.RemoveScannerAsync(scannerId); //ignores results
            });
            t.Enabled = true;
        }

        /// <summary>
        /// Blocking call that returns only the service's verdict; the returned licence is not
        /// saved.
        /// </summary>
        public LicenseResponseResult AddScannerPort(int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel)
        {
            string serverVersion = ConfigWrapper.Instance.Read("ServerVersion");
            ServerLicense license = m_licenseService.AddScannerPort(GetComputerName(), serverVersion, scannerId, portType, portNum, numOfPortsInPanel);
            return license.Result;
        }

        public void RemoveScannerPort(int scannerId, ScannerPortType portType, int portNum)
        {
            m_licenseService.RemoveScannerPort(GetComputerName(), scannerId, portType, portNum);
        }

        /// <summary>
        /// In online mode this returns Ack without contacting the service, and panelLicenseId stays
        /// -1.
        /// </summary>
        public LicenseResponseResult AddPanelToSiteLicense(int panelType, int? architecture, int numOfPorts, out int panelLicenseId)
        {
            panelLicenseId = -1;
            if (IsServerOnlineMode())
            {
                return LicenseResponseResult.Ack;
            }
            string serverVersion = ConfigWrapper.Instance.Read("ServerVersion");
            SiteLicenseManagerAuthorizedPanel panel = new SiteLicenseManagerAuthorizedPanel();
            panel.Type = (ScannerPortType)panelType;
            // The conversion throws InvalidOperationException when architecture is null, so
            // offline callers must pass a value.
            panel.Architecture = (Architecture)(byte)architecture;
            panel.NumOfPorts = numOfPorts;
            ServerLicense license = m_licenseService.AddOfflinePanel(GetComputerName(), serverVersion, panel);
            if (license.Result == LicenseResponseResult.Ack)
            {
                if (license.AuthorizedPanels != null && license.AuthorizedPanels.Length > 0)
                {
                    // Takes the licence id of the first authorized panel returned by the service.
                    panelLicenseId = license.AuthorizedPanels.FirstOrDefault().IDInLicense;
                }
            }
            SetLicense(license);
            return license.Result;
        }

        /// <summary>
        /// Unlike AddPanelToSiteLicense, this has no online-mode check and does not save the
        /// returned licence; panelLicenseId changes only on Ack with panels returned.
        /// </summary>
        public LicenseResponseResult UpdatePanelInSiteLicense(ref int panelLicenseId, int panelServerId, int panelType, int architecture, int numOfPorts)
        {
            SiteLicenseManagerAuthorizedPanel panel = new SiteLicenseManagerAuthorizedPanel();
            panel.Type = (ScannerPortType)panelType;
            panel.Architecture = (Architecture)architecture;
            panel.IDInLicense = panelLicenseId;
            panel.IDInServer = panelServerId;
            panel.NumOfPorts = numOfPorts;
            string serverVersion = ConfigWrapper.Instance.Read("ServerVersion");
            ServerLicense license = m_licenseService.UpdateOfflinePanel(GetComputerName(), serverVersion, panel);
            if (license.Result == LicenseResponseResult.Ack)
            {
                if (license.AuthorizedPanels != null && license.AuthorizedPanels.Length > 0)
                {
                    panelLicenseId = license.AuthorizedPanels.FirstOrDefault().IDInLicense;
                }
            }
            return license.Result;
        }

        /// <summary>
        /// Offline mode only; the removal runs asynchronously and its result is not read.
        /// </summary>
        public void RemovePanelFromSiteLicense(int panelLicenseId)
        {
            if (IsServerOnlineMode())
            {
                return;
            }
            m_licenseService.RemoveOfflinePanelAsync(panelLicenseId); //ignores results
        }

        public void RemoveAllPanelsFromSiteLicense()
        {
            if (IsServerOnlineMode())
            {
                return;
            }
            // Local panel licence ids are erased before the remote call, so they are cleared even
            // when that call throws.
            PanelManager.Instance.ErasePanelsSiteLicenseID();
            try
            {
                m_licenseService.RemoveOfflinePanelsOfServer(GetComputerName());
            }
            catch (System.Exception ex)
            {
                //can ignore exception when deleting panels from sitelicense since we erase the panel anyway on DB cleanup
            }
        }

        /// <summary>
        /// Writes the serialized licence to the newest General row through the LicenseSet stored
        /// procedure, then updates cached state and panel ids from it.
        /// </summary>
        private void SaveLicense(ServerLicense serverLicense)
        {
            var bytes = serverLicense.SerializeLicense();

            using (WebEntityWrapper wrap = new WebEntityWrapper())
            {
                WebEntities context = wrap.Context;
                EntityConnection conn = (EntityConnection)context.Connection;
                // The entity connection is opened by hand because the stored procedure runs
                // through a raw EntityCommand.
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (EntityCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "WebEntities.LicenseSet";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    General general = context.General.OrderByDescending(g => g.Id).FirstOrDefault();
                    cmd.Parameters.AddWithValue("Id", general.Id);
                    cmd.Parameters.AddWithValue("License", bytes);
                    cmd.ExecuteScalar();

                    // A licence marked NAckSiteLicenseCorrupted is stored but does not update the
                    // keys, site id or retry period.
                    if (serverLicense.Result != LicenseResponseResult.NAckSiteLicenseCorrupted)
                    {
                        if (serverLicense.RetryPeriod > 0)
                        {
                            general.RetryPeriod = serverLicense.RetryPeriod;
                            // Updating the field changes the timer's interval between validations
                            // from the next tick onward.
                            m_retryPeriod = serverLicense.RetryPeriod;
                        }
                        m_dashboardKey = serverLicense.DashboardKey;
                        m_dataCenterKey = serverLicense.DataCenterKey;
                        m_siteId = serverLicense.SiteID;
                    }

                    bool orgIsServerOnlineMode = IsServerOnlineMode();
                    if (orgIsServerOnlineMode != serverLicense.IsServerOnlineMode)
                    {
                        // Going from offline to online drops the panels' site licence ids and
                        // raises an alarm about the transition.
                        if (serverLicense.IsServerOnlineMode)
                        {
                            PanelManager.Instance.ErasePanelsSiteLicenseID();
                            NotifyManager.Instance.RaiseGeneralAlarm(TranslationManager.GetAlarm("Alarm_OfflineToOnlineTransition"), DateTime.Now, TranslationManager.GetAlarm("AlarmDetails_OfflineToOnlineTransition"));
                        }
                    }
                    if (serverLicense.IsServerOnlineMode == false)
                    {
                        if (serverLicense.AuthorizedPanels != null && serverLicense.AuthorizedPanels.Length > 0)
                        {
                            PanelManager.Instance.UpdatePanelsSiteLicenseID(serverLicense.AuthorizedPanels);
                        }
                    }
                    // Validate again with the panels if license mode has changed from online to offline
                    if (orgIsServerOnlineMode != serverLicense.IsServerOnlineMode && serverLicense.IsServerOnlineMode == false)
                    {
                        // The flag must change before Validate, because Validate sends panels only
                        // when IsServerOnlineMode is false; the reply then reaches SaveLicense
                        // again.
                        m_isServerOnlineMode = serverLicense.IsServerOnlineMode;
                        Validate();
                    }
                    else
                    {
                        m_isServerOnlineMode = serverLicense.IsServerOnlineMode;
                    }

                    try
                    {
                        // A failed save skips LicenseUpdated and removes duplicate pending change
                        // records instead.
                        ChangeMonitor.Instance.SetChange(context, general, ChangeStatus.Update);
                        context.SaveChanges();
                        if (LicenseUpdated != null)
                        {
                            LicenseUpdated();
                        }
                    }
                    catch (Exception ex) { ChangeMonitor.Instance.DeleteDuplicateChanges(context); }
                }
            }
        }

        /// <summary>
        /// Reads the stored licence of the newest General row through LicenseGet; a database null
        /// gives null, which callers treat as no licence.
        /// </summary>
        public ServerLicense GetOldLicense()
        {
            using (WebEntityWrapper wrap = new WebEntityWrapper())
            {
                WebEntities context = wrap.Context;
                EntityConnection conn = (EntityConnection)context.Connection;
                if (conn.State != System.Data.ConnectionState.Open)
                {
                    conn.Open();
                }
                using (EntityCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "WebEntities.LicenseGet";
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    General general = context.General.OrderByDescending(g => g.Id).FirstOrDefault();
                    cmd.Parameters.AddWithValue("Id", general.Id);
                    object res = cmd.ExecuteScalar();
                    if (res is DBNull)
                    {
                        return null;
                    }
                    return ServerLicense.DeserializeLicense((byte[])res);
                }
            }
        }

        /// <summary>
        /// Returns the newest General row with SiteState and LocalState filled in from the stored
        /// licence; these values are set in memory and nothing is saved here.
        /// </summary>
        public General GetGeneral()
        {
            using (WebEntityWrapper wrap = new WebEntityWrapper())
            {
                WebEntities context = wrap.Context;
                General general = context.General.OrderByDescending(g => g.Id).FirstOrDefault();
                ServerLicense license = GetOldLicense();
                if (license == null)
                {
                    general.SiteState = LicenseResponseResult.NAckNoLicense;
                    general.LocalState = LicenseLocalResult.NoLicense;
                }
                else
                {
                    general.LocalState = license.LocalResult;
                    general.SiteState = license.Result;
                }
                return general;
            }
        }

        /// <summary>
        /// ToDictionary throws if two scanner licences share a ScannerHWID.
        /// </summary>
        private int[] GetScannerIds()
        {
            using (WebEntityWrapper wrap = new WebEntityWrapper())
            {
                WebEntities context = wrap.Context;
                var scannerIDsDictionary = context.ScannerLicenses.ToDictionary(a => a.ScannerHWID);
                int[] scannerIds = scannerIDsDictionary.Keys.ToArray();
                return scannerIds;
            }
        }

        /// <summary>
        /// Maps each licensed scanner's hardware id to its ports that belong to a panel; a scanner
        /// with no such ports maps to an empty array.
        /// </summary>
        private Dictionary<int, SiteLicenseManagerPort[]> GetScannersAndPorts()
        {
            using (WebEntityWrapper wrap = new WebEntityWrapper())
            {
                WebEntities context = wrap.Context;
                Dictionary<int, SiteLicenseManagerPort[]> scannersAndPorts = new Dictionary<int, SiteLicenseManagerPort[]>();
                // Only ports attached to a panel are loaded, with their scanner licences, so the
                // per-scanner filter below runs in memory.
                List<ScannerPort> scannerPorts = context.ScannerPorts.Include("BasePanel").Include("Scanner.ScannerLicense").Where(p => p.BasePanel != null).ToList();
                var scannerIDsDictionary = context.ScannerLicenses.ToDictionary(a => a.ScannerHWID);
                int[] scannerIds = scannerIDsDictionary.Keys.ToArray();

                foreach (var scannerId in scannerIds)
                {
                    if (!scannersAndPorts.ContainsKey(scannerId))
                    {
                        scannersAndPorts.Add(scannerId, GetPortsArray(scannerPorts.Where(s => s.Scanner.ScannerLicense.ScannerHWID == scannerId)));
                    }
                    else
                    {
                        scannersAndPorts[scannerId] = GetPortsArray(scannerPorts.Where(s => s.Scanner.ScannerLicense.ScannerHWID == scannerId));
                    }
                }
                return scannersAndPorts;
            }
        }

        /// <summary>
        /// Ports whose scanner Architecture is 0 and whose Type is 1 are left out; each remaining
        /// port carries its panel's port count.
        /// </summary>
        private SiteLicenseManagerPort[] GetPortsArray(IEnumerable<ScannerPort> scannerPorts)
        {
            List<SiteLicenseManagerPort> ports = new List<SiteLicenseManagerPort>();
            foreach (ScannerPort item in scannerPorts)
            {
                if (!(item.Scanner.Architecture == 0 && item.Type == 1))
                {
                    SiteLicenseManagerPort sitePort = new SiteLicenseManagerPort();
                    sitePort.Num = item.PortNum;
                    sitePort.Type = (ScannerPortType)item.Type;
                    sitePort.NumOfPortsInPanel = item.BasePanel.NumOfPorts;
                    ports.Add(sitePort);
                }
            }

            return ports.ToArray();
        }

        /// <summary>
        /// Lists every panel in the rack equipment for offline validation; a panel with no site
        /// licence id is sent with 0.
        /// </summary>
        private SiteLicenseManagerAuthorizedPanel[] GetPanels()
        {
            using (WebEntityWrapper wrap = new WebEntityWrapper())
            {
                WebEntities context = wrap.Context;
                List<SiteLicenseManagerAuthorizedPanel> panels = new List<SiteLicenseManagerAuthorizedPanel>();
                List<BasePanel> basePanels = context.RackEquipment.OfType<BasePanel>().ToList();
                foreach (var panel in basePanels)
                {
                    SiteLicenseManagerAuthorizedPanel panelObj = new SiteLicenseManagerAuthorizedPanel();
                    panelObj.IDInServer = panel.EquipID;
                    panelObj.Type = (ScannerPortType)panel.PanelType;
                    panelObj.Architecture = (Architecture)panel.Architecture;
                    panelObj.NumOfPorts = panel.NumOfPorts;
                    panelObj.IDInLicense = (panel.PanelIDInSiteLicense == null) ? 0 : panel.PanelIDInSiteLicense.Value;
                    panels.Add(panelObj);
                }

                return panels.ToArray();
            }
        }

        /// <summary>
        /// The machine name identifies this server in every call to the licence service.
        /// </summary>
        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        #endregion

        #region Singleton

        /// <summary>
        /// Returns the instance created when the type is initialized; that constructor has already
        /// started the timer and the first validation.
        /// </summary>
        public static LicensingManager Instance
        {
            get
            { return m_Instanse; }
        }
        #endregion
    }
}
