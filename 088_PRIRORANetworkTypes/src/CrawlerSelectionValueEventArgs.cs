/*
 * Identifies a crawler selection by crawler name, sequence number and CrawledState, with value
 * equality over all three fields.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class CrawlerSelectionValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public string CrawlerName { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int SequenceNumber { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public CrawledState CrawledState { get; private set; }

        public CrawlerSelectionValueEventArgs()
        {
        }

        public CrawlerSelectionValueEventArgs(string crawlerName, int sequenceNumber, CrawledState crawledState)
        {
            CrawlerName = crawlerName;
            SequenceNumber = sequenceNumber;
            CrawledState = crawledState;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CrawlerSelectionValueEventArgs);
        }

        public bool Equals(CrawlerSelectionValueEventArgs other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            if (other.GetType() != GetType())
                return false;

            // The name comparison is ordinal and case-sensitive.
            return CrawlerName == other.CrawlerName && SequenceNumber == other.SequenceNumber &&
                   CrawledState == other.CrawledState;
        }

        public override int GetHashCode()
        {
            // Hashes the name case-insensitively, which still gives equal objects equal hashes
            // because names that match ordinally also match ignoring case. Names that differ only
            // in case just share a hash, and a null name hashes as 0. Example: null name, sequence
            // 2 and state value 1 give ((0 * 397) ^ 2) * 397 ^ 1 = 795.
            return ((CrawlerName != null
                         ? StringComparer.OrdinalIgnoreCase.GetHashCode(CrawlerName)
                         : 0) * 397 ^ SequenceNumber) * 397 ^ (int) CrawledState;
        }
    }
}
