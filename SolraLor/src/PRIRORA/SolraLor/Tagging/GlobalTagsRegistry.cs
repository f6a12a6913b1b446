using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Tagging
{
    /// <summary>
    /// The network's global tags, in the order they are listed in. Names are unique (without
    /// regard to case); each tag gets an id that no other tag of this registry has had.
    /// </summary>
    public sealed class GlobalTagsRegistry : ILooksUpGlobalTags
    {
        private readonly object m_lock = new object();

        private readonly List<GlobalTag> m_tags = new List<GlobalTag>();

        private int m_lastUid;

        private IGeneratesGlobalTagUids m_uidGenerator;

        public event EventHandler<RegistrationEventArgs<GlobalTag>> TagRegistered;

        public event EventHandler<RegistrationEventArgs<GlobalTag>> TagDeregistered;

        public event EventHandler<RegistrationEventArgs<GlobalTag>> TagReordered;

        public event EventHandler<EventArgs> TagsSorted;

        /// <summary>
        /// A copy of the tags, in order.
        /// </summary>
        public GlobalTag[] AllTags
        {
            get
            {
                lock (m_lock)
                {
                    return m_tags.ToArray();
                }
            }
        }

        /// <summary>
        /// Takes the ids of the tags registered from now on from the generator (without one they
        /// count up from 1).
        /// </summary>
        public void Initialise(IGeneratesGlobalTagUids uidGenerator)
        {
            lock (m_lock)
            {
                m_uidGenerator = uidGenerator;
            }
        }

        /// <summary>
        /// The tag with the name, or null.
        /// </summary>
        public GlobalTag GetTag(string name)
        {
            lock (m_lock)
            {
                return Find(name);
            }
        }

        public GlobalTag GetByUid(int uid)
        {
            lock (m_lock)
            {
                return m_tags.FirstOrDefault(tag => tag.Uid == uid);
            }
        }

        /// <summary>
        /// Adds a tag at the end of the list. Null when the name is empty or already taken.
        /// </summary>
        public GlobalTag RegisterTag(string name, bool isTopLevel)
        {
            GlobalTag tag;
            lock (m_lock)
            {
                if (string.IsNullOrWhiteSpace(name) || Find(name) != null)
                {
                    return null;
                }

                int uid = m_uidGenerator == null
                    ? ++m_lastUid
                    : m_uidGenerator.GenerateNext(new HashSet<int>(m_tags.Select(t => t.Uid)));
                tag = new GlobalTag(uid, name, isTopLevel);
                m_tags.Add(tag);
            }

            Raise(TagRegistered, tag);
            return tag;
        }

        public bool DeregisterTag(string name)
        {
            GlobalTag tag;
            lock (m_lock)
            {
                tag = Find(name);
                if (tag == null)
                {
                    return false;
                }

                m_tags.Remove(tag);
            }

            Raise(TagDeregistered, tag);
            return true;
        }

        /// <summary>
        /// Moves the tag to the position given (counted in the list after it is taken out).
        /// False for an unknown name or a position outside the list.
        /// </summary>
        public bool ReorderTag(string name, int newIndex)
        {
            GlobalTag tag;
            lock (m_lock)
            {
                tag = Find(name);
                if (tag == null || newIndex < 0 || newIndex >= m_tags.Count)
                {
                    return false;
                }

                m_tags.Remove(tag);
                m_tags.Insert(newIndex, tag);
            }

            Raise(TagReordered, tag);
            return true;
        }

        /// <summary>
        /// Sorts the top-level tags, the general ones, or both, by name; each kind keeps the
        /// places in the list it had.
        /// </summary>
        public void SortTags(bool orderTopLevelTags, bool orderGeneralLevelTags)
        {
            lock (m_lock)
            {
                if (orderTopLevelTags)
                {
                    SortKind(true);
                }

                if (orderGeneralLevelTags)
                {
                    SortKind(false);
                }
            }

            TagsSorted?.Invoke(this, EventArgs.Empty);
        }

        private void SortKind(bool isTopLevel)
        {
            int[] places = Enumerable.Range(0, m_tags.Count).Where(i => m_tags[i].IsTopLevel == isTopLevel).ToArray();
            GlobalTag[] sorted = places.Select(i => m_tags[i]).OrderBy(tag => tag.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();
            for (int i = 0; i < places.Length; i++)
            {
                m_tags[places[i]] = sorted[i];
            }
        }

        private GlobalTag Find(string name)
        {
            return m_tags.FirstOrDefault(tag => string.Equals(tag.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private void Raise(EventHandler<RegistrationEventArgs<GlobalTag>> handler, GlobalTag tag)
        {
            handler?.Invoke(this, new RegistrationEventArgs<GlobalTag>(tag));
        }
    }
}
