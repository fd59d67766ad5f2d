/*
 * Data-contract enumeration of license outcomes, serialized by member name. Valid is 0 and so the
 * default; the other six members are numbered 1 to 6.
 */
using System.Runtime.Serialization;

namespace ServerLogic.SiteLicenseService
{
    [DataContract]
    public enum LicenseLocalResult
    {
        [EnumMember]
        Valid = 0,
        [EnumMember]
        NoLicense = 1,
        [EnumMember]
        SiteUnavailable = 2,
        [EnumMember]
        LocalExpired = 3,
        [EnumMember]
        LocalCorrupted = 4,
        [EnumMember]
        LocalBlocked = 5,
        [EnumMember]
        SiteBlocked = 6,
    }
}
