/*
 * Builds an ordered view of one cabling channel from a set of ports and the connections between
 * them. The constructor first sorts the channel into a ChannelType by counting cross-connect
 * panels, interconnect panels, outlets and smart panels. It then picks an end port according to
 * that type and follows connections one by one to fill OrderedPorts. Last, it sets ServerStatus
 * from how many device ports have a nonzero id. The public methods read Connections and
 * OrderedPorts to find front or back connections, patch cords and panel pairs, and to list the
 * port kinds and connection sides that the channel's type expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CommonServersLib.Translations;

namespace ServerLogic.Models
{
    /// <summary>
    /// Every public field is a data member, so Type, both port lists and ServerStatus are
    /// serialized together.
    /// </summary>
    [DataContract]
    public class ChannelData
    {
        #region Props

        /// <summary>
        /// Ports in channel order, from the end port that GetChannelFirstPort chooses to the last
        /// port the walk reaches. Ports the walk never reaches are not in this list.
        /// </summary>
        [DataMember]
        public List<Port> OrderedPorts;
        /// <summary>
        /// This is the list instance passed to the constructor. It is assigned, not copied, so
        /// later changes to the caller's list affect every lookup here.
        /// </summary>
        [DataMember]
        public List<PortConnection> Connections;
        /// <summary>
        /// Set once in the constructor, before the port walk, because the choice of starting port
        /// depends on it.
        /// </summary>
        [DataMember]
        public ChannelType Type;

        /// <summary>
        /// Starts as Unused and is recomputed by InitServerStatus at the end of construction.
        /// </summary>
        [DataMember]
        public OutletServerStatus ServerStatus = OutletServerStatus.Unused;

        #endregion


        #region Constructors
        /// <summary>
        /// Needs at least one port and a non-null connection list, which may be empty. A null or
        /// empty port list, or a null connection list, raises NullReferenceException rather than an
        /// argument exception.
        /// </summary>
        public ChannelData(List<Port> ports,List<PortConnection> connections)
        {
            if(ports == null || ports.Count == 0 || connections == null)
                throw new NullReferenceException();

            // GetChannelFirstPort switches on Type. If this line moved after the next call, the
            // end port would be chosen with the enum's default Type instead of the classified one.
            Type = GetChannelType(ports, connections);

            // Stores Connections before the walk, because the end-port search and every connection
            // lookup read that field.
            SetChannelPortsAndConnections(ports, connections);
            // Runs last because it counts ports in OrderedPorts, which the previous call fills.
            InitServerStatus();
            
        }

        #endregion


        #region Private
        /// <summary>
        /// Turns the number of device ports with a nonzero PortId into a status. Zero devices gives
        /// Undetected only if the channel has a panel port and at least one connection. One device
        /// gives Partial only if there is more than one ordered port. Exactly two gives
        /// FullChannel. Any other count, including three or more, leaves Unused.
        /// </summary>
        private void InitServerStatus()
        {
            // Ports whose PortId is 0 are not counted. For example, two RackEndDevicePort entries
            // with ids 5 and 0 and no DevicePort give a count of one.
            int devicesCount = OrderedPorts.OfType<RackEndDevicePort>().Count(p => p.PortId != 0) + OrderedPorts.OfType<DevicePort>().Count(p => p.PortId != 0);
            // Reset here so each branch below only has to set the non-default outcome.
            ServerStatus = OutletServerStatus.Unused;

            if (devicesCount == 0)
            {
                // With no devices, a channel made only of panel ports and connections is reported
                // as present but undetected.
                if (OrderedPorts.OfType<BasePanelPort>().Count() > 0 && Connections.Count() > 0)
                    ServerStatus = OutletServerStatus.Undetected;
            }
            else if (devicesCount == 1)
            {
                // A single device port that has no other ports in its chain stays Unused.
                if (OrderedPorts.Count() > 1)
                    ServerStatus = OutletServerStatus.Partial;
            }
            else if (devicesCount == 2)
            {
                ServerStatus = OutletServerStatus.FullChannel;
            }
        }
        /// <summary>
        /// Walks the chain from the end port. At each step it asks GetChannelNextPort for the
        /// neighbour reached through a connection that does not lead back to the previous port, and
        /// it stops when that call returns null.
        /// </summary>
        private void SetChannelPortsAndConnections(List<Port> ports, List<PortConnection> connections)
        {
            Connections = connections;
            List<Port> orderedPorts = new List<Port>();

            Port firstPort = GetChannelFirstPort(ports);
            // Null on the first step, so GetChannelNextPort accepts a connection on either side of
            // the end port.
            Port prevPort = null;
            while (firstPort != null)
            {
                orderedPorts.Add(firstPort);
                // Holds the current port so it can become prevPort after the step. Setting
                // prevPort before the call would compare the next lookup against the wrong port
                // and could send the walk back.
                Port newFirstPort = firstPort;
                firstPort = GetChannelNextPort(ports, firstPort,prevPort);
                prevPort = newFirstPort;
            }

            OrderedPorts = orderedPorts;
        }

        /// <summary>
        /// Returns the port at the other end of the chosen connection, matched by PortId, or null
        /// when no front or back connection qualifies. A connection qualifies if prevPort is null
        /// or neither of its ends has prevPort's id. When both the front and back connections
        /// qualify, the back one wins because it is checked second. Example: at a panel reached
        /// from a switch through its front, the front connection has the switch's id and is
        /// skipped, so the walk goes on through the back connection.
        /// </summary>
        private Port GetChannelNextPort(List<Port> ports, Port port, Port prevPort)
        {
            PortConnection connection = null;
            PortConnection frontConnection = FindFrontConnection(port);
            PortConnection backConnection = FindBackConnection(port);

            if (frontConnection != null)
            {
                if (prevPort == null)
                    connection = frontConnection;
                else if (frontConnection.Port1.PortId != prevPort.PortId && frontConnection.Port2.PortId != prevPort.PortId)
                    connection = frontConnection;
            }

            if (backConnection != null)
            {
                if (prevPort == null)
                    connection = backConnection;
                else if (backConnection.Port1.PortId != prevPort.PortId && backConnection.Port2.PortId != prevPort.PortId)
                    connection = backConnection;
            }


            // If neither end of the connection has the current port's id, the method falls through
            // to null and the walk ends.
            if (connection != null)
            {
                if (connection.Port1.PortId == port.PortId)
                    return connection.Port2;
                if (connection.Port2.PortId == port.PortId)
                    return connection.Port1;
            }

            return null;
        }

        /// <summary>
        /// Chooses where the walk starts. Candidates are ports that appear in fewer than two
        /// connections, which are the chain's ends. Each group of types applies its own preference
        /// among them, and if none matches, the first candidate is taken.
        /// </summary>
        private Port GetChannelFirstPort(List<Port> ports)
        {
            // A single port is its own chain. The constructor guarantees the list is not empty, so
            // this returns that port.
            if (ports.Count() <= 1)
                return ports.FirstOrDefault();
            // Counts connections for each port by matching the port object with ==. An end port
            // normally has one connection and an isolated port has none.
            var lessConnectedPorts = ports.Where(p => Connections.Count(con => con.Port1 == p || con.Port2 == p) < 2).ToList();
            
            Port finalPort = null;
            switch (Type)
            {
                case ChannelType.A:
                case ChannelType.B:
                    // Prefers a device port that has a front-to-front connection, so the walk
                    // starts at the device end. Otherwise it takes any end panel port.
                    finalPort = lessConnectedPorts.OfType<RackEndDevicePort>().FirstOrDefault(p => Connections.Count(c=> (c.Port1Side == (int)Port.Side.Front && c.Port2Side == (int)Port.Side.Front) && (c.Port1.PortId == p.PortId || c.Port2.PortId == p.PortId)) > 0);
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<BasePanelPort>().FirstOrDefault();
                    break;
                case ChannelType.C:
                case ChannelType.H:
                case ChannelType.F:
                case ChannelType.L:
                case ChannelType.K:
                    // Prefers a device port connected directly to a smart panel port, then an end
                    // smart panel port, then an outlet.
                    finalPort = lessConnectedPorts.OfType<RackEndDevicePort>().FirstOrDefault(p => Connections.Count(c => (c.Port1.PortId == p.PortId || c.Port2.PortId == p.PortId) && (c.Port1 is SmartPanelPort || c.Port2 is SmartPanelPort)) > 0);
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<SmartPanelPort>().FirstOrDefault();
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<OutletPort>().FirstOrDefault();
                    break;
                case ChannelType.D:
                case ChannelType.D1:
                    // Starts at a switch port if one is an end, otherwise at any device port end.
                    finalPort = lessConnectedPorts.OfType<SwitchPort>().FirstOrDefault();
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<RackEndDevicePort>().FirstOrDefault();
                    break;
                case ChannelType.E:
                case ChannelType.G1:
                case ChannelType.G:
                    // Prefers a device port with a front-to-front connection that touches a panel
                    // port, then a non-smart interconnect panel port, then an outlet.
                    finalPort = lessConnectedPorts.OfType<RackEndDevicePort>().FirstOrDefault(p => Connections.Count(c => (c.Port1Side == (int)Port.Side.Front && c.Port2Side == (int)Port.Side.Front) && (c.Port1.PortId == p.PortId || c.Port2.PortId == p.PortId) && (c.Port1 is BasePanelPort || c.Port2 is BasePanelPort)) > 0);
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<BasePanelPort>().FirstOrDefault(p => !(p is SmartPanelPort) && p.Architecture == (int)ConnectType.InterConnect);
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<OutletPort>().FirstOrDefault();
                    break;
                case ChannelType.F1:
                case ChannelType.K1:
                    // Unlike the case above, the device's connection only needs a back side on
                    // either end, and the panel fallback looks for cross-connect rather than
                    // interconnect architecture.
                    finalPort = lessConnectedPorts.OfType<RackEndDevicePort>().FirstOrDefault(p => Connections.Count(c => (c.Port1Side == (int)Port.Side.Back || c.Port2Side == (int)Port.Side.Back) && (c.Port1.PortId == p.PortId || c.Port2.PortId == p.PortId) && (c.Port1 is BasePanelPort || c.Port2 is BasePanelPort)) > 0);
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<BasePanelPort>().FirstOrDefault(p => !(p is SmartPanelPort) && p.Architecture == (int)ConnectType.CrossConnect);
                    if (finalPort == null)
                        finalPort = lessConnectedPorts.OfType<OutletPort>().FirstOrDefault();
                    break;

            }
            // Used whenever the preferences above find nothing. First throws
            // InvalidOperationException when every port has two or more connections, because then
            // there are no candidates.
            if (finalPort == null)
                finalPort = lessConnectedPorts.First();
            return finalPort;
        }
        /// <summary>
        /// Sorts the channel by counts alone, plus one connection check for channels made only of
        /// cross-connect panels. Cross-connect panels are chosen by the port's own Architecture,
        /// but interconnect panels by the Architecture of the panel that GetPanel returns.
        /// </summary>
        private static ChannelType  GetChannelType(List<Port> ports, List<PortConnection> connections)
        {
            List<BasePanelPort> panelsXc = ports.OfType<BasePanelPort>().Where(p=>p.Architecture == (int)ConnectType.CrossConnect).ToList();
            List <BasePanelPort> panelsCisco = ports.OfType<BasePanelPort>().Where(p => p.GetPanel().Architecture == (int)ConnectType.InterConnect).ToList();

            int panelsXcCount = panelsXc.Count;
            int panelsXcSmartCount = panelsXc.OfType<SmartPanelPort>().Count();
            int panelsCiscoCount = panelsCisco.Count;
            int panelsCiscoSmartCount = panelsCisco.OfType<SmartPanelPort>().Count();
            int outletsCount = ports.OfType<OutletPort>().Count();


            // Rejects a channel with more than two smart cross-connect ports, more than one smart
            // interconnect port, or smart ports of both kinds, and throws with a translated
            // message.
            if(panelsXcSmartCount > 2 || panelsCiscoSmartCount > 1 || (panelsXcSmartCount > 0 && panelsCiscoSmartCount > 0))
                throw new InvalidOperationException(CommonServersLib.Translations.TranslationManager.GetException("Channel_TooManySmart"));

            // Each pass tests the rules in order and returns on the first match. If nothing
            // matches and there are more than two cross-connect panels, two are removed from the
            // count and the rules run again, so extra panel pairs reduce to a known shape.
            // Example: six cross-connect panels and nothing else match nothing at 6, then match
            // the 3–4 rule at 4 and give K or K1.
            while (true)
            {
                // One interconnect panel and nothing else gives A, or B when that panel is smart.
                if (panelsXcCount == 0 && panelsCiscoCount == 1 && outletsCount == 0)
                {
                    if (panelsCiscoSmartCount == 0)
                        return ChannelType.A;
                    else
                        return ChannelType.B;
                }

                // No cross-connect panels, and two interconnect panels or outlets in total, gives
                // C when there is a smart interconnect panel and E otherwise.
                if (panelsXcCount == 0 && (panelsCiscoCount + outletsCount) == 2)
                {
                    if (panelsCiscoSmartCount == 1)
                        return ChannelType.C;
                    else
                        return ChannelType.E;
                }

                // Only cross-connect panels: a back-to-back connection between two listed
                // cross-connect panels gives K or K1, and its absence gives D or D1. A smart
                // cross-connect panel picks the first of each pair. The check uses the full panel
                // list even after the loop has reduced the count.
                if (panelsXcCount >= 1 && panelsXcCount <= 2 && panelsCiscoCount + outletsCount == 0)
                {
                    if (connections.FirstOrDefault(c => panelsXc.Contains(c.Port1) && panelsXc.Contains(c.Port2) && c.Port1Side == (int)Port.Side.Back && c.Port2Side == (int)Port.Side.Back) == null)
                    {
                        if (panelsXcSmartCount > 0)
                            return ChannelType.D;
                        else
                            return ChannelType.D1;
                    }
                    else
                    {
                        if (panelsXcSmartCount > 0)
                            return ChannelType.K;
                        else
                            return ChannelType.K1;
                    }
                }

                // One interconnect panel or outlet beside one or two cross-connect panels. A smart
                // interconnect panel gives H before the cross-connect smart count is tested.
                if (panelsXcCount >= 1 && panelsXcCount <= 2 && panelsCiscoCount + outletsCount == 1)
                {
                    if (panelsCiscoSmartCount == 1)
                        return ChannelType.H;
                    if (panelsXcSmartCount > 0)
                        return ChannelType.F;
                    else return ChannelType.F1;
                }

                // Two smart cross-connect panels give G. Otherwise a smart interconnect panel
                // gives L, and anything else gives G1.
                if (panelsXcCount == 2 && panelsCiscoCount + outletsCount == 2)
                {
                    if (panelsXcSmartCount == 2)
                        return ChannelType.G;
                    if (panelsCiscoSmartCount > 0)
                        return ChannelType.L;
                    return ChannelType.G1;
                }

                if (panelsXcCount >= 3 && panelsXcCount <= 4 && panelsCiscoCount + outletsCount == 0)
                {
                    if (panelsXcSmartCount > 0)
                        return ChannelType.K;
                    return ChannelType.K1;
                }

                // With two or fewer panels, no further reduction can reach a rule, so the loop
                // ends. Example: two cross-connect panels with three outlets match nothing and
                // fall through to E.
                if (panelsXcCount <= 2) break;

                panelsXcCount -= 2;
            }


            // Default for any shape the rules do not cover, such as a channel made only of device
            // ports.
            return ChannelType.E;
        }

        #endregion






        #region Publick methods
        /// <summary>
        /// Returns the first connection in list order in which the port is on either end with its
        /// front side. If a port has several front connections, only the first is returned.
        /// </summary>
        public PortConnection FindFrontConnection(Port port)
        {
            return Connections.FirstOrDefault(con => (con.Port1 == port && con.Port1Side == (int)Port.Side.Front) || (con.Port2 == port && con.Port2Side == (int)Port.Side.Front));
        }
        /// <summary>
        /// Same lookup as FindFrontConnection, but for the back side.
        /// </summary>
        public PortConnection FindBackConnection(Port port)
        {
            return Connections.FirstOrDefault(con => (con.Port1 == port && con.Port1Side == (int)Port.Side.Back) || (con.Port2 == port && con.Port2Side == (int)Port.Side.Back));
        }

        /// <summary>
        /// Returns the shared front connection only when both ports' first front connections are
        /// the same object and that object is a PatchCord. When neither port has a front
        /// connection, both lookups are null, the is test fails, and null is returned.
        /// </summary>
        public PatchCord FindPatchcord(Port port1, Port port2)
        {
            PortConnection port1Con = FindFrontConnection(port1);
            PortConnection port2Con = FindFrontConnection(port2);

            if (port1Con == port2Con && port1Con is PatchCord)
            {
                return port1Con as PatchCord;
            }
            return null;
        }
        /// <summary>
        /// Lists the expected port kinds, from switch to end device, for the channel's Type. Types
        /// with both an outlet path and a server path get two lists, with the outlet path first.
        /// For H, F1, L, K1, G1 and K, a pair of cross-connect panel entries repeats once per entry
        /// of GetPanelsPatchcords. A Type without a case gives an empty list.
        /// </summary>
        public List<List<ChannelPortType>> GetOrderedTypes()
        {
            var res = new List<List<ChannelPortType>>();

            // Each entry is either a patched pair or an unpatched panel, and each one adds two
            // cross-connect slots below.
            var panelsCount = GetPanelsPatchcords().Count;

            switch (Type)
            {
                case ChannelType.A:
                    res.Add(new List<ChannelPortType> 
                    { new ChannelPortType(typeof(SwitchPort)), new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(ServerPort)) });

                    break;
                case ChannelType.B:
                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)), new ChannelPortType(typeof(SmartPanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(ServerPort)) });
                    break;
                case ChannelType.C:
                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)), new ChannelPortType(typeof(SmartPanelPort),ConnectType.InterConnect),new ChannelPortType(typeof(OutletPort)), new ChannelPortType(typeof(DevicePort)) });

                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)), new ChannelPortType(typeof(SmartPanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect),new ChannelPortType(typeof(ServerPort)), });
                    break;
                case ChannelType.D:
                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)),new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect), new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect), new ChannelPortType(typeof(ServerPort)) });

                    break;
                case ChannelType.D1:
                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)),new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect), new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect), new ChannelPortType(typeof(ServerPort)) });

                    break;
                case ChannelType.E:
                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)), new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect),new ChannelPortType(typeof(OutletPort)), new ChannelPortType(typeof(DevicePort)) });

                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)), new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect),new ChannelPortType(typeof(ServerPort)) });
                    break;

                // Example: with one panel entry, H is Switch, smart interconnect panel, two
                // cross-connect panels, ServerPort.
                case ChannelType.H:
                    List<ChannelPortType> H = new List<ChannelPortType>();
                    H.Add(new ChannelPortType(typeof(SwitchPort)));
                    H.Add(new ChannelPortType(typeof(SmartPanelPort), ConnectType.InterConnect));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        H.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                        H.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                    }
                    H.Add(new ChannelPortType(typeof(ServerPort)));
                    res.Add(H);
                    break;

                case ChannelType.F:
                    res.Add(new List<ChannelPortType>
                    {   new ChannelPortType(typeof(SwitchPort)),
                        new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect),
                        new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect),
                        new ChannelPortType(typeof(OutletPort)),
                        new ChannelPortType(typeof(DevicePort))
                    });
                    res.Add(new List<ChannelPortType> { new ChannelPortType(typeof(SwitchPort)), new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect), new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect),new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(ServerPort)) });
                    break;

                // Example: with one panel entry, the front list is Switch, two cross-connect
                // panels, Outlet, Device. The back list ends with an interconnect panel and
                // ServerPort instead.
                case ChannelType.F1:
                    List<ChannelPortType> F1Front = new List<ChannelPortType>();
                    F1Front.Add(new ChannelPortType(typeof(SwitchPort)));
                    for (int i = 0; i < panelsCount ; i++)
                    {
                        F1Front.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect));
                        F1Front.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect));
                        
                    }
                    F1Front.Add(new ChannelPortType(typeof(OutletPort)));
                    F1Front.Add(new ChannelPortType(typeof(DevicePort)));
                    res.Add(F1Front);
                    List<ChannelPortType> F1Back = new List<ChannelPortType>();
                    F1Back.Add(new ChannelPortType(typeof(SwitchPort)));
                    for (int j = 0; j < panelsCount;j++ )
                    {
                        F1Back.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                        F1Back.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                    }

                    F1Back.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect));
                    F1Back.Add(new ChannelPortType(typeof(ServerPort)));
                    res.Add(F1Back);
                    break;

                case ChannelType.L:
                    List<ChannelPortType> Lfront = new List<ChannelPortType>();
                    Lfront.Add(new ChannelPortType(typeof(SwitchPort)));
                    Lfront.Add(new ChannelPortType(typeof(SmartPanelPort), ConnectType.InterConnect));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        Lfront.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                        Lfront.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                    }
                    Lfront.Add(new ChannelPortType(typeof(OutletPort)));
                    Lfront.Add(new ChannelPortType(typeof(DevicePort)));
                    res.Add(Lfront);
                    List<ChannelPortType> LBack = new List<ChannelPortType>();
                    LBack.Add(new ChannelPortType(typeof(SwitchPort)));
                    LBack.Add(new ChannelPortType(typeof(SmartPanelPort), ConnectType.InterConnect));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        LBack.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                        LBack.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                    }
                    LBack.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.InterConnect));
                    LBack.Add(new ChannelPortType(typeof(ServerPort)));
                    res.Add(LBack);
                    break;

                case ChannelType.K1:
                    List<ChannelPortType> K1 = new List<ChannelPortType>();
                    K1.Add(new ChannelPortType(typeof(SwitchPort)));
                    for (int i = 0; i < panelsCount ; i++)
                    {
                        K1.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect));
                        K1.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect));
                    }
                    K1.Add(new ChannelPortType(typeof(ServerPort)));
                    res.Add(K1);
                    break;
                case ChannelType.G1:
                    List<ChannelPortType> G1front = new List<ChannelPortType>();
                    G1front.Add(new ChannelPortType(typeof(SwitchPort)));
                    G1front.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect));
                    for (int i = 0; i < panelsCount ; i++)
                    {
                        G1front.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                        G1front.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                    }
                    G1front.Add(new ChannelPortType(typeof(OutletPort)));
                    G1front.Add(new ChannelPortType(typeof(DevicePort)));
                    res.Add(G1front);


                    List<ChannelPortType> G1back = new List<ChannelPortType>();
                    G1back.Add(new ChannelPortType(typeof(SwitchPort)));
                    G1back.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        G1back.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                        G1back.Add(new ChannelPortType(typeof(BasePanelPort), ConnectType.CrossConnect));
                    }
                    G1back.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect));
                    G1back.Add(new ChannelPortType(typeof(ServerPort)));
                    res.Add(G1back);
                    break;

                case ChannelType.K:
                    List<ChannelPortType> K = new List<ChannelPortType>();
                    K.Add(new ChannelPortType(typeof(SwitchPort)));
                    K.Add(new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect));
                    K.Add(new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        K.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect));
                        K.Add(new ChannelPortType(typeof(BasePanelPort),ConnectType.CrossConnect));
                    }
                    K.Add(new ChannelPortType(typeof(ServerPort)));
                    res.Add(K);
                    break;
                case ChannelType.G:
                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)),new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect), new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect),  new ChannelPortType(typeof(OutletPort)), new ChannelPortType(typeof(DevicePort)) });
                    res.Add(new List<ChannelPortType>
                    { new ChannelPortType(typeof(SwitchPort)),new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect), new ChannelPortType(typeof(SmartPanelPort),ConnectType.CrossConnect),  new ChannelPortType(typeof(BasePanelPort),ConnectType.InterConnect), new ChannelPortType(typeof(ServerPort)) });
                    break;

            }
            return res;
        }
        /// <summary>
        /// Lists the side pair for each hop along the channel according to its Type. When
        /// panelsCount is at least one, the number of pairs is one less than the length of the
        /// first list GetOrderedTypes returns for the same Type.
        /// </summary>
        public List<ChannelConnection> GetOrderedConnectionSides()
        {
           List<ChannelConnection> result = new List<ChannelConnection>();

            var panelsCount = GetPanelsPatchcords().Count;

            switch (Type)
            {
                case ChannelType.A:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Front));
                    break;
                case ChannelType.B: 
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Front));
                    break;
                case ChannelType.C: 
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    break;
                case ChannelType.D:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Front));
                    break;
                case ChannelType.D1:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Front));
                    break;
                case ChannelType.E: 
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    break;

                case ChannelType.H:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    
                    // Runs panelsCount-1 times because the front hop of the last panel pair and
                    // its hop to the server come from the two lines after the loop. Example: two
                    // entries give six pairs for the seven ports of the H list.
                    for (int i = 0; i < panelsCount-1 ; i++)
                    {
                        result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                        result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    }
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Front));
                    break;
                case ChannelType.F: 
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    break;

                case ChannelType.F1:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Back));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                        result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    }
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    break;
                case ChannelType.L: 
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                        result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    }
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    break;

                case ChannelType.K1:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Back));
                    // Example: with two panel entries this gives Front–Back, Front–Front,
                    // Back–Back, Front–Front, Back–Front. That is five hops for the six ports of
                    // the K1 list.
                    for (int i = 0; i < panelsCount-1; i++)
                    {
                        result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                        result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    }
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Front));
                    break;
                case ChannelType.G1:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    for (int i = 0; i < panelsCount; i++)
                    {
                        result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                        result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    }
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));

                    break;
                case ChannelType.K:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    for (int i = 0; i < panelsCount-1; i++)
                    {
                        result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                        result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    }
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Front));
                    break;
                case ChannelType.G:
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    result.Add(new ChannelConnection(Port.Side.Back, Port.Side.Back));
                    result.Add(new ChannelConnection(Port.Side.Front, Port.Side.Front));
                    break;

            }
            return result;
        }
        /// <summary>
        /// return pair of panels connected to each other by patch-cords
        /// </summary>
        public List<KeyValuePair<Port, Port>> GetPanelsPatchcords()
        {
            List<KeyValuePair<Port, Port>> res = new List<KeyValuePair<Port, Port>>();
            // Only non-smart cross-connect panel ports in OrderedPorts count. Smart panels are
            // left out, even when they are cross-connect.
            List<BasePanelPort> panels = OrderedPorts.OfType<BasePanelPort>().Where(p => p.Architecture == (int)ConnectType.CrossConnect && !(p is SmartPanelPort)).ToList();
            List<BasePanelPort> observedPorts = new List<BasePanelPort>();
            // For each panel not yet seen, a port with no front connection is added as (port,
            // null). A port whose front connection leads to another listed panel is added with
            // that partner, and the partner is marked observed so the pair appears only once. A
            // front connection to anything else adds nothing. Example: P1 and P2 front-patched to
            // each other, plus an unpatched P3, give (P1,P2) and (P3,null), a count of two.
            foreach (var port in panels)
            {
                if (!observedPorts.Contains(port))
                {
                    var  frontCon = FindFrontConnection(port);
                    if (frontCon == null)
                        res.Add(new KeyValuePair<Port, Port>(port, null));
                    else
                    {
                        // Picks the opposite end by PortId. The as cast gives null if that end is
                        // not a panel port, and Contains then returns false.
                        BasePanelPort conPort = frontCon.Port1.PortId == port.PortId ? frontCon.Port2 as BasePanelPort : frontCon.Port1 as BasePanelPort;
                        if(panels.Contains(conPort))
                        {
                            res.Add(new KeyValuePair<Port, Port>(port, conPort));
                            observedPorts.Add(conPort);
                        }

                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Refreshes every port in channel order against the given context. Each port's parent is
        /// loaded first, then its front connections are read and applied, then its back
        /// connections.
        /// </summary>
        public void RefreshPortsStates(WebEntities context)
        {
            foreach (var item in OrderedPorts)
            {
                item.LoadParent();
                List<PortConnection> frontCons = item.GetPortConnections(Port.Side.Front, false);
                item.RefreshFrontState(context, frontCons, false);

                List<PortConnection> backCons = item.GetPortConnections(Port.Side.Back, false);
                item.RefreshBackState(context, backCons, false);
            }
        }
        #endregion
    }
}
