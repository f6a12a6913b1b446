/*
 * Binds one tile of twelve strip controls, plus one bay's switches, encoder and fader, to function
 * groups chosen from the current bank layer, the selected path or FX slot, the matrix crosspoint
 * and the query mode. UI listeners and query events update private fields and call RequestUpdate.
 * RequestUpdate copies those fields under stateLock into pendingState and signals stateChanged. A
 * background thread started by the constructor wakes on that signal, works on its own copy of the
 * snapshot, reassigns every affected control, and then enables or disables bookmarks. Every
 * instance is kept in a static list so a flip-all press can set every tile's flip state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.GenericFunctionLib;
using GenericFunction.Commands;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConnectivityDiscovery;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
	/// <summary>
	/// One instance per tile. The constructor wires all listeners and starts the worker thread, so
	/// creating an instance is enough to make it live.
	/// </summary>
	public class BookmarkInvoker
	{
		/// <summary>
		/// Number of strips on a tile. It is also the size of the bank window: strip i shows bank
		/// entry bankLayerIndex + i.
		/// </summary>
		private const int TileCount = 12;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("FlipAndFollowGroupAssigner", SourceLevels.Information, true, false);

		/// <summary>
		/// Shared event-argument objects, reused for every send instead of being allocated per
		/// event.
		/// </summary>
		private static readonly BoolValueEventArgs trueValue = new BoolValueEventArgs(true);
		private static readonly BoolValueEventArgs falseValue = new BoolValueEventArgs(false);
		/// <summary>
		/// Flashing LED, shown when flip-to-fader or follow is engaged. ledFaderMode is the steady
		/// amber shown while a query is in fader show mode, and ledOff is the idle state.
		/// </summary>
		private static readonly LedValueEventArgs ledActive = new LedValueEventArgs(LedStatus.Flash, LedColourType.Blue, LedColourType.Green);
		private static readonly LedValueEventArgs ledFaderMode = new LedValueEventArgs(LedStatus.Steady, LedColourType.Amber, LedColourType.Green);
		private static readonly LedValueEventArgs ledOff = new LedValueEventArgs(LedStatus.OFF, LedColourType.Green, LedColourType.Green);
		/// <summary>
		/// Fallback groups assigned whenever no regularity is known, so a control is never left
		/// holding its previous group.
		/// </summary>
		private static readonly FunctionGroupId blankStripFunctions = new FunctionGroupId("StripFPBlankFunctions", AssignerRegularity.Flip, 0, 0);
		private static readonly FunctionGroupId blankBayFunctions = new FunctionGroupId("BayFPBlankFunctions", AssignerRegularity.Flip, 0, 0);
		/// <summary>
		/// Every instance adds itself in its constructor; OnFlipAllTilesToFader walks this list to
		/// set the flip state on every tile.
		/// </summary>
		private static readonly List<BookmarkInvoker> instances = new List<BookmarkInvoker>();
		/// <summary>
		/// Inclusive span of the Env regular range, e.g. a Min of 1 and a Max of 8 give 8 matrices.
		/// The matrix arrays below are indexed by matrix number minus one.
		/// </summary>
		private static readonly int matrixCount = AssignerRegularityHelper.Max(AssignerRegularity.Env) - AssignerRegularityHelper.Min(AssignerRegularity.Env) + 1;

		private readonly PaneSite[] stripSwitches = new PaneSite[TileCount];
		private readonly PaneSite[] stripEncoders = new PaneSite[TileCount];
		private readonly PaneSite[] stripFaders = new PaneSite[TileCount];
		private readonly SwitchValueEventArgs pressAndRelease = new SwitchValueEventArgs(SwitchEventType.PressedAndReleased);
		private readonly int tileId;
		private readonly int firstStrip;

		private readonly MenuEventArgs[] matrixLayers = new MenuEventArgs[matrixCount];
		private readonly int[] matrixInputs = new int[matrixCount];
		private readonly EventTriggerSwitchAssignerFunction flipToFaderFunction;
		private readonly EventTriggerSwitchAssignerFunction flipAllToFaderFunction;
		private readonly bool useSpillLayers;
		private readonly PaneSite baySwitches;
		private readonly PaneSite bayEncoder;
		private readonly PaneSite bayFader;

		private bool isFollowDetailTile;
		/// <summary>
		/// Stays -1 until the first AssignBankToTile event supplies a position.
		/// </summary>
		private int bankLayerIndex = -1;

		/// <summary>
		/// stateLock guards pendingState. Because stateChanged is an AutoResetEvent, several
		/// RequestUpdate calls made before the worker wakes collapse into one pass over the latest
		/// snapshot.
		/// </summary>
		private readonly object stateLock = new object();
		private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);
		private RegularityRegularValueEventArgs selectedPath;
		private RegularityRegularValueEventArgs selectedFxSlot;
		private AutoEventAssignerControl fxSlotListener;
		private FileEventArgs bankLayer;
		private string bankLayerName;
		bool followChannelEnabled;
		private int selectedMatrix;
		private int matrixStartLayerIndex;
		private bool fxPopupVisible;
		private bool matrixVisible;
		private bool channelPopupVisible;

		/// <summary>
		/// Written by RequestUpdate on event threads and read by the worker. It is a struct field,
		/// so it is updated in place under the lock.
		/// </summary>
		private AssignmentState pendingState;

		private bool flipToFader;
		/// <summary>
		/// Flip state saved when a new query starts and restored by OnUnQuery.
		/// </summary>
		private bool flipToFaderBeforeQuery;

		private ShowMode showMode;
		private bool queryActive;
		private readonly AutoEventAssignerControl queryPanPage;
		private readonly AutoEventAssignerControl queryGainPage;

		private readonly ReadonlyLedAssignerFunction followDetailLed;
		private readonly ReferenceDesigner queryStateFunction;
		private readonly ReferenceDesigner queryShowFadersFunction;

		/// <summary>
		/// Yields the three bay control sites in a fixed order, used when all of them are disabled
		/// together.
		/// </summary>
		private IEnumerable<PaneSite> BayControls
		{
			get
			{
				yield return baySwitches;
				yield return bayEncoder;
				yield return bayFader;
			}
		}

		private IEnumerable<PaneSite> StripControls
		{
			get { return stripSwitches.Concat(stripEncoders).Concat(stripFaders); }
		}

		/// <summary>
		/// The order matters: isFollowDetailTile is computed before the listeners that test it are
		/// registered, and the control sites exist before any event can call RequestUpdate.
		/// </summary>
		public BookmarkInvoker(int tileId, int firstStrip, int bayIndex, ToolbarSet queryProvider, bool useXMLFiles = false)
		{
			this.tileId = tileId;
			this.firstStrip = firstStrip;
			useSpillLayers = useXMLFiles;

			UpdateFollowDetailTile();
			// The follow-detail tile id can change with the hardware model, so the flag is
			// recomputed on every model change rather than only once.
			SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += OnCapabilitiesModelChanged;

			followChannelEnabled = false;
			baySwitches = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId("BayFPControls.Switches", AssignerRegularity.Matrix, bayIndex));
			bayEncoder = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId("BayFPControls.Encoder", AssignerRegularity.Matrix, bayIndex));
			bayFader = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId("BayFPControls.Fader", AssignerRegularity.Matrix, bayIndex));
			// Strip sites are looked up by absolute strip number, e.g. firstStrip 24 gives strips
			// 24 to 35.
			for (int i = 0; i < TileCount; i++)
			{
				int offset = this.firstStrip + i;
				stripSwitches[i] = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId("StripFPControls.Switches", AssignerRegularity.Group, offset));
				stripEncoders[i] = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId("StripFPControls.Encoder", AssignerRegularity.Group, offset));
				stripFaders[i] = Singleton<ToolbarStack>.Instance.ProcessQueue(new ControlGroupId("StripFPControls.Fader", AssignerRegularity.Group, offset));
			}

			flipToFaderFunction = new EventTriggerSwitchAssignerFunction("FlipToFader", AssignerRegularity.Matrix, bayIndex, 1, 
				new[]{ "F2F" }, OnFlipToFader, null,
				null, LedStatus.OFF);

			flipAllToFaderFunction = new EventTriggerSwitchAssignerFunction("FlipAllTilesToFader", AssignerRegularity.Matrix, bayIndex, 1,
				new[]{"FA2F"}, OnFlipAllTilesToFader, null, 
				null, LedStatus.OFF);

			// Query and unquery events arrive for every tile. OnQuery itself skips most of its
			// work on the tile that is being queried.
			queryProvider.OnQueryEvent += OnQuery;
			queryProvider.OnUnQueryEvent += OnUnQuery;

			followDetailLed = new ReadonlyLedAssignerFunction("TileShowFollowDetailFn", AssignerRegularity.Matrix, bayIndex);

			queryPanPage = new AutoEventAssignerControl("QueryPanPage", AssignerRegularity.UIElement);
			Assigner.TheAssigner.AssignByName(queryPanPage, "PanPage.QueryPanLeftRightFunction()", AssignerRegularity.Console, 0, 0);

			queryGainPage = new AutoEventAssignerControl("QueryGainPage", AssignerRegularity.UIElement);
			Assigner.TheAssigner.AssignByName(queryGainPage, "GainPage.QueryPanLeftRightFunction()", AssignerRegularity.Console, 0, 0);

			// Registered before the worker starts, so a flip-all press on any tile reaches this
			// one.
			instances.Add(this);

			// The worker blocks on stateChanged and does nothing until the first RequestUpdate. As
			// a background thread it does not keep the process running.
			Thread initThread = new Thread(UpdateAssignmentsThread) {
				IsBackground = true,
				Name = string.Format("FlipAndFollowGroupAssigner {0} Update Assignments Thread", tileId)
			};

			ControlProviderPaneSite.DisconnectServer();
			initThread.Start();

			var tileChanged = new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.UIElement);
			tileChanged.DisplayChanged += OnAssignBankToTile;
			Assigner.TheAssigner.AssignByName(tileChanged, "AssignBankToTile", AssignerRegularity.Matrix, bayIndex, 0);

			// Spill info only matters when SetBankLayer wraps layers in AssistantSerializer, which
			// happens under the same flag.
			if (useXMLFiles)
			{
				var spillChanged = new AutoEventAssignerControl("FlipAndFollowGroupAssigner.SpillInfo", AssignerRegularity.UIElement);
				spillChanged.DisplayChanged += OnSpillInfo;
				Assigner.TheAssigner.AssignByName(spillChanged, "SpillInfo", AssignerRegularity.Console, 0, 1);
			}

			String name = "FlipAndFollowGroupAssigner." + tileId;
			EventAssignerControl view = new AutoEventAssignerControl(name + ".ModeState", AssignerRegularity.UIElement);
			view.DisplayChanged += OnFollowChannelModeChanged;
			Assigner.TheAssigner.AssignByName(view, "FollowChannel", AssignerRegularity.Flip, 0, 0);

			view = new AutoEventAssignerControl(name + ".FXPopupVisible", AssignerRegularity.UIElement);
			view.DisplayChanged += OnFxPopupVisibleChanged;
			Assigner.TheAssigner.AssignByName(view, "FXPopup.Visible", AssignerRegularity.Flip, 0, 0);

			view = new AutoEventAssignerControl(name + ".MatrixVisible", AssignerRegularity.UIElement);
			view.DisplayChanged += OnMatrixVisibleChanged;
			Assigner.TheAssigner.AssignByName(view, "Matrix.Visible", AssignerRegularity.Flip, 0, 0);

			view = new AutoEventAssignerControl(name + ".ChannelPopupVisible", AssignerRegularity.UIElement);
			view.DisplayChanged += OnChannelPopupVisibleChanged;
			Assigner.TheAssigner.AssignByName(view, "ChannelPopup.Visible", AssignerRegularity.Flip, 0, 0);

			view = new AutoEventAssignerControl(name + ".SelectedPath", AssignerRegularity.UIElement);
			view.DisplayChanged += OnSelectedPathChanged;
			Assigner.TheAssigner.AssignByName(view, "MasterSelectedPath", AssignerRegularity.Console, 0, 0);

			// Matrix layers are looked up by the names Matrix1 to MatrixN. A missing layer is
			// logged and left null, and the worker then assigns blank switch functions while that
			// matrix is selected.
			for (int i = 0; i < matrixCount; ++i)
			{
				int matrixNum = i + 1;
				matrixLayers[i] = Singleton<ActivatorLoader>.Instance.FreeEmulator("Matrix" + matrixNum) as MenuEventArgs;
				if (matrixLayers[i] == null)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrixNum + " not found.");
				}
			}

			view = new AutoEventAssignerControl(name + ".MatrixBankToScreenListener", AssignerRegularity.UIElement);
			view.DisplayChanged += OnMatrixBankToScreen;
			Assigner.TheAssigner.AssignByName(view, "MatrixBankToScreen", AssignerRegularity.Console, 0, 0);

			// One crosspoint listener per Env regular, all routed to the same handler, which tells
			// matrices apart by the MatrixNum carried in the event.
			for (int i = AssignerRegularityHelper.Min(AssignerRegularity.Env); i <= AssignerRegularityHelper.Max(AssignerRegularity.Env); ++i)
			{
				view = new EventAssignerControl(name + ".SelectedMatrixCrosspointListener", AssignerRegularity.Env, i);
				view.DisplayChanged += OnSelectedMatrixCrosspointChanged;
				Assigner.TheAssigner.AssignByName(view, "MatrixSelectedCrosspoint", AssignerRegularity.Env, i, 0);
			}

			queryStateFunction = new ReferenceDesigner("FlipAndFollowGroupAssigner.QueryStateFunc", AssignerRegularity.Matrix, bayIndex, 0);
			queryShowFadersFunction = new ReferenceDesigner("FlipAndFollowGroupAssigner.QueryShowFadersFunc", AssignerRegularity.Matrix, bayIndex, 0);
		}

		private void UpdateFollowDetailTile()
		{
			isFollowDetailTile = tileId == ConsoleHardwareConfigStore.GetCurrentFollowDetailTileId();
		}

		private void OnCapabilitiesModelChanged(object sender, EventArgs e)
		{
			UpdateFollowDetailTile();
		}

		/// <summary>
		/// A new query (not a query update) saves the flip state and clears it. The FlipToFader
		/// setter then requests its own update if the value was true. This happens on every tile,
		/// including the queried one.
		/// </summary>
		private void OnQuery(ResourceSettings tileSettings)
		{
			if (!tileSettings.IsQueryUpdate)
			{
				// query
				flipToFaderBeforeQuery = FlipToFader;
				FlipToFader = false;
			}

			// The queried tile stops here, so its queryActive and showMode are left unchanged and
			// its strips keep their normal groups.
			if (tileSettings.QueriedTileId == this.tileId)
			{
				return;
			}

			bool showModeChanged = !(this.showMode == tileSettings.ShowMode);
			this.showMode = tileSettings.ShowMode;
			this.queryActive = true;
			this.queryStateFunction.ExitStream(trueValue, false);
			// In fader show mode both flip LEDs show steady amber whatever the flip state.
			// Otherwise they reflect FlipToFader, which is already false on a fresh query.
			if (this.showMode == ShowMode.Fader)
			{
				this.queryPanPage.Send(this.pressAndRelease);
				this.flipToFaderFunction.SendToDisplays(ledFaderMode);
				this.flipAllToFaderFunction.SendToDisplays(ledFaderMode);
				this.queryShowFadersFunction.ExitStream(trueValue, false);
			}
			else
			{
				this.queryGainPage.Send(this.pressAndRelease);

				this.flipToFaderFunction.SendToDisplays(this.FlipToFader ? ledActive : ledOff);
				this.flipAllToFaderFunction.SendToDisplays(this.FlipToFader ? ledActive : ledOff);

				this.queryShowFadersFunction.ExitStream(falseValue, false);
			}

			// A query update with an unchanged show mode needs no rebuild, because nothing this
			// tile assigns from has changed.
			if (!tileSettings.IsQueryUpdate || showModeChanged)
			{
				// query
				RequestUpdate();
			}
		}

		/// <summary>
		/// Ends the query on every tile, including the queried one. It restores the flip state
		/// saved by OnQuery and returns the show mode to Encoder before rebuilding.
		/// </summary>
		private void OnUnQuery()
		{
			queryActive = false;
			showMode = ShowMode.Encoder;
			FlipToFader = flipToFaderBeforeQuery;
			flipToFaderFunction.SendToDisplays(FlipToFader ? ledActive : ledOff);
			flipAllToFaderFunction.SendToDisplays(FlipToFader ? ledActive : ledOff);
			queryStateFunction.ExitStream(falseValue, false);
			queryShowFadersFunction.ExitStream(falseValue, false);
			RequestUpdate();
		}

		/// <summary>
		/// Follow applies only on the follow-detail tile, only with follow enabled, and only while
		/// at least one of the channel, FX or matrix popups is visible.
		/// </summary>
		private bool FollowActive
		{
			get
			{
				return this.isFollowDetailTile && this.followChannelEnabled && (this.channelPopupVisible || this.fxPopupVisible || this.matrixVisible);
			}
		}

		/// <summary>
		/// The setter does nothing when the value is unchanged, which keeps the flip-all loop from
		/// triggering repeated rebuilds. It refreshes only the per-tile flip LED; the flip-all LED
		/// is refreshed by its own handlers.
		/// </summary>
		private bool FlipToFader
		{
			get
			{
				return flipToFader;
			}
			set
			{
				if (value == flipToFader)
				{
					return;
				}

				flipToFader = value;

				LedValueEventArgs sxsLedValueEventArgs = (showMode == ShowMode.Fader) ? ledFaderMode : ledOff;

				flipToFaderFunction.SendToDisplays(FlipToFader ? ledActive : sxsLedValueEventArgs);

				trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFlipToFaderChanged {1}", tileId, FlipToFader); 
				RequestUpdate();
			}
		}

		/// <summary>
		/// Toggles this tile, then copies its new value to every instance. This instance is in the
		/// list too, but its setter returns at once because the value already matches.
		/// </summary>
		private void OnFlipAllTilesToFader()
		{
			FlipToFader = !FlipToFader;

			LedValueEventArgs sxsLedValueEventArgs = (showMode == ShowMode.Fader) ? ledFaderMode : ledOff;

			flipAllToFaderFunction.SendToDisplays(FlipToFader ? ledActive : sxsLedValueEventArgs);

			foreach (var f in instances)
			{
				f.FlipToFader = flipToFader;
			}
		}

		private void OnFlipToFader()
		{
			FlipToFader = !FlipToFader;
		}

		/// <summary>
		/// Returns true when the layer name differs by ordinal comparison. The old layer's data
		/// handler is removed before the new layer is looked up, so updates from it stop. An
		/// unknown name leaves bankLayer and bankLayerName null and still returns true, so the
		/// strips are rebuilt with blank groups. Because the name is cleared, a later call with the
		/// same unknown name tries the lookup again.
		/// </summary>
		private bool SetBankLayer(string layerName)
		{
			if (string.CompareOrdinal(bankLayerName, layerName) == 0)
			{
				return false;
			}

			if (bankLayer != null)
			{
				bankLayer.previousUserData -= OnLayerDataUpdated;
			}

			bankLayer = Singleton<ActivatorLoader>.Instance.FreeEmulator(layerName);

			if (bankLayer != null)
			{
				if (useSpillLayers)
				{
					// In spill mode the raw layer is wrapped, and the handler is attached to the
					// wrapper rather than to the raw layer.
					bankLayer = new AssistantSerializer(bankLayer);
				}

				bankLayerName = layerName;
				bankLayer.previousUserData += OnLayerDataUpdated;
			}
			else
			{
				bankLayerName = null;
				trace.TraceEvent(TraceEventType.Error, 0, "Unknown layer {0}", layerName);
			}

			return true;
		}

		/// <summary>
		/// Rebuilds only for changes that can touch this tile's window. For example, with
		/// bankLayerIndex 24, number 36 passes the first test (36 &lt;= 36), while startIndex 24
		/// passes and 23 fails. A startIndex of -1 matches any position.
		/// </summary>
		private void OnLayerDataUpdated(int number, int startIndex)
		{
			if (number <= this.bankLayerIndex + TileCount)
			{
				if (this.bankLayerIndex <= startIndex || startIndex == -1)
				{
					this.RequestUpdate();
				}
			}
		}

		/// <summary>
		/// Events that are not layer positions are ignored. Both the layer and the index are always
		/// applied, and a single update covers a change to either.
		/// </summary>
		void OnAssignBankToTile(object sender, ValueEventArgs textInfo)
		{
			var position = textInfo as LayerPositionValueEventArgs;
			if (position == null)
			{
				return;
			}

			bool layerChanged = SetBankLayer(position.LayerName);
			bool indexChanged = bankLayerIndex != position.LayerIndex;
			bankLayerIndex = position.LayerIndex;
			if (layerChanged || indexChanged)
			{
				RequestUpdate();
			}
		}

		/// <summary>
		/// Acts only when the event names the current layer and that layer is a spill wrapper;
		/// otherwise the event is dropped.
		/// </summary>
		void OnSpillInfo(object sender, ValueEventArgs e)
		{
			LayerPositionValueEventArgs layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
			if (layerPositionValueEventArgs == null)
			{
				return;
			}
			if (bankLayerName == layerPositionValueEventArgs.LayerName && bankLayer != null)
			{
				var spillLayer = bankLayer as AssistantSerializer;
				if (spillLayer != null)
				{
					spillLayer.IncreaseServer(layerPositionValueEventArgs.LayerIndex);
				}
			}
		}

		void OnFollowChannelModeChanged(object sender, ValueEventArgs e)
		{
			if (!isFollowDetailTile)
			{
				return;
			}

			LedValueEventArgs activeArgs = e as LedValueEventArgs;
			if (activeArgs == null)
			{
				return;
			}

			// Follow counts as enabled for any LED status except Flash, including OFF. The popup
			// handlers use the opposite mapping, where Flash means visible. The trace logs the
			// Flash state, which is the inverse of the enabled value.
			bool enabled = activeArgs.LedStatus != LedStatus.Flash;
			if (this.followChannelEnabled != enabled)
			{
				this.followChannelEnabled = enabled;
				if (this.isFollowDetailTile)
				{
					trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFollowChannelModeChanged {1}", tileId, activeArgs.LedStatus == LedStatus.Flash);
					RequestUpdate();
				}
			}
		}

		void OnChannelPopupVisibleChanged(object sender, ValueEventArgs e)
		{
			if (!isFollowDetailTile)
			{
				return;
			}

			var ledArgs = e as LedValueEventArgs;
			if (ledArgs == null)
			{
				return;
			}

			bool visible = ledArgs.LedStatus == LedStatus.Flash;
			if (channelPopupVisible != visible)
			{
				channelPopupVisible = visible;
				trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnChannelPopupVisibleChanged {1}", tileId, ledArgs.LedStatus == LedStatus.Flash);
				RequestUpdate();
			}
		}

		/// <summary>
		/// The FX slot listener is created on the first visibility change and kept from then on, so
		/// later changes do not register a second listener.
		/// </summary>
		void OnFxPopupVisibleChanged(object sender, ValueEventArgs e)
		{
			if (!isFollowDetailTile)
			{
				return;
			}

			LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null)
			{
				return;
			}

			bool flag = ledValueEventArgs.LedStatus == LedStatus.Flash;
			if (this.fxPopupVisible != flag)
			{
				this.fxPopupVisible = flag;
				if (this.fxSlotListener == null)
				{
					this.fxSlotListener = new AutoEventAssignerControl("FlipAndFollowGroupAssigner.SelectedFXSlot", AssignerRegularity.UIElement);
					this.fxSlotListener.DisplayChanged += OnSelectedFxSlotChanged;
					Assigner.TheAssigner.AssignByName(this.fxSlotListener, "FXSlots.SelectedRegular", AssignerRegularity.Console, 0, 0);
				}

				if (this.isFollowDetailTile)
				{
					trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFxPopupVisibleChanged {1}", tileId, ledValueEventArgs.LedStatus == LedStatus.Flash);
					RequestUpdate();
				}
			}
		}

		/// <summary>
		/// Stores a clone instead of the event's own object, and records the path even while follow
		/// is inactive so it is ready once follow starts.
		/// </summary>
		void OnSelectedPathChanged(object sender, ValueEventArgs e)
		{
			if (!isFollowDetailTile)
			{
				return;
			}

			RegularityRegularValueEventArgs path = e as RegularityRegularValueEventArgs;
			if (path == null)
			{
				return;
			}

			selectedPath = (RegularityRegularValueEventArgs)path.Clone();
			if (this.FollowActive)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnSelectedPathChanged {1} {2}", tileId, selectedPath.Regular, selectedPath.Regularity);
				RequestUpdate();
			}
		}

		/// <summary>
		/// Not gated on isFollowDetailTile, but this listener is only created from
		/// OnFxPopupVisibleChanged, which is gated.
		/// </summary>
		void OnSelectedFxSlotChanged(object sender, ValueEventArgs e)
		{
			RegularityRegularValueEventArgs registerValueEventArgs = e as RegularityRegularValueEventArgs;
			if (registerValueEventArgs == null)
			{
				return;
			}

			selectedFxSlot = (RegularityRegularValueEventArgs)registerValueEventArgs.Clone();
			if (this.FollowActive)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnSelectedFxSlotChanged {1}", tileId, selectedFxSlot.Regular);
				RequestUpdate();
			}
		}

		void OnMatrixVisibleChanged(object sender, ValueEventArgs e)
		{
			if (!isFollowDetailTile)
			{
				return;
			}
			LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
			if (ledValueEventArgs == null)
			{
				return;
			}

			bool visible = ledValueEventArgs.LedStatus == LedStatus.Flash;
			if (matrixVisible != visible)
			{
				matrixVisible = visible;
				trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnMatrixVisibleChanged {1}", tileId, ledValueEventArgs.LedStatus == LedStatus.Flash);
				RequestUpdate();
			}
		}

		void OnMatrixBankToScreen(object sender, ValueEventArgs e)
		{
			if (!isFollowDetailTile)
			{
				return;
			}

			MatrixBankValueEventArgs bankArgs = e as MatrixBankValueEventArgs;
			if (bankArgs == null)
			{
				return;
			}

			// Matrix numbers are 1-based; anything outside 1..matrixCount is logged and ignored,
			// leaving the previous selection in place.
			if (bankArgs.MatrixNum < 1 || bankArgs.MatrixNum > matrixCount)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", bankArgs.MatrixNum);
				return;
			}

			selectedMatrix = bankArgs.MatrixNum;
			matrixStartLayerIndex = bankArgs.StartLayerIndex;
			if (matrixVisible && FollowActive)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "OnMatrixBankToScreen");
				RequestUpdate();
			}
		}

		void OnSelectedMatrixCrosspointChanged(object sender, ValueEventArgs e)
		{
			if (!isFollowDetailTile)
			{
				return;
			}

			var crosspoint = e as MatrixCrosspointValueEventArgs;
			if (crosspoint == null)
			{
				return;
			}

			int num = crosspoint.MatrixNum;
			if (num < 1 || num > matrixCount)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", num);
				return;
			}

			// The input is stored for every matrix, even one that is not selected, so switching
			// matrices later picks up its last crosspoint. A rebuild happens only when the
			// selected, visible matrix changed.
			matrixInputs[num - 1] = crosspoint.InputNum;
			if (selectedMatrix == num && matrixVisible && FollowActive)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "OnSelectedMatrixCrosspointChanged");
				RequestUpdate();
			}
		}

		/// <summary>
		/// Takes a snapshot of all inputs the worker reads. The matrix fields are refreshed only
		/// while selectedMatrix is valid, and it starts at 0, so until a matrix is chosen the
		/// pending matrix fields keep their default null and zero values. The event is set outside
		/// the lock so the worker can take the lock at once.
		/// </summary>
		void RequestUpdate()
		{
			lock (this.stateLock)
			{
				this.pendingState.followActive = FollowActive;
				this.pendingState.flipToFader = FlipToFader;
				this.pendingState.matrixVisible = matrixVisible;
				if (selectedMatrix >= 1 && selectedMatrix <= matrixCount)
				{
					int index = selectedMatrix - 1;
					pendingState.matrixLayer = matrixLayers[index];
					pendingState.matrixInput = matrixInputs[index];
					pendingState.matrixStartLayerIndex = matrixStartLayerIndex;
				}
				pendingState.fxPopupVisible = fxPopupVisible;
				pendingState.selectedFxSlot = selectedFxSlot;
				pendingState.selectedPath = selectedPath;
				this.pendingState.bankLayer = bankLayer;
				this.pendingState.bankLayerIndex = this.bankLayerIndex;
				this.pendingState.queryActive = this.queryActive;
				this.pendingState.showMode = this.showMode;
			}

			this.stateChanged.Set();
		}

		/// <summary>
		/// With the matrix popup visible the strips show matrix functions instead, so the bay
		/// follows only while follow is active and the matrix is hidden.
		/// </summary>
		bool IsBayFollowing(AssignmentState state)
		{
			return state.followActive && !state.matrixVisible;
		}

		/// <summary>
		/// Example: when bay following with flipToFader true, enabled are the bay switches, the
		/// strip encoders and the bay fader, and disabled are the strip switches, the strip faders
		/// and the bay encoder. With flip off, the encoder and fader roles swap. When the bay is
		/// not following, every bay control is disabled and every strip control is enabled.
		/// </summary>
		private void UpdateControlState(AssignmentState state)
		{
			if (IsBayFollowing(state))
			{
				IEnumerable<PaneSite> encodersAndBayFader = this.stripEncoders.Concat(new[] { this.bayFader });
				IEnumerable<PaneSite> fadersAndBayEncoder = this.stripFaders.Concat(new[] { this.bayEncoder });
				IEnumerable<PaneSite> enabled = new[] { this.baySwitches };
				IEnumerable<PaneSite> disabled = this.stripSwitches;
				if (state.flipToFader)
				{
					enabled = enabled.Concat(encodersAndBayFader);
					disabled = disabled.Concat(fadersAndBayEncoder);
				}
				else
				{
					enabled = enabled.Concat(fadersAndBayEncoder);
					disabled = disabled.Concat(encodersAndBayFader);
				}

				foreach (var paneSite in disabled)
				{
					paneSite.DisableBookmark(true);
				}

				foreach (var paneSite2 in enabled)
				{
					paneSite2.DisableBookmark(false);
				}
			}
			else
			{
				foreach (var paneSite3 in this.BayControls)
				{
					paneSite3.DisableBookmark(true);
				}

				foreach (var paneSite4 in this.StripControls)
				{
					paneSite4.DisableBookmark(false);
				}
			}
		}

		/// <summary>
		/// Runs for the life of the process. The snapshot is copied under the lock and all
		/// assignment work runs outside it, so event handlers are never blocked by assignment work.
		/// </summary>
		private void UpdateAssignmentsThread()
		{
			ControlProviderPaneSite.DisconnectServer();
			var state = new AssignmentState();
			while (stateChanged.WaitOne())
			{
				try
				{
					lock (this.stateLock)
					{
						state.CopyFrom(this.pendingState);
					}
					this.followDetailLed.SendToDisplays(state.followActive ? ledActive : ledOff);
					if (IsBayFollowing(state))
					{
						FunctionGroupId functionGroupId;
						AssignerRegularity assignerRegularity = AssignerRegularity.None;
						int regular = 0;
						// While the FX popup is visible the FX slot takes precedence over the
						// selected path. If the chosen source is null the regularity stays None
						// and the bay gets the blank group.
						if (state.fxPopupVisible)
						{
							if (state.selectedFxSlot != null)
							{
								assignerRegularity = state.selectedFxSlot.Regularity;
								regular = state.selectedFxSlot.Regular;
							}
						}
						else 
						{
							if (state.selectedPath != null)
							{
								assignerRegularity = state.selectedPath.Regularity;
								regular = state.selectedPath.Regular;
							}
						}
						if (assignerRegularity != AssignerRegularity.None)
						{
							functionGroupId = new FunctionGroupId(
								state.fxPopupVisible
									? "BayFPFunctions.FX"
									: "BayFPFunctions.Path", 
									assignerRegularity, regular);
						}
						else
						{
							functionGroupId = blankBayFunctions;
						}

						this.Assign(this.baySwitches, functionGroupId);
						// The followed group goes to the bay fader when flipped and to the bay
						// encoder otherwise, matching the control that UpdateControlState leaves
						// enabled.
						this.Assign((state.flipToFader) ? this.bayFader : this.bayEncoder, functionGroupId);
					}

					// Strip i reads bank entry bankLayerIndex + i. With no bank layer, every strip
					// gets blank groups.
					int num = state.bankLayerIndex;
					for (int i = 0; i < TileCount; i++, num++)
					{
						int regular2 = 0;
						AssignerRegularity regularity = AssignerRegularity.None;
						if (state.bankLayer != null)
						{
							state.bankLayer.HideMemory(num, out regular2, out regularity);
						}

						FunctionGroupId switchFunctions;
						// All three candidate groups are built before the mode is chosen. Each one
						// falls back to the blank group when the bank entry has no regularity.
						var faderFunctions = regularity != AssignerRegularity.None ? new FunctionGroupId("StripFPFunctions.Path-Fader", regularity, regular2) : blankStripFunctions;
						var queryEncoderFunctions = regularity != AssignerRegularity.None ? new FunctionGroupId("StripFPFunctions.QueryEncoder", regularity, regular2) : blankStripFunctions;
						FunctionGroupId queryFaderFunctions = regularity != AssignerRegularity.None ? new FunctionGroupId("StripFPFunctions.QueryFader", regularity, regular2) : blankStripFunctions;
						// In matrix follow the switch group stays blank unless there is a nonzero
						// input, the layer exists and is not split, and its entry has a
						// regularity. For example, a matrixStartLayerIndex of 10 makes strip 3
						// read entry 13. The fader side still follows the bank.
						if (state.followActive && state.matrixVisible)
						{
							int regular3 = 0;
							AssignerRegularity regularity2;
							switchFunctions = ((state.matrixInput == 0) ||
							                   (state.matrixLayer == null) || state.matrixLayer.SplitControl ||
							                   !state.matrixLayer.HideMemory(state.matrixStartLayerIndex + i, out regular3, out regularity2) ||
							                   regularity2 == AssignerRegularity.None)
							                      ? blankStripFunctions
							                      : new FunctionGroupId("StripFPMatrixFunctions", regularity2, regular3,
							                                            state.matrixInput);
						}
						else if (regularity != AssignerRegularity.None)
						{
							// Query show modes: Encoder keeps the normal path group, Balance uses
							// the query encoder group, and Fader uses both query groups. An
							// unknown mode throws, which the catch below logs.
							if (state.queryActive)
							{
								switch (state.showMode)
								{
									case ShowMode.Encoder:
										switchFunctions = new FunctionGroupId("StripFPFunctions.Path", regularity, regular2);
										break;
									case ShowMode.Balance:
										switchFunctions = queryEncoderFunctions;
										break;
									case ShowMode.Fader:
										switchFunctions = queryEncoderFunctions;
										faderFunctions = queryFaderFunctions;
										break;
									default:
										throw new ArgumentOutOfRangeException();
								}
							}
							else
							{
								switchFunctions = new FunctionGroupId("StripFPFunctions.Path", regularity, regular2);
							}
						}
						else
						{
							switchFunctions = blankStripFunctions;
						}

						// While the bay follows, the strip switches and the switch-side control
						// are left as they are, because UpdateControlState disables them.
						if (!IsBayFollowing(state))
						{
							this.Assign(this.stripSwitches[i], switchFunctions);
							this.Assign((state.flipToFader) ? this.stripFaders[i] : this.stripEncoders[i], switchFunctions);
						}
						// Flip swaps the roles: with flipToFader true, the switch group goes to
						// the faders and the fader group goes to the encoders.
						this.Assign((state.flipToFader) ? this.stripEncoders[i] : this.stripFaders[i], faderFunctions);
					}
					// Enable states are applied only after every assignment in this pass.
					this.UpdateControlState(state);
				}
				catch (Exception ex)
				{
					// Logged so the loop keeps serving later updates, unless the process is
					// configured to let unhandled exceptions terminate it.
					trace.TraceEvent(TraceEventType.Critical, 0, ex.ToString());
					if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					{
						throw;
					}
				}
			}
		}

		/// <summary>
		/// A null group or a group id that cannot be resolved is logged and skipped, so that
		/// control keeps whatever it held before.
		/// </summary>
		private void Assign(PaneSite controls, FunctionGroupId functionGroupId)
		{
			if (functionGroupId == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "null functionGroupId is not valid - assign \"No Functions\" if necessary.");
				return;
			}

			ComponentSet deviceSet = Singleton<ToolbarStack>.Instance.UncheckWindow(functionGroupId);
			if (deviceSet == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "0x{0:x4} Failed to find FunctionGroup {1} {2} {3} to assign to {4} {5}", tileId, functionGroupId.Name, functionGroupId.Regularity, functionGroupId.Regular, controls.CloseConfig.Name, controls.CloseConfig.Regular);
			}
			else
			{
				Singleton<ToolbarStack>.Instance.CopyCommand(controls, deviceSet);
				trace.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} Assigned {1} {2} {3} to {4} {5}", tileId, deviceSet.ChangeDrive.Name, deviceSet.ChangeDrive.Regularity, deviceSet.ChangeDrive.Regular, controls.CloseConfig.Name, controls.CloseConfig.Regular);
			}
		}

		/// <summary>
		/// Nested function that registers a token tagged "QryS", starting from a false value. The
		/// tile drives it with ExitStream, sending true or false to reflect the query state and
		/// fader show mode.
		/// </summary>
		public class ReferenceDesigner : DiskFactory
		{
			public ReferenceDesigner(string name, AssignerRegularity regularity, int regular, int index)
				: base(queryFunction)
			{
				UnregisterTextFile(new NetworkToken(name, regularity, regular, index, new[]
				{
					"QryS"
				}, this), new ControlEventArgs(this), new XmlFileSet(this));
			}

			private static readonly BoolValueEventArgs queryFunction = BoolValueEventArgs.False;

			/// <summary>
			/// Intentionally empty, so updates through this function drive no hardware themselves.
			/// </summary>
			protected override void UpdateHardware()
			{
			}
		}

		/// <summary>
		/// A value type, so the worker's copy and pendingState are separate storage; the layer and
		/// event-argument references inside them still point to the same objects.
		/// </summary>
		private struct AssignmentState
		{
			public bool followActive;
			public bool flipToFader;
			public bool matrixVisible;
			public MenuEventArgs matrixLayer;
			public int matrixInput;
			public int matrixStartLayerIndex;
			public bool fxPopupVisible;
			public RegularityRegularValueEventArgs selectedFxSlot;
			public RegularityRegularValueEventArgs selectedPath;
			public FileEventArgs bankLayer;
			public int bankLayerIndex;
			public bool queryActive;
			public ShowMode showMode;
			/// <summary>
			/// The argument is a struct passed by value, so the copy is taken at the call, inside
			/// the caller's lock.
			/// </summary>
			public void CopyFrom(AssignmentState other)
			{
				this.followActive = other.followActive;
				this.flipToFader = other.flipToFader;
				this.matrixVisible = other.matrixVisible;
				this.matrixLayer = other.matrixLayer;
				this.matrixInput = other.matrixInput;
				this.matrixStartLayerIndex = other.matrixStartLayerIndex;
				this.fxPopupVisible = other.fxPopupVisible;
				this.selectedFxSlot = other.selectedFxSlot;
				this.selectedPath = other.selectedPath;
				this.bankLayer = other.bankLayer;
				this.bankLayerIndex = other.bankLayerIndex;
				this.queryActive = other.queryActive;
				this.showMode = other.showMode;
			}
		}
	}
}
