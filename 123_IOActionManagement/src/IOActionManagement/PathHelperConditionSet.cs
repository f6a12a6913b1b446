using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace IOActionManagement
{
    /// <summary>
    /// An object containing an action host and the index at which it was registered.
    /// </summary>
    internal sealed class PathHelperConditionSet<T0, T1>
    {
        #region Fields

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T0 m_actionHost;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private readonly T1 m_index;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new <see cref="PathHelperConditionSet{T0, T1}" /> from the specified action host and index.
        /// </summary>
        /// <param name="actionHost">The action host associated with this configuration.</param>
        /// <param name="index">The index at which the host was attached.</param>
        [System.Diagnostics.DebuggerHidden]
        public PathHelperConditionSet(T0 actionHost, T1 index)
            : base()
        {
            // Both fields are readonly, so the pair cannot change after construction and its hash
            // stays stable while it sits in a hash set.
            m_actionHost = actionHost;
            m_index = index;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the action host associated with this configuration.
        /// </summary>
        public T0 actionHost
        {
            get { return this.m_actionHost; }
        }

        /// <summary>
        /// Gets the index at which the host was attached.
        /// </summary>
        public T1 index
        {
            get { return this.m_index; }
        }

        #endregion

        #region Object Overrides
        
        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to the current <see cref="PathHelperConditionSet{T0, T1}" />.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// True if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2231:OverloadOperatorEqualsOnOverridingValueTypeEquals")]
        [System.Diagnostics.DebuggerHidden]
        public override bool Equals(object obj)
        {
            var config = obj as PathHelperConditionSet<T0, T1>;

            // Equality is by value: both the host and the index must match under their default
            // comparers. A null or a different type yields false.
            return config != null
                && EqualityComparer<T0>.Default.Equals(this.m_actionHost, config.m_actionHost)
                && EqualityComparer<T1>.Default.Equals(this.m_index, config.m_index);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="Object.GetHashCode" />
        /// side is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="Object" />.
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines both hashes with a fixed seed and multiplier, so two instances that are
            // equal under Equals always give the same hash. The arithmetic may overflow and wrap,
            // since the project does not enable checked arithmetic.
            return ((unchecked(-146302206 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(this.m_actionHost)) * -1521134295)
                + EqualityComparer<T1>.Default.GetHashCode(this.m_index);
        }

        /// <summary>
        /// Returns a <see cref="String" /> that represents the current <see cref="Object" />.
        /// </summary>
        /// <returns>
        /// A <see cref="String" /> that represents the current <see cref="Object" />.
        /// </returns>
        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            // The null-conditional calls let a null host or index show as an empty slot instead of
            // throwing.
            return string.Format((IFormatProvider)null, "{{ actionHost = {0}, index = {1} }}", this.m_actionHost?.ToString(), this.m_index?.ToString());
        }

        #endregion
    }
}
