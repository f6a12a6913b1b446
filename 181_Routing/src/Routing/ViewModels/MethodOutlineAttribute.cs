/*
 * An immutable pair of a result and an index that compares, hashes and prints by both values,
 * using each type's default equality comparer so instances work as dictionary keys or set members.
 */
using System.Collections.Generic;

namespace Routing.ViewModels
{
	internal sealed class MethodOutlineAttribute<T0,T1>
	{
		public MethodOutlineAttribute(T0 result, T1 index)
		{
			this.result = result;
			this.index = index;
		}

		public T0 result { get; }
		public T1 index { get; }

		#region Object

		public override bool Equals(object obj)
		{
			return obj is MethodOutlineAttribute<T0, T1> other &&
				   EqualityComparer<T0>.Default.Equals(result, other.result) &&
				   EqualityComparer<T1>.Default.Equals(index, other.index);
		}

		public override int GetHashCode()
		{
			int hashCode = -1666704139;
			// Multiplying the running hash before each addition makes member order matter, so
			// swapped values usually hash differently.
			hashCode = hashCode * -1521134295 + EqualityComparer<T0>.Default.GetHashCode(result);
			hashCode = hashCode * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(index);
			return hashCode;
		}

		public override string ToString()
		{
			return $"{{ result = {result?.ToString()}, index = {index?.ToString()} }}";
		}

		#endregion //Object
	}
}
