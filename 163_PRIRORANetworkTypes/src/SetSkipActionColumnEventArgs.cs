using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Directs the cue to apply cue skip at the selected column index.
    /// </summary>
    [ProtoContract]
    [DataContract]
    [ProtoInclude(100, typeof(SetSkipInputActionColumnEventArgs))]
    [ProtoInclude(101, typeof(SetSkipOutputActionColumnEventArgs))]
    [KnownType(typeof(SetSkipInputActionColumnEventArgs))]
    [KnownType(typeof(SetSkipOutputActionColumnEventArgs))]
    public abstract class SetSkipActionColumnEventArgs:
        AllCueCmdValueEventArgs
    {
        // column index relative to the InputActions or OutputActions lists
        [DataMember]
        [ProtoMember(1)]
        private readonly int m_columnIndex;

        /// <summary>
        /// The readonly fields are still filled on deserialization because the serializers set
        /// fields directly.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private readonly bool m_skip;

        /// <summary>
        /// Protected because only the input and output subtypes decide which list the column index
        /// refers to.
        /// </summary>
        protected SetSkipActionColumnEventArgs(
            int columnIndex,
            bool skip)
        {
            m_columnIndex = columnIndex;
            m_skip = skip;
        } // SetSkipActionColumnEventArgs=>

        protected SetSkipActionColumnEventArgs()
        {
        } // SetSkipActionColumnEventArgs=>

        public int ColumnIndex
        {
            get { return m_columnIndex; }
        }

        public bool Skip
        {
            get { return m_skip; }
        }
    } // SetSkipActionColumnEventArgs%gt;
} // PRIRORA.NetworkTypes%gt;
