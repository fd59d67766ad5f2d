/*
 * Scanner operating states, from installation and scan modes to Off and an LED test.
 */
using System.Web;

namespace ServerLogic
{
    public enum ScannerState
    {
        NewInstallation,
        QuickNewInstallation,
        Factory,
        PanelScan,
        PatchCordScan,
        Typical,
        ResumeFromServer,
        Off,
        StatusLedsTest
    }
}
