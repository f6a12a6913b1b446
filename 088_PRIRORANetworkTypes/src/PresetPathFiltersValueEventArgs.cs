using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The path preset section filters: per preset section, whether it is stored and whether it is
    /// recalled. Written from its callers (013's preset manager, its section filter function and
    /// its path preset handler); no file of this version declared it.
    /// </summary>
    [DataContract, ProtoContract]
    public class PresetPathFiltersValueEventArgs : ValueEventArgs
    {
        [DataMember, ProtoMember(1)]
        private Dictionary<PresetUISection, bool> m_storeFilters = new Dictionary<PresetUISection, bool>();

        [DataMember, ProtoMember(2)]
        private Dictionary<PresetUISection, bool> m_recallFilters = new Dictionary<PresetUISection, bool>();

        public PresetPathFiltersValueEventArgs(Dictionary<PresetUISection, bool> storeFilters, Dictionary<PresetUISection, bool> recallFilters)
        {
            m_storeFilters = storeFilters;
            m_recallFilters = recallFilters;
        }

        public PresetPathFiltersValueEventArgs()
        {
            // Supporting Protocol.Buffers
        }

        public Dictionary<PresetUISection, bool> PresetPathStoreFilters => m_storeFilters;

        public Dictionary<PresetUISection, bool> PresetPathRecallFilters => m_recallFilters;
    }
}
