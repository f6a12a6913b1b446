/*
 * Tracks dispatcher operations from posting to completion. Track creates a timer, stores it keyed
 * by its operation and tells each monitor. CompleteOperation removes the timer, tells the monitors
 * and keeps it as laggy when it ran over the threshold. ForgetRunningOperation removes the timer
 * and tells the monitors without the laggy check. The laggy list has its own lock; the ongoing map
 * is a concurrent dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Threading;
using PRIRORA.Severity;

namespace PRIRORA.Diagnostics {
	internal sealed class ProcessCollection : IDisposable {
		public const uint DefaultLaggyCompletionTimeThresholdMilliseconds = 20;
		private uint laggyCompletionTimeThresholdMilliseconds;
		private readonly ConcurrentDictionary<DispatcherOperation, NetworkEventArgs> ongoingOperations = new ConcurrentDictionary<DispatcherOperation, NetworkEventArgs>();

		private readonly ContextInvoker monitors = new ContextInvoker();
		private readonly List<NetworkEventArgs> laggyCompletions = new List<NetworkEventArgs>();
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("OperationsTracker", true);

		/// <summary>
		/// Constructs a new operations tracker
		/// </summary>
		public ProcessCollection() {
			LaggyCompletionTimeThresholdMilliseconds = DefaultLaggyCompletionTimeThresholdMilliseconds;
		}

		public uint LaggyCompletionTimeThresholdMilliseconds {
			get {
				return laggyCompletionTimeThresholdMilliseconds;
			}
			set {
				laggyCompletionTimeThresholdMilliseconds = value;
			}
		}

		public ContextInvoker Monitors {
			get {
				return monitors;
			}
		}

		public NetworkEventArgs[] LaggyCompletions {
			get {
				lock (laggyCompletions) {
					return laggyCompletions.ToArray();
				}
			}
		}

		/// <summary>
		/// Clears all ongoing operations, all monitors and all recorded laggy completions.
		/// </summary>
		public void Clear() {
			// Monitors stay registered; only their recorded stacks are emptied.
			ongoingOperations.Clear();
			foreach (ControlCollection m in monitors.Items) {
				m.Clear();
			}
			ClearLaggyCompletions();
		}

		public NetworkEventArgs Track(DispatcherOperation operation) {
			NetworkEventArgs timer = new NetworkEventArgs(operation);

			// If the operation is already tracked, the stored timer is kept. The new timer is
			// still returned and passed to the monitors.
			ongoingOperations.TryAdd(operation, timer);

			// Items hands back the current array, and Add replaces that array. A monitor added
			// during this loop is not told about this operation.
			foreach (ControlCollection monitor in monitors.Items) {
				monitor.OnOperationTracked(timer);
			}

			return timer;
		}

		public NetworkEventArgs GetRunningOperation(DispatcherOperation operation) {
			NetworkEventArgs timer;
			if (!ongoingOperations.TryGetValue(operation, out timer)) {
				return null;
			}

			// Re-reads the priority so the invoked timestamp follows any change since posting.
			timer.Refresh();

			return timer;
		}

		public NetworkEventArgs CompleteOperation(DispatcherOperation operation) {
			NetworkEventArgs timer;
			if (!ongoingOperations.TryRemove(operation, out timer)) {
				return null;
			}

			if (trace.Switch.ShouldTrace(TraceEventType.Verbose)) {
				trace.TraceEvent(TraceEventType.Verbose, 0, "{0} took {1} ms to complete", timer.OperationName,
					timer.OperationDurationInMilliseconds);
			}

			foreach (ControlCollection monitor in monitors.Items) {
				monitor.OnOperationCompleted(timer);
			}

			// The uint threshold is widened to long. So an unfinished duration of -1 never counts,
			// while 35 ms against the default 20 is recorded.
			if (timer.OperationDurationInMilliseconds > LaggyCompletionTimeThresholdMilliseconds) {
				RecordLaggyCompletion(timer);
			}

			return timer;
		}

		/// <summary>
		/// Same removal as CompleteOperation, but with no trace output and no laggy check.
		/// </summary>
		public NetworkEventArgs ForgetRunningOperation(DispatcherOperation operation) {
			NetworkEventArgs timer;
			if (!ongoingOperations.TryRemove(operation, out timer)) {
				return null;
			}

			foreach (ControlCollection monitor in monitors.Items) {
				monitor.OnOperationCompleted(timer);
			}

			return timer;
		}

		public void ClearLaggyCompletions() {
			lock (laggyCompletions) {
				laggyCompletions.Clear();
			}
		}

		private void RecordLaggyCompletion(NetworkEventArgs timer) {
			lock (laggyCompletions) {
				laggyCompletions.Add(timer);
			}
		}

		/// <summary>
		/// The tracker is typically a singleton, so no dispose necessary, but for safety, if we're using it for something else allow an explicit dispose.
		/// </summary>
		~ProcessCollection() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only an explicit Dispose clears state; the finalizer path does nothing.
		/// </summary>
		private void Dispose(bool disposing) {
			if (disposing) {
				Clear();
			}
		}
	}
}
