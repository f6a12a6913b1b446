/*
 * Describes one plugin instance as a serializable event argument: its regularity and regular pair,
 * host, wrapper type, instantiation time and code version. The properties are plain settable
 * values with no validation. RegularAndRegularity bundles the first two values for callers, and
 * ToString lists every field for logging.
 */
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.Enums.DawControl;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.LogitonixAssignerArgs
{
    [DataContract, ProtoContract]
    public class PluginInstanceValueEventArgs : ValueEventArgs
    {        
        public PluginInstanceValueEventArgs()
        {
        }

        public PluginInstanceValueEventArgs(AssignerRegularity regularity, int regular, PluginHost host, long instantiationTime, PluginWrapperType wrapperType, long codeVersion)
        {
            Regularity = regularity;
            Regular = regular;
            Host = host;
            InstantiationTime = instantiationTime;
            HostWrapper = wrapperType;
            PluginCodeVersion = codeVersion;
        }

        [DataMember,ProtoMember(1)]
        public AssignerRegularity Regularity { get; set; }

        [DataMember,ProtoMember(2)]
        public int Regular { get; set; }

        /// <summary>
        /// The protobuf tags here run 1, 2, 4, 5, 6 and 7. Each number is that field's wire
        /// identity and must not be changed or reused for a different field.
        /// </summary>
        [DataMember,ProtoMember(4)]
        public PluginHost Host { get; set; }

        [DataMember,ProtoMember(5)]
        public long InstantiationTime { get; set; }

        [DataMember,ProtoMember(6)]
        public PluginWrapperType HostWrapper { get; set; }

        [DataMember,ProtoMember(7)]
        public long PluginCodeVersion { get; set; }

        public RegularAndRegularity RegularAndRegularity
        {
            get
            {
                // Builds a new value from the two serialized properties on each read and is not
                // serialized itself.
                return new RegularAndRegularity(Regularity, Regular);
            }
        }

        public override string ToString()
        {
            return
                $"Plugin Instance [Regularity {Regularity}], [Regular {Regular}], [Host DAW {Host}], [Instantiation time {InstantiationTime}] [Wrapper {HostWrapper}] [Version {PluginCodeVersion}]";
        }
    }
}
