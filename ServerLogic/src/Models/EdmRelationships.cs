#pragma warning disable 1591

using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using ServerLogic.Models;

// Marks the assembly as holding the entity classes of the model (Models/DatabaseModel.csdl).
[assembly: EdmSchemaAttribute()]

// Associations of the MacIp, Log, MPO and LocationDashboardTemplate entities. Role names are the
// ones their navigation properties use; none of them has a foreign key property on the entity.
#region EDM Relationship Metadata

[assembly: EdmRelationshipAttribute("ServerLogic", "MacIpsToPorts", "MacIp", RelationshipMultiplicity.Many, typeof(MacIp), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Log_User", "User", RelationshipMultiplicity.ZeroOrOne, typeof(User), "Log", RelationshipMultiplicity.Many, typeof(Log))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_MPO_Cassette", "Cassette", RelationshipMultiplicity.ZeroOrOne, typeof(Cassette), "MPO", RelationshipMultiplicity.Many, typeof(MPO))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PortBack_MPO", "MPO", RelationshipMultiplicity.ZeroOrOne, typeof(MPO), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PortFront_MPO", "MPO", RelationshipMultiplicity.ZeroOrOne, typeof(MPO), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "LocationDashboardTemplateDashboardTemplate", "DashboardTemplate", RelationshipMultiplicity.One, typeof(DashboardTemplate), "LocationDashboardTemplate", RelationshipMultiplicity.Many, typeof(LocationDashboardTemplate))]

// The other associations of the model (Models/DatabaseModel.csdl), principal end first. Only the
// FloorChildren ones carry foreign key properties (its key columns BuildingID and FloorID).
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Address_Location", "Location", RelationshipMultiplicity.ZeroOrOne, typeof(Location), "Address", RelationshipMultiplicity.ZeroOrOne, typeof(Address))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_Location", "Location", RelationshipMultiplicity.ZeroOrOne, typeof(Location), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_Port", "Port", RelationshipMultiplicity.ZeroOrOne, typeof(Port), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_PortConnection", "PortConnection", RelationshipMultiplicity.ZeroOrOne, typeof(PortConnection), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_RackEquipment", "RackEquipment", RelationshipMultiplicity.ZeroOrOne, typeof(RackEquipment), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_Scanner", "Scanner", RelationshipMultiplicity.ZeroOrOne, typeof(Scanner), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_ScannerPort", "ScannerPort", RelationshipMultiplicity.ZeroOrOne, typeof(ScannerPort), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_User", "User", RelationshipMultiplicity.ZeroOrOne, typeof(User), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Alarm_WorkOrder", "WorkOrder", RelationshipMultiplicity.ZeroOrOne, typeof(WorkOrder), "Alarm", RelationshipMultiplicity.Many, typeof(Alarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Cassette_RackEquipment", "RackEquipment", RelationshipMultiplicity.ZeroOrOne, typeof(RackEquipment), "Cassette", RelationshipMultiplicity.Many, typeof(Cassette))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_DashboardGraph_Dashboard", "Dashboard", RelationshipMultiplicity.ZeroOrOne, typeof(Dashboard), "DashboardGraph", RelationshipMultiplicity.Many, typeof(DashboardGraph))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_FloorChildren_BuildingID", "Location", RelationshipMultiplicity.One, typeof(Location), "FloorChildren", RelationshipMultiplicity.Many, typeof(FloorChildren), true)]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_FloorChildren_FloorID", "Location", RelationshipMultiplicity.One, typeof(Location), "FloorChildren", RelationshipMultiplicity.Many, typeof(FloorChildren), true)]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_GeneratedReport_ReportTemplate", "ReportTemplate", RelationshipMultiplicity.ZeroOrOne, typeof(ReportTemplate), "GeneratedReport", RelationshipMultiplicity.Many, typeof(GeneratedReport))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_GraphConfigurationTemplate_DashboardTemplate", "DashboardTemplate", RelationshipMultiplicity.ZeroOrOne, typeof(DashboardTemplate), "GraphConfigurationTemplate", RelationshipMultiplicity.Many, typeof(GraphConfigurationTemplate))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Location_Picture", "Picture", RelationshipMultiplicity.ZeroOrOne, typeof(Picture), "Location", RelationshipMultiplicity.Many, typeof(Location))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PatchCord_Scanner", "Scanner", RelationshipMultiplicity.ZeroOrOne, typeof(Scanner), "PatchCord", RelationshipMultiplicity.Many, typeof(PatchCord))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PermTree_PermTree", "PermTree", RelationshipMultiplicity.ZeroOrOne, typeof(Permission), "PermTree1", RelationshipMultiplicity.Many, typeof(Permission))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PortConnection1_Port", "Port", RelationshipMultiplicity.ZeroOrOne, typeof(Port), "PortConnection", RelationshipMultiplicity.Many, typeof(PortConnection))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PortConnection2_Port", "Port", RelationshipMultiplicity.ZeroOrOne, typeof(Port), "PortConnection", RelationshipMultiplicity.Many, typeof(PortConnection))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Port_Cassette", "Cassette", RelationshipMultiplicity.ZeroOrOne, typeof(Cassette), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Port_Location", "Location", RelationshipMultiplicity.ZeroOrOne, typeof(Location), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Port_RackEquipment", "RackEquipment", RelationshipMultiplicity.ZeroOrOne, typeof(RackEquipment), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Port_TerminalEquipmentData", "TerminalEquipmentData", RelationshipMultiplicity.ZeroOrOne, typeof(TerminalEquipmentData), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_RackEquipment_Rack", "Rack", RelationshipMultiplicity.ZeroOrOne, typeof(Rack), "RackEquipment", RelationshipMultiplicity.Many, typeof(RackEquipment))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_ReportData_GeneratedReport", "GeneratedReport", RelationshipMultiplicity.ZeroOrOne, typeof(GeneratedReport), "ReportData", RelationshipMultiplicity.ZeroOrOne, typeof(ReportData))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_ReportTemplate_ScheduledBackup", "ScheduledBackup", RelationshipMultiplicity.ZeroOrOne, typeof(ScheduledBackup), "ReportTemplate", RelationshipMultiplicity.Many, typeof(ReportTemplate))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_ScannerCommands_Scanner", "Scanner", RelationshipMultiplicity.ZeroOrOne, typeof(Scanner), "Command", RelationshipMultiplicity.Many, typeof(Command))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_ScannerPort_BasePanel", "BasePanel", RelationshipMultiplicity.ZeroOrOne, typeof(BasePanel), "ScannerPort", RelationshipMultiplicity.ZeroOrOne, typeof(ScannerPort))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_ScannerPort_Scanner", "Scanner", RelationshipMultiplicity.ZeroOrOne, typeof(Scanner), "ScannerPort", RelationshipMultiplicity.Many, typeof(ScannerPort))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Scanner_ScannerLicense", "ScannerLicense", RelationshipMultiplicity.ZeroOrOne, typeof(ScannerLicense), "Scanner", RelationshipMultiplicity.ZeroOrOne, typeof(Scanner))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Switch_Cluster", "Cluster", RelationshipMultiplicity.ZeroOrOne, typeof(Cluster), "Switch", RelationshipMultiplicity.Many, typeof(Switch))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_TempReport_Scanner", "Scanner", RelationshipMultiplicity.ZeroOrOne, typeof(Scanner), "TempReport", RelationshipMultiplicity.Many, typeof(TempReport))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_TempReport_ScannerPort", "ScannerPort", RelationshipMultiplicity.ZeroOrOne, typeof(ScannerPort), "TempReport", RelationshipMultiplicity.Many, typeof(TempReport))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_UserGroupAlarms_PermGroup", "PermGroup", RelationshipMultiplicity.ZeroOrOne, typeof(PermGroup), "UserGroupAlarm", RelationshipMultiplicity.Many, typeof(UserGroupAlarm))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_User_Domain", "Domain", RelationshipMultiplicity.ZeroOrOne, typeof(Domain), "User", RelationshipMultiplicity.Many, typeof(User))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_User_PermGroup", "PermGroup", RelationshipMultiplicity.ZeroOrOne, typeof(PermGroup), "User", RelationshipMultiplicity.Many, typeof(User))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_WorkOrder_PortConnection", "PortConnection", RelationshipMultiplicity.ZeroOrOne, typeof(PortConnection), "WorkOrder", RelationshipMultiplicity.Many, typeof(WorkOrder))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_WorkOrder_Scanner", "Scanner", RelationshipMultiplicity.ZeroOrOne, typeof(Scanner), "WorkOrder", RelationshipMultiplicity.Many, typeof(WorkOrder))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_WorkOrder_ScannerPort", "ScannerPort", RelationshipMultiplicity.ZeroOrOne, typeof(ScannerPort), "WorkOrder", RelationshipMultiplicity.Many, typeof(WorkOrder))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_WorkOrder_UserAssigned", "User", RelationshipMultiplicity.ZeroOrOne, typeof(User), "WorkOrder", RelationshipMultiplicity.Many, typeof(WorkOrder))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_WorkOrder_UserCreated", "User", RelationshipMultiplicity.ZeroOrOne, typeof(User), "WorkOrder", RelationshipMultiplicity.Many, typeof(WorkOrder))]
[assembly: EdmRelationshipAttribute("ServerLogic", "PermGroupNodes", "PermGroup", RelationshipMultiplicity.Many, typeof(PermGroup), "PermTree", RelationshipMultiplicity.Many, typeof(Permission))]
[assembly: EdmRelationshipAttribute("ServerLogic", "SwitchSubnets", "Subnet", RelationshipMultiplicity.Many, typeof(Subnet), "Switch", RelationshipMultiplicity.Many, typeof(Switch))]

#endregion

#pragma warning restore 1591
