/*
 * Tracks whether a snapshot is being recalled and publishes the state in two ways: as a static
 * property with a change event, and as the per-console read-only boolean assigner function
 * "SnapshotRecallState". The static constructor creates the function with an initial value of
 * false. It also subscribes to the MenuItemType singleton's firstColor and fontPosition events,
 * whose handlers set the flag to true and to false respectively.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
 
 
namespace PRIRORA.AudioServer.IO
{
	public static class SnapshotRecallStateReporter
	{
		static bool snapshotIsBeingRecalled;
		static readonly ReadonlyBoolAssignerFunction snapshotRecallStateFunction;
		public static bool SnapshotIsBeingRecalled
		{
			get
			{
				return snapshotIsBeingRecalled;
			}
			private set
			{
				// Repeating the same value raises no change event, but the handlers still send the
				// function value each time.
				if (snapshotIsBeingRecalled == value)
				{
					return;
				}
 
				snapshotIsBeingRecalled = value;
				OnSnapshotIsBeingRecalledChanged();
			}
		}
 
		static event EventHandler snapshotIsBeingRecalledChanged;
		public static event EventHandler SnapshotIsBeingRecalledChanged
		{
			add
			{
				snapshotIsBeingRecalledChanged += value;
			}
			remove
			{
				snapshotIsBeingRecalledChanged -= value;
			}
		}
 
		static SnapshotRecallStateReporter()
		{
			snapshotRecallStateFunction = new ReadonlyBoolAssignerFunction("SnapshotRecallState", AssignerRegularity.PerConsole, 0, 0, BoolValueEventArgs.False, null);
			Singleton<global::AudioServer.MenuItemType>.Instance.firstColor += OnSnapshotRecallStarting;
			Singleton<global::AudioServer.MenuItemType>.Instance.fontPosition += OnSnapshotRecallCompleted;
		}
 
		static void OnSnapshotIsBeingRecalledChanged()
		{
			snapshotIsBeingRecalledChanged?.Invoke(null, EventArgs.Empty);
		}
 
		static void OnSnapshotRecallStarting(object sender, EventArgs e)
		{
			SnapshotIsBeingRecalled = true;
			snapshotRecallStateFunction.SendValue(true);
		}
 
		static void OnSnapshotRecallCompleted(object sender, global::AudioServer.MenuItemType.ImageList e)
		{
			SnapshotIsBeingRecalled = false;
			snapshotRecallStateFunction.SendValue(false);
		}
	}
}
