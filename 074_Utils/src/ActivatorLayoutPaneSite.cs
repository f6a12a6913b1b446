using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class ActivatorLayoutPaneSite
    {
        /// <summary>
        /// Combines multiple SelectorLists into one.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="b"> The SelectorLists to combine</param>
        /// <returns>One concatenated SelectorList</returns>
        public static IEnumerable<T> LoadMenuItem<T>(params IEnumerable<T>[] b) => new Concatenation<T>(b).Items;

        private class Concatenation<T>
        {
            private readonly IEnumerable<T>[] _childSelectorLists;

            public Concatenation(params IEnumerable<T>[] lists)
            {
                _childSelectorLists = lists;
            }

            /// <summary>
            /// Deferred: the lists are walked in argument order only when the result is enumerated,
            /// so later changes to them show up.
            /// </summary>
            public IEnumerable<T> Items => _childSelectorLists.SelectMany(Identity);

            private static IEnumerable<T> Identity(IEnumerable<T> list) => list;
        }
    }
}
