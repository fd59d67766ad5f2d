/*
 * Two work-order enums: whether an order is in a scanner, and its lifecycle status.
 */
using System.Web;

namespace ServerLogic
{
    public enum WoInScanner
    {
        NotInScanner = 0,
        InScanner
    }

    public enum WoStatus
    {
        Prospective = 0,
        Current,
        PastDue,
        Done,
        Cancelled,
    }
}
