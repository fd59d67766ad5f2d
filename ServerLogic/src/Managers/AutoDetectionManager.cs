/*
 * Tracks, per auto-detect scanner, ports reported on two panel sides and turns matching pairs into
 * patch cords. AddPort files a contact panel port under PPports when its panel type is 0 and under
 * CCports otherwise. Once a second, a background thread takes the first active copper pair (or
 * else fiber pair) of each scanner. If both ports' front state is Used, it calls
 * PortConnectionManager.AddPatchCordsByAutoDetect, and it marks ports Removed so CleanPorts can
 * drop them in the same pass. Every manager method that touches the scanner dictionary holds the
 * write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using ServerLogic.Models;
using Port = ServerLogic.Models.Port;

namespace ServerLogic.Managers
{
    public class AutoDetectPort
    {
        public int PortId { get; set; }
        public PanelHWType HwType { get; set; }
        public DateTime Timestamp { get; set; }
        /// <summary>
        /// Marks an entry for deletion by the next CleanPorts; until then it is excluded from
        /// IsEmpty and from the copper and fiber getters.
        /// </summary>
        public bool Removed { get; set; }

        public AutoDetectPort(int id, PanelHWType hwType)
        {
            PortId = id;
            HwType = hwType;
        }
    }

    public class AutoDetectionManager
    {
        #region Instance

        /// <summary>
        /// Created eagerly with the type, so the first use of Instance loads scanners and starts
        /// the detection thread.
        /// </summary>
        private static AutoDetectionManager _instanse = new AutoDetectionManager();

        public static AutoDetectionManager Instance
        {
            get { return _instanse; }
        }
        #endregion

        /// <summary>
        /// Only ever taken in write mode here, so all callers, including read-only ones, run one at
        /// a time.
        /// </summary>
        private ReaderWriterLock _locker = new ReaderWriterLock();
        /// <summary>
        /// Keyed by the scanner's EquipID; each value holds that scanner's pending ports on both
        /// sides.
        /// </summary>
        private Dictionary<int, DetectedPorts> _detectedPortsByScanner = new Dictionary<int, DetectedPorts>();

        private Thread _autoDetectionThread;


        /// <summary>
        /// Scanners are loaded before the thread is created, so the first detection pass already
        /// sees them.
        /// </summary>
        private AutoDetectionManager()
        {
            LoadScanners();
            InitThread();
        }

        #region Thread Operations
        /// <summary>
        /// The thread is a background thread, so it does not keep the process alive; culture is set
        /// before Start.
        /// </summary>
        private void InitThread()
        {
            _autoDetectionThread = new Thread(Run);
            _autoDetectionThread.Name = "AutoDetectionThread";
            _autoDetectionThread.IsBackground = true;
            ConfigurationManager.Instance.SetCulture(_autoDetectionThread);
            _autoDetectionThread.Start();
        }

        /// <summary>
        /// Starts a fresh thread only when the previous one has ended, for example after
        /// StopThread.
        /// </summary>
        public void ResumeThread()
        {
            if (!_autoDetectionThread.IsAlive)
            {
                InitThread();
            }
        }

        public void StopThread()
        {
            if (_autoDetectionThread.IsAlive)
            {
                _autoDetectionThread.Abort();
            }
        }

        /// <summary>
        /// Any exception is logged and the loop goes on, so one bad pass does not stop detection.
        /// </summary>
        private void Run()
        {
            while (true)
            {
                try
                {
                    // Detection runs before cleaning so ports flagged during this pass are removed
                    // in the same iteration.
                    DetectPatchCords();
                    CleanPorts();
                }
                catch (Exception ex)
                {
                    CommonServersLib.LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// At most one pair is handled per scanner per pass. Copper is preferred; if either side
        /// lacks an active copper port the fiber pair is tried, and copper is never paired with
        /// fiber. Example: PP holds only copper and CC holds only fiber, so both pairs are
        /// incomplete and the scanner is skipped.
        /// </summary>
        private void DetectPatchCords()
        {
            using (new Locker(_locker, LockerType.Write))
            {
                using (var entWrap = new WebEntityWrapper())
                {
                    WebEntities ent = entWrap.Context;
                    foreach (DetectedPorts detectedPorts in _detectedPortsByScanner.Values)
                    {
                        if (!detectedPorts.IsEmpty)
                        {
                            AutoDetectPort ppPort = detectedPorts.PPportCopper;
                            AutoDetectPort ccPort = detectedPorts.CCportCopper;

                            if (ppPort == null || ccPort == null)
                            {
                                ppPort = detectedPorts.PPportFiber;
                                ccPort = detectedPorts.CCportFiber;

                                if (ppPort == null || ccPort == null)
                                {
                                    continue;
                                }
                            }

                            // A port missing from the store is flagged so the next pass moves on
                            // to the next candidate on that side.
                            var ppSidePort = ContactPanelPort.GetPort(ppPort.PortId);
                            var ccSidePort = ContactPanelPort.GetPort(ccPort.PortId);

                            if (ppSidePort == null)
                            {
                                ppPort.Removed = true;
                                continue;
                            }
                            if (ccSidePort == null)
                            {
                                ccPort.Removed = true;
                                continue;
                            }


                            //Key: (Back Side) (Left Side) (Right Side)
                            // P: Patch Panel
                            // C: Contact Panel
                            //
                            //Use Front State of the Ports instead of Status for the below cases.

                            ppSidePort.RefreshFrontState(ent, null, false);
                            ccSidePort.RefreshFrontState(ent, null, false);

                            // A side whose front is not Used is dropped as a candidate while the
                            // other side stays. Example: PP used, CC unused, so only the CC entry
                            // is flagged and the PP port waits for a later CC port.
                            ppPort.Removed = ppSidePort.Front != Port.FrontState.Used;
                            ccPort.Removed = ccSidePort.Front != Port.FrontState.Used;

                            if (ppSidePort.Front == Port.FrontState.Used && ccSidePort.Front == Port.FrontState.Used)
                            {
                                PortConnectionManager.AddPatchCordsByAutoDetect(ppSidePort, ccSidePort);
                                ppPort.Removed = true;
                                ccPort.Removed = true;
                            }

                        }
                    }
                }
            }
        }

        private void CleanPorts()
        {
            using (new Locker(_locker, LockerType.Write))
            {
                foreach (DetectedPorts detectedPorts in _detectedPortsByScanner.Values)
                {
                    detectedPorts.CleanPorts();
                }
            }
        }
        #endregion

        /// <summary>
        /// Rebuilds the dictionary from scratch, so ports detected before the reload are discarded.
        /// The Contains check skips repeated EquipIDs.
        /// </summary>
        public void LoadScanners()
        {
            using (new Locker(_locker, LockerType.Write))
            {
                _detectedPortsByScanner.Clear();

                using (var entWarp = new WebEntityWrapper())
                {
                    foreach (Scanner s in entWarp.Context.RackEquipment.OfType<Scanner>().Where(s => s.IsAutoDetect == true))
                    {
                        if (!_detectedPortsByScanner.Keys.Contains(s.EquipID))
                        {
                            _detectedPortsByScanner.Add(s.EquipID, new DetectedPorts());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An already tracked scanner keeps its existing port lists.
        /// </summary>
        public void AddScanner(int scannerId)
        {
            using (new Locker(_locker, LockerType.Write))
            {
                if (!_detectedPortsByScanner.Keys.Contains(scannerId))
                {
                    _detectedPortsByScanner.Add(scannerId, new DetectedPorts());
                }
            }
        }

        /// <summary>
        /// Dropping the scanner also drops its pending ports immediately, without waiting for
        /// CleanPorts.
        /// </summary>
        public void RemoveScanner(int scannerId)
        {
            using (new Locker(_locker, LockerType.Write))
            {
                if (_detectedPortsByScanner.Keys.Contains(scannerId))
                {
                    _detectedPortsByScanner.Remove(scannerId);
                }
            }
        }


        /// <summary>
        /// Ports are only flagged here; they leave the lists on the next CleanPorts pass.
        /// </summary>
        public void RemovePorts(int scannerId)
        {
            using (new Locker(_locker, LockerType.Write))
            {
                if (_detectedPortsByScanner.Keys.Contains(scannerId))
                {
                    DetectedPorts detectedPorts = _detectedPortsByScanner[scannerId];
                    detectedPorts.PPports.ForEach(p => p.Removed = true);
                    detectedPorts.CCports.ForEach(p => p.Removed = true);
                }
            }
        }

        /// <summary>
        /// Adds the port to detecteds list according to its side.
        /// </summary>
        public void AddPort(Port port, int scannerId)
        {
            // Ignored when the port is not a contact panel port, has Architecture 1, or its
            // scanner is not tracked. Port IDs are not checked for duplicates, so one port can be
            // added twice.
            using (new Locker(_locker, LockerType.Write))
            {
                if (!(port is ContactPanelPort))
                {
                    return;
                }

                if ((port as ContactPanelPort).Architecture == 1)
                {
                    return;
                }

                if (!_detectedPortsByScanner.Keys.Contains(scannerId))
                {
                    return;
                }

                DetectedPorts detectedPortsObject = _detectedPortsByScanner[scannerId];

                // Panel type 0 selects the PP side; any other type goes to the CC side. The port's
                // HwType is narrowed through byte before the enum cast.
                if ((port as ContactPanelPort).GetPanel().PanelType == 0)
                {
                    detectedPortsObject.PPports.Add(new AutoDetectPort(port.PortId, (PanelHWType)(byte)port.HwType));
                }
                else
                {
                    detectedPortsObject.CCports.Add(new AutoDetectPort(port.PortId, (PanelHWType)(byte)port.HwType));
                }
            }
        }

        /// <summary>
        /// Finds the scanner through the panel's scanner port reference, returning silently when
        /// the panel has no scanner port key. This lookup runs outside the lock; only the overload
        /// it calls takes it.
        /// </summary>
        public void RemovePort(Port port)
        {
            if (!(port is ContactPanelPort))
            {
                return;
            }

            if ((port as ContactPanelPort).GetPanel().ScannerPortReference.EntityKey == null)
            {
                return;
            }

            WebEntities.LoadReference((port.RackEquipment as ContactPanel).ScannerPortReference);

            // The scanner ID is the first value of the scanner reference's entity key, parsed as
            // an int.
            int scannerId =
                int.Parse(
                    ((port.RackEquipment as ContactPanel).ScannerPort.ScannerReference.EntityKey.EntityKeyValues[0]).Value
                        .ToString());

            RemovePort(port, scannerId);
        }
        /// <summary>
        /// PP entries are searched first and the method returns on a match, so a CC entry with the
        /// same ID stays. In each list only the first matching entry is flagged.
        /// </summary>
        public void RemovePort(Port port, int scannerId)
        {
            using (new Locker(_locker, LockerType.Write))
            {
                if (!(port is ContactPanelPort))
                {
                    return;
                }

                if (!_detectedPortsByScanner.Keys.Contains(scannerId))
                {
                    return;
                }

                DetectedPorts detectedPortsObject = _detectedPortsByScanner[scannerId];
                AutoDetectPort autoDetectPort = detectedPortsObject.PPports.FirstOrDefault(p => p.PortId == port.PortId);

                if (autoDetectPort != null)
                {
                    autoDetectPort.Removed = true;
                    return;
                }

                autoDetectPort = detectedPortsObject.CCports.FirstOrDefault(p => p.PortId == port.PortId);

                if (autoDetectPort != null)
                {
                    autoDetectPort.Removed = true;
                }
            }
        }

        public class DetectedPorts
        {
            public List<AutoDetectPort> PPports { get; set; }
            public List<AutoDetectPort> CCports { get; set; }

            /// <summary>
            /// True when either side has no active port, because a pair needs one on each side.
            /// Example: two active PP ports and none in CC gives true.
            /// </summary>
            public bool IsEmpty
            {
                get
                {
                    return PPports.Count(p => !p.Removed) == 0 || CCports.Count(p => !p.Removed) == 0;
                }
            }

            /// <summary>
            /// Each getter returns the first active entry in insertion order, so the earliest
            /// detected port is paired first.
            /// </summary>
            public AutoDetectPort PPportCopper
            {
                get { return PPports.FirstOrDefault(p => !p.Removed && p.HwType == PanelHWType.Copper); }
            }
            public AutoDetectPort CCportCopper
            {
                get { return CCports.FirstOrDefault(p => !p.Removed && p.HwType == PanelHWType.Copper); }
            }
            public AutoDetectPort PPportFiber
            {
                get { return PPports.FirstOrDefault(p => !p.Removed && p.HwType == PanelHWType.FiberOptics); }
            }
            public AutoDetectPort CCportFiber
            {
                get { return CCports.FirstOrDefault(p => !p.Removed && p.HwType == PanelHWType.FiberOptics); }
            }

            public DetectedPorts()
            {
                PPports = new List<AutoDetectPort>();
                CCports = new List<AutoDetectPort>();
            }

            public void RemovePPPort(AutoDetectPort p)
            {
                PPports.Remove(p);
            }
            public void RemoveCCPort(AutoDetectPort p)
            {
                CCports.Remove(p);
            }
            /// <summary>
            /// The predicate skips null entries instead of throwing on them.
            /// </summary>
            public void CleanPorts()
            {
                PPports.RemoveAll(p => p != null && p.Removed);
                CCports.RemoveAll(p => p != null && p.Removed);
            }
        }
    }


}
