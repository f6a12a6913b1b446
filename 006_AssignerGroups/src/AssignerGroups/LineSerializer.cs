/*
 * Assignments of functions to controls are queued from any thread and applied in batches on one
 * background thread. Callers store each request in a dictionary guarded by a lock and set an
 * auto-reset event. The loop wakes, swaps the whole dictionary out under the lock, then calls the
 * assigner for each entry outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace PRIRORA.AssignerGroups
{
	internal class LineSerializer
	{
		private class PendingAssignment
		{
			private readonly NetworkControlId control;

			private readonly NetworkFunctionId function;

			public PendingAssignment(NetworkControlId control, NetworkFunctionId function)
			{
				this.control = control;
				this.function = function;
			}

			public NetworkControlId Control => control;

			public NetworkFunctionId Function => function;
		}

		private static readonly SeverityTraceSource log = new SeverityTraceSource("GroupContentAssigner", true);

		/// <summary>
		/// Null while nothing is pending. Keyed by the control's HashU64, so only the latest
		/// function per control survives.
		/// </summary>
		private Dictionary<ulong, PendingAssignment> pendingAssignments;

		private readonly AutoResetEvent pendingSignal = new AutoResetEvent(false);

		private readonly object pendingLock = new object();

		public LineSerializer()
		{
			Thread obj = new Thread(AssignmentLoop);
			obj.IsBackground = true;
			obj.Name = "Grouping Make Assignment";
			obj.Priority = ThreadPriority.Normal;
			Thread thread = obj;
			StoreEventArgsStubLoader.QuoteOptions(thread);
			thread.Start();
		}

		public void UnregisterEditor(NetworkControlId control, NetworkFunctionId function)
		{
			PendingAssignment el = new PendingAssignment(control, function);
			lock (pendingLock)
			{
				// If controls A then A again are queued before the loop runs, only the second
				// function is applied.
				if (this.pendingAssignments != null && this.pendingAssignments.ContainsKey(control.HashU64)) this.pendingAssignments[control.HashU64] = el;
				else
				{
					if (this.pendingAssignments == null) this.pendingAssignments = new Dictionary<ulong, PendingAssignment>();
					this.pendingAssignments.Add(control.HashU64, el);
				}
			}
			// Several Set calls may merge into one wake-up, which is enough because the loop takes
			// every pending entry at once.
			this.pendingSignal.Set();
		}

		private void AssignmentLoop()
		{
			StoreEventArgsStubLoader.QuoteOptions();
			Dictionary<ulong, PendingAssignment> batch;
			while (true)
			{
				pendingSignal.WaitOne();
				lock (pendingLock)
				{
					batch = this.pendingAssignments;
					this.pendingAssignments = null;
				}
				// Null when a wake-up arrives after an earlier swap already took the entries.
				if (batch == null) continue;
				foreach (KeyValuePair<ulong, PendingAssignment> i in batch)
				{
					try
					{
						NetworkControlId id = i.Value.Control;
						NetworkFunctionId fid = i.Value.Function;
						Assigner.TheAssigner.AssignById(id, id.Location, fid, fid.Location);
					}
					catch (Exception ex)
					{
						log.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", ex.ToString());
					}
				}
			}
		}
	}
}
