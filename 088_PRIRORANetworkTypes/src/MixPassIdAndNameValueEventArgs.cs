using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains a mix pass id and a mix pass name
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(MixPassIdNameAndDateValueEventArgs))]
    public class MixPassIdAndNameValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The ProtoInclude tag 100 nests the date subclass fields, so it must stay clear of tags 1
        /// and 2 here.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly int? m_mixPassUid;

        /// <summary>
        /// Null marks an invalid mix pass, so readers must check HasValue before using the uid.
        /// </summary>
        public int? MixPassUid { get { return m_mixPassUid; } }

        [DataMember]
        [ProtoMember(2)]
        private readonly string m_mixPassName;

        public string MixPassName { get { return m_mixPassName; } }

        /// <summary>
        /// Used by the serializers, which set the readonly fields directly. Both stay null until
        /// then.
        /// </summary>
        public MixPassIdAndNameValueEventArgs()
        {
        }

        /// <summary>
        /// Initialises an instance of the <see cref="MixPassIdAndNameValueEventArgs"/> class.
        /// </summary>
        /// <param name="mixPassUid">The mix pass uid. A null uid is represent an invalid mix pass.</param>
        /// <param name="mixPassName">The mix pass name.</param>
        public MixPassIdAndNameValueEventArgs(int? mixPassUid, string mixPassName)
        {
            m_mixPassUid = mixPassUid;
            m_mixPassName = mixPassName;
        }
    }
}
