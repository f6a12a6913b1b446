namespace PRIRORA.NetworkTypes
{
	/// <summary>
	/// This is used at a QNet peers edge to convert a new instance of ValueEventArgs into a shared common instance if possible.
	/// This reduces memory garbage collection, hence improving performance. It doesn't affect how the peers see each other.
	/// </summary>
	public static class SharedCommonValues
	{
		/// <summary>
		/// Falls back to the given instance, so the result is never null unless the input was null.
		/// </summary>
		public static ValueEventArgs ShareCommonValue(this ValueEventArgs valueArgs) => TryGetSharedCommonValue(valueArgs) ?? valueArgs;

		private static ValueEventArgs TryGetSharedCommonValue(ValueEventArgs valueArgs)
		{
			if (valueArgs == null)
				return null;

			var valueType = valueArgs.GetType();

			// The exact type is checked so that subtypes keep their own instance and extra data
			// instead of being swapped for a base shared value.
			if (valueType == typeof(BoolValueEventArgs))
			{
				var boolValueArgs = valueArgs as BoolValueEventArgs;
				if (boolValueArgs == null)
					return null;
				return BoolValueEventArgs.GetBoolValueEventArgs(boolValueArgs.BoolValue);
			}

			if (valueType == typeof(RealValueEventArgs))
			{
				var realValueArgs = valueArgs as RealValueEventArgs;
				if (realValueArgs == null)
					return null;
				// Gives null for uncommon numbers, so ShareCommonValue keeps the original object.
				return RealValueEventArgs.GetCommonRealValueEventArgs(realValueArgs.RealValue);
			}

			var enumValueArgs = valueArgs as EnumValueEventArgs;
			return enumValueArgs != null ? enumValueArgs.GetSharedValueEventArgs() : null;
		}
	}
}
