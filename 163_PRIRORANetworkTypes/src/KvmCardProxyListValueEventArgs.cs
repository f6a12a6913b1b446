/*
 * Holds a settable list of KvmCardProxyValueEventArgs as protobuf field 1. It starts empty, and
 * the public setter allows the whole list, including null, to be replaced.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class KvmCardProxyListValueEventArgs : ValueEventArgs
    {
        public KvmCardProxyListValueEventArgs()
        {
            KvmCardList = new List<KvmCardProxyValueEventArgs>();
        }

        [ProtoMember(1), DataMember]
        public List<KvmCardProxyValueEventArgs> KvmCardList { get; set; }
    }
}
