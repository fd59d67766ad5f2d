using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading.Tasks;
using ServerLogic.SiteLicenseService;

namespace LicenseServer
{
    /// <summary>
    /// The licence service of a site that holds no licence: Validate, AddServer, AddScanner,
    /// AddScannerPort, AddOfflinePanel and UpdateOfflinePanel answer NAckNoLicense, SetNewLicense
    /// answers false (no licence data is taken), and the Remove calls have nothing to remove.
    /// The refusal is not signed, so it never passes the server's licence checks.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, AddressFilterMode = AddressFilterMode.Any)]
    public class LicenseService : ServerLogic.SiteLicenseService.LicenseService
    {
        /// <summary>
        /// Takes no new licence data.
        /// </summary>
        public bool SetNewLicense(string licenseData)
        {
            Log("SetNewLicense", (licenseData == null ? 0 : licenseData.Length) + " characters, refused");
            return false;
        }

        /// <summary>
        /// Refuses the validation of a server with its scanners and panels.
        /// </summary>
        public ServerLicense Validate(string serverName, string serverVersion, Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts, SiteLicenseManagerAuthorizedPanel[] panels)
        {
            Log("Validate", serverName + " " + serverVersion + ", " + (scannersWithPorts == null ? 0 : scannersWithPorts.Count) + " scanners, " + (panels == null ? 0 : panels.Length) + " offline panels");
            return Refuse(serverVersion);
        }

        /// <summary>
        /// Refuses a new server.
        /// </summary>
        public ServerLicense AddServer(string serverName, string serverVersion)
        {
            Log("AddServer", serverName + " " + serverVersion);
            return Refuse(serverVersion);
        }

        /// <summary>
        /// Refuses a new scanner.
        /// </summary>
        public ServerLicense AddScanner(string serverName, string serverVersion, int scannerId)
        {
            Log("AddScanner", serverName + " scanner " + scannerId);
            return Refuse(serverVersion);
        }

        /// <summary>
        /// Refuses a new offline panel.
        /// </summary>
        public ServerLicense AddOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel)
        {
            Log("AddOfflinePanel", serverName + " panel " + (panel == null ? "-" : panel.IDInServer.ToString()));
            return Refuse(serverVersion);
        }

        /// <summary>
        /// Refuses the change of an offline panel.
        /// </summary>
        public ServerLicense UpdateOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel)
        {
            Log("UpdateOfflinePanel", serverName + " panel " + (panel == null ? "-" : panel.IDInServer.ToString()));
            return Refuse(serverVersion);
        }

        /// <summary>
        /// Refuses a new scanner port.
        /// </summary>
        public ServerLicense AddScannerPort(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel)
        {
            Log("AddScannerPort", serverName + " scanner " + scannerId + " " + portType + " port " + portNum);
            return Refuse(serverVersion);
        }

        /// <summary>
        /// Nothing was ever added, so nothing is removed.
        /// </summary>
        public void RemoveServer(string serverName)
        {
            Log("RemoveServer", serverName);
        }

        /// <summary>
        /// Nothing was ever added, so nothing is removed.
        /// </summary>
        public void RemoveScanner(int scannerId)
        {
            Log("RemoveScanner", "scanner " + scannerId);
        }

        /// <summary>
        /// Nothing was ever added, so nothing is removed.
        /// </summary>
        public void RemoveOfflinePanel(int panelId)
        {
            Log("RemoveOfflinePanel", "panel " + panelId);
        }

        /// <summary>
        /// Nothing was ever added, so nothing is removed.
        /// </summary>
        public void RemoveOfflinePanelsOfServer(string serverName)
        {
            Log("RemoveOfflinePanelsOfServer", serverName);
        }

        /// <summary>
        /// Nothing was ever added, so nothing is removed.
        /// </summary>
        public void RemoveScannerPort(string serverName, int scannerId, ScannerPortType portType, int portNum)
        {
            Log("RemoveScannerPort", serverName + " scanner " + scannerId + " " + portType + " port " + portNum);
        }

        /// <summary>
        /// The refusal of a site without licence: no expiry dates, keys or authorized panels, and no
        /// signature. The site version is the caller's, so the refusal is read as NAckNoLicense
        /// rather than as a corrupted answer.
        /// </summary>
        private static ServerLicense Refuse(string serverVersion)
        {
            ServerLicense license = new ServerLicense();
            license.Result = LicenseResponseResult.NAckNoLicense;
            license.TimeStamp = DateTime.UtcNow;
            license.SiteVersion = serverVersion;
            license.Salt = Guid.NewGuid().ToByteArray();
            return license;
        }

        private static void Log(string operation, string details)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + operation + ": " + details);
        }

        #region Asynchronous forms of the contract (the service answers through the synchronous ones)

        public IAsyncResult BeginSetNewLicense(string licenseData, AsyncCallback callback, object asyncState) { return Done(SetNewLicense(licenseData), callback, asyncState); }
        public bool EndSetNewLicense(IAsyncResult result) { return End<bool>(result); }
        public IAsyncResult BeginValidate(string serverName, string serverVersion, Dictionary<int, SiteLicenseManagerPort[]> scannersWithPorts, SiteLicenseManagerAuthorizedPanel[] panels, AsyncCallback callback, object asyncState) { return Done(Validate(serverName, serverVersion, scannersWithPorts, panels), callback, asyncState); }
        public ServerLicense EndValidate(IAsyncResult result) { return End<ServerLicense>(result); }
        public IAsyncResult BeginAddServer(string serverName, string serverVersion, AsyncCallback callback, object asyncState) { return Done(AddServer(serverName, serverVersion), callback, asyncState); }
        public ServerLicense EndAddServer(IAsyncResult result) { return End<ServerLicense>(result); }
        public IAsyncResult BeginAddScanner(string serverName, string serverVersion, int scannerId, AsyncCallback callback, object asyncState) { return Done(AddScanner(serverName, serverVersion, scannerId), callback, asyncState); }
        public ServerLicense EndAddScanner(IAsyncResult result) { return End<ServerLicense>(result); }
        public IAsyncResult BeginAddOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, AsyncCallback callback, object asyncState) { return Done(AddOfflinePanel(serverName, serverVersion, panel), callback, asyncState); }
        public ServerLicense EndAddOfflinePanel(IAsyncResult result) { return End<ServerLicense>(result); }
        public IAsyncResult BeginUpdateOfflinePanel(string serverName, string serverVersion, SiteLicenseManagerAuthorizedPanel panel, AsyncCallback callback, object asyncState) { return Done(UpdateOfflinePanel(serverName, serverVersion, panel), callback, asyncState); }
        public ServerLicense EndUpdateOfflinePanel(IAsyncResult result) { return End<ServerLicense>(result); }
        public IAsyncResult BeginAddScannerPort(string serverName, string serverVersion, int scannerId, ScannerPortType portType, int portNum, int numOfPortsInPanel, AsyncCallback callback, object asyncState) { return Done(AddScannerPort(serverName, serverVersion, scannerId, portType, portNum, numOfPortsInPanel), callback, asyncState); }
        public ServerLicense EndAddScannerPort(IAsyncResult result) { return End<ServerLicense>(result); }
        public IAsyncResult BeginRemoveServer(string serverName, AsyncCallback callback, object asyncState) { RemoveServer(serverName); return Done<object>(null, callback, asyncState); }
        public void EndRemoveServer(IAsyncResult result) { End<object>(result); }
        public IAsyncResult BeginRemoveScanner(int scannerId, AsyncCallback callback, object asyncState) { RemoveScanner(scannerId); return Done<object>(null, callback, asyncState); }
        public void EndRemoveScanner(IAsyncResult result) { End<object>(result); }
        public IAsyncResult BeginRemoveOfflinePanel(int panelId, AsyncCallback callback, object asyncState) { RemoveOfflinePanel(panelId); return Done<object>(null, callback, asyncState); }
        public void EndRemoveOfflinePanel(IAsyncResult result) { End<object>(result); }
        public IAsyncResult BeginRemoveOfflinePanelsOfServer(string serverName, AsyncCallback callback, object asyncState) { RemoveOfflinePanelsOfServer(serverName); return Done<object>(null, callback, asyncState); }
        public void EndRemoveOfflinePanelsOfServer(IAsyncResult result) { End<object>(result); }
        public IAsyncResult BeginRemoveScannerPort(string serverName, int scannerId, ScannerPortType portType, int portNum, AsyncCallback callback, object asyncState) { RemoveScannerPort(serverName, scannerId, portType, portNum); return Done<object>(null, callback, asyncState); }
        public void EndRemoveScannerPort(IAsyncResult result) { End<object>(result); }

        private static IAsyncResult Done<T>(T value, AsyncCallback callback, object asyncState)
        {
            TaskCompletionSource<T> completion = new TaskCompletionSource<T>(asyncState);
            completion.SetResult(value);
            if (callback != null)
            {
                callback(completion.Task);
            }
            return completion.Task;
        }

        private static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).Result;
        }

        #endregion
    }
}
