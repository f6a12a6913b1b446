#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace DspIO
{
    /// <summary>
    /// Immutable pair of a source and its routes, compared by value.
    /// </summary>
    /// <typeparam name="T0">Type: source</typeparam>
    /// <typeparam name="T1">Type: routes</typeparam>
    internal sealed class ImageStackDirectoryManager<T0, T1>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageStackDirectoryManager{T0, T1}" /> class.
        /// </summary>
        /// <param name="sourceValue">The source.</param>
        /// <param name="routesValue">The routes of the source.</param>
        public ImageStackDirectoryManager(T0 sourceValue, T1 routesValue)
        {
            source = sourceValue;
            routes = routesValue;
        }

        /// <summary>
        /// Provides reference to encapsulated source.
        /// </summary>
        /// <value>
        /// Source.
        /// </value>
        public T0 source { get; }

        /// <summary>
        /// Provides the routes of the encapsulated source.
        /// </summary>
        /// <value>
        /// Routes.
        /// </value>
        public T1 routes { get; }

        /// <summary>
        /// Returns a value indicating whether the specified <see cref="T:System.Object"/> is equal 
        /// this instance.
        /// </summary>
        public override bool Equals(object value)
        {
            // The "as" cast yields null for any other type, including a pair with different type
            // arguments, so such values never compare equal.
            ImageStackDirectoryManager<T0, T1> other = value as ImageStackDirectoryManager<T0, T1>;

            // Both members use the default comparer, so null members compare equal to each other
            // and custom equality on the source or routes type is honoured.
            return (other != null)
                    && EqualityComparer<T0>.Default.Equals(source, other.source)
                    && EqualityComparer<T1>.Default.Equals(routes, other.routes);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // The seed is multiplied unchecked so the constant folds without an overflow error;
            // the rest of the expression wraps under the default unchecked context. Equal pairs
            // always give equal hashes, matching Equals.
            return (unchecked(2101855889 * -1521134295) 
                    + EqualityComparer<T0>.Default.GetHashCode(source)) * -1521134295 
                    + EqualityComparer<T1>.Default.GetHashCode(routes);
        }

        /// <summary>
        /// Returns a text representation of this instance.
        /// </summary>
        public override string ToString()
        {
            // Doubled braces print literal braces, so a pair shows as "{ source = A, routes = B
            // }"; the null provider means the current culture formats the values.
            return String.Format(null, "{{ source = {0}, routes = {1} }}", source, routes);
        }
    }
}
