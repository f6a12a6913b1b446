using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// A monitor that records the current stack trace each time a tracked operation passes its
	/// filter.
	/// </summary>
	internal class ControlCollection {
		private readonly DiskStack stack;
		private readonly List<StackTrace> crashes = new List<StackTrace>();

		/// <param name="monitorStack">Returns true if the specified timer should be monitored by this monitor.</param>
		public ControlCollection(DiskStack monitorStack) {
			stack = monitorStack;
		}

		/// Filter to determine if an operation should be monitored by this monitor.
		private DiskStack Filter {
			get {
				return stack;
			}
		}

		/// <summary>
		/// Returns the stack traces recorded for operations that passed this monitor's filter.
		/// </summary>
		public IEnumerable<StackTrace> CrashStacks {
			get {
				lock (crashes) {
					// Returns a copy so callers can enumerate while more traces are being added.
					return crashes.ToArray();
				}
			}
		}

		/// <summary>
		/// Evaluate a newly tracked operation
		/// </summary>
		public virtual void OnOperationTracked(NetworkEventArgs trackedTimer) {
			if (Filter(trackedTimer)) {
				// The trace is taken on the thread that tracked the operation, so it shows who
				// queued the work.
				RecordCrash();
			}
		}

		/// <summary>
		/// No-op
		/// </summary>
		public virtual void OnOperationCompleted(NetworkEventArgs completedTimer) {
		}

		private void RecordCrash() {
			lock (crashes) {
				crashes.Add(new StackTrace());
			}
		}

		/// Returns the number of recorded operations that passed this monitor's filter.
		public int Count {
			get {
				lock (crashes) {
					return crashes.Count;
				}
			}
		}

		public void Clear() {
			lock (crashes) {
				crashes.Clear();
			}
		}

		/// String version of stats on this monitor
		public override string ToString() {
			return string.Format("Operations monitor [hitcount: {0}]", Count);
		}
	}
}
