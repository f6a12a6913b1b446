/*
 * Pairs a crawler selection with the function id picked in it, with value equality over both
 * parts. Equals and GetHashCode both delegate to the nested selection args and to FunctionId, so
 * the equality rules of those two types decide the result.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class CrawlerFunctionIdSelectionValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public CrawlerSelectionValueEventArgs CrawlerSelectionValueEventArgs { get; private set; }
        [DataMember]
        [ProtoMember(2)]
        public FunctionId SelectedCrawlerFunctionId { get; private set; }

        public CrawlerFunctionIdSelectionValueEventArgs()
        {
        }

        public CrawlerFunctionIdSelectionValueEventArgs(CrawlerSelectionValueEventArgs crawlerSelectionValueEventArgs, FunctionId selectedCrawlerFunctionId)
        {
            CrawlerSelectionValueEventArgs = crawlerSelectionValueEventArgs;
            SelectedCrawlerFunctionId = selectedCrawlerFunctionId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CrawlerFunctionIdSelectionValueEventArgs);
        }

        public bool Equals(CrawlerFunctionIdSelectionValueEventArgs other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Exact runtime types must match, so an instance of a subclass never equals an
            // instance of this class.
            if (other.GetType() != GetType())
                return false;

            // Calls Equals on this instance's CrawlerSelectionValueEventArgs, so that property
            // must be set; if the other side's is null, that Equals returns false.
            return CrawlerSelectionValueEventArgs.Equals(other.CrawlerSelectionValueEventArgs) &&
                   SelectedCrawlerFunctionId.Equals(other.SelectedCrawlerFunctionId);
        }

        public override int GetHashCode()
        {
            // Computes (selectionHash * 397) ^ functionIdHash, since multiplication binds tighter
            // than XOR; the nested selection must be non-null here too.
            return CrawlerSelectionValueEventArgs.GetHashCode() * 397 ^
                   SelectedCrawlerFunctionId.GetHashCode();
        }
    }
}
