/*
 * Snapshot of channel settings keyed by sub-host, serialized through a data contract. It writes
 * only the sub-hosts whose lookup has data, and it restores by copying the deserialized dictionary
 * into the backing store.
 */
using PRIRORA.IODevice.Snapshotting;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PRIRORA.TempestDante.IODevice.Snapshotting
{
    [KnownType(typeof(SubHostId))]
    [KnownType(typeof(ChannelsSnapshotLookup))]
    [DataContract]
    public class DanteDeviceChannelsSnapshot : PRIRORA.IODevice.Snapshotting.Lookup<SubHostId, ChannelsSnapshotLookup>
    {
        static DanteDeviceChannelsSnapshot()
        {
            // Registers this type in the shared known-type list once, when the type is first used.
            Lookup.AddKnownTypes(typeof(DanteDeviceChannelsSnapshot));
        }

        public DanteDeviceChannelsSnapshot()
            : base(() => new ChannelsSnapshotLookup())
        {
        }

        [DataMember]
        private Dictionary<SubHostId, ChannelsSnapshotLookup> ChannelRangeSettingsBySubHostId
        {
            get
            {
                // Empty lookups are dropped. If Audio has data and Gpi does not, only Audio is
                // written.
                return m_valueByKey.Where(pair => pair.Value.HasData)
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
            }
            set
            {
                m_valueByKey = new Dictionary<SubHostId, ChannelsSnapshotLookup>(value);
            }
        }
    }
}
