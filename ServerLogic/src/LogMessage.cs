/*
 * Logged actions added, updated, deleted and moved, numbered 0 to 3.
 */
namespace ServerLogic
{
    public enum LogMessage
    {
        added = 0,
        updated,
        deleted,
        moved
    }
}
