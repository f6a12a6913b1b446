/*
 * Carries a changeable list of KVM card values as one event value.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class KvmCardListValueEventArgs : ValueEventArgs
    {
        public override bool CanBeConsideredImmutable { get { return false; } }

        [DataMember]
        [ProtoMember(1)]
        public List<KvmCardValueEventArgs> KvmCardList { get; set; }

        public KvmCardListValueEventArgs()
        {
            // Starts empty; the public setter lets the caller or a serializer replace the whole
            // list.
            KvmCardList = new List<KvmCardValueEventArgs>();
        }
    }
}
