/*
 * Keeps a strip encoder label control group assigned to the function group for the bay of the
 * console's follow detail tile. The follow detail tile id from the hardware configuration store is
 * looked up in a static table of registered channel tiles. A hit yields a per-bay function group
 * id; a miss, or no follow detail tile, yields the blank id. Recomputes happen at construction, on
 * each follow detail change and on each tile registration, and a background thread performs the
 * assignment.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.GroupAssigners
{
	public class StripEncoderLabelGroupAssigner
	{
		private readonly ControlGroup controlGroup;
		private readonly FunctionGroupId blankFunctionGroupId;
		private FunctionGroupId functionGroupId;
		private readonly string functionGroupName;

		// Track mapping of Console's tile ids to channel tiles' bay/slot number.
		private static readonly Dictionary<int, int> ChannelTiles = new Dictionary<int, int>();

		// Keep track of all instances of the assigner
		// to notify them when channel tiles are registered.
		private static readonly List<StripEncoderLabelGroupAssigner> StripEncoderWatcher = new List<StripEncoderLabelGroupAssigner>();

		private readonly object pendingLock = new object();
		private FunctionGroupIdConverter pending;
		private static readonly object WatcherLock = new object();

		private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("StripEncoderLabelGroupAssigner");

		/// <summary>
		/// Every live instance is recomputed while WatcherLock is still held, so no instance can
		/// join the list between the table write and the notifications.
		/// </summary>
		public static void RegisterChanTile(int tileId, int bayNumber)
		{
			lock (WatcherLock)
			{
				// Written under the watcher lock that readers look it up under; a repeated tile
				// id replaces its bay number.
				ChannelTiles[tileId] = bayNumber;

				foreach (var assigner in StripEncoderWatcher)
				{
					assigner.UpdateFunctionGroup();
				}
			}
		}

		/// <summary>
		/// Throws ArgumentException if the control group is unknown. The final UpdateFunctionGroup
		/// call assigns an initial group, which is the blank one if nothing matches yet.
		/// </summary>
		public StripEncoderLabelGroupAssigner(ControlGroupId controlGroupId,
			string functionGroupName,
			FunctionGroupId blankFunctionGroupId)
		{
			this.controlGroup = Singleton<GroupManager>.Instance.FindControlGroup(controlGroupId);
			if (ReferenceEquals(this.controlGroup, null))
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}",
					controlGroupId);
				throw new ArgumentException("StripEncoderLabelGroupAssigner: Cannot find control group " +
				                            controlGroupId);
			}

			this.functionGroupName = functionGroupName;
			this.blankFunctionGroupId = blankFunctionGroupId;

			Thread assignThread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("StripEncoderLabelGroupAssigner {0} Assign Thread", controlGroupId) };
			ThreadManager.Add(assignThread);
			assignThread.Start();

			ConsoleHardwareConfigStore.FollowDetailTileIdChanged += ConsoleHardwareConfigStore_FollowDetailTileIdChanged;

			lock (WatcherLock)
			{
				StripEncoderWatcher.Add(this);
			}

			UpdateFunctionGroup();
		}

		private void ConsoleHardwareConfigStore_FollowDetailTileIdChanged(object sender, ConsoleHardwareConfigStore.FollowDetailTileIdEventArgs args)
		{
			lock (WatcherLock)
			{
				UpdateFunctionGroup();
			}
		}

		/// <summary>
		/// Example: follow detail tile 12 registered with bay 4 gives a per-bay id with regular 4
		/// and index 0, while an unregistered tile 12 gives the blank id. The nested WatcherLock
		/// taken when this is called from the locked handlers does not block, because Monitor is
		/// reentrant.
		/// </summary>
		private void UpdateFunctionGroup()
		{
			FunctionGroupId localFunctionGroupId = blankFunctionGroupId;
			int? followDetailTileId = ConsoleHardwareConfigStore.GetFollowDetailTileId();
			if (followDetailTileId != null)
			{
				lock (WatcherLock)
				{
					int tileId;
					if (ChannelTiles.TryGetValue(followDetailTileId.Value, out tileId))
					{
						localFunctionGroupId =
							new FunctionGroupId(functionGroupName, AssignerRegularity.PerBay, tileId, 0);
					}
				}
			}

			functionGroupId = localFunctionGroupId;

			// Trigger the assign thread.
			TriggerAssign();
		}

		private void TriggerAssign()
		{
			lock (pendingLock)
			{
				pending.functionGroupId = functionGroupId;
			}

			assignEvent.Set();
		}

		/// <summary>
		/// Triggers that arrive before the thread wakes merge into one assignment of the latest id.
		/// The copy is made under pendingLock and the assignment runs outside it. A null id is
		/// skipped, and exceptions are traced without ending the loop.
		/// </summary>
		private void AssignThread()
		{
			ThreadManager.Add((string) null);

			var functionGroupConverter = new FunctionGroupIdConverter();
			while (assignEvent.WaitOne())
			{
				try
				{
					lock (pendingLock)
					{
						functionGroupConverter.CopyFrom(pending);
					}

					var functionGroupId = functionGroupConverter.functionGroupId;

					if (functionGroupId != null)
					{
						Singleton<GroupManager>.Instance.Assign(controlGroup, functionGroupId);
					}
				}
				catch (Exception exception)
				{
					traceSource.TraceEvent(TraceEventType.Error, 0, exception.Message);
				}
			}
		}

		private struct FunctionGroupIdConverter
		{
			public void CopyFrom(FunctionGroupIdConverter rhs)
			{
				functionGroupId = rhs.functionGroupId;
			}

			public FunctionGroupId functionGroupId;
		}
	}
}
