/*
 * Immutable two-value holder with value equality: two pairs are equal when both components match
 * under each type's default equality comparer, and equal pairs always hash alike, so a pair can
 * serve as a dictionary key or set element.
 */
namespace PRIRORA.RalneRen
{
	internal sealed class AnonymousPair<T0, T1>
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 first;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 second;

		public T0 First
		{
			[System.Diagnostics.DebuggerHidden]
			get
			{
				return this.first;
			}
		}

		public T1 Second
		{
			[System.Diagnostics.DebuggerHidden]
			get
			{
				return this.second;
			}
		}

		[System.Diagnostics.DebuggerHidden]
		public AnonymousPair(T0 first, T1 second)
		{
			this.first = first;
			this.second = second;
		}

		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			// The as-cast yields null for a null argument or any other type, including a pair with
			// different type arguments, so those compare unequal instead of throwing.
			AnonymousPair<T0, T1> other = value as AnonymousPair<T0, T1>;
			return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// Starts from a fixed seed, then for each component multiplies the running value by
			// the same constant and adds that component's hash, so swapping First and Second
			// usually changes the result.
			return (unchecked(-305380676 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second);
		}

		[System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			// Doubled braces print as literal braces, so values 1 and "x" render as "{ First = 1,
			// Second = x }".
			return string.Format((System.IFormatProvider)null, "{{ First = {0}, Second = {1} }}", this.first, this.second);
		}
	}
}
