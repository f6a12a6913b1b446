namespace PRIRORA.UtilsLib
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Generic operations for IEnumerables
    /// </summary>
    public static partial class EnumerableExtensions
    {
        /// <summary>
        /// Combines the specified collections into one.
        /// </summary>
        /// <typeparam name="T">
        /// IEnumerable inner type
        /// </typeparam>
        /// <param name="collections">
        /// The parameter arrays.
        /// </param>
        /// <returns>
        /// New IEnumerable
        /// </returns>
        public static IEnumerable<T> Concatenate<T>(params IEnumerable<T>[] collections)
        {
            // Evaluation is deferred: the collections are read only when the result is enumerated,
            // so later changes to them are seen and a null collection fails at that point.
            return new EnumerableConcatenator<T>(collections).Combined;
        }

        /// <summary>
        ///   This class is used to combine IEnumerable objects into one IEnumerable.
        /// </summary>
        /// <typeparam name="T">
        /// IEnumerable inner type
        /// </typeparam>
        private class EnumerableConcatenator<T>
        {
            /// <summary>
            /// List to store
            /// </summary>
            private readonly IEnumerable<T>[] collections;

            /// <summary>
            /// Initializes a new instance of the EnumerableConcatenator class.
            /// </summary>
            /// <param name="collections">
            /// Collections we want to combine.
            /// </param>
            public EnumerableConcatenator(params IEnumerable<T>[] collections)
            {
                this.collections = collections;
            }

            /// <summary>
            /// Gets the combined IEnumerable
            /// </summary>
            public IEnumerable<T> Combined
            {
                get
                {
                    // SelectMany yields the collections in argument order, each in its own order.
                    return collections.SelectMany(collection => collection);
                }
            }
        }

        /// <summary>
        /// True for a null sequence and for one without items.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
