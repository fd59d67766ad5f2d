/*
 * Status log subjects numbered from 1, DBBackup through SyncDashboard at 7.
 */
namespace ServerLogic
{
    public enum StatusLogCategory
    {
        DBBackup = 1,
        SwitchDiscovery,
        GlobalDiscovery,
        ScannerLicense,
        UploadMap,
        ValidateLicense,
        SyncDashboard
    }
}
