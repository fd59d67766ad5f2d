/*
 * Lock mode, Read as 0 or Write as 1.
 */
using System.Web;

namespace ServerLogic
{
    public enum LockerType
    {
        Read,
        Write
    }
}
