/*
 * Collects requests to assign a function to a control and carries them out on a dedicated
 * background thread. DisconnectEditor stores the newest request per control in a shared dictionary
 * under the lock and signals an auto-reset event. The loop wakes, takes the whole dictionary under
 * the same lock and leaves null behind, then calls the assigner for each entry outside the lock.
 * Dispose sets a flag and signals, so the loop stops, and the loop disposes the event once it has
 * left after disposal.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
	internal sealed class BookmarkAttribute : IDisposable
	{
		private readonly AutoResetEvent assignmentRequested = new AutoResetEvent(false);

		private readonly Object syncRoot = new Object();
		private Dictionary<NetworkControlId, PendingAssignment> pendingAssignments;
		private bool disposed;

		public BookmarkAttribute()
		{
			Thread thread = new Thread(AssignmentLoop) { IsBackground = true, Name = "Grouping Make Assignment", Priority = ThreadPriority.Normal };

			ThreadManager.Add(thread);
			thread.Start();
		}

		public void DisconnectEditor(NetworkControlId controlId, NetworkFunctionId functionId)
		{
			var assignment = new PendingAssignment(controlId, functionId);
			lock (syncRoot) {
				// A later request for the same control replaces the earlier one, so two calls for
				// one control before the thread wakes give a single assignment with the second
				// function.
				if ((pendingAssignments != null) && pendingAssignments.ContainsKey(controlId)) {
					pendingAssignments[controlId] = assignment;
				} else {
					if (pendingAssignments == null) {
						pendingAssignments = new Dictionary<NetworkControlId, PendingAssignment>();
					}

					pendingAssignments.Add(controlId, assignment);
				}
			}

			// The auto-reset event stays signalled until a wait consumes it, so several calls
			// before the thread wakes lead to one pass over every pending entry.
			assignmentRequested.Set();
		}

		private void AssignmentLoop()
		{
			ThreadManager.Add();

			while (!LifetimeManagement.ApplicationHasBegunShuttingDown) {
				// The shutdown flag is only checked after a wake-up, so without a signal the
				// thread stays blocked here.
				assignmentRequested.WaitOne();

				Dictionary<NetworkControlId, PendingAssignment> dictionary;
				lock (syncRoot) {
					if (disposed) {
						break;
					}

					dictionary = pendingAssignments;
					// Leaving null lets the next request start a new dictionary while this batch
					// is assigned without holding the lock.
					pendingAssignments = null;
				}

				// A wake-up can find nothing pending when an earlier pass has already taken the
				// entries.
				if (dictionary == null) {
					continue;
				}

				foreach (var item in dictionary)
					try {
						var controlId = item.Value.ControlId;
						var functionId = item.Value.FunctionId;
						Assigner.TheAssigner.AssignById((ControlId)controlId, controlId.Location, (FunctionId)functionId, functionId.Location);
					} catch (Exception ex) {
						trace.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex);
						if (ProcessUtil.UnhandledExceptionsTerminateProcess) {
							throw;
						}
					}
			}

			// The event is disposed here rather than in Dispose, so the loop never waits on a
			// disposed handle.
			lock (syncRoot) {
				if (disposed) {
					assignmentRequested.Dispose();
				}
			}
		}

		public void Dispose()
		{
			lock (syncRoot) {
				if (disposed) {
					return;
				}

				disposed = true;
				// Signalling under the lock wakes the loop so it sees the flag and breaks.
				assignmentRequested.Set();
			}
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("GroupContentAssigner");

		private sealed class PendingAssignment
		{
			private readonly NetworkControlId controlId;

			private readonly NetworkFunctionId functionId;

			public PendingAssignment(NetworkControlId controlId, NetworkFunctionId functionId)
			{
				this.controlId = controlId;
				this.functionId = functionId;
			}

			public NetworkControlId ControlId
			{
				get
				{
					return controlId;
				}
			}

			public NetworkFunctionId FunctionId
			{
				get
				{
					return functionId;
				}
			}
		}
	}
}
