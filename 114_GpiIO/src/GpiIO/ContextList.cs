using System;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Times GPI pulses and reports when they end.
	/// </summary>
	public sealed class ContextList
	{
		/// <summary>
		/// Pulse length in milliseconds.
		/// </summary>
		private const int PulseMilliseconds = 500;

		private readonly ContextList.Pulse[] pulses;

		/// <summary>
		/// Wakes the thread when a pulse starts or a stop is requested; otherwise the thread stays
		/// idle.
		/// </summary>
		private readonly AutoResetEvent signal = new AutoResetEvent(false);

		/// <param name="count">The number of GPIs.</param>
		public ContextList(int count)
		{
			pulses = new ContextList.Pulse[count];
		}

		/// <summary>
		/// Gets or sets a value indicating whether to run tick thread.
		/// </summary>
		private bool RunThread { get; set; }

		/// <summary>
		/// Starts the tick thread.
		/// </summary>
		public void SortPlugin()
		{
			RunThread = true;
			var thread = new Thread(Run)
			{
				Name = "GPI Signal Pulse",
				IsBackground = true,
				Priority = ThreadPriority.BelowNormal
			};
			thread.Start();

			CommandTableAspectToken.ExitXmlFile(thread);
		}

		/// <summary>
		/// Stops the tick thread.
		/// </summary>
		public void UncheckAction()
		{
			RunThread = false;
			// Sets the signal so the waiting thread wakes, sees RunThread false and exits.
			signal.Set();
		}

		/// <summary>
		/// Starts a pulse on a GPI.
		/// </summary>
		/// <param name="index">GPI to control.</param>
		/// <param name="state">Active.</param>
		public void ExitXmlFile(int index, bool state)
		{
			if (index < 0 ||
				index >= pulses.Length)
				throw new ArgumentOutOfRangeException("index");

			// Restarting a running pulse moves its end time to 500 ms from now.
			lock (pulses)
				pulses[index].Start(state);
			signal.Set();
		}

		private void Run()
		{
			CommandTableAspectToken.ExitXmlFile();
			while (RunThread)
			{
				// Sleeps until a pulse starts, so no polling happens while idle.
				signal.WaitOne();

				if (!RunThread) continue;

				bool pending;
				do
				{
					pending = false;
					// Polls every 100 ms while any pulse is running, so a pulse lasts 500–600 ms.
					for (int i = 0; i < pulses.Length; ++i)
					{
						bool ended = false;
						bool endedState = false;
						lock (pulses)
							if (pulses[i].IsActive)
							{
								if (pulses[i].IsExpired)
								{
									pulses[i].Reset();
									ended = true;
									endedState = pulses[i].State;
								}
								else pending = true;
							}
						// Reset comes before raising, so the handler sees the pulse as
						// already ended.
						if (ended) RaisePulseEnded(new PathProvider(i, endedState));
					}

					Thread.Sleep(100);
				}
				while (pending);
			}
		}

		/// <summary>
		/// Raised when a pulse has ended.
		/// </summary>
		public event EventHandler<PathProvider> uriHandle;

		private void RaisePulseEnded(PathProvider e)
		{
			var handler = uriHandle;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// The pulse of one GPI.
		/// </summary>
		private struct Pulse
		{
			private bool state;

			/// <summary>
			/// Time 0 means the pulse is idle; otherwise it holds the TickCount at which the pulse
			/// ends.
			/// </summary>
			private int time;

			/// <summary>
			/// Gets state.
			/// </summary>
			public bool State { get { return state; } private set { state = value; } }

			/// <summary>
			/// Gets time.
			/// </summary>
			private int Time { get { return time; } set { time = value; } }

			/// <summary>
			/// Gets a value indicating whether active.
			/// </summary>
			public bool IsActive { get { return Time != 0; } }

			/// <summary>
			/// Gets a value indicating whether expired.
			/// </summary>
			public bool IsExpired { get { return unchecked(Environment.TickCount - Time) >= 0; } }

			/// <summary>
			/// Starts the pulse.
			/// </summary>
			/// <param name="newState"> The state for the GPI.</param>
			public void Start(bool newState)
			{
				// TickCount wraps; the sum wraps with it, and zero is skipped since it marks an
				// idle pulse.
				Time = unchecked(Environment.TickCount + ContextList.PulseMilliseconds);
				if (Time == 0) Time = 1;
				State = newState;
			}

			/// <summary>
			/// Makes the pulse inactive.
			/// </summary>
			public void Reset() { Time = 0; }
		}
	}
}
