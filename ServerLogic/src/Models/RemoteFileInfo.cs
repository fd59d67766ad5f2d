/*
 * Data contract pairing a file name with that file's raw bytes.
 */
using System.ServiceModel;
using System.Runtime.Serialization;

namespace ServerLogic.Models
{
    [DataContract]
    public class RemoteFileInfo
    {
        [DataMember]
        public string FileName;

        [DataMember]
        public byte[] BinaryBuffer;
    }
}
