using System;
using System.Collections.Generic;

namespace DualDomainRouting
{
    /// <summary>
    /// An immutable pair of a TDM device handle and a Danté device handle.
    /// </summary>
    /// <typeparam name="T0">The TDM endpoint device handle reference type.</typeparam>
    /// <typeparam name="T1">The Danté destination device handle reference type.</typeparam>
    internal sealed class OutlineManagerConditionSet<T0, T1>
    {
        /// <summary>
        /// The TDM device handle.
        /// </summary>
        private readonly T0 tdmHandle;

        /// <summary>
        /// The Danté device handle.
        /// </summary>
        private readonly T1 danteHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutlineManagerConditionSet{T0, T1}"/> class.
        /// </summary>
        /// <param name="tdm">
        /// The TDM device handle.
        /// </param>
        /// <param name="dante">
        /// The Danté device handle.
        /// </param>
        public OutlineManagerConditionSet(T0 tdm, T1 dante)
        {
            this.tdmHandle = tdm;
            this.danteHandle = dante;
        }

        /// <summary>
        /// Gets the TDM device handle.
        /// </summary>
        public T0 tdm
        {
            get
            {
                return this.tdmHandle;
            }
        }

        /// <summary>
        /// Gets the Danté device handle.
        /// </summary>
        public T1 dante
        {
            get
            {
                return this.danteHandle;
            }
        }

        /// <summary>
        /// Determines whether the specified object holds the same handles as the callee.
        /// </summary>
        /// <param name="value">
        /// The object to compare with.
        /// </param>
        /// <returns>
        /// Whether both handles are equal.
        /// </returns>
        public override bool Equals(object value)
        {
            // `as` yields null for null or for any other type, including other generic
            // instantiations, so those compare unequal.
            var other = value as OutlineManagerConditionSet<T0, T1>;

            // Default comparers treat two null handles as equal and never throw on null, so pairs
            // with null handles still compare.
            return other != null
                && EqualityComparer<T0>.Default.Equals(this.tdmHandle, other.tdmHandle)
                && EqualityComparer<T1>.Default.Equals(this.danteHandle, other.danteHandle);
        }

        /// <summary>
        /// Gets the hash code of the callee.
        /// </summary>
        /// <returns>
        /// The combined hash code of both handles.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Seed and multiplier are fixed so equal pairs always hash alike; the product
                // wraps inside unchecked rather than throwing.
                var hash = -321324683 * -1521134295;
                // Each step multiplies before adding the next handle, so swapping the two handle
                // values normally changes the hash.
                hash = (hash + EqualityComparer<T0>.Default.GetHashCode(this.tdmHandle)) * -1521134295;
                // A null handle contributes 0 through the default comparer.
                return hash + EqualityComparer<T1>.Default.GetHashCode(this.danteHandle);
            }
        }

        /// <summary>
        /// Gets the textual representation of the callee.
        /// </summary>
        /// <returns>
        /// The textual representation of both handles.
        /// </returns>
        public override string ToString()
        {
            // A null format provider means the current culture formats the arguments; a null
            // handle prints as empty text, e.g. "{ tdm = , dante = x }".
            return string.Format(
                (IFormatProvider)null,
                "{{ tdm = {0}, dante = {1} }}",
                this.tdmHandle?.ToString(),
                this.danteHandle?.ToString());
        }
    }
}
