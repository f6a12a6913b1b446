/*
 * Immutable generic pair with value semantics, much like an anonymous type: the constructor stores
 * two read-only values, exposed as vm and n, and Equals, GetHashCode and ToString all work from
 * those two values.
 */
namespace UIFramework.Assigner
{
	internal sealed class PageTypeConditionInfo<T0, T1>
	{
		public PageTypeConditionInfo(T0 activeManager, T1 wrapperSet)
		{
			this.activeManager = activeManager;
			this.wrapperSet = wrapperSet;
		}

		public T0 vm => activeManager;
		public T1 n => wrapperSet;

		public override bool Equals(object value)
		{
			// The as cast yields null for null or any other type, including this pair with
			// different type arguments, so Equals then returns false.
			PageTypeConditionInfo<T0, T1> o = value as PageTypeConditionInfo<T0, T1>;
			return o != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(activeManager, o.activeManager) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(wrapperSet, o.wrapperSet);
		}

		public override int GetHashCode()
		{
			// Mixes a fixed seed with each value's default hash, multiplying by -1521134295 at
			// each step.
			return (unchecked(1397949351 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(activeManager)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(wrapperSet);
		}

		public override string ToString()
		{
			// A null value prints as empty text, e.g. { vm = , n = 3 }.
			return string.Format(null, "{{ vm = {0}, n = {1} }}", activeManager?.ToString(), wrapperSet?.ToString());
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 activeManager;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 wrapperSet;
	}
}
