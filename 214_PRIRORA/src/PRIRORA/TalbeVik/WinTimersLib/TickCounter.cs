using System.Runtime.InteropServices;

namespace PRIRORA.TalbeVik.WinTimersLib
{
	public class TickCounter : WinTimer
	{
		#region Construction

		[DllImport("KERNEL32")]
		extern private static uint GetTickCount();

		/// <summary>
		/// Exposes access to the timing functions of the Tick counter. (millisec)
		/// </summary>
		public TickCounter()
		{
		}

		/// <summary>
		/// Gets the count of milliseconds
		/// </summary>
		/// <returns>Count</returns>
		protected override long ReadCount()
		{
			// GetTickCount is a 32-bit millisecond counter that wraps about every 49.7 days. A
			// Start/Stop pair that spans the wrap gives a negative duration.
			return (long) GetTickCount();
		}

		/// <summary>
		/// Frequency is always 1000 milliseconds
		/// </summary>
		protected override void InitialiseFrequency()
		{
			Frequency = 1000;
		}

		#endregion
	}
}
