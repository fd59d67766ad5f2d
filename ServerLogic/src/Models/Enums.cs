/*
 * Plain integer enumerations for the models. Members marked [DataContract] and [EnumMember]
 * serialize by member name, or by the Value text where one is given, such as "Network Room". The
 * explicit numbers are what int casts read and write, so renumbering a member changes which name
 * an existing integer maps to. Several enums start at 1 or skip numbers, so 0 or a gap casts to a
 * value with no name.
 */
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    public enum AlarmStatus
    {
        New = 0,
        Open = 1,
        Closed = 2,
        Archived = 3,
    }

    /// <summary>
    /// Starts at 1 and skips 3, 11 and 14, so casting 0 or 3 gives a value with no name, and
    /// Enum.IsDefined returns false for it.
    /// </summary>
    public enum AlarmsCategory
    {
        Scanner = 1,
        SmartPanel = 2,
        [EnumMember(Value = "Patch Cord")]
        PatchCord = 4,
        [EnumMember(Value = "Work Order")]
        WorkOrder = 5,
        [EnumMember(Value = "Smart Panel Port")]
        SmartPanelPort = 6,
        [EnumMember(Value = "Scanner Port")]
        ScannerPort = 7,
        Discovery = 8,
        Licensing = 9,
        General = 10,
        [EnumMember(Value = "Active Directory")]
        ActiveDirectory = 12,
        [EnumMember(Value = "Passive Port")]
        PassivePort = 13,
        [EnumMember(Value = "Contact Port")]
        ContactPort = 15,
    }

    /// <summary>
    /// Shares its name with ServerLogic.SiteLicenseService.Architecture, which has different
    /// members, so a file that imports both namespaces must qualify the name.
    /// </summary>
    public enum Architecture
    {
        Terminated = 0,
        Open = 1,
    }

    public enum CableColor
    {
        Yellow = 0,
        Red = 1,
        Green = 2,
        Black = 3,
        Blue = 4,
        Violet = 5,
        Gray = 6,
        Other = 7,
    }

    /// <summary>
    /// The copper categories take 0 to 5, the FO_ members 6 to 11, and Other is 12.
    /// </summary>
    public enum CableType
    {
        Cat5 = 0,
        Cat5e = 1,
        Cat6 = 2,
        Cat6a = 3,
        Cat7 = 4,
        Cat7a = 5,
        FO_OM1 = 6,
        FO_OM2 = 7,
        FO_OM3 = 8,
        FO_OM4 = 9,
        FO_OS1 = 10,
        FO_OS2 = 11,
        Other = 12,
    }

    [DataContract]
    public enum CassettePortsOrientation
    {
        [EnumMember]
        Vertical = 0,
        [EnumMember]
        Horizontal = 1,
        [EnumMember]
        None = 2,
    }

    /// <summary>
    /// LCtoLC_12X12 is 7, after the MPO members, so numeric order does not group similar names;
    /// Empty and Default are 8 and 9.
    /// </summary>
    [DataContract]
    public enum CassetteType
    {
        [EnumMember]
        LCtoLC_6X6 = 0,
        [EnumMember]
        LCtoMPO_12X2 = 1,
        [EnumMember]
        MPOtoMPO_1X1 = 2,
        [EnumMember]
        MPOtoMPO_2X1 = 3,
        [EnumMember]
        MPOtoMPO_3X1 = 4,
        [EnumMember]
        MPOtoMPO_2X2 = 5,
        [EnumMember]
        MPOtoMPO_3X2 = 6,
        [EnumMember]
        LCtoLC_12X12 = 7,
        [EnumMember]
        Empty = 8,
        [EnumMember]
        Default = 9,
    }

    [DataContract]
    public enum ChangeStatus
    {
        [EnumMember]
        Insert = 0,
        [EnumMember]
        Update = 1,
        [EnumMember]
        Delete = 2,
        [EnumMember]
        Move = 3,
        [EnumMember]
        DeleteAll = 4,
    }

    /// <summary>
    /// The numbers do not follow letter order: H is 6 before F at 7, and K1 and G1 (10, 11) come
    /// before K and G (12, 13).
    /// </summary>
    public enum ChannelType
    {
        A = 0,
        B = 1,
        C = 2,
        D = 3,
        D1 = 4,
        E = 5,
        H = 6,
        F = 7,
        F1 = 8,
        L = 9,
        K1 = 10,
        G1 = 11,
        K = 12,
        G = 13,
    }

    /// <summary>
    /// OK is 0 and so the default. Each OneSide_ member is its counterpart plus one, for example
    /// WrongCompatibilityDefinition is 1 and its OneSide_ form is 2.
    /// </summary>
    public enum ErrorCode
    {
        OK = 0,
        WrongCompatibilityDefinition = 1,
        OneSide_WrongCompatibilityDefinition = 2,
        EndDeviceWasDetected = 3,
        OneSide_EndDeviceWasDetected = 4,
        PortConnectedAndUnused = 5,
        PortUsedByFullchannel = 6,
        PortDetectedAndUnused = 7,
        PortMissingAndUnused = 8,
    }

    public enum FilterConnectType
    {
        Connected = 0,
        Disconnected = 1,
    }

    public enum FilterPanelPort
    {
        SmartPort = 0,
        ContactPort = 1,
        PassivePort = 2,
    }

    public enum FilterWoType
    {
        Closed = 0,
        PastDue = 1,
    }

    /// <summary>
    /// No member is 0, so default(LocationType) names nothing. Undefined is 11, not 0.
    /// </summary>
    [DataContract]
    public enum LocationType
    {
        [EnumMember]
        Company = 1,
        [EnumMember]
        Site = 2,
        [EnumMember]
        Building = 3,
        [EnumMember]
        Floor = 4,
        [EnumMember]
        Room = 5,
        [EnumMember(Value = "Network Room")]
        NetworkRoom = 6,
        [EnumMember]
        Rack = 7,
        [EnumMember]
        Outlet = 8,
        [EnumMember]
        Device = 9,
        [EnumMember(Value = "Data Center Room")]
        DataCenterRoom = 10,
        [EnumMember]
        Undefined = 11,
        [EnumMember]
        Country = 12,
        [EnumMember]
        State = 13,
        [EnumMember]
        Address = 14,
        [EnumMember]
        Zone = 15,
        [EnumMember]
        HotSpot = 16,
        [EnumMember]
        Cabinet = 17,
        [EnumMember]
        Frame = 18,
        [EnumMember(Value = "Device Group")]
        DeviceGroup = 19,
    }

    [DataContract]
    public enum MonitoringType
    {
        [EnumMember]
        Self = 0,
        [EnumMember]
        Children = 1,
        [EnumMember]
        Table = 2,
    }

    /// <summary>
    /// Panel height in rack units, as stored in Usize.
    /// </summary>
    public enum PanelSize
    {
        /// <summary>
        /// Only 4 is named, so a Usize of 2 casts to an unnamed PanelSize.
        /// </summary>
        FourU = 4,
    }

    public enum PoeOption
    {
        None = 0,
        Integrated = 1,
        Injector = 2,
    }

    /// <summary>
    /// Each value equals its angle, so (int)degrees_270 is 270, and an angle such as 45 casts to an
    /// unnamed value.
    /// </summary>
    [DataContract]
    public enum PortOrientation
    {
        [EnumMember]
        degrees_0 = 0,
        [EnumMember]
        degrees_90 = 90,
        [EnumMember]
        degrees_180 = 180,
        [EnumMember]
        degrees_270 = 270,
    }

    /// <summary>
    /// Each member serializes as its Value text, not its member name.
    /// </summary>
    [DataContract]
    public enum ReportTemplateCategory
    {
        [EnumMember(Value = "Work Orders Report Template")]
        WorkOrdersReportTemplate = 0,
        [EnumMember(Value = "Alarms Report Template")]
        AlarmsReportTemplate = 1,
        [EnumMember(Value = "Log Report Template")]
        LogReportTemplate = 2,
        [EnumMember(Value = "Rack Equipment Report Template")]
        RackEquipmentReportTemplate = 3,
        [EnumMember(Value = "Outlets Report Template")]
        OutletsReportTemplate = 4,
        [EnumMember(Value = "Devices Report Template")]
        DevicesReportTemplate = 5,
        [EnumMember(Value = "Channels Report Template")]
        ChannelsReportTemplate = 6,
    }

    /// <summary>
    /// Minutely and Secondly are 6 and 7, after Yearly, so numeric order is not the order of period
    /// length.
    /// </summary>
    public enum SchedulingType
    {
        Nothing = 0,
        Hourly = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4,
        Yearly = 5,
        Minutely = 6,
        Secondly = 7,
        /// <summary>
        /// Runs once when the job starts; the next run is put ten years ahead.
        /// </summary>
        OnceWhenStart = 8,
    }
}
