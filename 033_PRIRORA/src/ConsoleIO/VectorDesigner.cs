using System;
using System.Collections.Generic;

namespace ConsoleIO
{
	/// <summary>
	/// Wraps a DestString value and a ParameterControlProvider value of arbitrary types as one
	/// immutable unit that compares, hashes and prints by both values, so instances can serve as
	/// dictionary keys or set members.
	/// </summary>
	internal sealed class VectorDesigner<T0, T1>
	{
		/// <summary>
		/// The first argument becomes DestString and the second ParameterControlProvider; there is
		/// no null check.
		/// </summary>
		public VectorDesigner(T0 parentName, T1 lastSyncObject)
		{
			this.DestString = parentName;
			this.ParameterControlProvider = lastSyncObject;
		}

		public T0 DestString { get; private set; }
		public T1 ParameterControlProvider { get; private set; }

		public override String ToString() { return "{ DestString = " + this.DestString + ", ParameterControlProvider = " + this.ParameterControlProvider + " }"; }

		/// <summary>
		/// Matches only a VectorDesigner with identical type arguments, comparing each field with
		/// its default comparer.
		/// </summary>
		public override Boolean Equals(Object value)
		{
			var casted = value as VectorDesigner<T0, T1>;
			return casted != null &&
			       EqualityComparer<T0>.Default.Equals(this.DestString, casted.DestString) &&
			       EqualityComparer<T1>.Default.Equals(this.ParameterControlProvider, casted.ParameterControlProvider);
		}

		/// <summary>
		/// Multiply-and-add from a fixed seed, unchecked so overflow wraps; field order affects the
		/// result.
		/// </summary>
		public override Int32 GetHashCode()
		{
			var temp = 2112565545;
			unchecked
			{
				temp = -1521134295 * temp + EqualityComparer<T0>.Default.GetHashCode(this.DestString);
				temp = -1521134295 * temp + EqualityComparer<T1>.Default.GetHashCode(this.ParameterControlProvider);
			}
			return temp;
		}
	}
}
