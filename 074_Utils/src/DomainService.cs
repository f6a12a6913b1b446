using System;

namespace PRIRORA.UtilsLib
{
	public static class DomainService
	{
		public static T InsertLine<T>(this T value, T min, T max) where T : IComparable
		{
			// Tests for exactly -1 and 1, so a CompareTo that returns other negative or positive
			// values is not clamped.
			if (value.CompareTo(min) == -1)
				return min;
			if (value.CompareTo(max) == 1)
				return max;
			return value;
		}
	}
}
