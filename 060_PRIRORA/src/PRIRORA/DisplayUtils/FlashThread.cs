using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// Event args for changes to LED flash state
	/// </summary>
	public class FlashDataEventArgs : EventArgs
	{
		/// <summary>
		/// Indicates whether fast flash is on
		/// </summary>
		public bool FastFlashOn { get; set; }

		/// <summary>
		/// Indicates whether slow flash is on
		/// </summary>
		public bool FlashOn { get; set; }
	}

	/// <summary>
	/// Common unit flashing thread for all software that controls LEDs
	/// </summary>
	public class FlashThread : Singleton<FlashThread>
	{
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("FlashThread");

		/// <summary>
		/// Public event for new flashing LED data
		/// </summary>
		public event EventHandler<FlashDataEventArgs> Event;

		private readonly FlashDataEventArgs flashState = new FlashDataEventArgs();

		/// <summary>
		/// Initialize
		/// </summary>
		public FlashThread()
		{
			var thread = new System.Threading.Thread(TestStream) {IsBackground = true, Name = "LEDFlashThread"};
			thread.Start();
			ThreadManager.Add(thread);
		}

		/// <summary>
		/// Just post the given test flash pattern
		/// </summary>
		private void TestStream()
		{
			ThreadManager.Add((string)null);
			while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
			{
				// Masking with int.MaxValue clears the sign bit so the step count stays
				// non-negative after TickCount wraps. Each step is 150 ms, so the count cycles
				// 0..7 every 1.2 s.
				var colorNum = (Environment.TickCount & int.MaxValue) / 150 % 8;
				// Copy the delegate first so a handler removed on another thread cannot make the
				// null check and the invoke disagree.
				var localCopy = Event;
				if (localCopy != null)
				{
					// Bit 0 toggles every step (150 ms on, 150 ms off) and bit 2 every four steps
					// (600 ms on, 600 ms off), giving the fast and slow rates.
					flashState.FastFlashOn = (colorNum & 1) != 0;
					flashState.FlashOn = (colorNum & 4) != 0;
					// The same args instance is reused on every tick, so handlers must read it
					// during the call and not keep it.
					localCopy.Invoke(this, flashState);
				}
				Trace.TraceEvent(TraceEventType.Information, 0, "Flashing {0}", colorNum);
				var colorLeftOver = (Environment.TickCount & int.MaxValue) % 150;
				// Sleeps to the next 150 ms boundary plus half a step, so the next wake lands
				// mid-step. For example, 40 ms into a step the sleep is 150 - 40 + 75 = 185 ms.
				Thread.Sleep(150 - colorLeftOver + 75);
			}
		}
	}
}
