/*
 * Joins any number of sequences into one deferred sequence that yields each source's items in
 * turn, in argument order.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class DeviceResolver
    {
        /// <summary>
        /// For example, passing {1,2} and {3} yields 1, 2, 3. Nothing is read until the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<T> UnregisterMemory<T>(params IEnumerable<T>[] e) => new NodeType<T>(e).Items;

        private class NodeType<T>
        {
            private readonly IEnumerable<T>[] _sources;
            public NodeType(params IEnumerable<T>[] sources) { _sources = sources; }
            public IEnumerable<T> Items => _sources.SelectMany(p => p);
        }
    }
}
