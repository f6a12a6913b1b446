/*
 * Wraps a whole MeterBridgeConfiguration as a serializable event argument under protobuf tag 1.
 * The parameterless constructor leaves MeterConfig null.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
    [DataContract, ProtoContract]
    public class MbConfigValueEventArgs : ValueEventArgs
    {
        public MbConfigValueEventArgs()
        {
        }

        public MbConfigValueEventArgs(MeterBridgeConfiguration config)
        {
            MeterConfig = config;
        }

        [ProtoMember(1), DataMember]
        public MeterBridgeConfiguration MeterConfig { get; set; }
    }
}
