/*
 * Keeps a strip encoder label control group assigned to the function group chosen by the
 * application view selected for this instance's control location. A per-console view select
 * control reports a list of selections. The entry for this location, if it is shown on an internal
 * screen, is mapped to a screen type and then to the bay number that RegisterChanTile stored for
 * that screen type. The result, or the blank id when any step finds nothing, goes to a background
 * thread that performs the assignment. The screen type table and the instance list are static and
 * shared under WatcherLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.ApplicationViewControllerArgs;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.GroupAssigners
{
	public class BroadcastStripEncoderLabelGroupAssigner
	{
		private readonly ControlGroup controlGroup;
		private readonly FunctionGroupId blankFunctionGroupId;

		// Channel tile bay numbers associated to different screen types.
		private static readonly Dictionary<ScreenType, int> ChannelTilesByScreenType = new Dictionary<ScreenType, int>();

		private FunctionGroupId functionGroupId;
		private readonly string functionGroupName;
		/// <summary>
		/// Last selection list received; it stays null until the first display change, so any
		/// recompute before then yields the blank id.
		/// </summary>
		private ApplicationViewSelectListValueEventArgs args;

		// Keep track of all instances of the assigner
		// to notify them when channel tiles are registered.
		private static readonly List<BroadcastStripEncoderLabelGroupAssigner> StripEncoderWatcher = new List<BroadcastStripEncoderLabelGroupAssigner>();

		private readonly object pendingLock = new object();
		/// <summary>
		/// Latest id waiting for the assign thread; TriggerAssign writes it and AssignThread reads
		/// it, both under pendingLock.
		/// </summary>
		private FunctionGroupIdConverter pending;
		private readonly AssignerControlLocation controlLocation;
		private static readonly object WatcherLock = new object();

		/// <summary>
		/// Auto reset, so several triggers before the thread wakes collapse into one pass that
		/// assigns only the latest pending id.
		/// </summary>
		private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("BroadcastStripEncoderLabelGroupAssigner", SourceLevels.Warning);

		/// <summary>
		/// Throws ArgumentException when the control group is unknown; otherwise it starts the
		/// assign thread, joins the watcher list and subscribes to the per-console view select
		/// control.
		/// </summary>
		public BroadcastStripEncoderLabelGroupAssigner(ControlGroupId controlGroupId, string functionGroupName, FunctionGroupId blankFunctionGroupId,
			AssignerControlLocation controlLocation)
		{
			PriroraAssert.Assert(controlGroupId != null);
			PriroraAssert.Assert(!String.IsNullOrEmpty(functionGroupName));
			PriroraAssert.Assert(controlLocation != AssignerControlLocation.Unknown);

			this.controlGroup = Singleton<GroupManager>.Instance.FindControlGroup(controlGroupId);
			if (this.controlGroup == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("Cannot find control group {0}", controlGroupId));
				throw new ArgumentException(string.Format("BroadcastStripEncoderLabelGroupAssigner: Cannot find control group {0}",
					controlGroupId));
			}

			this.functionGroupName = functionGroupName;
			this.blankFunctionGroupId = blankFunctionGroupId;
			this.controlLocation = controlLocation;

			Thread assignThread = new Thread(AssignThread) { IsBackground = true, Name = string.Format("StripEncoderLabelGroupAssigner {0} Assign Thread", controlGroupId) };
			ThreadManager.Add(assignThread);
			assignThread.Start();

			lock (WatcherLock)
			{
				StripEncoderWatcher.Add(this);
			}

			traceSource.TraceEvent(TraceEventType.Information, 0,
				                    string.Format("BroadcastStripEncoderLabelGroupAssigner: Control Group {0}, Function Group {1}, Location {2}", controlGroupId.Name, functionGroupName, controlLocation));
			// The control to track which application view is displayed and where
			var appViewSelectCtrl = new AutoEventAssignerControl("ApplicationViewSelectCtrl",
				AssignerRegularity.PerConsole, 0, 0);
			appViewSelectCtrl.DisplayChanged += ApplicationViewSelectCtrl_DisplayChanged;
			Assigner.TheAssigner.AssignByName(appViewSelectCtrl,
				"ApplicationViewSelectFunction",
				AssignerRegularity.PerConsole,
				0,
				0,
				AssignerFunctionLocation.Here);
		}

		/// <summary>
		/// Tiles whose screen type is unknown are only traced; otherwise every live instance is
		/// recomputed so one already showing a view on that screen picks up the new bay.
		/// </summary>
		public static void RegisterChanTile(int tileId, int bayNumber)
		{
			traceSource.TraceEvent(TraceEventType.Information, 0,
				                    String.Format("RegisterChanTile tile id {0}, bay number {1}", tileId, bayNumber));
			ScreenType screenType;
			if (ConsoleHardwareConfigStore.GetScreenTypeForTileId(tileId, out screenType))
			{
				traceSource.TraceEvent(TraceEventType.Information, 0,
					                    String.Format("RegisterChanTile tile id {0}, bay number {1}, screen type {2}",
						                    tileId, bayNumber, screenType));
				lock (WatcherLock)
				{
					// Dictionary.Add throws ArgumentException if this screen type already has a
					// bay, so a repeat registration ends here and no assigners are updated.
					ChannelTilesByScreenType.Add(screenType, bayNumber);
				}

				lock (WatcherLock)
				{
					// UpdateFunctionGroup takes WatcherLock again; Monitor locks are reentrant on
					// the same thread, so the nested lock does not block.
					foreach (var assigner in StripEncoderWatcher)
					{
						assigner.UpdateFunctionGroup();
					}
				}
			}
		}

		private void ApplicationViewSelectCtrl_DisplayChanged(object sender, ValueEventArgs e)
		{
			var args = e as ApplicationViewSelectListValueEventArgs;
			if (args != null)
			{
				lock (WatcherLock)
				{
					// Stored under the same lock RegisterChanTile holds while recomputing, so the
					// two kinds of update run one at a time.
					this.args = args;
					UpdateFunctionGroup();
				}
			}
			else
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					                    "ApplicationViewSelectCtrl_DisplayChanged received unsupported value type " +
					                    e.GetType());
			}
		}

		/// <summary>
		/// Example: this location's entry is shown on Internal1, which maps to a screen type
		/// registered with bay 3, giving a per-console id with regular 3 and the default instance.
		/// A hidden entry, another screen or an unregistered screen type keeps the blank id.
		/// </summary>
		private void UpdateFunctionGroup()
		{
			// Assume that we won't find a view to select. e.g. none are assigned to this type of tile
			FunctionGroupId localFunctionGroupId = blankFunctionGroupId;
			var ddValue = args;
			if (ddValue != null)
			{
				// Find returns the first entry whose application name resolves to this control
				// location, or null.
				ApplicationViewSelectValueEventArgs applicationViewSelectValueEventArgs = ddValue.ApplicationViewSelectList.Find(IsForControlLocation);
				if (applicationViewSelectValueEventArgs != null)
				{
					if (applicationViewSelectValueEventArgs.Show)
					{
						if (applicationViewSelectValueEventArgs.ScreenId == ScreenID.Internal2
							 || applicationViewSelectValueEventArgs.ScreenId == ScreenID.Internal1)
						{
							ScreenType screenType;
							if (ScreenTypeHelpers.ToScreenType(applicationViewSelectValueEventArgs.ScreenId, out screenType))
							{
								lock (WatcherLock)
								{
									int tileId;
									// The stored value is the bay number from RegisterChanTile,
									// used as the id's regular.
									if (ChannelTilesByScreenType.TryGetValue(screenType, out tileId))
									{
										localFunctionGroupId =
											new FunctionGroupId(functionGroupName, AssignerRegularity.PerConsole, tileId, (int) AssignerInstance.Default);
									}
								}
							}
							else
							{
								traceSource.TraceEvent(TraceEventType.Warning, 0,
									                    "ApplicationViewSelectCtrl_DisplayChanged: Couldn't find ScreenType for {0}",
									                    applicationViewSelectValueEventArgs.ScreenId);
							}
						}
					}
				}
			}

			functionGroupId = localFunctionGroupId;

			traceSource.TraceEvent(TraceEventType.Information, 0,
				                    String.Format("ApplicationViewSelectCtrl_DisplayChanged: Control Group {0}, Function Group {1}, Location {2}",
					                    controlGroup.Id.Name, localFunctionGroupId != null ? localFunctionGroupId.Name : null, controlLocation));

			// Trigger the assign thread.
			TriggerAssign();
		}

		private void TriggerAssign()
		{
			lock (pendingLock)
			{
				this.pending.functionGroupId = functionGroupId;
			}

			assignEvent.Set();
		}

		/// <summary>
		/// Each wake copies pending under pendingLock, then assigns outside the lock so triggers do
		/// not wait on a slow assignment. A null id assigns nothing, and exceptions are traced
		/// while the loop keeps waiting.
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

		/// <summary>
		/// True only when the application name converts through a server location to a control
		/// location equal to this instance's location.
		/// </summary>
		private bool IsForControlLocation(ApplicationViewSelectValueEventArgs appViewSelectedValEvArgs)
		{
			AssignerControlLocation parsedLocation;
			return ServerLocationHelper.ToAssignerControlLocation(
				ScreenViewMenuRootItemHelpers.ToServerLocation(appViewSelectedValEvArgs.ApplicationName),
				out parsedLocation) && parsedLocation == controlLocation;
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
