using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event args for ContextualAssignerSettingCommandInvoker.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ChannelCopyCmdAssignerArgs : ValueEventArgs
    {
        /// <summary>
        /// The full path set for the source.
        /// </summary>
        public RegularityRegularValueEventArgs SourcePathArgument => m_sourcePathArg;
        /// <summary>
        /// Same member layout as the batch version, but member 2 holds a single destination instead
        /// of a list.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        RegularityRegularValueEventArgs m_sourcePathArg;
        
        /// <summary>
        /// The full path set for the destination.
        /// </summary>
        public RegularityRegularValueEventArgs DestPathArgument => m_destPathArg;
        [DataMember]
        [ProtoMember(2)]
        RegularityRegularValueEventArgs m_destPathArg;
        
        /// <summary>
        /// Params.
        /// </summary>
        public ChannelCopyParamsValueEventArgs Params => m_params;
        [DataMember]
        [ProtoMember(3)]
        ChannelCopyParamsValueEventArgs m_params;
        
        /// <summary>
        /// Basic ctor.
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dest"></param>
        /// <param name="parameters"></param>
        public ChannelCopyCmdAssignerArgs(RegularityRegularValueEventArgs src, RegularityRegularValueEventArgs dest, ChannelCopyParamsValueEventArgs parameters)
        {
            // Stores the arguments as given, with no null checks. Source and destination may be
            // the same path.
            m_sourcePathArg = src;
            m_destPathArg = dest;
            m_params = parameters;
       }

        // Default ctor
        public ChannelCopyCmdAssignerArgs():base()
        {}
    }
}
