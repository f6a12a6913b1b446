/*
 * Drives the function assignments of one twelve-strip tile, plus its bay controls, from console UI
 * state. Event handlers on the UI thread record state such as the follow-channel mode, popup and
 * rack visibility, the selected path or FX slot, the banked layer, the matrix bank and crosspoint,
 * tile query show mode and flip-to-fader. Each change that matters calls RequestUpdate, which
 * copies the fields into pendingState under stateLock and signals updateEvent. A background thread
 * started by the constructor then copies that snapshot and assigns function groups to the strip
 * and bay control groups. It also switches their contexts on or off. Flip-to-fader swaps which
 * physical control, encoder or fader, receives the main strip functions; a static instance list
 * lets one tile apply its flip state to every tile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ControlSite
    {
        /// <summary>
        /// Names of the strip function groups that UpdateAssignments builds per strip from the
        /// layer's regularity and regular value; a group with the same name is assigned to
        /// different strips by changing only those two values.
        /// </summary>
        private const string StripPathFunctions = "StripFPFunctions.Path";
        private const string StripPathFaderFunctions = "StripFPFunctions.Path-Fader";
        private const string StripQueryEncoderFunctions = "StripFPFunctions.QueryEncoder";
        private const string StripQueryFaderFunctions = "StripFPFunctions.QueryFader";

        //Changed Feb 2020: To find out how many matrices are available
        private static readonly int matrixCount = Options.Options.HasMatrices ? AssignerRegularityHelper.Max(AssignerRegularity.MatrixItem) - AssignerRegularityHelper.Min(AssignerRegularity.MatrixItem) + 1 : 0;

        /// <summary>
        /// Shared by all instances; messages include the tile id in hex so traces from different
        /// tiles can be told apart.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource =
            new PRIRORA.Severity.SeverityTraceSource("FlipAndFollowGroupAssigner", SourceLevels.Information, true);

        //used when flipToFader mode toggles so assignments don't flicker between ON and OFF, to ON and PROCESSING to ON on mode change
        private static readonly BoolValueEventArgs queryStateOn = new BoolValueEventArgs(true);

        //used when flipToFader mode toggles so assignments don't flicker between ON and OFF, to ON and PROCESSING to ON on mode change
        private static readonly BoolValueEventArgs queryStateOff = new BoolValueEventArgs(false);
        /// <summary>
        /// ledOn marks an active flip state; ledPulse is shown for an inactive flip only while the
        /// query show mode is Primary, and ledOff otherwise.
        /// </summary>
        private static readonly LedValueEventArgs ledOn = new LedValueEventArgs(LedStatus.On, LedColourType.Green, LedColourType.None);
        private static readonly LedValueEventArgs ledPulse = new LedValueEventArgs(LedStatus.PulseFast, LedColourType.GreenAmber, LedColourType.None);
        private static readonly LedValueEventArgs ledOff = LedValueEventArgs.Off;
        /// <summary>
        /// Function ids that the constructor listens to through AssignById, each carrying its own
        /// location.
        /// </summary>
        private static readonly NetworkFunctionId channelPopupVisibleId = new NetworkFunctionId("ChannelPopup.Visible", AssignerRegularity.PersistentFunctions, 0, 0, AssignerFunctionLocation.PoiDestination);
        private static readonly NetworkFunctionId fxPopupVisibleId = new NetworkFunctionId("FXPopup.Visible", AssignerRegularity.PersistentFunctions, 0, 0, AssignerFunctionLocation.PoiDestination);
        private static readonly NetworkFunctionId channelViewId = new NetworkFunctionId("ScreenPageRootItem.ChannelView", AssignerRegularity.Modifier, 0, 0, AssignerFunctionLocation.PoiDestination);

        /// <summary>
        /// Fallback groups assigned whenever no path, FX slot or matrix source yields a non-default
        /// regularity, so a control group is never left with the previous target.
        /// </summary>
        private static readonly FunctionGroupId stripBlankFunctions = new FunctionGroupId("StripFPBlankFunctions", AssignerRegularity.PersistentFunctions, 0, 0);
        private static readonly FunctionGroupId bayBlankFunctions = new FunctionGroupId("BayFPBlankFunctions", AssignerRegularity.PersistentFunctions, 0, 0);
        /// <summary>
        /// Every constructed ControlSite adds itself here so OnFlipAllTilesToFader can reach every
        /// tile.
        /// </summary>
        private static readonly List<ControlSite> allInstances = new List<ControlSite>();

        #region Constructors and destructors

        /// <summary>Initializes a new instance of the <see cref="ControlSite"/> class.</summary>
        /// <param name="nextPropStore">The tile id.</param>
        /// <param name="syncObjectCache">Index of the first strip of this tile.</param>
        /// <param name="activeManager">Index used by the bay controls and functions.</param>
        /// <param name="wrapperDisposed">Source of the tile query events.</param>
        /// <param name="firstName">If true, the selected layer is wrapped in an activator that follows the SpillInfo control.</param>
        public ControlSite(int nextPropStore, int syncObjectCache, int activeManager, QueueSet wrapperDisposed, bool firstName = false)
        {
            // Assign private fields
            tileId = nextPropStore;
            // These fields must be set before UpdateFollowDetailTile and the loops below, because
            // both read tileId and firstStripIndex.
            this.firstStripIndex = syncObjectCache;
            // When true, SetLayer wraps every deployed layer in an ActivatorAttribute and the
            // SpillInfo control is listened to.
            this.handleSpillInfo = firstName;
            //---------------------------------------------------------------
            UpdateFollowDetailTile();
            // The follow-detail flag is recomputed whenever the configured tile id changes, so
            // only the matching tile drives the bay.
            ConsoleHardwareConfigStore.FollowDetailTileIdChanged += OnFollowDetailTileIdChanged;
            //---------------------------------------------------------------

            //must get the function groups before the functions have been assigned, because changing the assignment of functions will also unassign and / or reassign function groups
            //if functiongroups and functions were initialised at the same time then functiongroup might be unansigned with no function group to assign to it
            followChannelInactive = false;
            // The bay groups use activeManager as their regular value, while the strip groups
            // below use their own strip index.
            baySwitches = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId("BayFPControls.Switches", AssignerRegularity.PersistentControl, activeManager, 0));
            bayEncoder = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId("BayFPControls.Encoder", AssignerRegularity.PersistentControl, activeManager, 0));
            bayFader = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId("BayFPControls.Fader", AssignerRegularity.PersistentControl, activeManager, 0));

            // Strips sit at consecutive indices from firstStripIndex, so a firstStripIndex of 24
            // covers strips 24 to 35; array slot i always belongs to strip firstStripIndex + i.
            for (var index = 0; index < 12; index++)
            {
                var projectLocation = firstStripIndex + index;

                stripSwitches[index] = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId("StripFPControls.Switches", AssignerRegularity.BusFunctionGroup, projectLocation, 0));
                stripEncoders[index] = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId("StripFPControls.Encoder", AssignerRegularity.BusFunctionGroup, projectLocation, 0));
                stripFaders[index] = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId("StripFPControls.Fader", AssignerRegularity.BusFunctionGroup, projectLocation, 0));
                // One per strip; UpdateAssignments sends it on only for a Primary query of a layer
                // item that uses a path fader.
                queryShowFadersFunctions[index] = new TextFileSerializer("FlipAndFollowGroupAssigner.QueryShowFadersFunc", AssignerRegularity.BusFunctionGroup, projectLocation, 0);
            }

            // Both switches call back into the toggle handlers; the flip state lives in this
            // class, and its LEDs are driven explicitly through SendToDisplays.
            flipToFaderFunction = new EventTriggerSwitchAssignerFunction("FlipToFader", AssignerRegularity.PersistentControl, activeManager, 1, new[] { "F2F" }, OnFlipToFader, null, null, LedStatus.Off);
            flipAllTilesToFaderFunction = new EventTriggerSwitchAssignerFunction("FlipAllTilesToFader", AssignerRegularity.PersistentControl, activeManager, 1, new[] { "FA2F" }, OnFlipAllTilesToFader, null, null, LedStatus.Off);
            // Tile query start and end events; OnTileQueried also handles the case where this tile
            // itself is the one queried.
            wrapperDisposed.filterSet += OnTileQueried;
            wrapperDisposed.idDisposed += OnTileQueryEnded;

            // LED lit by the worker thread whenever the bay follows this tile or a matrix is shown
            // on it.
            tileShowFollowDetailFunction = new ReadonlyLedAssignerFunction("TileShowFollowDetailFn", AssignerRegularity.PersistentControl, activeManager, 0, LedStatus.Off, null);
            // These two controls are sent On when a query starts, the pan page for Primary show
            // mode and the gain page otherwise.
            queryPanPageControl = new AutoEventAssignerControl("QueryPanPage", AssignerRegularity.StorageFunctionalityControl, 0, 0);
            Assigner.TheAssigner.AssignByName(queryPanPageControl,
                "PanPage.QueryPanLeftRightFunction()", AssignerRegularity.Modifier, 0, 0);
            queryGainPageControl = new AutoEventAssignerControl("QueryGainPage", AssignerRegularity.StorageFunctionalityControl, 0, 0);
            Assigner.TheAssigner.AssignByName(queryGainPageControl,
                "GainPage.QueryPanLeftRightFunction()", AssignerRegularity.Modifier, 0, 0);
            // Added before the thread starts, so a flip-all from another tile can already reach
            // this instance.
            allInstances.Add(this);

            // Background thread, so it does not keep the process alive; it loops in
            // UpdateAssignments for the life of the process.
            Thread updateThread = new Thread(UpdateAssignments) { IsBackground = true, Name = $"FlipAndFollowGroupAssigner {nextPropStore} Update Assignments Thread" };
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            updateThread.Start();

            //---------------------------------------------------------------

            var bankToTileControl =
            new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.StorageFunctionalityControl,
             0, 0);
            // Banking a layer to this tile arrives here as a LayerPositionValueEventArgs carrying
            // the layer name and start index.
            bankToTileControl.DisplayChanged += OnAssignBankToTile;
            Assigner.TheAssigner.AssignByName(bankToTileControl, "AssignBankToTile", AssignerRegularity.PersistentControl,
                activeManager,
                0);

            //---------------------------------------------------------------

            AutoEventAssignerControl autoEventAssignerControl;
            // Only tiles created with the spill-info flag listen to SpillInfo, matching the
            // wrapping done in SetLayer.
            if (handleSpillInfo)
            {
                autoEventAssignerControl =
                new AutoEventAssignerControl("FlipAndFollowGroupAssigner.SpillInfo",
                 AssignerRegularity.StorageFunctionalityControl, 0, 0);
                autoEventAssignerControl.DisplayChanged += OnSpillInfo;
                Assigner.TheAssigner.AssignByName(autoEventAssignerControl, "SpillInfo",
                    AssignerRegularity.Modifier,
                    0, 1);
            }

            //---------------------------------------------------------------
            EventAssignerControl control;
            // Prefix that makes each listener control name unique per tile, for example
            // FlipAndFollowGroupAssigner.3 for tile 3.
            var controlPrefix = $"FlipAndFollowGroupAssigner.{nextPropStore}";
            // This control is not assigned here; UpdateSelectedFxSlotAssignment later assigns it
            // to whichever FX slot source is visible, or to no function.
            selectedFxSlotControl =
            new AutoEventAssignerControl(controlPrefix + ".SelectedFXSlot", AssignerRegularity.StorageFunctionalityControl, 0, 0);
            selectedFxSlotControl.DisplayChanged += OnSelectedFxSlotChanged;
            control =
            new AutoEventAssignerControl(controlPrefix + ".ModeState", AssignerRegularity.StorageFunctionalityControl, 0, 0);
            control.DisplayChanged += OnModeStateChanged;
            // The LED of the combined follow-channel function feeds followChannelInactive, which
            // is true whenever that LED is not On.
            Assigner.TheAssigner.AssignByName(control, "CombinedFollowChannel", AssignerRegularity.PersistentFunctions, 0, 0);

            control =
            new AutoEventAssignerControl(controlPrefix + ".ChanViewActive", AssignerRegularity.StorageFunctionalityControl, 0, 0);
            control.DisplayChanged += OnChanViewActiveChanged;
            Assigner.TheAssigner.AssignById(control, channelViewId, channelViewId.Location);

            control = new AutoEventAssignerControl(controlPrefix + ".FXRackVisible", AssignerRegularity.StorageFunctionalityControl,
              0, 0);
            control.DisplayChanged += OnFxRackVisibleChanged;
            Assigner.TheAssigner.AssignById(control, fxPopupVisibleId, fxPopupVisibleId.Location);

            // The matrix-visible flag is only tracked when matrices exist; otherwise it stays
            // false and the matrix branch in UpdateAssignments is never taken.
            if (Options.Options.HasMatrices)
            {
                control = new AutoEventAssignerControl(controlPrefix + ".MatrixVisible", AssignerRegularity.StorageFunctionalityControl, 0, 0);
                control.DisplayChanged += OnMatrixVisibleChanged;
                Assigner.TheAssigner.AssignByName(control, "Matrix.Visible", AssignerRegularity.PersistentFunctions, 0, 0);
            }
            // Insert selection is only tracked outside the live family, matching the same
            // condition in UpdateSelectedFxSlotAssignment.
            if (!Options.Options.IsLiveFamily)
            {
                control = new AutoEventAssignerControl(controlPrefix + ".DetailsInsertSelected", AssignerRegularity.StorageFunctionalityControl, 0, 0);
                control.DisplayChanged += OnDetailsInsertSelectedChanged;
                Assigner.TheAssigner.AssignByName(control, "Bay.SelectInsert", AssignerRegularity.Modifier, 0, 0);
            }

            control =
            new AutoEventAssignerControl(controlPrefix + ".ChannelPopupVisible",
              AssignerRegularity.StorageFunctionalityControl, 0, 0);
            control.DisplayChanged += OnChannelPopupVisibleChanged;
            Assigner.TheAssigner.AssignById(control, channelPopupVisibleId, channelPopupVisibleId.Location);

            control = new AutoEventAssignerControl(controlPrefix + ".SelectedPath",
              AssignerRegularity.StorageFunctionalityControl, 0, 0);
            control.DisplayChanged += OnSelectedPathChanged;
            Assigner.TheAssigner.AssignByName(control, "MasterSelectedPath", AssignerRegularity.Modifier, 0, 0);


            // Looks up layers named Matrix1 up to MatrixN; the as cast leaves a null entry for a
            // missing or wrongly typed layer, which is traced and later treated as a blank matrix
            // in UpdateAssignments.
            for (var index = 0; index < matrixCount; index++)
            {
                var matrixNum = index + 1;
                matrixLayers[index] = Singleton<DeviceServerLayout>.Instance.DeployStore("Matrix" + matrixNum) as StubContext;
                if (matrixLayers[index] == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, 
                        "Matrix layer " + matrixNum + " not found.");
                };
            }
            if (Options.Options.HasMatrices)
            {
                control = new AutoEventAssignerControl(controlPrefix + ".MatrixBankToScreenListener",
                  AssignerRegularity.StorageFunctionalityControl, 0, 0);
                control.DisplayChanged += OnMatrixBankToScreen;
                Assigner.TheAssigner.AssignByName(control, "MatrixBankToScreen", AssignerRegularity.Modifier, 0, 0);

                // One listener per matrix item index from Min to Max, so each matrix's selected
                // crosspoint reaches OnSelectedMatrixCrosspointChanged with its own MatrixNum.
                for (var index = AssignerRegularityHelper.Min(AssignerRegularity.MatrixItem); index <= AssignerRegularityHelper.Max(AssignerRegularity.MatrixItem); index++)
                {
                    control = new EventAssignerControl(controlPrefix + ".SelectedMatrixCrosspointListener",
                      AssignerRegularity.MatrixItem, index, 0);
                    control.DisplayChanged += OnSelectedMatrixCrosspointChanged;
                    Assigner.TheAssigner.AssignByName(control, "MatrixSelectedCrosspoint", AssignerRegularity.MatrixItem,
                        index,
                        0);
                }
            }

            // Set to the query state on while a query is active and off when it ends.
            queryStateFunction = new TextFileSerializer("FlipAndFollowGroupAssigner.QueryStateFunc", AssignerRegularity.PersistentControl, activeManager, 0);
        }
        #endregion
        // Private fields
        private int tileId { get; }
        private int firstStripIndex { get; }
        private readonly EventTriggerSwitchAssignerFunction flipToFaderFunction;
        private readonly EventTriggerSwitchAssignerFunction flipAllTilesToFaderFunction;
        private readonly ServerLayout baySwitches;
        private readonly ServerLayout bayEncoder;
        private readonly ServerLayout bayFader;
        /// <summary>
        /// Together with followChannelInactive and one visible source, this forms
        /// IsBayFollowActive.
        /// </summary>
        private bool isFollowDetailTile;
        private bool followChannelInactive;
        private bool fxRackVisible;
        private bool chanViewActive;
        /// <summary>
        /// Written only by UpdateSelectedFxSlotAssignment, and true exactly when the selected FX
        /// slot control was assigned to a real function.
        /// </summary>
        private bool fxSlotAssigned;
        private bool matrixVisible;

        private bool detailsInsertSelected;
        private bool channelPopupVisible;
        /// <summary>
        /// Indexed by matrix number minus one; entries may be null when the named layer was not
        /// found.
        /// </summary>
        private StubContext[] matrixLayers = new StubContext[matrixCount];
        /// <summary>
        /// Clones kept so the snapshot holds a value that later events replace rather than change.
        /// </summary>
        private RegularityRegularValueEventArgs selectedPath;
        private RegularityRegularValueEventArgs selectedFxSlot;
        private readonly ServerLayout[] stripSwitches = new ServerLayout[12];
        private readonly ServerLayout[] stripEncoders = new ServerLayout[12];
        private readonly ServerLayout[] stripFaders = new ServerLayout[12];
        private AutoEventAssignerControl selectedFxSlotControl;
        /// <summary>
        /// Strip window start within the banked layer; -1 until a bank arrives.
        /// </summary>
        private int layerIndex = -1;
        private bool flipToFaderState;
        /// <summary>
        /// Flip state in effect before a non-update query began, restored when the query ends.
        /// </summary>
        private bool savedFlipToFader;
        private ShowMode showMode;
        private bool showModeQueried;
        private readonly AutoEventAssignerControl queryPanPageControl;
        private readonly AutoEventAssignerControl queryGainPageControl;
        /// <summary>
        /// Last selected input per matrix, indexed by matrix number minus one; zero means no
        /// crosspoint and yields blank strips.
        /// </summary>
        private int[] matrixCrosspoints = new int[matrixCount];
        private readonly bool handleSpillInfo;
        private TeltanexEventArgs layerProject;
        private string layerName;
        /// <summary>
        /// One-based matrix number shown on this tile, or 0 before any valid MatrixBankToScreen
        /// event; RequestUpdate copies matrix data only for 1 to matrixCount.
        /// </summary>
        private int matrixBank; //Number of Matrix Bank
        private int matrixStartLayer;
        private readonly ReadonlyLedAssignerFunction tileShowFollowDetailFunction;
        private readonly TextFileSerializer queryStateFunction;
        /// <summary>
        /// Guards pendingState, which handlers write and the worker thread reads.
        /// </summary>
        private readonly object stateLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
        /// <summary>
        /// Latest snapshot requested; several requests before the worker wakes collapse into one
        /// pass using the newest values.
        /// </summary>
        private AssignmentState pendingState;
        private readonly TextFileSerializer[] queryShowFadersFunctions = new TextFileSerializer[12];

        #region Properties

        /// <summary>Gets all strip controls.</summary>
        private IEnumerable<ServerLayout> StripControls => stripSwitches.Concat(stripEncoders).Concat(stripFaders);

        /// <summary>
        /// The three bay groups, produced lazily on each enumeration.
        /// </summary>
        private IEnumerable<ServerLayout> BayControls
        {
            get
            {
                yield return baySwitches;
                yield return bayEncoder;
                yield return bayFader;
            }
        }

        #endregion

        #region Copied From Other Assigner

        /// <summary>
        /// Requests an update only when the flag actually changes, so repeated config events for
        /// other tiles cost nothing.
        /// </summary>
        private void UpdateFollowDetailTile()
        {
            bool isTile = tileId == ConsoleHardwareConfigStore.GetFollowDetailTileId();
            if (isTile != isFollowDetailTile)
            {
                this.isFollowDetailTile = isTile;
                RequestUpdate();
            }
        }

        private void OnFollowDetailTileIdChanged(object sender, ConsoleHardwareConfigStore.FollowDetailTileIdEventArgs e)
        {
            UpdateFollowDetailTile();
        }

        /// <summary>
        /// A new query, as opposed to an update of a running one, saves the current flip state and
        /// clears it, so strips show their normal layout during the query.
        /// </summary>
        private void OnTileQueried(DirectoryDictionary query)
        {
            if (!query.IsQueryUpdate)
            {
                savedFlipToFader = FlipToFader;
                FlipToFader = false;
            }

            // When this tile itself is the queried one it is treated as the end of a query: the
            // saved flip state is restored and the show mode reset.
            if (query.QueriedTileId == tileId)
            {
                OnTileQueryEnded();
                return;
            }

            // Recorded before the mode is overwritten, so a query update that keeps the same mode
            // does not repeat the assignment pass.
            var showModeChanged = !(showMode == query.ShowMode);
            showMode = query.ShowMode;
            showModeQueried = true;

            queryStateFunction.DisposeContext(queryStateOn, false);
            if (showMode == ShowMode.Primary)
            {
                queryPanPageControl.Send(SwitchValueEventArgs.On);
                // The flip LEDs are sent again here because the setter above ran while showMode
                // still held the previous mode; in Primary mode an inactive flip pulses to invite
                // a flip.
                flipToFaderFunction.SendToDisplays(FlipToFader ? ledOn : ledPulse);
                
                flipAllTilesToFaderFunction.SendToDisplays(FlipToFader ? ledOn : ledPulse);
            }
            else
            {
                queryGainPageControl.Send(SwitchValueEventArgs.On);
                flipToFaderFunction.SendToDisplays(FlipToFader ? ledOn : ledOff);
                
                flipAllTilesToFaderFunction.SendToDisplays(FlipToFader ? ledOn : ledOff);
            }

            // A query update only updates the assignments when the show mode has changed.
            if (query.IsQueryUpdate == false || showModeChanged) {
                this.RequestUpdate();
            }
        }

        /// <summary>
        /// Also called directly from OnTileQueried; restoring through the FlipToFader setter
        /// requests an update only if the state really changes, so the explicit request at the end
        /// makes sure the show-mode reset is applied.
        /// </summary>
        private void OnTileQueryEnded()
        {
            showModeQueried = false;
            showMode = ShowMode.Unknown;
            FlipToFader = savedFlipToFader;
            flipToFaderFunction.SendToDisplays(FlipToFader ? ledOn : ledOff);
            flipAllTilesToFaderFunction.SendToDisplays(FlipToFader ? ledOn : ledOff);
            queryStateFunction.DisposeContext(queryStateOff, false);
            this.RequestUpdate();
        }

        /// <summary>
        /// The bay follows this tile only when it is the follow-detail tile, the follow-channel
        /// function is not On, and a channel popup, an assigned FX slot or a matrix is visible.
        /// </summary>
        private bool IsBayFollowActive => isFollowDetailTile && followChannelInactive && (channelPopupVisible || fxSlotAssigned || matrixVisible);

        private bool FlipToFader
        {
            get
            {
                return flipToFaderState;
            }
            set
            {
                // Equal values return early, so assigning the same state repeats no LED send and
                // no update request.
                if (value == flipToFaderState)
                {
                    return;
                }
                flipToFaderState = value;

                var offLed = showMode == ShowMode.Primary ? ledPulse : ledOff;
                flipToFaderFunction.SendToDisplays(FlipToFader ? ledOn : offLed);
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFlipToFaderChanged {1}", tileId, FlipToFader);
                this.RequestUpdate();
            }
        }
        
        /// <summary>
        /// This tile toggles first and every other instance is then set to the new state; the loop
        /// also reaches this tile, where the setter returns at once because the value is unchanged.
        /// </summary>
        private void OnFlipAllTilesToFader()
        {
            // Inverts the toggle state
            FlipToFader = !FlipToFader;

            var offLed = showMode == ShowMode.Primary ? ledPulse : ledOff;                
            flipAllTilesToFaderFunction.SendToDisplays(FlipToFader ? ledOn : offLed);

            foreach (var site in allInstances)
            {
                site.FlipToFader = flipToFaderState;
            }
        }

        private void OnFlipToFader()
        {
            // Inverts the toggle state
            FlipToFader = !FlipToFader;
        }
        #endregion

        #region Based upon SoloGroupAssigner, some similarities with Talkback

        /// <summary>Returns true if the layer has changed.</summary>
        private bool SetLayer(string newLayerName)
        {
            // A repeated name is a no-op returning false, which keeps the subscription and wrapper
            // already in place.
            if (layerName == newLayerName)
            {
                return false;
            }
            if (layerProject != null)
            {
                // Unsubscribe from the old layer before replacing it so its changes no longer
                // trigger updates for this tile.
                layerProject.handlerDisposed -= OnLayerChanged;
            }
            layerProject = Singleton<DeviceServerLayout>.Instance.DeployStore(newLayerName);
            if (layerProject != null)
            {
                if (handleSpillInfo)
                {
                    // The wrapper replaces the layer, so the subscription below and later
                    // DisconnectEditor calls go through it, and OnSpillInfo can find it by type.
                    layerProject = new ActivatorAttribute(layerProject);
                }
                layerName = newLayerName;
                layerProject.handlerDisposed += OnLayerChanged;
            }
            else
            {
                // On failure the name is cleared and layerProject stays null, which makes every
                // strip blank; true is still returned so the caller requests an update.
                layerName = null;
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "Unknown layer " + newLayerName);
            }
            return true;
        }

        /// <summary>Updates the assignments if the changed layers may overlap the displayed strips.</summary>
        private void OnLayerChanged(int firstIndex, int lastIndex)
        {
            // A lastIndex of -1 is treated as open-ended. For example, with layerIndex 24, a
            // change from 30 to 40 passes because 30 <= 36 and 24 <= 40, while a change from 50 to
            // 60 fails the first test.
            if (firstIndex <= layerIndex + 12 && (layerIndex <= lastIndex || lastIndex == -1))
            {
                RequestUpdate();
            }
        }

        private void OnAssignBankToTile(object sender, ValueEventArgs args)
        {
            var e = args as LayerPositionValueEventArgs;
            if (e is null)
            {
                return;
            }
            // SetLayer runs first so the update requested below sees the new layerProject even
            // when only the name changed.
            bool layerChanged = SetLayer(e.LayerName);
            bool indexChanged = !(layerIndex == e.LayerIndex);
            layerIndex = e.LayerIndex;
            if (layerChanged || indexChanged)
            {
                RequestUpdate();
            }
        }

        private void OnSpillInfo(object sender, ValueEventArgs args)
        {
            var e = args as LayerPositionValueEventArgs;

            if (e is null)
            {
                return;
            }

            // Only acts when the spill targets the layer banked on this tile and that layer was
            // wrapped, which happens only with the spill-info flag.
            if (layerName == e.LayerName && layerProject is ActivatorAttribute activator)
            {
                activator.DisableActivator(e.LayerIndex);
            }
        }

        private void OnModeStateChanged(object sender, ValueEventArgs args)
        {
            var e = args as LedValueEventArgs;
            if (e is null)
            {
                return;
            }

            // Any LED status other than On, including pulsing, counts as inactive, and inactive is
            // the state that lets the bay follow.
            bool inactive = !(e.LedStatus == LedStatus.On);
            // to prevent the case where assignments are updated twice because of both followChannelMode and chanViewActive 
     
            if (followChannelInactive != inactive)
            {
                followChannelInactive = inactive;
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFollowChannelModeChanged {1}", tileId, e.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        private void OnChannelPopupVisibleChanged(object sender, ValueEventArgs args)
        {
            var e = args as LedValueEventArgs;
            if (e is null)
            {
                return;
            }

            var visible = (e.LedStatus == LedStatus.On);
            if (channelPopupVisible != visible)
            {
                channelPopupVisible = visible;

                // The insert-slot source in UpdateSelectedFxSlotAssignment depends on the popup
                // only while an insert is selected, so otherwise no reassignment is needed.
                if (detailsInsertSelected)
                {
                    UpdateSelectedFxSlotAssignment();
                }
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnChannelPopupVisibleChanged {1}", tileId, e.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        private void OnChanViewActiveChanged(object sender, ValueEventArgs args)
        {
            var e = args as LedValueEventArgs;
            if (e is null)
            {
                return;
            }

            var active = (e.LedStatus == LedStatus.On);
            if (chanViewActive != active)
            {
                chanViewActive = active;
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnChanViewActiveChanged {1}", tileId, e.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        private void OnFxRackVisibleChanged(object sender, ValueEventArgs args)
        {
            var e = args as LedValueEventArgs;
            if (e is null)
            {
                return;
            }

            var visible = (e.LedStatus == LedStatus.On);
            if (fxRackVisible != visible)
            {
                fxRackVisible = visible;
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFxRackVisibleChanged {1}", tileId, e.LedStatus == LedStatus.On);
                // Reassigned before the update request so the snapshot carries the fxSlotAssigned
                // value that matches the new rack visibility.
                UpdateSelectedFxSlotAssignment();
                RequestUpdate();
            }
        }

        private void OnSelectedPathChanged(object sender, ValueEventArgs args)
        {
            var e = args as RegularityRegularValueEventArgs;
            if (e is null)
            {
                return;
            }

            // Stored even when the bay is not following, so the latest path is ready when follow
            // becomes active; only the update request depends on it.
            selectedPath = (RegularityRegularValueEventArgs)e.Clone();
            if (IsBayFollowActive)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, $"0x{tileId:x4} OnSelectedPathChanged {selectedPath.Regular} {selectedPath.Regularity}");
                RequestUpdate();
            }
        }

        private void OnSelectedFxSlotChanged(object sender, ValueEventArgs args)
        {
            var e = args as RegularityRegularValueEventArgs;
            if (e is null)
            {
                return;
            }

            selectedFxSlot = (RegularityRegularValueEventArgs)e.Clone();
            if (IsBayFollowActive)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, $"0x{tileId:x4} OnSelectedFxSlotChanged {selectedFxSlot.Regular}");
                RequestUpdate();
            }
        }

        private void OnDetailsInsertSelectedChanged(object sender, ValueEventArgs args)
        {
            var e = args as LedValueEventArgs;
            if (e is null)
            {
                return;
            }

            bool selected = (e.LedStatus == LedStatus.On);
            if (detailsInsertSelected != selected)
            {
                detailsInsertSelected = selected;
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnDetailsInsertSelectedChanged {1}", tileId, e.LedStatus == LedStatus.On);
                // The insert selection matters only while the channel popup is visible, so the
                // selected FX slot assignment and the update run only then.
                if (channelPopupVisible)
                {
                    UpdateSelectedFxSlotAssignment();
                    RequestUpdate();
                }
            }
        }

        /// <summary>Assigns the selected FX slot control according to which view is visible.</summary>
        private void UpdateSelectedFxSlotAssignment()
        {
            // Sources are tried in priority order: an open FX rack wins over a selected insert in
            // the channel popup, and with neither the control is given no function.
            NetworkFunctionId functionId;
            bool assigned;
            if (fxRackVisible)
            {
                functionId = new NetworkFunctionId("FXSlots.SelectedRegular",
                    AssignerRegularity.Modifier, 0, 0, AssignerFunctionLocation.PoiDestination);
                assigned = true;
            }
            else if (!Options.Options.IsLiveFamily && channelPopupVisible && detailsInsertSelected)
            {
                functionId = new NetworkFunctionId("BayInsertedRackSlotHelper.Fn",
                    AssignerRegularity.PersistentControl, 1, 0, AssignerFunctionLocation.PoiDestination);
                assigned = true;
            }
            else
            {
                functionId = new NetworkFunctionId(CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.Control);
                assigned = false;
            }
            Assigner.TheAssigner.AssignById(selectedFxSlotControl, functionId, functionId.Location);

            // Set after the assignment call, so IsBayFollowActive and IsBayAssigned in later
            // snapshots reflect the source just chosen.
            fxSlotAssigned = assigned;
        }

        private void OnMatrixVisibleChanged(object sender, ValueEventArgs args)
        {
            var e = args as LedValueEventArgs;
            if (e is null)
            {
                return;
            }

            bool visible = (e.LedStatus == LedStatus.On);
            if (matrixVisible != visible)
            {
                matrixVisible = visible;
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnMatrixVisibleChanged {1}", tileId, e.LedStatus == LedStatus.On);
                RequestUpdate();
            }
        }

        private void OnMatrixBankToScreen(object sender, ValueEventArgs args)
        {
            var e = args as MatrixBankValueEventArgs;
            if (e is null)
            {
                return;
            }

            // Numbers outside 1 to matrixCount are rejected before being stored, so matrixBank
            // stays either 0 or a valid matrix number.
            if (e.MatrixNum < 1 || e.MatrixNum > matrixCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"Received matrix num {e.MatrixNum}");
                return;
            }

            // Stored regardless of visibility, so the current bank is used as soon as the matrix
            // view opens.
            this.matrixBank = e.MatrixNum;
            this.matrixStartLayer = e.StartLayerIndex;

            if (matrixVisible && IsBayFollowActive)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "OnMatrixBankToScreen");
                RequestUpdate();
            }
        }

        private void OnSelectedMatrixCrosspointChanged(object sender, ValueEventArgs args)
        {
            var e = args as MatrixCrosspointValueEventArgs;
            if (e is null)
            {
                return;
            }

            int matrixNum = e.MatrixNum;
            if (matrixNum < 1 || matrixNum > matrixCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    $"Received matrix num {matrixNum}");
                return;
            }

            // Every matrix's crosspoint is kept, but an update is requested only when that matrix
            // is the one banked to this tile.
            matrixCrosspoints[matrixNum - 1] = e.InputNum;
            if (matrixBank == matrixNum && matrixVisible && IsBayFollowActive)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "OnSelectedMatrixCrosspointChanged");
                RequestUpdate();
            }
        }

        #endregion

        // Copies the current state and tells the thread to do the work to update the assignments.
        private void RequestUpdate()
        {
            // Matrix data is copied only for a valid bank; with matrixBank 0 the snapshot keeps
            // its earlier matrix values, which are null and zero until a valid bank arrives.
            int matrixIndex;
            lock (stateLock)
            {
                pendingState.bayActive = IsBayFollowActive;
                pendingState.flipToFader = FlipToFader;
                pendingState.matrixVisible = matrixVisible;
                if (matrixBank >= 1 && matrixBank <= matrixCount)
                {
                    matrixIndex = matrixBank - 1;
                    pendingState.matrixLayer = matrixLayers[matrixIndex];
                    pendingState.matrixCrosspoint = matrixCrosspoints[matrixIndex];
                    pendingState.matrixStartLayer = matrixStartLayer;
                }
                pendingState.chanViewActive = chanViewActive;
                pendingState.fxSlotAssigned = fxSlotAssigned;
                pendingState.selectedFxSlot = selectedFxSlot;
                pendingState.selectedPath = selectedPath;
                pendingState.layerProject = layerProject;
                pendingState.layerIndex = layerIndex;
                pendingState.showModeQueried = showModeQueried;
                pendingState.showMode = showMode;
            }
            // Signalled outside the lock; the worker takes the lock itself to copy the snapshot.
            updateEvent.Set();
        }
        /// <summary>
        /// The bay takes over the strip switches only for the channel view or an FX slot; a visible
        /// matrix alone keeps bayActive true but leaves the strips in charge, showing matrix
        /// functions.
        /// </summary>
        private bool IsBayAssigned(AssignmentState state)
        {
            return state.bayActive && (state.chanViewActive || state.fxSlotAssigned);
        }

        #region Assignment Methods

        /// <summary>
        /// Contexts are switched after the assignment pass. In bay mode the strip switches are on
        /// and the bay switches off; without flip the strip encoders and bay fader are on and the
        /// strip faders and bay encoder off, and flip swaps those two sets.
        /// </summary>
        private void UpdateControlContexts(AssignmentState state)
        {
            if (IsBayAssigned(state))
            {
                IEnumerable<ServerLayout> encodersWithBayFader = stripEncoders.Concat(new[] { bayFader });
                IEnumerable<ServerLayout> fadersWithBayEncoder = stripFaders.Concat(new[] { bayEncoder });
                IEnumerable<ServerLayout> contextOff = new[] { baySwitches };
                IEnumerable<ServerLayout> contextOn = stripSwitches;
                if (state.flipToFader)
                {
                    contextOff = contextOff.Concat(encodersWithBayFader);
                    contextOn = contextOn.Concat(fadersWithBayEncoder);
                }
                else
                {
                    contextOff = contextOff.Concat(fadersWithBayEncoder);
                    contextOn = contextOn.Concat(encodersWithBayFader);
                }
                foreach (ServerLayout sLayout in contextOn)
                {
                    sLayout.AttachContext(true);
                }
                foreach (ServerLayout sLayout in contextOff)
                {
                    sLayout.AttachContext(false);
                }
            }
            else
            {
                // Outside bay mode every bay group is switched on and every strip group off.
                foreach (ServerLayout sLayout in BayControls)
                {
                    sLayout.AttachContext(true);
                }
                foreach (ServerLayout sLayout in StripControls)
                {
                    sLayout.AttachContext(false);
                }
            }

        }

        private void UpdateAssignments()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            AssignmentState state = new AssignmentState();
            // WaitOne with no timeout blocks until the next RequestUpdate, so the loop runs once
            // per burst of requests and never exits.
            while (updateEvent.WaitOne())
            {
                
                try
                {
                    lock (stateLock)
                    {
                        // The snapshot is copied under the lock and the rest of the pass works on
                        // this local copy, so handlers can keep writing pendingState meanwhile.
                        state.CopyFrom(pendingState);
                    }
                    // && binds tighter than ||, so the LED is on when the bay is assigned or when
                    // the bay is active with a matrix visible.
                    tileShowFollowDetailFunction.SendToDisplays(IsBayAssigned(state) || state.bayActive && state.matrixVisible ? ledOn : ledOff);
                    if (IsBayAssigned(state))
                    {
                        string groupName;
                        var regularity = default(AssignerRegularity);
                        int regular = 0;
                        // An assigned FX slot takes precedence over the selected path as the bay's
                        // target.
                        if (state.fxSlotAssigned)
                        {
                            // FX
                            groupName = "BayFPFunctions.FX";
                            if (state.selectedFxSlot != null)
                            {
                                regularity = state.selectedFxSlot.Regularity;
                                regular = state.selectedFxSlot.Regular;
                            }
                        }
                        else
                        {
                            // Tracks
                            groupName = "BayFPFunctions.Path";
                            if (state.selectedPath != null)
                            {
                                regularity = state.selectedPath.Regularity;
                                regular = state.selectedPath.Regular;
                            }
                        }

                        FunctionGroupId bayGroup;
                        // A default regularity means no slot or path has been received yet, so the
                        // blank bay group is used instead.
                        if (regularity != default(AssignerRegularity))
                        {
                            bayGroup = new FunctionGroupId(groupName, regularity, regular,
                                0);
                        }
                        else
                        {
                            bayGroup = bayBlankFunctions;
                        }

                        AssignFunctionGroup(baySwitches, bayGroup);
                        // The bay group goes to the bay switches plus the bay fader when flipped,
                        // or the bay encoder otherwise.
                        AssignFunctionGroup(state.flipToFader ? bayFader : bayEncoder, bayGroup);
                    }
                    // Strip i reads layer position layerIndex + i; for example, layerIndex 24
                    // covers positions 24 to 35.
                    var layer = state.layerIndex;
                    for (int index = 0; index < 12; index++)
                    {
                        int layerRegular;
                        AssignerRegularity layerRegularity;
                        if (state.layerProject != null)
                        {
                            state.layerProject.DisconnectEditor(layer, out layerRegular,
                                out layerRegularity);
                        }
                        else
                        {
                            layerRegular = 0;
                            layerRegularity = default(AssignerRegularity);
                        }

                        // The fader group is computed for every strip because the secondary
                        // control always receives it, whichever branch picks stripGroup.
                        FunctionGroupId faderGroup = (layerRegularity != default(AssignerRegularity))
                            ? new FunctionGroupId(StripPathFaderFunctions, layerRegularity, layerRegular, 0)
                            : stripBlankFunctions;

                        FunctionGroupId queryEncoderGroup = (layerRegularity != default(AssignerRegularity))
                            ? new FunctionGroupId(StripQueryEncoderFunctions, layerRegularity, layerRegular, 0)
                            : stripBlankFunctions;

                        FunctionGroupId queryFaderGroup = (layerRegularity != default(AssignerRegularity))
                            ? new FunctionGroupId(StripQueryFaderFunctions, layerRegularity, layerRegular, 0)
                            : stripBlankFunctions;

                        FunctionGroupId stripGroup;
                        // Matrix mode replaces the layer's path groups for the main strip
                        // controls; a strip is blank unless a crosspoint is selected, the matrix
                        // layer exists and is not BuildDomain, and its entry at matrixStartLayer +
                        // i resolves to a non-default regularity.
                        if (Options.Options.HasMatrices && state.bayActive && state.matrixVisible)
                        {
                            if (state.matrixCrosspoint != 0 && state.matrixLayer != null &&
                                !state.matrixLayer.BuildDomain &&
                                state.matrixLayer.DisconnectEditor(state.matrixStartLayer + index,
                                    out var valueToWrap,
                                    out var typeIfRelevant) && typeIfRelevant != default(AssignerRegularity))
                            {
                                // The selected crosspoint goes into the group id's last value, so
                                // all strips of a matrix target the same input.
                                stripGroup = new FunctionGroupId("StripFPMatrixFunctions", typeIfRelevant,
                                    valueToWrap, state.matrixCrosspoint);
                            }
                            else
                            {
                                stripGroup = stripBlankFunctions;
                            }
                        }
                        else if (layerRegularity != default(AssignerRegularity))
                        {
                            BoolValueEventArgs showFaders = queryStateOff;

                            // Without a query the strips show path functions; during a query,
                            // Focus and Primary show query encoder functions, and Unknown falls
                            // back to path functions.
                            if (state.showModeQueried)
                            {
                                switch (state.showMode)
                                {
                                    case ShowMode.Unknown:
                                        stripGroup = new FunctionGroupId(StripPathFunctions, layerRegularity, layerRegular, 0);
                                        break;
                                    case ShowMode.Focus:
                                        stripGroup = queryEncoderGroup;
                                        break;
                                    case ShowMode.Primary:
                                        stripGroup = queryEncoderGroup;
                                        // VCA items keep their normal fader group; every other
                                        // item gets the query fader group and its show-faders
                                        // state on.
                                        if (UsesPathFader(layerRegularity))
                                        {
                                            faderGroup = queryFaderGroup;
                                            showFaders = queryStateOn;
                                        }
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                stripGroup = new FunctionGroupId(StripPathFunctions, layerRegularity, layerRegular, 0);
                            }

                            // Updated only for strips with a layer item, so strips in matrix mode
                            // or blank strips keep their last show-faders state.
                            queryShowFadersFunctions[index].DisposeContext(showFaders, false);
                        }
                        else
                        {
                            stripGroup = stripBlankFunctions;
                        }

                        // In bay mode the strip switches and main controls are left as they are,
                        // because UpdateControlContexts switches them off; only the secondary
                        // control is reassigned.
                        if (!IsBayAssigned(state))
                        {
                            AssignFunctionGroup(stripSwitches[index], stripGroup);
                            AssignFunctionGroup(state.flipToFader ? stripFaders[index] : stripEncoders[index], stripGroup);
                        }

                        // The secondary control takes faderGroup: the strip fader normally, or the
                        // strip encoder when flipped, which is how flip-to-fader swaps the two
                        // controls.
                        AssignFunctionGroup(state.flipToFader ? stripEncoders[index] : stripFaders[index], faderGroup);
                        layer++;
                    }
                    UpdateControlContexts(state);
                }
                catch (Exception exception)
                {
                    traceSource.TraceEvent(TraceEventType.Critical, 0, exception.ToString());
                    // Otherwise the loop continues with the next request; rethrowing on this
                    // thread lets the exception go unhandled, which ends the process under .NET
                    // rules.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// False only for VCA items; every other regularity uses the path fader.
        /// </summary>
        private bool UsesPathFader(AssignerRegularity regularity)
        {
            return !(regularity == AssignerRegularity.VcaItem);
        }

        private void AssignFunctionGroup(ServerLayout controlGroup, FunctionGroupId functionGroupId)
        {
            // A null id is traced and skipped rather than thrown, leaving the control group's
            // previous assignment in place.
            if (functionGroupId == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"null functionGroupId is not valid - assign \"No Functions\" if necessary.");
                return;
            }

            // A missing function group is likewise traced with both ends named, and the control
            // group keeps its previous assignment.
            PartitionEventArgs functionGroup = Singleton<GroupSite>.Instance.AllocatePlugin(functionGroupId);

            if (functionGroup == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, $"0x{tileId:x4} Failed to find FunctionGroup {functionGroupId.Name} {functionGroupId.Regularity} {functionGroupId.Regular} to assign to {controlGroup.GenerateDockingPane.Name} {controlGroup.GenerateDockingPane.Regular}");
                return;
            }
            Singleton<GroupSite>.Instance.ExtractTreeNode(controlGroup, functionGroup);
            traceSource.TraceEvent(TraceEventType.Verbose, 0, $"0x{tileId:x4} Assigned {functionGroup.FreeLine.Name} {functionGroup.FreeLine.Regularity} {functionGroup.FreeLine.Regular}" + " to " + $"{controlGroup.GenerateDockingPane.Name} {controlGroup.GenerateDockingPane.Regular}");
        }

        #endregion

        /// <summary>
        /// Switch-type function that holds a boolean query state, starting false; the two query
        /// state functions and the twelve show-faders functions are instances of it.
        /// </summary>
        public class TextFileSerializer : ConnectionType
        {
            /// <summary>
            /// The four arguments go straight to TextFile along with fixed labels, and this
            /// instance is passed to all three parts handed to ReduceDatabase.
            /// </summary>
            public TextFileSerializer(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed) : base(initialState)
            {
                ReduceDatabase(new TextFile(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, new[] { "QryS", "Query State" }, this), new StubStack(this), new DeploymentScope(this));
            }

            /// <summary>
            /// Static, so it is initialised before any instance constructor passes it to the base
            /// class.
            /// </summary>
            private static readonly BoolValueEventArgs initialState = BoolValueEventArgs.False;

            /// <summary>
            /// Left empty, so state changes here reach no hardware.
            /// </summary>
            protected override void UpdateHardware()
            {
            }
        }

        /// <summary>
        /// Value type, so assigning it or calling CopyFrom copies every field; the event-args and
        /// layer fields still refer to the same objects as pendingState.
        /// </summary>
        private struct AssignmentState
        {
            public bool bayActive;
            public bool flipToFader;
            public bool matrixVisible;
            public StubContext matrixLayer;
            public int matrixCrosspoint;
            public int matrixStartLayer;
            public bool chanViewActive;
            public bool fxSlotAssigned;
            public RegularityRegularValueEventArgs selectedFxSlot;
            public RegularityRegularValueEventArgs selectedPath;
            public TeltanexEventArgs layerProject;
            public int layerIndex;
            public bool showModeQueried;
            public ShowMode showMode;

            /// <summary>
            /// Copies all fourteen fields, so the result equals plain struct assignment.
            /// </summary>
            public void CopyFrom(AssignmentState other)
            {
                this.bayActive = other.bayActive;
                flipToFader = other.flipToFader;
                matrixVisible = other.matrixVisible;
                matrixLayer = other.matrixLayer;
                matrixCrosspoint = other.matrixCrosspoint;
                matrixStartLayer = other.matrixStartLayer;
                chanViewActive = other.chanViewActive;
                fxSlotAssigned = other.fxSlotAssigned;
                selectedFxSlot = other.selectedFxSlot;
                selectedPath = other.selectedPath;
                layerProject = other.layerProject;
                layerIndex = other.layerIndex;
                showModeQueried = other.showModeQueried;
                showMode = other.showMode;
            }
        }
    }
}
