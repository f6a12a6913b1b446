using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event args for ContextualAssignerSettingBatchCommandInvoker.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ChannelCopyBatchCmdAssignerArgs : ValueEventArgs
    {
        /// <summary>
        /// The full path set for the source.
        /// </summary>
        public RegularityRegularValueEventArgs SourcePathArgument => m_sourcePathArg;
        /// <summary>
        /// Member 1 is the source path. Its protobuf number must not change.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        RegularityRegularValueEventArgs m_sourcePathArg;
        
        /// <summary>
        /// The full paths set for the destinations.
        /// </summary>
        public IReadOnlyList<RegularityRegularValueEventArgs> DestPathsArgument => m_destPathsArg;
        /// <summary>
        /// Member 2 holds the destinations. Protobuf-net may leave this null when a message has no
        /// destinations.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        List<RegularityRegularValueEventArgs> m_destPathsArg;
        
        /// <summary>
        /// Params.
        /// </summary>
        public ChannelCopyParamsValueEventArgs Params => m_params;
        [DataMember]
        [ProtoMember(3)]
        ChannelCopyParamsValueEventArgs m_params;
        
        /// <summary>
        /// The destination list can be changed through the reference passed in, so the args are not
        /// treated as fixed.
        /// </summary>
        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Basic ctor.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dests"></param>
        /// <param name="parameters"></param>
        public ChannelCopyBatchCmdAssignerArgs(RegularityRegularValueEventArgs src, List<RegularityRegularValueEventArgs> dests, ChannelCopyParamsValueEventArgs parameters)
        {
            // Stores the arguments as given, keeping the caller's list reference. Nulls are not
            // rejected.
            m_sourcePathArg = src;
            m_destPathsArg = dests;
            m_params = parameters;
        }

        // Default ctor
        public ChannelCopyBatchCmdAssignerArgs():base()
        {}
    }
}
