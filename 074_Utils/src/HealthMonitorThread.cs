using System.Threading;

namespace PRIRORA.UtilsLib {
	/// <summary>
	/// A thread that handles a health monitor for the main thread.
	/// </summary>
	public abstract class HealthMonitorThread {
		private Thread thread;

		protected abstract void Run();

		protected HealthMonitorThread() { }

		private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
	    protected ManualResetEvent StopEvent { get { return stopEvent; } }
		public bool IsRunning { get { return thread != null && thread.IsAlive; } }

		/// <summary>
		/// Stop waits up to 2000 ms for Run to see StopEvent. It then drops the thread reference
		/// even if the thread is still alive.
		/// </summary>
		public virtual void Stop() {
			if (IsRunning) {
				stopEvent.Set();
				thread.Join(2000);
				thread = null;
			}
		}
	}
}
