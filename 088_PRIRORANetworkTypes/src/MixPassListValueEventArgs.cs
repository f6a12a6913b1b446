using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains a collection of mix pass ids, names and dates
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class MixPassListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly List<MixPassIdNameAndDateValueEventArgs> m_mixPassIdsNamesAndDates;

        /// <summary>
        /// Read-only only through this view, since it is the same List instance the constructor
        /// took without copying.
        /// </summary>
        public IReadOnlyList<MixPassIdNameAndDateValueEventArgs> MixPassIdsNamesAndDates
        {
            get { return m_mixPassIdsNamesAndDates; }
        }

        public MixPassListValueEventArgs()
        {
            // Starts empty, so a default instance exposes a non-null list.
            m_mixPassIdsNamesAndDates = new List<MixPassIdNameAndDateValueEventArgs>();
        }

        /// <summary>
        /// Initialises an instance of the <see cref="MixPassListValueEventArgs"/> class.
        /// </summary>
        /// <param name="mixPassListArgs">The mix pass list containing mix pass ids, names and dates.</param>
        public MixPassListValueEventArgs(List<MixPassIdNameAndDateValueEventArgs> mixPassListArgs)
        {
            // Stored as given, and a null argument leaves the property null.
            m_mixPassIdsNamesAndDates = mixPassListArgs;
        }
    }
}
