/*
 * Plain report row types for outlets, devices and rack equipment, filled through public fields,
 * plus PortUsageEntry, a labeled port count for one type and used state.
 */
using System;
using System.Web;

namespace ServerLogic.Models
{
    public class OutletReportEntry
    {
        public string Name;
        public string RoomName;
        public string FloorName;
        public string BuildingName;
        public string SiteName;
        public string PanelLocation;
        public string Status;
        public string Device;
    }
    public class DeviceReportEntry
    {
        public string Name;
        public string RoomName;
        public string FloorName;
        public string BuildingName;
        public string SiteName;
        public string Outlet;
        public string Status;
        public string DeviceType;
        public string IP;
        public string MAC;
    }
    public class RackEquipmentReportEntry
    {
        public string Name;
        public string Type;
        public string RackName;
        public string RoomName;
        public string FloorName;
        public string BuildingName;
        public string SiteName;
        public int UPosition;
        public int USize;
        /// <summary>
        /// Counts come in used/total pairs per side, for example UsedFronPortCount 6 of
        /// FrontPortCount 24. FrontUsage and BackUsage are separate text fields and are not derived
        /// from these counts here.
        /// </summary>
        public int UsedFronPortCount;
        public int FrontPortCount;
        public int UsedBackPortCount;
        public int BackPortCount;
        public string FrontUsage;
        public string BackUsage;
    }
    public class PortUsageEntry
    {
        public string Type;
        public Boolean IsUsed;
        public string UsedName;
        public int PortCount;
        /// <summary>
        /// The label comes from the translation caption USEDPORTS when isUsed is true and from
        /// UNUSEDPORTS otherwise, so it follows the active translation. PortCount starts at 0, and
        /// type is stored as given.
        /// </summary>
        public PortUsageEntry(string type, Boolean isUsed)
        {
            Type = type;
            IsUsed = isUsed;
            UsedName = isUsed ? CommonServersLib.Translations.TranslationManager.GetCaption("USEDPORTS") : CommonServersLib.Translations.TranslationManager.GetCaption("UNUSEDPORTS");
            PortCount = 0;
        }
    }
}
