/*
 * Holds a settable list of KvmCardValueEventArgs as protobuf field 1. The parameterless
 * constructor starts it empty, but the setter can still assign null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class KvmCardListValueEventArgs : ValueEventArgs
    {       
        public KvmCardListValueEventArgs()
        {
            KvmCardList = new List<KvmCardValueEventArgs>();
        }

        [ProtoMember(1), DataMember]
        public List<KvmCardValueEventArgs> KvmCardList { get; set; }
    }
}
