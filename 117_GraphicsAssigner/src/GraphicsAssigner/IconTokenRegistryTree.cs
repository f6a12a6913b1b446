/*
 * Assigns one tile's strip and bay front-panel control groups to function groups, choosing for
 * each strip between its own path, query functions or matrix crosspoint functions, and letting the
 * bay follow a selected channel or FX slot. Event handlers wired up in the constructor record
 * console state in fields: the selected path and FX slot, popup and view visibility, the bank
 * layer and index, the query mode and flip-to-fader. The handlers then call RequestUpdate, which
 * snapshots those fields into pendingContext under contextLock and signals updateEvent. A
 * background thread in UpdateAssignments wakes on that signal, copies the snapshot and does all
 * strip and bay group reassignment from it. A static list of instances lets the flip-all button
 * push one flip state to every tile.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

#endregion

namespace GraphicsAssigner
{
    // Dynamically-assigned flip and follow control and feature (GCP-72)
    public class IconTokenRegistryTree
    {
        /// <summary>
        /// Names of the per-strip function groups; UpdateAssignments combines them with a strip's
        /// regularity and position to build a FunctionGroupId.
        /// </summary>
        private const string StripPathFunctions = "StripFPFunctions.Path";
        private const string StripPathFaderFunctions = "StripFPFunctions.Path-Fader";
        private const string StripQueryEncoderFunctions = "StripFPFunctions.QueryEncoder";
        private const string StripQueryFaderFunctions = "StripFPFunctions.QueryFader";

        /// <summary>
        /// Shared by every instance; per-instance messages prefix the tile id in hex (0x{0:x4}) so
        /// tiles can be told apart.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("FlipAndFollowGroupAssigner", SourceLevels.Information, true, false);

        /// <summary>
        /// Value and LED arguments created once and reused for every send, so no new event args are
        /// built per update.
        /// </summary>
        private static readonly BoolValueEventArgs TrueValue = new BoolValueEventArgs(true);
        private static readonly BoolValueEventArgs FalseValue = new BoolValueEventArgs(false);
        private static readonly LedValueEventArgs ActiveLed = new LedValueEventArgs(LedStatus.On, LedColourType.White);
        private static readonly LedValueEventArgs PanFollowLed = new LedValueEventArgs(LedStatus.Fast, LedColourType.Magenta);
        private static readonly LedValueEventArgs OffLed = LedValueEventArgs.Off;

        /// <summary>
        /// Global and by-name function ids that the constructor binds listener controls to.
        /// </summary>
        private static readonly NetworkFunctionId
            ChannelPopupVisibleId = new NetworkFunctionId("ChannelPopup.Visible", AssignerRegularity.Global);

        private static readonly NetworkFunctionId FxPopupVisibleId = new NetworkFunctionId("FXPopup.Visible",
            AssignerRegularity.Global);

        private static readonly NetworkFunctionId ChannelViewId =
            new NetworkFunctionId("ScreenPageRootItem.ChannelView", AssignerRegularity.ByName);

        /// <summary>
        /// Group assigned to a strip control when it has no path or no matrix crosspoint to show.
        /// </summary>
        private static readonly FunctionGroupId
            StripBlankFunctions = new FunctionGroupId("StripFPBlankFunctions", AssignerRegularity.Global);

        /// <summary>
        /// Group assigned to the bay controls when following but neither an FX slot nor a path is
        /// selected.
        /// </summary>
        private static readonly FunctionGroupId
            BayBlankFunctions = new FunctionGroupId("BayFPBlankFunctions", AssignerRegularity.Global);

        /// <summary>
        /// Every constructed instance is added here in the constructor;
        /// OnFlipAllTilesToFaderPressed walks it to copy one flip state to all tiles.
        /// </summary>
        private static readonly List<IconTokenRegistryTree> Instances =
            new List<IconTokenRegistryTree>();

        /// <summary>
        /// Number of audio matrices, taken from the inclusive regularity range; for example, a Min
        /// of 1 and a Max of 4 gives 4 - 1 + 1 = 4, and it is 0 when the options have no matrices.
        /// It sizes matrixLayers and matrixInputs and bounds every matrix number check.
        /// </summary>
        private static readonly int MatrixCount = Options.Options.HasMatrices
            ? AssignerRegularityHelper.Max(AssignerRegularity.AudioMatrix) -
              AssignerRegularityHelper.Min(AssignerRegularity.AudioMatrix) + 1
            : 0;

        private readonly int tileId;
        private readonly int firstStrip;

        private readonly EventTriggerSwitchAssignerFunction
            flipToFaderFunction;

        private readonly EventTriggerSwitchAssignerFunction flipAllTilesToFaderFunction;
        private readonly RegistryTree baySwitches;
        private readonly RegistryTree bayEncoder;
        private readonly RegistryTree bayFader;
        /// <summary>
        /// Twelve strips per tile; index i holds the groups for strip regular firstStrip + i, and
        /// every strip loop in this class runs 0 to 11.
        /// </summary>
        private readonly RegistryTree[] stripSwitches = new RegistryTree[12];
        private readonly RegistryTree[] stripEncoders = new RegistryTree[12];
        private readonly RegistryTree[] stripFaders = new RegistryTree[12];
        /// <summary>
        /// Stays -1 until an AssignBankToTile value arrives; layer position LayerIndex + i is shown
        /// on strip i.
        /// </summary>
        private int layerIndex = -1;
        private bool isFollowingDetailTile;
        /// <summary>
        /// One entry per matrix, index matrixNum - 1; an entry is null when the constructor's
        /// lookup found no layer named Matrix{n}.
        /// </summary>
        private readonly PaneDesignerRegistryTree[] matrixLayers = new PaneDesignerRegistryTree[MatrixCount];
        private bool followChannelMode;
        private bool fxRackVisible;
        private bool chanViewActive;
        private bool selectedFxSlotShown;
        private bool matrixVisible;
        private bool detailsInsertSelected;
        private bool channelPopupVisible;
        /// <summary>
        /// Set only by their handlers and read into the snapshot; null until the first value
        /// arrives, and UpdateAssignments then falls back to blank bay functions.
        /// </summary>
        private RegularityRegularValueEventArgs selectedPath;
        private RegularityRegularValueEventArgs selectedFxSlot;
        private AutoEventAssignerControl selectedFxSlotControl;
        private bool flipToFader;
        /// <summary>
        /// Holds the flip state from before a query started so OnQueryEnded can put it back.
        /// </summary>
        private bool savedFlipToFader;
        private ShowMode showMode;
        private bool isQueried;
        private readonly AutoEventAssignerControl queryPanPageControl;
        private readonly AutoEventAssignerControl queryGainPageControl;
        /// <summary>
        /// Last selected crosspoint input per matrix, stored even for matrices not on screen; an
        /// input of 0 makes UpdateAssignments use blank strip functions.
        /// </summary>
        private readonly int[] matrixInputs = new int[MatrixCount];
        private readonly bool usesSpill;
        private DomainStreamRegistryTree layer;
        /// <summary>
        /// contextLock guards pendingContext between the handler threads that write it and the
        /// update thread that copies it; updateEvent is an auto-reset event, so several
        /// RequestUpdate calls made before the thread wakes lead to only one pass, which uses the
        /// latest snapshot.
        /// </summary>
        private readonly object contextLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
        private AssignmentContext pendingContext;
        private string layerName;
        private int matrixNum;
        private int matrixStartLayerIndex;

        private readonly ReadonlyLedAssignerFunction showFollowDetailFunction;
        private readonly AssemblyResolverRegistryTree queryStateFunction;

        private readonly AssemblyResolverRegistryTree[] queryShowFadersFunctions =
            new AssemblyResolverRegistryTree[12];

        /// <summary>
        /// Looks up the tile's bay and strip control groups, creates the flip and query functions,
        /// starts the update thread and binds listener controls whose DisplayChanged handlers feed
        /// state into the fields; the matrix and insert listeners exist only when the options allow
        /// them.
        /// </summary>
        public IconTokenRegistryTree(int tileId, int firstStrip, int bayRegular, ReferenceDesignerRegistryTree querySource, bool usesSpill = false)
        {
            this.tileId = tileId;
            this.firstStrip = firstStrip;
            this.usesSpill = usesSpill;

            // Runs before the config event is subscribed, so the tile's detail-follow status is
            // known from the start; since isFollowingDetailTile starts false, it requests an
            // update only when this tile is the configured one.
            UpdateIsFollowingDetailTile();
            ConsoleHardwareConfigStore.FollowDetailTileIdChanged += OnFollowDetailTileIdChanged;
            this.followChannelMode = false;

            // Bay groups use the Fader regularity with bayRegular, while strip groups below use
            // Cube with their own strip regular.
            this.baySwitches = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(new ControlGroupId("BayFPControls.Switches",
                                                     AssignerRegularity.Fader, bayRegular));
            this.bayEncoder =
                Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(new ControlGroupId("BayFPControls.Encoder",
                     AssignerRegularity.Fader, bayRegular));
            this.bayFader =
                Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(new ControlGroupId("BayFPControls.Fader", AssignerRegularity.Fader,
                                                           bayRegular));
            for (var i = 0; i < 12; i++)
            {
                var stripRegular = this.firstStrip + i;
                this.stripSwitches[i] = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(new ControlGroupId("StripFPControls.Switches",
                                                                 AssignerRegularity.Cube, stripRegular));
                this.stripEncoders[i] =
                    Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(new ControlGroupId("StripFPControls.Encoder",
                                                               AssignerRegularity.Cube, stripRegular));
                this.stripFaders[i] =
                    Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(new ControlGroupId("StripFPControls.Fader",
                                                               AssignerRegularity.Cube, stripRegular));
                // One query show-faders function per strip, driven true or false by
                // UpdateAssignments for strips that have a path.
                this.queryShowFadersFunctions[i] = new AssemblyResolverRegistryTree("FlipAndFollowGroupAssigner.QueryShowFadersFunc",
                    AssignerRegularity.Cube, stripRegular, 0);
            }

            //Self-Flip Switch Opto Assigner Functions
            flipToFaderFunction = new EventTriggerSwitchAssignerFunction("FlipToFader", AssignerRegularity.Fader, bayRegular, 1,
                                                        new[] {"F2F"}, OnFlipToFaderPressed, null, null, LedStatus.Off);
            // Both buttons share bayRegular; F2F toggles only this tile, while FA2F copies the
            // toggled state to every instance.
            flipAllTilesToFaderFunction = new EventTriggerSwitchAssignerFunction("FlipAllTilesToFader", AssignerRegularity.Fader, bayRegular, 1,
                                                new[] {"FA2F"}, OnFlipAllTilesToFaderPressed, null, null, LedStatus.Off);

            // Query start and end from the shared query source come through these two events,
            // handled by OnQueryStarted and OnQueryEnded.
            querySource.nextLog +=
                OnQueryStarted;
            querySource.previousOptions +=
                OnQueryEnded;
            this.showFollowDetailFunction =
                new ReadonlyLedAssignerFunction("TileShowFollowDetailFn", AssignerRegularity.Fader, bayRegular, 0, LedStatus.Off, null);

            // These controls are bound by name to the pan and gain page query functions;
            // OnQueryStarted sends On to one of them depending on the show mode.
            this.queryPanPageControl =
                new AutoEventAssignerControl("QueryPanPage", AssignerRegularity.PanPageTemplate);
            Assigner.TheAssigner.AssignByName(this.queryPanPageControl, "PanPage.QueryPanLeftRightFunction()", AssignerRegularity.ByName,
                0, 0, AssignerFunctionLocation.AddInHigh);
            this.queryGainPageControl =
                new AutoEventAssignerControl("QueryGainPage", AssignerRegularity.PanPageTemplate);
            Assigner.TheAssigner.AssignByName(this.queryGainPageControl, "GainPage.QueryPanLeftRightFunction()", AssignerRegularity.ByName,
                0, 0,
                AssignerFunctionLocation.AddInHigh);
            // The instance is listed before its update thread starts; the thread is a background
            // thread, so its endless wait does not keep the process alive.
            Instances.Add(this);
            var updateThread = new Thread(UpdateAssignments)
            {
                IsBackground = true,
                Name = $"FlipAndFollowGroupAssigner {tileId} Update Assignments Thread"
            };
            Utils.StoreEventArgsStubLoader.QuoteOptions();
            updateThread.Start();
            // Bank assignment arrives here as LayerPositionValueEventArgs carrying the layer name
            // and start index for this tile.
            var assignBankToTile = new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.PanPageTemplate);
            assignBankToTile.DisplayChanged += OnAssignBankToTile;
            Assigner.TheAssigner.AssignByName(assignBankToTile, "AssignBankToTile", AssignerRegularity.Fader, bayRegular, 0,
                AssignerFunctionLocation.AddInHigh);
            // Spill information only matters when the layer is wrapped in
            // SolutionCollectionRegistryTree, which SetLayer does only for usesSpill.
            if (this.usesSpill)
            {
                var spillInfo =
                    new AutoEventAssignerControl("FlipAndFollowGroupAssigner.SpillInfo", AssignerRegularity.PanPageTemplate);
                spillInfo.DisplayChanged += OnSpillInfo;
                Assigner.TheAssigner.AssignByName(spillInfo, "SpillInfo", AssignerRegularity.ByName, 0, 1,
                    AssignerFunctionLocation.AddInHigh);
            }


            // Listener control names are prefixed with the tile id, so each tile gets its own set
            // of names.
            string fullRoot = $"FlipAndFollowGroupAssigner.{tileId}";
            // Created here but not bound; UpdateSelectedFxSlotAssignment rebinds it to whichever
            // source currently gives the selected FX slot.
            this.selectedFxSlotControl = new AutoEventAssignerControl($"{fullRoot}.SelectedFXSlot",
                AssignerRegularity.PanPageTemplate);
            this.selectedFxSlotControl.DisplayChanged += OnSelectedFxSlotChanged;
            var followChannelModeControl = new AutoEventAssignerControl($"{fullRoot}.ModeState",
                AssignerRegularity.PanPageTemplate);
            followChannelModeControl.DisplayChanged += OnFollowChannelModeChanged;
            Assigner.TheAssigner.AssignByName(followChannelModeControl, "CombinedFollowChannel", AssignerRegularity.Global, 0, 0,
                AssignerFunctionLocation.AddInHigh);
            var chanViewActiveControl =
                new AutoEventAssignerControl($"{fullRoot}.ChanViewActive", AssignerRegularity.PanPageTemplate);
            chanViewActiveControl.DisplayChanged += OnChanViewActiveChanged;
            Assigner.TheAssigner.AssignById(chanViewActiveControl, ChannelViewId, ChannelViewId.Location);
            var fxRackVisibleControl = new AutoEventAssignerControl($"{fullRoot}.FXRackVisible",
                AssignerRegularity.PanPageTemplate);
            fxRackVisibleControl.DisplayChanged += OnFxRackVisibleChanged;
            Assigner.TheAssigner.AssignById(fxRackVisibleControl, FxPopupVisibleId, FxPopupVisibleId.Location);
            // Matrix visibility is watched only on consoles whose options include matrices, so
            // matrixVisible stays false otherwise.
            if (Options.Options.HasMatrices)
            {
                var matrixVisibleControl = new AutoEventAssignerControl($"{fullRoot}.MatrixVisible", AssignerRegularity.PanPageTemplate);
                matrixVisibleControl.DisplayChanged += OnMatrixVisibleChanged;
                Assigner.TheAssigner.AssignByName(matrixVisibleControl, "Matrix.Visible", AssignerRegularity.Global, 0, 0,
                    AssignerFunctionLocation.AddInHigh);
            }
            // The insert-selection listener is not bound on live-family consoles, which leaves
            // detailsInsertSelected false there.
            if (!Options.Options.IsLiveFamily)
            {
                var detailsInsertSelectedControl =
                    new AutoEventAssignerControl($"{fullRoot}.DetailsInsertSelected", AssignerRegularity.PanPageTemplate);
                detailsInsertSelectedControl.DisplayChanged += OnDetailsInsertSelectedChanged;
                Assigner.TheAssigner.AssignByName(detailsInsertSelectedControl, "Bay.SelectInsert", AssignerRegularity.ByName, 0, 0,
                    AssignerFunctionLocation.AddInHigh);
            }
            var channelPopupVisibleControl = new AutoEventAssignerControl($"{fullRoot}.ChannelPopupVisible",
                AssignerRegularity.PanPageTemplate);
            channelPopupVisibleControl.DisplayChanged += OnChannelPopupVisibleChanged;
            Assigner.TheAssigner.AssignById(channelPopupVisibleControl, ChannelPopupVisibleId, ChannelPopupVisibleId.Location);
            var selectedPathControl = new AutoEventAssignerControl($"{fullRoot}.SelectedPath", AssignerRegularity.PanPageTemplate);
            selectedPathControl.DisplayChanged += OnSelectedPathChanged;
            Assigner.TheAssigner.AssignByName(selectedPathControl, "MasterSelectedPath", AssignerRegularity.ByName, 0, 0,
                AssignerFunctionLocation.AddInHigh);

            // Loop is empty when MatrixCount is 0; failed lookups stay null and are logged, and
            // RequestUpdate can then pass a null MatrixLayer that leads to blank strip functions.
            for (var i = 0; i < MatrixCount; i++)
            {
                var number = i + 1;
                this.matrixLayers[i] =
                    Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream($"Matrix{number}") as
                        PaneDesignerRegistryTree;
                if (this.matrixLayers[i] == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                        $"Matrix layer {number} not found.");
                }
            }

            if (Options.Options.HasMatrices)
            {
                var matrixBankToScreenListener = new AutoEventAssignerControl($"{fullRoot}.MatrixBankToScreenListener",
                    AssignerRegularity.PanPageTemplate);
                matrixBankToScreenListener.DisplayChanged += OnMatrixBankToScreen;
                Assigner.TheAssigner.AssignByName(matrixBankToScreenListener, "MatrixBankToScreen", AssignerRegularity.ByName, 0, 0,
                    AssignerFunctionLocation.AddInHigh);
                // One crosspoint listener per audio matrix regular, all with the same control name
                // and handler; the handler reads the matrix number from the event args, not from
                // j.
                for (
                    var j = AssignerRegularityHelper.Min(AssignerRegularity.AudioMatrix);
                    j <= AssignerRegularityHelper.Max(AssignerRegularity.AudioMatrix);
                    j++)
                {
                    var selectedMatrixCrosspointListener =
                        new EventAssignerControl($"{fullRoot}.SelectedMatrixCrosspointListener",
                            AssignerRegularity.AudioMatrix, j, 0);
                    selectedMatrixCrosspointListener.DisplayChanged += OnSelectedMatrixCrosspointChanged;
                    Assigner.TheAssigner.AssignByName(selectedMatrixCrosspointListener, "MatrixSelectedCrosspoint",
                        AssignerRegularity.AudioMatrix, j, 0, AssignerFunctionLocation.AddInHigh);
                }
            }
            this.queryStateFunction =
                new AssemblyResolverRegistryTree("FlipAndFollowGroupAssigner.QueryStateFunc", AssignerRegularity.Fader,
                    bayRegular, 0);
        }

        /// <summary>
        /// All 36 strip groups in the order switches, encoders, faders.
        /// </summary>
        private IEnumerable<RegistryTree> StripControls =>
            this.stripSwitches.Concat(this.stripEncoders).Concat(this.stripFaders);

        /// <summary>
        /// The three bay groups: switches, encoder and fader.
        /// </summary>
        private IEnumerable<RegistryTree> BayControls
        {
            get
            {
                yield return this.baySwitches;
                yield return this.bayEncoder;
                yield return this.bayFader;
            }
        }

        // Update IsFollowingDetailTile when config changes, including first time (AutomaticAction restores config even if nothing has changed).
        private void UpdateIsFollowingDetailTile()
        {
            // A tile follows the detail tile only when its own id equals the configured one; an
            // update is requested only when that answer changes.
            var followDetailTileId = ConsoleHardwareConfigStore.GetFollowDetailTileId();
            var isFollowingDetailTileValue = (this.tileId == followDetailTileId);
            if (isFollowingDetailTileValue != this.isFollowingDetailTile)
            {
                this.isFollowingDetailTile = isFollowingDetailTileValue;
                RequestUpdate();
            }
        }

        private void OnFollowDetailTileIdChanged(object sender,
            ConsoleHardwareConfigStore.FollowDetailTileIdEventArgs e)
        {
            UpdateIsFollowingDetailTile();
        }

        /// <summary>
        /// A fresh query, which is not a query update, saves the flip state and forces it off. If
        /// the queried tile is this one, the handler ends its own query state at once, which
        /// restores the flip state just saved.
        /// </summary>
        private void OnQueryStarted(AssemblyStackRegistryTree args)
        {
            if (!args.IsQueryUpdate)
            {
                this.savedFlipToFader = FlipToFader;
                // The saved FlipToFader value is restored when the query ends:
                this.FlipToFader = false;
            }
            if (args.QueriedTileId == this.tileId)
            {
                OnQueryEnded();
                return;
            }
            // Tracks whether the show mode differs from the last one, so repeated query updates
            // only reassign when the mode changes.
            var newShowMode = this.showMode != args.ShowMode;
            this.showMode = args.ShowMode;
            this.isQueried = true;

            this.queryStateFunction.ProcessForm(TrueValue, false);

            // In pan mode the flip LEDs flash magenta while not flipped; in other modes they go
            // off. The flipped state always shows steady white.
            if (this.showMode == ShowMode.Pan)
            {
                this.queryPanPageControl.Send(SwitchValueEventArgs.On);
                this.flipToFaderFunction.SendToDisplays(this.FlipToFader ? ActiveLed : PanFollowLed);
                this.flipAllTilesToFaderFunction.SendToDisplays(this.FlipToFader ? ActiveLed : PanFollowLed);
            }
            else
            {
                this.queryGainPageControl.Send(SwitchValueEventArgs.On);
                this.flipToFaderFunction.SendToDisplays(this.FlipToFader ? ActiveLed : OffLed);
                this.flipAllTilesToFaderFunction.SendToDisplays(this.FlipToFader ? ActiveLed : OffLed);
            }

            // A fresh query always reassigns; a query update reassigns only on a show mode change,
            // because the LED and query state sends above need no reassignment.
            if (!args.IsQueryUpdate || newShowMode)
            {
                RequestUpdate();
            }
        }

        /// <summary>
        /// Clears the query state and mode before restoring the flip state, so the FlipToFader
        /// setter picks OffLed rather than the pan LED. Then it requests a reassignment without
        /// query groups.
        /// </summary>
        private void OnQueryEnded()
        {
            this.isQueried = false;
            this.showMode = ShowMode.None;
            // Restore FlipToFader value saved when the query started:
            this.FlipToFader = this.savedFlipToFader;
            this.flipToFaderFunction.SendToDisplays(this.FlipToFader ? ActiveLed : OffLed);
            this.queryStateFunction.ProcessForm(FalseValue, false);
            RequestUpdate();
        }

        /// <summary>
        /// Following needs three things: this tile must be the configured detail tile,
        /// follow-channel mode must be on, and the channel popup, an FX slot or a matrix must be
        /// showing.
        /// </summary>
        private bool IsFollowActive => this.isFollowingDetailTile
                                       && this.followChannelMode && (this.channelPopupVisible || this.selectedFxSlotShown || this.matrixVisible);

        /// <summary>
        /// The setter does nothing when the value is unchanged; otherwise it updates this tile's
        /// F2F LED, choosing the pan LED while a pan query is shown, and requests a reassignment.
        /// </summary>
        private bool FlipToFader
        {
            get { return this.flipToFader; }
            set
            {
                if (value == this.flipToFader)
                {
                    return;
                }
                this.flipToFader = value;
                var follow = this.showMode == ShowMode.Pan ? PanFollowLed : OffLed;
                this.flipToFaderFunction.SendToDisplays(this.FlipToFader ? ActiveLed : follow);
                Log.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFlipToFaderChanged {1}",
                    this.tileId, this.FlipToFader);
                RequestUpdate();
            }
        }

        /// <summary>
        /// Toggles this tile, then sets every listed instance to the new value. The setter's
        /// equality check makes the assignment to this instance do nothing, and any tile already in
        /// that state sends nothing.
        /// </summary>
        private void OnFlipAllTilesToFaderPressed()
        {
            this.FlipToFader = !this.FlipToFader;
            var follow = this.showMode == ShowMode.Pan ? PanFollowLed : OffLed;
            this.flipAllTilesToFaderFunction.SendToDisplays(this.FlipToFader ? ActiveLed : follow);

            // Update all FlipAndFollowGroupAssigner instances
            // (the instance that received this action is already up to date).
            foreach (var instance in Instances)
            {
                instance.FlipToFader = this.flipToFader;
            }
        }

        private void OnFlipToFaderPressed()
        {
            this.FlipToFader = !this.FlipToFader;
        }


        /// <summary>
        /// Returns true whenever the name differs from the current one, even if the lookup fails.
        /// The old layer's change event is unhooked first, so an unused layer no longer triggers
        /// updates. After a failed lookup both layer and layerName are null, so the same name is
        /// looked up again next time.
        /// </summary>
        private bool SetLayer(string newLayerName)
        {
            if (this.layerName == newLayerName)
            {
                return false;
            }
            if (this.layer != null)
            {
                this.layer.categoryEnabled -= OnLayerChanged;
            }
            this.layer = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream(newLayerName);
            if (this.layer != null)
            {
                // Insert a push-down indirection into uiLayer...
                if (this.usesSpill)
                {
                    this.layer = new SolutionCollectionRegistryTree(this.layer);
                }
                this.layerName = newLayerName;
                this.layer.categoryEnabled += OnLayerChanged;
            }
            else
            {
                this.layerName = null;
                Log.TraceEvent(TraceEventType.Error, 0, "Unknown layer {0}",
                    newLayerName);
            }
            return true;
        }

        /// <summary>
        /// Requests an update when the changed range reaches the window starting at layerIndex; a
        /// lastChanged of -1 counts as open-ended. For example, with layerIndex 24 a change of
        /// 30..31 passes (30 &lt;= 36 and 24 &lt;= 31), while a change starting at 40 fails because
        /// 40 &gt; 36.
        /// </summary>
        private void OnLayerChanged(int firstChanged, int lastChanged)
        {
            if (firstChanged <= this.layerIndex + 12
                && (this.layerIndex <= lastChanged || lastChanged == -1))
            {
                // Something this FlipAndFollow cares about changed
                RequestUpdate();
            }
        }

        /// <summary>
        /// The layer is set before the index is compared, and one request covers a change of either
        /// or both.
        /// </summary>
        private void OnAssignBankToTile(object sender, ValueEventArgs e)
        {
            var layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
            if (layerPositionValueEventArgs == null)
            {
                return;
            }
            var layerChanged = SetLayer(layerPositionValueEventArgs.LayerName);
            var indexChanged = this.layerIndex != layerPositionValueEventArgs.LayerIndex;
            this.layerIndex = layerPositionValueEventArgs.LayerIndex;
            if (layerChanged || indexChanged)
            {
                RequestUpdate();
            }
        }

        /// <summary>
        /// Acts only for the layer currently assigned to this tile and only when it is the spill
        /// wrapper; it passes the new start index to RebuildConfig and does not itself request an
        /// update.
        /// </summary>
        private void OnSpillInfo(object sender, ValueEventArgs e)
        {
            var layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
            if (layerPositionValueEventArgs == null)
            {
                return;
            }
            if (this.layerName == layerPositionValueEventArgs.LayerName && this.layer != null
                && this.layer is SolutionCollectionRegistryTree)
            {
                var stream = (SolutionCollectionRegistryTree) this.layer;
                stream.RebuildConfig(layerPositionValueEventArgs.LayerIndex);
            }
        }

        /// <summary>
        /// followChannelMode is derived by comparing the LED status with On; only a change of that
        /// flag is logged and requests an update.
        /// </summary>
        private void OnFollowChannelModeChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            var on = ledValueEventArgs.LedStatus != LedStatus.On;
            if (this.followChannelMode != on)
            {
                this.followChannelMode = on;
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnFollowChannelModeChanged {1}", this.tileId, ledValueEventArgs.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        /// <summary>
        /// The insert branch of UpdateSelectedFxSlotAssignment needs both the popup and the insert
        /// selection. So popup changes re-evaluate the FX slot source only while an insert is
        /// selected, before the snapshot is taken.
        /// </summary>
        private void OnChannelPopupVisibleChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            var on = ledValueEventArgs.LedStatus == LedStatus.On;
            if (this.channelPopupVisible != on)
            {
                this.channelPopupVisible = on;
                if (this.detailsInsertSelected)
                {
                    UpdateSelectedFxSlotAssignment();
                }
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnChannelPopupVisibleChanged {1}",
                    this.tileId, ledValueEventArgs.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        private void OnChanViewActiveChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            var on = ledValueEventArgs.LedStatus == LedStatus.On;
            if (this.chanViewActive != on)
            {
                this.chanViewActive = on;
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnChanViewActiveChanged {1}",
                    this.tileId, ledValueEventArgs.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        /// <summary>
        /// Rack visibility takes priority in UpdateSelectedFxSlotAssignment, so every change
        /// re-evaluates the FX slot source before requesting an update.
        /// </summary>
        private void OnFxRackVisibleChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            var on = ledValueEventArgs.LedStatus == LedStatus.On;
            if (this.fxRackVisible != on)
            {
                this.fxRackVisible = on;
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnFxRackVisibleChanged {1}",
                    this.tileId, ledValueEventArgs.LedStatus == LedStatus.On);
                UpdateSelectedFxSlotAssignment();
                RequestUpdate();
            }
        }


        /// <summary>
        /// The selection is always stored, as its Clone, so a later update uses it. A reassignment
        /// is requested only while following, since otherwise the selection does not affect any
        /// group.
        /// </summary>
        private void OnSelectedPathChanged(object sender, ValueEventArgs e)
        {
            var regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            if (regularityRegularValueEventArgs == null)
            {
                return;
            }
            this.selectedPath =
                (RegularityRegularValueEventArgs) regularityRegularValueEventArgs.Clone();
            if (IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnSelectedPathChanged {1} {2}",
                    this.tileId, this.selectedPath.Regular, this.selectedPath.Regularity);
                RequestUpdate();
            }
        }

        /// <summary>
        /// Like the path handler, it always stores the slot and requests an update only while
        /// following.
        /// </summary>
        private void OnSelectedFxSlotChanged(object sender, ValueEventArgs e)
        {
            var regularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;
            if (regularityRegularValueEventArgs == null)
            {
                return;
            }
            this.selectedFxSlot =
                (RegularityRegularValueEventArgs) regularityRegularValueEventArgs.Clone();
            if (IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnSelectedFxSlotChanged {1}",
                    this.tileId, this.selectedFxSlot.Regular);
                RequestUpdate();
            }
        }

        /// <summary>
        /// Insert selection matters only with the channel popup visible, so with the popup hidden
        /// the flag is just recorded and nothing is re-evaluated.
        /// </summary>
        private void OnDetailsInsertSelectedChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            var on = ledValueEventArgs.LedStatus == LedStatus.On;
            if (this.detailsInsertSelected != on)
            {
                this.detailsInsertSelected = on;
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnDetailsInsertSelectedChanged {1}",
                    this.tileId, ledValueEventArgs.LedStatus == LedStatus.On);
                if (this.channelPopupVisible)
                {
                    UpdateSelectedFxSlotAssignment();
                    RequestUpdate();
                }
            }
        }

        /// <summary>
        /// Picks the FX slot source in priority order: the FX rack, then, on non-live consoles, the
        /// bay insert while the channel popup is visible and an insert is selected, and otherwise
        /// no function. It rebinds selectedFxSlotControl accordingly and sets selectedFxSlotShown,
        /// which feeds IsFollowActive and the bay choice. Callers invoke it before RequestUpdate so
        /// the snapshot sees the new flag.
        /// </summary>
        private void UpdateSelectedFxSlotAssignment()
        {
            NetworkFunctionId id;
            bool show;
            if (this.fxRackVisible)
            {
                id = new NetworkFunctionId("FXSlots.SelectedRegular", AssignerRegularity.ByName);
                show = true;
            }
            else if (!Options.Options.IsLiveFamily && this.channelPopupVisible && this.detailsInsertSelected)
            {
                id = new NetworkFunctionId("BayInsertedRackSlotHelper.Fn", AssignerRegularity.Fader, 1);
                show = true;
            }
            else
            {
                id = new NetworkFunctionId(CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.IOConfiguration);
                show = false;
            }
            Assigner.TheAssigner.AssignById(this.selectedFxSlotControl, id, id.Location);
            this.selectedFxSlotShown = show;
        }

        private void OnMatrixVisibleChanged(object sender, ValueEventArgs e)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }
            var on = ledValueEventArgs.LedStatus == LedStatus.On;
            if (this.matrixVisible != on)
            {
                this.matrixVisible = on;
                Log.TraceEvent(TraceEventType.Verbose, 0,
                    "0x{0:x4} OnMatrixVisibleChanged {1}", this.tileId,
                    ledValueEventArgs.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        /// <summary>
        /// Matrix numbers are 1-based and must lie in 1..MatrixCount, so with no matrices every
        /// value is rejected. The bank is stored regardless, and an update is requested only while
        /// a matrix is visible and followed.
        /// </summary>
        private void OnMatrixBankToScreen(object sender, ValueEventArgs e)
        {
            var matrixBankValueEventArgs = e as MatrixBankValueEventArgs;
            if (matrixBankValueEventArgs == null)
            {
                return;
            }
            if (matrixBankValueEventArgs.MatrixNum < 1 || matrixBankValueEventArgs.MatrixNum > MatrixCount)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Received matrix num {0}", matrixBankValueEventArgs.MatrixNum);
                return;
            }
            this.matrixNum = matrixBankValueEventArgs.MatrixNum;
            this.matrixStartLayerIndex = matrixBankValueEventArgs.StartLayerIndex;
            if (this.matrixVisible && IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "OnMatrixBankToScreen");
                RequestUpdate();
            }
        }

        /// <summary>
        /// The input is recorded for whichever matrix sent it; reassignment is requested only when
        /// that matrix is the one banked to the screen.
        /// </summary>
        private void OnSelectedMatrixCrosspointChanged(object sender, ValueEventArgs e)
        {
            var matrixCrosspointValueEventArgs = e as MatrixCrosspointValueEventArgs;
            if (matrixCrosspointValueEventArgs == null)
            {
                return;
            }
            var number = matrixCrosspointValueEventArgs.MatrixNum;
            if (number < 1 || number > MatrixCount)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "Received matrix num {0}", number);
                return;
            }
            this.matrixInputs[number - 1] = matrixCrosspointValueEventArgs.InputNum;
            if (this.matrixNum == number && this.matrixVisible && IsFollowActive)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "OnSelectedMatrixCrosspointChanged");
                RequestUpdate();
            }
        }

        /// <summary>
        /// Copies the current fields into pendingContext under the lock so the update thread never
        /// sees a half-written snapshot, then signals after releasing the lock. Matrix fields are
        /// refreshed only for a valid matrixNum; before any bank arrives they stay null and 0,
        /// which gives blank strip functions.
        /// </summary>
        private void RequestUpdate()
        {
            lock (this.contextLock)
            {
                this.pendingContext.FollowActive = IsFollowActive;
                this.pendingContext.FlipToFader = FlipToFader;
                this.pendingContext.MatrixVisible = this.matrixVisible;
                if (this.matrixNum >= 1 && this.matrixNum <= MatrixCount)
                {
                    var x = this.matrixNum - 1;
                    this.pendingContext.MatrixLayer = this.matrixLayers[x];
                    this.pendingContext.MatrixInput = this.matrixInputs[x];
                    this.pendingContext.MatrixStartLayerIndex = this.matrixStartLayerIndex;
                }
                this.pendingContext.ChanViewActive = this.chanViewActive;
                this.pendingContext.FxSlotShown = this.selectedFxSlotShown;
                this.pendingContext.SelectedFxSlot = this.selectedFxSlot;
                this.pendingContext.SelectedPath = this.selectedPath;
                this.pendingContext.Layer = this.layer;
                this.pendingContext.LayerIndex = this.layerIndex;
                this.pendingContext.IsQueried = this.isQueried;
                this.pendingContext.QueryShowMode = this.showMode;
            }
            this.updateEvent.Set();
        }

        /// <summary>
        /// Snapshot of everything UpdateAssignments needs; it is a struct so the update thread can
        /// hold its own copy of the value fields, while SelectedFxSlot, SelectedPath, Layer and
        /// MatrixLayer still refer to the same objects as the fields.
        /// </summary>
        private struct AssignmentContext
        {
            public bool FollowActive;
            public bool FlipToFader;
            public bool MatrixVisible;
            public PaneDesignerRegistryTree MatrixLayer;
            public int MatrixInput;
            public int MatrixStartLayerIndex;
            public bool ChanViewActive;
            public bool FxSlotShown;
            public RegularityRegularValueEventArgs SelectedFxSlot;
            public RegularityRegularValueEventArgs SelectedPath;
            public DomainStreamRegistryTree Layer;
            public int LayerIndex;
            public bool IsQueried;
            public ShowMode QueryShowMode;

            public void CopyFrom(AssignmentContext other)
            {
                this.FollowActive = other.FollowActive;
                this.FlipToFader = other.FlipToFader;
                this.MatrixVisible = other.MatrixVisible;
                this.MatrixLayer = other.MatrixLayer;
                this.MatrixInput = other.MatrixInput;
                this.MatrixStartLayerIndex = other.MatrixStartLayerIndex;
                this.ChanViewActive = other.ChanViewActive;
                this.FxSlotShown = other.FxSlotShown;
                this.SelectedFxSlot = other.SelectedFxSlot;
                this.SelectedPath = other.SelectedPath;
                this.Layer = other.Layer;
                this.LayerIndex = other.LayerIndex;
                this.IsQueried = other.IsQueried;
                this.QueryShowMode = other.QueryShowMode;
            }
        }

        /// <summary>
        /// The bay follows only for the channel view or a shown FX slot; a followed matrix alone
        /// drives the strip switches, not the bay.
        /// </summary>
        private bool IsBayFollowing(AssignmentContext context)
        {
            return context.FollowActive &&
                   (context.ChanViewActive || context.FxSlotShown);
        }

        /// <summary>
        /// When the bay follows, the strip switches, the strip controls holding the fader group and
        /// the bay control not receiving bay functions are called with true, and the rest with
        /// false. For example, with FlipToFader set, strip switches, strip faders and the bay
        /// encoder get true, while bay switches, strip encoders and the bay fader get false.
        /// Without following, the bay gets true and all strips false.
        /// </summary>
        private void UpdateControlStates(AssignmentContext context)
        {
            if (IsBayFollowing(context))
            {
                var foreItems = this.stripEncoders.Concat(new[] { this.bayFader });
                var backItems = this.stripFaders.Concat(new[] { this.bayEncoder });

                var backgrounds = new[] { this.baySwitches };
                var updates = this.stripSwitches;
                if (context.FlipToFader)
                {
                    backgrounds = backgrounds.Concat(foreItems).ToArray();
                    updates = updates.Concat(backItems).ToArray();
                }
                else
                {
                    backgrounds = backgrounds.Concat(backItems).ToArray();
                    updates = updates.Concat(foreItems).ToArray();
                }
                foreach (var registryGroup in updates)
                {
                    registryGroup.DisposeTemplate(true);
                }
                foreach (var registryGroup in backgrounds)
                {
                    registryGroup.DisposeTemplate(false);
                }
            }
            else
            {
                foreach (var registryGroup in this.BayControls)
                {
                    registryGroup.DisposeTemplate(true);
                }
                foreach (var registryGroup in this.StripControls)
                {
                    registryGroup.DisposeTemplate(false);
                }
            }
        }

        /// <summary>
        /// Loops forever on updateEvent; each wake copies the snapshot under the lock and rebuilds
        /// every assignment from that copy alone, so field changes made meanwhile wait for the next
        /// signal.
        /// </summary>
        private void UpdateAssignments()
        {
            Utils.StoreEventArgsStubLoader.QuoteOptions();
            AssignmentContext context = default(AssignmentContext);
            while (this.updateEvent.WaitOne())
            {
                try
                {
                    lock (this.contextLock)
                    {
                        context.CopyFrom(this.pendingContext);
                    }
                    // The follow-detail LED is lit while the bay follows or while a followed
                    // matrix is visible.
                    this.showFollowDetailFunction.SendToDisplays(IsBayFollowing(context) ||
                                                                 (context.FollowActive && context.MatrixVisible)
                        ? ActiveLed
                        : OffLed);

                    // A shown FX slot takes priority over the selected path; with no selection,
                    // regularity stays Off and BayBlankFunctions is used. The same group goes to
                    // the bay switches and to the fader or the encoder, depending on the flip.
                    if (IsBayFollowing(context))
                    {
                        // Bay Faders
                        var regularity = AssignerRegularity.Off;
                        var regular = 0;
                        string path;
                        if (context.FxSlotShown)
                        {
                            path = "BayFPFunctions.FX";
                            if (context.SelectedFxSlot != null)
                            {
                                regularity = context.SelectedFxSlot.Regularity;
                                regular = context.SelectedFxSlot.Regular;
                            }
                        }
                        else
                        {
                            path = "BayFPFunctions.Path";
                            if (context.SelectedPath != null)
                            {
                                regularity = context.SelectedPath.Regularity;
                                regular = context.SelectedPath.Regular;
                            }
                        }
                        FunctionGroupId functionGroupId;
                        if (regularity != AssignerRegularity.Off)
                        {
                            functionGroupId = new FunctionGroupId(path, regularity, regular);
                        }
                        else
                        {
                            functionGroupId = BayBlankFunctions;
                        }
                        AssignFunctionGroup(this.baySwitches, functionGroupId);
                        AssignFunctionGroup(context.FlipToFader ? this.bayFader : this.bayEncoder, functionGroupId);
                    }

                    // Strip Layer Encoders and/or Faders
                    var next = context.LayerIndex;
                    for (var i = 0; i < 12; i++)
                    {
                        // Update strip indexes
                        var stripPosition = 0;
                        var stripRegularity = AssignerRegularity.Off;
                        if (context.Layer != null)
                        {
                            context.Layer.PublishDockingPane(next, out stripPosition, out stripRegularity);
                        }
                        // The fader group and both query groups are built for each strip up front;
                        // strips without a path get StripBlankFunctions for all three.
                        var hasStrip = stripRegularity != AssignerRegularity.Off;
                        var faderGroup = hasStrip
                            ? new FunctionGroupId(StripPathFaderFunctions, stripRegularity, stripPosition)
                            : StripBlankFunctions;
                        var queryEncoderGroup = hasStrip
                            ? new FunctionGroupId(StripQueryEncoderFunctions, stripRegularity, stripPosition)
                            : StripBlankFunctions;
                        var queryFaderGroup = hasStrip
                            ? new FunctionGroupId(StripQueryFaderFunctions, stripRegularity, stripPosition)
                            : StripBlankFunctions;

                        // StripF Buttons
                        FunctionGroupId stripGroup;
                        // A followed, visible matrix overrides the strip path. Position
                        // MatrixStartLayerIndex + i of the matrix layer is used only when an input
                        // is selected, the layer exists, UpdateStream is false, the lookup
                        // succeeds and it gives a regularity other than Off; otherwise the strip
                        // is blanked.
                        if (Options.Options.HasMatrices && context.FollowActive && context.MatrixVisible)
                        {
                            if (context.MatrixInput != 0 && context.MatrixLayer != null &&
                                !context.MatrixLayer.UpdateStream &&
                                context.MatrixLayer.PublishDockingPane(context.MatrixStartLayerIndex + i, out var matrixPosition,
                                    out var matrixRegularity) &&
                                matrixRegularity != AssignerRegularity.Off)
                            {
                                stripGroup = new FunctionGroupId("StripFPMatrixFunctions", matrixRegularity, matrixPosition,
                                    context.MatrixInput);
                            }
                            else
                            {
                                stripGroup = StripBlankFunctions;
                            }
                        }
                        else if (hasStrip)
                        {
                            // The query show-faders value stays false unless a pan query shows
                            // faders for a strip that can flip.
                            var showFaders = FalseValue;
                            if (context.IsQueried)
                            {
                                // During a query, Fader mode puts the query encoder group on the
                                // strip, while Pan mode also swaps the fader group for the query
                                // fader group when CanFlipPan allows it. An unknown mode throws,
                                // which the catch below logs.
                                switch (context.QueryShowMode)
                                {
                                    case ShowMode.None:
                                        stripGroup = new FunctionGroupId(StripPathFunctions, stripRegularity, stripPosition);
                                        break;
                                    case ShowMode.Fader:
                                        stripGroup = queryEncoderGroup;
                                        break;
                                    case ShowMode.Pan:
                                        stripGroup = queryEncoderGroup;
                                        if (CanFlipPan(stripRegularity))
                                        {
                                            faderGroup = queryFaderGroup;
                                            showFaders = TrueValue;
                                        }
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                stripGroup = new FunctionGroupId(StripPathFunctions, stripRegularity, stripPosition);
                            }
                            // Sent only for strips with a path and no matrix override, so other
                            // strips keep their last show-faders value.
                            this.queryShowFadersFunctions[i].ProcessForm(showFaders, false);
                        }
                        else
                        {
                            stripGroup = StripBlankFunctions;
                        }
                        // While the bay follows, the strip switches and their primary encoder or
                        // fader are not reassigned here. The other control always receives
                        // faderGroup: for example, with FlipToFader false, stripSwitches[i] and
                        // stripEncoders[i] get stripGroup and stripFaders[i] gets faderGroup.
                        if (!IsBayFollowing(context))
                        {
                            AssignFunctionGroup(this.stripSwitches[i], stripGroup);
                            AssignFunctionGroup(context.FlipToFader ? this.stripFaders[i] : this.stripEncoders[i], stripGroup);
                        }
                        AssignFunctionGroup(context.FlipToFader ? this.stripEncoders[i] : this.stripFaders[i], faderGroup);
                        next++;
                    }

                    // Runs after all groups are assigned, so the true and false states match the
                    // new assignment.
                    UpdateControlStates(context);
                }
                catch (Exception exception)
                {
                    // Failures are logged as critical; unless the process setting asks to rethrow,
                    // the loop goes back to waiting, so one bad pass does not stop later updates.
                    Log.TraceEvent(TraceEventType.Critical, 0, exception.ToString());
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Pan queries swap faders for every strip regularity except FX.
        /// </summary>
        private bool CanFlipPan(AssignerRegularity regularity)
        {
            return regularity != AssignerRegularity.FX;
        }


        /// <summary>
        /// Looks up the function group's asset and passes it with the control group to
        /// NavigateDomainAndTestStream. A null id or a failed lookup is logged, and the control
        /// keeps its previous assignment.
        /// </summary>
        private void AssignFunctionGroup(RegistryTree controlGroup, FunctionGroupId functionGroupId)
        {
            if (functionGroupId == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "null functionGroupId is not valid - assign \"No Functions\" if necessary.");
                return;
            }
            MenuStream asset = Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(functionGroupId);
            if (asset == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    "0x{0:x4} Failed to find FunctionGroup {1} {2} {3} to assign to {4} {5}",
                    this.tileId, functionGroupId.Name, functionGroupId.Regularity,
                    functionGroupId.Regular, controlGroup.DisconnectDialog.Name, controlGroup.DisconnectDialog.Regular);
                return;
            }
            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroup, asset);
            Log.TraceEvent(TraceEventType.Verbose, 0,
                "0x{0:x4} Assigned {1} {2} {3} to {4} {5}",
                this.tileId, asset.CloneDevice.Name, asset.CloneDevice.Regularity,
                asset.CloneDevice.Regular, controlGroup.DisconnectDialog.Name, controlGroup.DisconnectDialog.Regular);
        }

        /// <summary>
        /// A query-state function that starts false. Its constructor registers, through
        /// PrintFunction, a ControlTypeRegistryTree labelled QryS and Query State together with two
        /// helpers built on this instance; UpdateHardware has an empty body, so state changes reach
        /// displays only through those registrations.
        /// </summary>
        public class AssemblyResolverRegistryTree : TemplateStackRegistryTree
        {
            private static readonly BoolValueEventArgs
                InitialValue = BoolValueEventArgs.False;

            public AssemblyResolverRegistryTree(string name, AssignerRegularity regularity, int regular, int subRegular)
                : base(InitialValue)
            {
                PrintFunction(
                    new ControlTypeRegistryTree(name, regularity, regular, subRegular,
                        new[] {"QryS", "Query State"}, this), new CommandServiceRegistryTree(this),
                    new ToolboxOptionsRegistryTree(this));
            }

            protected override void UpdateHardware()
            {
            }
        }
    }
}
