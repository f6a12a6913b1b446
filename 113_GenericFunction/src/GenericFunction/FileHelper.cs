/*
 * Holds an immutable pair of values of two types, with value-based equality, matching hashing and
 * a readable string form built from both fields.
 */
namespace PRIRORA.GenericFunctionLib
{
	using System;
	using System.Runtime.CompilerServices;
	using PRIRORA.Assigner;
	using PRIRORA.GenericFunctionLib;

	internal sealed class FileHelper<T0, T1>
	{
		private readonly T0 leftValue;
		private readonly T1 rightValue;
	
		public T0 left => this.leftValue;
		public T1 right => this.rightValue;
	
		public FileHelper(T0 parentName, T1 lastSyncObject)
		{
			this.leftValue = parentName;
			this.rightValue = lastSyncObject;
		}
	
		public override string ToString()
		{
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
			stringBuilder.Append("{ left = ");
			// A null field appends nothing, giving for example "{ left = , right = 5 }".
			stringBuilder.Append(this.leftValue);
			stringBuilder.Append(", right = ");
			stringBuilder.Append(this.rightValue);
			stringBuilder.Append(" }");
			return stringBuilder.ToString();
		}
	
		public override bool Equals(object value)
		{
			// Yields null for non-pairs and for pairs with other type arguments, so those compare
			// unequal.
			FileHelper<T0, T1> other = value as FileHelper<T0, T1>;
			// The default comparers accept null fields and use each type's own Equals.
			return other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(this.leftValue, other.leftValue) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(this.rightValue, other.rightValue);
		}
	
		public override int GetHashCode()
		{
			int num = -1876593290;
			// Each step multiplies the running hash and adds one field's hash; overflow wraps
			// unless the code is compiled as checked.
			num = -1521134295 * num + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(this.leftValue);
			return -1521134295 * num + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(this.rightValue);
		}
	}
}
