using System;

namespace PRIRORA.UtilsLib
{
	public static class DomainService
	{
		public static T InsertLine<T>(this T value, T min, T max) where T : IComparable
		{
			// Tests the sign of CompareTo, so any negative or positive
			// value is clamped.
			if (value.CompareTo(min) < 0)
				return min;
			if (value.CompareTo(max) > 0)
				return max;
			return value;
		}
	}
}
