using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.SolraLor.Tagging;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// What every entity of the network has: its network status, the layers it takes part in and
    /// its tags. Tag names compare without regard to case; an entity carries one tag of a name.
    /// A <see cref="GlobalTag"/> put on an entity is kept as a <see cref="GlobalTagReference"/>.
    /// </summary>
    [DataContract(Name = "NetEntity")]
    [KnownType(typeof(Tag))]
    [KnownType(typeof(GlobalTagReference))]
    public abstract class NetEntity
    {
        [DataMember(Name = "NetStatus")]
        private NetworkStatus m_netStatus;

        [DataMember(Name = "Layers")]
        private Layers m_layers;

        [DataMember(Name = "Tags")]
        private List<ITag> m_tags = new List<ITag>();

        // Field initializers do not run on deserialization; OnDeserializing sets both again.
        private object m_tagsLock = new object();

        public NetworkStatus NetStatus
        {
            get { return m_netStatus; }
            set
            {
                if (m_netStatus != value)
                {
                    m_netStatus = value;
                    OnNetStatusChanged();
                }
            }
        }

        public Layers Layers
        {
            get { return m_layers; }
            set
            {
                if (m_layers != value)
                {
                    m_layers = value;
                    OnLayersChanged();
                }
            }
        }

        /// <summary>
        /// A copy of the tags.
        /// </summary>
        public ITag[] Tags
        {
            get
            {
                lock (m_tagsLock)
                {
                    return m_tags.ToArray();
                }
            }
        }

        /// <summary>
        /// True when the entity carries a tag of any of the names.
        /// </summary>
        public bool HasTags(string[] names)
        {
            lock (m_tagsLock)
            {
                return m_tags.Any(tag => names.Any(name => SameName(tag.Name, name)));
            }
        }

        /// <summary>
        /// Puts the tags on the entity, each in place of a tag of the same name it carries. True
        /// when the tags changed.
        /// </summary>
        public bool SetOrAddTags(params ITag[] tags)
        {
            bool changed = false;
            lock (m_tagsLock)
            {
                foreach (ITag tag in tags.Select(AsCarried))
                {
                    int index = m_tags.FindIndex(carried => SameName(carried.Name, tag.Name));
                    if (index < 0)
                    {
                        m_tags.Add(tag);
                        changed = true;
                    }
                    else if (!m_tags[index].Equals(tag))
                    {
                        m_tags[index] = tag;
                        changed = true;
                    }
                }
            }

            if (changed)
            {
                OnTagsChanged();
            }

            return changed;
        }

        /// <summary>
        /// Takes the tags of the names off the entity. True when any was there.
        /// </summary>
        public bool RemoveTags(params string[] names)
        {
            int removed;
            lock (m_tagsLock)
            {
                removed = m_tags.RemoveAll(tag => names.Any(name => SameName(tag.Name, name)));
            }

            if (removed > 0)
            {
                OnTagsChanged();
            }

            return removed > 0;
        }

        /// <summary>
        /// Gives the entity exactly the tags given.
        /// </summary>
        public void ReplaceTags(ITag[] tags)
        {
            lock (m_tagsLock)
            {
                m_tags = tags.Select(AsCarried).ToList();
            }

            OnTagsChanged();
        }

        protected virtual void OnNetStatusChanged()
        {
        }

        protected virtual void OnLayersChanged()
        {
        }

        protected virtual void OnTagsChanged()
        {
        }

        private static ITag AsCarried(ITag tag)
        {
            var globalTag = tag as GlobalTag;
            return globalTag == null ? tag : new GlobalTagReference(globalTag);
        }

        private static bool SameName(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            m_tags = new List<ITag>();
            m_tagsLock = new object();
        }
    }
}
