/*
 * Compares doubles by how many representable values lie between them rather than by a fixed
 * absolute difference.
 */
namespace PRIRORA.UtilsLib
{
	using System;
	using System.Runtime.InteropServices;

	public static class DoubleExtensions
	{
		public static bool ApproximatelyEquals(this double left, double right, long maxDeltaBits = 5L)
		{
			return AlmostEqualsCore(left, right, maxDeltaBits);
		}

		private static bool AlmostEqualsCore(double left, double right, long maxDeltaBits)
		{
			var leftOrder = ToOrderedBits(left);
			var rightOrder = ToOrderedBits(right);
			var delta = unchecked((ulong)(leftOrder > rightOrder ? leftOrder - rightOrder : rightOrder - leftOrder));
			// A negative maxDeltaBits makes every comparison false, even between equal values.
			return maxDeltaBits >= 0 && delta <= (ulong)maxDeltaBits;
		}

		private static long ToOrderedBits(double value)
		{
			var bits = ToBits(value);
			if (bits >= 0)
			{
				return bits;
			}

			// Negative bit patterns are mirrored so integer order matches double order, and -0.0
			// (long.MinValue bits) maps to 0, the same as +0.0.
			return long.MinValue - bits;
		}

		private static long ToBits(double value)
		{
			var union = default(DoubleLongUnion);
			union.Double = value;
			return union.Long;
		}

		[StructLayout(LayoutKind.Explicit)]
		private struct DoubleLongUnion
		{
			[FieldOffset(0)]
			public readonly long Long;

			[FieldOffset(0)]
			public double Double;
		}
	}
}
