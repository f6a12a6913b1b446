/*
 * Turns assignment requests into calls to Assigner.TheAssigner.AssignById, made on one background
 * thread. SortVector stores the newest control/function pair for each control under a lock, then
 * signals an auto-reset event. The worker thread wakes on that event, takes the whole pending
 * dictionary in one step and works through it outside the lock. Dispose sets the flag and signals
 * the event so the worker can leave its loop. The worker disposes the event only when disposal,
 * not application shutdown, ends the loop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {
	internal sealed class WindowContext : IDisposable {
		private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource("GroupContentAssigner");
		private readonly object syncObject = new object();
		private volatile bool disposed;
		/// <summary>
		/// Null while nothing is pending. Keyed by control, so a second request for the same
		/// control before the worker runs replaces the first, and only the latest is assigned.
		/// </summary>
		Dictionary<ControlId, PendingAssignment> pendingAssignments;

		public WindowContext() {
			var worker = new Thread(ProcessAssignments) {
				IsBackground = true,
				Name = "Grouping Make Assignment",
				Priority = ThreadPriority.Normal
			};
			ThreadManager.Add(worker);
			worker.Start();
		}

		public void SortVector(ControlId controlId, FunctionId functionId) {
			var assignment = new PendingAssignment(controlId, functionId);
			lock (syncObject) {
				if (pendingAssignments != null && pendingAssignments.ContainsKey(controlId)) {
					pendingAssignments[controlId] = assignment;
				}
				else {
					if (pendingAssignments == null) {
						pendingAssignments = new Dictionary<ControlId, PendingAssignment>();
					}
					pendingAssignments.Add(controlId, assignment);
				}
			}
			// Signals after releasing the lock. Several signals before the worker wakes collapse
			// into one wake-up, which is enough because the worker drains the whole dictionary.
			this.assignmentSignal.Set();
		}
		
		[SuppressMessage("Microsoft.Design", "CA1031: ExceptionCaughtGeneralGlobalOnly", Justification = "Ok here, exception are being logged, then rethrown or triggered a reset." )]
		private void ProcessAssignments() {
			ThreadManager.Add((string)null);

			while (!disposed && !LifetimeManagement.ApplicationHasBegunShuttingDown) {
				this.assignmentSignal.WaitOne();
				Dictionary<ControlId, PendingAssignment> tempDictionary;

				lock (syncObject) {
					// Swapping in null lets SortVector start a fresh dictionary while this batch
					// runs without the lock held.
					tempDictionary = pendingAssignments;
					pendingAssignments = null;
				}

				if (tempDictionary != null) {
					foreach (var kvPair in tempDictionary) {
						try {
							var controlId = kvPair.Value.ControlId;
							var functionId = kvPair.Value.FunctionId;

							Assigner.TheAssigner.AssignById(controlId, functionId);
						}
						catch (Exception ex) {
							SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex);
							// Rethrowing ends the worker thread. Otherwise the error is only
							// logged and the next entry is processed.
							if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
								throw;
							}
						}
					}//foreach
				}//if
			}//while

			if (disposed) {
				lock (syncObject) {
					this.assignmentSignal.Dispose();
				}
			}
		}

		public void Dispose() {
			lock (syncObject) {
				// A repeated Dispose does nothing, so the event is signalled at most once for
				// shutdown.
				if (disposed) {
					return;
				}
				disposed = true;
				// Wakes the worker so it leaves its loop and releases the event itself.
				this.assignmentSignal.Set();
			}
		}

		/// <summary>
		/// The auto-reset event resets itself after releasing one wait, so each wake-up consumes
		/// the signals set before it.
		/// </summary>
		readonly AutoResetEvent assignmentSignal = new AutoResetEvent(false);

		private class PendingAssignment {
			public PendingAssignment(ControlId controlId, FunctionId functionId) {
				this.ControlId = controlId;
				this.FunctionId = functionId;
			}
			public ControlId ControlId { get; }
			public FunctionId FunctionId { get; }
		}
	}
}
