/*
 * Immutable generic pair of an action host and an index with value equality, so two instances
 * holding equal members can serve as the same dictionary key; the backing fields are hidden from
 * the debugger view.
 */
using System.Collections.Generic;
using System.Diagnostics;
namespace IOActionManagement
{
	internal sealed class GroupStackConditionInfo<TActionHost, TIndex>
	{


		public TActionHost actionHost
		{
			get {
				return storedActionHost;
			}
		}

		public TIndex index
		{
			get {
				return storedIndex;
			}
		}




		[DebuggerHidden]
		public GroupStackConditionInfo(TActionHost actionHost, TIndex index)
		{
			this.storedActionHost = actionHost;
			this.storedIndex = index;
		}


		[DebuggerHidden]
		public override bool Equals(object value)
		{
			GroupStackConditionInfo<TActionHost, TIndex> other = value as GroupStackConditionInfo<TActionHost, TIndex>;
			// Equal only to another instance of the same generic type whose two members match
			// under their default equality comparers.
			return other != null && EqualityComparer<TActionHost>.Default.Equals(storedActionHost, other.storedActionHost) && EqualityComparer<TIndex>.Default.Equals(storedIndex, other.storedIndex);
		}


		[DebuggerHidden]
		public override int GetHashCode()
		{
			// Combines the two member hashes by multiply-and-add with fixed constants, so equal
			// pairs always get equal hashes.
			return (unchecked(17003930 * -1521134295) + EqualityComparer<TActionHost>.Default.GetHashCode(storedActionHost)) * -1521134295 + EqualityComparer<TIndex>.Default.GetHashCode(storedIndex);
		}


		[DebuggerHidden]
		public override string ToString()
		{
			// Doubled braces print literally and null members print as empty, e.g. { actionHost =
			// H, index = 3 }.
			return string.Format(null, "{{ actionHost = {0}, index = {1} }}", new object[]{ storedActionHost?.ToString(), storedIndex?.ToString()});
		}


		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TActionHost storedActionHost;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly TIndex storedIndex;
	}
}
