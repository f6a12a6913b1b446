/*
 * Decides, per path and per automation section, whether a scene recall may write to that path, and
 * drives the surface controls that set and show that protection. Full protection in
 * m_protectEnabled blocks every section of a path. Section protection lives in
 * m_sectionFilterModes, with m_anySectionFiltersActive caching whether any section is set, and is
 * mirrored into the inherited per-scene recall state as its inverse. Switch events reach the
 * nested assigner functions, which update the filter, copy real changes to linked paths and
 * refresh LEDs and indicators. Only one instance may exist, and callbacks queued before it exists
 * run once in its constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Display;
using PRIRORA.AudioServer.Common.PathLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    // PerScene filter that prevents Automation Recall for selected paths, either whole or per section
    public class ProtectFilter : PerSceneFilter, ISnapshotFilter
        {
        /// <summary>
        /// Raised with the regularity and regular whenever a path's full protection flag really
        /// changes, and for every regular of every filterable regularity when the filter is reset.
        /// </summary>
        public event EventHandler<RegularityRegularValueEventArgs> FilterEntryEnabledInFullModeChanged;
        /// <summary>
        /// Follows the showfile store switch, which writes it through SetShowfileStoreState each
        /// time its value reaches hardware.
        /// </summary>
        public bool ShowfileStoreProtectFilter { get; private set; }

        /// <summary>
        /// Runs the callback at once if the single filter already exists; otherwise it is queued,
        /// and the constructor invokes all queued callbacks once and then clears the queue, so no
        /// callback runs twice.
        /// </summary>
        public static void CallBackOnFilterCreation(Action<ProtectFilter> callback)
        {
            if ( s_theProtectFilter != null )
            {
                callback(s_theProtectFilter);
                return;
            }

            // Protect Filter not already created so register callback
            s_callbackOnProtectFilterCreation += callback;
        }

        /// <summary>
        /// Switch for a path's full protection. Press toggles, TurnOn and TurnOff set the state,
        /// and a real change is copied to the path's linked paths so that they end in the same full
        /// state.
        /// </summary>
        private class PathSnapshotGlobalProtectEnableAssignerFunction : AssignerFunction
        {
            protected readonly ProtectFilter m_filter;

            /// <summary>
            /// Legend set for the full switch; the section subclass replaces it with one short
            /// section name.
            /// </summary>
            private static readonly string[] s_legends = new[] { "Safe", "Rcl Safe", "Recall Safe" };

            public PathSnapshotGlobalProtectEnableAssignerFunction(AssignerRegularity regularity, Int32 regular, ProtectFilter filter) 
                : this("PathSnapshotProtect", regularity, regular, filter, LedValueEventArgs.Create(LedStatus.SolidOff, LedColourType.Default, LedColourType.Default)) { }
            /// <summary>
            /// Shared with the section subclass, which passes its own name so each section switch
            /// has a distinct function id. Input is disabled in blind mode while output stays
            /// active.
            /// </summary>
            protected PathSnapshotGlobalProtectEnableAssignerFunction(string name, AssignerRegularity regularity, Int32 regular, ProtectFilter filter, LedValueEventArgs initLedValueEventArgs) : 
                base(name, regularity, regular, 0, DisplayAs.Switch, initLedValueEventArgs, InputValidity.InputDisabledForBlindMode, OutputValidity.InputAndOutputAlwaysActive, DisplayUnits.UnitLabel, LedColourType.Pallette9, DisplayPurpose.Generic)
            {
                m_filter = filter;
                AddLegends(s_legends);
            }

            /// <summary>
            /// Full protection is read before and after the switch event, so a non-switch event, or
            /// TurnOn on a path already protected, leaves the state unchanged and nothing is
            /// propagated to linked paths.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                // The surface that sent the event is handed to the link lookup as the origin of
                // the change.
                int? originId = e.SurfaceId; 
                bool oldProtectEnabledState = m_filter.FullProtectEnabled(Regularity, Regular);
                if (e is SwitchValueEventArgs switchValueEventArgs)
                {
                    // Press flips the current full state; TurnOn and TurnOff set it outright, so
                    // repeated TurnOn events are harmless.
                    if (switchValueEventArgs.SwitchValue == SwitchEventType.Press)
                    {
                        m_filter.ToggleEnabledState(Regularity, Regular);
                    }
                    else if (switchValueEventArgs.SwitchValue == SwitchEventType.TurnOn)
                    {
                        m_filter.SetEnabledState(Regularity, Regular, true);
                    }
                    else if (switchValueEventArgs.SwitchValue == SwitchEventType.TurnOff)
                    {
                        m_filter.SetEnabledState(Regularity, Regular, false);
                    }
                }
                bool newProtectEnabledState = m_filter.FullProtectEnabled(Regularity, Regular);
                
                // Check if we also need to apply to any linked paths
                if (oldProtectEnabledState != newProtectEnabledState)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Global Input: State changed to {0} - checking for linked paths...", newProtectEnabledState);
                    // Links are found from the path stored for this regularity and regular, so a
                    // path store provider must have been registered before any state change gets
                    // here; recursion through links follows the AppliesLinksRecursively option.
                    foreach (var nxtLinkedPath in PathLinker.GetAllLinkedPaths(originId, s_pathStoreProvider.FindPath(Regularity, Regular), true, Options.Options.AppliesLinksRecursively))
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0,  "Global Input: Found linked path {0} {1}", nxtLinkedPath.Regularity, nxtLinkedPath.Regular);
                        // Linked paths are compared and toggled on full protection, so partial
                        // protection alone neither skips nor toggles one.
                        if (m_filter.FullProtectEnabled(nxtLinkedPath.Regularity, nxtLinkedPath.Regular) != newProtectEnabledState)
                        {
                            s_trace.TraceEvent(TraceEventType.Information, 0,  "Global Input: Toggle state for linked path {0} {1}", nxtLinkedPath.Regularity, nxtLinkedPath.Regular);
                            // Toggling is enough because the check above ensures the linked path
                            // holds the opposite of the new state; for example new state true and
                            // linked state false toggles the linked path to true.
                            m_filter.ToggleEnabledState(nxtLinkedPath.Regularity, nxtLinkedPath.Regular);
                        }
                    }
                }
            }
        }
    
        /// <summary>
        /// Switch for one protectable section of one path. Its name is PathSnapshotProtect followed
        /// by the section name, the same name the combined AND switches build their FunctionIds
        /// from, so the two must stay in step.
        /// </summary>
        private class PathSnapshotSectionProtectEnableAssignerFunction : PathSnapshotGlobalProtectEnableAssignerFunction
        {
            public AutoSection AutoSection { get; }

            public PathSnapshotSectionProtectEnableAssignerFunction(AssignerRegularity regularity, Int32 regular, AutoSection section, ProtectFilter filter) 
                : base("PathSnapshotProtect" + section.ToString(), regularity, regular, filter, LedValueEventArgs.Create(LedStatus.SolidOff, LedColourType.Default, LedColourType.Default))
            {
                AutoSection = section;
                ReplaceLegends(new []{AutoSectionNamesHelper.ShortDisplayName(AutoSection)});
            }

            /// <summary>
            /// True while the section is not inquired of for this regularity; while set, every
            /// input to the switch is discarded.
            /// </summary>
            internal bool IsRecallProtectionDisabled { get; private set; }
            /// <summary>
            /// Disables input and output in every mode and snapshot, then clears the section's
            /// protection through the normal update path, so linked paths holding the section are
            /// cleared as well.
            /// </summary>
            internal void DisableRecallProtection()
            {
                IsRecallProtectionDisabled = true;
                SetInputValidity(InputValidity.InputDisabledForAllModeAndSnapshot); 
                SetOutputValidity(OutputValidity.InputAndOutputDisabledForAllModeAndSnapshot);
                // Setting the display to all off means we only need to account for the switch off condition
                UpdateProtectFilter(null, SwitchEventType.TurnOff);
            }

            /// <summary>
            /// Restores the normal validities only; protection cleared by DisableRecallProtection
            /// stays cleared until the switch is used again.
            /// </summary>
            internal void EnableRecallProtection()
            {
                IsRecallProtectionDisabled = false;
                SetInputValidity(InputValidity.InputDisabledForBlindMode);
                SetOutputValidity(OutputValidity.InputAndOutputAlwaysActive); 
            }

            /// <summary>
            /// Only switch events change the section; any other event is traced and ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (IsRecallProtectionDisabled)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Discarding input: recall protection is disabled.");
                    return;
                }

                if (e is SwitchValueEventArgs switchValueEventArgs)
                {
                    // The short surface id widens to the nullable origin passed to the link
                    // lookup.
                    short originId = switchValueEventArgs.SurfaceId;
                    UpdateProtectFilter(originId, switchValueEventArgs.SwitchValue);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"Invalid args: {e}.");
                }
            }

            /// <summary>
            /// Same before-and-after pattern as the full switch, applied to one section. A null
            /// origin, as passed by DisableRecallProtection, is handed unchanged to the link
            /// lookup.
            /// </summary>
            private void UpdateProtectFilter(int? inputOriginId, SwitchEventType switchEventType)
            {
                var oldProtectEnabledState = m_filter.SectionEnabled(Regularity, Regular, AutoSection);

                if (switchEventType == SwitchEventType.Press)
                {
                    // Press takes its new value from the inherited recall state of the section;
                    // see ToggleSectionModeProtection.
                    m_filter.ToggleSectionModeProtection(Regularity, Regular, AutoSection);
                }
                else if (switchEventType == SwitchEventType.TurnOn)
                {
                    m_filter.SetPartialModeProtection(Regularity, Regular, AutoSection, true);
                }
                else if (switchEventType == SwitchEventType.TurnOff)
                {
                    m_filter.SetPartialModeProtection(Regularity, Regular, AutoSection, false);
                }
                
                // Read again after the update so that only a real change triggers link
                // propagation.
                var newProtectEnabledState = m_filter.SectionEnabled(Regularity, Regular, AutoSection);

                // Check if we also need to apply to any linked paths
                if (oldProtectEnabledState != newProtectEnabledState)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, $"Section Input: State changed to {newProtectEnabledState} for section {AutoSection} - checking for linked paths...");
                    foreach (var nxtLinkedPath in PathLinker.GetAllLinkedPaths(inputOriginId, s_pathStoreProvider.FindPath(Regularity, Regular), true, Options.Options.AppliesLinksRecursively))
                    {
                        s_trace.TraceEvent(TraceEventType.Information, 0, $"Section Input: Found linked path {nxtLinkedPath.Regularity} {nxtLinkedPath.Regular}");
                        // Linked paths are compared on this section alone, so full protection on a
                        // linked path does not stop its section state from being toggled.
                        if (m_filter.SectionEnabled(nxtLinkedPath.Regularity, nxtLinkedPath.Regular, AutoSection) != newProtectEnabledState)
                        {
                            s_trace.TraceEvent(TraceEventType.Information, 0, $"Section Input: Toggle state for linked path {nxtLinkedPath.Regularity} {nxtLinkedPath.Regular}");
                            m_filter.ToggleSectionModeProtection(nxtLinkedPath.Regularity, nxtLinkedPath.Regular, AutoSection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indicator that only outputs a path's mode and per-section protect values; input is
        /// disabled in every mode and snapshot and is ignored here too.
        /// </summary>
        private class PathSnapshotProtectSectionDisplayAssignerFunction : AssignerFunction
        {
            public PathSnapshotProtectSectionDisplayAssignerFunction(string name, AssignerRegularity regularity, Int32 regular, Int32 index) : base(name, regularity, regular, index,
                DisplayAs.ThreeBarGraphVyOffVgOffVrOff, null, InputValidity.InputDisabledForAllModeAndSnapshot, OutputValidity.InputAndOutputAlwaysActive, DisplayUnits.UnitLabel,
                LedColourType.Default, DisplayPurpose.Generic) { }

            /// <summary>
            /// Deliberately empty because the indicator accepts no input.
            /// </summary>
            protected override void Input(ValueEventArgs e) {}
        }

        /// <summary>
        /// Master switch whose boolean value is handled by a showfile storage component and not
        /// grouped; its value reaches the filter only through UpdateHardware.
        /// </summary>
        private class PathSnapshotProtectShowfileStoreFunction : BoolGenericFunction
        {
            private readonly ProtectFilter m_protectFilter;
            public PathSnapshotProtectShowfileStoreFunction(string name, AssignerRegularity regularity, Int32 regular, Int32 index, ProtectFilter protectFilter) : base(BoolValueEventArgs.False, false)
            {
                m_protectFilter = protectFilter;
                SetFunctions(
                    new SwitchGenericAssignerFunction(name, regularity, regular, index, new []{"STPR", "StoPro", "Store Safe States In Showfile"}, this),
                    new ShowfileStorageGenericStorage(this), 
                    new NoGenericGrouping(this));
                // Gives the switch the same Pallette9 base colour used by the other protect
                // switches.
                GenericAssignerFunction.SetBaseColour(LedColourType.Pallette9);
            }
            
            /// <summary>
            /// Copies the switch's current boolean into the filter each time the value is pushed to
            /// hardware.
            /// </summary>
            protected override void UpdateHardware()
            {
                m_protectFilter.SetShowfileStoreState(CurrentBoolValue.BoolValue);
            }
        }
        
        /// <summary>
        /// Per regularity index and regular, true when at least one section of that path is
        /// protected. Kept in step with m_sectionFilterModes under m_sectionFilterModeLock and read
        /// on every Recall.
        /// </summary>
        private bool[][] m_anySectionFiltersActive;
        /// <summary>
        /// Indexed by regularity index, regular and protectable section index; true means the
        /// section is protected. Only regulars from RegularLoopStart to RegularLoopEnd get an inner
        /// array.
        /// </summary>
        private bool[][][] m_sectionFilterModes;
        /// <summary>
        /// Indexed by regularity index and regular; true means full protection, which blocks recall
        /// for every section of that path whatever the section flags say.
        /// </summary>
        private bool[][] m_protectEnabled;
        /// <summary>
        /// Separate locks let full state and section state be read and written independently.
        /// </summary>
        private readonly object m_sectionFilterModeLock = new object();
        private readonly object m_protectEnabledLock = new object();

        /// <summary>
        /// Outer slot per regularity index stays null unless the regularity is master or
        /// non-formatted, which is why the display update methods test the slot before using it.
        /// </summary>
        private PathSnapshotGlobalProtectEnableAssignerFunction[][] m_pathSnapshotProtectEnableFunctions;
        private PathSnapshotProtectSectionDisplayAssignerFunction[][] m_pathSnapshotProtectSectionDisplayFunctions;
        /// <summary>
        /// Third level is indexed by protectable section index, matching m_sectionFilterModes.
        /// </summary>
        private PathSnapshotSectionProtectEnableAssignerFunction[][][] m_pathSnapshotProtectSectionEnableFunctions;
        
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("ProtectFilter", SourceLevels.Warning);

        /// <summary>
        /// The single instance; the constructor asserts it is still null before setting it.
        /// </summary>
        private static ProtectFilter s_theProtectFilter = null;
        private static Action<ProtectFilter> s_callbackOnProtectFilterCreation;
        /// <summary>
        /// Regularities that get protect switches in addition to those for which IsMasterRegularity
        /// is true.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> s_nonFormattedPathRegularities = new HashSet<AssignerRegularity>()
        {
            AssignerRegularity.MasterLimitPath, AssignerRegularity.MasterCmix, AssignerRegularity.RemoteLink
        };

        /// <summary>
        /// Used only to find the path whose links are followed after a switch changes state.
        /// </summary>
        private static IStoresPaths s_pathStoreProvider;

        /// <summary>
        /// The order matters: storage must exist before the section switches are created, because
        /// disabling a section that is not inquired reads and writes the section arrays. On fresh
        /// storage that disable finds the section already off, so nothing changes and no links are
        /// followed.
        /// </summary>
        public ProtectFilter()
        {
            AllocateStorageAndInitialise();
            AddEnableAssignerFunctions();
            CreateAutoSectionAndFunctions();
            CreatePathProtectShowfileStoreFunction();

            // Lets sections that later become inquired get their switches re-enabled.
            FilterBasics.MarkInquiredChanged += MarkInquiredChangedHandler;

            PriroraAssert.Assert(s_theProtectFilter == null);
            s_theProtectFilter = this;
            // The instance is set before the queued callbacks run, so a callback that calls
            // CallBackOnFilterCreation again runs at once.
            s_callbackOnProtectFilterCreation?.Invoke(s_theProtectFilter);
            s_callbackOnProtectFilterCreation = null;
        }

        public static void RegisterPathStoreProvider(IStoresPaths pathStoreProvider)
        { 
            s_pathStoreProvider = pathStoreProvider; 
        }
        
        private void MarkInquiredChangedHandler(object sender, IsInquiredEventArgs args)
        {
            EnableRecallProtection(args.Regularity, args.AutoSection);
        }

        /// <summary>
        /// Re-enables one section's switch for every regular of the regularity, and only where it
        /// was disabled. Unprotectable sections, regularities with no functions, null entries and
        /// section indexes of -1 or past the array end are skipped.
        /// </summary>
        private void EnableRecallProtection(AssignerRegularity regularity, AutoSection autoSection)
        {
            if (!autoSection.AutomationRecallProtectable()) return;

            var regularObjects = m_pathSnapshotProtectSectionEnableFunctions[FilterBasics.RegularityToIndex(regularity)];
            if (regularObjects == null)
                return;

            foreach (var regularObject in regularObjects)
            {
                if (regularObject == null)
                    continue;
                
                // The index depends only on the section, so it is the same for every regular in
                // this loop.
                int index = FilterBasics.AutoSectionProtectableToIndex(autoSection);
                if (index == -1 || regularObject.Length <= index)
                    continue;

                var section = regularObject[index];
                // The null-conditional comparison to true skips missing switches and ones already
                // enabled.
                if (section?.IsRecallProtectionDisabled == true) 
                    section.EnableRecallProtection(); 
            }
        }

        /// <summary>
        /// Reset replaces all protect storage with cleared arrays, raises the full-mode change
        /// event for every path, and then redraws every LED and indicator from the new state.
        /// </summary>
        protected override void DoReset()
        {
            base.DoReset();
            AllocateStorageAndInitialise(true);
            UpdateAllEnabledFunctionLedStates();
        }

        protected void RaiseFilterEntryEnabledInFullModeChanged(AssignerRegularity regularity, Int32 regular)
        {
            FilterEntryEnabledInFullModeChanged?.Invoke(this, new RegularityRegularValueEventArgs(regularity, regular));
        }
        
        /// <summary>
        /// Builds new arrays sized by RegularArrayLength for each filterable regularity and swaps
        /// them in under the matching lock; nothing is copied over, so this also clears all
        /// protection. The event is raised only on request, as on reset, and after both locks are
        /// released.
        /// </summary>
        private void AllocateStorageAndInitialise(bool raiseFilterEntryChangedEvent = false)
        {
            lock (m_sectionFilterModeLock)
            {
                m_anySectionFiltersActive = new bool[FilterBasics.NumFilterableRegularities][];
                m_sectionFilterModes = new bool[FilterBasics.NumFilterableRegularities][][];
                for ( var index = 0; index < FilterBasics.NumFilterableRegularities; index++ )
                {
                    {
                        AssignerRegularity regularity = FilterBasics.IndexToRegularity(index);
                        // Create storage for the any-active-filter flag stores
                        int regularitiesLength = regularity.RegularArrayLength();
                        m_anySectionFiltersActive[index] = new bool[regularitiesLength];

                        // Create storage for the per-regular filter arrays
                        m_sectionFilterModes[index] = new bool[regularitiesLength][];
                        // Regulars below RegularLoopStart keep a null inner array, so section
                        // lookups must stay within the loop range.
                        for ( var regular = regularity.RegularLoopStart(); regular <= regularity.RegularLoopEnd(); regular++ )
                        {
                            m_sectionFilterModes[index][regular] = new bool[FilterBasics.NumProtectableAutosections];
                            for ( var i = 0; i < FilterBasics.NumProtectableAutosections; i++ )
                           {
                                m_sectionFilterModes[index][regular][i] = false;
                            }
                        }
                    }
                }
            }

            lock (m_protectEnabledLock)
            {
                m_protectEnabled = new bool[FilterBasics.NumFilterableRegularities][];
                for (var index = 0; index < FilterBasics.NumFilterableRegularities; index++)
                {
                    AssignerRegularity regularity = FilterBasics.IndexToRegularity(index);
                    // Create storage for the per-regular filter arrays
                    m_protectEnabled[index] = new bool[regularity.RegularArrayLength()];
                }
            }

            // Walks AllRegulars of each regularity, so one event is raised per path whether or not
            // its state was set before.
            if (raiseFilterEntryChangedEvent)
            {
                for (var index = 0; index < FilterBasics.NumFilterableRegularities; index++)
                {
                    var regularity = FilterBasics.IndexToRegularity(index);
                    foreach (var regular in regularity.AllRegulars())
                    {
                        RaiseFilterEntryEnabledInFullModeChanged(regularity, regular);
                    }
                }
            }
        }
        /// <summary>
        /// For master and non-formatted path regularities only, creates per regular a full switch,
        /// a press-and-hold wrapper, an indicator and one switch per protectable section. A section
        /// not inquired of for its regularity starts with its switch disabled until
        /// MarkInquiredChanged re-enables it.
        /// </summary>
        private void AddEnableAssignerFunctions()
        {
            m_pathSnapshotProtectEnableFunctions = new PathSnapshotGlobalProtectEnableAssignerFunction[FilterBasics.NumFilterableRegularities][];
            m_pathSnapshotProtectSectionEnableFunctions = new PathSnapshotSectionProtectEnableAssignerFunction[FilterBasics.NumFilterableRegularities][][];
            m_pathSnapshotProtectSectionDisplayFunctions = new PathSnapshotProtectSectionDisplayAssignerFunction[FilterBasics.NumFilterableRegularities][];
            for (var index = 0; index < FilterBasics.NumFilterableRegularities; index++)
            {
                AssignerRegularity regularity = FilterBasics.IndexToRegularity(index);
                if ( IsMasterOrNonFormattedPathRegularity(regularity) )
                {
                    m_pathSnapshotProtectEnableFunctions[index] = new PathSnapshotGlobalProtectEnableAssignerFunction[regularity.RegularArrayLength()];
                    m_pathSnapshotProtectSectionEnableFunctions[index] = new PathSnapshotSectionProtectEnableAssignerFunction[regularity.RegularArrayLength()][];
                    m_pathSnapshotProtectSectionDisplayFunctions[index] = new PathSnapshotProtectSectionDisplayAssignerFunction[regularity.RegularArrayLength()];
                    
                    foreach (var regular in regularity.AllRegulars())
                    {
                        // Create Press and Hold Filter Push Function
                        m_pathSnapshotProtectEnableFunctions[index][regular] 
                            = new PathSnapshotGlobalProtectEnableAssignerFunction(regularity, regular, this);
                        // The wrapper is tied to the full switch through its Id; the wrapper
                        // object is not kept by this class.
                        new PressHoldSwitch(m_pathSnapshotProtectEnableFunctions[index][regular].Id, "PressHold.PathSnapshotProtect", false);

                        // Create Section Display Function
                        m_pathSnapshotProtectSectionDisplayFunctions[index][regular] 
                            = new PathSnapshotProtectSectionDisplayAssignerFunction("PathSnapshotProtectDisplayIndicator", regularity, regular, 0);

                        // Create Section Filter Toggles
                        m_pathSnapshotProtectSectionEnableFunctions[index][regular] = new PathSnapshotSectionProtectEnableAssignerFunction[FilterBasics.NumProtectableAutosections];
                        for (var autoSectionIndex = 0; autoSectionIndex < FilterBasics.NumProtectableAutosections; autoSectionIndex++)
                        {
                            AutoSection autoSection = FilterBasics.IndexToProtectableAutosection(autoSectionIndex);
                            var sectionFilterEnable = new PathSnapshotSectionProtectEnableAssignerFunction(regularity, regular, autoSection, this);
                            m_pathSnapshotProtectSectionEnableFunctions[index][regular][autoSectionIndex] = sectionFilterEnable;
                            // Disabling runs after the switch is stored, because the update it
                            // triggers looks the switch up in the array.
                            if (!InquiredOf(regularity, autoSection))
                            {
                                sectionFilterEnable.DisableRecallProtection();
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Adds combined switches that each drive two section switches together. The pairs depend
        /// on the product family option: EQFilters always, three more pairs for the live family,
        /// one for the broadcast family, and otherwise a single whole-strip placeholder.
        /// </summary>
        private void CreateAutoSectionAndFunctions()
        {
            for (int regularityIndex = 0 ; regularityIndex < FilterBasics.NumFilterableRegularities ; regularityIndex++)
            {
                var regularity = FilterBasics.IndexToRegularity(regularityIndex);
                if ( IsMasterOrNonFormattedPathRegularity(regularity) )
                {
                    foreach (var input in new []
                             {
                                 new { Name = "EQFilters", Legends = new [] { "EQFt", "EQFilters" }, Section1 = AutoSection.EqFilter, Section2 = AutoSection.EqQ }, 
                             }.Concat(Options.Options.IsLiveFamily
                                 ? new []
                                 {
                                     new { Name = "FaderPathMute", Legends = new [] { "FdMt", "FaderPMute" }, Section1 = AutoSection.FaderAutoSense, Section2 = AutoSection.MuteSwitch }, 
                                     new { Name = "AllPassDelay", Legends = new [] { "PsDL", "AllPassDelay" }, Section1 = AutoSection.AllPassFilter, Section2 = AutoSection.InputDelay }, 
                                     new { Name = "Dynamics", Legends = new [] { "CmGt", "CompGate" }, Section1 = AutoSection.CompThresh, Section2 = AutoSection.GateThresh }, 
                                 }
                                 : Options.Options.IsBroadcastFamily
                                     ? new []
                                     {
                                         new { Name = "FaderPathMute", Legends = new [] { "Fader", "FaderPMute" }, Section1 = AutoSection.FaderAutoSense, Section2 = AutoSection.MuteSwitch }, 
                                     }
                                     : new []
                                     {
                                         new { Name = "", Legends = new [] { "" }, Section1 = AutoSection.AUTO_SECTION_WHOLE_STRIP, Section2 = AutoSection.AUTO_SECTION_WHOLE_STRIP }, 
                                     })
                            )
                    {
                        // A pair is created only when both of its sections are protectable;
                        // otherwise no combined switch exists for it on any regular.
                        if ( input.Section1.AutomationRecallProtectable() && input.Section2.AutomationRecallProtectable())
                        {
                            foreach (int regular in regularity.AllRegulars())
                            {
                                // The FunctionIds are built from the same PathSnapshotProtect plus
                                // section names used by the section switches, so renaming either
                                // side breaks the pairing.
                                new AndSwitchFunction("PathSnapshotProtect" + input.Name, regularity, regular, 0,
                                    input.Legends,
                                    new[] 
                                    {
                                        new FunctionId("PathSnapshotProtect" + input.Section1, regularity, regular, 0),
                                        new FunctionId("PathSnapshotProtect" + input.Section2, regularity, regular, 0)
                                    },
                                    false, false, LedColourType.Pallette9);
                            }                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One store switch for the whole console, on MasterFunctions regular 0.
        /// </summary>
        private void CreatePathProtectShowfileStoreFunction()
        {
            new PathSnapshotProtectShowfileStoreFunction("PathSnapshotProtectShowfileStore", AssignerRegularity.MasterFunctions, 0, 0, this);
        }

        /// <summary>
        /// Reads the cached any-section flag instead of scanning every section on each call.
        /// </summary>
        private bool PartialProtectEnabled(AssignerRegularity regularity, Int32 regular)
        {
            lock (m_sectionFilterModeLock)
            {
                return m_anySectionFiltersActive[FilterBasics.RegularityToIndex(regularity)][regular];
            }
        }

        /// <summary>
        /// Toggles full protection only; section flags are untouched, so the traced Enabled value
        /// can stay true after full protection is turned off.
        /// </summary>
        private void ToggleEnabledState(AssignerRegularity regularity, Int32 regular)
        {
            var modeEnabled = !FullProtectEnabled(regularity, regular);
            SetEnabledState(regularity, regular, modeEnabled);
            s_trace.TraceEvent(TraceEventType.Information, 0, "ToggleEnabledState for regularity {0} Regular {1} Now {2}", regularity, regular, Enabled(regularity, regular));
        }

        /// <summary>
        /// True when the path is blocked in whole or in part.
        /// </summary>
        internal bool Enabled(AssignerRegularity regularity, Int32 regular)
        {
            return FullProtectEnabled(regularity, regular) || PartialProtectEnabled(regularity, regular);
        }

        public bool FullProtectEnabled(AssignerRegularity regularity, Int32 regular)
        {
            lock (m_protectEnabledLock)
            {
                return m_protectEnabled[FilterBasics.RegularityToIndex(regularity)][regular];
            }
        }

        /// <summary>
        /// Expects a protectable section, since its array index comes from
        /// AutoSectionProtectableToIndex.
        /// </summary>
        internal bool SectionEnabled(AssignerRegularity regularity, Int32 regular, AutoSection section)
        {
            lock (m_sectionFilterModeLock)
            {
                return m_sectionFilterModes[FilterBasics.RegularityToIndex(regularity)][regular][FilterBasics.AutoSectionProtectableToIndex(section)];
            }
        }

        /// <summary>
        /// Sets full protection and returns whether it changed. A change raises
        /// FilterEntryEnabledInFullModeChanged and redraws the full LED after the lock is released.
        /// A null value changes nothing but still raises FilterChanged unless moreUpdatesToFollow
        /// is set, which lets callers batch updates and notify once.
        /// </summary>
        public bool SetEnabledState(AssignerRegularity regularity, Int32 regular, bool? protectEnabled, bool moreUpdatesToFollow = false)
        {
            var changed = false;
            if (protectEnabled.HasValue)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, $"SetEnabledState for {regularity} - {regular}");

                lock (m_protectEnabledLock)
                {
                    if (m_protectEnabled[FilterBasics.RegularityToIndex(regularity)][regular] != protectEnabled.Value)
                    {
                        m_protectEnabled[FilterBasics.RegularityToIndex(regularity)][regular] = protectEnabled.Value;
                        changed = true;
                    }
                }

                if ( changed )
                {
                    RaiseFilterEntryEnabledInFullModeChanged(regularity, regular);
                    UpdateEnabledFunctionLedState(regularity, regular);
                }
            }

            if (!moreUpdatesToFollow)
            {
                RaiseFilterChanged();
            }
            
            return changed;
        }

        /// <summary>
        /// Individual means sections are protected while full protection is off; full protection,
        /// or no protection at all, reports Disabled. For example full off with one section set
        /// gives Individual, and full on with that same section set gives Disabled.
        /// </summary>
        private ProtectFilterMode Mode(AssignerRegularity regularity, Int32 regular)
        {
            if (PartialProtectEnabled(regularity, regular) && !FullProtectEnabled(regularity, regular))
                return ProtectFilterMode.Individual;

            return ProtectFilterMode.Disabled;
        }

        /// <summary>
        /// The new protection value is the base filter's current recall state: a section whose
        /// recall is allowed becomes protected, and one whose recall is blocked becomes
        /// unprotected, because SetPartialModeProtection keeps recall as the inverse of protection.
        /// </summary>
        private void ToggleSectionModeProtection(AssignerRegularity regularity, Int32 regular, AutoSection section)
        {
            var modeEnabled = GetRecall(regular, regularity, section, false);
            SetPartialModeProtection(regularity, regular, section, modeEnabled);
        }

        /// <summary>
        /// Sets one section's protection and returns whether it changed. A change updates the
        /// any-section cache, writes the inverse into the inherited per-scene recall state, and
        /// redraws the section LED and indicator; FilterChanged follows the same batching rule as
        /// SetEnabledState.
        /// </summary>
        private bool SetPartialModeProtection(AssignerRegularity regularity, Int32 regular, AutoSection section, bool? protectEnabled, bool moreUpdatesToFollow = false)
        {
            var changed = false;
            if (protectEnabled.HasValue)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "SetPartialModeProtection for {0} - {1} - {2} with value = {3}", regularity, regular, section, protectEnabled.Value);

                lock (m_sectionFilterModeLock)
                {
                    int regularSectionRegIndex = FilterBasics.RegularityToIndex(regularity);
                    int regularSectionIndex = FilterBasics.AutoSectionProtectableToIndex(section);
                    if (m_sectionFilterModes[regularSectionRegIndex][regular][regularSectionIndex] != protectEnabled.Value)
                    { 
                        m_sectionFilterModes[regularSectionRegIndex][regular][regularSectionIndex] = protectEnabled.Value;
                        // The section array already holds the new value when this runs; for
                        // example sections false, true, false with index 1 turned off become all
                        // false and the cache becomes false.
                        m_anySectionFiltersActive[regularSectionRegIndex][regular] = protectEnabled.Value || m_sectionFilterModes[regularSectionRegIndex][regular].Any(curMode => curMode);
                        changed = true;
                    }
                }

                if (changed)
                {
                    // Recall is written as not protected, so Recall can defer to the inherited
                    // state as the per-section gate when a path has partial protection.
                    SetRegularRegularitySectionRecall( regular, regularity, section, !protectEnabled.Value );
                    UpdateEnabledSectionFunctionDisplayState(regularity, regular, section);
                }
            }

            if (!moreUpdatesToFollow)
            {
                RaiseFilterChanged();
            }

            return changed;
        }

        /// <summary>
        /// Clears every section and then full protection of one path with notifications held back,
        /// so only the final call raises FilterChanged. Returns true if any flag changed.
        /// </summary>
        public bool ResetFilterForPath(RegularAndRegularity pathRegularityRegular)
        {
            var changed = false; 
            var regularity = pathRegularityRegular.Regularity;
            var regular = pathRegularityRegular.Regular;

            for (int i = 0; i < FilterBasics.NumProtectableAutosections; i++)
            {
                AutoSection regularSection = FilterBasics.IndexToProtectableAutosection(i);
                changed |= SetPartialModeProtection(regularity, regular, regularSection, false, true);
            }
            // Full protection is cleared after the sections, so the full-mode event fires with the
            // sections already cleared.
            changed |= SetEnabledState(regularity, regular, false, true);

            // A null value changes no state and exists only to raise the single FilterChanged
            // notification.
            SetEnabledState(regularity, regular, null);
            return changed;
        }

        /// <summary>
        /// LED on means full protection; regularities without switches are skipped.
        /// </summary>
        private void UpdateEnabledFunctionLedState( AssignerRegularity regularity, Int32 regular)
        {
            if (m_pathSnapshotProtectEnableFunctions[FilterBasics.RegularityToIndex(regularity)] == null)
                return;

            LedStatus state = FullProtectEnabled(regularity, regular) ? LedStatus.SolidOn : LedStatus.SolidOff;
            const LedColourType ledColorType = LedColourType.Default;
            LedValueEventArgs ledValueEventArgs = LedValueEventArgs.Create(state, ledColorType, ledColorType);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "UpdateEnabledFunctionLedState: Regularity {0} Regular {1} LedValue {2}", regularity, regular, ledValueEventArgs);
            m_pathSnapshotProtectEnableFunctions[FilterBasics.RegularityToIndex(regularity)][regular].SendToDisplays(ledValueEventArgs);
        }
        
        private void UpdateEnabledSectionFunctionDisplayState(AssignerRegularity regularity, Int32 regular, AutoSection autoSection)
        {
            if (m_pathSnapshotProtectSectionEnableFunctions[FilterBasics.RegularityToIndex(regularity)] == null)
                return;

            // First the Section LED - need to do this before the recall protect value event args
            UpdateEnabledSectionFunctionLedState(regularity, regular, autoSection);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateEnabledSectionFunctionDisplayState: Regularity {regularity} Regular {regular}");
            m_pathSnapshotProtectSectionDisplayFunctions[FilterBasics.RegularityToIndex(regularity)][regular].SendToDisplays(GetRecallProtectValueEventArgs(regularity, regular));
        }

        private void UpdateEnabledSectionFunctionLedState( AssignerRegularity regularity, Int32 regular, AutoSection autoSection)
        {
            LedValueEventArgs sectionLedValueEventArgs = LedValueEventArgs.Create(SectionEnabled(regularity, regular, autoSection) ? LedStatus.SolidOn : LedStatus.SolidOff, LedColourType.Default, LedColourType.Default);
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateEnabledSectionFunctionLedState: Regularity {regularity} Regular {regular} Section {autoSection} LedValue {sectionLedValueEventArgs}");
            m_pathSnapshotProtectSectionEnableFunctions[FilterBasics.RegularityToIndex(regularity)][regular][FilterBasics.AutoSectionProtectableToIndex(autoSection)].SendToDisplays(sectionLedValueEventArgs);
        }
        /// <summary>
        /// Builds the indicator payload from the current scene filter args: for each protectable
        /// section with an entry for this regular, the value is the inverse of its recall flag, so
        /// true means protected. Sections with no entry are left out.
        /// </summary>
        private RecallProtectFilterValueEventArgs GetRecallProtectValueEventArgs(AssignerRegularity regularity, Int32 regular)
        {
            var sceneFilterValueEventArgs = GetSceneFilterValueEventArgs();

            var recallProtectFilterValues = new Dictionary<AutoSection, bool>();
            if (sceneFilterValueEventArgs.Recall.TryGetValue(regularity, out Dictionary<AutoSection, Dictionary<int, bool>> autoSectionDictionary))
            {
                foreach (var autoSection in autoSectionDictionary.Keys)
                {
                    if (autoSection.AutomationRecallProtectable() && autoSectionDictionary[autoSection].TryGetValue(regular, out bool recallEnabled))
                    {
                        // Subtle inversion to handle protect vs recall enabling
                        recallProtectFilterValues.Add(autoSection, !recallEnabled);
                    }
                }
            }
            
            return new RecallProtectFilterValueEventArgs(regularity, regular, Mode(regularity, regular), recallProtectFilterValues);
        }

        /// <summary>
        /// Redraws every full LED, then every section LED and indicator.
        /// </summary>
        private void UpdateAllEnabledFunctionLedStates()
        {
            // Global Protect Filters
            foreach ( var regularObjects in m_pathSnapshotProtectEnableFunctions )
            {
                if (regularObjects == null) continue;
                foreach ( var regularObject in regularObjects )
                {
                    if (regularObject == null) continue;
                    UpdateEnabledFunctionLedState(regularObject.Regularity, regularObject.Regular);
                }
            }

            // Protect Filters for each Section - Done directly rather than traversing the control interface to save time in processing large setups.
            var shortcutSceneFilterValues = GetSceneFilterValueEventArgs();
            // The scene filter args fetched once above are shared by every path in this loop.
            foreach (var regularObjects in m_pathSnapshotProtectSectionEnableFunctions)
            {
                if (regularObjects == null) continue;
                foreach (var regularObject in regularObjects)
                {
                    // Each regular's section array supplies its regularity and regular through its
                    // first element; null arrays and null first elements are skipped.
                    if (regularObject == null || regularObject.First() == null) continue;
                    UpdateEnabledSectionFunctionDisplayStateFromSceneArgs(regularObject.First().Regularity, regularObject.First().Regular, shortcutSceneFilterValues);
                }
            }
        }

        /// <summary>
        /// Builds the same payload as GetRecallProtectValueEventArgs from supplied args. Section
        /// LEDs are redrawn only for protectable sections present in the args for this regularity.
        /// </summary>
        private void UpdateEnabledSectionFunctionDisplayStateFromSceneArgs(AssignerRegularity regularity, Int32 regular, SceneFilterValueEventArgs sceneFilterValueEventArgs)
        {
            if (m_pathSnapshotProtectSectionEnableFunctions[FilterBasics.RegularityToIndex(regularity)] == null)
                return;
            
            s_trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateEnabledSectionFunctionDisplayState: Regularity {regularity} Regular {regular}");
            var recallProtectFilterValues = new Dictionary<AutoSection, bool>();
            if (sceneFilterValueEventArgs.Recall.TryGetValue(regularity, out Dictionary<AutoSection, Dictionary<int, bool>> autoSectionDictionary))
            {
                foreach (var autoSection in autoSectionDictionary.Keys)
                {
                    if (autoSection.AutomationRecallProtectable())
                    {
                        if (autoSectionDictionary[autoSection].TryGetValue(regular, out bool recallEnabled))
                        {
                            // Subtle inversion to handle protect vs recall enabling
                            recallProtectFilterValues.Add(autoSection, !recallEnabled);
                        }
                        // Runs even when this regular has no entry for the section, so its LED
                        // still shows the section array value.
                        UpdateEnabledSectionFunctionLedState(regularity, regular, autoSection);
                    }
                }
            }
            m_pathSnapshotProtectSectionDisplayFunctions[FilterBasics.RegularityToIndex(regularity)][regular].SendToDisplays(new RecallProtectFilterValueEventArgs(regularity, regular, Mode(regularity, regular), recallProtectFilterValues));
        }

        /// <summary>
        /// Storing is never limited by protection; only recall is.
        /// </summary>
        public bool Store(Int32 regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            return true;
        }

        bool ISnapshotFilter.Store(Int32 regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            return Store(regular, regularity, autoSection);
        }
        
        /// <summary>
        /// Slave regularities are first converted to their master, so a slave path follows its
        /// master's protection. Full protection blocks, no section protection allows, and otherwise
        /// the inherited per-scene recall state decides for this section. A failed conversion is
        /// traced and blocks recall.
        /// </summary>
        public bool Recall(Int32 regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            if ( FilterBasics.ConvertIfSlaveRegularity(ref regularity, ref regular) )
            {
                if (FullProtectEnabled(regularity, regular))
                    return false;
                
                // For example, with full off and only EqFilter protected, EqFilter's result comes
                // from base.Recall, which SetPartialModeProtection set to false for it.
                return !PartialProtectEnabled(regularity, regular) || base.Recall(regular, regularity, autoSection);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Recall: Failed to convert regularity {0} to master regularity.", regularity);
                return false;
            }
        }

        bool ISnapshotFilter.Recall(Int32 regular, AssignerRegularity regularity, AutoSection autoSection)
        {
            return Recall(regular, regularity, autoSection);
        }
        
        /// <summary>
        /// Snapshots full protection for regulars RegularLoopStart to RegularLoopEnd of every
        /// automation-filterable regularity and pairs it with the inherited scene filter args,
        /// which carry section protection as recall state.
        /// </summary>
        public ProtectFilterValueEventArgs GetProtectFilterArgs()
        {
            var protectEnabledStates = new Dictionary<AssignerRegularity, Dictionary<int, bool>>();
            foreach (var regularity in AssignerRegularityHelper.AllAutomationFilterableAssignerRegularities)
            {
                var filterRegularValue = new Dictionary<int, bool>();
                for(var regular = regularity.RegularLoopStart(); regular <= regularity.RegularLoopEnd(); regular++)
                {
                    filterRegularValue.Add(regular, FullProtectEnabled(regularity, regular));
                }
                // Regularities whose loop range is empty are left out of the snapshot.
                if (filterRegularValue.Count > 0)
                {
                    protectEnabledStates.Add(regularity, filterRegularValue);
                }
            }

            return new ProtectFilterValueEventArgs(GetSceneFilterValueEventArgs(), protectEnabledStates);
        }

        /// <summary>
        /// Conforming is not supported; the call is traced as a warning and reports no change.
        /// </summary>
        public override bool SetFilterToConform(RegularAndRegularity pathRegularityRegular, string cueId, bool addPath)
        {
            s_trace.TraceEvent(TraceEventType.Warning, "ProtectFilter cannot SetFilterToConform");
            return false;
        }
        
        /// <summary>
        /// Restores state in an order that matters: full flags, then the inherited scene filter,
        /// then section arrays rebuilt from that filter's recall state, and finally every LED and
        /// indicator. The rebuild reads recall through GetRecall, so it must follow the scene
        /// filter load.
        /// </summary>
        public void ConfigureFromProtectFilterArgs(ProtectFilterValueEventArgs mementoProtectFilerArgs)
        {
            var timeA = Environment.TickCount;
            if (mementoProtectFilerArgs.ProtectEnabledStates != null)
            {
                foreach (var curProtectEnableRegularity in mementoProtectFilerArgs.ProtectEnabledStates)
                {
                    if (curProtectEnableRegularity.Key.AutomationFilterable())
                    {
                        foreach (var curFilter in curProtectEnableRegularity.Value)
                        {
                            // Regulars outside the loop range and regularities that are not
                            // automation filterable are ignored.
                            if (curFilter.Key >= curProtectEnableRegularity.Key.RegularLoopStart() && curFilter.Key <= curProtectEnableRegularity.Key.RegularLoopEnd())
                            {
                                // Applied with FilterChanged held back; a changed entry still
                                // raises its full-mode event and redraws its LED.
                                SetEnabledState(curProtectEnableRegularity.Key, curFilter.Key, curFilter.Value, moreUpdatesToFollow: true);
                            }
                        }
                    }
                }
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ConfigureFromProtectFilterArgs: ProtectEnabledStates was NULL!");
            }
            var timeB = Environment.TickCount;
            var timeC = Environment.TickCount;
            if (mementoProtectFilerArgs.SceneFilterValueEventArgs != null)
            {
                ConfigureFromSceneFilterValueEventArgs(mementoProtectFilerArgs.SceneFilterValueEventArgs);
            }
            else
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, $"ConfigureFromProtectFilterArgs: SceneFilterValueEventArgs was NULL!");
            }
            var timeD = Environment.TickCount;
            var timeE = Environment.TickCount;

            // The whole rebuild holds the section lock, so readers never see sections and the
            // cache out of step.
            lock (m_sectionFilterModeLock)
            {
                for (int index = 0; index < FilterBasics.NumFilterableRegularities; index++)
                {
                    AssignerRegularity regularity = FilterBasics.IndexToRegularity(index);
                    for (int curRegular = regularity.RegularLoopStart(); curRegular <= regularity.RegularLoopEnd(); curRegular++)
                    {
                        var anyActive = false;
                        for (var sectionIndex = 0; sectionIndex < FilterBasics.NumProtectableAutosections; sectionIndex++)
                        {
                            // A section counts as protected exactly when the restored filter
                            // blocks its recall; for example recall false gives protection true
                            // and sets anyActive.
                            bool protectFilterState = !GetRecall(curRegular, FilterBasics.IndexToRegularity(index), FilterBasics.IndexToProtectableAutosection(sectionIndex), false);
                            m_sectionFilterModes[index][curRegular][sectionIndex] = protectFilterState;
                            anyActive |= protectFilterState;
                        }

                        // Rebuilt from scratch, so the cache matches the rebuilt sections for
                        // every regular in range.
                        m_anySectionFiltersActive[index][curRegular] = anyActive;
                    }
                }
            }
            var timeF = Environment.TickCount;
            var timeG = Environment.TickCount;

            // Redraws from the rebuilt arrays in one pass.
            UpdateAllEnabledFunctionLedStates();
            var timeH = Environment.TickCount;
            var timeI = Environment.TickCount;

            // Each value is a TickCount difference in milliseconds, printed only when the trace
            // switch allows Information.
            if ( s_trace.Switch.ShouldTrace(TraceEventType.Information) )
            {
                Console.WriteLine($"Configuring Protect Filter took {timeI - timeA}");
                Console.WriteLine($"  Loading Enable state took {timeB - timeA}");
                Console.WriteLine($"  Loading base filter took {timeD - timeC}");
                Console.WriteLine($"  Loading section states took {timeF - timeE}");
                Console.WriteLine($"  Updating LED functions took {timeH - timeG}");
            }
        }

        /// <summary>
        /// Selects the regularities that get protect switches and combined switches.
        /// </summary>
        private static bool IsMasterOrNonFormattedPathRegularity(AssignerRegularity regularity)
        {
            return regularity.IsMasterRegularity() || s_nonFormattedPathRegularities.Contains(regularity);
        }

        /// <summary>
        /// Called by the showfile store switch whenever its value reaches hardware.
        /// </summary>
        public void SetShowfileStoreState(bool saveToShowfile)
        {
            ShowfileStoreProtectFilter = saveToShowfile;
        }

        /// <summary>
        /// Console dump of one path's full flag, cache and section flags alongside the base recall
        /// state; AUTO_SECTION_WHOLE_STRIP prints every protectable section.
        /// </summary>
        public void ShowProtectFilter(AssignerRegularity regularity, Int32 regular, AutoSection section)
        {
            Console.WriteLine("Displaying Protect Filter\n");
            lock (m_protectEnabledLock)
            {
                Console.WriteLine($"Global Mode for {regularity} {regular} is {m_protectEnabled[FilterBasics.RegularityToIndex(regularity)][regular]}");
                Console.WriteLine($"Section Protect Enables active for {regularity} {regular} is {m_anySectionFiltersActive[FilterBasics.RegularityToIndex(regularity)][regular]}");
            }
            lock (m_sectionFilterModeLock)
            {
                // Whole strip is not a single protectable index here, so it prints each section in
                // turn.
                if (section == AutoSection.AUTO_SECTION_WHOLE_STRIP)
                {
                    for (int i = 0; i < m_sectionFilterModes[FilterBasics.RegularityToIndex(regularity)][regular].Length; i++)
                    {
                        AutoSection autoSection = FilterBasics.IndexToProtectableAutosection(i);
                        Console.WriteLine($"Section Filter Mode for {regularity} {regular} {autoSection} is {m_sectionFilterModes[FilterBasics.RegularityToIndex(regularity)][regular][i]}");
                        Console.WriteLine($"Base PerScene Filter Recall State is {GetRecall(regular, regularity, autoSection, false)}\n");
                    }
                }
                else
                {
                    Console.WriteLine($"Section Filter Mode for {regularity} {regular} {section} is {m_sectionFilterModes[FilterBasics.RegularityToIndex(regularity)][regular][FilterBasics.AutoSectionProtectableToIndex(section)]}");
                    Console.WriteLine($"Base PerScene Filter Recall State is {GetRecall(regular, regularity, section, false)}");
                }
            }
        }
    }
}
