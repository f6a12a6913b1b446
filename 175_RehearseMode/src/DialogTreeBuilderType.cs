/*
 * Holds an immutable pair of values, read through s and i, with value semantics. Two instances are
 * equal when both fields match under the default equality comparer of their types, the hash code
 * combines both field hashes, and ToString prints them as "{ s = …, i = … }".
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;
using Options;

namespace RehearseMode
{
	internal sealed class DialogTreeBuilderType<T0, T1>
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 parentName;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 lastSyncObject;

		[System.Diagnostics.DebuggerHidden]
		public DialogTreeBuilderType(T0 parentName, T1 lastSyncObject)
		{
			this.parentName = parentName;
			this.lastSyncObject = lastSyncObject;
		}

		public T0 s { get { return this.parentName; } }

		public T1 i { get { return this.lastSyncObject; } }

		[System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			var builder = new System.Text.StringBuilder();
               builder.Append("{ s = ");
               builder.Append((object) this.parentName);
               builder.Append(", i = ");
               builder.Append((object) this.lastSyncObject);
               builder.Append(" }");
               return builder.ToString();
		}

		[System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			// The as cast yields null both for null and for any object that is not this same
			// closed generic type, so such values are never equal.
			var tuple = value as DialogTreeBuilderType<T0, T1>;
			if (tuple == null)
				return false;
			else
				return EqualityComparer<T0>.Default.Equals(this.parentName, tuple.parentName) && EqualityComparer<T1>.Default.Equals(this.lastSyncObject, tuple.lastSyncObject);
		}

		[System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// Each field's hash is added after the running value is multiplied by the constant, so
			// field order matters: a pair (a, b) and its swap (b, a) usually hash differently.
			// Null fields contribute 0.
			int hashCode = -694074217;
			hashCode = -1521134295 * hashCode + EqualityComparer<T0>.Default.GetHashCode(this.parentName);
			hashCode = -1521134295 * hashCode + EqualityComparer<T1>.Default.GetHashCode(this.lastSyncObject);
               return hashCode;
		}
	}
}
