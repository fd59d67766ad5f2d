/*
 * Origin of a request: Scheduled, Manual or FromHw, valued 0 to 2.
 */
using System.Web;

namespace ServerLogic
{
    public enum RequestType
    {
        Scheduled,
        Manual,
        FromHw
    }
}
