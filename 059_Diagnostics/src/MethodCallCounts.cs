using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Multiset of strings, counting calls per method name.
    /// Part of MethodCallFrequencyProfiler.
    /// Thread-safe.
    /// </summary>
    internal class MethodCallCounts : IMemoryPoolable
    {
        /// <summary>Constructor</summary>
        public MethodCallCounts()
        {
        }

        /// <summary>Our memory pool</summary>
        private static readonly MemoryPool<MethodCallCounts> Pool = new MemoryPool<MethodCallCounts>(true);

        /// <summary>
        /// Get a MethodCallCounts from the free store or allocate a new one.
        /// </summary>
        /// <returns>The MethodCallCounts</returns>
        public static MethodCallCounts Get()
        {
            return Pool.Get();
        }

        /// <summary>Map of methods and their call counts</summary>
        private readonly Dictionary<string, uint> counts = new Dictionary<string, uint>();

        /// <summary>List of distinct methods called.</summary>
        public string[] MethodNames
        {
            get
            {
                lock (counts)
                {
                    // Dictionary keys are already unique, so Distinct changes nothing beyond the
                    // cost of copying.
                    return counts.Keys.Distinct().ToArray();
                }
            }
        }

        /// <summary>
        ///  Record invocation of a method.  Thread-safe.
        /// </summary>
        /// <param name="methodName">Fully-qualified name, e.g. full type name plus method name.</param>
        public void RecordCall(string methodName)
        {
            lock (counts)
            {
                uint count;

                if (counts.TryGetValue(methodName, out count))
                {
                    // Unchecked arithmetic wraps to 0 after uint.MaxValue calls.
                    counts[methodName] = count + 1;
                }
                else
                {
                    counts[methodName] = 1;
                }
            }
        }

        /// <summary>
        /// Get times recorded method was called.  Thread safe.
        /// </summary>
        /// <param name="methodName">Fully-qualified function name.</param>
        /// <returns>Times recorded</returns>
        public uint GetCallCount(string methodName)
        {
            lock (counts)
            {
                uint count;
                return (uint) (counts.TryGetValue(methodName, out count) ? count : 0);
            }
        }

        /// <summary>
        /// Discard all counts.
        /// </summary>
        public void Reset()
        {
            // Unlike the other members this takes no lock, so callers must ensure nothing records
            // at the same time.
            counts.Clear();
        }

        /// <inheritdoc />
        public void Free()
        {
            // After Free the instance may be handed out again by Get, so the caller must drop
            // every reference to it.
            Pool.Free(this);
        }
    }
}
