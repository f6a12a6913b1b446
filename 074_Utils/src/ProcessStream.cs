/*
 * Concatenates any number of sequences lazily by flattening them through SelectMany with an
 * identity selector.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// sequence helpers.
    /// </summary>
    public static class ProcessStream
    {
        /// <summary>
        /// concatenates the given sequences.
        /// </summary>
        public static IEnumerable<T> DisposeMenu<T>(params IEnumerable<T>[] sequences)
        {
            return new Concatenation<T>(sequences).Items;
        }
        private class Concatenation<T>
        {
            private readonly IEnumerable<T>[] sequences;
            /// <summary>
            /// An array passed directly is stored, not copied, so later changes to its slots affect
            /// enumeration.
            /// </summary>
            public Concatenation(params IEnumerable<T>[] sequences){ this.sequences = sequences; }
            /// <summary>
            /// Each enumeration walks the sequences again, in order.
            /// </summary>
            public IEnumerable<T> Items{get{ return sequences.SelectMany(Identity); }}
            private static IEnumerable<T> Identity(IEnumerable<T> sequence){return sequence;}
        }
    }
}
