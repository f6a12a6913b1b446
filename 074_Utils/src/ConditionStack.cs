/*
 * Compares two doubles by how many representable values lie between them, five by default. Each
 * double's bits are read as a long through an explicit-layout union, then remapped so the longs
 * sort like the doubles, and the gap between them is checked against the limit.
 */
using System;
using System.Runtime.InteropServices;

namespace PRIRORA.UtilsLib
{
	public static class ConditionStack
	{
		public static bool ClearLine(this double left, double right, long maxUlps = 5L)
		{
			return ConditionStack.AreAlmostEqual(left, right, maxUlps);
		}

		private static bool AreAlmostEqual(double left, double right, long maxUlps)
		{
			long num = ConditionStack.ToOrderedBits(left);
			long num2 = ConditionStack.ToOrderedBits(right);
			// A negative maxUlps always gives false; the gap is cast to ulong, so a difference
			// that wraps a long still compares correctly.
			return maxUlps >= 0L && unchecked((ulong)(num > num2 ? num - num2 : num2 - num)) <= (ulong)maxUlps;
		}

		private static long ToOrderedBits(double value)
		{
			long num = ConditionStack.ToBits(value);
			if (num < 0L)
			{
				// Negative doubles read as negative longs that rise as the value falls; this flips
				// them, so -0.0, whose bits are long.MinValue, maps to 0 and equals +0.0.
				return long.MinValue - num;
			}
			return num;
		}

		private static long ToBits(double value)
		{
			ConditionStack.DoubleLongUnion union = default(ConditionStack.DoubleLongUnion);
			union.doubleValue = value;
			return union.longValue;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct DoubleLongUnion
		{
			[FieldOffset(0)]
			public readonly long longValue;

			[FieldOffset(0)]
			public double doubleValue;
		}
	}
}
