/*
 * Byte-valued states numbered from 1: Received through Sent at 6.
 */
using System.Web;

namespace ServerLogic
{
    public enum Status : byte
    {
        Received = 1,
        Invalid,
        Succeeded,
        Failed,
        Waiting,
        Sent
    }
}
