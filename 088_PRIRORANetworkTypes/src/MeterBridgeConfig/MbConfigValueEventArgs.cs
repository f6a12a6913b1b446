using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    /// <summary>
    /// Carries a whole meter-bridge configuration as an event value.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class MbConfigValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public MeterBridgeConfiguration MeterConfig { get; set; }

        /// <summary>
        /// Reports itself as not immutable because the configuration it carries has settable
        /// members.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        public MbConfigValueEventArgs()
        {
        }

        public MbConfigValueEventArgs(MeterBridgeConfiguration config)
        {
            MeterConfig = config;
        }
    }

    /// <summary>
    /// Carries a single bay's layout as an event value; mutable like BayConfig itself.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class MbBayConfigValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public BayConfig BayConfig { get; set; }

        public override bool CanBeConsideredImmutable => false;

        public MbBayConfigValueEventArgs()
        {
        }

        public MbBayConfigValueEventArgs(BayConfig config)
        {
            BayConfig = config;
        }
    }
}
