/*
 * Queues control-to-function assignments from any thread and applies them on one background worker
 * through Assigner.TheAssigner.AssignById. BatchBuildTemplate stores each request under the
 * control's HashU64, so a newer request for the same key replaces one not yet applied, then sets
 * an auto-reset event. The worker waits on that event, swaps the whole dictionary out under the
 * lock and applies the batch outside it, so callers block only for the swap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerGroups
{
	/// <summary>
	/// Makes assignments on a background thread.  Only the latest pending assignment
	/// for each control is kept.
	/// </summary>
	class DeploymentStream
	{

		class PendingAssignment
		{
			private readonly NetworkControlId controlId;
			private readonly NetworkFunctionId functionId;

			public PendingAssignment(NetworkControlId controlId, NetworkFunctionId functionId)
			{
				this.controlId = controlId;
				this.functionId = functionId;
			}

			public NetworkControlId Control { get { return controlId; } }
			public NetworkFunctionId Function { get { return functionId; } }
		}

		/// <summary>
		/// Null whenever nothing is waiting; BatchBuildTemplate creates it on demand and the worker
		/// takes it whole and resets it to null.
		/// </summary>
		Dictionary<ulong, PendingAssignment> pending = null;
		private readonly AutoResetEvent signal = new AutoResetEvent(false);
		private readonly object pendingLock = new object();


		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GroupContentAssigner", true);

		public DeploymentStream()
		{

			Thread temp = new Thread(SortPlugin);
			temp.IsBackground = true;
			temp.Name = "Grouping Make Assignment";
			temp.Priority = ThreadPriority.Normal;

			Utils.CommandTableAspectToken.ExitXmlFile(temp);

			// The thread starts in the constructor, so each DeploymentStream owns one worker; as a
			// background thread it does not keep the process alive.
			temp.Start();
		}

		public void BatchBuildTemplate(NetworkControlId controlId, NetworkFunctionId functionId)
		{
			PendingAssignment temp = new PendingAssignment(controlId, functionId);

			lock (pendingLock)
			{
				if (pending != null && pending.ContainsKey(controlId.HashU64))
				{
					pending[controlId.HashU64] = temp;
				}
				else
				{
					if (pending == null)
						pending = new Dictionary<ulong, PendingAssignment>();

					pending.Add(controlId.HashU64, temp);
				}
			}

			// Several Sets before the worker wakes collapse into one wake-up, which loses nothing
			// because the worker drains every queued entry at once.
			this.signal.Set();

		}

		private void SortPlugin()
		{
			Utils.CommandTableAspectToken.ExitXmlFile();

			Dictionary<ulong, PendingAssignment> retVal;

			while (true)
			{
				//Wait for a signal that assignment is ready
				this.signal.WaitOne();

				// New requests go into a fresh dictionary while this batch is applied without the
				// lock held.
				lock (pendingLock)
				{
					retVal = pending;
					pending = null;
				}

				//if the Dictionary is null, there's nothing to do.
				if (retVal != null)
				{

					foreach (var entry in retVal)
					{
						// Each assignment is guarded on its own, so a failure is logged and the
						// rest of the batch and the loop keep running.
						try
						{
							var control = entry.Value.Control;
							var function = entry.Value.Function;

							Assigner.TheAssigner.AssignById(control, control.Location, function, function.Location);
						}
						catch (Exception e)
						{
							traceSource.TraceEvent(TraceEventType.Error, 0, "Assignment failed with {0}", e.ToString());
						}

					}
				}
			}

		}
	}
}
