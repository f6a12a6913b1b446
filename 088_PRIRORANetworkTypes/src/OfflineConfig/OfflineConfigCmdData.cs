/*
 * Pairs a client data type with a file path as one serialisable offline-configuration entry;
 * ToString prints the type, a space, then the path.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.OfflineConfig
{
    [DataContract, ProtoContract]
    public class OfflineConfigCmdData
    {
        public OfflineConfigCmdData()
        {
        }

        [DataMember, ProtoMember(1)]
        public ClientDataType DataType { get; set; }

        [DataMember, ProtoMember(2)]
        public string FilePath { get; set; }

        public override string ToString()
        {
            return string.Format("{0} {1}", DataType, FilePath);
        }
    }
}
