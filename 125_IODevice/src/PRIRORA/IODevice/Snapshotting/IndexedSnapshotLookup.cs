/*
 * Data-contract lookup from a uint index to a Snapshot, with a factory that makes empty snapshots.
 * A private property serializes only snapshots that hold data. On load it replaces the stored map
 * with a copy.
 */
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.Snapshotting
{
    [DataContract]
    public class IndexedSnapshotLookup : Lookup<uint, Snapshot>
    {
        static IndexedSnapshotLookup()
        {
            // Snapshot is registered along with this type so the serializer can handle the
            // dictionary values.
            Lookup.AddKnownTypes
            (
                typeof(IndexedSnapshotLookup),
                typeof(Snapshot)
            );
        }

        public IndexedSnapshotLookup() : base(() => new Snapshot()) { }

        [DataMember]
        private System.Collections.Generic.Dictionary<uint, Snapshot> SnapshotsByIndex
        {
            // A filtered copy is returned, so serializing leaves the empty snapshots in place.
            get =>  m_valueByKey.Where(pair => pair.Value.HasData)
                .ToDictionary(pair => pair.Key, pair => pair.Value);

            set => m_valueByKey = new System.Collections.Generic.Dictionary<uint, Snapshot>(value);
        }
    }
}
