using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Implements a primitive thread-safe cache whose entries
    /// become eligible for eviction once they have remained
    /// in the cache for longer than #EvictionAge.
    /// </summary>
    internal sealed class ConcurrentTickCountLRUCache<T0>
    {
        public ConcurrentTickCountLRUCache()
        {
        }

        /// <summary>
        /// The amount of time an entry must have remained continuosly in the
        /// cache in order to be eligible for eviction from the
        /// cache.
        /// </summary>
        public TimeSpan EvictionAge {
            get {
                // The value is stored as whole milliseconds in an int, so fractions are dropped
                // and spans beyond about 24.8 days overflow when cast.
                return TimeSpan.FromMilliseconds(m_evictionAgeMs);
            }
            set {
                m_evictionAgeMs = (int)value.TotalMilliseconds;
            }
        }
        private int m_evictionAgeMs;

        /// <summary>
        /// Removes entries from the cache that have remained
        /// continuously in the Cache for longer than #EvictionAge
        /// and returns an array of the entries which were
        /// evicted from the cache;
        /// </summary>
        public T0[] ExpiredEntries {
            get {
                // The tick count is read once so every entry is aged against the same instant, and
                // the subtraction stays correct across the wrap of Environment.TickCount: 5 minus
                // int.MaxValue still yields a small positive age.
                var checknum = Environment.TickCount;
                lock (m_entries)
                {
                    // An entry exactly EvictionAge old is kept; only strictly older ones are
                    // returned. With EvictionAge zero, any entry older than one tick expires.
                    var elapsedAndOldies = m_entries.Where(kv => checknum - kv.Value > m_evictionAgeMs)
                                                       .Select(kv => kv.Key)
                                                       .ToArray();
                    // The keys are copied into an array first because removing from the dictionary
                    // while enumerating it would throw.
                    foreach (var oldy in elapsedAndOldies)
                    {
                        m_entries.Remove(oldy);
                    }
                    return elapsedAndOldies;
                }
            }
        }

        /// <summary>
        /// Adds an item to the cache, stamped with the current
        /// Environment.TickCount, unless it is already there.<p/>
        /// 
        /// Returns <c>true</c> if the item was added;
        /// returns <c>false</c> if the item already existed
        /// in the cache.
        /// </summary>
        public bool TryAdd(T0 item) {
            lock (this.m_entries)
            {
                if (this.m_entries.ContainsKey(item))
                {
                    return false;
                }

                // An existing entry is never restamped, so re-adding an item does not extend its
                // age.
                this.m_entries[item] = Environment.TickCount;
                return true;
            }
        }

        /// <summary>
        /// Evicts an item from the cache if it exists.<p/>
        /// Returns <c>true</c> if the item existed before being
        /// evicted;
        /// otherwise, returns <c>false</c>.
        /// </summary>
        public bool Remove(T0 item) {
            lock (this.m_entries)
            {
                // Every access locks the same dictionary, which is the only thing that makes this
                // class safe across threads.
                return this.m_entries.Remove(item);
            }
        }

        // Note that the Int32 value is the Environment.TickCount value from
        // when the entry was most recently added to the cache.
        private readonly Dictionary<T0, Int32> m_entries = new Dictionary<T0, Int32>();
    } // class ConcurrentTickCountLRUCache<T0>
} // namespace TempestDante
