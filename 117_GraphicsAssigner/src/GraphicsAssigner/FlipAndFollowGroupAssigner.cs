/*
 * Drives the control assignments of one twelve-strip tile and its bay controls. Strips show an
 * assigned bank's paths, a matrix's crosspoints or query functions, and bay controls can follow a
 * selected path or FX slot. Touch-screen and query events arrive on handler methods that update
 * private fields and call UpdateState, which copies them into currentState under stateLock and
 * signals stateChanged. A background thread waits on that signal, takes a snapshot, reassigns
 * function groups to the strip and bay controls, and then sets selection on them. FlipToFader
 * swaps which of encoder and fader carries each role, and OnFlipAllTilesToFader applies it to
 * every instance at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Handles all assignments for a single flip tile.
    /// </summary>
    public partial class FlipAndFollowGroupAssigner
    {
        /// <summary>
        /// Each tile spans this many consecutive strips starting at firstStrip. It also sizes the
        /// window of bank layers the tile shows, counting up from layerIndex.
        /// </summary>
        const int StripCount = 12;

        readonly int tileId;
        readonly int firstStrip;
        readonly EventTriggerSwitchAssignerFunction flipToFaderFn;
        readonly EventTriggerSwitchAssignerFunction flipAllTilesToFaderFn;
        readonly AspectToken baySwitches;
        readonly AspectToken bayEncoder;
        readonly AspectToken bayFader;
        readonly AspectToken[] stripSwitches = new AspectToken[StripCount];
        readonly AspectToken[] stripEncoders = new AspectToken[StripCount];
        readonly AspectToken[] stripFaders = new AspectToken[StripCount];
        /// <summary>
        /// Shared event that OnQuery sends to either the pan or the gain query page.
        /// </summary>
        readonly SwitchValueEventArgs longPress = new SwitchValueEventArgs(SwitchEventType.LongPress);
        bool isFollowDetailTile;
        /// <summary>
        /// followChannelMode, the three popup flags and isFollowDetailTile together make up
        /// IsFollowActive. The popup and follow-mode handlers ignore events unless this tile is the
        /// follow-detail tile.
        /// </summary>
        bool followChannelMode;
        bool fxPopupVisible;
        bool matrixVisible;
        bool channelPopupVisible;
        bool flipToFader;
        /// <summary>
        /// Flip state saved when a fresh query starts, and restored by OnUnQuery.
        /// </summary>
        bool lastFlipToFader;
        ShowMode showMode;
        bool isQueried;
        readonly AutoEventAssignerControl queryPanPage;
        readonly AutoEventAssignerControl queryGainPage;
        readonly bool useSpill;
        CommandSettings bank;
        string bankName;
        int selectedMatrix;
        int matrixStartLayer;
        readonly ReadonlyLedAssignerFunction tileShowFollowDetailFn;
        readonly QueryStateFunction queryStateFn;
        readonly QueryStateFunction queryShowFadersFn;
        /// <summary>
        /// Stays -1 until OnAssignBankToTile supplies a position.
        /// </summary>
        int layerIndex = -1;
        RegularityRegularValueEventArgs selectedPath;
        RegularityRegularValueEventArgs selectedFxSlot;
        AutoEventAssignerControl selectedFxSlotListener;
        /// <summary>
        /// matrices and inputNums are indexed by matrix number minus one. inputNums keeps the last
        /// crosspoint input for each matrix, even while that matrix isn't the selected one.
        /// </summary>
        readonly DriveFactory[] matrices = new DriveFactory[MatrixCount];
        readonly int[] inputNums = new int[MatrixCount];
        /// <summary>
        /// stateLock guards currentState. stateChanged auto-resets, so several UpdateState calls
        /// made before the worker wakes collapse into one pass that uses the newest snapshot.
        /// </summary>
        readonly object stateLock = new object();
        readonly AutoResetEvent stateChanged = new AutoResetEvent(false);

        /// <summary>
        /// Create an instance of this class. 
        /// </summary>
        /// <param name="tileId">The tile handled by this instance.</param>
        /// <param name="firstStrip">The first strip of the tile.</param>
        /// <param name="bay">The bay whose controls are used.</param>
        /// <param name="tileQuery">Source of the query events.</param>
        /// <param name="useSpill">If true then bank changes go through a spill helper.</param>
        public FlipAndFollowGroupAssigner(int tileId, int firstStrip, int bay, PaneFactory tileQuery, bool useSpill = false)
        {
            this.tileId = tileId;
            this.firstStrip = firstStrip;
            this.useSpill = useSpill;

            // Evaluated here and again every time the console model changes, because the
            // follow-detail tile id is read from the hardware configuration.
            UpdateIsFollowDetailTile();
            SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += OnCurrentModelChanged;

            followChannelMode = false;

            // Bay controls are opened with MustMatch on the bay number. The strip controls below
            // are opened with Regular on each absolute strip number, from firstStrip to firstStrip
            // + 11.
            baySwitches = PackageQueue.Instance.OpenVector(new ControlGroupId("BayFPControls.Switches", AssignerRegularity.MustMatch, bay, 0));
            bayEncoder = PackageQueue.Instance.OpenVector(new ControlGroupId("BayFPControls.Encoder", AssignerRegularity.MustMatch, bay, 0));
            bayFader = PackageQueue.Instance.OpenVector(new ControlGroupId("BayFPControls.Fader", AssignerRegularity.MustMatch, bay, 0));

            for (int jj = 0; jj < StripCount; ++jj)
            {
                int ii = firstStrip + jj;
                stripSwitches[jj] = PackageQueue.Instance.OpenVector(new ControlGroupId("StripFPControls.Switches", AssignerRegularity.Regular, ii, 0));
                stripEncoders[jj] = PackageQueue.Instance.OpenVector(new ControlGroupId("StripFPControls.Encoder", AssignerRegularity.Regular, ii, 0));
                stripFaders[jj] = PackageQueue.Instance.OpenVector(new ControlGroupId("StripFPControls.Fader", AssignerRegularity.Regular, ii, 0));
            }

            // Both buttons start with their LED off. OnFlipToFader toggles only this tile, while
            // OnFlipAllTilesToFader toggles every registered tile.
            flipToFaderFn = new EventTriggerSwitchAssignerFunction("FlipToFader", AssignerRegularity.MustMatch, bay, 1, new[] { "F2F" }, OnFlipToFader, triggeredLed: LedStatus.Off);
            flipAllTilesToFaderFn = new EventTriggerSwitchAssignerFunction("FlipAllTilesToFader", AssignerRegularity.MustMatch, bay, 1, new[] { "FA2F" }, OnFlipAllTilesToFader, triggeredLed: LedStatus.Off);

            // Query and unquery events from the shared pane source drive isQueried, showMode and
            // the query functions.
            tileQuery.OnQueryEvent += OnQuery;
            tileQuery.OnUnQueryEvent += OnUnQuery;

            tileShowFollowDetailFn = new ReadonlyLedAssignerFunction("TileShowFollowDetailFn", AssignerRegularity.MustMatch, bay, 0, LedStatus.Off);
            queryPanPage = new AutoEventAssignerControl("QueryPanPage", AssignerRegularity.MyPackage);
            Assigner.TheAssigner.AssignByName(queryPanPage, "PanPage.QueryPanLeftRightFunction()", AssignerRegularity.MatchOrLower, 0, 0, AssignerFunctionLocation.TouchScreen);
            queryGainPage = new AutoEventAssignerControl("QueryGainPage", AssignerRegularity.MyPackage);
            Assigner.TheAssigner.AssignByName(queryGainPage, "GainPage.QueryPanLeftRightFunction()", AssignerRegularity.MatchOrLower, 0, 0, AssignerFunctionLocation.TouchScreen);

            // Added to the static list so that OnFlipAllTilesToFader can reach every tile.
            AllTiles.Add(this);

            // Runs as a background thread, so it does not keep the process alive.
            // UpdateAssignmentsThread blocks until the first UpdateState signal.
            var assignThread = new Thread(UpdateAssignmentsThread)
            {
                IsBackground = true,
                Name = string.Format("FlipAndFollowGroupAssigner {0} Update Assignments Thread", tileId)
            };

            Utils.CommandTableAspectToken.ExitXmlFile();
            assignThread.Start();

            var assignBankListener = new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.MyPackage);
            assignBankListener.DisplayChanged += OnAssignBankToTile;
            Assigner.TheAssigner.AssignByName(assignBankListener, "AssignBankToTile", AssignerRegularity.MustMatch, bay, 0, AssignerFunctionLocation.TouchScreen);

            // The spill listener exists only when useSpill is set, which matches SetBank wrapping
            // the bank in a SolutionHelper. OnSpillInfoChanged acts only on that wrapper.
            if (useSpill)
            {
                var spillInfoListener = new AutoEventAssignerControl("FlipAndFollowGroupAssigner.SpillInfo", AssignerRegularity.MyPackage);
                spillInfoListener.DisplayChanged += OnSpillInfoChanged;
                Assigner.TheAssigner.AssignByName(spillInfoListener, "SpillInfo", AssignerRegularity.MatchOrLower, 0, 1, AssignerFunctionLocation.TouchScreen);
            }

            // Listener names include the tile id, so each instance registers distinct listeners.
            var followPrefix = "FlipAndFollowGroupAssigner." + tileId.ToString();

            var followChanListener = new AutoEventAssignerControl(followPrefix + ".ModeState", AssignerRegularity.MyPackage);
            followChanListener.DisplayChanged += OnFollowChannelModeChanged;
            Assigner.TheAssigner.AssignByName(followChanListener, "FollowChannel", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.TouchScreen);

            var fxPopupListener = new AutoEventAssignerControl(followPrefix + ".FXPopupVisible", AssignerRegularity.MyPackage);
            fxPopupListener.DisplayChanged += OnFxPopupVisibleChanged;
            Assigner.TheAssigner.AssignByName(fxPopupListener, "FXPopup.Visible", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.TouchScreen);

            var matrixVisibleListener = new AutoEventAssignerControl(followPrefix + ".MatrixVisible", AssignerRegularity.MyPackage);
            matrixVisibleListener.DisplayChanged += OnMatrixVisibleChanged;
            Assigner.TheAssigner.AssignByName(matrixVisibleListener, "Matrix.Visible", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.TouchScreen);

            var channelPopupListener = new AutoEventAssignerControl(followPrefix + ".ChannelPopupVisible", AssignerRegularity.MyPackage);
            channelPopupListener.DisplayChanged += OnChannelPopupVisibleChanged;
            Assigner.TheAssigner.AssignByName(channelPopupListener, "ChannelPopup.Visible", AssignerRegularity.Global, 0, 0, AssignerFunctionLocation.TouchScreen);

            var selectedPathListener = new AutoEventAssignerControl(followPrefix + ".SelectedPath", AssignerRegularity.MyPackage);
            selectedPathListener.DisplayChanged += OnSelectedPathChanged;
            Assigner.TheAssigner.AssignByName(selectedPathListener, "MasterSelectedPath", AssignerRegularity.MatchOrLower, 0, 0, AssignerFunctionLocation.TouchScreen);

            // Looks up the connections Matrix1 to MatrixN. A missing one is logged and left null,
            // and the worker then gives blank switch functions whenever that matrix is selected.
            for (int ii = 0; ii < MatrixCount; ++ii )
            {
                int num = ii + 1;

                matrices[ii] = CommandManager.Instance.FindConnection("Matrix" + num) as DriveFactory;

                if (matrices[ii] == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + num + " not found.");
                }
            }

            var matrixInfoListener = new AutoEventAssignerControl(followPrefix + ".MatrixBankToScreenListener", AssignerRegularity.MyPackage);
            matrixInfoListener.DisplayChanged += OnMatrixBankToScreen;
            Assigner.TheAssigner.AssignByName(matrixInfoListener, "MatrixBankToScreen", AssignerRegularity.MatchOrLower, 0, 0, AssignerFunctionLocation.TouchScreen);

            // Creates one crosspoint listener per regular in the Matrix regularity range. All of
            // them feed the same handler, which routes each event by the MatrixNum it carries.
            for (int ii = AssignerRegularityHelper.Min(AssignerRegularity.Matrix); ii <= AssignerRegularityHelper.Max(AssignerRegularity.Matrix); ++ii)
            {
                var matrixSelectChangedListener = new EventAssignerControl(followPrefix + ".SelectedMatrixCrosspointListener", AssignerRegularity.Matrix, ii, 0);
                matrixSelectChangedListener.DisplayChanged += OnSelectedMatrixCrosspointChanged;
                Assigner.TheAssigner.AssignByName(matrixSelectChangedListener, "MatrixSelectedCrosspoint", AssignerRegularity.Matrix, ii, 0, AssignerFunctionLocation.TouchScreen);
            }

            queryStateFn = new QueryStateFunction("FlipAndFollowGroupAssigner.QueryStateFunc", AssignerRegularity.MustMatch, bay, 0);
            queryShowFadersFn = new QueryStateFunction("FlipAndFollowGroupAssigner.QueryShowFadersFunc", AssignerRegularity.MustMatch, bay, 0);
        }

        static readonly SeverityTraceSource Log = new SeverityTraceSource("FlipAndFollowGroupAssigner", SourceLevels.Information, true, false);

        static readonly BoolValueEventArgs TrueValue = new BoolValueEventArgs(true);
        static readonly BoolValueEventArgs FalseValue = new BoolValueEventArgs(false);
        static readonly LedValueEventArgs LedOnGreen = new LedValueEventArgs(LedStatus.On, LedColourType.Green, LedColourType.None);
        static readonly LedValueEventArgs LedBlinkingAmber = new LedValueEventArgs(LedStatus.BlinkingSlow, LedColourType.Amber, LedColourType.None);
        static readonly LedValueEventArgs LedOff = new LedValueEventArgs(LedStatus.Off, LedColourType.None, LedColourType.None);
        static readonly FunctionGroupId StripBlankFunctions = new FunctionGroupId("StripFPBlankFunctions", AssignerRegularity.Global, 0, 0);
        static readonly FunctionGroupId BayBlankFunctions = new FunctionGroupId("BayFPBlankFunctions", AssignerRegularity.Global, 0, 0);

        static readonly List<FlipAndFollowGroupAssigner> AllTiles = new List<FlipAndFollowGroupAssigner>();

        /// <summary>
        /// Number of regulars in the Matrix regularity, counting both ends; a range of 1 to 4, for
        /// example, gives 4.
        /// </summary>
        static readonly int MatrixCount = AssignerRegularityHelper.Max(AssignerRegularity.Matrix) - AssignerRegularityHelper.Min(AssignerRegularity.Matrix) + 1;

        /// <summary>
        /// Strip controls grouped by kind: all switches first, then all encoders, then all faders.
        /// </summary>
        IEnumerable<AspectToken> StripControls
        {
            get
            {
                return stripSwitches.Concat(stripEncoders).Concat(stripFaders);
            }
        }

        IEnumerable<AspectToken> BayControls
        {
            get
            {
                yield return baySwitches;
                yield return bayEncoder;
                yield return bayFader;
            }
        }

        /// <summary>
        /// True only when this tile's id equals the configured follow-detail tile id. It gates most
        /// touch-screen handlers and IsFollowActive.
        /// </summary>
        void UpdateIsFollowDetailTile()
        {
            isFollowDetailTile = tileId == ConsoleHardwareConfigStore.GetCurrentFollowDetailTileId();
        }

        void OnCurrentModelChanged(object sender, EventArgs args)
        {
            UpdateIsFollowDetailTile();
        }

        /// <summary>
        /// User has selected this tile group to show either in Flip or Follow mode.
        /// (Or we're handling a queue update and ShowMode may have changed.)
        /// </summary>
        void OnQuery(StreamLoader args)
        {
            // A fresh query, as opposed to a query update, saves the current flip state and forces
            // flip off. The setter pushes the LED and calls UpdateState only if the value actually
            // changed.
            if (!args.IsQueryUpdate)
            {
                lastFlipToFader = FlipToFader;
                FlipToFader = false;
            }

            // If the query names this tile itself, only the flip reset above applies and the query
            // state stays as it was.
            if (args.QueriedTileId == tileId)
            {
                return;
            }

            // Captured before showMode is overwritten, so that a query update reschedules
            // assignments only when the mode really changed.
            bool showModeChange = showMode != args.ShowMode;
            showMode = args.ShowMode;

            isQueried = true;
            queryStateFn.SortDatabase(TrueValue, false);

            // FollowDetail long-presses the pan page's query function and blinks both flip LEDs
            // amber. Other modes long-press the gain page and show the LEDs green or off according
            // to flip state.
            if (showMode == ShowMode.FollowDetail)
            {
                queryPanPage.Send(longPress);
                flipToFaderFn.SendToDisplays(LedBlinkingAmber);
                flipAllTilesToFaderFn.SendToDisplays(LedBlinkingAmber);
                queryShowFadersFn.SortDatabase(TrueValue, false);
            }
            else
            {
                queryGainPage.Send(longPress);
                flipToFaderFn.SendToDisplays(FlipToFader ? LedOnGreen : LedOff);
                flipAllTilesToFaderFn.SendToDisplays(FlipToFader ? LedOnGreen : LedOff);
                queryShowFadersFn.SortDatabase(FalseValue, false);
            }

            // For example, an update that keeps the same mode skips UpdateState, while a fresh
            // query or a change from Flip to FollowDetail triggers it.
            if (!args.IsQueryUpdate || showModeChange)
            {
                UpdateState();
            }
        }

        /// <summary>
        /// Clears query state and restores the flip state saved by the last fresh query. Setting
        /// FlipToFader may already call UpdateState, and the final call makes sure isQueried and
        /// showMode reach the worker even when flip is unchanged.
        /// </summary>
        void OnUnQuery()
        {
            isQueried = false;
            showMode = ShowMode.Off;
            FlipToFader = lastFlipToFader;
            // Only the single-tile flip LED is refreshed here; the all-tiles LED keeps its last
            // value.
            flipToFaderFn.SendToDisplays(FlipToFader ? LedOnGreen : LedOff);

            queryStateFn.SortDatabase(FalseValue, false);
            queryShowFadersFn.SortDatabase(FalseValue, false);

            UpdateState();
        }

        /// <summary>
        /// Follow is active when this is the follow-detail tile, follow channel mode is on, and at
        /// least one of the channel, FX or matrix popups is visible.
        /// </summary>
        bool IsFollowActive
        {
            get
            {
                return isFollowDetailTile && followChannelMode && (channelPopupVisible || fxPopupVisible || matrixVisible);
            }
        }

        bool FlipToFader
        {
            get
            {
                return flipToFader;
            }
            set
            {
                // Equal values return early. This also stops OnFlipAllTilesToFader from re-running
                // updates on tiles that are already in the target state.
                if (value == flipToFader)
                {
                    return;
                }

                flipToFader = value;

                // When flip is on the LED is green. When it is off, the LED blinks amber in
                // FollowDetail mode and is off in any other mode.
                var tmp = showMode == ShowMode.FollowDetail ? LedBlinkingAmber : LedOff;
                flipToFaderFn.SendToDisplays(FlipToFader ? LedOnGreen : tmp);
                Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFlipToFaderChanged {1}", tileId, FlipToFader);
                UpdateState();
            }
        }

        /// <summary>
        /// Toggles this tile first, then copies the new value into every registered tile; the
        /// setter's equality check skips this tile on the second pass. Only this tile's all-tiles
        /// LED is updated.
        /// </summary>
        void OnFlipAllTilesToFader()
        {
            FlipToFader = !FlipToFader;

            var tmp = showMode == ShowMode.FollowDetail ? LedBlinkingAmber : LedOff;
            flipAllTilesToFaderFn.SendToDisplays(FlipToFader ? LedOnGreen : tmp);

            foreach (var tile in AllTiles)
            {
                tile.FlipToFader = flipToFader;
            }
        }

        void OnFlipToFader()
        {
            FlipToFader = !FlipToFader;
        }

        /// <summary>
        /// Returns false only when the name equals the current bankName. Otherwise it unhooks the
        /// old bank's change event, looks up the new connection and wraps it when useSpill is set.
        /// An unknown name clears bank and bankName but still returns true, so the caller refreshes
        /// the strips to blank.
        /// </summary>
        bool SetBank(string newMatrixBank)
        {
            if (bankName == newMatrixBank)
            {
                return false;
            }

            if (bank != null)
            {
                bank.propStoreSet -= OnBankChanged;
            }
            bank = CommandManager.Instance.FindConnection(newMatrixBank);

            if (bank != null)
            {
                if (useSpill)
                {
                    bank = new SolutionHelper(bank);
                }

                bankName = newMatrixBank;
                // Subscribes on the object stored in bank, which is the SolutionHelper wrapper
                // when useSpill is set.
                bank.propStoreSet += OnBankChanged;
            }
            else
            {
                bankName = null;
                Log.TraceEvent(TraceEventType.Error, 0, "Unknown layer {0}", newMatrixBank);
            }

            return true;
        }

        /// <summary>
        /// Refreshes only when the changed layer range overlaps this tile's window, layerIndex to
        /// layerIndex + StripCount; an endLayer of -1 counts as open-ended. For example, layerIndex
        /// 24 gives a window ending at 36: a change from 30 to 40 passes both tests, while a change
        /// from 40 to 50 fails the first.
        /// </summary>
        void OnBankChanged(int startLayer, int endLayer)
        {
            if (startLayer <= layerIndex + StripCount)
            {
                if (layerIndex <= endLayer || endLayer == -1)
                {
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Expects a LayerPositionValueEventArgs and ignores any other value. Both the bank name
        /// and the start layer come from it, and a single UpdateState covers either change.
        /// </summary>
        void OnAssignBankToTile(object sender, ValueEventArgs e)
        {
            var eventArgs = e as LayerPositionValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            bool doUpdate = SetBank(eventArgs.LayerName);

            bool changed = layerIndex != eventArgs.LayerIndex;
            layerIndex = eventArgs.LayerIndex;

            if (doUpdate || changed)
            {
                UpdateState();
            }
        }

        /// <summary>
        /// Forwards the spill layer index to the SolutionHelper wrapper, but only when the event
        /// names the bank this tile already holds.
        /// </summary>
        void OnSpillInfoChanged(object sender, ValueEventArgs e)
        {
            var eventArgs = e as LayerPositionValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            if (bankName == eventArgs.LayerName && bank != null)
            {
                var solution = bank as SolutionHelper;
                if (solution != null)
                {
                    solution.SearchMenu(eventArgs.LayerIndex);
                }
            }
        }

        /// <summary>
        /// On Follow mode channel change.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnFollowChannelModeChanged(object sender, ValueEventArgs e)
        {
            if (!isFollowDetailTile)
            {
                return;
            }

            var eventArgs = e as LedValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            // followChannelMode becomes true when the LED status is anything other than On. The
            // log line prints whether the status is On.
            bool isFollow = eventArgs.LedStatus != LedStatus.On;
            if (followChannelMode != isFollow)
            {
                followChannelMode = isFollow;
                if (isFollowDetailTile)
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFollowChannelModeChanged {1}", tileId, eventArgs.LedStatus == LedStatus.On);
                    UpdateState();
                }
            }
        }

        void OnChannelPopupVisibleChanged(object sender, ValueEventArgs e)
        {
            if (!isFollowDetailTile)
            {
                return;
            }

            var eventArgs = e as LedValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            bool d = eventArgs.LedStatus == LedStatus.On;
            if (channelPopupVisible != d)
            {
                channelPopupVisible = d;
                Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnChannelPopupVisibleChanged {1}", tileId, eventArgs.LedStatus == LedStatus.On);
                UpdateState();
            }
        }

        void OnFxPopupVisibleChanged(object sender, ValueEventArgs e)
        {
            if (!isFollowDetailTile)
            {
                return;
            }

            var eventArgs = e as LedValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            bool newPopupFx = eventArgs.LedStatus == LedStatus.On;
            if (fxPopupVisible != newPopupFx)
            {
                fxPopupVisible = newPopupFx;

                // The FX slot listener is created on the first FX visibility change and kept
                // afterwards, so OnSelectedFxSlotChanged receives nothing before that.
                if (selectedFxSlotListener == null)
                {
                    selectedFxSlotListener = new AutoEventAssignerControl("FlipAndFollowGroupAssigner.SelectedFXSlot", AssignerRegularity.MyPackage);
                    selectedFxSlotListener.DisplayChanged += OnSelectedFxSlotChanged;
                    Assigner.TheAssigner.AssignByName(selectedFxSlotListener, "FXSlots.SelectedRegular", AssignerRegularity.MatchOrLower, 0, 0, AssignerFunctionLocation.TouchScreen);
                }

                if (isFollowDetailTile)
                {
                    Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFxPopupVisibleChanged {1}", tileId, eventArgs.LedStatus == LedStatus.On);
                    UpdateState();
                }
            }
        }

        /// <summary>
        /// Stores a clone of the path whenever this is the follow-detail tile, even while follow is
        /// inactive, so the next UpdateState carries it once follow turns on.
        /// </summary>
        void OnSelectedPathChanged(object sender, ValueEventArgs e)
        {
            if (!isFollowDetailTile)
            {
                return;
            }

            var eventArgs = e as RegularityRegularValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            selectedPath = (RegularityRegularValueEventArgs)eventArgs.Clone();

            if (IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnSelectedPathChanged {1} {2}", tileId, selectedPath.Regular, selectedPath.Regularity);
                UpdateState();
            }
        }

        /// <summary>
        /// Stores the slot without checking isFollowDetailTile, and refreshes only when follow is
        /// active.
        /// </summary>
        void OnSelectedFxSlotChanged(object sender, ValueEventArgs e)
        {
            var eventArgs = e as RegularityRegularValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            selectedFxSlot = (RegularityRegularValueEventArgs)eventArgs.Clone();

            if (IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnSelectedFxSlotChanged {1}", tileId, selectedFxSlot.Regular);

                UpdateState();
            }
        }

        void OnMatrixVisibleChanged(object sender, ValueEventArgs e)
        {
            if (!isFollowDetailTile)
            {
                return;
            }

            var eventArgs = e as LedValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            bool newMatrixVisible = eventArgs.LedStatus == LedStatus.On;
            if (matrixVisible != newMatrixVisible)
            {
                matrixVisible = newMatrixVisible;
                Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnMatrixVisibleChanged {1}", tileId, eventArgs.LedStatus == LedStatus.On);
                UpdateState();
            }
        }

        /// <summary>
        /// Rejects matrix numbers outside 1 to MatrixCount. Otherwise it records which matrix is
        /// shown and its start layer, and refreshes only when the matrix view is visible and follow
        /// is active.
        /// </summary>
        void OnMatrixBankToScreen(object sender, ValueEventArgs e)
        {
            if (!isFollowDetailTile)
            {
                return;
            }

            var eventArgs = e as MatrixBankValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            if (eventArgs.MatrixNum < 1 || eventArgs.MatrixNum > MatrixCount)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", eventArgs.MatrixNum);
                return;
            }

            selectedMatrix = eventArgs.MatrixNum;
            matrixStartLayer = eventArgs.StartLayerIndex;

            if (matrixVisible && IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "OnMatrixBankToScreen");
                UpdateState();
            }
        }

        /// <summary>
        /// Stores the input for the event's matrix whichever matrix is shown, but refreshes only if
        /// it is the shown one. For example, MatrixNum 3 writes inputNums[2].
        /// </summary>
        void OnSelectedMatrixCrosspointChanged(object sender, ValueEventArgs e)
        {
            if (!isFollowDetailTile)
            {
                return;
            }

            var eventArgs = e as MatrixCrosspointValueEventArgs;
            if (eventArgs == null)
            {
                return;
            }

            int matrixNum = eventArgs.MatrixNum;
            if (matrixNum < 1 || matrixNum > MatrixCount)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }

            inputNums[matrixNum - 1] = eventArgs.InputNum;
            if (matrixNum == selectedMatrix && matrixVisible && IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "OnSelectedMatrixCrosspointChanged");
                UpdateState();
            }
        }

        /// <summary>
        /// Copies all inputs into currentState under stateLock, then signals the worker outside the
        /// lock. Matrix fields are overwritten only when selectedMatrix is between 1 and
        /// MatrixCount. Before any OnMatrixBankToScreen they therefore keep their defaults of a
        /// null matrix and input 0, which the worker turns into blank switch functions.
        /// </summary>
        void UpdateState()
        {
            lock (stateLock)
            {
                currentState.Active = IsFollowActive;
                currentState.FlipToFader = FlipToFader;
                currentState.MatrixVisible = matrixVisible;
                if (selectedMatrix >= 1 && selectedMatrix <= MatrixCount)
                {
                    int matrixIndex = selectedMatrix - 1;
                    currentState.Matrix = matrices[matrixIndex];
                    currentState.MatrixInput = inputNums[matrixIndex];
                    currentState.MatrixStartLayer = matrixStartLayer;
                }
                currentState.FxPopupVisible = fxPopupVisible;
                currentState.SelectedFxSlot = selectedFxSlot;
                currentState.SelectedPath = selectedPath;
                currentState.Bank = bank;
                currentState.LayerIndex = layerIndex;
                currentState.IsQueried = isQueried;
                currentState.ShowMode = showMode;
            }
            stateChanged.Set();
        }

        /// <summary>
        /// Bay controls follow the selected path or FX slot only while follow is active and the
        /// matrix view is hidden. With the matrix view shown, the strips show crosspoints instead.
        /// </summary>
        bool AssignBayToFollow(State state)
        {
            return state.Active && !state.MatrixVisible;
        }

        /// <summary>
        /// Splits controls into two sets, calling GenerateSelection(true) on the first and then
        /// GenerateSelection(false) on the second. When the bay follows with FlipToFader false, the
        /// true set is the strip switches, strip encoders and bay fader. The false set is the bay
        /// switches, strip faders and bay encoder, and flip swaps the encoder and fader members.
        /// Otherwise all bay controls get true and all strip controls get false.
        /// </summary>
        void UpdateSelection(State state)
        {
            if (AssignBayToFollow(state))
            {
                var rule1 = stripEncoders.Concat(new[] { bayFader });
                var rule2 = stripFaders.Concat(new[] { bayEncoder });

                IEnumerable<AspectToken> p1 = new[] { baySwitches };
                IEnumerable<AspectToken> p2 = stripSwitches;

                if (state.FlipToFader)
                {
                    p1 = p1.Concat(rule1); 
                    p2 = p2.Concat(rule2);
                }
                else
                {
                    p1 = p1.Concat(rule2);
                    p2 = p2.Concat(rule1);
                }

                foreach (var aspect in p2)
                {
                    aspect.GenerateSelection(true);
                }

                foreach (var aspect in p1)
                {
                    aspect.GenerateSelection(false);
                }
            }
            else
            {
                foreach (var aspect in BayControls)
                {
                    aspect.GenerateSelection(true);
                }

                foreach (var aspect in StripControls)
                {
                    aspect.GenerateSelection(false);
                }
            }
        }

        /// <summary>
        /// Loops for the life of the thread. Each wake copies currentState under the lock, then
        /// makes all assignment calls without holding it, so handlers calling UpdateState are not
        /// blocked meanwhile.
        /// </summary>
        void UpdateAssignmentsThread()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();

            var lastState = new State();

            while (stateChanged.WaitOne())
            {
                try
                {
                    lock (stateLock)
                    {
                        lastState.CopyFrom(currentState);
                    }

                    // The tile's follow LED shows green while follow is active, even when the
                    // matrix view is shown.
                    var tileFollowLed = lastState.Active ? LedOnGreen : LedOff;
                    tileShowFollowDetailFn.SendToDisplays(tileFollowLed);

                    // The bay uses the FX slot when the FX popup is visible and the selected path
                    // otherwise. If none has arrived yet, or its regularity is MinMatch, the bay
                    // gets blank functions. The same group goes to the bay switches and to either
                    // the bay fader under flip or the bay encoder without it.
                    if (AssignBayToFollow(lastState))
                    {
                        var activeFx = lastState.FxPopupVisible;
                        string name;
                        var regularity = AssignerRegularity.MinMatch;
                        int regular = 0;

                        if (activeFx)
                        {
                            name = "BayFPFunctions.FX";
                            if (lastState.SelectedFxSlot != null)
                            {
                                regularity = lastState.SelectedFxSlot.Regularity;
                                regular = lastState.SelectedFxSlot.Regular;
                            }
                        }
                        else
                        {
                            name = "BayFPFunctions.Path";
                            if (lastState.SelectedPath != null)
                            {
                                regularity = lastState.SelectedPath.Regularity;
                                regular = lastState.SelectedPath.Regular;
                            }
                        }

                        var bayFunctions = regularity != AssignerRegularity.MinMatch ? new FunctionGroupId(name, regularity, regular, 0) : BayBlankFunctions;
                        Assign(baySwitches, bayFunctions);
                        Assign(lastState.FlipToFader ? bayFader : bayEncoder, bayFunctions);
                    }

                    // Strip ii reads bank layer LayerIndex + ii; for example, LayerIndex 24 covers
                    // layers 24 to 35.
                    int layer = lastState.LayerIndex;

                    for (int ii = 0; ii < StripCount; ++ii)
                    {
                        int pathRegular = 0;
                        AssignerRegularity pathRegularity = AssignerRegularity.MinMatch;
                        // Without a bank, pathRegularity stays MinMatch, so pathFader,
                        // queryEncoder and queryFader are all blank.
                        if (lastState.Bank != null)
                        {
                            // A MinMatch regularity returned for this layer is treated as no path.
                            lastState.Bank.UpdateServer(layer, out pathRegular, out pathRegularity);
                        }

                        var pathFader = pathRegularity != AssignerRegularity.MinMatch ? new FunctionGroupId("StripFPFunctions.Path-Fader", pathRegularity, pathRegular, 0) : StripBlankFunctions;
                        var queryEncoder = pathRegularity != AssignerRegularity.MinMatch ? new FunctionGroupId("StripFPFunctions.QueryEncoder", pathRegularity, pathRegular, 0) : StripBlankFunctions;
                        var queryFader = pathRegularity != AssignerRegularity.MinMatch ? new FunctionGroupId("StripFPFunctions.QueryFader", pathRegularity, pathRegular, 0) : StripBlankFunctions;

                        FunctionGroupId switchFunctions;
                        // The matrix view overrides the path switches: strip ii gets the matrix
                        // entry at MatrixStartLayer + ii for the current input. It is blank when
                        // the input is 0, the matrix is null, the matrix reports ResolveServer,
                        // the lookup fails, or the lookup yields MinMatch.
                        if (lastState.Active && lastState.MatrixVisible)
                        {
                            int regular;
                            AssignerRegularity regularity;

                            if (lastState.MatrixInput != 0 &&
                                lastState.Matrix != null && 
                                !lastState.Matrix.ResolveServer &&
                                lastState.Matrix.UpdateServer(lastState.MatrixStartLayer + ii, out regular, out regularity) &&
                                regularity != AssignerRegularity.MinMatch)
                            {
                                switchFunctions = new FunctionGroupId("StripFPMatrixFunctions", regularity, regular, lastState.MatrixInput);
                            }
                            else
                            {
                                switchFunctions = StripBlankFunctions;
                            }
                        }
                        else if (pathRegularity != AssignerRegularity.MinMatch)
                        {
                            // When queried, Flip puts the query encoder on the switch-side
                            // controls, and FollowDetail also replaces the path fader with the
                            // query fader. Off mode and the unqueried state use the plain path
                            // functions. An unknown ShowMode throws, and the catch below logs it.
                            if (lastState.IsQueried)
                            {
                                switch (lastState.ShowMode)
                                {
                                    case ShowMode.Off:
                                        switchFunctions = new FunctionGroupId("StripFPFunctions.Path", pathRegularity, pathRegular, 0);
                                        break;

                                    case ShowMode.Flip:
                                        switchFunctions = queryEncoder;
                                        break;

                                    case ShowMode.FollowDetail:
                                        switchFunctions = queryEncoder;
                                        pathFader = queryFader;
                                        break;

                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                switchFunctions = new FunctionGroupId("StripFPFunctions.Path", pathRegularity, pathRegular, 0);
                            }
                        }
                        else
                        {
                            switchFunctions = StripBlankFunctions;
                        }

                        // While the bay follows, each strip's switches and switch-side control
                        // keep their previous assignment; only the fader-side control is
                        // reassigned.
                        if (!AssignBayToFollow(lastState))
                        {
                            Assign(stripSwitches[ii], switchFunctions);
                            Assign(lastState.FlipToFader ? stripFaders[ii] : stripEncoders[ii], switchFunctions);
                        }

                        // Flip swaps the roles: with FlipToFader true, for example, pathFader goes
                        // on the encoder and the switch functions go on the fader.
                        Assign(lastState.FlipToFader ? stripEncoders[ii] : stripFaders[ii], pathFader);

                        ++layer;
                    }

                    UpdateSelection(lastState);
                }
                catch (Exception e)
                {
                    // Any failure is logged as Critical and the loop waits for the next signal.
                    // When ProcessUtil says unhandled exceptions terminate the process, the
                    // exception is rethrown instead and the thread ends.
                    Log.TraceEvent(TraceEventType.Critical, 0, e.ToString());
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the function group definition and applies it to the control through
        /// DeleteCommand. A null id or an unresolvable group is logged, and the control keeps its
        /// current assignment.
        /// </summary>
        void Assign(AspectToken aspect, FunctionGroupId functionGroupId)
        {
            if (functionGroupId == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "null functionGroupId is not valid - assign \"No Functions\" if necessary.");
                return;
            }

            var functionGroupDefinition = PackageQueue.Instance.AttachVector(functionGroupId);

            if (functionGroupDefinition == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "0x{0:x4} Failed to find FunctionGroup {1} {2} {3} to assign to {4} {5}", tileId, functionGroupId.Name, functionGroupId.Regularity, functionGroupId.Regular, aspect.ShowDevice.Name, aspect.ShowDevice.Regular);
                return;
            }

            PackageQueue.Instance.DeleteCommand(aspect, functionGroupDefinition);

            Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} Assigned {1} {2} {3} to {4} {5}", tileId, functionGroupDefinition.ClearPath.Name, functionGroupDefinition.ClearPath.Regularity, functionGroupDefinition.ClearPath.Regular, aspect.ShowDevice.Name, aspect.ShowDevice.Regular);
        }

        /// <summary>
        /// Written only by UpdateState and read only by the worker thread, both under stateLock.
        /// </summary>
        State currentState;
    }
}
