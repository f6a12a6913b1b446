/*
 * Buffers component and state pairs in arrival order under one lock and hands them out as Set
 * arguments, either all at once or the oldest ones first. Adding a state can replace the newest
 * pending entry for the same component identity. Each buffering call raises activeOutput after the
 * lock is released, and disposal empties the buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
	internal sealed class PartitionService : AddinResolver
	{
		private readonly object syncRoot = new object();
		private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates = new List<KeyValuePair<RenraTroDeviceComponent, object>>();

		public event EventHandler activeOutput;

		internal bool SplitPackage()
		{
			lock (syncRoot)
			{
				return bufferedStates.Count > 0;
			}
		}

		internal Arguments UncheckImage()
		{
			Arguments arguments = null;

			lock (syncRoot)
			{
				arguments = new Arguments(Result.Set, EditorTree.GenerateToolbar(bufferedStates, false));
				AttachDisk(TraceEventType.Verbose, "Pulling buffered states: {0}.", arguments);
				bufferedStates.Clear();
			}

			return arguments;
		}

		internal Arguments UnregisterActivator(int count)
		{
			Arguments arguments = null;

			lock (syncRoot)
			{
				// For example, with 5 buffered entries and count 2, the first two are sent and the
				// last three stay in order; a count above the size sends all of them.
				var taken = bufferedStates.Take(count).ToList();
				var remaining = bufferedStates.Skip(count).ToList();

				arguments = new Arguments(Result.Set, EditorTree.GenerateToolbar(taken, false));
				AttachDisk(TraceEventType.Verbose, "Pulling buffered states: {0}.", arguments);

				bufferedStates.Clear();
				bufferedStates.AddRange(remaining);
			}

			return arguments;
		}

		internal bool RebuildQueue(RenraTroDeviceComponent component, object state)
		{
			return DisposeNode(
				new List<KeyValuePair<RenraTroDeviceComponent, object>> {
					new KeyValuePair<RenraTroDeviceComponent, object>(component, state)
				});
		}

		internal bool DisposeNode(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> states)
		{
			PriroraAssert.Assert(states != null);

			lock (syncRoot)
			{
				foreach (var pair in states)
				{
					RenraTroDeviceComponent component = pair.Key;
					var state = pair.Value;

					// Only the newest entry on the same channel is checked. It is removed when the
					// incoming component is validated by bulk status and the entry matches its
					// parameter and ownership domain, so the new state takes its place at the end.
					// If that newest entry belongs to another parameter, older entries remain.
					var lastIndex = bufferedStates.FindLastIndex(item => item.Key.Id.Channel == component.Id.Channel);
					if (component.IsValidatedByBulkStatus && lastIndex >= 0)
					{
						if (bufferedStates[lastIndex].Key.Id.ParameterId == component.Id.ParameterId)
						{
							if (bufferedStates[lastIndex].Key.Id.OwnershipDomainId == component.Id.OwnershipDomainId)
							{
								AttachDisk(TraceEventType.Verbose, "Removing previously Buffered State for {0}.", component);
								bufferedStates.RemoveAt(lastIndex);
							}
						}
					}

					bufferedStates.Add(pair);
					AttachDisk(TraceEventType.Verbose, "Buffered {0} for {1}.", state, component);
				}
			}

			// Raised after the lock is released; the method returns true in every case.
			RaiseStatesBuffered();
			return true;
		}

		private void RaiseStatesBuffered()
		{
			// The handler is copied to a local, so an unsubscribe between the null check and the
			// call cannot leave it null.
			EventHandler handler = activeOutput;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected override void UnregisterPane(bool disposing)
		{
			try
			{
				if (disposing)
				{
					lock (syncRoot)
					{
						bufferedStates.Clear();
					}
				}
			}
			finally
			{
				base.UnregisterPane(disposing);
			}
		}
	}
}
