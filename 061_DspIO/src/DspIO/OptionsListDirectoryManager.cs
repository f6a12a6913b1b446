#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace DspIO
{
    /// <summary>
    /// Immutable pair of a dest and its routes, compared by value.
    /// </summary>
    /// <typeparam name="T0">Type: dest</typeparam>
    /// <typeparam name="T1">Type: routes</typeparam>
    internal sealed class OptionsListDirectoryManager<T0, T1>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsListDirectoryManager{T0, T1}" /> class.
        /// </summary>
        /// <param name="destValue">The dest.</param>
        /// <param name="routesValue">The routes of the dest.</param>
        public OptionsListDirectoryManager(T0 destValue, T1 routesValue)
        {
            dest = destValue;
            routes = routesValue;
        }

        /// <summary>
        /// Provides reference to encapsulated dest.
        /// </summary>
        /// <value>
        /// Dest.
        /// </value>
        public T0 dest { get; }

        /// <summary>
        /// Provides the routes of the encapsulated dest.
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
            // The "as" cast yields null for any other type, so a pair never equals an object of
            // another type or other type arguments.
            OptionsListDirectoryManager<T0, T1> other = value as OptionsListDirectoryManager<T0, T1>;

            // Both members use the default comparer, so null members compare equal and custom
            // equality on the dest or routes type is honoured.
            return (other != null)
                    && EqualityComparer<T0>.Default.Equals(dest, other.dest)
                    && EqualityComparer<T1>.Default.Equals(routes, other.routes);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Only the seed differs from the source pair, so the two pair types hash differently
            // for the same members; the arithmetic wraps rather than throwing.
            return (unchecked(-388687090 * -1521134295) 
                    + EqualityComparer<T0>.Default.GetHashCode(dest)) * -1521134295 
                    + EqualityComparer<T1>.Default.GetHashCode(routes);
        }

        /// <summary>
        /// Returns a text representation of this instance.
        /// </summary>
        public override string ToString()
        {
            // Doubled braces print literal braces, giving "{ dest = A, routes = B }" in the
            // current culture.
            return String.Format(null, "{{ dest = {0}, routes = {1} }}", dest, routes);
        }
    }
}
