/*
 * Wraps another ValueEventArgs as input for a named crawler, tagged with a sequence number. The
 * properties have private setters and are filled by the three-argument constructor or by
 * deserialization; no value equality is defined.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class CrawlerInputValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public string CrawlerName { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int SequenceNumber { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public ValueEventArgs InputArgs { get; private set; }

        public CrawlerInputValueEventArgs()
        {
        }

        public CrawlerInputValueEventArgs(string crawlerName, int sequenceNumber, ValueEventArgs inputArgs)
        {
            CrawlerName = crawlerName;
            SequenceNumber = sequenceNumber;
            InputArgs = inputArgs;
        }
    }
}
