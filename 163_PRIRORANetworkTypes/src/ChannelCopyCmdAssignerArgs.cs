/*
 * Bundles a source argument, a destination argument and copy parameters into one serializable
 * payload; the values are set only by the three-argument constructor or by a serializer, and
 * readers get them through getter-only properties.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class ChannelCopyCmdAssignerArgs : ValueEventArgs
    {
        public ChannelCopyCmdAssignerArgs(RegularityRegularValueEventArgs src, RegularityRegularValueEventArgs dest, ChannelCopyParamsValueEventArgs parameters)
        {
            m_sourcePathArg = src;
            m_destPathArg = dest;
            m_params = parameters;
        }

        /// <summary>
        /// Leaves all three fields null until a serializer fills them.
        /// </summary>
        public ChannelCopyCmdAssignerArgs()
        {
        }

        /// <summary>
        /// Tags 1 to 3 identify these fields in protobuf data, so renumbering them breaks reading
        /// data written earlier.
        /// </summary>
        [ProtoMember(1)]
        [DataMember]
        private RegularityRegularValueEventArgs m_sourcePathArg;

        [ProtoMember(2)]
        [DataMember]
        private RegularityRegularValueEventArgs m_destPathArg;

        [ProtoMember(3)]
        [DataMember]
        private ChannelCopyParamsValueEventArgs m_params;

        public RegularityRegularValueEventArgs SourcePathArgument { get { return m_sourcePathArg; } }
        public RegularityRegularValueEventArgs DestPathArgument { get { return m_destPathArg; } }
        public ChannelCopyParamsValueEventArgs Params { get { return m_params; } }
    }
}
