/*
 * Decides, per tile, which function groups drive one bay's four shared control groups and twelve
 * strips of per-strip control groups. It also switches the contexts of those groups between a
 * per-strip path layout and a bay-level follow layout. Console state arrives through listener
 * controls. Their PrepareChanged handlers record whether output is valid, and their DisplayChanged
 * handlers update flag and selection fields. Every relevant change ends in UpdateRegions, which
 * copies those fields into the shared m_task snapshot under m_updateRegionsLock and signals an
 * AutoResetEvent. A background thread started by the constructor wakes on that signal, copies the
 * snapshot under the same lock, and then does every group assignment, LED send and context switch
 * outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.GraphicsAssignerLib.Swap;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// The constructor is protected, so instances come from derived types, which can also override
    /// OnFxDetailsVisibilityChanged to react to detail visibility.
    /// </summary>
    public class FlipAndFollowGroupAssigner
    {
        /// <summary>
        /// Number of strips each instance handles. It sizes every per-strip array and bounds the
        /// worker's strip loop, so array slot i always maps to strip regular m_moverOffset + i.
        /// </summary>
        private const int StripCount = 12;

        /// <summary>
        /// Function group names used by the worker's strip loop. Each is combined with the
        /// regularity and regular read from the selected path layer to form a FunctionGroupId.
        /// </summary>
        private const string StripFPFunctionsPath = "StripFPFunctions.Path";
        private const string StripFPFunctionsPathFader = "StripFPFunctions.Path-Fader";
        private const string StripFPFunctionsQueryEncoder = "StripFPFunctions.QueryEncoder";
        private const string StripFPFunctionsQueryFader = "StripFPFunctions.QueryFader";

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("FlipAndFollowGroupAssigner", SourceLevels.Information);

        /// <summary>
        /// Bay-wide control groups for regular bayRegular. In follow layout the worker assigns bay
        /// FX or path functions to them, and AllMetersFunctions yields these four.
        /// </summary>
        private readonly ControlGroup m_bayFPFunctionsSwitchesGroup;
        private readonly ControlGroup m_bayFPFunctionsEncoderGroup;
        private readonly ControlGroup m_bayFPFunctionsFaderGroup;
        private readonly ControlGroup m_bayFPFunctionsPathLabelGroup;

        /// <summary>
        /// Per-strip control groups indexed 0 to 11, found for regulars m_moverOffset to
        /// m_moverOffset + 11. The constructor asserts that each lookup returned a group.
        /// </summary>
        private readonly ControlGroup[] m_stripFPFunctionsSwitchesGroup = new ControlGroup[StripCount];
        private readonly ControlGroup[] m_stripFPFunctionsEncoderGroup = new ControlGroup[StripCount];
        private readonly ControlGroup[] m_stripFPFunctionsFaderGroup = new ControlGroup[StripCount];
        private readonly ControlGroup[] m_stripFPFunctionsPathLabelGroup = new ControlGroup[StripCount];

        /// <summary>
        /// Fallback function group assigned to a strip when its layer element has regularity 0 or
        /// when matrix view has no crosspoint to show.
        /// </summary>
        private static readonly FunctionGroupId s_stripFPBlankFunctions = new FunctionGroupId("StripFPBlankFunctions", AssignerRegularity.PerConsole, 0, 0);

        /// <summary>
        /// Per-strip read-only LEDs the worker drives: the locked flag of the layer element, the
        /// query-faders state and the flip-to-fader state.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction[] m_isLockedFunc = new ReadonlyLedAssignerFunction[StripCount];
        private readonly ReadonlyLedAssignerFunction[] m_queryShowFadersFunc = new ReadonlyLedAssignerFunction[StripCount];
        private readonly ReadonlyLedAssignerFunction[] m_flipToFaderFunc = new ReadonlyLedAssignerFunction[StripCount];

        /// <summary>
        /// The per-strip flip-to-fader LED functions; the tile groups name them by this member.
        /// </summary>
        public ReadonlyLedAssignerFunction[] FlipToFader => m_flipToFaderFunc;

        /// <summary>
        /// Bay LED the worker sets On exactly when the snapshot's ShouldShow is true.
        /// </summary>
        private readonly ReadonlyLedAssignerFunction m_tileShowFollowDetailFn;

        /// <summary>
        /// Controls the worker sends On when a query is shown: the pan page one for ShowMode.Faders
        /// and the gain page one for every other mode.
        /// </summary>
        private readonly AutoEventAssignerControl m_queryPanPageCtl;
        private readonly AutoEventAssignerControl m_queryGainPageCtl;

        /// <summary>
        /// Fallback for the bay groups when no FX slot or path with a nonzero regularity is
        /// selected.
        /// </summary>
        private static readonly FunctionGroupId s_bayFPBlankFunctions = new FunctionGroupId("BayFPBlankFunctions", AssignerRegularity.PerConsole, 0, 0);

        private static readonly List<FlipAndFollowGroupAssigner> s_instances = new List<FlipAndFollowGroupAssigner>();

        /// <summary>
        /// Number of matrices, taken as the span of PerMatrix regulars; for example Min 1 and Max 4
        /// give 4. It is zero without matrices, which leaves both matrix arrays empty and makes
        /// every matrix number fail the 1..Length checks below.
        /// </summary>
        private static readonly int s_matrixCount = Options.Options.HasMatrices ? AssignerRegularity.PerMatrix.Max() - AssignerRegularity.PerMatrix.Min() + 1 : 0;

        /// <summary>
        /// Tile identifier. It is compared against the swapped queried tile, and trace lines print
        /// it as four hex digits, so tile 18 shows as 0x0012.
        /// </summary>
        protected readonly int m_tileId;

        /// <summary>
        /// First strip regular for this instance; an offset of 12 makes it handle strip regulars 12
        /// to 23.
        /// </summary>
        private readonly int m_moverOffset;
        private readonly bool m_spillable;
        /// <summary>
        /// m_followDetailModeIsOff holds whether the ModeState control's output is valid, not the
        /// mode itself. The mode value lands in m_followChannelModeIsOff, which gates ShowForm.
        /// </summary>
        private bool m_followDetailModeIsOff;
        private bool m_followChannelModeIsOff;
        /// <summary>
        /// m_chanViewActive, m_channelPopupVisible, m_matrixVisible and m_selectedPath hold output
        /// validity. The values they gate are stored in m_followDetailModeExportShowFaders,
        /// m_followModeChecked, m_matrixChanNum and m_currSelectedPath.
        /// </summary>
        private bool m_chanViewActive;
        private bool m_screenQueryViewActive;
        /// <summary>
        /// Each *Valid field records the PrepareChanged validity of the control whose value sits in
        /// the field just above it. Its DisplayChanged handler ignores values while the *Valid
        /// field is false.
        /// </summary>
        private bool m_screenQueryViewActiveValid;
        private bool m_fxRackVisible;
        private bool m_fxRackVisibleValid;
        private bool m_detailsInsertPageSelected;
        private bool m_detailsInsertPageSelectedValid;
        private bool m_channelPopupVisible;
        private bool m_selectedPath;
        private bool m_followDetailModeExportShowFaders;
        private bool m_followModeChecked;
        /// <summary>
        /// Selected FX slot and selected path, stored as Clone results of the incoming args. Each
        /// is null when nothing is selected or when its control's output is invalid.
        /// </summary>
        private RegularityRegularValueEventArgs m_currSelectedFxSlot;
        private RegularityRegularValueEventArgs m_currSelectedPath;

        /// <summary>
        /// Result of the last UpdateFollowDetailVisible call: true when either the fader strips or
        /// the FX detail are visible. ShowForm reads it, and UpdateRegions copies it into
        /// FxDetailVisible.
        /// </summary>
        private bool m_currFunctionVisible;

        /// <summary>
        /// Query show mode from QueryManager and the queried tile id. m_queryTileId is null after
        /// OnUnQuery, and the worker reads both fields directly rather than from its snapshot.
        /// </summary>
        private ShowMode m_queryShowMode = ShowMode.Routes;
        private int? m_queryTileId;
        /// <summary>
        /// Set by a query and cleared only by a swap. An unquery leaves it unchanged.
        /// </summary>
        private bool m_onQuery;
        private bool m_talkbackGroupsViewActive;
        private bool m_talkbackGroupsViewActiveValid;
        private bool m_matrixVisible;
        private bool m_matrixChanNum;

        protected EventAssignerControl m_selectedFxSlotCtrl;
        protected EventAssignerControl m_followChannelModeControl;
        protected EventAssignerControl m_channelViewActiveControl;
        protected EventAssignerControl m_screenQueryViewActiveControl;
        protected EventAssignerControl m_talkbackGroupsViewActiveControl;
        protected EventAssignerControl m_fxRackVisibleControl;
        protected EventAssignerControl m_matrixVisibleControl;
        protected EventAssignerControl m_detailsInsertPageSelectedControl;
        protected EventAssignerControl m_channelPopupVisibleControl;
        protected EventAssignerControl m_selectedPathControl;
        protected EventAssignerControl m_matrixBankToScreenControl;

        /// <summary>
        /// Crosspoint listener controls and their validity, keyed by PerMatrix regular. A regular
        /// that has no validity entry yet is treated as invalid.
        /// </summary>
        protected Dictionary<int, EventAssignerControl> m_matrixSelectedCrosspointControl = new Dictionary<int, EventAssignerControl>();
        protected Dictionary<int, bool> m_matrixSelectedCrosspointControlOuputValid = new Dictionary<int, bool>();

        /// <summary>
        /// Guards m_task. Handlers write it and the worker copies it, so each pass sees one
        /// consistent set of fields.
        /// </summary>
        private readonly object m_updateRegionsLock = new object();
        /// <summary>
        /// Auto-reset signal from UpdateRegions to the worker. Several Set calls before the worker
        /// wakes collapse into one pass over the latest snapshot.
        /// </summary>
        private readonly AutoResetEvent m_updateRegionsPulse = new AutoResetEvent(false);
        /// <summary>
        /// Latest snapshot written by UpdateRegions. It is a struct, so ExtractFrom copies its
        /// fields into the worker's own local task.
        /// </summary>
        private GroupsUpdateTask m_task;

        /// <summary>
        /// Validity of the selected FX slot control; while it is false, FX slot values are dropped.
        /// </summary>
        private bool m_changeSendLevelOnSelPath;

        /// <summary>
        /// Holds whether the bay flip-to-fader LED was On, and becomes the snapshot's FlipToFader.
        /// </summary>
        private bool m_forceUpdateRegions;

        private bool m_matrixBankToScreenChanged;

        /// <summary>
        /// Matrix layer for matrix N sits at index N-1, and the last input received for that matrix
        /// sits at the same index in m_currentCrosspoints. Entries stay null if a layer lookup
        /// fails.
        /// </summary>
        private readonly MatrixLayer[] m_matrices = new MatrixLayer[s_matrixCount];
        private readonly int[] m_currentCrosspoints = new int[s_matrixCount];
        /// <summary>
        /// Matrix number shown on screen (1-based, 0 after invalid output) and its start layer
        /// index. UpdateRegions turns an out-of-range number into a null CurrMatrix.
        /// </summary>
        private int m_screenMatrixNum;
        private int m_screenMatrixStartLayerIndex;

        /// <summary>
        /// Start index of this tile's window into the selected path layer, so strip i reads element
        /// m_selectedPathLayerIndex + i. It is -1 until the first bank assignment.
        /// </summary>
        private int m_selectedPathLayerIndex = -1;
        private IAssignerLayer m_selectedPathLayer;
        /// <summary>
        /// Created only for spillable tiles. SetLayer forwards each new layer and its name to it.
        /// </summary>
        private readonly GraphicsAssigner.GroupAssignerSpillHelper m_packageOptionsDriveConverter;
        private string m_selectedLayerName;

        /// <summary>
        /// Finds all control groups, creates the per-strip LED functions, wires the listener
        /// controls and starts the worker thread. The worker starts before most handlers are
        /// subscribed and idles on m_updateRegionsPulse until the first UpdateRegions call.
        /// </summary>
        protected FlipAndFollowGroupAssigner(int tileId, int stripOffset, int bayRegular, IHandlesQueryEvents queryInterface, bool spillable = false)
        {
            m_tileId = tileId;
            m_moverOffset = stripOffset;
            m_spillable = spillable;
            m_followChannelModeIsOff = false;

            // All four bay groups share regularity PerBay and regular bayRegular; only their names
            // differ.
            m_bayFPFunctionsSwitchesGroup = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("BayFPControls.Switches", AssignerRegularity.PerBay, bayRegular, 0));
            m_bayFPFunctionsEncoderGroup = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("BayFPControls.Encoder", AssignerRegularity.PerBay, bayRegular, 0));
            m_bayFPFunctionsFaderGroup = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("BayFPControls.Fader", AssignerRegularity.PerBay, bayRegular, 0));
            m_bayFPFunctionsPathLabelGroup = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("BayFPControls.PathLabel", AssignerRegularity.PerBay, bayRegular, 0));

            for (int i = 0; i < StripCount; ++i)
            {
                // Strip regular for array slot i; for example, offset 12 and i 3 give regular 15.
                int reg = m_moverOffset + i;

                m_stripFPFunctionsSwitchesGroup[i] = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("StripFPControls.Switches", AssignerRegularity.PerStrip, reg, 0));
                m_stripFPFunctionsEncoderGroup[i] = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("StripFPControls.Encoder", AssignerRegularity.PerStrip, reg, 0));
                m_stripFPFunctionsFaderGroup[i] = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("StripFPControls.Fader", AssignerRegularity.PerStrip, reg, 0));
                m_stripFPFunctionsPathLabelGroup[i] = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId("StripFPControls.PathLabel", AssignerRegularity.PerStrip, reg, 0));

                PriroraAssert.Assert(m_stripFPFunctionsSwitchesGroup[i] != null);
                PriroraAssert.Assert(m_stripFPFunctionsEncoderGroup[i] != null);
                PriroraAssert.Assert(m_stripFPFunctionsFaderGroup[i] != null);
                PriroraAssert.Assert(m_stripFPFunctionsPathLabelGroup[i] != null);
                // All three LEDs start Off and are refreshed by worker passes.
                m_queryShowFadersFunc[i] = new ReadonlyLedAssignerFunction("FlipAndFollowGroupAssigner.QueryShowFadersFunc", AssignerRegularity.PerStrip, reg, 0, LedStatus.Off);
                m_isLockedFunc[i] = new ReadonlyLedAssignerFunction("FlipAndFollowGroupAssigner.IsPathLockedFunc", AssignerRegularity.PerStrip, reg, 0, LedStatus.Off);
                m_flipToFaderFunc[i] = new ReadonlyLedAssignerFunction("FlipAndFollowGroupAssigner.FlipToFader", AssignerRegularity.PerStrip, reg, 0, LedStatus.Off);
            }

            // The bay flip-to-fader state arrives here. OnFlipToFaderChanged turns this LED into
            // the FlipToFader flag used by every later assignment.
            var assignerControl = new EventAssignerControl("Tile.Bay.FlipAndFollow.FlipToFader", AssignerRegularity.PerBay, bayRegular, 0);
            assignerControl.DisplayChanged += OnFlipToFaderChanged;
            Assigner.TheAssigner.AssignById(assignerControl, new NetworkFunctionId("FlipToFaderState.FlipToFaderFunc", AssignerRegularity.PerBay, bayRegular, 0, AssignerFunctionLocation.Here));

            m_tileShowFollowDetailFn = new ReadonlyLedAssignerFunction("TileShowFollowDetailFn", AssignerRegularity.PerBay, bayRegular, 0, LedStatus.Off);

            // Per-console query page controls that the worker fires when a query is shown.
            m_queryPanPageCtl = new AutoEventAssignerControl("QueryPanPage", AssignerRegularity.PerAutomatic, 0, 0);
            Assigner.TheAssigner.AssignById(m_queryPanPageCtl, new NetworkFunctionId("PanPage.QueryPanLeftRightFunction()", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));

            m_queryGainPageCtl = new AutoEventAssignerControl("QueryGainPage", AssignerRegularity.PerAutomatic, 0, 0);
            Assigner.TheAssigner.AssignById(m_queryGainPageCtl, new NetworkFunctionId("GainPage.QueryPanLeftRightFunction()", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));

            s_instances.Add(this);

            // IsBackground lets the process exit while this thread is blocked in WaitOne.
            var thread = new Thread(CalculateGroupsLoop);
            thread.IsBackground = true;
            thread.Name = string.Format("FlipAndFollowGroupAssigner {0} Update Assignments Thread", tileId);
            ThreadManager.Add();
            thread.Start();

            // Only spillable tiles get a spill helper, and only their path layers are wrapped in a
            // SpillingLayer by SetLayer.
            if (spillable)
            {
                m_packageOptionsDriveConverter = new GraphicsAssigner.GroupAssignerSpillHelper(tileId);
            }

            // Bank assignments for this bay set the selected path layer and its start index
            // through OnAssignBankToTile.
            var asssignBankToTileCtl = new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.PerAutomatic, 0, 0);
            asssignBankToTileCtl.DisplayChanged += OnAssignBankToTile;
            Assigner.TheAssigner.AssignById(asssignBankToTileCtl, new NetworkFunctionId("AssignBankToTile", AssignerRegularity.PerBay, bayRegular, 0, AssignerFunctionLocation.Here));

            // Prefix shared by this tile's listener control names; for example, tile 5 gives
            // FlipAndFollowGroupAssigner.5.SelectedFXSlot.
            string stemName = "FlipAndFollowGroupAssigner." + tileId;

            // m_selectedFxSlotCtrl
            m_selectedFxSlotCtrl = new AutoEventAssignerControl(stemName + ".SelectedFXSlot", AssignerRegularity.PerConsole, 0, 0);
            // Pattern repeated for each listener below: PrepareChanged records validity and resets
            // the value when output is invalid, and DisplayChanged applies a value only while it
            // is valid.
            m_selectedFxSlotCtrl.PrepareChanged += OnSelectedFxSlotPrepareChanged;
            m_selectedFxSlotCtrl.DisplayChanged += OnSelectedFxSlotChanged;

            // m_followChannelModeControl
            m_followChannelModeControl = new AutoEventAssignerControl(stemName + ".ModeState", AssignerRegularity.PerConsole, 0, 0);
            m_followChannelModeControl.PrepareChanged += OnFollowDetailModePrepareChanged;
            m_followChannelModeControl.DisplayChanged += OnFollowDetailModeChanged;

            // m_channelViewActiveControl
            m_channelViewActiveControl = new AutoEventAssignerControl(stemName + ".ChanViewActive", AssignerRegularity.PerConsole, 0, 0);
            m_channelViewActiveControl.PrepareChanged += OnChanViewActivePrepareChanged;
            m_channelViewActiveControl.DisplayChanged += OnChanViewActiveChanged;

            // Screen query, talkback and matrix listeners exist only when their option is set.
            // Otherwise their fields stay null and the flags they drive stay false.
            if (Options.Options.HasScreenQuery)
            {
                // m_screenQueryViewActiveControl
                m_screenQueryViewActiveControl = new AutoEventAssignerControl(stemName + ".ScreenQueryViewActive", AssignerRegularity.PerConsole, 0, 0);
                m_screenQueryViewActiveControl.PrepareChanged += OnScreenQueryViewActivePrepareChanged;
                m_screenQueryViewActiveControl.DisplayChanged += OnScreenQueryActiveChanged;
            }

            // m_talkbackGroupsViewActiveControl
            if (Options.Options.HasTalkbackGroups)
            {
                m_talkbackGroupsViewActiveControl = new AutoEventAssignerControl(stemName + ".TalkbackGroupsViewActive", AssignerRegularity.PerConsole, 0, 0);
                m_talkbackGroupsViewActiveControl.PrepareChanged += OnTalkbackGroupsViewActivePrepareChanged;
                m_talkbackGroupsViewActiveControl.DisplayChanged += OnTalkbackGroupsViewActiveChanged;
            }

            // m_fxRackVisibleControl
            m_fxRackVisibleControl = new AutoEventAssignerControl(stemName + ".FXRackVisible", AssignerRegularity.PerConsole, 0, 0);
            m_fxRackVisibleControl.PrepareChanged += OnFxRackVisiblePrepareChanged;
            m_fxRackVisibleControl.DisplayChanged += OnFxRackVisibleChanged;

            // m_matrixVisibleControl
            if (Options.Options.HasMatrices)
            {
                m_matrixVisibleControl = new AutoEventAssignerControl(stemName + ".MatrixVisible", AssignerRegularity.PerConsole, 0, 0);
                m_matrixVisibleControl.PrepareChanged += OnMatrixVisiblePrepareChanged;
                m_matrixVisibleControl.DisplayChanged += OnMatrixVisibleChanged;
            }

            // m_detailsInsertPageSelectedControl
            m_detailsInsertPageSelectedControl = new AutoEventAssignerControl(stemName + ".DetailsInsertSelected", AssignerRegularity.PerConsole, 0, 0);
            m_detailsInsertPageSelectedControl.PrepareChanged += OnDetailsInsertPageSelectedPrepareChanged;
            m_detailsInsertPageSelectedControl.DisplayChanged += OnDetailsInsertPageSelectedChanged;

            // m_channelPopupVisibleControl
            m_channelPopupVisibleControl = new AutoEventAssignerControl(stemName + ".ChannelPopupVisible", AssignerRegularity.PerConsole, 0, 0);
            m_channelPopupVisibleControl.PrepareChanged += OnChannelPopupVisiblePrepareChanged;
            m_channelPopupVisibleControl.DisplayChanged += OnChannelPopupVisibleChanged;

            // m_selectedPathControl
            m_selectedPathControl = new AutoEventAssignerControl(stemName + ".SelectedPath", AssignerRegularity.PerConsole, 0, 0);
            m_selectedPathControl.PrepareChanged += OnSelectedPathPrepareChanged;
            m_selectedPathControl.DisplayChanged += OnSelectedPathChanged;

            // Matrix names are 1-based, so slot i holds layer Matrix(i+1). A missing layer is
            // logged and its slot is left null.
            for (int i = 0; i < m_matrices.Length; ++i)
            {
                int matrix = i + 1;
                m_matrices[i] = Singleton<LayerManager>.Instance.GetLayer("Matrix" + matrix) as MatrixLayer;

                if (m_matrices[i] == null)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrix + " not found.");
                }
            }

            if (Options.Options.HasMatrices)
            {
                // m_matrixBankToScreenControl
                m_matrixBankToScreenControl = new AutoEventAssignerControl(stemName + ".MatrixBankToScreenListener", AssignerRegularity.PerConsole, 0, 0);
                m_matrixBankToScreenControl.PrepareChanged += OnMatrixBankToScreenPrepareChanged;
                m_matrixBankToScreenControl.DisplayChanged += OnMatrixBankToScreen;

                // One crosspoint listener per PerMatrix regular, all with the same name. The
                // handlers tell them apart by the sender's Regular.
                for (int i = AssignerRegularity.PerMatrix.Min(); i <= AssignerRegularity.PerMatrix.Max(); i++)
                {
                    var control = new EventAssignerControl(stemName + ".SelectedMatrixCrosspointListener", AssignerRegularity.PerMatrix, i, 0);
                    control.PrepareChanged += OnSelectedMatrixCrosspointPrepareChanged;
                    control.DisplayChanged += OnSelectedMatrixCrosspointChanged;

                    m_matrixSelectedCrosspointControl[i] = control;
                }
            }

            // The show mode listener is assigned to QueryManager's CurrentShowMode function for
            // the whole console.
            var queryControl = new AutoEventAssignerControl(stemName + ".Query.ShowMode", AssignerRegularity.PerConsole, 0, 0);
            queryControl.DisplayChanged += OnQueryShowModeChanged;
            Assigner.TheAssigner.AssignById(queryControl, new NetworkFunctionId("QueryManager.Query.CurrentShowMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));

            // Query, unquery and swap events are subscribed last, and each of their handlers ends
            // in UpdateRegions.
            queryInterface.OnQueryEvent += OnQueryReceived;
            queryInterface.OnUnQueryEvent += OnUnQuery;
            Singleton<SwapManager>.Instance.OnSwapEvent += OnSwap;
        }

        /// <summary>
        /// All 48 per-strip groups (four arrays of StripCount). Outside follow layout,
        /// UpdateGroupConnections passes false to each of them.
        /// </summary>
        private IEnumerable<ControlGroup> AllRegularGroups
        {
            get
            {
                return m_stripFPFunctionsSwitchesGroup.Concat(m_stripFPFunctionsEncoderGroup).Concat(m_stripFPFunctionsFaderGroup).Concat(m_stripFPFunctionsPathLabelGroup);
            }
        }

        /// <summary>
        /// The four bay groups. Outside follow layout, each of them gets AttachContext(true).
        /// </summary>
        private IEnumerable<ControlGroup> AllMetersFunctions
        {
            get
            {
                yield return m_bayFPFunctionsSwitchesGroup;
                yield return m_bayFPFunctionsEncoderGroup;
                yield return m_bayFPFunctionsFaderGroup;
                yield return m_bayFPFunctionsPathLabelGroup;
            }
        }

        /// <summary>
        /// Stores the new query mode and requests a pass. A wrong args type trips an assert and is
        /// otherwise ignored.
        /// </summary>
        private void OnQueryShowModeChanged(object sender, ValueEventArgs e)
        {
            var switchValueEventArgs = e as EnumValueEventArgs<ShowMode>;
            if (switchValueEventArgs == null)
            {
                PriroraAssert.Assert(false, string.Format("Received invalid ValueEventArgs for query ShowMode. {0}", e));
                return;
            }

            m_queryShowMode = switchValueEventArgs.EnumValue;
            UpdateRegions();
        }

        /// <summary>
        /// Clears only the queried tile id. m_onQuery keeps its value, so the worker falls back to
        /// it.
        /// </summary>
        private void OnUnQuery()
        {
            m_queryTileId = null;
            UpdateRegions();
        }

        /// <summary>
        /// Records that a query is active and which tile was queried.
        /// </summary>
        private void OnQueryReceived(OnQueryInfo queryInfo)
        {
            m_onQuery = true;
            m_queryTileId = queryInfo.QueriedTileId;
            UpdateRegions();
        }

        /// <summary>
        /// A swap clears m_onQuery but leaves m_queryTileId as it is; the worker maps that id
        /// through SwapManager.
        /// </summary>
        private void OnSwap()
        {
            m_onQuery = false;
            UpdateRegions();
        }

        /// <summary>
        /// LED On sets flip-to-fader and anything else clears it. The worker then swaps which
        /// per-strip control, encoder or fader, carries the main functions.
        /// </summary>
        private void OnFlipToFaderChanged(object sender, ValueEventArgs e)
        {
            var args = e as LedValueEventArgs;
            if (args == null)
            {
                PriroraAssert.Assert(false, string.Format("Received invalid ValueEventArgs for Flip to fader state. {0}", e));
                return;
            }

            m_forceUpdateRegions = (args.LedStatus == LedStatus.On);
            UpdateRegions();
        }

        /// <summary>
        /// True only when the follow channel mode flag is set and at least one of the five views is
        /// active. It gates whether path, FX slot and matrix changes request a pass, and it becomes
        /// ShouldShow in the snapshot.
        /// </summary>
        private bool ShowForm
        {
            get 
            {
                return m_followChannelModeIsOff && 
                       (m_followModeChecked || m_screenQueryViewActive || m_currFunctionVisible || m_matrixChanNum || m_talkbackGroupsViewActive); 
            }
        }

        /// <summary>
        /// Switches to a path-locked layer by name and returns whether the name differed. The same
        /// name returns false with no work done. Because a failed lookup stores the name as null,
        /// that name is retried on the next call.
        /// </summary>
        private bool SetLayer(string layerName)
        {
            if (m_selectedLayerName == layerName)
            {
                return false;
            }

            // Unsubscribes from the old layer, and disposes it when it is disposable, so it no
            // longer triggers passes for this tile.
            if (m_selectedPathLayer != null)
            {
                m_selectedPathLayer.OnLayerChanged -= OnLayerChanged;
                var disposable = m_selectedPathLayer as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
            m_selectedPathLayer = Singleton<PathLockLayerManager>.Instance.GetPathLockedLayer(layerName);
            if (m_selectedPathLayer != null)
            {
                if (m_spillable)
                {
                    // The wrapper replaces the looked-up layer, so the event subscription and any
                    // later disposal go through the wrapper.
                    m_selectedPathLayer = new SpillingLayer(m_selectedPathLayer);
                }
                m_selectedLayerName = layerName;
                m_selectedPathLayer.OnLayerChanged += OnLayerChanged;
            }
            else
            {
                // The lookup failed, so m_selectedPathLayer is now null and the worker shows blank
                // strips with their locked LEDs Off.
                m_selectedLayerName = null;
                Logger.TraceEvent(TraceEventType.Error, 0, "Unknown layer {0}", layerName);
            }

            // The spill helper receives the layer even when it is null.
            if(m_packageOptionsDriveConverter != null)
            { 
                m_packageOptionsDriveConverter.SetLayer(m_selectedPathLayer, m_selectedLayerName);
            }

            // Returns true even when the lookup failed, because the selection still changed.
            return true;
        }

        /// <summary>
        /// Requests a pass only for moves that can touch this tile's window. With index 24 the
        /// bound is 36: a move from 30 to 40 qualifies, any old index of 37 or more does not, and a
        /// move from 30 to 10 does not because 24 &gt; 10. A newIndex of -1 qualifies whenever the
        /// old index is within the bound.
        /// </summary>
        private void OnLayerChanged(int oldIndex, int newIndex)
        {
            if (oldIndex <= (m_selectedPathLayerIndex + StripCount))
            {
                if (m_selectedPathLayerIndex <= newIndex || newIndex == -1)
                {
                    UpdateRegions();
                }
            }
        }

        /// <summary>
        /// Applies a bank assignment: the layer name goes through SetLayer and the start index is
        /// stored, with one pass if either changed.
        /// </summary>
        private void OnAssignBankToTile(object sender, ValueEventArgs e)
        {
            var layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
            PriroraAssert.Assert(layerPositionValueEventArgs != null, "Expected a LayerPositionValueEventArgs");
            if (layerPositionValueEventArgs == null)
            {
                return;
            }

            bool layerChanged = SetLayer(layerPositionValueEventArgs.LayerName);
            // The index comparison runs before the field is overwritten; after the assignment it
            // would always compare equal.
            bool indexChanged = m_selectedPathLayerIndex != layerPositionValueEventArgs.LayerIndex;
            m_selectedPathLayerIndex = layerPositionValueEventArgs.LayerIndex;

            if (layerChanged || indexChanged)
            {
                UpdateRegions();
            }
        }

        /// <summary>
        /// Valid output only arms the value handler. Invalid output forces the follow channel mode
        /// flag false, which makes ShowForm false.
        /// </summary>
        private void OnFollowDetailModePrepareChanged(object sender, PrepareEventArgs args)
        {
            m_followDetailModeIsOff = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_followDetailModeIsOff)
            {
                UpdateFollowURIModeIsOff(false);
            }
        }

        /// <summary>
        /// An LED Off value makes the mode flag true, the reverse of the other LED handlers in this
        /// class.
        /// </summary>
        private void OnFollowDetailModeChanged(object sender, ValueEventArgs e)
        {
            if (m_followDetailModeIsOff)
            {
                var switchValueEventArgs = e as LedValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (switchValueEventArgs.LedStatus == LedStatus.Off);

                UpdateFollowURIModeIsOff(onOff);
            }
        }

        /// <summary>
        /// Changes the flag and requests a pass only on a real change.
        /// </summary>
        private void UpdateFollowURIModeIsOff(bool followDetailModeIsOff)
        {
            if (m_followChannelModeIsOff != followDetailModeIsOff)
            {
                m_followChannelModeIsOff = followDetailModeIsOff;
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFollowDetailModeChanged {1}", m_tileId, followDetailModeIsOff);
                UpdateRegions();
            }
        }

        /// <summary>
        /// Invalid popup output clears m_followModeChecked.
        /// </summary>
        private void OnChannelPopupVisiblePrepareChanged(object sender, PrepareEventArgs args)
        {
            m_channelPopupVisible = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_channelPopupVisible)
            {
                UpdateFollowChanVisible(false);
            }
        }

        private void OnChannelPopupVisibleChanged(object sender, ValueEventArgs e)
        {
            if (m_channelPopupVisible)
            {
                var switchValueEventArgs = e as LedValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (switchValueEventArgs.LedStatus == LedStatus.On);

                UpdateFollowChanVisible(onOff);
            }
        }

        /// <summary>
        /// m_followModeChecked only affects UpdateFollowDetailVisible through the insert page
        /// branch, so visibility is recomputed only while the insert page is selected.
        /// </summary>
        private void UpdateFollowChanVisible(bool followChannelViewVisible)
        {
            if (m_followModeChecked != followChannelViewVisible)
            {
                m_followModeChecked = followChannelViewVisible;

                if (m_detailsInsertPageSelected)
                {
                    UpdateFollowDetailVisible();
                }

                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnChannelPopupVisibleChanged {1}", m_tileId, followChannelViewVisible);
                UpdateRegions();
            }
        }

        /// <summary>
        /// Validity of the channel view control; invalid output clears
        /// m_followDetailModeExportShowFaders.
        /// </summary>
        private void OnChanViewActivePrepareChanged(object sender, PrepareEventArgs args)
        {
            m_chanViewActive = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_chanViewActive)
            {
                UpdateChanViewActive(false);
            }
        }

        private void OnChanViewActiveChanged(object sender, ValueEventArgs e)
        {
            if (m_chanViewActive)
            {
                var switchValueEventArgs = e as LedValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (switchValueEventArgs.LedStatus == LedStatus.On);

                UpdateChanViewActive(onOff);
            }
        }

        /// <summary>
        /// Visibility is recomputed before UpdateRegions so that the snapshot carries the new
        /// m_currFunctionVisible.
        /// </summary>
        private void UpdateChanViewActive(bool followChanViewActive)
        {
            if (m_followDetailModeExportShowFaders != followChanViewActive)
            {
                m_followDetailModeExportShowFaders = followChanViewActive;
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnChanViewActiveChanged {1}", m_tileId, followChanViewActive);
                UpdateFollowDetailVisible();
                UpdateRegions();
            }
        }

        private void OnScreenQueryViewActivePrepareChanged(object sender, PrepareEventArgs args)
        {
            m_screenQueryViewActiveValid = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_screenQueryViewActiveValid)
            {
                UpdateScreenQueryViewActive(false);
            }
        }

        private void OnScreenQueryActiveChanged(object sender, ValueEventArgs e)
        {
            if (m_screenQueryViewActiveValid)
            {
                var switchValueEventArgs = e as LedValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (switchValueEventArgs.LedStatus == LedStatus.On);

                UpdateScreenQueryViewActive(onOff);
            }
        }

        /// <summary>
        /// The screen query view counts both in ShowForm and in the insert page branch of
        /// UpdateFollowDetailVisible.
        /// </summary>
        private void UpdateScreenQueryViewActive(bool screenQueryViewActive)
        {
            if (m_screenQueryViewActive != screenQueryViewActive)
            {
                m_screenQueryViewActive = screenQueryViewActive;
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnScreenQueryActiveChanged {1}", m_tileId, screenQueryViewActive);
                UpdateFollowDetailVisible();
                UpdateRegions();
            }
        }

        private void OnTalkbackGroupsViewActivePrepareChanged(object sender, PrepareEventArgs args)
        {
            m_talkbackGroupsViewActiveValid = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_talkbackGroupsViewActiveValid)
            {
                UpdateTalkbackGroupsViewActiveMode(false);
            }
        }

        private void OnTalkbackGroupsViewActiveChanged(object sender, ValueEventArgs e)
        {
            if (m_talkbackGroupsViewActiveValid)
            {
                var switchValueEventArgs = e as LedValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (switchValueEventArgs.LedStatus == LedStatus.On);

                UpdateTalkbackGroupsViewActiveMode(onOff);
            }
        }

        /// <summary>
        /// Like the screen query view, this flag feeds both ShowForm and the insert page branch.
        /// </summary>
        private void UpdateTalkbackGroupsViewActiveMode(bool talkbackGroupsViewActiveMode)
        {
            if (m_talkbackGroupsViewActive != talkbackGroupsViewActiveMode)
            {
                m_talkbackGroupsViewActive = talkbackGroupsViewActiveMode;
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} UpdateTalkbackGroupsViewActiveMode {1}", m_tileId, talkbackGroupsViewActiveMode);
                UpdateFollowDetailVisible();
                UpdateRegions();
            }
        }

        private void OnFxRackVisiblePrepareChanged(object sender, PrepareEventArgs args)
        {
            m_fxRackVisibleValid = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_fxRackVisibleValid)
            {
                UpdateFxRackVisible(false);
            }
        }

        private void OnFxRackVisibleChanged(object sender, ValueEventArgs e)
        {
            if (m_fxRackVisibleValid)
            {
                var switchValueEventArgs = e as LedValueEventArgs;
                if (switchValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (switchValueEventArgs.LedStatus == LedStatus.On);

                UpdateFxRackVisible(onOff);
            }
        }

        /// <summary>
        /// FX rack visibility overrides the insert page branch in UpdateFollowDetailVisible.
        /// </summary>
        private void UpdateFxRackVisible(bool fxRackVisible)
        {
            if (m_fxRackVisible != fxRackVisible)
            {
                m_fxRackVisible = fxRackVisible;
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnFxRackVisibleChanged {1}", m_tileId, fxRackVisible);
                UpdateFollowDetailVisible();
                UpdateRegions();
            }
        }

        /// <summary>
        /// Invalid output stores a null selection through the same path a real change takes.
        /// </summary>
        private void OnSelectedPathPrepareChanged(object sender, PrepareEventArgs args)
        {
            m_selectedPath = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_selectedPath)
            {
                OnSelectedPathChanged(null);
            }
        }

        /// <summary>
        /// Only RegularityRegularValueEventArgs are accepted; any other args type is dropped.
        /// </summary>
        private void OnSelectedPathChanged(object sender, ValueEventArgs e)
        {
            if (m_selectedPath)
            {
                var args = e as RegularityRegularValueEventArgs;
                if (args == null)
                {
                    return;
                }

                OnSelectedPathChanged(args);
            }
        }

        /// <summary>
        /// Stores the selection even while hidden and requests a pass only while ShowForm is true.
        /// A later pass picks up the stored value.
        /// </summary>
        private void OnSelectedPathChanged(RegularityRegularValueEventArgs args)
        {
            m_currSelectedPath = args != null ? (RegularityRegularValueEventArgs)args.Clone() : null;

            if (ShowForm)
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnSelectedPathChanged {1}", m_tileId, m_currSelectedPath);
                UpdateRegions();
            }
        }

        /// <summary>
        /// The FX slot validity is kept in m_changeSendLevelOnSelPath.
        /// </summary>
        private void OnSelectedFxSlotPrepareChanged(object sender, PrepareEventArgs args)
        {
            m_changeSendLevelOnSelPath = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_changeSendLevelOnSelPath)
            {
                OnSelectedFxSlotChanged(null);
            }
        }

        private void OnSelectedFxSlotChanged(object sender, ValueEventArgs e)
        {
            if (m_changeSendLevelOnSelPath)
            {
                var args = e as RegularityRegularValueEventArgs;
                if (args == null)
                {
                    return;
                }

                OnSelectedFxSlotChanged(args);
            }
        }

        /// <summary>
        /// m_currSelectedFxSlot feeds the bay FX functions whenever FxDetailVisible is true in a
        /// follow layout pass.
        /// </summary>
        private void OnSelectedFxSlotChanged(RegularityRegularValueEventArgs args)
        {
            m_currSelectedFxSlot = args != null ? (RegularityRegularValueEventArgs)args.Clone() : null;

            if (ShowForm)
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnSelectedFxSlotChanged {1}", m_tileId, m_currSelectedFxSlot?.Regular);
                UpdateRegions();
            }
        }

        private void OnDetailsInsertPageSelectedPrepareChanged(object sender, PrepareEventArgs args)
        {
            m_detailsInsertPageSelectedValid = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_detailsInsertPageSelectedValid)
            {
                UpdateDetailsInsertPageSelected(false);
            }
        }

        private void OnDetailsInsertPageSelectedChanged(object sender, ValueEventArgs e)
        {
            if (m_detailsInsertPageSelectedValid)
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                if (ledValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (ledValueEventArgs.LedStatus == LedStatus.On);

                UpdateDetailsInsertPageSelected(onOff);
            }
        }

        /// <summary>
        /// With the follow view, screen query and talkback views all off, the insert page branch is
        /// false whatever this flag is, so no recompute or pass is needed.
        /// </summary>
        private void UpdateDetailsInsertPageSelected(bool detailsInsertPageSelected)
        {
            if (m_detailsInsertPageSelected != detailsInsertPageSelected)
            {
                m_detailsInsertPageSelected = detailsInsertPageSelected;
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnDetailsInsertSelectedChanged {1}", m_tileId, detailsInsertPageSelected);

                if (m_followModeChecked || m_screenQueryViewActive || m_talkbackGroupsViewActive)
                {
                    UpdateFollowDetailVisible();
                    UpdateRegions();
                }
            }
        }

        /// <summary>
        /// With the FX rack visible, the fader strips count as visible and the FX detail does not.
        /// Otherwise the FX detail is visible when the insert page is selected and either channel
        /// view and follow view are both on, or screen query or talkback view is on (&amp;&amp;
        /// binds before ||). Example: rack off, insert page on, channel view on, follow off, screen
        /// query and talkback off gives neither visible.
        /// </summary>
        protected void UpdateFollowDetailVisible()
        {
            bool followFaderStripsVisible;
            bool followFxDetailVisible;

            if(m_fxRackVisible)
            {
                followFaderStripsVisible = true;
                followFxDetailVisible = false;
            }
            else
            { 
                if (m_detailsInsertPageSelected && (m_followDetailModeExportShowFaders && m_followModeChecked || m_screenQueryViewActive || m_talkbackGroupsViewActive))
                {
                    followFxDetailVisible = true;
                    followFaderStripsVisible = false;
                }
                else
                {
                    followFaderStripsVisible = false;
                    followFxDetailVisible = false;
                }
            }

            // Hands both results to the derived-type hook before caching their OR in
            // m_currFunctionVisible.
            OnFxDetailsVisibilityChanged(followFaderStripsVisible, followFxDetailVisible);

            m_currFunctionVisible = followFaderStripsVisible || followFxDetailVisible;
        }

        /// <summary>
        /// Hook for derived types, called by UpdateFollowDetailVisible with the fader-strip flag
        /// first and the FX detail flag second. It is empty here.
        /// </summary>
        protected virtual void OnFxDetailsVisibilityChanged(bool fxRackVisible, bool insertDetailsVisible)
        {
        }

        /// <summary>
        /// Validity of the matrix visibility control; the visible value itself is stored in
        /// m_matrixChanNum.
        /// </summary>
        private void OnMatrixVisiblePrepareChanged(object sender, PrepareEventArgs args)
        {
            m_matrixVisible = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_matrixVisible)
            {
                UpdateMatrixVisible(false);
            }
        }

        private void OnMatrixVisibleChanged(object sender, ValueEventArgs e)
        {
            if (m_matrixVisible)
            {
                var ledValueEventArgs = e as LedValueEventArgs;
                if (ledValueEventArgs == null)
                {
                    return;
                }

                bool onOff = (ledValueEventArgs.LedStatus == LedStatus.On);

                UpdateMatrixVisible(onOff);
            }
        }

        /// <summary>
        /// Matrix visibility is read by ShowForm, by the matrix branch of the worker and by
        /// CalculateFollowModeIsOff.
        /// </summary>
        private void UpdateMatrixVisible(bool matrixVisible)
        {
            if (m_matrixChanNum != matrixVisible)
            {
                m_matrixChanNum = matrixVisible;
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} OnMatrixVisibleChanged {1}", m_tileId, matrixVisible);
                UpdateRegions();
            }
        }

        /// <summary>
        /// Invalid output resets the screen matrix to 0, which UpdateRegions turns into no current
        /// matrix and crosspoint 0.
        /// </summary>
        private void OnMatrixBankToScreenPrepareChanged(object sender, PrepareEventArgs args)
        {
            m_matrixBankToScreenChanged = (args.OutputValid == OutputValidity.OutputValid);
            if (!m_matrixBankToScreenChanged)
            {
                OnMatrixBankToScreen(0, 0);
            }
        }

        private void OnMatrixBankToScreen(object sender, ValueEventArgs e)
        {
            if (m_matrixBankToScreenChanged)
            {
                var matrixBankValueEventArgs = e as MatrixBankValueEventArgs;
                if (matrixBankValueEventArgs == null)
                {
                    return;
                }

                // Matrix numbers outside 1..m_matrices.Length are logged and dropped; with no
                // matrices, every number is rejected.
                if (matrixBankValueEventArgs.MatrixNum < 1 || matrixBankValueEventArgs.MatrixNum > m_matrices.Length)
                {
                    Logger.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixBankValueEventArgs.MatrixNum);
                    return;
                }

                OnMatrixBankToScreen(matrixBankValueEventArgs.MatrixNum, matrixBankValueEventArgs.StartLayerIndex);
            }
        }

        /// <summary>
        /// Stores the bank even while hidden and requests a pass only while the matrix view is
        /// shown.
        /// </summary>
        private void OnMatrixBankToScreen(int matrixNum, int startLayerIndex)
        {
            m_screenMatrixNum = matrixNum;
            m_screenMatrixStartLayerIndex = startLayerIndex;
            if (m_matrixChanNum && ShowForm)
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "OnMatrixBankToScreen");
                UpdateRegions();
            }
        }

        /// <summary>
        /// Validity is kept per crosspoint control regular. Invalid output resets that regular's
        /// crosspoint to input 0, using the regular as the matrix number.
        /// </summary>
        private void OnSelectedMatrixCrosspointPrepareChanged(object sender, PrepareEventArgs args)
        {
            var assignerControl = sender as AssignerControl;
            if (assignerControl != null)
            {
                int reg = assignerControl.Regular;

                var valid = args.OutputValid == OutputValidity.OutputValid;
                m_matrixSelectedCrosspointControlOuputValid[reg] = valid;
                if (!valid)
                {
                    OnSelectedMatrixCrosspointChanged(reg, 0);
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "OnSelectedMatrixCrosspointPrepareChanged: sender {0} isn't an AssignerControl", sender);
            }
        }

        private void OnSelectedMatrixCrosspointChanged(object sender, ValueEventArgs e)
        {
            var assignerControl = sender as AssignerControl;
            if (assignerControl != null)
            {
                bool valid;
                int reg = assignerControl.Regular;
                // TryGetValue also drops values that arrive before any PrepareChanged for that
                // regular.
                if (m_matrixSelectedCrosspointControlOuputValid.TryGetValue(reg, out valid) && valid)
                {
                    var matrixCrosspointValueEventArgs = e as MatrixCrosspointValueEventArgs;

                    if (matrixCrosspointValueEventArgs == null)
                    {
                        return;
                    }
                    int matrixNum = matrixCrosspointValueEventArgs.MatrixNum;
                    OnSelectedMatrixCrosspointChanged(matrixNum, matrixCrosspointValueEventArgs.InputNum);
                }
            }
            else
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "OnSelectedMatrixCrosspointChanged: sender {0} isn't an AssignerControl", sender);
            }
        }

        /// <summary>
        /// Records the input at index matrixNum - 1; for example, matrix 2 with input 7 sets
        /// m_currentCrosspoints[1] to 7. A pass is requested only if that matrix is on screen and
        /// the matrix view is shown.
        /// </summary>
        private void OnSelectedMatrixCrosspointChanged(int matrixNum, int inputNum)
        {
            if (matrixNum < 1 || matrixNum > m_matrices.Length)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }

            m_currentCrosspoints[matrixNum - 1] = inputNum;

            if (m_screenMatrixNum == matrixNum && m_matrixChanNum && ShowForm)
            {
                Logger.TraceEvent(TraceEventType.Verbose, 0, "OnSelectedMatrixCrosspointChanged");
                UpdateRegions();
            }
        }

        /// <summary>
        /// Copies the handler-side state into m_task under the lock, then signals the worker. The
        /// signal is set after the lock is released, so the worker can take the lock at once.
        /// </summary>
        private void UpdateRegions()
        {
            lock (m_updateRegionsLock)
            {
                m_task.ShouldShow             = ShowForm;
                m_task.FlipToFader            = m_forceUpdateRegions;
                m_task.MatrixVisible          = m_matrixChanNum;
                // Only a screen matrix in 1..Length selects a layer and its crosspoint. A value of
                // 0 or an out-of-range number yields a null matrix and crosspoint 0.
                if (m_screenMatrixNum >= 1 && m_screenMatrixNum <= m_matrices.Length)
                {
                    int index = m_screenMatrixNum - 1;
                    m_task.CurrMatrix         = m_matrices[index];
                    m_task.CurrentCrosspoint  = m_currentCrosspoints[index];
                }
                else
                {
                    m_task.CurrMatrix         = null;
                    m_task.CurrentCrosspoint  = 0;
                }
                m_task.MatrixStartLayerIndex  = m_screenMatrixStartLayerIndex;
                m_task.ChanViewActive         = m_followDetailModeExportShowFaders;
                m_task.ScreenQueryActive      = m_screenQueryViewActive;
                m_task.TalkbackViewActive     = m_talkbackGroupsViewActive;
                m_task.FxDetailVisible        = m_currFunctionVisible;
                m_task.CurrSelectedFxSlot     = m_currSelectedFxSlot;
                m_task.CurrSelectedPath       = m_currSelectedPath;
                m_task.SelectedPathLayer      = m_selectedPathLayer;
                m_task.SelectedPathLayerIndex = m_selectedPathLayerIndex;
                m_task.OnQuery                = m_onQuery;
                m_task.QueryShowMode          = m_queryShowMode;
            }

            m_updateRegionsPulse.Set();
        }

        /// <summary>
        /// True when the form is shown and the matrix view is off. This selects the bay follow
        /// layout both in UpdateGroupConnections and in the worker.
        /// </summary>
        private bool CalculateFollowModeIsOff(GroupsUpdateTask task)
        {
            return task.ShouldShow && !task.MatrixVisible;
        }

        /// <summary>
        /// Sets the context of every group for the current layout. Each group in the disconnected
        /// set gets AttachContext(true) before any group in the connected set gets false.
        /// </summary>
        private void UpdateGroupConnections(GroupsUpdateTask task)
        {
            if (CalculateFollowModeIsOff(task))
            {
                // These sets mix bay and strip groups: strip encoders go with the bay fader, and
                // strip faders go with the bay encoder. This matches the worker assigning bay
                // functions to the bay fader when flipped.
                IEnumerable<ControlGroup> encoderGroups = m_stripFPFunctionsEncoderGroup.Concat(new[] { m_bayFPFunctionsFaderGroup });
                IEnumerable<ControlGroup> faderGroups = m_stripFPFunctionsFaderGroup.Concat(new[] { m_bayFPFunctionsEncoderGroup });
                IEnumerable<ControlGroup> connected = new[] { m_bayFPFunctionsSwitchesGroup, m_bayFPFunctionsPathLabelGroup };
                IEnumerable<ControlGroup> disconnected = m_stripFPFunctionsSwitchesGroup;

                // Example: when flipped, the strip encoders and bay fader join the bay switches
                // and path label on false, while the strip faders, bay encoder and strip switches
                // get true.
                if (task.FlipToFader)
                {
                    connected = connected.Concat(encoderGroups);
                    disconnected = disconnected.Concat(faderGroups);
                }
                else
                {
                    connected = connected.Concat(faderGroups);
                    disconnected = disconnected.Concat(encoderGroups);
                }

                foreach (var group in disconnected)
                {
                    group.AttachContext(true);
                }

                foreach (var group in connected)
                {
                    group.AttachContext(false);
                }
            }
            else
            {
                // Outside follow layout, the bay groups get true and every strip group gets false.
                foreach (var group in AllMetersFunctions)
                {
                    group.AttachContext(true);
                }

                foreach (var group in AllRegularGroups)
                {
                    group.AttachContext(false);
                }
            }
        }

        /// <summary>
        /// Waits for a pulse, copies the snapshot and then does all assignments. WaitOne without a
        /// timeout only returns true, so the loop keeps running until an exception escapes.
        /// </summary>
        private void CalculateGroupsLoop()
        {
            ThreadManager.Add();
            var task = new GroupsUpdateTask();

            while (m_updateRegionsPulse.WaitOne())
            {
                try
                {
                    lock (m_updateRegionsLock)
                    {
                        // Copying under the lock lets the rest of the pass use one fixed snapshot
                        // while handlers keep writing m_task.
                        task.ExtractFrom(m_task);
                    }

                    bool showQuery;
                    // With a queried tile id, the query shows on every tile except the one that id
                    // maps to after swaps. Without an id, the last m_onQuery value decides.
                    if (m_queryTileId.HasValue)
                    {
                        int queriedTileId = Singleton<SwapManager>.Instance.GetSwappedTileId(m_queryTileId.Value);

                        showQuery = m_tileId != queriedTileId;
                    }
                    else
                    {
                        showQuery = task.OnQuery;
                    }

                    if (showQuery)
                    {
                        // Faders mode fires the pan page control; Routes and QuickControls fire
                        // the gain page control.
                        if (m_queryShowMode == ShowMode.Faders)
                        {
                            m_queryPanPageCtl.Send(SwitchValueEventArgs.On);
                        }
                        else
                        {
                            m_queryGainPageCtl.Send(SwitchValueEventArgs.On);
                        }
                    }

                    // The two operands together reduce to task.ShouldShow, so the LED follows the
                    // form whether or not the matrix view is on.
                    m_tileShowFollowDetailFn.SendToDisplays(CalculateFollowModeIsOff(task) || task.ShouldShow && task.MatrixVisible ? LedValueEventArgs.On : LedValueEventArgs.Off);

                    // Follow layout only: the bay groups get FX functions when the FX detail is
                    // visible and path functions otherwise, keyed by the selected slot or path.
                    if (CalculateFollowModeIsOff(task))
                    {
                        AssignerRegularity selectedRegularity = 0;
                        int selectedRegular = 0;
                        string bayFunctionsName;

                        if (task.FxDetailVisible)
                        {
                            bayFunctionsName = "BayFPFunctions.FX";
                            if (task.CurrSelectedFxSlot != null)
                            {
                                selectedRegularity = task.CurrSelectedFxSlot.Regularity;
                                selectedRegular = task.CurrSelectedFxSlot.Regular;
                            }
                        }
                        else
                        {
                            bayFunctionsName = "BayFPFunctions.Path";
                            if (task.CurrSelectedPath != null)
                            {
                                selectedRegularity = task.CurrSelectedPath.Regularity;
                                selectedRegular = task.CurrSelectedPath.Regular;
                            }
                        }

                        // Regularity 0 means no slot or path is selected, so the blank bay group
                        // is used.
                        FunctionGroupId bayFunctions = selectedRegularity != 0
                            ? new FunctionGroupId(bayFunctionsName, selectedRegularity, selectedRegular, 0)
                            : s_bayFPBlankFunctions;

                        AssignLedGroup(m_bayFPFunctionsSwitchesGroup, bayFunctions);
                        // A flip picks the bay fader and no flip picks the bay encoder, matching
                        // the groups UpdateGroupConnections passes false in follow layout.
                        AssignLedGroup(task.FlipToFader ? m_bayFPFunctionsFaderGroup : m_bayFPFunctionsEncoderGroup, bayFunctions);
                    }

                    // strip walks the layer window from SelectedPathLayerIndex; with index 24, i
                    // from 0 to 11 reads elements 24 to 35.
                    for (int i = 0, strip = task.SelectedPathLayerIndex; i < StripCount; ++i, ++strip)
                    {
                        int reg = 0;
                        AssignerRegularity reg1 = 0;

                        // Without a layer, reg and reg1 stay 0, so every strip falls through to
                        // blank functions and a locked LED of Off.
                        if (task.SelectedPathLayer != null)
                        {
                            LayerElementFlagEnum el;
                            task.SelectedPathLayer.GetElementAt(strip, out reg, out reg1, out el);
                            bool locked = LayerElementFlagEnumHelper.IsSet(el, LayerElementFlagEnum.Locked);
                            m_isLockedFunc[i].SendToDisplays(locked ? LedValueEventArgs.On : LedValueEventArgs.Off);
                        }
                        else
                        {
                            m_isLockedFunc[i].SendToDisplays(LedValueEventArgs.Off);
                        }

                        // A zero regularity from the layer element gives blank groups for all
                        // three.
                        var pathLabelCommonFunctions = reg1 != 0 ? new FunctionGroupId(StripFPFunctionsPathFader, reg1, reg, 0) : s_stripFPBlankFunctions;
                        var queryEncoderFunctions = reg1 != 0 ? new FunctionGroupId(StripFPFunctionsQueryEncoder, reg1, reg, 0) : s_stripFPBlankFunctions;
                        var queryFaderFunctions = reg1 != 0 ? new FunctionGroupId(StripFPFunctionsQueryFader, reg1, reg, 0) : s_stripFPBlankFunctions;

                        FunctionGroupId mainLabelFunctionsNormal;
                        // The matrix view overrides path and query functions for the main groups,
                        // while the path label groups still get path-fader functions below.
                        if (Options.Options.HasMatrices && task.ShouldShow && task.MatrixVisible)
                        {
                            AssignerRegularity regularity;
                            int regular;

                            // A strip gets matrix functions only with a nonzero crosspoint, a
                            // non-empty current matrix and a nonzero regularity at
                            // MatrixStartLayerIndex + i. The crosspoint becomes the last value of
                            // the group id.
                            if (task.CurrentCrosspoint != 0 && task.CurrMatrix != null && !task.CurrMatrix.IsEmpty && task.CurrMatrix.GetRegular(task.MatrixStartLayerIndex + i, out regular, out regularity) && regularity != 0)
                            {
                                mainLabelFunctionsNormal = new FunctionGroupId("StripFPMatrixFunctions", regularity, regular, task.CurrentCrosspoint);
                            }
                            else
                            {
                                mainLabelFunctionsNormal = s_stripFPBlankFunctions;
                            }
                        }
                        else if (reg1 != 0)
                        {
                            // The query-faders LED stays Off unless Faders mode applies to a
                            // qualifying line.
                            var ledValueEventArgs = LedValueEventArgs.Off;
                            if (showQuery)
                            {
                                switch (task.QueryShowMode)
                                {
                                    case ShowMode.Routes:
                                        mainLabelFunctionsNormal = new FunctionGroupId(StripFPFunctionsPath, reg1, reg, 0);
                                        break;
                                    case ShowMode.QuickControls:
                                        mainLabelFunctionsNormal = queryEncoderFunctions;
                                        break;
                                    // Faders mode switches the path label groups to the query
                                    // fader functions when IsValidQueryLine accepts the strip's
                                    // regularity.
                                    case ShowMode.Faders:
                                        mainLabelFunctionsNormal = queryEncoderFunctions;
                                        if (IsValidQueryLine(reg1))
                                        {
                                            pathLabelCommonFunctions = queryFaderFunctions;
                                            ledValueEventArgs = LedValueEventArgs.On;
                                        }
                                        break;
                                    default:
                                        // An unknown mode throws. The catch below logs it, and the
                                        // rest of this pass is skipped.
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                mainLabelFunctionsNormal = new FunctionGroupId(StripFPFunctionsPath, reg1, reg, 0);
                            }

                            // The query-faders LED is sent only on this branch; in matrix view or
                            // for blank strips it is not sent.
                            m_queryShowFadersFunc[i].SendToDisplays(ledValueEventArgs);
                        }
                        else
                        {
                            mainLabelFunctionsNormal = s_stripFPBlankFunctions;
                        }

                        // Main groups are assigned only outside follow layout. In follow layout
                        // the bay functions take their place, and the strip switches are in the
                        // true set.
                        if (!CalculateFollowModeIsOff(task))
                        {
                            AssignLedGroup(m_stripFPFunctionsSwitchesGroup[i], mainLabelFunctionsNormal);
                            // A flip puts the main functions on the fader group and the path label
                            // functions on the encoder group; without a flip it is the reverse.
                            AssignLedGroup(task.FlipToFader ? m_stripFPFunctionsFaderGroup[i] : m_stripFPFunctionsEncoderGroup[i], mainLabelFunctionsNormal);
                        }

                        AssignLedGroup(m_stripFPFunctionsPathLabelGroup[i], pathLabelCommonFunctions);
                        AssignLedGroup(task.FlipToFader ? m_stripFPFunctionsEncoderGroup[i] : m_stripFPFunctionsFaderGroup[i], pathLabelCommonFunctions);
                    }

                    // Contexts change only after every assignment in this pass is done.
                    UpdateGroupConnections(task);

                    // Every strip's flip LED mirrors the snapshot flag.
                    foreach (ReadonlyLedAssignerFunction function in m_flipToFaderFunc)
                    {
                        function.SendToDisplays(task.FlipToFader ? LedValueEventArgs.On : LedValueEventArgs.Off);
                    }
                }
                catch (Exception e)
                {
                    Logger.TraceEvent(TraceEventType.Critical, 0, e.ToString());
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// With VCA control every line qualifies. Without it, PerVca lines are excluded from the
        /// Faders-mode query functions.
        /// </summary>
        private static bool IsValidQueryLine(AssignerRegularity regularity)
        {
            if (Options.Options.HasVcaControl)
            {
                return true;
            }

            return regularity != AssignerRegularity.PerVca;
        }

        /// <summary>
        /// Looks up and assigns one function group. A null id or a failed lookup is logged and
        /// leaves the group's assignment as it was.
        /// </summary>
        private void AssignLedGroup(ControlGroup group, FunctionGroupId id)
        {
            if (id == null)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "null functionGroupId is not valid - assign \"No Functions\" if necessary.");
                return;
            }

            FunctionGroup func = Singleton<GroupManager>.Instance.FindFunctionGroup(id);
            if (func == null)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "0x{0:x4} Failed to find FunctionGroup {1} {2} {3} to assign to {4} {5}", m_tileId, id.Name, id.Regularity, id.Regular, group.Id.Name, group.Id.Regular);
            }
            else
            {
                Singleton<GroupManager>.Instance.Assign(group, func);
                Logger.TraceEvent(TraceEventType.Verbose, 0, "0x{0:x4} Assigned {1} {2} {3} to {4} {5}", m_tileId, func.Id.Name, func.Id.Regularity, func.Id.Regular, group.Id.Name, group.Id.Regular);
            }
        }

        /// <summary>
        /// Everything the worker needs for one pass. Reference fields are copied as references, so
        /// m_task and the worker copy share the clones stored by the handlers.
        /// </summary>
        private struct GroupsUpdateTask
        {
            public bool ShouldShow;
            public bool FlipToFader;
            public bool MatrixVisible;
            public MatrixLayer CurrMatrix;
            public int CurrentCrosspoint;
            public int MatrixStartLayerIndex;
            public bool ChanViewActive;
            public bool ScreenQueryActive;
            public bool TalkbackViewActive;
            public bool FxDetailVisible;
            public RegularityRegularValueEventArgs CurrSelectedFxSlot;
            public RegularityRegularValueEventArgs CurrSelectedPath;
            public IAssignerLayer SelectedPathLayer;
            public int SelectedPathLayerIndex;
            public bool OnQuery;
            public ShowMode QueryShowMode;

            /// <summary>
            /// Copies field by field. A field added to the struct must also be copied here, or the
            /// worker sees its default.
            /// </summary>
            public void ExtractFrom(GroupsUpdateTask other)
            {
                ShouldShow = other.ShouldShow;
                FlipToFader = other.FlipToFader;
                MatrixVisible = other.MatrixVisible;
                CurrMatrix = other.CurrMatrix;
                CurrentCrosspoint = other.CurrentCrosspoint;
                MatrixStartLayerIndex = other.MatrixStartLayerIndex;
                ChanViewActive = other.ChanViewActive;
                ScreenQueryActive = other.ScreenQueryActive;
                TalkbackViewActive = other.TalkbackViewActive;
                FxDetailVisible = other.FxDetailVisible;
                CurrSelectedFxSlot = other.CurrSelectedFxSlot;
                CurrSelectedPath = other.CurrSelectedPath;
                SelectedPathLayer = other.SelectedPathLayer;
                SelectedPathLayerIndex = other.SelectedPathLayerIndex;
                OnQuery = other.OnQuery;
                QueryShowMode = other.QueryShowMode;
            }
        }
    }
}
