/*
 * Concatenates any number of sequences lazily through SelectMany over the stored array; elements
 * are read only when the result is enumerated, and a null sequence inside the array throws at that
 * point.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class NodeSite
    {
        public static IEnumerable<T1> RebuildDeployment<T1>(params IEnumerable<T1>[] sequences)
        {
            return new Concatenation<T1>(sequences).Items;
        }

        private class Concatenation<T1>
        {
            private readonly IEnumerable<T1>[] _sequences;

            public Concatenation(params IEnumerable<T1>[] sequences)
            {
                _sequences = sequences;
            }

            public IEnumerable<T1> Items
            {
                get
                {
                    return _sequences.SelectMany(x => x);
                }
            }
        }
    }
}
