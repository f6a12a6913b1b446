/*
 * Adds to the real prepare arguments an integer LikelyValueDelayMs, serialized under both
 * contracts, which stays 0 unless set.
 */
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class DelayedValueRealPrepareEventArgs : RealPrepareEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public int LikelyValueDelayMs{ get; set; }
        public DelayedValueRealPrepareEventArgs()
        {
        }
    }
}
