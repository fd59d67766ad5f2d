/*
 * Byte-valued scanner port kind, PP as 0 and CC as 1.
 */
using System.Xml.Serialization;

namespace ServerLogic
{
    public enum ScannerPortType : byte
    {
        PP = 0,
        CC = 1
    }
}
