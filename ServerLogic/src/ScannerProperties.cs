/*
 * Scanner settings packed in one int and read through ConnectTypeMask and SizeMask, so 0x03 reads
 * as InterConnect with Size8.
 */
using System;
using System.Xml.Serialization;

namespace ServerLogic
{
    [Flags]
    public enum ScannerProperties
    {
        [XmlIgnore]
        ConnectTypeMask = 0x01, //mask 00001
        CrossConnect = 0x00,
        InterConnect = 0x01,

        [XmlIgnore]
        SizeMask = 0x0E,    //mask 01110
        Size48 = 0x00,
        Size8 = 0x02
    }
}
