/*
 * Severity scale with None as -1, then Low 0 through Critical 3.
 */
namespace ServerLogic
{
    public enum SecurityLevel
    {
        None = -1,
        Low,
        Medium,
        High,
        Critical
    }
}
