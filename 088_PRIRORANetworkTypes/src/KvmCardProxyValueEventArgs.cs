/*
 * Identifies one KVM card proxy by its serial string and the short id of its host surface, set
 * once through the constructor.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class KvmCardProxyValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public string Serial { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public short HostSurfaceId { get; private set; }

        public KvmCardProxyValueEventArgs(string serial, short surfaceId)
        {
            Serial = serial;
            HostSurfaceId = surfaceId;
        }

        /// <summary>
        /// For serializers: the serial stays null and the host surface id 0 until filled.
        /// </summary>
        public KvmCardProxyValueEventArgs()
        {
        }
    }
}
