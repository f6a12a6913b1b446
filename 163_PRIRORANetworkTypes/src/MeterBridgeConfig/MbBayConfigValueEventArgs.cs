/*
 * Wraps one BayConfig as a serializable event argument under protobuf tag 1. The parameterless
 * constructor leaves it null.
 */
using System.Runtime.Serialization;
using ProtoBuf;


namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{

    [DataContract, ProtoContract]
    public class MbBayConfigValueEventArgs : ValueEventArgs
    {
        public MbBayConfigValueEventArgs()
        { }

        public MbBayConfigValueEventArgs(BayConfig config)
        {
            this.BayConfig = config;
        }

        [DataMember, ProtoMember(1)]
        public BayConfig BayConfig { get; set; }
    }
}
