/*
 * Timer counting system ticks in milliseconds, so its frequency is fixed at 1000.
 */
using PRIRORA.Utils.NativeInterop.Win32;


namespace PRIRORA.TalbeVik.Platform
{
	public class TickCounter : WinTimer
	{
		protected override long ReadCount()
		{
			return Kernel32.GetTickCount();
		}

		protected override void InitialiseFrequency()
		{
			Frequency = 1000;
		}
	}
}
