using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <inheritdoc cref="ValueEventArgs" />
    /// <summary>
    /// The value of a data message which contains a collection of mix pass ids and string representations of the mix-passes
    /// <para>
    /// This is marked explicitly as a DataContract as protobuf-net's AsReferenceDefault property is true.
    /// </para>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class MixPassIdsAndStringsValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Keyed by mix pass uid, so each uid appears at most once with one string.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly Dictionary<int, string> m_mixPassUidsAndStrings;

        public Dictionary<int, string> MixPassUidsAndStrings { get { return m_mixPassUidsAndStrings; } }

        public MixPassIdsAndStringsValueEventArgs()
        {
            // Starts empty, so the property is never null on a default instance.
            m_mixPassUidsAndStrings = new Dictionary<int, string>();
        }
        
        /// <summary>
        /// Initialises an instance of the <see cref="MixPassIdsAndStringsValueEventArgs"/> class.
        /// </summary>
        /// <param name="mixPassUidsAndStrings">The mix pass uid and string representations.</param>
        public MixPassIdsAndStringsValueEventArgs(Dictionary<int, string> mixPassUidsAndStrings)
        {
            // The dictionary must not be null. It is stored without copying, so later changes by
            // the caller show through.
            PriroraAssert.Assert(mixPassUidsAndStrings != null);
            m_mixPassUidsAndStrings = mixPassUidsAndStrings;
        }
    }
}
