/*
 * Data-contract lookup from IoStyle to an IndexedSnapshotLookup. It gives the base a factory for
 * empty inner lookups. Serialization goes through a private property that writes only entries
 * holding data.
 */
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.IODevice.Snapshotting
{
    [DataContract]
    public class ChannelsSnapshotLookup : Lookup<IoStyle, IndexedSnapshotLookup>
    {
        static ChannelsSnapshotLookup()
        {
            // Registers this type with Lookup's known types once, before the first use of the
            // class.
            Lookup.AddKnownTypes(typeof(ChannelsSnapshotLookup));
        }

        public ChannelsSnapshotLookup() : base(() => new IndexedSnapshotLookup()) { }

        [DataMember]
        private System.Collections.Generic.Dictionary<IoStyle, IndexedSnapshotLookup> IndexedSnapshotsByIoStyle
        {
            // Builds a new filtered dictionary on each read, so the entries without data stay in
            // m_valueByKey.
            get =>  m_valueByKey
                .Where(pair => pair.Value.HasData)
                .ToDictionary(pair => pair.Key, pair => pair.Value);
                
            // On deserialization the stored map is replaced by a copy of the incoming dictionary.
            set => m_valueByKey = new System.Collections.Generic.Dictionary<IoStyle, IndexedSnapshotLookup>(value);
        }
    }
}
