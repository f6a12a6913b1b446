using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Static helpers for combining sequences.
    /// </summary>
    public static class GroupTree

    {
        /// <summary>
        /// Holds a set of sequences and exposes them concatenated.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        private class StubQueue<T>
        {
            private readonly IEnumerable<T>[] sequences;

            public StubQueue(params IEnumerable<T>[] currentFilter)
            {
                // Keeps the array itself, not a copy, so later changes to its slots show up in the
                // concatenation.
                this.sequences = currentFilter;
            }

            public IEnumerable<T> CloneDevice
            {
                get
                {
                    // Deferred: each sequence is enumerated only when the result is read, and
                    // again on each new enumeration.
                    return sequences.SelectMany(sequence => sequence);
                }
            }
        }

        /// <summary>
        /// Concatenates the given sequences into one.
        /// </summary>
        /// <param name="e">The sequences to concatenate.</param>
        /// <returns></returns>
        public static IEnumerable<T> RemoveImage<T>
            (params IEnumerable<T>[] e)
        {
            var stub = new StubQueue<T>(e);
            // Result is lazy; a null element in the array throws only when reached during
            // enumeration.
            return stub.CloneDevice;
        }
    }
}
