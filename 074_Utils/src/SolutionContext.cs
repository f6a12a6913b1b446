using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
	public static class SolutionContext
	{
		/// <summary>
		///  2147483648      100-nanoseconds
		/// 10000000            1 second
		///    50000           50 milliseconds
		/// </summary>
		/// <param name="ticks"></param>
		/// <returns></returns>
		public static float UnregisterMemory(long ticks)
		{
			// Converts ticks to milliseconds. For example, with a Frequency of 10,000,000, 500,000
			// ticks gives 50 ms. The multiply is done in double, so a very large tick count does not
			// overflow.
			return (float)(( ticks * 1000.0 ) / Stopwatch.Frequency);
		}

		/// <param name="ms">millisecond period</param>
		/// <returns>number of ticks at the given resolution in the argument</returns>
		public static long RemoveToolbox(int ms)
		{
			// ms is widened to long before the multiply, so there is no int overflow. For example,
			// 50 ms at a Frequency of 10,000,000 gives 500,000 ticks.
			return ms * Stopwatch.Frequency / 1000;
		}
	}
}
