/*
 * Holds two values as a read-only pair, set once by the constructor and read through left and
 * right; Equals, GetHashCode and ToString each combine both values, so pairs can serve as hash
 * keys.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.GenericFunctionLib
{
    internal sealed class DomainLoaderSymbolSite<T0, T1>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T0 leftValue;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly T1 rightValue;

		[DebuggerHidden]
		public DomainLoaderSymbolSite(T0 leftValue, T1 rightValue)
		{
			this.leftValue = leftValue;
			this.rightValue = rightValue;
		}

		public T0 left
		{
			get
			{
				return leftValue;
			}
		}

		public T1 right
		{
			get
			{
				return rightValue;
			}
		}

		[DebuggerHidden]
		public override bool Equals(object value)
		{
			// A null, any other type, or a pair with other type arguments fails the cast and
			// yields false.
			DomainLoaderSymbolSite<T0, T1> other = value as DomainLoaderSymbolSite<T0, T1>;
			return other != null && EqualityComparer<T0>.
				Default.Equals(leftValue, other.leftValue) 
				&& EqualityComparer<T1>.Default.Equals(rightValue, other.rightValue);
		}

		[DebuggerHidden]
		public override int GetHashCode()
		{
			// Mixes the left hash into a fixed seed, then mixes in the right hash, so swapped
			// values usually hash differently.
			return (unchecked(-674265753 * -1521134295 + 
				EqualityComparer<T0>.Default.GetHashCode(leftValue)) 
				* -1521134295 + EqualityComparer<T1>.Default.GetHashCode(rightValue));
		}

		[DebuggerHidden]
		public override string ToString()
		{
			// Doubled braces print as literal braces, so 1 and "a" give { left = 1, right = a }; a
			// null member prints as empty.
			string format = "{{ left = {0}, right = {1} }}";
			object[] values = new object[2];
			T0 first = leftValue;
			values[0] = ((first != null) ? first.ToString() : null);
			T1 second = rightValue;
			values[1] = ((second != null) ? second.ToString() : null);
			return string.Format(null, format, values);
		}
	}
}
