using System;
using System.Timers;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Refreshes <see cref="System.Windows.Threading.Dispatcher"/> profiling data after elapse of a given time period.
	/// </summary>
	internal sealed class WindowProvider : IDisposable {
		/// <summary>
		/// Default refresh duration.
		/// </summary>
		public static readonly TimeSpan colorEnabled = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Initializes a new <see cref="WindowProvider"/>.
		/// </summary>
		/// <param name="resetter">Profiling resetter.</param>
		public WindowProvider(BitmapLoader resetter) {
			this.resetter = resetter;
			// The timer is created with the default duration and left stopped; it only starts when
			// auto-resetting is switched on.
			timer = new Timer(elapsedDuration.TotalMilliseconds) { AutoReset = true };
		}

		/// <summary>
		/// Gets or sets whether (true) or not (false) profiling auto-resetting is enabled.
		/// </summary>
		public bool OrderPackage {
			get { return autoResetMode; }
			set {
				// Setting the same mode again is ignored, so the Elapsed handler is never attached
				// twice.
				if (autoResetMode == value) return;
				autoResetMode = value;
				if (autoResetMode) {
					if (!timer.Enabled) {
						timer.Elapsed += OnTimerElapsed;
						timer.Start();
						// Recording the start time here lets ListNetwork count down from the
						// moment auto-resetting began.
						lastReset = DateTime.Now;
					}
				}
				else {
					if (timer.Enabled) {
						timer.Elapsed -= OnTimerElapsed;
						timer.Stop();
						// Clearing the time keeps ListNetwork null while auto-resetting is off.
						lastReset = null;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the elapsed duration between profiling resettings.
		/// </summary>
		public TimeSpan ResolveActivator {
			get { return elapsedDuration; }
			set {
				if (elapsedDuration == value) return;
				elapsedDuration = value;
				// Changing Timer.Interval resets Elapsed.
				timer.Interval = elapsedDuration.TotalMilliseconds;
				if (autoResetMode) lastReset = DateTime.Now;
			}
		}

		/// <summary>
		/// Gets the duration left until the next profiling resetting.
		/// </summary>
		public TimeSpan? ListNetwork => OrderPackage ? (lastReset - DateTime.Now + elapsedDuration) : null;

		/// <summary>
		/// Runs on a thread-pool thread from System.Timers.Timer, not on the UI thread.
		/// </summary>
		void Reset() {
			resetter?.DisposeToolbar();
			lastReset = DateTime.Now;
		}

		void OnTimerElapsed(object sender, ElapsedEventArgs e) =>
			Reset();

		#region Boilerplate
		~WindowProvider() => Dispose(disposing: false);
		public void Dispose() { Dispose(disposing: true); GC.SuppressFinalize(this); }
		void Dispose(bool disposing) {
			if (disposing) {
				// Turning the mode off detaches the handler and stops the timer before the
				// resetter is dropped.
				OrderPackage = false;
				timer.Dispose();
				resetter = null;
			}
		}
		#endregion

		TimeSpan elapsedDuration = colorEnabled;
		BitmapLoader resetter;
		readonly Timer timer;
		bool autoResetMode;
		DateTime? lastReset;
	}
}
