using System;
using System.Collections.Generic;
using System.Linq;

namespace RouterCard.GenericControl
{
    #region DatabaseFactoryDatabaseEditor
    /// <summary>
    /// Holds two objects of potentially different type.
    /// </summary>
    /// <typeparam name="T0">Type of the first object.</typeparam>
    /// <typeparam name="T1">Type of the second object.</typeparam>
    internal sealed class DatabaseFactoryDatabaseEditor<T0, T1>
    {
        /// <summary>
        /// The first object held.
        /// </summary>
        readonly T0 first;
        /// <summary>
        /// The second object held.
        /// </summary>
        readonly T1 second;
        /// <summary>
        /// Initialise the object with two other objects.
        /// </summary>
        /// <param name="first">The first object.</param>
        /// <param name="second">The second object.</param>
        public DatabaseFactoryDatabaseEditor(T0 first, T1 second)
        { this.first = first; this.second = second; }
        /// <summary>
        /// The first object held.
        /// </summary>
        public T0 device { get { return this.first; } }
        /// <summary>
        /// The second object held.
        /// </summary>
        public T1 functions { get { return this.second; } }

        /// <summary>
        /// Two instances are equal when both of the objects held are equal.
        /// </summary>
        /// <param name="value">The object to compare with.</param>
        public override bool Equals(object value)
        {
            // A different generic instantiation, or any other type, fails the cast and compares
            // unequal.
            var other = value as DatabaseFactoryDatabaseEditor<T0, T1>;
            return other != null && EqualityComparer<T0>.Default.Equals(this.first, other.first) && EqualityComparer<T1>.Default.Equals(this.second, other.second);
        }

        /// <summary>
        /// Hash code combined from both of the objects held.
        /// </summary>
        public override int GetHashCode()
        {
            // The multiply-and-add is allowed to wrap; without unchecked a checked build would
            // throw on overflow.
            unchecked
            {
                // Both members feed the hash, so instances that are Equal always hash alike, as
                // dictionary and set lookups require.
                return (-1490406009 * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.second);
            }
        }

        /// <summary>
        /// Text showing both of the objects held.
        /// </summary>
        public override string ToString()
        {
            // Null members print as empty text rather than throwing; the doubled braces emit
            // literal braces.
            return string.Format((IFormatProvider)null, "{{ device = {0}, functions = {1} }}", this.first?.ToString(), this.second?.ToString());
        }
    }
    #endregion
}
