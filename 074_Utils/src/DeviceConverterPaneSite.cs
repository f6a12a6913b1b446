/*
 * Converts Stopwatch ticks to milliseconds by dividing by Stopwatch.Frequency.
 */
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
	public static class DeviceConverterPaneSite
	{
		public static
 float LoadMenuItem(long ticks)
		{
			return (float)(ticks * 1000.0 / Stopwatch.Frequency);

		}
	}
}
