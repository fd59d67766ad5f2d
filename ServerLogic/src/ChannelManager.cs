/*
 * Works out the state of a channel, the chain of ports linked by port connections around a given
 * port. GetChannelData walks the connections outward from the port, or rebuilds the chain from a
 * per-port id cache guarded by a reader-writer lock. CalculateChannelState pads the real ports
 * with placeholders to fill a port-type template, folds copper-port scanner statuses into a
 * channel state, and runs a static Calculate handler chosen by name through reflection to mark
 * ports detected or missing and set errors. GetReportChannels builds all channels for reports, and
 * SetOutletServerStatus stores the result on a smart panel port.
 */
using CommonServersLib;
using ServerLogic.Models;
using ServerLogic.Reports;
using ServerLogic.SiteLicenseService;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Data;
using System;
using System.Threading;
using System.Reflection;

namespace ServerLogic
{

    /// <summary>
    /// Singleton: the private constructor and the static Instance field mean every caller shares
    /// one cache and one lock. The static Calculate handlers keep no state of their own and work
    /// only on the Channel and ChannelData passed to them.
    /// </summary>
    public class ChannelManager
    {
        /// <summary>
        /// Scanner and user channel states as they appear in handler names built by
        /// CalculateChannelOnlineState; CHANNEL_PARTIAL, for example, gives the "_Spartial" or
        /// "_Upartial" part of a name such as CalculateC_Spartial_Ufull, so changing a value means
        /// renaming the matching handlers.
        /// </summary>
        private const string CHANNEL_OPEN = "open";
        private const string CHANNEL_PARTIAL = "partial";
        private const string CHANNEL_FULL = "full";

        /// <summary>
        /// Maps every real port id of a channel to that channel's cached ids; each port of one
        /// channel gets its own CachedChannelData instance built from the same ChannelData. Read
        /// under a read lock and changed only under a write lock on _locker.
        /// </summary>
        private Dictionary<int, CachedChannelData> _portsChannelCache;

        /// <summary>
        /// Created by the static initializer, so Instance exists before first use and static
        /// methods such as GetReportChannels can reach the private instance helpers through it.
        /// </summary>
        static ChannelManager _instanse = new ChannelManager();
        public static ChannelManager Instance { get { return _instanse; } }
        /// <summary>
        /// Guards _portsChannelCache: GetCachedChannel takes it for reading, while
        /// UpdateCachedChannel, ClearCachedChannels and UpdateCachedChannels take it for writing.
        /// </summary>
        ReaderWriterLock _locker = new ReaderWriterLock();

        private ChannelManager() 
        {
            _portsChannelCache = new Dictionary<int, CachedChannelData>();
            _locker = new ReaderWriterLock();
        }

        /// <summary>
        /// Builds the channel around port id together with its computed state. refreshPortsState
        /// makes ChannelData reload port states from the context; isPreloaded skips the cache read
        /// and the bulk loading of all ports. Returns null when the port does not exist, because
        /// CalculateChannelState passes a null ChannelData straight through.
        /// </summary>
        public Channel GetChannel(int id, bool refreshPortsState = true, bool isPreloaded = false)
        {
            ChannelData data = GetChannelData(id, refreshPortsState, isPreloaded);
            return CalculateChannelState(data);
        }

        /// <summary>
        /// Returns false only when both channels are found and each holds at least one
        /// SmartPanelPort, so two channels that would each bring a smart panel are rejected. A
        /// channel that cannot be built gives a null list and never causes a rejection. Each call
        /// may fill the cache for ports not cached yet.
        /// </summary>
        public bool ValidateSmartPorts(int portId1, int portId2, bool isPreloaded = false)
        {
            List<Port> ports1 = GetChannelPorts(portId1, isPreloaded);
            List<Port> ports2 = GetChannelPorts(portId2, isPreloaded);

            //if there are smart panels in both channels
            if (ports1 != null && ports2 != null
                && ports1.OfType<SmartPanelPort>().Count() > 0
                && ports2.OfType<SmartPanelPort>().Count() > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the real ports of the channel around id in channel order, with parents loaded,
        /// or null when the port does not exist. A cache hit re-reads the ports by their cached
        /// ids; a miss builds the channel through GetChannelData, which also caches it.
        /// </summary>
        public List<Port> GetChannelPorts(int id, bool isPreloaded = false)
        {

            using (var portWrapper = new WebEntityWrapper())
            {
                var context = portWrapper.Context;

                CachedChannelData data = GetCachedChannel(id);
                if (data != null)
                {
                    // Sorted back by each id's position in the cached id list, as in
                    // GetChannelData; an id no longer in the database simply drops out of the
                    // result.
                    var ports = context.Ports.Where(WebEntities.BuildContainsExpression<Port, int>(p => p.PortId, data.OrderedPorts)).ToList();
                    ports.ForEach(p => p.LoadParent());
                    return ports.OrderBy(p => data.OrderedPorts.IndexOf(p.PortId)).ToList(); ;
                }
                else
                {

                    // refreshPortsState is true here, so port states are reloaded even though only
                    // the port list is returned.
                    ChannelData newData = GetChannelData(id, true, isPreloaded);
                    if (newData != null) return newData.OrderedPorts;

                    return null;
                }
            }

        }


        /// <summary>
        /// Core loader shared by GetChannel and GetChannelPorts. On a cache hit without a preload
        /// request it reads ports and connections by cached ids; otherwise it walks the connections
        /// from the start port and caches the result when nothing was cached yet. Port states are
        /// refreshed last, while the context is still open.
        /// </summary>
        private ChannelData GetChannelData(int id, bool refreshPortsState = true, bool isPreloaded = false)
        {
            using (var portWrapper = new WebEntityWrapper())
            {
                var context = portWrapper.Context;

                List<Port> orderedPorts = null;
                List<PortConnection> channelConnections = null;
                //if ports present in cache and does not request preload set values from cache

                CachedChannelData cachedChannel = GetCachedChannel(id);
                // isPreloaded forces the traversal even for a cached port, so a caller that has
                // already loaded the entities gets connections built from them rather than from
                // cached ids.
                if (!isPreloaded && cachedChannel != null)
                {
                    // The Contains query returns rows in database order, so they are put back
                    // in the channel order of the cache id list.
                    orderedPorts = context.Ports.Include("MacIps").Where(WebEntities.BuildContainsExpression<Port, int>(p => p.PortId, cachedChannel.OrderedPorts)).ToList()
                        .OrderBy(p => cachedChannel.OrderedPorts.IndexOf(p.PortId)).ToList();
                    orderedPorts.ForEach(p => p.LoadParent());
                    // Connections are read by their cached ids and handed to ChannelData in the
                    // order the query returns them.
                    channelConnections = context.PortConnections.Where(WebEntities.BuildContainsExpression<PortConnection, int>(c => c.Id, cachedChannel.Connections)).ToList();
                }
                else
                {
                    // An unknown id ends here with null, which GetChannel and GetChannelPorts both
                    // pass on as null.
                    var port = context.Ports.FirstOrDefault(p => p.PortId == id);

                    if (port == null) return null;

                    if (!isPreloaded)
                    {
                        // Loads every port with its MacIps and every port connection into the
                        // context without keeping the lists, so the traversal below, which always
                        // passes true as its preloaded flag, works on entities already tracked by
                        // this context.
                        context.Ports.Include("MacIps").ToList();
                        context.PortConnections.ToList();
                    }

                    channelConnections = new List<PortConnection>();
                    // Depth-first walk from the start port; the list fills in discovery order and
                    // ends with every connection reachable from it.
                    GetChannelPortConnections(port, ref channelConnections, true);


                    orderedPorts = GetAllChannelPorts(channelConnections);
                    // A port with no connections still forms a one-port channel, so the port
                    // itself is added with its parent loaded; the count check in
                    // CalculateChannelState then expects zero connections.
                    if (orderedPorts.Count == 0)
                    {
                        port.LoadParent();
                        orderedPorts.Add(port);
                    }
                }

                // Caching happens only when nothing was cached for this id before, so a
                // recomputation forced by isPreloaded on a cached port leaves the old cache
                // entries as they were. UpdateCachedChannel throws for any port with id 0, so only
                // ports read from the database may reach this point.
                ChannelData tempResult = new ChannelData(orderedPorts, channelConnections);
                
                //cache calculated ChannelData
                if (cachedChannel == null)
                    UpdateCachedChannel(tempResult);

                // The refresh reads through context, so it has to stay inside the using block.
                if (refreshPortsState) tempResult.RefreshPortsStates(context);

                return tempResult;

            }
        }

        /// <summary>
        /// Recursive depth-first collection of all connections reachable from port, trying every
        /// Port.Side value in enum order. res is shared by all calls and doubles as the visited
        /// set, so the walk ends once every side leads to a collected connection. Example: A front
        /// to B and B back to C; from A, the A-B connection is added and B visited, B's front leads
        /// back to A-B and is skipped, B's back adds B-C and C is visited.
        /// </summary>
        private void GetChannelPortConnections(Port port, ref List<PortConnection> res, bool isPreloaded = false)
        {
            foreach (Port.Side side in Enum.GetValues(typeof(Port.Side)))
            {
                PortConnection connection = port.GetPortConnection(side, isPreloaded);
                // A connection is followed only if it is new and no collected connection already
                // occupies this same side of this port at either end, so at most one connection
                // per port side enters the channel even if the port reports another.
                if (connection != null
                    && !res.Contains(connection)
                    && res.FirstOrDefault(c => (c.Port1.PortId == port.PortId && c.Port1Side == (int)side)
                    || (c.Port2.PortId == port.PortId && c.Port2Side == (int)side)) == null)
                {
                    res.Add(connection);
                    // The port at the far end of this side; recursion continues from it with the
                    // same list.
                    Port nextPort = port.GetAttachedPort(side, isPreloaded);
                    GetChannelPortConnections(nextPort, ref res, isPreloaded);
                }
            }
        }

        /// <summary>
        /// Flattens connections into ports in connection order, Port1 then Port2 of each, skipping
        /// ports already listed; each port's parent is loaded once, when it is first added. An
        /// empty connection list gives an empty list. Example: connections A-B and C-B give A, B,
        /// C.
        /// </summary>
        private List<Port> GetAllChannelPorts(List<PortConnection> portConnections)
        {
            List<Port> res = new List<Port>();
            foreach (var c in portConnections)
            {
                if (!res.Contains(c.Port1))
                {
                    c.Port1.LoadParent();
                    res.Add(c.Port1);
                }
                if (!res.Contains(c.Port2))
                {
                    c.Port2.LoadParent();
                    res.Add(c.Port2);
                }
            }
            return res;
        }

        /// <summary>
        /// Turns ChannelData into a Channel: connection sides, then real ports padded with
        /// placeholders, then the count check, then the online state. Padding and count errors
        /// throw from here, while errors inside CalculateChannelOnlineState are logged and
        /// swallowed there.
        /// </summary>
        public Channel CalculateChannelState(ChannelData channelData)
        {
            if (channelData == null) return null;

            Channel channel = new Channel();
            // Connection sides come from ChannelData in channel order and are paired with the
            // padded port list by the check below.
            channel.Connections = channelData.GetOrderedConnectionSides();

            foreach (var port in AddChannelDummyPorts(channelData))
            {
                channel.Ports.Add(new ChannelPort(port));
            }

            // A channel is a straight chain, so n ports need n - 1 connections; with 3 ports there
            // must be exactly 2 connection sides, otherwise InvalidConstraintException is thrown.
            if (channel.Connections.Count != channel.Ports.Count - 1)
            {
                throw new InvalidConstraintException("CHANNEL ERROR - invalid number of ports and connections");
            }

            // Runs after the ports are in place, since the handlers address ports by their
            // position in channel.Ports.
            CalculateChannelOnlineState(channelData, channel);

            return channel;
        }
        
        /// <summary>
        /// Sets ChannelState and OnlineChannel from scanner statuses, then, for each copper port
        /// that yields a scanner state, invokes the matching static handler, and finally adds
        /// generic per-port alerts. Any exception, including one from a handler, is caught and
        /// logged, leaving the channel with whatever state was set before it.
        /// </summary>
        private void CalculateChannelOnlineState(ChannelData channelData, Channel channel)
        {
            try
            {
                // Every CopperPort in the channel counts as a scanner-reporting port here, and
                // only the first PatchCord among the connections is used for the ignore check.
                var smartPorts = channelData.OrderedPorts.OfType<CopperPort>().ToList();
                var patchCord = channelData.Connections.OfType<PatchCord>().FirstOrDefault();
                bool anySmartPortReported = false;

                foreach (var smartPort in smartPorts)
                {
                    // Ports excluded by IgnoreSmartPortScannerStatus add nothing to the state and
                    // do not count as reporting.
                    if (IgnoreSmartPortScannerStatus(smartPort, patchCord))
                        continue;

                    // Folds each port's scanner status into the running state with
                    // ConvertScannerServerStatus, starting from the state a new Channel has; a
                    // port with a null status leaves the state as it is.
                    channel.ChannelState = ConvertScannerServerStatus(channel.ChannelState, (OutletStatus?)smartPort.ScannerStatus);

                    // A null or Undefined scanner status does not make the channel online.
                    if (smartPort.ScannerStatus != null && smartPort.ScannerStatus != (int)OutletStatus.Undefined)  
                        anySmartPortReported = true;
                }

                // With no reporting port, the scanner-derived state is discarded and the stored
                // server status is used instead.
                if (!anySmartPortReported)
                    channel.ChannelState = channelData.ServerStatus;
                channel.OnlineChannel = anySmartPortReported;

                foreach (var smartPort in smartPorts)
                {
                    // Each copper port gets its own handler call, so a channel with two copper
                    // ports can run a handler twice with a different smartPort. A null scanner
                    // state (offline server, no smart panel, or an unmapped status) means no call
                    // for that port.
                    string scannerChannelState = GetScannerChannelState(channelData, smartPort);
                    if (scannerChannelState == null) continue;

                    // Example: Type C, scanner status DeviceOrSwitch ("partial") and server status
                    // FullChannel ("full") give the name CalculateC_Spartial_Ufull.
                    string methodName = "Calculate" + channelData.Type.ToString() + "_S" + scannerChannelState + "_U" + GetUserChannelState(channelData);

                    // Looks the name up among public static methods of ChannelManager.
                    // InvokeMember throws when no method has that name, and an exception thrown
                    // inside a handler arrives wrapped in TargetInvocationException; both end in
                    // the catch below.
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.InvokeMember
                        (methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, new object[] { channelData, channel, smartPort });
                }

                // Runs after the handlers, so it only adds alerts to ports they left without an
                // error.
                AddPortsAlerts(channel, anySmartPortReported);
            }
            catch (Exception e)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
            }
        }

        /// <summary>
        /// Returns true when the patch cord is patched or detected, the copper port's own panel has
        /// scanner type CC, and the port at the cord's other end is a copper port with its own
        /// scanner status. With no patch cord it returns false. The other end is chosen by id: if
        /// smartPort is Port1 it is Port2, otherwise Port1.
        /// </summary>
        private static bool IgnoreSmartPortScannerStatus(CopperPort smartPort, PatchCord pc)
        {
            //In case of smart panel, if panel is connected with patchcord
            //to another panel which is singpost, do not calculate
            //channel online state for considered smart port
            CopperPort otherPort = pc == null ? null : (pc.Port1.PortId == smartPort.PortId ? pc.Port2 : pc.Port1) as CopperPort;
            if (pc != null && (pc.Patched || pc.Detected) &&
                smartPort.GetSmartPanel().PanelType == (int)ScannerPortType.CC &&
                otherPort != null && otherPort.ScannerStatus != null)
                return true;
            
            return false;
        }

        /// <summary>
        /// Combines a stored server status with a scanner status. When one side is null the other
        /// is returned, the scanner side mapped; both null give Undefined. With both present,
        /// Unstable on either side wins, otherwise the value with the higher underlying enum number
        /// is returned. Example: server Detected and scanner DeviceAndSwitch compare Detected with
        /// FullChannel.
        /// </summary>
        private static OutletServerStatus ConvertScannerServerStatus(OutletServerStatus? serverStatus, OutletStatus? scannerStatus)
        {

            if (scannerStatus == null && serverStatus == null) return OutletServerStatus.Undefined;
            if (scannerStatus == null) return serverStatus.Value;
            if (serverStatus == null)
            {
                // Scanner to server mapping: Open to Undetected, Outlet to Detected,
                // DeviceOrSwitch to Partial, DeviceAndSwitch to FullChannel, Unstable to Unstable;
                // any other value, Undefined included, becomes Unused.
                switch(scannerStatus.Value)
                {
                    case OutletStatus.Open:
                        return OutletServerStatus.Undetected;
                    case OutletStatus.Outlet:
                        return OutletServerStatus.Detected;
                    case OutletStatus.DeviceOrSwitch:
                        return OutletServerStatus.Partial;
                    case OutletStatus.DeviceAndSwitch:
                        return OutletServerStatus.FullChannel;
                    case OutletStatus.Unstable:
                        return OutletServerStatus.Unstable;
                    default:
                        return OutletServerStatus.Unused;
                }
            }

            // Recursive call with a null server status, only to reuse the mapping above.
            OutletServerStatus serverStatusFromScanner = ConvertScannerServerStatus(null, scannerStatus);
            if (serverStatusFromScanner == OutletServerStatus.Unstable || serverStatus == OutletServerStatus.Unstable)
            {
                return OutletServerStatus.Unstable;
            }

            // Precedence rests on the numeric order of the OutletServerStatus members.
            return (OutletServerStatus)System.Math.Max((int)serverStatusFromScanner, (int)serverStatus);
        }

        /// <summary>
        /// Returns the real ports, in their ChannelData order, padded with placeholder ports so
        /// they fill a port-type template. Templates from GetOrderedTypes are tried in order and
        /// the loop stops at the first one the padded list fills. The result must have the length
        /// of the first template, otherwise InvalidOperationException is thrown.
        /// </summary>
        private List<Port> AddChannelDummyPorts(ChannelData channelData)
        {
            var orderedTypes = channelData.GetOrderedTypes();
            var orderedConnections = channelData.GetOrderedConnectionSides();

            var res = new List<Port>();

            // Copies the list, so padding never changes channelData.OrderedPorts.
            foreach(var port in channelData.OrderedPorts)
            {
                res.Add(port);
            }

            foreach (var types in orderedTypes)
            {
                AddChannelDummyPorts(types, orderedConnections, ref res, channelData.Connections);

                // Padding succeeded exactly when the list reaches the template's length; an
                // unmatched template leaves the list unchanged and the next one is tried.
                if (res.Count == types.Count)
                {
                    break;
                }
            }

            // Whichever template matched, the length checked is that of orderedTypes[0]; when no
            // template matched, this also throws whenever the real port count differs from it.
            if (res.Count != orderedTypes[0].Count)
            {
                throw new InvalidOperationException("CHANNEL ERROR");
            }

            return res;
        }

        /// <summary>
        /// Finds the first offset in the template where the real ports fit, then creates
        /// placeholders for the slots before and after them. Example: a 4-slot template and 2 real
        /// ports matching slots 1 and 2 give startIndex 1; one placeholder is appended for slot 3
        /// and one inserted at the front for slot 0, giving 4 ports.
        /// </summary>
        private void AddChannelDummyPorts(List<ChannelPortType> channelTypes, List<ChannelConnection> orderedConnectionSides, ref List<Port> channelPorts, List<PortConnection> channelConnections)
        {
            int startIndex = 0;
            for (startIndex = 0; startIndex < channelTypes.Count; startIndex++)
            {
                if (IsSubChannelOf(channelTypes, orderedConnectionSides, channelPorts, channelConnections, startIndex))
                {
                    break;
                }
            }

            // No fitting offset leaves startIndex at the template length, and a fit too close to
            // the end leaves too few slots; either way the list stays unchanged. IsSubChannelOf
            // accepts a partial fit at the template's tail, and this check turns it away.
            if (startIndex + channelPorts.Count > channelTypes.Count)
                return;

            // Every placeholder takes the hardware type of the first real port, cast through byte
            // to PanelHWType.
            PanelHWType hwType = (PanelHWType)(byte)channelPorts.First().HwType;

            // Appends placeholders for the slots after the last real port, in template order.
            for (int i = startIndex + channelPorts.Count; i < channelTypes.Count; i++)
            {
                Port newPort = Port.CreateInstance(channelTypes[i].Type, hwType);
                channelPorts.Add(newPort);
            }

            // Inserts placeholders for the slots before the first real port, walking backwards so
            // each insert at index 0 keeps template order.
            for (int i = startIndex - 1; i >= 0; i--)
            {
                Port newPort = Port.CreateInstance(channelTypes[i].Type, hwType);
                channelPorts.Insert(0, newPort);
            }
        }


        /// <summary>
        /// True when the real ports, laid on the template from fullStartIndex, match slot by slot:
        /// same port kind by AreSameType, same Architecture for panel ports, and each pair of
        /// neighbours joined by a real connection whose sides match the template connection at that
        /// slot. Real ports running past the template end are not compared.
        /// </summary>
        private bool IsSubChannelOf(List<ChannelPortType> fullPortList, List<ChannelConnection> fullConnectionList,
            List<Port> subPortList, List<PortConnection> channelConnectionList, int fullStartIndex)
        {
            // Both the template and the real channel must be chains; for example 4 template slots
            // need 3 template connections, and 2 real ports need exactly 1 real connection.
            if (fullPortList.Count - 1 != fullConnectionList.Count || subPortList.Count - 1 != channelConnectionList.Count)
            {
                throw new InvalidOperationException("CHANNEL ERROR");
            }

            //check if small channel type is subset of full type channel
            for (int i = 0; i < subPortList.Count && i + fullStartIndex < fullPortList.Count; i++)
            {
                if (!AreSameType(fullPortList[i + fullStartIndex].Type, subPortList[i].GetType()))
                {
                    return false;
                }

                // Panel ports must also agree on Architecture, compared as bytes.
                if(subPortList[i] is BasePanelPort)
                {
                    var hwType1 = (subPortList[i] as BasePanelPort).Architecture;
                    var hwType2 = (byte)fullPortList[i + fullStartIndex].Architecture;
                    if (hwType1 != hwType2)
                        return false;
                }

                // No connection is checked after the last real port or the last template slot.
                if (i != subPortList.Count - 1 && i + fullStartIndex != fullPortList.Count - 1)
                {
                    // The connection between neighbours may be stored in either direction.
                    PortConnection connection = channelConnectionList.FirstOrDefault(c =>
                        c.Port1.PortId == subPortList[i].PortId && c.Port2.PortId == subPortList[i + 1].PortId
                        || c.Port2.PortId == subPortList[i].PortId && c.Port1.PortId == subPortList[i + 1].PortId);
                    if (connection == null) return false;

                    // The real connection between ports i and i + 1 must match template connection
                    // i + fullStartIndex.
                    if (!AreSameType(fullConnectionList[i + fullStartIndex], connection))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Matches a template connection to a real one by sides only, in either direction: a
        /// template FromSide Front, ToSide Back matches a connection with Port1Side Back and
        /// Port2Side Front. Sides are compared as ints.
        /// </summary>
        private bool AreSameType(ChannelConnection channelConnection, PortConnection portConnection)
        {
            if ((int)channelConnection.FromSide == portConnection.Port1Side && (int)channelConnection.ToSide == portConnection.Port2Side)
            {
                return true;
            }

            if ((int)channelConnection.FromSide == portConnection.Port2Side && (int)channelConnection.ToSide == portConnection.Port1Side)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Port kinds match when the types are equal or fall in the same family: both
        /// RackEndDevicePort types, both SmartPanelPort types, or both BasePanelPort types that are
        /// not smart panel ports. A smart panel port never fills a plain panel slot, nor the
        /// reverse.
        /// </summary>
        private bool AreSameType(Type typeA, Type typeB)
        {
            if (typeA == typeB) return true;

            if (typeof(RackEndDevicePort).IsAssignableFrom(typeA) && typeof(RackEndDevicePort).IsAssignableFrom(typeB))
            {
                return true;
            }

            if (typeof(SmartPanelPort).IsAssignableFrom(typeA) && typeof(SmartPanelPort).IsAssignableFrom(typeB))
            {
                return true;
            }

            if (typeof(BasePanelPort).IsAssignableFrom(typeA) && !typeof(SmartPanelPort).IsAssignableFrom(typeA)
                && typeof(BasePanelPort).IsAssignableFrom(typeB) && !typeof(SmartPanelPort).IsAssignableFrom(typeB))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns a copper port's scanner status into the scanner part of a handler name, or null
        /// when no handler should run.
        /// </summary>
        private string GetScannerChannelState(ChannelData channelData, CopperPort smartPort)
        {
            // Handlers run only for a channel with at least one connection and at least one
            // SmartPanelPort; a lone port or a channel without a smart panel gets null.
            bool noRefreshingChannel = true;
            //if not first iteration
            if (channelData.Connections.Count > 0 && channelData.OrderedPorts.OfType<SmartPanelPort>().Count() > 0)
                noRefreshingChannel = false;

            //Not apply for offline refreshing
            if (noRefreshingChannel || !LicensingManager.Instance.IsServerOnlineMode())
                return null;

            // Status is cast through byte to OutletStatus; Outlet and Open both count as open, and
            // Unstable, Undefined or any unmapped value gives null.
            if (smartPort != null && smartPort.ScannerStatus != null)
            {
                switch ((OutletStatus)(byte)smartPort.ScannerStatus)
                {
                    case OutletStatus.Outlet:
                    case OutletStatus.Open:
                        return ChannelManager.CHANNEL_OPEN;
                    case OutletStatus.DeviceOrSwitch:
                        return ChannelManager.CHANNEL_PARTIAL;
                    case OutletStatus.DeviceAndSwitch:
                        return ChannelManager.CHANNEL_FULL;
                    case OutletStatus.Unstable:
                    case OutletStatus.Undefined:
                    default:
                        return null;
                }
            }

            return null;
        }

        /// <summary>
        /// User part of the handler name from the stored server status: Partial and FullChannel map
        /// to their names, and every other value, Unstable and Undefined included, counts as open.
        /// </summary>
        private string GetUserChannelState(ChannelData channelData)
        {
            switch (channelData.ServerStatus)
            {
                case OutletServerStatus.Partial:
                    return ChannelManager.CHANNEL_PARTIAL;
                case OutletServerStatus.FullChannel:
                    return ChannelManager.CHANNEL_FULL;
                default:
                    return ChannelManager.CHANNEL_OPEN;
            }
        }

        /// <summary>
        /// Handlers are called only through reflection and take ports by position; the B handlers
        /// use ports 0, 1 (the middle) and 2. Here each placeholder end, one whose id equals
        /// WebEntities.DefaultEntityId, is marked detected with the middle port, front-to-front
        /// when the middle has no front connection and front-to-back otherwise; both ends then get
        /// a compatibility check, which skips placeholders.
        /// </summary>
        public static void CalculateB_Sfull_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP = channel.Ports[0];
            var pPort = channel.Ports[1];
            var fPort = channel.Ports[2];

            // The FindFrontConnection result decides the kind of link for both ends.
            var pcToP = channelData.FindFrontConnection(pPort.Port);

            if (brushP.Port.PortId == WebEntities.DefaultEntityId)
            {
                if (pcToP == null)
                {
                    MarkDetectedFFConnection(ref brushP, ref pPort);
                }
                else
                {
                    MarkDetectedFBConnection(ref brushP, ref pPort);
                }
            }

            if (fPort.Port.PortId == WebEntities.DefaultEntityId)
            {
                if (pcToP == null)
                {
                    MarkDetectedFFConnection(ref fPort, ref pPort);
                }
                else
                {
                    MarkDetectedFBConnection(ref fPort, ref pPort);
                }
            }

            CheckCompatibilityOfDetectedPort(ref brushP);
            CheckCompatibilityOfDetectedPort(ref fPort);
        }

        /// <summary>
        /// Only the two end ports are checked for compatibility; nothing is marked detected or
        /// missing.
        /// </summary>
        public static void CalculateB_Sfull_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP = channel.Ports[0];
            var pPort = channel.Ports[1];
            var fPort = channel.Ports[2];

            CheckCompatibilityOfDetectedPort(ref brushP);
            CheckCompatibilityOfDetectedPort(ref fPort);
        }

        /// <summary>
        /// Returns at once when both end ports are compatible. Otherwise the kind of link comes
        /// from the middle port: no front connection with PortUse true gives front-to-front
        /// marking, a front connection with PortUse false gives front-to-back marking, anything
        /// else only checks compatibility. The placeholder end is marked when index 0 is one,
        /// otherwise the end at index 2.
        /// </summary>
        public static void CalculateB_Spartial_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP = channel.Ports[0];
            var pPort = channel.Ports[1];
            var fPort = channel.Ports[2];

            if (brushP.IsCompatible && 
                fPort.IsCompatible)
                return;
            

            // PortUse null fits neither branch and falls through to the compatibility checks.
            if (channelData.FindFrontConnection(pPort.Port) == null && (pPort.PortUse == true))
            { //F-F


                if (brushP.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedFFConnection(ref brushP, ref pPort);
                }
                else
                {
                    MarkDetectedFFConnection(ref fPort, ref pPort);
                }

            }
            
            else if (channelData.FindFrontConnection(pPort.Port) != null && (pPort.PortUse == false))

            { //F-B

                if (brushP.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedFBConnection(ref brushP, ref pPort);
                }
                else
                {
                    MarkDetectedFBConnection(ref fPort, ref pPort);
                }

            }
            else
            {
                CheckCompatibilityOfDetectedPort(ref brushP);
                CheckCompatibilityOfDetectedPort(ref fPort);
            }
        }

        /// <summary>
        /// The end port taking part in the middle port's front connection is the single side, the
        /// other end the full side. Both compatible: PortUse null flags both, true marks the full
        /// side missing front-to-back, false changes nothing. Only the single side compatible
        /// raises the state. An incompatible single side checks the full side when PortUse is
        /// false; otherwise it raises the state and flags both ends if the full side is
        /// incompatible too.
        /// </summary>
        public static void CalculateB_Spartial_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var brushP = channel.Ports[0];
            var pPort = channel.Ports[1];
            var fPort = channel.Ports[2];

            var pcToP = channelData.FindFrontConnection(pPort.Port);
            
            bool isPortBrushParent = (brushP.Port.PortId == pcToP.Port1.PortId || brushP.Port.PortId == pcToP.Port2.PortId);

            var singPort = isPortBrushParent ? brushP : fPort;
            var fullPort = isPortBrushParent ? fPort : brushP;

            if (singPort.IsCompatible)
            {
                //only one single port can be compatible
                if (fullPort.IsCompatible)
                {
                    if (pPort.PortUse == null)
                    {
                        singPort.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                        fullPort.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    }
                    else if (pPort.PortUse == true)
                    //F - B
                    {
                        MarkMissingFBConnection(ref fullPort, ref pPort, ref channel);
                        return;
                    }
                    else
                    //F - F
                    {
                        return;
                    }
                }
                else
                {
                    //F - B
                    IncreaseChannelState(ref channel.ChannelState);
                    return;
                }
            }
            else
            {
                if (pPort.PortUse == false)
                {
                    //F - B
                    CheckCompatibilityOfDetectedPort(ref fullPort);
                    return;
                }
                else
                {
                    //F - F
                    IncreaseChannelState(ref channel.ChannelState);

                    if (fullPort.IsCompatible == false)
                    {
                        singPort.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                        fullPort.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    }

                    return;
                }
            }
                
        }

        /// <summary>
        /// Each real end port is checked as a missing link with the middle port, front-to-back when
        /// the middle has no front connection and front-to-front when it has one; placeholder ends
        /// are skipped.
        /// </summary>
        public static void CalculateB_Sopen_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP = channel.Ports[0];
            var pPort = channel.Ports[1];
            var fPort = channel.Ports[2];

            var pcToP = channelData.FindFrontConnection(pPort.Port);

            //ports are missing
            if (brushP.Port.PortId != WebEntities.DefaultEntityId)
            {
                if (pcToP == null)
                {
                    MarkMissingFBConnection(ref brushP, ref pPort, ref channel);
                }
                else
                {
                    MarkMissingFFConnection(ref brushP, ref pPort, ref channel);
                }
            }

            if (fPort.Port.PortId != WebEntities.DefaultEntityId)
            {
                if (pcToP == null)
                {
                    MarkMissingFBConnection(ref fPort, ref pPort, ref channel);
                }
                else
                {
                    MarkMissingFFConnection(ref fPort, ref pPort, ref channel);
                }
            }

        }

        /// <summary>
        /// The end joined to the middle port's front connection is checked as missing
        /// front-to-front, the other end as missing front-to-back; the mark helpers themselves skip
        /// pairs that lack an end-device port.
        /// </summary>
        public static void CalculateB_Sopen_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP = channel.Ports[0];
            var pPort = channel.Ports[1];
            var fPort = channel.Ports[2];

            var pcToP = channelData.FindFrontConnection(pPort.Port);

            //ports are missing
            if (brushP.Port.PortId == pcToP.Port1.PortId || brushP.Port.PortId == pcToP.Port2.PortId)
            {
                MarkMissingFFConnection(ref brushP, ref pPort, ref channel);
                MarkMissingFBConnection(ref fPort, ref pPort, ref channel);
            }
            else
            {
                MarkMissingFFConnection(ref fPort, ref pPort, ref channel);
                    MarkMissingFBConnection(ref brushP, ref pPort, ref channel);
            }
        }


        /// <summary>
        /// The C handlers use four ports: ends at 0 and 3 and the middle ports at 1 and 2. Here
        /// each real end is checked as a missing front-to-front link with its neighbour, 0 with 1
        /// and 3 with 2; placeholder ends are skipped.
        /// </summary>
        public static void CalculateC_Sopen_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            //ports are missing
            if (brushP11.Port.PortId != WebEntities.DefaultEntityId)
            {
                MarkMissingFFConnection(ref brushP11, ref pPort12, ref channel);
            }

            if (fPort21.Port.PortId != WebEntities.DefaultEntityId)
            {
                MarkMissingFFConnection(ref pPort22, ref fPort21, ref channel);
            }
                
        }

        /// <summary>
        /// Both end links are checked as missing front-to-front whether or not the ends are
        /// placeholders; MarkMissingFFConnection acts only when one port of the pair is an
        /// end-device port.
        /// </summary>
        public static void CalculateC_Sopen_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            //ports are missing
            MarkMissingFFConnection(ref brushP11, ref pPort12, ref channel);
            MarkMissingFFConnection(ref pPort22, ref fPort21, ref channel);
        }

        /// <summary>
        /// Makes no change; having the method lets the reflected call for this name succeed instead
        /// of throwing.
        /// </summary>
        public static void CalculateC_Sopen_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //do nothing
        }

        /// <summary>
        /// Each placeholder end is marked detected front-to-front with its neighbour, then both
        /// ends get a compatibility check, which skips placeholders.
        /// </summary>
        public static void CalculateC_Sfull_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            //missing first port
            if (brushP11.Port.PortId == WebEntities.DefaultEntityId)
            {
                MarkDetectedFFConnection(ref brushP11, ref pPort12);
            }


            //missing last port
            if (fPort21.Port.PortId == WebEntities.DefaultEntityId)
            {
                MarkDetectedFFConnection(ref pPort22, ref fPort21);
            }

            CheckCompatibilityOfDetectedPort(ref brushP11);
            CheckCompatibilityOfDetectedPort(ref fPort21);
                
        }

        /// <summary>
        /// Nothing is marked; only the two real ends are checked for compatibility.
        /// </summary>
        public static void CalculateC_Sfull_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //miss nothing
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            CheckCompatibilityOfDetectedPort(ref brushP11);
            CheckCompatibilityOfDetectedPort(ref fPort21);
        }

        /// <summary>
        /// Both end links are marked detected front-to-front, placeholders included, and no
        /// compatibility check follows.
        /// </summary>
        public static void CalculateC_Sfull_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //missing all
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            MarkDetectedFFConnection(ref brushP11, ref pPort12);
            MarkDetectedFFConnection(ref pPort22, ref fPort21);
        }

        /// <summary>
        /// If the port at index 0 is real, it and index 1 form the single side and ports 3 and 2
        /// the full side; otherwise the roles swap. Only an incompatible single end acts: with its
        /// neighbour's PortUse false the full side is marked detected front-to-front, otherwise the
        /// single end gets a compatibility error.
        /// </summary>
        public static void CalculateC_Spartial_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            //one side device is detected, other is wrong
            var singlePortL = brushP11.Port.PortId != WebEntities.DefaultEntityId ? brushP11 : fPort21;
            var singlePortR = brushP11.Port.PortId != WebEntities.DefaultEntityId ? pPort12 : pPort22;

            var fullPortL = brushP11.Port.PortId != WebEntities.DefaultEntityId ? fPort21 : brushP11;
            var fullPortR = brushP11.Port.PortId != WebEntities.DefaultEntityId ? pPort22 : pPort12;

            if (!singlePortL.IsCompatible)
            {
                if (singlePortR.PortUse == false)
                {
                    MarkDetectedFFConnection(ref fullPortL, ref fullPortR);
                    return;
                }
                else
                {
                    CheckCompatibilityOfDetectedPort(ref singlePortL);
                    return;
                }

            }
        }

        /// <summary>
        /// Both ends compatible: the middle ports' PortUse values decide. Both false flag the
        /// middles with OneSide_EndDeviceWasDetected, both null flag the ends, both true flag all
        /// four, and a single null flags the end beside it (null at index 1 flags index 0, at index
        /// 2 flags index 3). One true with one false changes nothing.
        /// </summary>
        public static void CalculateC_Spartial_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            //two possibilities - nothing missing, whole side is missing
            if (brushP11.IsCompatible && fPort21.IsCompatible) //if both sides are compatible
            {
                if (pPort12.PortUse == false && pPort22.PortUse == false)
                {
                    pPort12.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                    pPort22.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                    return;
                }

                if (pPort12.PortUse == null && pPort22.PortUse == null)
                {
                    brushP11.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    fPort21.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    return;
                }

                if (pPort12.PortUse == true && pPort22.PortUse == true)
                {
                    pPort12.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    pPort22.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    brushP11.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    fPort21.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                    return;
                }

                //only first port or only last port is undefined, other one is undefined as inconsistent
                if (pPort12.PortUse == null && pPort22.PortUse != null)
                {
                    brushP11.Error = ErrorCode.WrongCompatibilityDefinition;
                    return;
                }

                //only first port or only last port is undefined, other one is undefined as inconsistent
                if (pPort12.PortUse != null && pPort22.PortUse == null)
                {
                    fPort21.Error = ErrorCode.WrongCompatibilityDefinition;
                    return;
                }
            }
            else
            {
                // Both ends incompatible: both middles false flag the middles, neither false flags
                // the ends, and otherwise the end beside the middle that is not false gets
                // WrongCompatibilityDefinition. With only one end incompatible, that end's link is
                // checked as missing front-to-front.
                if (!brushP11.IsCompatible && !fPort21.IsCompatible)
                {

                    if (pPort12.PortUse == false && pPort22.PortUse == false)
                    {
                        pPort12.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                        pPort22.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                        return;
                    }

                    if (pPort12.PortUse != false && pPort22.PortUse != false)
                    {
                        brushP11.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                        fPort21.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                        return;
                    }

                    //mixed
                    if (pPort12.PortUse == false)
                    {
                        fPort21.Error = ErrorCode.WrongCompatibilityDefinition;
                        return;
                    }

                    brushP11.Error = ErrorCode.WrongCompatibilityDefinition;
                    return;
                }
                else if (!brushP11.IsCompatible)
                {
                    //the brush side is incompatible
                    MarkMissingFFConnection(ref brushP11, ref pPort12, ref channel);
                }
                else
                {
                    //the far side is incompatible
                    MarkMissingFFConnection(ref pPort22, ref fPort21, ref channel);
                }
            }
        }

        /// <summary>
        /// PortUse true on exactly one middle port marks only that side's end link detected
        /// front-to-front. Otherwise, both true or neither true, both end links are marked detected
        /// and both middles flagged OneSide_EndDeviceWasDetected.
        /// </summary>
        public static void CalculateC_Spartial_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            if (pPort12.PortUse == true && pPort22.PortUse != true)
            {
                MarkDetectedFFConnection(ref brushP11, ref pPort12);
                return;
            }
            else if (pPort12.PortUse != true && pPort22.PortUse == true)
            {
                MarkDetectedFFConnection(ref pPort22, ref fPort21);
                return;
            }

            MarkDetectedFFConnection(ref brushP11, ref pPort12);
            MarkDetectedFFConnection(ref pPort22, ref fPort21);

            pPort12.Error = ErrorCode.OneSide_EndDeviceWasDetected;
            pPort22.Error = ErrorCode.OneSide_EndDeviceWasDetected;
        }

        /// <summary>
        /// The D handlers use four ports, look up the patch cord between the middle ports 1 and 2,
        /// and stop when IgnoreSmartPortScannerStatus says so for that cord. No cord or an
        /// unattached one marks each placeholder end detected across to the far middle port, with
        /// the near middle in between; a Missing cord flags whichever middle is the smart port; any
        /// other cord marks each placeholder end detected front-to-back with its neighbour.
        /// </summary>
        public static void CalculateD_Sfull_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var brushP11 = channel.Ports[0];
            //smart port - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            //Other ports are different devices
            if (pcToP == null || !pcToP.Attached)
            {
                //all detected missings by scanner before this CopperPort port - front
                if (brushP11.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedIndirectFBConnection(ref brushP11, ref pPort22, new List<ChannelPort>() { pPort12 });
                }

                //all detected missings by scanner after this copperPort - back
                if (fPort21.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedIndirectFBConnection(ref fPort21, ref pPort12, new List<ChannelPort>() { pPort22 });
                }
            }
            //only smart port can be connected - not detected
            else if (pcToP.Missing)
            {
                if (smartPort == null)
                {
                    throw new InvalidOperationException("CHANNEL ERROR");
                }

                if (pPort12.Port.PortId == smartPort.PortId)
                    pPort12.Error = ErrorCode.EndDeviceWasDetected;
                else if (pPort22.Port.PortId == smartPort.PortId)
                    pPort22.Error = ErrorCode.EndDeviceWasDetected;
            }
            else
            {
                //pcToP.Detected == true
                //midle is connected
                if (brushP11.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedFBConnection(ref brushP11, ref pPort12);
                }

                if (fPort21.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedFBConnection(ref fPort21, ref pPort22);
                }
            }


            // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
            bool Check11 = true, Check21 = true;
            // Check11 and Check21 limit the closing compatibility checks: with a Missing middle
            // cord only the end on the smart port's side is checked, index 0 when the smart port
            // is at index 1, otherwise index 3.
            if (pcToP != null && pcToP.Missing)
            {
                if (smartPort.PortId == pPort12.Port.PortId)
                    Check21 = false;
                else
                    Check11 = false;
            }
            
            if (Check11)
                CheckCompatibilityOfDetectedPort(ref brushP11);
            if (Check21)
                CheckCompatibilityOfDetectedPort(ref fPort21);


            return;

        }

        /// <summary>
        /// An absent cord, or one neither patched nor detected, hands the whole case to
        /// CalculateD_Sfull_Upartial. Otherwise nothing is marked and only the end compatibility
        /// checks run, limited as in that handler.
        /// </summary>
        public static void CalculateD_Sfull_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            //smart port - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;
            
            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - dont know
                CalculateD_Sfull_Upartial(channelData, channel, smartPort);
                return;
            }

            // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
            bool Check11 = true, Check21 = true;
            if (pcToP != null && pcToP.Missing)
            {
                if (smartPort.PortId == pPort12.Port.PortId)
                    Check21 = false;
                else
                    Check11 = false;
            }

            if (Check11)
                CheckCompatibilityOfDetectedPort(ref brushP11);
            if (Check21)
                CheckCompatibilityOfDetectedPort(ref fPort21);
        }

        /// <summary>
        /// Returns with no change when the middle cord is patched or detected, the smart port's
        /// panel has scanner type CC and both middle ports report a scanner status. Otherwise only
        /// the end compatibility checks run, limited by Check11 and Check21.
        /// </summary>
        public static void CalculateD_Spartial_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            // smart port - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);
            
            if (pcToP != null && (pcToP.Patched || pcToP.Detected))
            {
                if (smartPort.GetSmartPanel().PanelType == (int)ScannerPortType.CC 
                    && ((pPort12.Port as CopperPort).ScannerStatus != null) 
                    && ((pPort22.Port as CopperPort).ScannerStatus != null))
                        return;
            }

            // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
            bool Check11 = true, Check21 = true;
            if (pcToP != null && pcToP.Missing)
            {
                if (smartPort.PortId == pPort12.Port.PortId)
                    Check21 = false;
                else
                    Check11 = false;
            }

            if (Check11)
                CheckCompatibilityOfDetectedPort(ref brushP11);
            if (Check21)
                CheckCompatibilityOfDetectedPort(ref fPort21);
        }

        /// <summary>
        /// Defers to CalculateD_Spartial_Upartial unless the middle cord is patched or detected.
        /// Both ends compatible: both end links are checked as missing front-to-back and both ends
        /// flagged. Otherwise the incompatible end's link is checked as missing, index 0 first and
        /// else index 3, and both ends are flagged when both are incompatible.
        /// </summary>
        public static void CalculateD_Spartial_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            // smart port - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - dont know
                CalculateD_Spartial_Upartial(channelData, channel, smartPort);
                return;
            }

            if (brushP11.IsCompatible && fPort21.IsCompatible)
            {
                MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
                MarkMissingFBConnection(ref fPort21, ref pPort22, ref channel);
                brushP11.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                fPort21.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                return;
            }

            if (!brushP11.IsCompatible)
            {
                MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
            }
            else
            {
                MarkMissingFBConnection(ref fPort21, ref pPort22, ref channel);
            }

            if (!brushP11.IsCompatible && !fPort21.IsCompatible)
            {
                brushP11.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                fPort21.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
            }

            return;
        }

        /// <summary>
        /// Only real end ports are checked as missing front-to-back with their neighbours, limited
        /// to the smart port's side when the middle cord is Missing. In that case the smart port is
        /// passed on too, so any state increase starts from that port's own scanner status and can
        /// only raise the state.
        /// </summary>
        public static void CalculateD_Sopen_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            // smart port - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
            bool Check11 = true, Check21 = true;
            CopperPort smartPortInMissingPc = null;
            if (pcToP != null && pcToP.Missing)
            {
                smartPortInMissingPc = smartPort;

                if (smartPort.PortId == pPort12.Port.PortId)
                    Check21 = false;
                else
                    Check11 = false;
            }

            if (Check11)
            {
                if (brushP11.Port.PortId != WebEntities.DefaultEntityId)
                {
                    MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel, smartPortInMissingPc);
                }
            }

            if (Check21)
            {
                if (fPort21.Port.PortId != WebEntities.DefaultEntityId)
                {
                    MarkMissingFBConnection(ref fPort21, ref pPort22, ref channel, smartPortInMissingPc);
                }
            }

        }

        /// <summary>
        /// Defers to CalculateD_Sopen_Upartial unless the middle cord is patched or detected; then
        /// both end links are checked as missing front-to-back, placeholders included, since the
        /// helper skips pairs without a panel port and an end-device port.
        /// </summary>
        public static void CalculateD_Sopen_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var brushP11 = channel.Ports[0];
            // smart port - dont interested about status.
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var fPort21 = channel.Ports[3];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            //smart not interested
            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - unknown
                CalculateD_Sopen_Upartial(channelData, channel, smartPort);
                return;
            }

            //other ports are missed
            MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
            MarkMissingFBConnection(ref fPort21, ref pPort22, ref channel);

        }

        /// <summary>
        /// The F handlers use five ports: index 0, the patch-corded pair at 1 and 2, then 3 and the
        /// far end at 4. Here the far link, 4 with 3, is always marked detected front-to-front.
        /// Then an absent or unattached middle cord marks index 0 detected through 1 to 2, a
        /// Missing cord flags the middle port that is the smart port, and any other cord marks 0
        /// with 1 detected front-to-back.
        /// </summary>
        public static void CalculateF_Sfull_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            //smart port - dont interested about status.
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            //Other ports are unknown devices - haldled by different scanner port
            MarkDetectedFFConnection(ref fPort22, ref pPort23);

            //pc of scanner port (pPort22) is not connected to another device
            if (pcToP == null || !pcToP.Attached)
            {
                //all detected missings by scanner - front
                MarkDetectedIndirectFBConnection(ref brushP11, ref pPort22, new List<ChannelPort>() { pPort12 });
            }
            //only smart port can be connected and is not connected
            else if (pcToP.Missing)
            {
                if (smartPort == null)
                {
                    throw new InvalidOperationException("CHANNEL ERROR");
                }

                if (pPort12.Port.PortId == smartPort.PortId)
                {
                    pPort12.Error = ErrorCode.EndDeviceWasDetected;
                    return;
                }

                if (pPort22.Port.PortId == smartPort.PortId)
                {
                    pPort22.Error = ErrorCode.EndDeviceWasDetected;
                    return;
                }
            }
            else
            {
                //pcToP.Detected == true
                //midle is connected
                MarkDetectedFBConnection(ref brushP11, ref pPort12);
                return;
            }
        }

        /// <summary>
        /// With a Missing middle cord: a smart port at index 1 only checks index 0; at index 2 a
        /// placeholder far end is marked detected front-to-front, an incompatible far end with
        /// unused neighbour flags index 2, and otherwise the far end is checked. Without one: a
        /// real index 0 is only checked; else a real incompatible far end with unused neighbour
        /// marks index 0 detected, indirectly when the cord is absent or unattached and
        /// front-to-back otherwise, and any other real far end is checked.
        /// </summary>
        public static void CalculateF_Spartial_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            //first end device, smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP != null && pcToP.Missing) //middle is missing
            {
                if (pPort12.Port.PortId == smartPort.PortId)
                {
                    CheckCompatibilityOfDetectedPort(ref brushP11);
                    return;
                }

                if (pPort22.Port.PortId == smartPort.PortId)
                {
                    if (fPort22.Port.PortId == WebEntities.DefaultEntityId)
                    {
                        MarkDetectedFFConnection(ref fPort22, ref pPort23);
                        return;
                    }

                    if (fPort22.IsCompatible == false && pPort23.PortUse == false)
                    {
                        pPort22.Error = ErrorCode.EndDeviceWasDetected;
                        return;
                    }

                    CheckCompatibilityOfDetectedPort(ref fPort22);
                    return;
                }
            }
            else
            {
                if (brushP11.Port.PortId != WebEntities.DefaultEntityId)
                {
                    CheckCompatibilityOfDetectedPort(ref brushP11);
                    return;
                }

                if (fPort22.Port.PortId != WebEntities.DefaultEntityId)
                {
                    if (fPort22.IsCompatible == false && pPort23.PortUse == false)
                    {
                        //port fPort22 is incorrectly connected, active status is connected
                        if (pcToP == null || !pcToP.Attached)
                        {
                            //not connected, all detected ports by scanner - bad model
                            MarkDetectedIndirectFBConnection(ref brushP11, ref pPort22, new List<ChannelPort>() { pPort12 });
                        }
                        else
                        {
                            //connected, interested only about one port - good model
                            MarkDetectedFBConnection(ref brushP11, ref pPort12);
                        }
                    }
                    else
                    {
                        CheckCompatibilityOfDetectedPort(ref fPort22);
                    }
                }

            }
        }

        /// <summary>
        /// Defers to CalculateF_Spartial_Upartial unless the middle cord is patched or detected.
        /// Then, by compatibility of ends 0 and 4: both compatible with index 3 in use marks 0
        /// missing front-to-back, with index 3 undefined flags 4; both incompatible with index 3
        /// unused checks 0, otherwise flags both ends and raises the state; 0 compatible and 4 not
        /// raises the state unless index 3 is unused; 4 compatible and 0 not raises the state.
        /// </summary>
        public static void CalculateF_Spartial_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            //first end device, smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);
            
            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - dont know
                CalculateF_Spartial_Upartial(channelData, channel, smartPort);
                return;
            }
                
            if (brushP11.IsCompatible && fPort22.IsCompatible)
            {
                if (pPort23.PortUse == true)
                {
                    MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
                    return;
                }

                if (pPort23.PortUse == null)
                {
                    fPort22.Error = ErrorCode.WrongCompatibilityDefinition;
                    return;
                }

                return;
            }

            if (!brushP11.IsCompatible && !fPort22.IsCompatible)
            {
                //single device detected
                if (pPort23.PortUse == false)
                {
                    CheckCompatibilityOfDetectedPort(ref brushP11);
                    return;
                }

                brushP11.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                fPort22.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                IncreaseChannelState(ref channel.ChannelState);
                return;
            }

            if (brushP11.IsCompatible && !fPort22.IsCompatible)
            {
                if (pPort23.PortUse != false)
                {
                    //add suspicious/FB-FF mark
                    IncreaseChannelState(ref channel.ChannelState);
                    return;
                }
            }
            else
            {
                //add suspicious mark 
                IncreaseChannelState(ref channel.ChannelState);
                return;
            }
        }
        /// <summary>
        /// An absent, unattached or Missing middle cord marks the far link, 4 with 3, detected
        /// front-to-front. Any other cord marks 0 with 1 detected front-to-back when index 3 is
        /// unused, otherwise the far link front-to-front.
        /// </summary>
        public static void CalculateF_Spartial_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            //first end device, smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || !pcToP.Attached || pcToP.Missing)
            {
                MarkDetectedFFConnection(ref fPort22, ref pPort23);
            }
            else
            {
                if (pPort23.PortUse == false)
                {
                    MarkDetectedFBConnection(ref brushP11, ref pPort12);
                    return;
                }
                MarkDetectedFFConnection(ref fPort22, ref pPort23);
            }
        }

        public static void CalculateF_Sopen_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //do nothing
        }
        /// <summary>
        /// Defers to CalculateF_Sopen_Upartial unless the middle cord is patched or detected; then
        /// index 0 is checked as missing front-to-back with 1 and the far end as missing
        /// front-to-front with 3.
        /// </summary>
        public static void CalculateF_Sopen_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            //smart port - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - dont know
                CalculateF_Sopen_Upartial(channelData, channel, smartPort);
                return;
            }

            //all other ports are missing
            MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
            MarkMissingFFConnection(ref fPort22, ref pPort23, ref channel);
        }

        /// <summary>
        /// An absent or unattached middle cord checks only the far link as missing front-to-front.
        /// A Missing cord checks the link on the smart port's side, passing the smart port so the
        /// state can only rise from its scanner status; at index 2 this needs a far end with a
        /// positive id. Any other cord checks each real end's link as missing.
        /// </summary>
        public static void CalculateF_Sopen_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var brushP11 = channel.Ports[0];
            //smart port - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || !pcToP.Attached)
            {
                //not connected, one side active 
                MarkMissingFFConnection(ref fPort22, ref pPort23, ref channel);
                return;
            }
            else
            {
                //connected
                if (pcToP != null && pcToP.Missing)
                {
                    if (smartPort.PortId == pPort12.Port.PortId)
                    {
                        MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel, smartPort);
                        return;
                    }

                    if (smartPort.PortId == pPort22.Port.PortId && fPort22.Port.PortId > 0)
                    {
                        MarkMissingFFConnection(ref fPort22, ref pPort23, ref channel, smartPort);
                        return;
                    }
                }
                else
                {
                    //Not missing - suspicious else do nothing
                    if (brushP11.Port.PortId != WebEntities.DefaultEntityId)
                    {
                        MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
                    }

                    if (fPort22.Port.PortId != WebEntities.DefaultEntityId)
                    {
                        MarkMissingFFConnection(ref fPort22, ref pPort23, ref channel);
                    }
                    
                }
            }
        }

        /// <summary>
        /// An absent or unattached middle cord marks index 0 detected through 1 to 2 and checks
        /// both ends. A Missing cord flags the smart middle port and checks its side's end, first
        /// marking a placeholder far end detected when the smart port is at index 2. Any other cord
        /// marks placeholder ends detected, the far end front-to-front and index 0 front-to-back,
        /// then checks both ends.
        /// </summary>
        public static void CalculateF_Sfull_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var brushP11 = channel.Ports[0];
            //first end device, smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || !pcToP.Attached) //missing or unknown connection
            {
                //all detected missings by scanner - front
                MarkDetectedIndirectFBConnection(ref brushP11, ref pPort22, new List<ChannelPort>() { pPort12 });
                //single side device detected, all other connection is active
                CheckCompatibilityOfDetectedPort(ref brushP11);
                CheckCompatibilityOfDetectedPort(ref fPort22);
                return;
            }
            else if (pcToP.Missing)
            {
                if (smartPort == null)
                {
                    throw new InvalidOperationException("CHANNEL ERROR");
                }

                if (pPort12.Port.PortId == smartPort.PortId)
                {
                    pPort12.Error = ErrorCode.EndDeviceWasDetected;
                    CheckCompatibilityOfDetectedPort(ref brushP11);
                    return;
                }
                else if (pPort22.Port.PortId == smartPort.PortId)
                {
                    if (fPort22.Port.PortId == WebEntities.DefaultEntityId)
                    {
                        MarkDetectedFFConnection(ref fPort22, ref pPort23);
                    }
                    pPort22.Error = ErrorCode.EndDeviceWasDetected;
                    CheckCompatibilityOfDetectedPort(ref fPort22);
                    return;
                }
            }
            else
            {
                if (fPort22.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedFFConnection(ref fPort22, ref pPort23);
                }

                if (brushP11.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedFBConnection(ref brushP11, ref pPort12);
                }

                CheckCompatibilityOfDetectedPort(ref brushP11);
                CheckCompatibilityOfDetectedPort(ref fPort22);
            }
        }

        /// <summary>
        /// Defers to CalculateF_Sfull_Upartial unless the middle cord is patched or detected;
        /// otherwise only the end compatibility checks run, under the Check11 and Check21 limit for
        /// a Missing cord.
        /// </summary>
        public static void CalculateF_Sfull_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var brushP11 = channel.Ports[0];
            //first end device, smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort22 = channel.Ports[2];
            var pPort23 = channel.Ports[3];
            var fPort22 = channel.Ports[4];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort22.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected)) //missing or unknown connection
            {
                CalculateF_Sfull_Upartial(channelData, channel, smartPort);
                return;
            }


            // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
            bool Check11 = true, Check21 = true;
            if (pcToP != null && pcToP.Missing)
            {
                if (smartPort.PortId == pPort12.Port.PortId)
                    Check21 = false;
                else
                    Check11 = false;
            }

            if (Check11)
                CheckCompatibilityOfDetectedPort(ref brushP11);
            if (Check21)
                CheckCompatibilityOfDetectedPort(ref fPort22);
        }

        /// <summary>
        /// The H handlers read ports 0 and 1 from the front and the last three by offset from the
        /// end, so the same code serves channels of different lengths. Here a real index 0 is
        /// checked as missing front-to-front with index 1, and a real last port as missing
        /// front-to-back with the port before it.
        /// </summary>
        public static void CalculateH_Sopen_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            //ports are missing
            if (brushP11.Port.PortId != WebEntities.DefaultEntityId)
            {
                MarkMissingFFConnection(ref brushP11, ref pPort12, ref channel);
            }

            if (fPort21.Port.PortId != WebEntities.DefaultEntityId)
            {
                MarkMissingFBConnection(ref pPort22, ref fPort21, ref channel);

            }
        }

        public static void CalculateH_Sopen_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            //ports are missing
            MarkMissingFFConnection(ref brushP11, ref pPort12, ref channel);
            MarkMissingFBConnection(ref pPort22, ref fPort21, ref channel);
        }

        public static void CalculateH_Sopen_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //do nothing
        }

        /// <summary>
        /// A placeholder index 0 is marked detected front-to-front with index 1. A placeholder last
        /// port is marked detected front-to-back with the second-to-last port when that one has a
        /// positive id, otherwise through it from the third-to-last; both ends are then checked.
        /// </summary>
        public static void CalculateH_Sfull_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            //missing first port
            if (brushP11.Port.PortId == WebEntities.DefaultEntityId)
            {
                MarkDetectedFFConnection(ref brushP11, ref pPort12);
            }


            //missing first last port
            if (fPort21.Port.PortId == WebEntities.DefaultEntityId)
            {
                if (pPort22.Port.PortId > 0)
                {
                    MarkDetectedFBConnection(ref pPort22, ref fPort21);
                }
                else
                {
                    MarkDetectedIndirectFBConnection(ref pPort21, ref fPort21, new List<ChannelPort>() { pPort22 });
                }
            }

            CheckCompatibilityOfDetectedPort(ref brushP11);
            CheckCompatibilityOfDetectedPort(ref fPort21);

        }

        public static void CalculateH_Sfull_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //miss nothing
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            CheckCompatibilityOfDetectedPort(ref brushP11);
            CheckCompatibilityOfDetectedPort(ref fPort21);
        }

        /// <summary>
        /// Marks both ends detected whether they are placeholders or not: front-to-front at the
        /// start, and at the end front-to-back or through the second-to-last port, depending on
        /// whether that port has a positive id.
        /// </summary>
        public static void CalculateH_Sfull_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //nothing missing
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            MarkDetectedFFConnection(ref brushP11, ref pPort12);
            if (pPort22.Port.PortId > 0)
            {
                MarkDetectedFBConnection(ref pPort22, ref fPort21);
            }
            else
            {
                MarkDetectedIndirectFBConnection(ref pPort21, ref fPort21, new List<ChannelPort>() { pPort22 });
            }
        }

        /// <summary>
        /// A real index 0 that is incompatible with an unused neighbour leads to marking the last
        /// link detected, directly or through the placeholder second-to-last port; any other real
        /// index 0 is only checked. A placeholder index 0 only checks the last port.
        /// </summary>
        public static void CalculateH_Spartial_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            if (brushP11.Port.PortId != WebEntities.DefaultEntityId)
            {
                if (brushP11.IsCompatible == false && pPort12.PortUse == false)
                {
                    // F - B
                    if (pPort22.Port.PortId > 0)
                    {
                        MarkDetectedFBConnection(ref pPort22, ref fPort21);
                    }
                    else
                    {
                        MarkDetectedIndirectFBConnection(ref pPort21, ref fPort21, new List<ChannelPort>() { pPort22 });
                    }
                    
                }
                else
                {
                    //F - F
                    CheckCompatibilityOfDetectedPort(ref brushP11);
                }

            }
            else
            {
                CheckCompatibilityOfDetectedPort(ref fPort21);
                //F-B 
            }

        }

        /// <summary>
        /// Index 1 unused only checks the last port, and ends that differ in compatibility raise
        /// the state. Otherwise, index 1 undefined, or in use with both ends incompatible, checks
        /// the last link as missing front-to-back and flags both ends; in use with both ends
        /// compatible runs only the missing check.
        /// </summary>
        public static void CalculateH_Spartial_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            if (pPort12.PortUse == false)
            {
                //DevEnd was detected
                CheckCompatibilityOfDetectedPort(ref fPort21);
                return;
            }

            //ports are F-B
            if (brushP11.IsCompatible != fPort21.IsCompatible)
            {
                //only one device is here detected
                IncreaseChannelState(ref channel.ChannelState);
                return;
            }
            //both are compatible or incompatible
            if ((pPort12.PortUse == null)
            || ((pPort12.PortUse == true) && !brushP11.IsCompatible && !fPort21.IsCompatible))
            {
                MarkMissingFBConnection(ref fPort21, ref pPort22, ref channel); //inserting missing ports
                brushP11.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                fPort21.Error = ErrorCode.OneSide_WrongCompatibilityDefinition;
                return;
            }
            
            if ((pPort12.PortUse == true) && brushP11.IsCompatible && fPort21.IsCompatible)
            {
                MarkMissingFBConnection(ref fPort21, ref pPort22, ref channel); //inserting missing ports
            }
            
        }

        /// <summary>
        /// Index 1 in use marks only the first link detected front-to-front. Otherwise both links
        /// are marked detected and two ports flagged OneSide_EndDeviceWasDetected: index 1 and, at
        /// the end, the second-to-last port when it has a positive id, else the third-to-last.
        /// </summary>
        public static void CalculateH_Spartial_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[cntPorts - 3];
            var pPort22 = channel.Ports[cntPorts - 2];
            var fPort21 = channel.Ports[cntPorts - 1];

            if (pPort12.PortUse == true)
            {
                MarkDetectedFFConnection(ref brushP11, ref pPort12);
                return;
            }
            
            MarkDetectedFFConnection(ref brushP11, ref pPort12);
            if (pPort22.Port.PortId > 0)
            {
                MarkDetectedFBConnection(ref pPort22, ref fPort21);
            }
            else
            {
                MarkDetectedIndirectFBConnection(ref pPort21, ref fPort21, new List<ChannelPort>() { pPort22 });
            }

            //Only one end device should be connected, thus two big errors
            pPort12.Error = ErrorCode.OneSide_EndDeviceWasDetected;
            if (pPort22.Port.PortId > 0)
                pPort22.Error = ErrorCode.OneSide_EndDeviceWasDetected;
            else
                pPort21.Error = ErrorCode.OneSide_EndDeviceWasDetected;
        }

        /// <summary>
        /// The K handlers read three ports from the front, with the patch cord looked up between 1
        /// and 2, and three from the end. Here the last link is always marked detected,
        /// front-to-back when the second-to-last port has a positive id and through it otherwise.
        /// Then an absent or unattached cord marks index 0 detected through 1 to 2, a Missing cord
        /// flags the smart middle port, and any other cord marks 0 with 1 front-to-back.
        /// </summary>
        public static void CalculateK_Sfull_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //Ports didnt have connection
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            //second end device/smart - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            //only B-F
            //all unknow devices detected by scanner - back
            if (pPort23.Port.PortId > 0)
            {
                MarkDetectedFBConnection(ref pPort23, ref fPort22);
            }
            else
            {
                MarkDetectedIndirectFBConnection(ref pPort22, ref fPort22, new List<ChannelPort>() { pPort23 });
            }

            //pc of smart port is not connected to another device
            if (pcToP == null || !pcToP.Attached)
            {
                //all detected missings by scanner - front
                MarkDetectedIndirectFBConnection(ref brushP11, ref pPort21, new List<ChannelPort>() { pPort12 });
            }
            //only smart port can be connected - not detected
            else if (pcToP.Missing)
            {
                if (smartPort == null)
                {
                    throw new InvalidOperationException("CHANNEL ERROR");
                }

                if (pPort12.Port.PortId == smartPort.PortId)
                    pPort12.Error = ErrorCode.EndDeviceWasDetected;
                else if (pPort21.Port.PortId == smartPort.PortId)
                    pPort21.Error = ErrorCode.EndDeviceWasDetected;
            }
            else
            {
                //pcToP.Detected == true
                //midle is connected
                MarkDetectedFBConnection(ref brushP11, ref pPort12);
            }

        }

        /// <summary>
        /// A Missing cord whose smart port is index 2, with a last port of id 0, only marks the
        /// last link detected, directly or through the placeholder second-to-last port. Every other
        /// case runs the end compatibility checks under the Check11 and Check21 limit.
        /// </summary>
        public static void CalculateK_Spartial_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            //one of ports can be smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];
            
            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;


            if (pcToP != null && pcToP.Missing && pPort21.Port.PortId == smartPort.PortId && fPort22.Port.PortId == 0)
            {
                //F - B
                if (pPort23.Port.PortId > 0)
                {
                    MarkDetectedFBConnection(ref pPort23, ref fPort22);
                }
                else
                {
                    MarkDetectedIndirectFBConnection(ref pPort22, ref fPort22, new List<ChannelPort>() { pPort23 });
                }
            }
            else
            {
                // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
                bool Check11 = true, Check21 = true;
                if (pcToP != null && pcToP.Missing)
                {
                    if (smartPort.PortId == pPort12.Port.PortId)
                        Check21 = false;
                    else
                        Check11 = false;
                }

                if (Check11)
                    CheckCompatibilityOfDetectedPort(ref brushP11);
                if (Check21)
                    CheckCompatibilityOfDetectedPort(ref fPort22);
            }
        }

        /// <summary>
        /// Defers to CalculateK_Spartial_Upartial unless the cord is patched or detected. Then both
        /// ends compatible checks the last link as missing front-to-back, both incompatible flags
        /// both ends and raises the state, and one of each only raises the state.
        /// </summary>
        public static void CalculateK_Spartial_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            //one of ports could be smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - unknown
                CalculateK_Spartial_Upartial(channelData, channel, smartPort);
                return;
            }

            if (brushP11.IsCompatible && fPort22.IsCompatible)
            {
                //suspicious - B-B
                MarkMissingFBConnection(ref fPort22, ref pPort23, ref channel);
                return;
            }

            if (!brushP11.IsCompatible && !fPort22.IsCompatible)
            {
                //suspicious - F-F
                brushP11.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                fPort22.Error = ErrorCode.OneSide_EndDeviceWasDetected;
                IncreaseChannelState(ref channel.ChannelState);
                return;
            }

            //suspicious - B - F
            IncreaseChannelState(ref channel.ChannelState);
            return;
        }

        /// <summary>
        /// Whatever the front side, only the last link is marked detected, directly when the
        /// second-to-last port has a positive id and through it otherwise; port 0 is not read.
        /// </summary>
        public static void CalculateK_Spartial_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            //interested only about geting full channel state
            //first port can be smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;
            
            //scanner detected unknown device
            if (pPort23.Port.PortId > 0)
            {
                MarkDetectedFBConnection(ref pPort23, ref fPort22);
            }
            else
            {
                MarkDetectedIndirectFBConnection(ref pPort22, ref fPort22, new List<ChannelPort>() { pPort23 });
            }
        }

        public static void CalculateK_Sopen_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //do nothing
        }

        /// <summary>
        /// Defers to CalculateK_Sopen_Upartial unless the cord is patched or detected; then both
        /// end links are checked as missing front-to-back.
        /// </summary>
        public static void CalculateK_Sopen_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            //first port can be smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - unknown
                CalculateK_Sopen_Upartial(channelData, channel, smartPort);
                return;
            }

            //all ports was missing in full-full configuration
            MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
            MarkMissingFBConnection(ref fPort22, ref pPort23, ref channel);
        }

        /// <summary>
        /// A Missing cord checks the link on the smart port's side, passing the smart port so the
        /// state only rises from its scanner status; at index 2 this needs a last port with a
        /// non-zero id. Any other cord checks each real end's link as missing front-to-back.
        /// </summary>
        public static void CalculateK_Sopen_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            //first port can be smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP != null && pcToP.Missing)
            {
                //only F - B
                if (pPort12.Port.PortId == smartPort.PortId)
                {
                    MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel, smartPort);
                    return;
                }

                if (pPort21.Port.PortId == smartPort.PortId && fPort22.Port.PortId != 0)
                {
                    MarkMissingFBConnection(ref fPort22, ref pPort23, ref channel, smartPort);
                    return;
                }
            }
            else
            {
                //suspicious
                if (brushP11.Port.PortId != WebEntities.DefaultEntityId)
                {
                    MarkMissingFBConnection(ref brushP11, ref pPort12, ref channel);
                }

                if (fPort22.Port.PortId != WebEntities.DefaultEntityId)
                {
                    MarkMissingFBConnection(ref fPort22, ref pPort23, ref channel);
                }
            }
        }

        /// <summary>
        /// An absent or unattached cord marks index 0 detected through 1 to 2. A Missing cord flags
        /// the smart middle port, and when that is index 2 first marks a placeholder last link
        /// detected. Any other cord marks placeholder ends detected with their neighbours. The
        /// closing end checks follow the Check11 and Check21 limit.
        /// </summary>
        public static void CalculateK_Sfull_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {

            var cntPorts = channel.Ports.Count;
            //leftsides are workin fine
            var brushP11 = channel.Ports[0];
            //one of ports could be smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || !pcToP.Attached)
            {
                //all detected missings by scanner - front
                MarkDetectedIndirectFBConnection(ref brushP11, ref pPort21, new List<ChannelPort>() { pPort12 });
            }
            else if (pcToP.Missing)
            {
                if (smartPort == null)
                {
                    throw new InvalidOperationException("CHANNEL ERROR");
                }

                if (pPort12.Port.PortId == smartPort.PortId)
                {
                    pPort12.Error = ErrorCode.EndDeviceWasDetected;
                }
                else if (pPort21.Port.PortId == smartPort.PortId)
                {
                    if (fPort22.Port.PortId == WebEntities.DefaultEntityId)
                    {
                        if (pPort23.Port.PortId > 0)
                        {
                            MarkDetectedFBConnection(ref pPort23, ref fPort22);
                        }
                        else
                        {
                            MarkDetectedIndirectFBConnection(ref pPort22, ref fPort22, new List<ChannelPort>() { pPort23 });
                        }
                    }
                    pPort21.Error = ErrorCode.EndDeviceWasDetected;
                }
            }
            else
            {
                //middle is connected
                if (fPort22.Port.PortId == WebEntities.DefaultEntityId)
                {
                    if (pPort23.Port.PortId > 0)
                    {
                        MarkDetectedFBConnection(ref pPort23, ref fPort22);
                    }
                    else
                    {
                        MarkDetectedIndirectFBConnection(ref pPort22, ref fPort22, new List<ChannelPort>() { pPort23 });
                    }
                }

                if (brushP11.Port.PortId == WebEntities.DefaultEntityId)
                {
                    MarkDetectedFBConnection(ref brushP11, ref pPort12);
                }
            }

            // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
            bool Check11 = true, Check21 = true;
            if (pcToP != null && pcToP.Missing)
            {
                if (smartPort.PortId == pPort12.Port.PortId)
                    Check21 = false;
                else
                    Check11 = false;
            }

            if (Check11)
                CheckCompatibilityOfDetectedPort(ref brushP11);
            if (Check21)
                CheckCompatibilityOfDetectedPort(ref fPort22);
        }

        /// <summary>
        /// Defers to CalculateK_Sfull_Upartial unless the cord is patched or detected; then only
        /// the limited end compatibility checks run.
        /// </summary>
        public static void CalculateK_Sfull_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            //nothing missing
            var cntPorts = channel.Ports.Count;
            var brushP11 = channel.Ports[0];
            //one of ports could be smart panel - dont interested about status
            var pPort12 = channel.Ports[1];
            var pPort21 = channel.Ports[2];
            var pPort22 = channel.Ports[cntPorts - 3];
            var pPort23 = channel.Ports[cntPorts - 2];
            var fPort22 = channel.Ports[cntPorts - 1];

            var pcToP = channelData.FindPatchcord(pPort12.Port, pPort21.Port);

            if (IgnoreSmartPortScannerStatus(smartPort, pcToP))
                return;

            if (pcToP == null || (!pcToP.Patched && !pcToP.Detected))
            {
                //not interested - dont know
                CalculateK_Sfull_Upartial(channelData, channel, smartPort);
                return;
            }


            bool Check11 = true, Check21 = true;

            // ((if port has patchchord and is not missing OR port is missing, and smart panel is port12 - pPort12) AND if port has no error)
            if (pcToP != null && pcToP.Missing)
            {
                if (smartPort.PortId == pPort12.Port.PortId)
                    Check21 = false;
                else
                    Check11 = false;
            }

            if (Check11)
                CheckCompatibilityOfDetectedPort(ref brushP11);
            if (Check21)
                CheckCompatibilityOfDetectedPort(ref fPort22);
        }

        /// <summary>
        /// Builds a four-port view of a longer channel from its first two and last two ports, as
        /// the same ChannelPort objects, plus a copy of the state. Changes a C handler makes to
        /// those ports reach the original channel directly; only the state needs copying back.
        /// Example: ports p0 to p5 give p0, p1, p4, p5.
        /// </summary>
        public static Channel ConvertLtoC(Channel channelL)
        {
            var cntPorts = channelL.Ports.Count;
            // 0 1 - last - last
            var newPorts = new List<ChannelPort>()
            {
                channelL.Ports[0],
                channelL.Ports[1],
                channelL.Ports[cntPorts - 2],
                channelL.Ports[cntPorts - 1]
            };
            return new Channel()
            {
                ChannelState = channelL.ChannelState,
                Ports = newPorts
            };
        }

        /// <summary>
        /// Copies the state back and puts the four ports at the same end positions of channelL;
        /// ports between them are untouched. Channel is a reference type, so writing into channelL
        /// changes the caller's channel.
        /// </summary>
        public static void ConvertCtoL(Channel channelC, ref Channel channelL)
        {
            channelL.ChannelState = channelC.ChannelState;

            var cntPortsL = channelL.Ports.Count;
            var cntPortsC = channelC.Ports.Count;

            channelL.Ports[0] = channelC.Ports[0];
            channelL.Ports[1] = channelC.Ports[1];

            channelL.Ports[cntPortsL - 2] = channelC.Ports[cntPortsC - 2];
            channelL.Ports[cntPortsL - 1] = channelC.Ports[cntPortsC - 1];

        }

        /// <summary>
        /// The L handlers run the C handler of the same states on the four-port view and copy the
        /// result back, so the middle ports of the longer channel are never marked.
        /// </summary>
        public static void CalculateL_Sopen_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Sopen_Upartial(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Sopen_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Sopen_Ufull(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Sopen_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Sopen_Uopen(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Sfull_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Sfull_Upartial(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Sfull_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Sfull_Ufull(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Sfull_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Sfull_Uopen(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Spartial_Upartial(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Spartial_Upartial(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Spartial_Ufull(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Spartial_Ufull(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        public static void CalculateL_Spartial_Uopen(ChannelData channelData, Channel channel, CopperPort smartPort)
        {
            var channelC = ConvertLtoC(channel);
            CalculateC_Spartial_Uopen(channelData, channelC, smartPort);
            ConvertCtoL(channelC, ref channel);
        }

        //helper functions for setting port connections status: 

        static void MarkDetectedFFConnection(ref ChannelPort port1, ref ChannelPort port2)
        {
            // Marks the front of both ports detected without setting an error. ChannelPort is a
            // reference type, so the change reaches channel.Ports with or without the ref
            // parameters.
            port1.ChannelFront = Port.FrontState.Detected;
            port2.ChannelFront = Port.FrontState.Detected;
        }

        /// <summary>
        /// Marks both given ports' fronts detected and puts EndDeviceWasDetected on the one that is
        /// not the device port: port2 when port1 is a RackEndDevicePort or DevicePort, else port1.
        /// Each port in middlePorts gets front and back detected. Example from
        /// CalculateF_Sfull_Uopen: index 0 and index 2 with index 1 in the middle.
        /// </summary>
        static void MarkDetectedIndirectFBConnection(ref ChannelPort port1, ref ChannelPort port2, List<ChannelPort> middlePorts)
        {
            if (port1.Port is RackEndDevicePort || port1.Port is DevicePort)
            {
                port1.ChannelFront = Port.FrontState.Detected;
                port2.ChannelFront = Port.FrontState.Detected;
                port2.Error = ErrorCode.EndDeviceWasDetected;
            }
            else
            {
                port2.ChannelFront = Port.FrontState.Detected;
                port1.ChannelFront = Port.FrontState.Detected;
                port1.Error = ErrorCode.EndDeviceWasDetected;
            }
            if (middlePorts != null)
            {
                foreach (var port in middlePorts)
                {
                    port.ChannelFront = Port.FrontState.Detected;
                    port.ChannelBack  = Port.BackState.Detected;
                }
            }

        }

        /// <summary>
        /// The device side gets its front detected, the other port its back detected plus
        /// EndDeviceWasDetected; when port1 is not a device port, port2 is treated as the device
        /// side.
        /// </summary>
        static void MarkDetectedFBConnection(ref ChannelPort port1, ref ChannelPort port2)
        {
            if (port1.Port is RackEndDevicePort || port1.Port is DevicePort)
            {
                port1.ChannelFront = Port.FrontState.Detected;
                port2.ChannelBack = Port.BackState.Detected;
                port2.Error = ErrorCode.EndDeviceWasDetected;
            }
            else
            {
                port2.ChannelFront = Port.FrontState.Detected;
                port1.ChannelBack = Port.BackState.Detected;
                port1.Error = ErrorCode.EndDeviceWasDetected;
            }
        }

        /// <summary>
        /// Acts only on a pair of one BasePanelPort and one RackEndDevicePort or DevicePort, in
        /// either order; other pairs change nothing. A compatible device port gets its front marked
        /// missing and WrongCompatibilityDefinition, the panel port its back marked missing; an
        /// incompatible one raises the channel state, from the smart port's scanner status when one
        /// is given.
        /// </summary>
        static void MarkMissingFBConnection(ref ChannelPort port1, ref ChannelPort port2, ref Channel channel, CopperPort smartPortInMissingPc = null)
        {
            ChannelPort singlePort = null, fullPort = null;
            if (port1.Port is BasePanelPort && (port2.Port is RackEndDevicePort || port2.Port is DevicePort))
            {
                singlePort = port1;
                fullPort = port2;
            }
            else if (port2.Port is BasePanelPort && (port1.Port is RackEndDevicePort || port1.Port is DevicePort))
            {
                singlePort = port2;
                fullPort = port1;
            }

            if (singlePort == null || fullPort == null)
                return;

            if (fullPort.IsCompatible)
            {
                fullPort.ChannelFront = Port.FrontState.Missing;
                singlePort.ChannelBack = Port.BackState.Missing;
                fullPort.Error = ErrorCode.WrongCompatibilityDefinition;
                
            }
            else
            {
                IncreaseChannelState(ref channel.ChannelState, smartPortInMissingPc);
            }
        }

        /// <summary>
        /// Placeholders are skipped; an incompatible real port gets WrongCompatibilityDefinition,
        /// overwriting any earlier error, and a compatible one is left as it is.
        /// </summary>
        static void CheckCompatibilityOfDetectedPort(ref ChannelPort chanelPort)
        {
            if (chanelPort.Port.PortId == WebEntities.DefaultEntityId)
                return;

            if (chanelPort.IsCompatible == false)
            {
                chanelPort.Error = ErrorCode.WrongCompatibilityDefinition;
            }
        }

        /// <summary>
        /// Needs one RackEndDevicePort or DevicePort in the pair, port2 checked first, but the
        /// other port may be of any kind. Pairs whose stored fronts are both WoConnect are skipped.
        /// </summary>
        static void MarkMissingFFConnection(ref ChannelPort port1, ref ChannelPort port2, ref Channel channel, CopperPort smartPortInMissingPc = null)
        {
            ChannelPort singlePort = null, fullPort = null;
            if ((port2.Port is RackEndDevicePort || port2.Port is DevicePort))
            {
                singlePort = port1;
                fullPort = port2;
            }
            else if ((port1.Port is RackEndDevicePort || port1.Port is DevicePort))
            {
                singlePort = port2;
                fullPort = port1;
            }

            if (singlePort == null || fullPort == null)
                return;

            if (singlePort.Port.Front == Port.FrontState.WoConnect && fullPort.Port.Front == Port.FrontState.WoConnect)
                return;


            // Compatible device port: the single side's PortUse null flags the device, true flags
            // both, false flags nothing. An incompatible one raises the state unless the single
            // side is explicitly unused.
            if (fullPort.IsCompatible)
            {
                if (singlePort.PortUse == null)
                {
                    fullPort.Error = ErrorCode.WrongCompatibilityDefinition;
                }
                else if (singlePort.PortUse == true)
                {
                    singlePort.Error = ErrorCode.WrongCompatibilityDefinition;
                    fullPort.Error = ErrorCode.WrongCompatibilityDefinition;
                }
            }
            else
            {
                if (singlePort.PortUse != false)
                {
                    IncreaseChannelState(ref channel.ChannelState, smartPortInMissingPc);
                }
            }
        }

        /// <summary>
        /// Moves the state one step: Undetected, Detected or Unused become Partial, Partial becomes
        /// FullChannel, and any other value becomes Unused. With a smart port given, the step
        /// starts from that port's own scanner status and is kept only if it ends above the current
        /// state. Example: state Detected and a smart port reporting DeviceOrSwitch: the scan maps
        /// to Partial, the step gives FullChannel, kept if its enum value exceeds Detected's.
        /// </summary>
        static void IncreaseChannelState(ref OutletServerStatus state, CopperPort smartPortInMissingPc = null)
        {
            var stateScan = state;

            if (smartPortInMissingPc != null)
                stateScan = ConvertScannerServerStatus(null, (OutletStatus?)smartPortInMissingPc.ScannerStatus);

            var newState = OutletServerStatus.Unused;

            switch (stateScan)
            {
                case OutletServerStatus.Undetected:
                case OutletServerStatus.Detected:
                case OutletServerStatus.Unused:
                    newState = OutletServerStatus.Partial;
                    break;
                case OutletServerStatus.Partial:
                    newState = OutletServerStatus.FullChannel;
                    break;
            }

            if (smartPortInMissingPc == null || (int)newState > (int)state)
                state = newState;
        }

        /// <summary>
        /// Adds generic alerts to ports the handlers left without an error. Only real ports count,
        /// and panel ports only when their panel is loaded and holds a scanner port key. A port
        /// whose PortUse is false gets a code by its ChannelFront: Connected, Used, Detected and
        /// Missing each have their own; with any other front it gets PortConnectedAndUnused only
        /// when the channel is FullChannel and a scanner reported.
        /// </summary>
        private void AddPortsAlerts(Channel channel, bool isSmartOnline)
        {
            foreach (var port in channel.Ports)
            {
                //only if no error yet
                if (port.Error == ErrorCode.OK && port.Port.PortId != 0
                    && (!(port.Port is BasePanelPort) || ((port.Port as BasePanelPort).GetPanel() != null
                    && (port.Port as BasePanelPort).GetPanel().ScannerPortReference.EntityKey != null)))
                {
                    if (port.ChannelFront == Port.FrontState.Connected && port.PortUse == false)
                        port.Error = ErrorCode.PortConnectedAndUnused;
                    else if (port.ChannelFront == Port.FrontState.Used && port.PortUse == false)
                        port.Error = ErrorCode.PortUsedByFullchannel;
                    else if (port.ChannelFront == Port.FrontState.Detected && port.PortUse == false)
                        port.Error = ErrorCode.PortDetectedAndUnused;
                    else if (port.ChannelFront == Port.FrontState.Missing && port.PortUse == false)
                        port.Error = ErrorCode.PortMissingAndUnused;

                    else if (channel.ChannelState == OutletServerStatus.FullChannel && isSmartOnline)
                    {
                        if (port.PortUse == false)
                            port.Error = ErrorCode.PortConnectedAndUnused;
                    }
                }
            }
        }

        /// <summary>
        /// Builds every channel for reports and filters them, without the cache and without
        /// refreshing port states. Each non-detached connection seeds a traversal unless its Port1
        /// was already placed in a channel.
        /// </summary>
        public static List<Channel> GetReportChannels(ChannelsFilters filter)
        {
            List<Channel> channels = new List<Channel>();
            using (var portWrapper = new WebEntityWrapper())
            {
                var context = portWrapper.Context;

                List<int> processedPorts = new List<int>();

                // Loads all ports with RackEquipment and Location into the context so the
                // traversal below finds them already tracked.
                context.Ports.Include("RackEquipment").Include("Location").ToList();
                foreach (var pcon in context.PortConnections.Where(con => con.Status != (int)PortConnection.ConnectionStatus.Detached).ToList())
                {
                    // Port1's id is read from the relationship key, so the processed check does
                    // not need the related port object.
                    int portCon1Id = Int32.Parse(pcon.Port1Reference.EntityKey.EntityKeyValues.First().Value.ToString());
                    if (processedPorts.Contains(portCon1Id))
                        continue;

                    
                    List<PortConnection> connections = new List<PortConnection>();
                    Instance.GetChannelPortConnections(pcon.Port1, ref connections, true);
                    List<Port> channelPorts = Instance.GetAllChannelPorts(connections);

                    // The HW filter compares only the first port's HwType; a filtered-out chain's
                    // ports are not marked processed, so another connection of the same chain
                    // repeats the traversal and is filtered again.
                    if (filter.HWTypes != null && channelPorts.Count > 0)
                    {
                        int firstPortHwtype = channelPorts.FirstOrDefault().HwType;
                        if (!filter.HWTypes.Contains(firstPortHwtype))
                            continue;
                    }

                    // Every port id is recorded as processed even when another port of the chain
                    // was already seen; a single already-seen port drops the whole chain.
                    bool skip2 = false;
                    foreach (var port in channelPorts)
                    {
                        if (processedPorts.Contains(port.PortId))
                        {
                            skip2 = true;
                        }
                        else
                        {
                            processedPorts.Add(port.PortId);
                        }
                    }
                    if (skip2)
                        continue;

                    //here channel contains all port ids
                    if (channelPorts.Count(cp => cp.PortId > 0) < 2)
                        continue;


                    // Chains with fewer than two real ports were skipped above.
                    // CalculateChannelState is called directly, so its exceptions leave this
                    // method.
                    ChannelData data = new ChannelData(channelPorts, connections);
                    Channel channel = Instance.CalculateChannelState(data);
                    if (filter.StatusIds == null || filter.StatusIds.Contains((int)channel.ChannelState))
                    {
                        //add scannerId
                        int scannerHwId = 0;
                        // The scanner id comes from the first real panel port's panel, through its
                        // scanner port and scanner license; it stays 0 when any link in that path
                        // is absent.
                        var panel = channelPorts.OfType<BasePanelPort>().FirstOrDefault(p => p.PortId > 0);
                        if (panel != null)
                        {
                            var ap = panel.GetPanel();
                            if (ap.ScannerPortReference.EntityKey != null)
                            {
                                // Loads the scanner port with its Scanner and ScannerLicense
                                // through the reference's source query, so the navigation below is
                                // populated.
                                ap.ScannerPortReference.CreateSourceQuery().Include("Scanner.ScannerLicense").ToList();

                                if (ap.ScannerPort != null && ap.ScannerPort.Scanner.ScannerLicense != null)
                                {
                                    scannerHwId = (int)ap.ScannerPort.Scanner.ScannerLicense.ScannerHWID;
                                    channel.ScannerId = scannerHwId.ToString();
                                }
                            }
                        }

                        // A channel whose scanner id stays 0 passes only if 0 is among the
                        // requested scanner ids.
                        if(filter.ScannerIds != null && !filter.ScannerIds.Contains(scannerHwId))
                        {
                            continue;
                        }

                        channel.InitReportValues();
                        channels.Add(channel);
                    }
                }
                
            }

            return channels;
        }

        /// <summary>
        /// Stores the state computed for port's channel on the channel's smart panel port and, for
        /// manual requests, reacts on switch ports when that state enters or leaves FullChannel.
        /// Errors while building the channel are logged and end the method; a channel with no smart
        /// panel port changes nothing.
        /// </summary>
        public void SetOutletServerStatus(bool isManual, Port port, bool isPreloaded = false)
        {
            if (port == null) return;

            Channel channel = null;
            List<Port> ports = null;

            try
            {
                channel = GetChannel(port.PortId, isPreloaded, false);
                // Only ports with positive ids are kept, so placeholders never reach
                // GetAttachedSmartPortInChannel or the switch loop.
                ports = channel.Ports.Where(cp => cp.Port.PortId > 0).Select(cp => cp.Port).ToList();
            }
            catch (Exception ex)
            {
                LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, ex);
                return;
            }
                
            SmartPanelPort smartPort = null;
            if (port is SmartPanelPort)
                smartPort = port as SmartPanelPort;
            else
                smartPort = port.GetAttachedSmartPortInChannel(ports);

            if (smartPort == null) return;

            // The old state is read before the new one is written, so the comparison below sees
            // the transition. Example: old Partial, new FullChannel queues a manual switch
            // request; old FullChannel, new Partial starts ICMP for each IP known on the switch
            // port.
            OutletServerStatus oldChannelState = (OutletServerStatus)smartPort.ChannelState;
            smartPort.ChannelState = (int)channel.ChannelState;

            if (isManual)
            {
                foreach (SwitchPort swtichPort in ports.OfType<SwitchPort>())
                {
                    if (oldChannelState != OutletServerStatus.FullChannel && smartPort.ChannelState == (int)OutletServerStatus.FullChannel)
                    {
                        DiscoveryManager.Instance.AddSwitchRequest(swtichPort.GetSwitch(), RequestType.Manual);
                    }
                    else
                        if (oldChannelState == OutletServerStatus.FullChannel && smartPort.ChannelState != (int)OutletServerStatus.FullChannel)
                    {
                        // MacIps is loaded on demand when the entity came without it.
                        if (!swtichPort.MacIps.IsLoaded)
                        {
                            swtichPort.MacIps.Load();
                        }

                        foreach (MacIp macIp in swtichPort.MacIps)
                        {
                            DiscoveryManager.Instance.StartIcmp(macIp.IP, swtichPort.PortId, false);
                        }

                    }
                }
            }
        }
        
        /// <summary>
        /// Refreshes the stored channel state of the outlet owning the first OutletPort in
        /// channelPorts and records an update for that port with ChangeMonitor. All Outlet
        /// locations with their ports are loaded and matched in memory by port id; no outlet port
        /// or no matching outlet changes nothing.
        /// </summary>
        public void UpdateChannelOnOutlet(WebEntities context, List<Port> channelPorts)
        {
            Port outletPort = channelPorts.Where(p => p is OutletPort).FirstOrDefault();
            if (outletPort == null) return;

            //storing channel state on outlet panel
            var outlet = context.Locations.OfType<Outlet>().Include("Ports").ToList()
                .Where(o => o.Port.PortId == outletPort.PortId).FirstOrDefault();

            if (outlet != null)
            {
                outlet.Port.RefreshChannelState();
                ChangeMonitor.Instance.SetChange(context, outletPort, ChangeStatus.Update);
            }
        }


        /// <summary>
        /// Stores the channel under each of its port ids, so a later lookup from any port of the
        /// chain hits. A port id of 0 throws InvalidDataContractException inside the write lock,
        /// after entries for the earlier ports have been written.
        /// </summary>
        private void UpdateCachedChannel(ChannelData data)
        {
            using (new Locker(_locker, LockerType.Write))
            {
                //update id to same value - update on every port
                //cached model should NOT be used for port modification operations,
                //cached values should be used as read only data source
                foreach (var port in data.OrderedPorts)
                {
                    if (port.PortId == 0)
                        throw new InvalidDataContractException();
                    //update ports channel
                    _portsChannelCache[port.PortId] = new CachedChannelData(data);
                }
            }
        }


        /// <summary>
        /// Read-locked lookup that returns null when the port has no cached channel.
        /// </summary>
        private CachedChannelData GetCachedChannel(int portId)
        {
            using (new Locker(_locker, LockerType.Read))
            {
                if (_portsChannelCache.ContainsKey(portId))
                {
                    return _portsChannelCache[portId];
                }
                return null;
            }
        }

        /// <summary>
        /// Empties the cache in place under the write lock.
        /// </summary>
        public void ClearCachedChannels()
        {
            using (new Locker(_locker, LockerType.Write))
            {
                _portsChannelCache.Clear();
            }
        }

        /// <summary>
        /// With null, replaces the whole cache with an empty dictionary. With a list, drops the
        /// cached channel of each listed port: every port id of that channel is removed, so no port
        /// keeps an entry for a chain that contained a changed port. Ports not in the cache are
        /// ignored.
        /// </summary>
        public void UpdateCachedChannels(List<Port> portsToUpdate = null)
        {
            using (new Locker(_locker, LockerType.Write))
            {

                if (portsToUpdate == null)
                {
                    _portsChannelCache = new Dictionary<int, CachedChannelData>();
                    return;
                }

                //reduced cache
                foreach (var port in portsToUpdate)
                {
                    if (_portsChannelCache.ContainsKey(port.PortId))
                    {
                        var cachedChannel = _portsChannelCache[port.PortId];

                        if (cachedChannel != null)
                        {
                            //remove all ports in channel
                            foreach (var portId in cachedChannel.OrderedPorts)
                            {
                                _portsChannelCache.Remove(portId);
                            }
                        }
                    }
                }
            }
        }
    }
}
