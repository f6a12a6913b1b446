using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains a mix pass id, a mix pass name and a mix pass creation date
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class MixPassIdNameAndDateValueEventArgs : MixPassIdAndNameValueEventArgs
    {
        /// <summary>
        /// Tag 1 does not clash with the base class tag 1, because protobuf-net writes these fields
        /// in a nested message under the base's ProtoInclude tag 100.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly DateTime m_mixPassCreationDateTime;

        public DateTime MixPassCreationDateTime { get { return m_mixPassCreationDateTime; } }

        public MixPassIdNameAndDateValueEventArgs()
        {
        }

        /// <summary>
        /// Initialises an instance of the <see cref="MixPassIdNameAndDateValueEventArgs"/> class.
        /// </summary>
        /// <param name="mixPassUid">The mix pass uid. A null uid is represent an invalid mix pass.</param>
        /// <param name="mixPassName">The mix pass name.</param>
        /// <param name="mixPassCreationDateTime">The mix pass creation date and time.</param>
        public MixPassIdNameAndDateValueEventArgs(int? mixPassUid, string mixPassName, DateTime mixPassCreationDateTime)
            : base(mixPassUid, mixPassName)
        {
            // Stored as given, including its Kind; nothing here converts it to UTC or local time.
            m_mixPassCreationDateTime = mixPassCreationDateTime;
        }
    }
}
