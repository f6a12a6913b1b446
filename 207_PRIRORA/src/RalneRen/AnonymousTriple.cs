/*
 * Immutable three-value holder with value equality across all three components, built in the same
 * shape as the two-value pair. Equality and hashing both go through each component type's default
 * comparer, so two triples with matching components compare equal and give the same hash code.
 * This lets a triple act as a composite key in hashed collections. The properties only expose the
 * stored fields, and nothing changes them after construction.
 */
namespace PRIRORA.RalneRen
{
	internal sealed class AnonymousTriple<T0, T1, T2>
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 first;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 second;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T2 third;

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

		public T2 Third
		{
			[System.Diagnostics.DebuggerHidden]
			get
			{
				return this.third;
			}
		}

		[System.Diagnostics.DebuggerHidden]
		public AnonymousTriple(T0 first, T1 second, T2 third)
		{
			this.first = first;
			this.second = second;
			this.third = third;
		}

		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			// A null argument, an unrelated object or a triple with other type arguments all cast
			// to null here and so compare unequal rather than throwing.
			AnonymousTriple<T0, T1, T2> other = value as AnonymousTriple<T0, T1, T2>;
			return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.first, other.first) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.second, other.second) && System.Collections.Generic.EqualityComparer<T2>.Default.Equals(this.third, other.third);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// Uses its own fixed seed, then for First, Second and Third in turn multiplies by the
			// same constant and adds that component's hash, so component order affects the result.
			return ((unchecked(1420519613 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.second)) * -1521134295 + System.Collections.Generic.EqualityComparer<T2>.Default.GetHashCode(this.third);
		}

		[System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			// For components 1, "a" and true this gives "{ First = 1, Second = a, Third = True }";
			// the doubled braces become literal braces.
			return string.Format((System.IFormatProvider)null, "{{ First = {0}, Second = {1}, Third = {2} }}", this.first, this.second, this.third);
		}
	}
}
