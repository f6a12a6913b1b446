/*
 * A pooled per-slice tally of call counts keyed by method name, drawn with GetInstance and handed
 * back with Free. Increment, lookup and name listing each lock the dictionary, since the
 * profiler's Add and timer tick reach tables from different threads.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;
namespace PRIRORA.Diagnostics
{
    internal class MethodCallTable : IMemoryPoolable
    {
        private readonly Dictionary<string, uint> callTable = new Dictionary<string, uint>();
        private static readonly MemoryPool<MethodCallTable> Pool = new MemoryPool<MethodCallTable>(true);
        public MethodCallTable() { }
        public static MethodCallTable GetInstance()
        {
            return Pool.Get();
        }
        public string[] MethodNames
        {
            get
            {
                lock (this.callTable)
                {
                    return this.callTable.Keys.Distinct().ToArray();
                }
            }
        }
        public void IncrementMethodCount(string methodName)
        {
            lock (this.callTable)
            {
                // A name's first call stores 1 and each later call adds one; in the default
                // unchecked context the count would wrap to 0 past uint.MaxValue.
                uint count;
                if (this.callTable.TryGetValue(methodName, out count))
                {
                    this.callTable[methodName] = ++count;
                }
                else
                {
                    this.callTable[methodName] = 1;
                }
            }
        }
        public uint GetMethodCallCount(string methodName)
        {
            lock (this.callTable)
            {
                uint count;
                // Unknown names read as 0 instead of throwing.
                return this.callTable.TryGetValue(methodName, out count) ? count : 0;
            }
        }
        public void Reset()
        {
            this.callTable.Clear();
        }
        /// <summary>
        /// After Free the instance belongs to the pool again and may be handed out by a later
        /// GetInstance, so callers must drop their reference.
        /// </summary>
        public void Free()
        {
            Pool.Free(this);
        }
    }
}
