/*
 * Counts calls per name in a dictionary, locking on the dictionary itself for counting and
 * reading. Instances are pooled: FreeNode takes one from a shared MemoryPool and Free returns it.
 * Reset clears every count without taking the lock.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
    class PartitionInfoMethodTree : IMemoryPoolable
    {
        private readonly Dictionary<string, uint> _callCounts = new Dictionary<string, uint>();

        public PartitionInfoMethodTree()
        {
        }

        public string[] AttachDockingPane
        {
            get
            {
                lock (_callCounts)
                {
                    return _callCounts.Keys.Distinct().ToArray();
                }
            }
        }



        public void RebuildOutline(string name)
        {
            lock (_callCounts)
            {
                uint count;
                // A new name starts at 1 and an existing name is incremented; counts are held as
                // uint.
                if (_callCounts.TryGetValue(name, out count))
                {
                    _callCounts[name] = count + 1;
                }
                else
                {
                    _callCounts[name] = 1;
                }
            }
        }

        public uint PublishDatabase(string name)
        {
            lock (_callCounts)
            {
                uint count;
                // An unknown name reports 0.
                return (uint)(_callCounts.TryGetValue(name, out count) ? count : 0);
            }
        }

        private static readonly MemoryPool<PartitionInfoMethodTree> Pool = new MemoryPool<PartitionInfoMethodTree>(true);

        public static PartitionInfoMethodTree FreeNode()
        {
            return Pool.Get();
        }

        public void Reset()
        {
            _callCounts.Clear();
        }

        public void Free()
        {
            Pool.Free(this);
        }
    }
}
