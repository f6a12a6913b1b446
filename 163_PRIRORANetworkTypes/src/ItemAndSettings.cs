/*
 * Pairs one filter target with its crossfade settings in a single serializable message. Both
 * references are stored as given, and both stay null after the parameterless constructor.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract(),DataContract]
    public class ItemAndSettings
    {
        [ProtoMember(1), DataMember]
        private FilterUpdateItem m_item;        
        [ProtoMember(2), DataMember]
        private CrossfadeSettings m_settings;

        public ItemAndSettings(FilterUpdateItem item, CrossfadeSettings settings)
        {
            this.m_item = item;
            this.m_settings = settings;            
        }

        public ItemAndSettings()
        {

        }

        public FilterUpdateItem Item { get { return this.m_item; } }
        public CrossfadeSettings Settings { get { return this.m_settings; } }
    }
}
