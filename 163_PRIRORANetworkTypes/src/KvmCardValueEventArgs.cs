/*
 * Pairs a card serial string with the short id of its host surface, in protobuf fields 1 and 2.
 * The private setters mean only the constructor or deserialisation sets them.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class KvmCardValueEventArgs : ValueEventArgs
    {      
        public KvmCardValueEventArgs(string serial, short surfaceId)
        {
            Serial = serial;
            HostSurfaceId = surfaceId;
        }

        public KvmCardValueEventArgs()
        {
            //Deserialisation
        }

        [ProtoMember(1), DataMember] public string Serial { get; private set; }
        [ProtoMember(2), DataMember] public short HostSurfaceId { get; private set; }
    }
}
