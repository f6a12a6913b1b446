using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class CrawlerSaveStateValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<int> m_scrolledCrawlerControlIndexes;
        /// <summary>
        /// The list is exposed read-only, but it is the same list object the caller passed in, not
        /// a copy.
        /// </summary>
        public IReadOnlyList<int> ScrolledCrawlerControlIndexes => m_scrolledCrawlerControlIndexes;

        /// <summary>
        ///     The CrawlerControlName is used when populating the save state in CrawlerBookKeeper to validate if the UI
        ///     information is relevant anymore.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public string CrawlerControlName { get; private set; }
        
        // Protobuf
        public CrawlerSaveStateValueEventArgs()
        {
            // Starts with an empty list so the getter is non-null even when the serialized list is
            // empty or absent.
            m_scrolledCrawlerControlIndexes = new List<int>();
        }

        public CrawlerSaveStateValueEventArgs(List<int> scrolledCrawlerControlIndexes, string crawlerControlName)
        {
            CrawlerControlName = crawlerControlName;
            // Stores the caller's list reference as-is. A null argument leaves
            // ScrolledCrawlerControlIndexes null.
            m_scrolledCrawlerControlIndexes = scrolledCrawlerControlIndexes;
        }
    }
}
