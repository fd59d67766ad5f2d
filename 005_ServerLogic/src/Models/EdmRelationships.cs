#pragma warning disable 1591

using System.Data.Metadata.Edm;
using System.Data.Objects.DataClasses;
using ServerLogic.Models;

// Associations of the MacIp, Log, MPO and LocationDashboardTemplate entities. Role names are the
// ones their navigation properties use; none of them has a foreign key property on the entity.
#region EDM Relationship Metadata

[assembly: EdmRelationshipAttribute("ServerLogic", "MacIpsToPorts", "MacIp", RelationshipMultiplicity.Many, typeof(MacIp), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_Log_User", "User", RelationshipMultiplicity.ZeroOrOne, typeof(User), "Log", RelationshipMultiplicity.Many, typeof(Log))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_MPO_Cassette", "Cassette", RelationshipMultiplicity.ZeroOrOne, typeof(Cassette), "MPO", RelationshipMultiplicity.Many, typeof(MPO))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PortBack_MPO", "MPO", RelationshipMultiplicity.ZeroOrOne, typeof(MPO), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "FK_PortFront_MPO", "MPO", RelationshipMultiplicity.ZeroOrOne, typeof(MPO), "Port", RelationshipMultiplicity.Many, typeof(Port))]
[assembly: EdmRelationshipAttribute("ServerLogic", "LocationDashboardTemplateDashboardTemplate", "DashboardTemplate", RelationshipMultiplicity.One, typeof(DashboardTemplate), "LocationDashboardTemplate", RelationshipMultiplicity.Many, typeof(LocationDashboardTemplate))]

#endregion

#pragma warning restore 1591
