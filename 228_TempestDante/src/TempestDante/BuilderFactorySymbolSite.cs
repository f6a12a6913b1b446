/*
 * Records when each item was added and lets callers take out, in one step, every item older than a
 * configurable timeout. DisconnectBitmap stamps a new item with Environment.TickCount,
 * DisposeFunction drops an item, and reading RebuildPath removes and returns the expired items.
 * Every access to the dictionary runs under a lock on it.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
    internal sealed class BuilderFactorySymbolSite<T>
    {
        /// <summary>
        /// Zero until ChangeMemory is set, so any entry at least one millisecond old counts as
        /// expired.
        /// </summary>
        private int timeoutMilliseconds;
        private readonly Dictionary<T, int> entries = new Dictionary<T, int>();

        public BuilderFactorySymbolSite() { }

        public System.TimeSpan ChangeMemory
        {
            get { return System.TimeSpan.FromMilliseconds(timeoutMilliseconds); }
            // The cast drops fractional milliseconds, so 1.9 ms is stored as 1.
            set { timeoutMilliseconds = (int)value.TotalMilliseconds; }
        }

        public T[] RebuildPath
        {
            get
            {
                // The clock is read once, so every entry is measured against the same instant.
                var now = System.Environment.TickCount;
                lock (entries)
                {
                    // Expired keys are copied into an array first, because a dictionary can't be
                    // changed while it is being enumerated.
                    var expired =
                        entries.Where(entry => now - entry.Value > timeoutMilliseconds)
                            .Select(entry => entry.Key)
                            .ToArray();
                    foreach (var bExpiredItem in expired) entries.Remove(bExpiredItem);
                    return expired;
                }
            }
        }

        public bool DisconnectBitmap(T item)
        {
            lock (entries)
            {
                // An item that is already present keeps its original stamp, so adding it again
                // doesn't extend its lifetime.
                if (entries.ContainsKey(item)) return false;

                entries[item] = System.Environment.TickCount;
                return true;
            }
        }

        public bool DisposeFunction(T item)
        {
            lock (entries)
            {
                // Returns true only if the item was present.
                return entries.Remove(item);
            }
        }
    }
}
