/*
 * Internal status with three values, New, Pending and Recieved, numbered 0 to 2.
 */
namespace ServerLogic.Managers
{
    internal enum SendStatus
    {
        New = 0,
        Pending = 1,
        Recieved = 2,
    }
}
