/*
 * Byte-valued outlet states 0 to 4, plus Undefined at 255.
 */
using System.Web;

namespace ServerLogic
{
    public enum OutletStatus : byte
    {
        Open = 0,
        Outlet = 1,
        DeviceOrSwitch = 2,
        DeviceAndSwitch = 3,
        Unstable = 4,
        Undefined = 255
    }
}
