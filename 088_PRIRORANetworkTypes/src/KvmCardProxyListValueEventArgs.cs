/*
 * Carries a changeable list of KVM card proxy values as one event value.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class KvmCardProxyListValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable { get { return false; } }

        [DataMember]
        [ProtoMember(1)]
        public List<KvmCardProxyValueEventArgs> KvmCardList { get; set; }

        public KvmCardProxyListValueEventArgs()
        {
            // Starts empty; the public setter lets the caller or a serializer replace the whole
            // list.
            KvmCardList = new List<KvmCardProxyValueEventArgs>();
        }
    }
}
