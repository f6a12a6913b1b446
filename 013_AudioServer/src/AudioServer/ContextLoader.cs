/*
 * Keeps the recall-protect state for every path on the control surface and answers the snapshot
 * filter's Store and Recall questions from it. Each path has two kinds of protection: a whole-path
 * enable flag and one protect flag per protectable section. The constructor builds the state
 * arrays and the surface functions: path buttons, section buttons, paired-section switches,
 * display indicators and a showfile-store switch. It then registers the single instance and runs
 * any actions queued through ExtractTreeNode. Button input on the nested function classes calls
 * back into the owner's setters, which update the arrays under locks, raise state events, refresh
 * LEDs and displays, and carry the change to group-linked paths. CloseAssembly reloads everything
 * from stored arguments, and ProcessStore produces them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.CueAutomation;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{

    /// <summary>
    /// Top-level class to provide all, per-path and section-specific Protect functions on the control surface.
    /// </summary>
    class ContextLoader :  PerSceneFilter, ISnapshotFilter
    {
        /// <summary>
        /// Indexed by regularity index and then by regular. An entry is true when at least one
        /// section of that path is protected. SetPartialModeProtection and CloseAssembly keep it in
        /// step with sectionProtectStates, and both are guarded by sectionLock.
        /// </summary>
        private bool[][] sectionProtectActive;
        /// <summary>
        /// Indexed by regularity index, regular and protectable-section index. Only regulars from
        /// RegularLoopStart to RegularLoopEnd get an inner array, so other slots stay null. A true
        /// value means the section is protected, which is the inverse of the base filter's recall
        /// flag for that section.
        /// </summary>
        private bool[][][] sectionProtectStates;
        /// <summary>
        /// Whole-path protect flag, indexed by regularity index and regular and guarded by
        /// pathLock. When it is set, PrintVector refuses recall for every section of the path.
        /// </summary>
        private bool[][] pathEnabledStates;
        /// <summary>
        /// Outer entries stay null for regularities that IsFilterableRegularity rejects. The code
        /// that walks these arrays checks for that null before indexing.
        /// </summary>
        private PathProtectFunction[][] pathFunctions;
        /// <summary>
        /// One display indicator per path, receiving the protect mode and per-section map built
        /// from the base recall state.
        /// </summary>
        private ProtectDisplayFunction[][] displayFunctions;
        /// <summary>
        /// Indexed by regularity index, regular and protectable-section index. Each button's Id is
        /// "PathSnapshotProtect" followed by its section, which is what the paired-section switches
        /// address.
        /// </summary>
        private SectionProtectFunction[][][] sectionFunctions;

        /// <summary>
        /// sectionLock guards sectionProtectActive and sectionProtectStates, and pathLock guards
        /// pathEnabledStates. State-change events and display updates are sent after the relevant
        /// lock has been released.
        /// </summary>
        private readonly object sectionLock = new object();
        private readonly object pathLock = new object();

        /// <summary>
        /// The switch starts at Warning, so the Information and Verbose traces below are dropped
        /// unless the level is raised. The timing printout in CloseAssembly is also gated on this
        /// switch.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ProtectFilter", SourceLevels.Warning);

        /// <summary>
        /// The one live instance, set by the constructor after asserting that none existed yet.
        /// ExtractTreeNode uses it to decide whether to run an action now or queue it.
        /// </summary>
        private static ContextLoader instance = null;

        /// <summary>
        /// Regularities accepted by IsFilterableRegularity in addition to master regularities. Only
        /// these get path and section functions, besides the master ones.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> extraRegularities = new HashSet<AssignerRegularity>
        {
            (AssignerRegularity)30, (AssignerRegularity)75, (AssignerRegularity)83
        };

        /// <summary>
        /// The order matters. InitArrays must run before InitialiseFunctions, because disabling a
        /// section button there calls HandleSwitch. HandleSwitch reads sectionProtectStates and
        /// writes the base recall state through SetPartialModeProtection.
        /// </summary>
        public ContextLoader()
        {
            InitArrays(false);
            InitialiseFunctions();
            InitialiseSectionPairFunctions();
            InitialiseShowfileStoreFunction();
            // MarkInquiredChanged later re-enables section buttons that InitialiseFunctions
            // disabled.
            FilterBasics.MarkInquiredChanged += OnFilterInitialised;
            PriroraAssert.Assert(instance == null);
            instance = this;
            // Actions queued before any instance existed run here once, in the order they were
            // added to the delegate. The queue is then cleared, so later ExtractTreeNode calls run
            // immediately instead.
            sNewConfigWorkerQueue?.Invoke(instance);
            sNewConfigWorkerQueue = null;
        }

        /// <summary>
        /// Event used to inform owning objects of state changes
        /// </summary>
        public event Action<RegularityRegularValueEventArgs> previousOutput;

        /// <summary>
        /// Private backing store for <see cref="ShowfileStoreProtectFilter"/>.
        /// </summary>
        private bool showfileStoreProtectFilter;

        /// <summary>
        /// Returns true if the Show File Store Protect filters should be used for file save or load operations, otherwise they
        /// should be ignored. This option is controlled by a filter function on the control surface.
        /// </summary>
        public bool ShowfileStoreProtectFilter
        {
            get
            {
                return showfileStoreProtectFilter;
            }
            // Only DisconnectPartition writes this, driven by the showfile-store switch's
            // UpdateHardware.
            private set
            {
                showfileStoreProtectFilter = value;
            }
        }

        /// <summary>
        /// Used to defer array/function initialisation until after the options subsystem is initialised.
        /// </summary>
        private static Action<ContextLoader> sNewConfigWorkerQueue;

        /// <summary>
        /// Call the given action on an instance of the Protect Filter (either now or when one becomes available).
        /// </summary>
        /// <param name="action">The function to call on the PF instance.</param>
        public static void ExtractTreeNode(Action<ContextLoader> action)
        {
            // When an instance exists the action runs synchronously on it. Otherwise it is
            // combined into the static multicast delegate, which the constructor invokes and then
            // clears.
            if (instance != null)
            {
                action.Invoke(instance);
            }
            else
            {
                sNewConfigWorkerQueue += action;
            }
        }

        /// <summary>
        /// Callback for filter initialisation.
        /// </summary>
        /// <param name="sender">The sending object.</param>
        /// <param name="e">The eventargs object.</param>
        private void OnFilterInitialised(object sender, IsInquiredEventArgs e)
        {
            // Passes the event's regularity and section to EnableSectionFunctions. Sections that
            // cannot be recall protected are ignored there.
            EnableSectionFunctions(e.Regularity, e.AutoSection);
        }

        /// <summary>
        /// Re-enables the section Protect functions of the given section where recall protection was disabled.
        /// </summary>
        /// <param name="regularity">The regularity to address.</param>
        /// <param name="autoSection">The section to enable.</param>
        private void EnableSectionFunctions(AssignerRegularity regularity, AutoSection autoSection)
        {
            // Sections that can never be recall protected keep whatever state their buttons
            // already have.
            if (autoSection.AutomationRecallProtectable() == false)
            {
                return;
            }

            // Get the global array of section level functions and enable the section we're interested in.
            var options = sectionFunctions[RegularityToIndex(regularity)];
            // Null when the regularity was skipped by InitialiseFunctions as not filterable.
            if (options == null)
            {
                return;
            }

            // Each element is the section-button array of one regular, or null for regulars that
            // got no functions.
            foreach (var reg in options)
            {
                // Skip paths without section functions.
                if (reg == null) continue;
                // A result of -1 means the section has no protectable index. The length check also
                // guards against an index past the regular's button array.
                var autoSectionProtectableToIndex = AutoSectionProtectableToIndex(autoSection);
                if (autoSectionProtectableToIndex == -1 || reg.Length <= autoSectionProtectableToIndex) continue;
                var dec = reg[autoSectionProtectableToIndex];
                // Only buttons that InitialiseFunctions disabled, because InquiredOf returned
                // false, are re-enabled. EnableRecallProtection restores validity but does not
                // switch the button back on.
                if (dec?.IsRecallProtectionDisabled == true)
                {
                    dec.EnableRecallProtection();
                }
            }
        }

        /// <summary>
        /// The base state is reset first. Then fresh arrays are built with forceInitialState true,
        /// so listeners hear about every path. Finally UpdateAllFunctions pushes the cleared state
        /// to every LED and display.
        /// </summary>
        protected override void DoReset()
        {
            base.DoReset();
            InitArrays(true);
            UpdateAllFunctions();
        }

        /// <summary>
        /// Optional but useful event to inform parents/observers of a change in the overall 'state' of the RecallProtectFilter
        /// </summary>
        protected void OnRecallProtectFilterStateChanged(AssignerRegularity regularity, int regular)
        {
            // The event carries only the path identity. Listeners must call GetProtectActive or
            // the other getters to learn the new state.
            previousOutput?.Invoke(new RegularityRegularValueEventArgs(regularity, regular));
        }
        
        /// <summary>
        /// Resets all path and section enable states to their initial state.
        /// </summary>
        /// <param name="forceInitialState">When true, a call to <see cref="OnRecallProtectFilterStateChanged(AssignerRegularity, int)"/>
        /// is made for all paths</param>
        private void InitArrays(bool forceInitialState = false)
        {
            // New arrays replace the old ones instead of being cleared in place. Each regularity's
            // row is sized by RegularArrayLength, while section arrays exist only for regulars
            // inside the loop range.
            lock(sectionLock)
            {
                // Init section enable states (Dynamics section protect)
                sectionProtectActive = new bool[FilterBasics.NumFilterableRegularities][];
                sectionProtectStates = new bool[FilterBasics.NumFilterableRegularities][][];
                for (var regl = 0; regl < FilterBasics.NumFilterableRegularities; regl++)
                {
                    sectionProtectActive[regl] = new bool[ FilterBasics.RegularArrayLength(FilterBasics.IndexToRegularity(regl))];
                    sectionProtectStates[regl] = new bool[FilterBasics.RegularArrayLength(FilterBasics.IndexToRegularity(regl))][];
                    for (var reg = FilterBasics.RegularLoopStart(FilterBasics.IndexToRegularity(regl)); reg <= FilterBasics.RegularLoopEnd(FilterBasics.IndexToRegularity(regl)); reg++)
                    {
                        sectionProtectStates[regl][reg] = new bool[FilterBasics.NumProtectableAutosections];
                        for (var section = 0; section < FilterBasics.NumProtectableAutosections; section++)
                        {
                            sectionProtectStates[regl][reg][section] = false;
                        }
                    }
                }
            }
            
            // Whole-path flags start false for every regular slot of every filterable regularity
            // index.
            lock(pathLock)
            {
                // Init path enable states (base path protect).
                pathEnabledStates = new bool[FilterBasics.NumFilterableRegularities][];
                for (var regl = 0; regl < FilterBasics.NumFilterableRegularities; regl++)
                {
                    pathEnabledStates[regl] = new bool[FilterBasics.RegularArrayLength(FilterBasics.IndexToRegularity(regl))];
                }
            }

            // Events are raised only after both locks have been released. This way handlers that
            // call back into the getters do not run while the arrays are being rebuilt.
            if (forceInitialState)
            {
                for (var regl = 0; regl < FilterBasics.NumFilterableRegularities; regl++)
                {
                    var buttonPath = FilterBasics.IndexToRegularity(regl);
                    // AllRegulars supplies the regulars to announce. The event fires once per
                    // regular, even though every flag is false at this point.
                    foreach (var reg in buttonPath.AllRegulars())
                    {
                        OnRecallProtectFilterStateChanged(buttonPath, reg);
                    }
                }
            }
        }

        //initialisation
        private void InitialiseFunctions()
        {
            // The three function arrays share the same regularity index as the state arrays, so
            // one index pair addresses a path's state and its buttons alike.
            pathFunctions = new PathProtectFunction[FilterBasics.NumFilterableRegularities][];
            sectionFunctions = new SectionProtectFunction[FilterBasics.NumFilterableRegularities][][];
            displayFunctions = new ProtectDisplayFunction[FilterBasics.NumFilterableRegularities][];
            
            for (var regl = 0; regl < FilterBasics.NumFilterableRegularities; regl++)
            {
                var regu = FilterBasics.IndexToRegularity(regl);

                // Skipped regularities leave null outer entries in all three arrays.
                // UpdateEnabledFunctionLedState, UpdateSectionFunctionState and
                // EnableSectionFunctions test for that null.
                if (!IsFilterableRegularity(regu))
                    continue;
                pathFunctions[regl] = new PathProtectFunction[FilterBasics.RegularArrayLength(regu)];
                sectionFunctions[regl] = new SectionProtectFunction[FilterBasics.RegularArrayLength(regu)][];
                displayFunctions[regl] = new ProtectDisplayFunction[FilterBasics.RegularArrayLength(regu)];

                foreach (var reg in regu.AllRegulars())
                {
                    pathFunctions[regl][reg] = new PathProtectFunction(regu, reg, this);
                    // The press-and-hold switch is created with the path button's Id, tying the
                    // hold behaviour to that button.
                    new PressHoldSwitch(pathFunctions[regl][reg].Id, "PressHold.PathSnapshotProtect", false, false);
                    // The display indicator is stored before the section buttons are built.
                    // Disabling a section button below already sends to this display through
                    // UpdateSectionFunctionState.
                    displayFunctions[regl][reg] = new ProtectDisplayFunction("PathSnapshotProtectDisplayIndicator", regu, reg, 0);
                    sectionFunctions[regl][reg] = new SectionProtectFunction[FilterBasics.NumProtectableAutosections];
                    for (var section = 0; section < FilterBasics.NumProtectableAutosections; section++)
                    {
                        var t = FilterBasics.IndexToProtectableAutosection(section);
                        var dc = new SectionProtectFunction(regu, reg, t, this);
                        // Each button is stored in the array before it may be disabled.
                        // DisableRecallProtection leads to UpdateEnabledSectionFunctionLedState,
                        // which looks the button up in sectionFunctions.
                        sectionFunctions[regl][reg][section] = dc;
                        // Sections that InquiredOf rejects start disabled. Disabling forces them
                        // Off, which through SetPartialModeProtection writes recall as allowed for
                        // that section.
                        if (!InquiredOf(regu, t))
                        {
                            dc.DisableRecallProtection();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds combined switches that act on two section buttons of the same path at once. The
        /// set of pairs depends on the product family reported by Options.
        /// </summary>
        private void InitialiseSectionPairFunctions()
        {
            for (var regl = 0; regl < FilterBasics.NumFilterableRegularities; regl++)
            {
                var regu = FilterBasics.IndexToRegularity(regl);
                if (!IsFilterableRegularity(regu))
                    continue;
                // The EQ pair is always present. The live family adds three more pairs, and the
                // broadcast family adds one fader pair with different short legends.
                var sectionPairs = new[]
                {
                    new { Name = "EQFilters", Legends = new[] { "EQFt", "EQFilters" }, Section1 = (AutoSection)9, Section2 = (AutoSection)7 }
                }.Concat(Options.Options.IsLiveFamily
                    ? new[]
                    {
                        new { Name = "FaderPathMute", Legends = new[] { "FdMt", "FaderPMute" }, Section1 = (AutoSection)15, Section2 = (AutoSection)39 },
                        new { Name = "AllPassDelay", Legends = new[] { "PsDL", "AllPassDelay" }, Section1 = (AutoSection)8, Section2 = (AutoSection)6 },
                        new { Name = "Dynamics", Legends = new[] { "CmGt", "CompGate" }, Section1 = (AutoSection)10, Section2 = (AutoSection)11 }
                    }
                    : Options.Options.IsBroadcastFamily
                        ? new[]
                        {
                            new { Name = "FaderPathMute", Legends = new[] { "Fader", "FaderPMute" }, Section1 = (AutoSection)15, Section2 = (AutoSection)39 }
                        }
                        : new[]
                        {
                            new { Name = "", Legends = new[] { "" }, Section1 = AutoSection.NotSet, Section2 = AutoSection.NotSet }
                        });
                foreach (var secpair in sectionPairs)
                {
                    // if both sections can be recall protected, create a combined assigner function for them
                    if (secpair.Section1.AutomationRecallProtectable() == false ||
                        secpair.Section2.AutomationRecallProtectable() == false) continue;
                    foreach (var reg in regu.AllRegulars())
                    {
                        // The two target ids repeat the "PathSnapshotProtect" + section naming
                        // used by SectionProtectFunction. That is how the AND switch reaches the
                        // section buttons created in InitialiseFunctions for the same regularity
                        // and regular.
                        var sectionProtectAssigner = new AndSwitchFunction("PathSnapshotProtect" + secpair.Name, regu,
                            reg, 0,
                            secpair.Legends, new[]
                            {
                                new NetworkFunctionId("PathSnapshotProtect" + secpair.Section1,
                                    regu, reg, 0,
                                    AssignerFunctionLocation.Here),
                                new NetworkFunctionId("PathSnapshotProtect" + secpair.Section2,
                                    regu, reg, 0,
                                    AssignerFunctionLocation.Here)
                            });
                    }
                }
            }
        }
        
        private void InitialiseShowfileStoreFunction()
        {
            // There is a single console-wide switch at regular 0 and multiply 0. Its value reaches
            // ShowfileStoreProtectFilter through ShowfileStoreProtectFunction.UpdateHardware.
            new ShowfileStoreProtectFunction("PathSnapshotProtectShowfileStore", AssignerRegularity.PerConsole, 0, 0, this);
        }
        
        private bool GetSectionProtectActive(AssignerRegularity regularity, int regular)
        {
            lock(sectionLock)
            {
                // Reads the any-section flag kept up to date by SetPartialModeProtection and
                // CloseAssembly.
                return sectionProtectActive[RegularityToIndex(regularity)][regular];
            }
        }

        private void ToggleEnabledState(AssignerRegularity regularity, int regular)
        {
            // The flag is read and written through two separate lock acquisitions. SetEnabledState
            // then raises the state event, the LED update and FilterChanged.
            var toggle = !GetEnabledState(regularity, regular);
            SetEnabledState(regularity, regular, toggle);
            TraceSource.TraceEvent(TraceEventType.Information, 0, "ToggleEnabledState for regularity {0} Regular {1} Now {2}", regularity, regular, GetProtectActive(regularity, regular));
        }

        internal bool GetProtectActive(AssignerRegularity regularity, int regular)
        {
            // A path counts as protected when either its whole-path flag or any section flag is
            // set.
            return GetEnabledState(regularity, regular) || GetSectionProtectActive(regularity, regular);
        }

        internal bool GetEnabledState(AssignerRegularity regularity, int regular)
        {
            lock(pathLock)
            {
                return pathEnabledStates[RegularityToIndex(regularity)][regular];
            }
        }

        internal bool GetSectionProtectState(AssignerRegularity regularity, int regular, AutoSection autoSection)
        {
            lock(sectionLock)
            {
                // Throws if the regular has no section array or the section maps to -1. Callers
                // only pass sections of existing buttons.
                return sectionProtectStates[RegularityToIndex(regularity)][regular][AutoSectionProtectableToIndex(autoSection)];
            }
            
        }

        internal void SetEnabledState(AssignerRegularity regularity, int regular, bool? enabled, bool suppressFilterChanged = false)
        {
            // A null value changes nothing, but FilterChanged is still raised unless suppressed.
            if (enabled != null)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"SetEnabledState for {regularity} - {regular}");
                var process = false;
                lock(pathLock)
                {
                    // The comparison makes repeated calls cheap. Setting true on a path already
                    // true skips the event and LED update, and only FilterChanged is raised.
                    if (pathEnabledStates[RegularityToIndex(regularity)][regular] != enabled.Value)
                    {
                        pathEnabledStates[RegularityToIndex(regularity)][regular] = enabled.Value;
                        process = true;
                    }
                }

                if (process)
                {
                    // The event and LED update run after pathLock is released.
                    OnRecallProtectFilterStateChanged(regularity, regular);
                    UpdateEnabledFunctionLedState(regularity, regular);
                }
            }
            
            // CloseAssembly passes true here, so loading many paths does not raise FilterChanged
            // once per path.
            if(suppressFilterChanged == false)
                RaiseFilterChanged();
        }
        
        private ProtectFilterMode GetProtectFilterMode(AssignerRegularity regularity, int regular)
        {
            // Partial means only sections are protected. Full is returned both when the whole path
            // is protected and when nothing is protected at all, for example with both flags
            // false.
            if (GetSectionProtectActive(regularity, regular) && !GetEnabledState(regularity, regular))
            {
                return ProtectFilterMode.Partial;
            }
            return ProtectFilterMode.Full;
        }

        private void ToggleSectionProtectState(AssignerRegularity regularity, int regular, AutoSection autoSection)
        {
            // The base recall flag is the inverse of protection, so passing it as the new protect
            // value flips the section. For example, recall true (unprotected) gives protect true,
            // which then stores recall false.
            var mask = GetRecall(regular, regularity, autoSection);
            SetPartialModeProtection(regularity, regular, autoSection, mask);
        }
        
        private void SetPartialModeProtection(AssignerRegularity regularity, int regular, AutoSection autoSection, bool? protect, bool suppressFilterChanged = false)
        {
            // As with SetEnabledState, a null value only raises FilterChanged.
            if (protect != null)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"SetPartialModeProtection for {regularity} - {regular} - {autoSection} with value =  {protect.Value}");
                lock(sectionLock)
                {
                    var regl = RegularityToIndex(regularity);
                    sectionProtectStates[regl][regular][AutoSectionProtectableToIndex(autoSection)] = protect.Value;
                    // Setting true marks the path active at once. Clearing a section leaves the
                    // path active only if another section is still protected.
                    sectionProtectActive[regl][regular] = protect.Value || sectionProtectStates[regl][regular].Any(state => state);
                }

                // Writes the inverted value into the base per-scene filter, which is what
                // PrintVector's base Recall call consults.
                SetRegularRegularitySectionRecall(regular, regularity, autoSection, !protect.Value);
                UpdateSectionFunctionState(regularity, regular, autoSection);
            }
            
            if(suppressFilterChanged == false)
                RaiseFilterChanged();
        }
        
        private void UpdateEnabledFunctionLedState(AssignerRegularity regularity, int regular)
        {
            // Regularities with no path functions have nothing to light.
            if(pathFunctions[RegularityToIndex(regularity)] == null)
            {
                return;
            }
            var ledStatus = GetEnabledState(regularity, regular) ? LedStatus.On : LedStatus.Off;
            var s = LedColourType.NotSet;
            var ledValueEventArgs = LedValueEventArgs.Create(ledStatus, s, s);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateEnabledFunctionLedState: Regularity {0} Regular {1} LedValue {2}", regularity, regular, ledValueEventArgs);
            // The path button shows On exactly when its whole-path flag is set. Section protection
            // does not light it.
            pathFunctions[RegularityToIndex(regularity)][regular].SendToDisplays(ledValueEventArgs);
        }
        
        /// <summary>
        /// First the section button's LED is refreshed, then the path's display gets the mode and
        /// full section map.
        /// </summary>
        private void UpdateSectionFunctionState(AssignerRegularity regularity, int regular, AutoSection autoSection)
        {
            // Section Protect LED state.
            if(sectionFunctions[RegularityToIndex(regularity)] == null)
            {
                return;
            }
            UpdateEnabledSectionFunctionLedState(regularity, regular, autoSection);

            // Section Protect Display state.
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"UpdateEnabledSectionFunctionDisplayState: Regularity {regularity} Regular {regular}");
            displayFunctions[RegularityToIndex(regularity)][regular]
                .SendToDisplays(CreateRecallProtectFilterValueEventArgs(regularity, regular));
        }
        
        private void UpdateEnabledSectionFunctionLedState(AssignerRegularity regularity, int regular, AutoSection autoSection)
        {
            var ledValueEventArgs = LedValueEventArgs.Create(GetSectionProtectState(regularity, regular, autoSection) ? LedStatus.On : LedStatus.Off, LedColourType.NotSet, LedColourType.NotSet);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"UpdateEnabledSectionFunctionLedState: Regularity {regularity} Regular {regular} Section {autoSection} LedValue {ledValueEventArgs}");
            sectionFunctions[RegularityToIndex(regularity)][regular][AutoSectionProtectableToIndex(autoSection)].SendToDisplays(ledValueEventArgs);
        }
        
        /// <summary>
        /// Builds the display payload. For each protectable section present in the base recall map
        /// for this regularity, it maps the section to true when recall for this regular is
        /// disabled. Sections missing for this regular are left out of the map.
        /// </summary>
        private RecallProtectFilterValueEventArgs CreateRecallProtectFilterValueEventArgs(AssignerRegularity regularity, int regular)
        {
            var sceneFilterValueEventArgs = GetSceneFilterValueEventArgs();
            var protectMap = new Dictionary<AutoSection, bool>();

            if (sceneFilterValueEventArgs.Recall.TryGetValue(regularity, out var autoSectionProtectEnableds))
            {
                foreach (var section in autoSectionProtectEnableds.Keys)
                {
                    if (section.AutomationRecallProtectable())
                    {
                        if(autoSectionProtectEnableds[section].TryGetValue(regular, out var protectEnabled))
                        {
                            protectMap.Add(section, !protectEnabled);
                        }
                    }
                }
            }
            
            return new RecallProtectFilterValueEventArgs(regularity, regular, GetProtectFilterMode(regularity, regular), protectMap);
        }

        private void UpdateAllFunctions()
        {
            // Every path button's LED is resynced from pathEnabledStates. Null rows belong to
            // non-filterable regularities.
            foreach (var path in pathFunctions)
            {
                if (path == null)
                    continue;
                foreach (var elem in path)
                {
                    if (elem is PathProtectFunction fn)
                    {
                        UpdateEnabledFunctionLedState(fn.Regularity, fn.Regular);
                    }
                }
            }

            // One snapshot of the base filter is taken and shared by every display update in this
            // pass.
            var sceneFilterValueEventArgs = GetSceneFilterValueEventArgs();
            foreach (var layer in sectionFunctions)
            {
                if (layer == null)
                    continue;
                foreach (var path in layer)
                {
                    if (path == null)
                        continue;
                    // All section buttons of a regular share its regularity and regular, so the
                    // first one is enough to identify the path.
                    if (path[0] is SectionProtectFunction fn)
                    {
                        UpdateEnabledSectionFunctionDisplayState(fn.Regularity, fn.Regular, sceneFilterValueEventArgs);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same map-building as CreateRecallProtectFilterValueEventArgs, but it uses the caller's
        /// shared snapshot and also refreshes each section LED on the way.
        /// </summary>
        private void UpdateEnabledSectionFunctionDisplayState(AssignerRegularity regularity, int regular, SceneFilterValueEventArgs sceneFilterValueEventArgs)
        {
            if(sectionFunctions[RegularityToIndex(regularity)] == null)
            {
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Verbose, 0, $"UpdateEnabledSectionFunctionDisplayState: Regularity {regularity} Regular {regular}");

            // Make appropriate args
            var protectMap = new Dictionary<AutoSection, bool>();
            
            // Fill map
            if(sceneFilterValueEventArgs.Recall.TryGetValue(regularity, out var autoSectionProtectEnableds))
            {
                foreach(var autoSection in autoSectionProtectEnableds.Keys)
                {
                    if(autoSection.AutomationRecallProtectable())
                    {
                        if(autoSectionProtectEnableds[autoSection].TryGetValue(regular, out var protectEnabled))
                        {
                            protectMap.Add(autoSection, !protectEnabled);
                        }
                        // The LED is refreshed for every protectable section in the base map, even
                        // when this regular has no entry for it.
                        UpdateEnabledSectionFunctionLedState(regularity, regular, autoSection);
                    }
                }
            }

            // send state update
            displayFunctions[RegularityToIndex(regularity)][regular].SendToDisplays(new RecallProtectFilterValueEventArgs(regularity, regular, GetProtectFilterMode(regularity, regular), protectMap));
        }

        /// <summary>
        /// Storing is never filtered here. Protection only limits what a recall may change.
        /// </summary>
        public bool CopyProject(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            return true;
        }

        bool ISnapshotFilter.Store(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            // The snapshot interface's Store goes through CopyProject, so it too always allows the
            // store.
            return CopyProject(regular, regularity, autoSection);
        }

        public bool PrintVector(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            // Slave regularities are mapped to their master path first, so protection set on the
            // master also governs its slaves.
            if (FilterBasics.ConvertIfSlaveRegularity(ref regularity, ref regular))
            {
                if (GetEnabledState(regularity, regular))
                {
                    return false;
                }
                // With no section protection the recall is allowed. Otherwise the base filter
                // decides per section, for example protected EQ returns false while an unprotected
                // section returns true.
                return !GetSectionProtectActive(regularity, regular) || Recall(regular, regularity, autoSection);
            }
            TraceSource.TraceEvent(TraceEventType.Error, 0, "Recall: Failed to convert regularity {0} to master regularity.", regularity);
            return false;
        }

        bool ISnapshotFilter.Recall(int regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            // The snapshot interface's Recall goes through PrintVector.
            return PrintVector(regular, regularity, autoSection);
        }

        /// <summary>
        /// Collects the whole-path flags of every automation-filterable regularity, keyed by
        /// regularity and regular. Regularities with an empty regular range are omitted. The result
        /// is paired with the base filter state, in the shape CloseAssembly reads back.
        /// </summary>
        public ProtectFilterValueEventArgs ProcessStore()
        {
            var protectEnableStates = new Dictionary<AssignerRegularity, Dictionary<int, bool>>();

            foreach (AssignerRegularity regularity in Enum.GetValues(typeof(AssignerRegularity)))
            {
                if (regularity.AutomationFilterable())
                {
                    var regularProtectEnableStates = new Dictionary<int, bool>();
                    for (var regular = RegularLoopStart(regularity); regular <= RegularLoopEnd(regularity); regular++)
                    {
                        regularProtectEnableStates.Add(regular, GetEnabledState(regularity, regular));
                    }
                    if (regularProtectEnableStates.Count > 0)
                    {
                        protectEnableStates.Add(regularity, regularProtectEnableStates);
                    }
                }
            }            
            
            return new ProtectFilterValueEventArgs(GetSceneFilterValueEventArgs(), protectEnableStates);
        }   

        /// <summary>
        /// Called to configure a newly loaded/recalled protect filter, (loaded from a view file, snapshot or console-to-console copy operation etc.) 
        /// </summary>
        /// <param name="protectFilterArgs">The protect filter settings to apply.</param>
        public void CloseAssembly(ProtectFilterValueEventArgs protectFilterArgs)
        {
            // Environment.TickCount gives milliseconds, so the differences printed at the end are
            // elapsed milliseconds per phase.
            var configStart = Environment.TickCount;
            
            // PF user enables
            if(protectFilterArgs.ProtectEnabledStates != null)
            {
                foreach (var layer in protectFilterArgs.ProtectEnabledStates)
                {
                    // Stored entries for regularities that are no longer filterable are ignored.
                    if(!layer.Key.AutomationFilterable())
                        continue;
                    foreach (var source in layer.Value)
                    {
                        // Regulars outside the current loop range are dropped instead of indexing
                        // past the state arrays.
                        if (source.Key >= RegularLoopStart(layer.Key) && source.Key <= RegularLoopEnd(layer.Key))
                        {
                            SetEnabledState(layer.Key, source.Key, source.Value, true);
                        }
                    }
                }
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureFromProtectFilterArgs: ProtectEnabledStates was NULL!");
            }
            
            var pfEnablesEnd = Environment.TickCount;
            var sceneConfigStart = Environment.TickCount;
            
            // Base PS Settings
            if(protectFilterArgs.SceneFilterValueEventArgs != null)
            {
                // The base filter must be restored before the section loop below, because section
                // flags are derived from GetRecall.
                ConfigureFromSceneFilterValueEventArgs(protectFilterArgs.SceneFilterValueEventArgs);
            }
            else
            {
                TraceSource.TraceEvent(TraceEventType.Error, 0, "ConfigureFromProtectFilterArgs: SceneFilterValueEventArgs was NULL!");
            }

            var baseSceneConfigEnd = Environment.TickCount;
            var sectionConfigStart = Environment.TickCount ;
            
            // All section flags are rebuilt from the restored base recall state instead of from
            // stored section data.
            lock(sectionLock)
            {
                for(var regl = 0; regl < FilterBasics.NumFilterableRegularities; regl++)
                {
                    for(var regular = FilterBasics.RegularLoopStart(FilterBasics.IndexToRegularity(regl)); regular <= FilterBasics.RegularLoopEnd(FilterBasics.IndexToRegularity(regl)); regular++)
                    {
                        var anySectionProtect = false;
                        
                        for(var section = 0; section < FilterBasics.NumProtectableAutosections; section++)
                        {
                            // A section is protected exactly when its base recall is disabled. For
                            // example, recall false gives mask true, and the path becomes active.
                            var mask = !GetRecall(regular, FilterBasics.IndexToRegularity(regl), FilterBasics.IndexToProtectableAutosection(section));
                            sectionProtectStates[regl][regular][section] = mask;
                            anySectionProtect |= mask;
                        }
                        sectionProtectActive[regl][regular] = anySectionProtect;
                    }
                }
            }
            
            var sectionConfigEnd = Environment.TickCount;
            var ledConfigStart = Environment.TickCount;
            
            // Runs after sectionLock is released, pushing all reloaded state to LEDs and displays.
            UpdateAllFunctions();
            
            var ledConfigEnd = Environment.TickCount;
            var configEnd = Environment.TickCount;
            
            // The breakdown is printed to the console only when the trace switch allows
            // Information.
            if(TraceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                Console.WriteLine($"Configuring Protect Filter took {configEnd-configStart}");
                Console.WriteLine($"  Loading Enable state took {pfEnablesEnd-configStart}");
                Console.WriteLine($"  Loading base filter took {baseSceneConfigEnd-sceneConfigStart}");
                Console.WriteLine($"  Loading section states took {sectionConfigEnd-sectionConfigStart}");
                Console.WriteLine($"  Updating LED functions took {ledConfigEnd-ledConfigStart}");
            }
        }

        private static bool IsFilterableRegularity(AssignerRegularity regularity)
        {
            // A regularity is filterable if it is a master regularity or one of the extra listed
            // values.
            return regularity.IsMasterRegularity() || extraRegularities.Contains(regularity);
        }

        /// <summary>
        /// Called by the showfile-store switch to record whether store-protect filters apply to
        /// showfile save and load.
        /// </summary>
        public void DisconnectPartition(bool enabled)
        {
            ShowfileStoreProtectFilter = enabled;
        }
        
        /// <summary>
        /// Console dump of one path's protection state for diagnosis. Passing NotSet lists every
        /// protectable section with its base recall flag.
        /// </summary>
        public void ProcessStub(AssignerRegularity regularity, int regular, AutoSection autoSection)
        {
            Console.WriteLine("Displaying Protect Filter\n");

            lock(pathLock)
            {
                Console.WriteLine($"Global Mode for {regularity} {regular} is {pathEnabledStates[RegularityToIndex(regularity)][regular]}");
                Console.WriteLine($"Section Protect Enables active for {regularity} {regular} is {sectionProtectActive[RegularityToIndex(regularity)][regular]}");
            }

            lock (sectionLock)
            {
                if (autoSection != AutoSection.NotSet)
                {
                    Console.WriteLine($"Section Filter Mode for {regularity} {regular} {autoSection} is {sectionProtectStates[RegularityToIndex(regularity)][regular][AutoSectionProtectableToIndex(autoSection)]}");
                    Console.WriteLine($"Base PerScene Filter Recall State is {GetRecall(regular, regularity, autoSection)}");
                }
                else
                {
                    for (int section = 0; section < sectionProtectStates[RegularityToIndex(regularity)][regular].Length; section++)
                    {
                        AutoSection testAS = FilterBasics.IndexToProtectableAutosection(section);
                        Console.WriteLine($"Section Filter Mode for {regularity} {regular} {testAS} is {sectionProtectStates[RegularityToIndex(regularity)][regular][section]}");
                        Console.WriteLine($"Base PerScene Filter Recall State is {GetRecall(regular, regularity, testAS)}\n");
                    }
                }
            }
        }

        /// <summary>
        /// Private protect filter button used to set the PF mode for a given path.
        /// </summary>
        private class PathProtectFunction : AssignerFunction
        {
            /// <summary>
            /// Used by the subclass too, so section buttons reach the same owner state.
            /// </summary>
            protected readonly ContextLoader owner;

            /// <summary>
            /// Legend variants of different lengths for the whole-path button.
            /// </summary>
            private static readonly string[] legendNames = { "Safe", "Rcl Safe", "Recall Safe" };

            /// <summary>
            /// Standard constructor for a base/path protect button, just needs the usual two parameters to set the path.
            /// </summary>
            /// <param name="regularity">The <see cref="AssignerRegularity"/> to address.</param>
            /// <param name="regular">The regular within the regularity to address.</param>
            /// <param name="owner">The owning protect filter.</param>
            public PathProtectFunction(AssignerRegularity regularity, int regular, ContextLoader owner)
                : this("PathSnapshotProtect", regularity, regular, owner, LedValueEventArgs.Create(LedStatus.Off, LedColourType.NotSet, LedColourType.NotSet))
            {
            }

            /// <summary>
            /// Protected constructor for a section protect function.
            /// </summary>
            /// <param name="id">The id to use for this function.</param>
            /// <param name="regularity">The regularity this function belongs to.</param>
            /// <param name="regular">The regular this function addresses within the given regularity.</param>
            /// <param name="owner">The owning protect filter.</param>
            /// <param name="defaultValue">The value to use as the default for this function.</param>
            protected PathProtectFunction(string id, AssignerRegularity regularity, int regular, ContextLoader owner, LedValueEventArgs defaultValue) 
                : base(id, regularity, regular, 0, DisplayAs.DisplayAsEnum, defaultValue, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.White, true)
            {
                this.owner = owner;
                // SectionProtectFunction replaces these legends with its section's short name
                // after this constructor runs.
                AddLegends(legendNames);
            }
            
            //input state handling
            protected override void Input(ValueEventArgs e)
            {
                // The state before handling is kept so that linked paths are only updated when
                // this press actually changed something.
                int? surfaceId = e.SurfaceId;
                var existingState = owner.GetEnabledState(Regularity, Regular);

                // This is the action of the button from the end user
                if(e is SwitchValueEventArgs ae)
                {
                    // Release toggles the flag, while On and Off set it explicitly. Any other
                    // switch value changes nothing, so no propagation follows.
                    if(ae.SwitchValue == SwitchEventType.Release)
                    {
                        owner.ToggleEnabledState(Regularity, Regular);
                    }
                    else if(ae.SwitchValue == SwitchEventType.On)
                    {
                        owner.SetEnabledState(Regularity, Regular, true);
                    }
                    else if(ae.SwitchValue == SwitchEventType.Off)
                    {
                        owner.SetEnabledState(Regularity, Regular, false);
                    }
                }
                
                // Is the button now different state?
                var newState = owner.GetEnabledState(Regularity, Regular);
                if(existingState != newState)
                {
                    // Only the first button reached starts propagation. Linked paths change
                    // through ToggleEnabledState, which does not pass through Input, so
                    // propagation never recurses.
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Global Input: State changed to {0} - checking for linked paths...", newState);

                    // find all the paths linked to this one through groups
                    var groups = Singleton<ConditionStream>.Instance.SplitStub;
                    // Distinct removes a path reported by more than one group. Toggling the same
                    // path twice would flip it back.
                    var outpath = groups.SelectMany(comp => comp.CopyCondition(surfaceId, PathBuilder.Instance.PathStore.FindPath(Regularity, Regular))).Distinct();

                    foreach(var dst in outpath)
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0, "Global Input: Found linked path {0} {1}", dst.Regularity, dst.Regular);
                        // Only linked paths whose flag differs are toggled, so each ends at the
                        // new state.
                        if(owner.GetEnabledState(dst.Regularity, dst.Regular) != newState)
                        {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, "Global Input: Toggle state for linked path {0} {1}", dst.Regularity, dst.Regular);
                            owner.ToggleEnabledState(dst.Regularity, dst.Regular);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Private button used to set filter modes for individual sections.
        /// </summary>
        private class SectionProtectFunction : PathProtectFunction
        {
            /// <summary>
            /// The section this button protects. It also forms part of the Id the paired-section
            /// switches target.
            /// </summary>
            private readonly AutoSection autoSection;

            /// <summary>
            /// Set while the section cannot be recall protected. Input drops all presses while it
            /// is true.
            /// </summary>
            private bool recallProtectionDisabled;

            /// <summary>
            /// Standard constructor for a section protect button.
            /// </summary>
            /// <param name="regularity">The <see cref="AssignerRegularity"/> to address.</param>
            /// <param name="regular">The regular within the regularity to address.</param>
            /// <param name="autoSection">The <see cref="AutoSection"/> we're adressing.</param>
            /// <param name="owner">The owning protect filter.</param>
            public SectionProtectFunction(AssignerRegularity regularity, int regular, AutoSection autoSection, ContextLoader owner) :
                base("PathSnapshotProtect" + autoSection, regularity, regular, owner, LedValueEventArgs.Create(LedStatus.Off, LedColourType.NotSet, LedColourType.NotSet))
            {
                this.autoSection = autoSection;
                // The parent's generic legends give way to the section's short display name.
                ReplaceLegends(new[] { autoSection.ShortDisplayName() }, true);
            }

            /// <summary>
            /// Gets the section tag for this function.
            /// </summary>
            public AutoSection AutoSection => autoSection;

            /// <summary>
            /// Backing value for RecallProtectionDisabled property
            /// </summary>
            internal bool IsRecallProtectionDisabled
            {
                get { return recallProtectionDisabled; }
                private set { recallProtectionDisabled = value; }
            }

            /// <summary>
            /// Disables the button as its section cannot be recall protected.
            /// </summary>
            internal void DisableRecallProtection()
            {
                // The button is marked and made invalid for input and output. It is then forced
                // Off through HandleSwitch directly, since Input would now discard the press, and
                // a null surface id is passed to the group lookup.
                IsRecallProtectionDisabled = true;
                SetInputValidity(InputValidity.InputInvalid, true);
                SetOutputValidity(OutputValidity.OutputInvalid, true);
                HandleSwitch(null, SwitchEventType.Off);
            }

            /// <summary>
            /// Enables the button as its section can now be recall protected.
            /// </summary>
            internal void EnableRecallProtection()
            {
                // Only validity is restored. The section stays unprotected until the user presses
                // the button again.
                IsRecallProtectionDisabled = false;
                SetInputValidity(InputValidity.InputValid, true);
                SetOutputValidity(OutputValidity.OutputValid, true);
            }

            /// <summary>
            /// Handles incoming events.
            /// </summary>
            /// <param name="e">The incoming event.</param>
            protected override void Input(ValueEventArgs e)
            {
                // Disabled buttons ignore every input, including from linked groups acting through
                // the surface.
                if(IsRecallProtectionDisabled)
                {
                    // don't do anything when disabled
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Discarding input: recall protection is disabled.");
                    return;
                }

                // Only switch events are handled. Any other value type is traced and ignored.
                if(e is SwitchValueEventArgs arg)
                {
                    var surfId = e.SurfaceId;
                    HandleSwitch(surfId, arg.SwitchValue);
                }
                else
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, $"Invalid args: {e}.");
                }
            }

            /// <summary>
            /// Same pattern as the path button, but on one section. Release flips it through the
            /// base recall flag, while On and Off set it through SetPartialModeProtection, which
            /// also updates the base recall.
            /// </summary>
            private void HandleSwitch(int? surfaceId, SwitchEventType switchValue)
            {
                var existingState = owner.GetSectionProtectState(this.Regularity, this.Regular, AutoSection);
                if(switchValue == SwitchEventType.Release)
                {
                    owner.ToggleSectionProtectState(this.Regularity, this.Regular, AutoSection);
                }
                else if(switchValue == SwitchEventType.On)
                {
                    owner.SetPartialModeProtection(this.Regularity, this.Regular, AutoSection, true);
                }
                else if(switchValue == SwitchEventType.Off)
                {
                    owner.SetPartialModeProtection(this.Regularity, this.Regular, AutoSection, false);
                }
                
                // Is the button now different state?
                var newState = owner.GetSectionProtectState(this.Regularity, this.Regular, AutoSection);
                // Propagation runs only when the press changed the section's state.
                if(existingState != newState)
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, $"Section Input: State changed to {newState} for section {AutoSection} - checking for linked paths...");
                    // find all the paths linked to this one through groups
                    var groups = Singleton<ConditionStream>.Instance.SplitStub;
                    
                    var outpath = groups.SelectMany(comp => comp.CopyCondition(surfaceId, PathBuilder.Instance.PathStore.FindPath(Regularity, Regular))).Distinct();

                    foreach(var dst in outpath)
                    {
                        TraceSource.TraceEvent(TraceEventType.Information, 0, $"Section Input: Found linked path {dst.Regularity} {dst.Regular}");
                        // Linked paths are compared on the same section and toggled only if they
                        // differ. ToggleSectionProtectState does not re-enter HandleSwitch, so
                        // there is no recursive propagation.
                        if(owner.GetSectionProtectState(dst.Regularity, dst.Regular, AutoSection) != newState)
                        {
                            TraceSource.TraceEvent(TraceEventType.Information, 0, $"Section Input: Toggle state for linked path {dst.Regularity} {dst.Regular}");
                            owner.ToggleSectionProtectState(dst.Regularity, dst.Regular, AutoSection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A display-only function used to show the recall protect state of a path.
        /// </summary>
        private class ProtectDisplayFunction : AssignerFunction
        {
            /// <summary>
            /// A display-only indicator: input is invalid and there is no default value. Its
            /// content comes solely from the owner's display updates.
            /// </summary>
            public ProtectDisplayFunction(string id, AssignerRegularity regularity, int regular, int multiply) :
                base(id, regularity, regular, multiply, DisplayAs.DisplayAsEnum | DisplayAs.DisplayAsSwitch, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
            }

            /// <summary>
            /// Input is ignored, as the indicator has no action of its own.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// A boolean switch whose value is kept in the showfile as path-processing data and has no
        /// grouping. Each hardware update copies it into the owner's ShowfileStoreProtectFilter.
        /// </summary>
        private class ShowfileStoreProtectFunction : BoolGenericFunction
        {
            private readonly ContextLoader owner;
            
            public ShowfileStoreProtectFunction(string id, AssignerRegularity regularity, int regular, int multiply, ContextLoader owner)
                : base(BoolValueEventArgs.False)
            {
                this.owner = owner;
                SetFunctions(new SwitchGenericAssignerFunction(id, regularity, regular, multiply,
                        new[] { "STPR", "StoPro", "Store Safe States In Showfile" }, this),
                    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PathProcessing),
                    new NoGenericGrouping(this));
                // The switch's LED base colour is white, matching the path buttons.
                GenericAssignerFunction.SetBaseColour(LedColourType.White, true);
            }

            protected override void UpdateHardware()
            {
                // Pushes the current switch value to the owner whenever the generic function
                // updates its output.
                owner.DisconnectPartition(CurrentBoolValue.BoolValue);
            }
        }
    }
}
