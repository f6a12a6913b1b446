/*
 * Abstract stopwatch over a raw counter, where subclasses supply ReadCount and set the
 * counts-per-second Frequency when the base constructor calls InitialiseFrequency. Start records
 * the starting count and Stop freezes Duration. Reading Duration while the timer is running
 * recomputes it from the live count.
 */
using PRIRORA.Utils.NativeInterop.Win32;


namespace PRIRORA.TalbeVik.Platform
{
	public abstract class WinTimer
	{
		protected WinTimer()
		{
			Initialise();
		}

		private void UpdateDuration()
		{
			// Elapsed seconds: e.g. 1500 counts at frequency 1000 gives 1.5.
			duration = (double)(ReadCount() - startCount) / Frequency;
		}

		public void Initialise()
		{
			InitialiseFrequency();
		}

		public void Start()
		{
			duration = 0;
			startCount = ReadCount();
			running = true;
		}

		public void Stop()
		{
			UpdateDuration();
			running = false;
		}

		protected abstract long ReadCount();

		protected abstract void InitialiseFrequency();

		public long Frequency
		{
			get { return frequency; }
			set { frequency = value; }
		}

		public double Duration
		{
			get
			{
				if (running)
				{
					UpdateDuration();
				}

				return duration;
			}
		}

		private double duration;

		private long frequency;

		private long startCount;

		private bool running = false;
	}
}
