/*
 * Keeps an in-memory cache of scanner objects keyed by license hardware ID, loaded from the
 * database when the singleton is created, and routes queries, edits and commands for scanners
 * through it. Each database operation opens its own WebEntityWrapper context. Live fields such as
 * State, EstScanTime, LastComm, Key and queued commands live on the cached instances. Lookups by
 * equipment ID either search the cached values or read the hardware ID from the database first.
 */
namespace ServerLogic
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using CommonServersLib.Translations;
    using SnmpProxyAPI;
    using ServerLogic.Managers;
    using ServerLogic.Models;
    using ServerLogic.Security;
    using System.Data.Objects;

    public class ScannerManager
    {
        /// <summary>
        /// Set by the static initializer, so the first access to Instance runs Init and a full
        /// database load of scanners.
        /// </summary>
        private static ScannerManager m_Instanse = new ScannerManager();

        /// <summary>
        /// Keyed by ScannerLicense.ScannerHWID, not by EquipID; methods that take an equipment ID
        /// search the values or map it through the database.
        /// </summary>
        public Dictionary<int, Scanner> m_scanners;
        private ReaderWriterLock m_locker = new ReaderWriterLock();

        #region Init

        private ScannerManager()
        {
            Init();
        }

        private void Init()
        {
            m_scanners = new Dictionary<int, Scanner>();
            LoadScanners();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Any state other than Off counts as online, so on an unchanged cache OnlineNum plus
        /// OfflineNum equals the number of cached scanners.
        /// </summary>
        public int OnlineNum
        {
            get
            {
                using (new Locker(m_locker, LockerType.Read))
                {
					return m_scanners.Count(s => s.Value.State != ScannerState.Off);
                }
            }
        }

        public int OfflineNum
        {
            get
            {
                using (new Locker(m_locker, LockerType.Read))
                {
                    return m_scanners.Count(s => s.Value.State == ScannerState.Off);
                }
            }
        }


        public static ScannerManager Instance
        {
            get { return m_Instanse; }
        }

        #endregion

        /// <summary>
        /// Copies the cached State and EstScanTime onto a scanner read from the database, so
        /// callers see current values. The hardware ID is read from the license reference's entity
        /// key, which must be set. A scanner that is not in the cache is left unchanged.
        /// </summary>
        public void ReplaceFields(Scanner scanner)
        {
            int scannerHWID = (int)scanner.ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value;
            using (new Locker(m_locker, LockerType.Read))
            {
                if (m_scanners.ContainsKey(scannerHWID))
                {
                    scanner.State = (ScannerState)m_scanners[scannerHWID].State;
                    scanner.EstScanTime = m_scanners[scannerHWID].EstScanTime;
                }
            }
        }

        /// <summary>
        /// Rebuilds the cache from every Scanner row. Each scanner gets its license and commands
        /// loaded and its Key set from the license activation key, and is then detached so it
        /// outlives the context. The write lock is taken once per scanner, so readers can see a
        /// partly filled cache. When two rows share a hardware ID, the first one read is kept. An
        /// exception is logged and ends the load, leaving whatever was added so far.
        /// </summary>
        public void LoadScanners()
        {
            try
            {
                using (WebEntityWrapper webEntity = new WebEntityWrapper())
                {
                    WebEntities context = webEntity.Context;
                    ObjectQuery<Scanner> scanners = context.RackEquipment.OfType<Scanner>();
                    // Emptied before the query runs, so a failure leaves a smaller cache rather
                    // than the previous one.
                    m_scanners.Clear();
                    foreach (var scanner in scanners)
                    {
						using (new Locker(m_locker, LockerType.Write))
						{
							scanner.ScannerLicenseReference.Load();
							int scannerHWID = (int)scanner.ScannerLicenseReference.EntityKey.EntityKeyValues[0].Value;
							scanner.LoadCommands();
							scanner.Key = scanner.ScannerLicense.ActivationKey;
							if (!m_scanners.ContainsKey(scannerHWID))
							{
								m_scanners.Add(scannerHWID, scanner);
							}
                            context.Detach(scanner);
						}
                    }
                }
            }
            catch (Exception e)
            {
				LogManager.AddLog(Category.General, LogCategory.Scanner, string.Format("{0}", e.Message), null, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when a license already exists for the ID. The Guid
        /// constructor throws FormatException for a key that is not a GUID. Keys are stored in
        /// Guid's default lowercase hyphenated form, so the same GUID written in braces or upper
        /// case is stored identically.
        /// </summary>
        public ScannerLicense AddScannerLicense(int scannerHwID, string description, string key)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
                var existing = context.ScannerLicenses.FirstOrDefault(sl => sl.ScannerHWID == scannerHwID);
                if (existing != null)
                {
                    throw new InvalidOperationException("Scanner " + scannerHwID + " license exists");
                }
				// The ScannerLicense status message is set here and cleared near the end; an
				// exception in between leaves it set.
				StatusLogManager.AddMessage(StatusLogCategory.ScannerLicense);
                ScannerLicense scannerLicense = new ScannerLicense();
                scannerLicense.ScannerHWID = scannerHwID;					
                scannerLicense.ActivationKey = new Guid(key).ToString();
                scannerLicense.Description = description;
                context.AddToScannerLicenses(scannerLicense);
                context.SaveChanges();
                ChangeMonitor.Instance.SetChange(context, scannerLicense, ChangeStatus.Insert);
                LogManager.AddLog(Category.User, LogCategory.Scanner, string.Format(TranslationManager.GetLog("Log_ScannerAdded"), scannerLicense.ScannerHWID), UserManager.GetCurrentUser(context), TraceEventType.Information);
				StatusLogManager.ClearMessage(StatusLogCategory.ScannerLicense);
				// Saves again so that changes made to this context after the first SaveChanges are
				// stored too.
				context.SaveChanges();
                return scannerLicense;
            }
        }

        /// <summary>
        /// scannerID is matched against ScannerHWID. A bound scanner is first passed to
        /// DeleteScanner, which drops its ports, connections and cache entry in its own context.
        /// The scanner row is then deleted here, before the license. Throws
        /// InvalidOperationException when no license has that ID.
        /// </summary>
        public void DeleteScannerLicense(int scannerID)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
                ScannerLicense scannerLicense = context.ScannerLicenses.Include("Scanner").FirstOrDefault(s => s.ScannerHWID == scannerID);
                if (scannerLicense == null)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("ScannerLicense_NotExists"), scannerID));
                }
                if (scannerLicense.Scanner != null)
                {
                    DeleteScanner(scannerLicense.Scanner.EquipID, true);
                    ChangeMonitor.Instance.SetChange(context, scannerLicense.Scanner, ChangeStatus.Delete);
                    context.DeleteObject(scannerLicense.Scanner);
                    context.SaveChanges();
                }
                ChangeMonitor.Instance.SetChange(context, scannerLicense, ChangeStatus.Delete);
                context.DeleteObject(scannerLicense);
                context.SaveChanges();
                LogManager.AddLog(Category.User, LogCategory.Scanner, string.Format(TranslationManager.GetLog("Log_ScannerDeleted"), scannerID), UserManager.GetCurrentUser(context), TraceEventType.Information);
            }
        }

        /// <summary>
        /// Each bound scanner gets live state and estimated scan time from the cache through
        /// ReplaceFields.
        /// </summary>
        public List<ScannerLicense> GetScannerLicenses()
        {
			List<ScannerLicense> licenses;
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
				licenses = context.ScannerLicenses.Include("Scanner").ToList();

				foreach (var license in licenses)
				{
					if (license.Scanner != null)
					{
						ReplaceFields(license.Scanner);
					}
				}
				return licenses;
            }
        }

        /// <summary>
        /// Returns the hardware IDs of licenses that have no scanner bound.
        /// </summary>
        public List<int> GetFreeScannersIds()
        {
        	using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
				List<ScannerLicense> results = context.ScannerLicenses.Include("Scanner").Where(sl => (sl.Scanner == null)).ToList();
		        List<int> scannerIds = new List<int>();
				foreach (var scannerLicense in results)
				{
					scannerIds.Add(scannerLicense.ScannerHWID);
				}
				return scannerIds;
            }
        }

		/// <summary>
		/// Returns the license only while no scanner is bound to it; returns null when a scanner is
		/// bound or no license exists.
		/// </summary>
		public ScannerLicense GetFreeScannerLicense(int id)
		{
			ScannerLicense scannerLicense = null;
			using (WebEntityWrapper webEntity = new WebEntityWrapper())
			{
				WebEntities context = webEntity.Context;
				scannerLicense = context.ScannerLicenses.Where(sl => sl.Scanner == null && sl.ScannerHWID == id).FirstOrDefault();
			}
			return scannerLicense;
		}

        /// <summary>
        /// Only checks that a license exists for the hardware ID on scanner.ScannerLicense and then
        /// caches the scanner; no scanner row is written here. The cache key and Key come from the
        /// passed-in license object, not from the one just queried.
        /// </summary>
        public Scanner AddScanner(Scanner scanner)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
                ScannerLicense scannerLicense = context.ScannerLicenses.FirstOrDefault(s => s.ScannerHWID == scanner.ScannerLicense.ScannerHWID);
                if (scannerLicense == null)
                {
                    throw new InvalidOperationException(string.Format(TranslationManager.GetException("ScannerLicense_NotExists"), scanner.ScannerLicense.ScannerHWID));
                }
				AddToDictionary(scanner.ScannerLicense, scanner, context);
                return scanner;
            }
        }

		/// <summary>
		/// Does nothing when the hardware ID is already cached. Otherwise calls Init, stores the
		/// scanner and copies the activation key into Key, which GetScanner compares with the key
		/// the scanner presents.
		/// </summary>
		public void AddToDictionary(ScannerLicense scannerLicense, Scanner scanner, WebEntities context)
		{
			if (!m_scanners.Keys.Contains(scannerLicense.ScannerHWID))
            {
                using (new Locker(m_locker, LockerType.Write))
                {
					scanner.Init();
                    m_scanners.Add(scannerLicense.ScannerHWID, scanner);
					m_scanners[scannerLicense.ScannerHWID].Key = scannerLicense.ActivationKey;
                }
            }
		}

		/// <summary>
		/// An ID that is not cached is ignored.
		/// </summary>
		public void RemoveFromDictionary(int scannerID)
		{
            if (m_scanners.Keys.Contains(scannerID))
            {
                using (new Locker(m_locker, LockerType.Write))
                {
                    m_scanners.Remove(scannerID);
                }
            }
 
		}

		public void ClearDictionary()
		{
			using (new Locker(m_locker, LockerType.Write))
			{
				m_scanners.Clear();
			}
		}

        /// <summary>
        /// Returns the cached instance only when its Key equals activationKey and the reported type
        /// fits. A key match stamps LastComm before the type checks, so a scanner rejected later
        /// still has its LastComm updated. For size, a 48-port scanner needs every SizeMask bit
        /// clear and an 8-port scanner needs those bits to equal Size8; any other port count skips
        /// the size check. Returns null on any mismatch or when the ID is not cached.
        /// </summary>
        public Scanner GetScanner(int scannerID, string activationKey, ScannerProperties scannerType)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
                Scanner scanner = null;
                if (m_scanners.Keys.Contains(scannerID))
                {
                    using (new Locker(m_locker, LockerType.Write))
                    {
                        if (m_scanners[scannerID] != null)
                        {
                            scanner = m_scanners[scannerID];
                            if (m_scanners[scannerID].Key == activationKey)
                            {
								m_scanners[scannerID].LastComm = DateTime.Now;
                            }
                            else
                            {
                                return null;
                            }
							// Only bit 0 of scannerType is compared: for example, 0x3 & 0x1 = 1,
							// which matches only Architecture 1. A mismatch raises a conflict
							// alarm, while the size check below fails without one.
							if ((int)m_scanners[scannerID].Architecture != ((int)scannerType & 0x1))
							{
								NotifyManager.Instance.RaiseScannerConflictAlarm(m_scanners[scannerID].EquipID);
								return null;
							}
							if ((m_scanners[scannerID].NumOfPorts == 48 && (scannerType & ScannerProperties.SizeMask) != 0) 
								|| (m_scanners[scannerID].NumOfPorts == 8 && (scannerType & ScannerProperties.SizeMask) != ScannerProperties.Size8))
							{
								return null;
							}
                        }
                    }
                }
				return scanner;
            }
        }

		/// <summary>
		/// Maps an equipment ID to its hardware ID through the database and returns the cached
		/// instance rather than the entity. If that hardware ID is not cached, the dictionary
		/// indexer throws KeyNotFoundException. Returns null when no scanner row has that EquipID.
		/// </summary>
		public Scanner GetScanner(int scannerEquipID, WebEntities context)
		{
            Scanner scanner = context.RackEquipment.OfType<Scanner>().Include("ScannerLicense").FirstOrDefault(s => s.EquipID == scannerEquipID);
            if (scanner != null)
            {
                using (new Locker(m_locker, LockerType.Read))
                {
                    scanner = m_scanners[scanner.ScannerLicense.ScannerHWID];
                }
                return scanner;
            }
            return null;
		}

		/// <summary>
		/// When nothing matches, FirstOrDefault yields a default pair, whose Value is null.
		/// </summary>
		public Scanner GetScanner(int scannerEquipID)
		{
            using (new Locker(m_locker, LockerType.Read))
            {
                var scanner = m_scanners.FirstOrDefault(s => s.Value.EquipID == scannerEquipID);
                return scanner.Value;
            }
		}

        /// <summary>
        /// Takes an equipment ID. Clears the scanner image, loads the ports and detaches their
        /// connections, deletes ports through the scanner and then any ScannerPorts rows still
        /// linked to it, flags the license as updated and drops the cache entry. The scanner row
        /// itself is not deleted here. Does nothing when no scanner has that ID.
        /// </summary>
        public void DeleteScanner(int scannerID, bool isDeleteWithLicense)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
                Scanner scanner = context.RackEquipment.OfType<Scanner>().Include("ScannerLicense").FirstOrDefault(sc => sc.EquipID == scannerID);
                if (scanner != null)
                {
					scanner.ClearScannerImage(false);
					scanner.Ports.Load();

                    PortConnectionManager.DetachAllConnections(scanner.Ports, context);

                    scanner.DeletePorts(context);
                    foreach (var p in context.ScannerPorts.Where(sc => sc.Scanner.EquipID == scannerID))
                    {
                        context.DeleteObject(p);
                    }

                    ChangeMonitor.Instance.SetChange(context, scanner.ScannerLicense, ChangeStatus.Update);
                    RemoveFromDictionary(scanner.ScannerLicense.ScannerHWID);
                }
            }
        }

        /// <summary>
        /// Copies only IsAutoDetect and Architecture onto the attached entity and leaves saving to
        /// the caller's context. An auto-detect change registers or unregisters the equipment with
        /// AutoDetectionManager. An Architecture change is also written to the cached instance, so
        /// GetScanner's check uses the new value at once. Returns the passed-in scanner, not
        /// equipAttached.
        /// </summary>
        public Scanner UpdateScanner(Scanner scanner, Scanner equipAttached, WebEntities context)
        {
            if (scanner.IsAutoDetect != equipAttached.IsAutoDetect)
            {
                WebEntities.LoadReference(equipAttached.ScannerLicenseReference);
                equipAttached.IsAutoDetect = scanner.IsAutoDetect;
                if (scanner.IsAutoDetect == true)
                {
                    AutoDetectionManager.Instance.AddScanner(scanner.EquipID);
                }
                else
                {
                    AutoDetectionManager.Instance.RemoveScanner(scanner.EquipID);
                }
            }

            if (scanner.Architecture != equipAttached.Architecture)
            {
                WebEntities.LoadReference(equipAttached.ScannerLicenseReference);
                int scannerHWID = equipAttached.ScannerLicense.ScannerHWID;

                equipAttached.Architecture = scanner.Architecture;
                if (m_scanners.Keys.Contains(scannerHWID))
                {
                    using (new Locker(m_locker, LockerType.Write))
                    {
                        var scannerObj = m_scanners[scannerHWID];
                        if (scannerObj != null)
                        {
                            m_scanners[scannerHWID].Architecture = equipAttached.Architecture;
                        }
                    }
                }
            }

            return scanner;
        }

        /// <summary>
        /// Throws when the port does not exist and also when its LedStatus already equals isLedOn,
        /// so repeating the same request fails.
        /// </summary>
        public static void SetScannerPortLed(int ScannerPortId, bool isLedOn)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
                ScannerPort scannerPort = context.ScannerPorts.Include("Scanner").FirstOrDefault(pp => pp.ScannerPortID == ScannerPortId);
                if (scannerPort == null)
                {
                    throw new ArgumentNullException(string.Format(TranslationManager.GetException("ScannerPort_NotExists"), ScannerPortId));
                }
                if (scannerPort.LedStatus == isLedOn)
                {
                    throw new ArgumentNullException("Cannot set panel port " + ScannerPortId + " led to " + (isLedOn ? "On" : "Off"));
                }
                scannerPort.SendLedCommand(isLedOn);
            }
        }

        /// <summary>
        /// The command wrappers below pass their command to AddCommand, which stores it in the
        /// database and queues it on the cached scanner.
        /// </summary>
        public void SetScannerState(int scannerEquipID, ScannerState state)
        {
            SetScannerStateCommand command = new SetScannerStateCommand(state);
            AddCommand(command, scannerEquipID);
        }

        public void PanelScan(int scannerEquipID)
        {
            PanelScanCommand command = new PanelScanCommand();
            AddCommand(command, scannerEquipID);
        }

        public void PatchCordScan(int scannerEquipID)
        {
            PatchCordScanCommand command = new PatchCordScanCommand();
            AddCommand(command, scannerEquipID);
        }

		/// <summary>
		/// Removes the scanner's design patch cords before the rescan command is queued.
		/// </summary>
		public void RescanScannerPatchCords(int scannerEquipID)
		{
			PortConnectionManager.RemoveScannerDesignPatchCords(scannerEquipID);
			RescanScannerPatchCordsCommand command = new RescanScannerPatchCordsCommand();
			AddCommand(command, scannerEquipID);       
		}

		/// <summary>
		/// If the port with this number and type on this scanner is attached to a SmartPanel, that
		/// panel's design patch cords are removed. The rescan command is queued even when no port
		/// or panel is found.
		/// </summary>
		public void RescanPanelPatchCords(int scannerEquipID, int portNum, ScannerPortType portType)
		{
			using (WebEntityWrapper webEntity = new WebEntityWrapper())
			{
				WebEntities context = webEntity.Context;
				ScannerPort scannerPort = context.ScannerPorts.Include("BasePanel").Include("Scanner")
					.FirstOrDefault(p => p.PortNum == portNum && p.Type == (int)portType && p.Scanner.EquipID == scannerEquipID);
				if (scannerPort != null && scannerPort.BasePanel != null && scannerPort.BasePanel is SmartPanel)
				{
					PortConnectionManager.RemovePanelDesignPatchCords(scannerPort.BasePanel.EquipID);
				}
			}
			RescanPanelPatchCordsCommand command = new RescanPanelPatchCordsCommand(portNum, portType);
			AddCommand(command, scannerEquipID);       
		}

        /// <summary>
        /// Stores the command through the scanner entity, then queues it on the cached instance
        /// with the same EquipID. Nothing happens when no scanner row exists. When the scanner is
        /// not cached, only the database copy is made.
        /// </summary>
        public void AddCommand(ScannerCommand command, int scannerEquipId)
        {
            using (WebEntityWrapper webEntity = new WebEntityWrapper())
            {
                WebEntities context = webEntity.Context;
                var scanner = context.RackEquipment.OfType<Scanner>().FirstOrDefault(s => s.EquipID == scannerEquipId);
                if (scanner != null)
                {
                    scanner.AddCommandToDb(command, context);
                    using (new Locker(m_locker, LockerType.Write))
                    {
                        var s = m_scanners.Values.FirstOrDefault(x => x.EquipID == scannerEquipId);
                        if (s != null)
                        {
                            s.AddCommand(command);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Iterates without taking the lock. An exception from one scanner is logged, and the
        /// remaining scanners are skipped for this pass.
        /// </summary>
        public void CheckScanners()
        {
			try
			{
                foreach (var scanner in m_scanners.Values)
                {
                    scanner.CheckState();
                }
			}
			catch (Exception e)
			{
				LogManager.AddLog(Category.General, LogCategory.RackEquipment, string.Format("{0}", e.Message), null, TraceEventType.Error);
			}
        }

    }
}
