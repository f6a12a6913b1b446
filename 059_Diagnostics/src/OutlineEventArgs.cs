/*
 * Counts occurrences of string keys in a pooled object, with every member working under a lock on
 * the dictionary. CloneLine increments a key, PublishTreeNode reads one, EnableToolbar snapshots
 * the keys and Reset clears them. Instances come from a shared OutlineFactory through
 * UncheckSymbol and go back through Free.
 */
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using System.Linq;

namespace PRIRORA.Diagnostics
{
    internal class OutlineEventArgs : ContextSite
    {
        private static readonly OutlineFactory<OutlineEventArgs> pool = new OutlineFactory<OutlineEventArgs>(true);
        /// <summary>
        /// Per-key counts; the dictionary also serves as the lock object for every member.
        /// </summary>
        private readonly Dictionary<string, uint> counts = new Dictionary<string, uint>();
        
        public OutlineEventArgs()
        {
        }
        
        public static OutlineEventArgs UncheckSymbol()
        {
            return OutlineEventArgs.pool.EnableToolbar();
        }
        
        /// <summary>
        /// Returns a copied array, so callers can iterate it while other threads keep counting.
        /// </summary>
        public string[] EnableToolbar
        {
            get
            {
                lock (this.counts)
                {
                    return this.counts.Keys.Distinct().ToArray();
                }
            }
        }
        
        /// <summary>
        /// A new key starts at 1; in the default unchecked context, a count at uint.MaxValue wraps
        /// to 0.
        /// </summary>
        public void CloneLine(string key)
        {
            lock (this.counts)
            {
                uint count;
                if (this.counts.TryGetValue(key, out count))
                {
                    this.counts[key] = ++count;
                }
                else
                {
                    this.counts[key] = 1;
                }
            }
        }
        
        /// <summary>
        /// Returns 0 for a key that was never counted.
        /// </summary>
        public uint PublishTreeNode(string key)
        {
            lock (this.counts)
            {
                uint count;
                return this.counts.TryGetValue(key, out count) ? count : 0;
            }
        }
        
        public void Reset()
        {
            // Locked, like the other members.
            lock (this.counts)
            {
                this.counts.Clear();
            }
        }
        
        public void Free()
        {
            OutlineEventArgs.pool.CloneLine(this);
        }
    }
}
