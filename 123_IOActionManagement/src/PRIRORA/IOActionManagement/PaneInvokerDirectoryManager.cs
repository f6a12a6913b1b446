using System;
using System.Collections.Generic;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// Pair of an action host identifier and a group index.
    /// </summary>
    /// <typeparam name="T0">actionHost identifier type</typeparam>
    /// <typeparam name="T1">group index type</typeparam>
    internal sealed class PaneInvokerDirectoryManager<T0, T1>
	{
		/// <summary>
		/// actionHost identifier.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		readonly T0 actionHostId;

		/// <summary>
		/// index <see cref="System.Int32"/>.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		readonly T1 groupIndex;

		/// <summary>
		/// Initializes a new instance of the <see cref="PaneInvokerDirectoryManager{T0, T1}"/> class.
		/// </summary>
		/// <param name="actionHostId">actionHost identifier.</param>
		/// <param name="groupIndex">index <see cref="System.Int32"/>.</param>
		[System.Diagnostics.DebuggerHidden]
		public PaneInvokerDirectoryManager(T0 actionHostId, T1 groupIndex)
		{
			this.actionHostId = actionHostId;
			this.groupIndex = groupIndex;
		}

		/// <summary>
		/// actionHost identifier.
		/// </summary>
		/// <value>
		/// The actionHost identifier.
		/// </value>
		public T0 actionHost
		{
			get { return actionHostId; }
		}

		/// <summary>
		/// index <see cref="System.Int32"/>.
		/// </summary>
		/// <value>
		/// The index.
		/// </value>
		public T1 index
		{
			get { return groupIndex; }
		}

		/// <summary>
		/// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
		/// </summary>
		/// <param name="value">The <see cref="System.Object" /> to compare with this instance.</param>
		/// <returns>
		///     <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			PaneInvokerDirectoryManager<T0, T1> other = value as PaneInvokerDirectoryManager<T0, T1>;
			// Both parts compare by value with the default comparers, so two instances with the
			// same pair are equal and null is never equal.
			return other != null && EqualityComparer<T0>.Default.Equals(actionHostId, other.actionHostId) && EqualityComparer<T1>.Default.Equals(groupIndex, other.groupIndex);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// Combines the two hashes with a fixed seed and multiplier so equal pairs always hash
			// alike; the multiplications can overflow and wrap. The order matters: swapping the
			// values usually changes the hash.
			return (unchecked(-146302206 * -1521134295) + EqualityComparer<T0>.Default.GetHashCode(actionHostId)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(groupIndex);
		}

		/// <summary>
		/// Returns a string that represents this instance.
		/// </summary>
		/// <returns>
		/// A string that represents this instance.
		/// </returns>
		[System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			// A null provider means the current culture formats both values. Doubled braces give
			// literal braces, e.g. "{ actionHost = 3, index = 1 }".
			return string.Format(null, "{{ actionHost = {0}, index = {1} }}", new object[]
			{
				actionHostId, 
				groupIndex
			});
		}
	}
}
