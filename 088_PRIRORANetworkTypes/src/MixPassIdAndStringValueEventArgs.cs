using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains a mix pass id and a string representation of the mix-pass
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class MixPassIdAndStringValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Unlike MixPassIdAndNameValueEventArgs, the uid is not nullable. There is no invalid
        /// marker, and a default instance carries uid 0.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly int m_mixPassUid;

        public int MixPassUid { get { return m_mixPassUid; } }

        [DataMember]
        [ProtoMember(2)]
        private readonly string m_mixPassString;

        public string MixPassString { get { return m_mixPassString; } }

        /// <summary>
        /// Used by the serializers, which set the readonly fields directly. The string stays null
        /// until then.
        /// </summary>
        public MixPassIdAndStringValueEventArgs()
        {
        }

        /// <summary>
        /// Initialises an instance of the <see cref="MixPassIdAndStringValueEventArgs"/> class.
        /// </summary>
        /// <param name="mixPassUid">The mix pass uid.</param>
        /// <param name="mixPassString">The mix pass string representation.</param>
        public MixPassIdAndStringValueEventArgs(int mixPassUid, string mixPassString)
        {
            m_mixPassUid = mixPassUid;
            m_mixPassString = mixPassString;
        }
    }
}
