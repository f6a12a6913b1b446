namespace PRIRORA.DanteDotNet.Diagnostics
{
	using System;

	/// <summary>
	/// Immutable pair with value equality: two instances are equal only when both the device and
	/// configs values are equal under their types' default comparers.
	/// </summary>
	internal sealed class MenuItemConverter<T0, T1>
	{
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T0 outputCollection;
		[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly T1 childWrapper;

		[global::System.Diagnostics.DebuggerHidden]
		public MenuItemConverter(T0 outputCollection, T1 childWrapper)
		{
			this.outputCollection = outputCollection;
			this.childWrapper = childWrapper;
		}

		public T0 device
		{
			get
			{
				return outputCollection;
			}
		}

		public T1 configs
		{
			get
			{
				return childWrapper;
			}
		}

		[global::System.Diagnostics.DebuggerHidden]
		public override bool Equals(object value)
		{
			MenuItemConverter<T0, T1> obj = value as MenuItemConverter<T0, T1>;
			// A null argument, or one of another generic instantiation, compares unequal, because
			// the as-cast yields null.
			return obj != null && global::System.Collections.Generic.EqualityComparer<T0>.Default.Equals(outputCollection, obj.outputCollection) && global::System.Collections.Generic.EqualityComparer<T1>.Default.Equals(childWrapper, obj.childWrapper);
		}

		[global::System.Diagnostics.DebuggerHidden]
		public override int GetHashCode()
		{
			// The constant seed and multiplier mix both fields, so swapping the two values usually
			// changes the hash; null fields hash through the default comparer.
			return (unchecked(-2132329431 * -1521134295) + global::System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(outputCollection)) * -1521134295 + global::System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(childWrapper);
		}

		[global::System.Diagnostics.DebuggerHidden]
		public override string ToString()
		{
			return string.Format(null, "{{ device = {0}, configs = {1} }}", (outputCollection != null) ? outputCollection.ToString() : null, (childWrapper != null) ? childWrapper.ToString() : null);
		}
	}
}
