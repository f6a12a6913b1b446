namespace PRIRORA.TalbeVik.WinTimersLib
{
	/// <summary>
	/// The WinTimer class provides access to high resolution timing values.
	/// Note that the actual resolution of the counting methods is very high,
	/// but the Start and Stop calls are not suitable for using in tight loops.
	/// </summary>
	public abstract class WinTimer
	{
		/// <summary>
		/// Duration is recalculated live while running. Once stopped, it stays fixed until the next
		/// Start.
		/// </summary>
		private bool m_Running;
		private long m_StartCount;
		private double m_Duration;
		private long m_Frequency;

		/// <summary>
		/// Gets the current count value from the QPC
		/// </summary>
		/// <returns>number of counts</returns>
		protected abstract long ReadCount();

		/// <summary>
		/// Gets the Frequency of the QPC
		/// </summary>
		protected abstract void InitialiseFrequency();

		/// <summary>
		/// Initialises the timer frequency
		/// </summary>
		protected WinTimer()
		{
			// This is a virtual call from a base constructor, so the subclass runs
			// InitialiseFrequency before its own constructor body. For PerformanceCounter, m_trace
			// is still null at that point.
			Initialise();
		}

		/// <summary>
		/// Calculates the duration since Start was called.
		/// </summary>
		private void CalculateDuration()
		{
			// Dividing counts by Hz gives seconds. For example, 3000 ticks at 1000 Hz is 3.0 s. If
			// Frequency is 0 the result is infinity or NaN, not an exception.
			m_Duration = (double) (ReadCount() - m_StartCount) / Frequency;
		}

		public void Initialise()
		{
			InitialiseFrequency();
		}

		/// <summary>
		/// Starts timing from zero.
		/// </summary>
		public void Start()
		{
			m_Duration = 0;
			m_StartCount = ReadCount();
			m_Running = true;
		}

		/// <summary>
		/// Stops timing and records the duration.
		/// </summary>
		public void Stop()
		{
			CalculateDuration();
			m_Running = false;
		}

		/// <summary>
		/// Frequency of the timer in Hz
		/// </summary>
		public long Frequency
		{
			get { return m_Frequency; }
			set { m_Frequency = value; }
		}

		/// <summary>
		/// Gets the measured duration in seconds
		/// </summary>
		public double Duration
		{
			get
			{
				if (m_Running)
				{
					CalculateDuration();
				}

				return m_Duration;
			}
		}
	}
}
