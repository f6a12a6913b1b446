/*
 * Holds an immutable pair of values, read through rxChannel and subscription, and compares pairs
 * by value. Equals is true only for another instance of the same closed generic type whose two
 * fields both match under their default comparers. GetHashCode mixes both field hashes, so equal
 * pairs hash alike. ToString prints both fields and leaves a null field blank.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;

	internal sealed class DirectoryInfo<T0, T1>
	{
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 outputCollection;
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 childWrapper;

		[global::System.Diagnostics.DebuggerHidden]
		public DirectoryInfo(T0 outputCollection, T1 childWrapper)
		{
			this.outputCollection = outputCollection;
			this.childWrapper = childWrapper;
		}

		public T0 rxChannel
		{
			get
			{
				return outputCollection;
			}
		}

		public T1 subscription
		{
			get
			{
				return childWrapper;
			}
		}

		[global::System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			DirectoryInfo<T0, T1> obj = value as DirectoryInfo<T0, T1>;
			// The as cast gives null for null, for any other type, and for a DirectoryInfo with
			// different type arguments, so all of these compare unequal.
			return obj != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(outputCollection, obj.outputCollection) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(childWrapper, obj.childWrapper);
		}

		[global::System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// A fixed seed is combined with the first field's hash, then scaled and combined with
			// the second. Because of this, the order of the two values matters to the result.
			return (unchecked(-1538211788 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(outputCollection)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(childWrapper);
		}

		[global::System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			return string.Format(null, "{{ rxChannel = {0}, subscription = {1} }}", (outputCollection != null) ? outputCollection.ToString() : null, (childWrapper != null) ? childWrapper.ToString() : null);
		}
	}
}
