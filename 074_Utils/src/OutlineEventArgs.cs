/*
 * Converts between Stopwatch ticks and milliseconds using Stopwatch.Frequency.
 */
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
	public static class OutlineEventArgs
	{
		public static float ReplaceCondition(long ticks)
		{
			return (float) (ticks * 1000) / Stopwatch.Frequency;
		}

		public static long ChangeCondition(int milliseconds)
		{
			// Multiplying by the long frequency widens the int, so the product cannot overflow
			// int.
			return milliseconds * Stopwatch.Frequency / 1000;
		}
	}
}
