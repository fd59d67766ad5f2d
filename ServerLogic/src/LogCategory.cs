/*
 * Log subjects numbered 1 to 22: locations, each equipment kind and its port kind, work orders,
 * patch cords, users, reports, discovery, SNMP, dashboard, and General.
 */
namespace ServerLogic
{
    public enum LogCategory
    {
        Location = 1,
        RackEquipment = 2,
        Scanner = 3,
        ScannerPort = 4,
        SmartPanel = 5,
        SmartPanelPort = 6,
        Switch = 7,
        SwitchPort = 8,
        WorkOrder = 9,
        PatchCord = 10,
        User = 11,
        Report = 12,
        Discovery = 13,
        SNMP = 14,
        Dashboard = 15,
        ServerPort = 16,
        PassivePort = 17,
        ContactPort = 18,
        Server = 19,
        PassivePanel = 20,
        ContactPanel = 21,
        General = 22
    }
}
