/*
 * Drives six studio-monitor DSP processors, one per leg, from a set of assigner functions that the
 * constructor creates and registers. Each processor takes the monitor source on inputs 0 and 1,
 * solo routes on inputs 2 and 3 and a shared route on input 4, plus output gain, solo, talkback
 * and split-stereo settings. Each handler method logs the new value and recomputes only the DSP
 * values that depend on it. UpdateAll recomputes everything; it runs at construction and again
 * after every format change. Most writes to the processors happen under a lock on cancelList, and
 * solo-bus activity comes from event subscriptions made once the centre section is fully created.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Format = PRIRORA.AudioServer.Common.AudioUtils.Format;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
    internal class GroupResolver : ProcessingBlock
    {
        /// <summary>
        /// Asserted non-null in the constructor. It is told the selected source index (ListMemory),
        /// asked for a source's name (ExitPackage) and notified after each format change
        /// (InsertEmulator).
        /// </summary>
        private readonly BookmarkToken monitorSources;
        /// <summary>
        /// Supplies the per-leg solo routes for the chosen solo source through SortVector. Its
        /// activeKeywords event makes this block re-read those routes.
        /// </summary>
        private readonly WindowManager soloSlots;
        private static readonly SeverityTraceSource debugTraceSource = new SeverityTraceSource("StudioMonitorBlock");

        /// <summary>
        /// Holds one processor per leg, indexed by leg number. Every update loop except ShowOptions
        /// skips null entries.
        /// </summary>
        private readonly StudioMonitorProcess[] studioMonitors;

        /// <summary>
        /// The `new` modifier hides an inherited member of the same name. This value fixes the leg
        /// count that sizes every per-leg array and bounds every leg loop.
        /// </summary>
        new internal const int queryPositionAndreasonCount = 6;

        /// <summary>
        /// The route fed to input 4 on the legs chosen by UpdateSharedRoute. It starts as silence
        /// and is replaced by DisconnectStore.
        /// </summary>
        private int sharedInputRoute;
        /// <summary>
        /// Not readonly, because UpdateSoloSlots replaces the whole array with the result of
        /// SortVector. Its length then follows that result rather than the leg count.
        /// </summary>
        private int[] soloRoutes;
        /// <summary>
        /// The per-leg monitor source routes written by ConnectBuilder and read by
        /// PublishConnection.
        /// </summary>
        private readonly int[] monitorRoutes;
        /// <summary>
        /// Used only as a lock. C# locks are re-entrant, so nested calls such as OnFormatChanged
        /// into CalculateOutputLevel on the same thread do not deadlock.
        /// </summary>
        protected readonly object cancelList;
        private Format currentFormat;
        /// <summary>
        /// While true, TalkbackActive reports false whatever the talkback function holds. Only
        /// ClearTeltanex changes it.
        /// </summary>
        private bool talkbackInhibited;
        /// <summary>
        /// The last input validity pushed to the source-select function. It starts false, so an
        /// initial PublishProcess(false) sends nothing.
        /// </summary>
        private bool monitorSourceSelectValid;

        private const int LeftLegIndex = 0;
        private const int RightLegIndex = 1;
        private const int StereoLegCount = 2;
        private const int SoloBusCount = 2;

        /// <summary>
        /// Both bus arrays stay empty until OnCentreSectionFullyCreated fills them. SoloBusActive
        /// reads them for any solo source other than None.
        /// </summary>
        private readonly OptionsEventArgs[] aflSoloBuses;
        private readonly OptionsEventArgs[] pflSoloBuses;

        private readonly PageSite cutFunction;
        private readonly OptionsTree dimLevelFunction;

        private readonly FileType dimStateFunction;
        private readonly QueueEventArgs monitorLevelFunction;

        private readonly StreamAttribute soloLevelFunction;
        private readonly DomainDictionary soloStateFunction;

        private readonly ToolboxAttribute soloSourceFunction;

        private readonly ContextDesigner autoSoloFunction;
        private readonly ImageSerializer talkbackDimFunction;
        private readonly ImageLayout talkbackLevelFunction;
        private readonly ProjectTable talkbackStateFunction;

        private readonly AssemblyHelper splitStereoFunction;
        private readonly DeploymentInfo autoSplitFunction;

        private readonly DeviceLoader formatFunction;
        private readonly ReferenceResolver monitorSourceSelectFunction;
        private readonly ReadonlyStringAssignerFunction routeNameFunction;

        public GroupResolver(AssignerRegularity regularity, int regular, AutoSection autoSection,
            BookmarkToken sources, WindowManager slots,
            LedColourType ledColour = LedColourType.Red) : base(regularity, regular, autoSection,
            ledColour, false, false)
        {
            // All per-leg arrays share one length, so any leg index valid in one is valid in the
            // others.
            studioMonitors = new StudioMonitorProcess[queryPositionAndreasonCount];
            soloRoutes = new int[queryPositionAndreasonCount];
            monitorRoutes = new int[queryPositionAndreasonCount];
            cancelList = new object();
            // Two entries each, matching the assertion that each of the AFL and PFL regularities
            // has exactly two regulars.
            aflSoloBuses = new OptionsEventArgs[2];
            pflSoloBuses = new OptionsEventArgs[2];
            PriroraAssert.Assert(sources != null);
            PriroraAssert.Assert(slots != null);
            monitorSources = sources;
            soloSlots = slots;
            // Starting as mono with every route silent means the first UpdateAll publishes silence
            // on each input that has not yet been connected.
            currentFormat = StandardFormats.MonoFormat;
            sharedInputRoute = FixedRoutes.SILENCE;
            for (var i = 0;
                 i < soloRoutes.Length;
                 i++)
            {
                soloRoutes[i] = FixedRoutes.SILENCE;
            }

            for (var i = 0;
                 i < monitorRoutes.Length;
                 i++)
            {
                monitorRoutes[i] = FixedRoutes.SILENCE;
            }

            // Allocation has to come before UpdateAll, because the update loops write straight
            // into the processors.
            AllocateStudioMonitors();

            // Each field is assigned inside the StoreFunction call, so all of them are set before
            // UpdateAll reads their current values.
            StoreFunction(cutFunction = new PageSite("StudioMonitorCutState", regularity, regular, 0,
                this), LedColourType.Green);
            StoreFunction(dimLevelFunction =
                new OptionsTree("StudioMonitorDimLevel", regularity, regular, 0, this));
            StoreFunction(dimStateFunction =
                new FileType("StudioMonitorDimState", regularity, regular, 0, this));
            // The default value is the mono format id, which matches the initial currentFormat.
            StoreFunction(formatFunction = new DeviceLoader("Format", regularity, regular, 0,
                new FormatIdValueEventArgs(new FormatId("Mono", 1)), this));
            StoreFunction(monitorLevelFunction =
                new QueueEventArgs("StudioMonitorMonitorLevel", regularity, regular, 0, this));
            StoreFunction(soloLevelFunction =
                new StreamAttribute("StudioMonitorSoloLevel", regularity, regular, 0, this));
            StoreFunction(soloStateFunction = new DomainDictionary("StudioMonitorSoloState", regularity,
                regular, 0, this));
            StoreFunction(soloSourceFunction = new ToolboxAttribute("StudioMonitorSoloSource", regularity,
                regular, 0, this));
            StoreFunction(autoSoloFunction = new ContextDesigner("StudioMonitorAutoSolo", regularity,
                regular, 0, this));
            StoreFunction(talkbackDimFunction = new ImageSerializer("StudioMonitorTalkbackDim", regularity,
                regular, 0, this));
            StoreFunction(talkbackLevelFunction = new ImageLayout("StudioMonitorTalkbackLevel", regularity,
                regular, 0, this));
            StoreFunction(talkbackStateFunction = new ProjectTable("StudioMonitorTalkbackState", regularity,
                regular, 0, this));
            // Creates a momentary control bound to the talkback state function's id. The instance
            // is not kept in any field.
            new LatchToMomentarySwitch(talkbackStateFunction.GenericAssignerFunction.Id,
                "Momentary.StudioMonitorTalkbackState");
            StoreFunction(splitStereoFunction =
                new AssemblyHelper("StudioMonitorSplitStereo", regularity, regular, 0, this));
            StoreFunction(autoSplitFunction =
                new DeploymentInfo("StudioMonitorAutoSplit", regularity, regular, 0, this));
            StoreFunction(monitorSourceSelectFunction = new ReferenceResolver("StudioMonitorMonitorSourceSelect",
                regularity, regular, 0, this));
            // A read-only string function that starts empty. UpdateRouteName fills it at the end
            // of the constructor.
            StoreAssignerFunction(
                routeNameFunction =
                    new ReadonlyStringAssignerFunction("StudioMonitorRouteName", regularity, regular, 0,
                        string.Empty, new[] { "RouteName" }));
            AddResetFunction("StudioMonitorReset");
            // Subscribed before UpdateAll, so any later change in the solo slots refreshes
            // soloRoutes.
            soloSlots.activeKeywords += SoloSlotsChangedCallback;

            // Solo-bus wiring is deferred until the centre section can hand out the AFL and PFL
            // buses.
            TempestCentreSection.CallWhenCentreSectionFullyCreated(OnCentreSectionFullyCreated);

            // UpdateAll publishes every current value to the processors. The validity calls then
            // set which functions are usable under the initial mono format.
            UpdateAll();
            UpdateSplitStereoValidity();
            UpdateTalkbackDimValidity();
            UpdateRouteName();
        }

        public int LoadSolution
        {
            get
            {
                return 1;
            }
        }

        public int ClearView
        {
            get
            {
                return 24;
            }
        }

        /// <summary>
        /// Exposes the monitor source select function to other code.
        /// </summary>
        public ReferenceResolver ChangePage => monitorSourceSelectFunction;

        private void AllocateStudioMonitors()
        {
            for (var leg = 0;
                 leg < queryPositionAndreasonCount;
                 leg++)
            {
                // Leg i always gets its own processor from the engine's studio monitor pool.
                studioMonitors[leg] = DspEngine.AddCommand.StudioMonitors.Allocate();
            }
        }

        /// <summary>
        /// Routes are published first, then split stereo, gains, solo, and talkback. EnableResource
        /// runs AttachPackage and the talkback dim validity check again, so split stereo reflects
        /// the final talkback state.
        /// </summary>
        private void UpdateAll()
        {
            PublishConnection();
            UpdateSoloRoutes();
            UpdateSharedRoute();
            AttachPackage();
            CalculateOutputLevel();
            HideDatabase();
            RebuildDrive();
            EnableCondition();
            SearchSymbol();
            EnableResource();
        }

        /// <summary>
        /// Asserts that there are exactly two AFL and two PFL buses. It fetches each bus at regular
        /// Min and Min+1 and subscribes to it, so that a change on any of the four buses
        /// re-evaluates auto-solo.
        /// </summary>
        private void OnCentreSectionFullyCreated(object sender, EventArgs e)
        {
            PriroraAssert.Assert(AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerAflBus) == 2, "AFL mismatch");
            aflSoloBuses[0] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerAflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus));
            aflSoloBuses[0].outputPosition += OnSoloActiveChanged;
            aflSoloBuses[1] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerAflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus) + 1);
            aflSoloBuses[1].outputPosition += OnSoloActiveChanged;

            PriroraAssert.Assert(AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerPflBus) == 2, "PFL mismatch");
            pflSoloBuses[0] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerPflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus));
            pflSoloBuses[0].outputPosition += OnSoloActiveChanged;
            pflSoloBuses[1] = TempestCentreSection.TheCentreSection.DisableIcon(AssignerRegularity.PerPflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus) + 1);
            pflSoloBuses[1].outputPosition += OnSoloActiveChanged;
        }

        /// <summary>
        /// Shared handler for all four buses. It recomputes the solo-on flag for every leg
        /// regardless of which bus changed.
        /// </summary>
        private void OnSoloActiveChanged(object sender, EventArgs e)
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "SoloActiveChanged");
            UpdateSoloEnable();
        }

        private Format CurrentFormat => currentFormat;

        /// <summary>
        /// A leg is valid when its index is below the format's component count. With a
        /// two-component format, legs 0 and 1 are valid and legs 2 to 5 get silence and zero gain.
        /// </summary>
        private bool LegIsValid(int leg)
        {
            return leg < CurrentFormat.NumComponents;
        }

        private bool IsMonoFirstLeg(int leg)
        {
            // True only for leg 0, and only while the format is mono.
            return CurrentFormat != null && CurrentFormat.Equals(StandardFormats.MonoFormat) && leg == 0;
        }

        private bool IsStereoFirstLeg(int leg)
        {
            return CurrentFormat != null && CurrentFormat.Equals(StandardFormats.StereoFormat) && leg == 0;
        }

        /// <summary>
        /// True when this leg's component sits at the same position as component 0 or 1 of the
        /// stereo format. Legs beyond the format's components are excluded before ElementAt is
        /// called.
        /// </summary>
        private bool LegMatchesStereoComponent(int leg, int component)
        {
            return CurrentFormat != null && leg < CurrentFormat.NumComponents &&
                   CurrentFormat.FormatComponents.ElementAt(leg).IsPositionallyEquivalentTo(StandardFormats.StereoFormat.FormatComponents
                       .ElementAt(component));
        }

        /// <summary>
        /// Leg 1's monitor route. PublishConnection feeds it to the second input of stereo leg 0,
        /// so that processor receives both halves.
        /// </summary>
        private int RightMonitorRoute()
        {
            return monitorRoutes[1];
        }

        /// <summary>
        /// Returns the format of the bus chosen as solo source by resolving that bus's path, or
        /// null for None. Bus 1 and bus 2 map to regular Min and Min+1, and an unlisted value
        /// throws.
        /// </summary>
        private Format SoloSourceFormat()
        {
            switch (soloSourceFunction.CurrentEnumValue.EnumValue)
            {
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.None:
                    return null;

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.AflBus1:
                    return (DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerAflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus))).SearchDatabase();

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.AflBus2:
                    return (DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerAflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerAflBus) + 1)).SearchDatabase();

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.PflBus1:
                    return (DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerPflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus))).SearchDatabase();

                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.PflBus2:
                    return (DiskLoader.IncreaseProject.ConnectPath(AssignerRegularity.PerPflBus, AssignerRegularityHelper.Min(AssignerRegularity.PerPflBus) + 1)).SearchDatabase();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Scans the solo source format for the component that matches stereo component 1. If
        /// several match, the last one wins. Its index selects a soloRoutes entry; a None source or
        /// no match gives silence.
        /// </summary>
        private int RightSoloSource()
        {
            int? rightLeg = null;

            var soloFormat = SoloSourceFormat();

            if (soloFormat != null)
                for (var leg = 0;
                     leg < soloFormat.NumComponents;
                     leg++)
                    if (soloFormat.FormatComponents.ElementAt(leg).IsPositionallyEquivalentTo(StandardFormats.StereoFormat.FormatComponents
                        .ElementAt(1)))
                        rightLeg = leg;

            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "RightSoloSource - rightLeg {0}", rightLeg);

            return rightLeg == null ? FixedRoutes.SILENCE : soloRoutes[rightLeg.Value];
        }

        /// <summary>
        /// Example with a stereo format: leg 0 gets monitorRoutes[0] on input 0 and
        /// monitorRoutes[1] on input 1, leg 1 gets monitorRoutes[1] on input 0 and silence on input
        /// 1, and legs 2 to 5 get silence on both. It always returns true.
        /// </summary>
        internal bool PublishConnection()
        {
            for (var leg = 0;
                 leg < queryPositionAndreasonCount;
                 leg++)
            {
                if (studioMonitors[leg] == null)
                    continue;

                studioMonitors[leg].SetInputRoute(0,
                    LegIsValid(leg)
                        ? monitorRoutes[leg]
                        : FixedRoutes.SILENCE);
                studioMonitors[leg].SetInputRoute(1,
                    IsStereoFirstLeg(leg) ? RightMonitorRoute() : FixedRoutes.SILENCE);
            }

            return true;
        }

        /// <summary>
        /// The leg must be between 0 and 5, or the array store throws. All legs are republished,
        /// not only the changed one, and the method always returns true.
        /// </summary>
        internal bool ConnectBuilder(int leg, int route)
        {
            lock (cancelList)
            {
                monitorRoutes[leg] = route;

                PublishConnection();
            }

            return true;
        }

        /// <summary>
        /// Input 2 gets the leg's own solo route when the leg is valid. On mono leg 0, input 3 also
        /// gets the solo source's right component from RightSoloSource. Valid legs require
        /// soloRoutes to hold at least as many entries as the format has components.
        /// </summary>
        private void UpdateSoloRoutes()
        {
            for (var leg = 0;
                 leg < queryPositionAndreasonCount;
                 leg++)
            {
                if (studioMonitors[leg] == null)
                    continue;

                var solo1Route
                    = LegIsValid(leg)
                        ? soloRoutes[leg]
                        : FixedRoutes.SILENCE;
                var solo2Route
                    = IsMonoFirstLeg(leg)
                        ? RightSoloSource()
                        : FixedRoutes.SILENCE;

                debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "UpdateSoloRoutes leg {0} : solo 1 {1,5}, solo 2 {2,5}",
                    leg, solo1Route, solo2Route);

                studioMonitors[leg].SetInputRoute(2, solo1Route);
                studioMonitors[leg].SetInputRoute(3, solo2Route);
            }
        }

        /// <summary>
        /// Input 4 gets the shared route on mono leg 0 and on any leg whose component matches
        /// stereo component 0 or 1. All other legs get silence.
        /// </summary>
        private void UpdateSharedRoute()
        {
            for (var leg = 0;
                 leg < queryPositionAndreasonCount;
                 leg++)
            {
                if (studioMonitors[leg] == null)
                    continue;

                studioMonitors[leg].SetInputRoute(4,
                    IsMonoFirstLeg(leg) || LegMatchesStereoComponent(leg, 0) || LegMatchesStereoComponent(leg, 1)
                        ? sharedInputRoute
                        : FixedRoutes.SILENCE);
            }
        }

        /// <summary>
        /// The lock keeps the route update and its publication together. It always returns true.
        /// </summary>
        internal bool DisconnectStore(int route)
        {
            lock (cancelList)
            {
                sharedInputRoute = route;

                UpdateSharedRoute();
            }

            return true;
        }

        /// <summary>
        /// There is no null check here. currentFormat cannot become null through SetFormat, because
        /// that method falls back to mono.
        /// </summary>
        private bool IsStereoFormat()
        {
            return currentFormat.Equals(StandardFormats.StereoFormat);
        }

        /// <summary>
        /// Requires the talkback function to be on and talkback not to be inhibited.
        /// </summary>
        private bool TalkbackActive()
        {
            return talkbackStateFunction.CurrentBoolValue.BoolValue && !talkbackInhibited;
        }

        /// <summary>
        /// Split stereo is active only in stereo, and only when split is on or when auto split is
        /// on while talkback is active. The optional argument replaces the real talkback state.
        /// Example: in stereo with split off and auto on, it returns false with talkback off but
        /// true when passed true.
        /// </summary>
        private bool SplitStereoActive(bool? talkbackActiveTest = null)
        {
            var tbActiveTest1 = talkbackActiveTest ?? TalkbackActive();
            var validTest1 = IsStereoFormat();
            var splitTest1 = splitStereoFunction.CurrentBoolValue.BoolValue;
            var autoSplit1 = autoSplitFunction.CurrentBoolValue.BoolValue && tbActiveTest1;
            var active = validTest1 && (splitTest1 || autoSplit1);

            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "SplitStereoActive called for \"{0} {1}\". tb active test state {2}, valid {3}, split {4}, auto {5}, active {6}",
                Regularity,
                Regular, tbActiveTest1, validTest1, splitTest1, autoSplit1, active);

            return active;
        }

        /// <summary>
        /// Asks the question as if talkback were active. So talkback dim is invalid whenever the
        /// format is stereo and either split or auto split is on.
        /// </summary>
        private bool TalkbackDimValid()
        {
            return !SplitStereoActive(true);
        }

        /// <summary>
        /// Both split functions are usable only in stereo.
        /// </summary>
        private void UpdateSplitStereoValidity()
        {
            splitStereoFunction.GenericAssignerFunction.SetValidity(
                IsStereoFormat());
            autoSplitFunction.GenericAssignerFunction.SetValidity(IsStereoFormat());
        }

        private void UpdateTalkbackDimValidity()
        {
            talkbackDimFunction.GenericAssignerFunction.SetValidity(TalkbackDimValid());
        }

        /// <summary>
        /// Evaluates split stereo once and applies it to every leg. Each leg also learns whether it
        /// is stereo leg 0.
        /// </summary>
        internal void AttachPackage()
        {
            var splitStereoIsActive1 = SplitStereoActive();

            for (var leg = 0;
                 leg < queryPositionAndreasonCount;
                 leg++)
            {
                if (studioMonitors[leg] == null)
                    continue;

                studioMonitors[leg].SetSplitStereo(splitStereoIsActive1,
                    IsStereoFirstLeg(leg));
            }
        }

        /// <summary>
        /// A cut or invalid leg gets 0 gain, whatever the level settings. The local `mute` holds
        /// the dim state. While dim is on, the dim gain multiplies the monitor gain; otherwise the
        /// monitor gain is used alone.
        /// </summary>
        private void CalculateOutputLevel()
        {
            lock (cancelList)
            {
                for (var leg = 0;
                     leg < queryPositionAndreasonCount;
                     leg++)
                {
                    if (studioMonitors[leg] == null)
                        continue;

                    var cut
                        = cutFunction.CurrentBoolValue.BoolValue || !LegIsValid(leg);
                    var mute = dimStateFunction.CurrentBoolValue.BoolValue;
                    var dimGain = (float)ProcessingBlockUtils.DBToGain(dimLevelFunction.CurrentRealValue.RealValue);
                    var monitorGain
                        = (float)ProcessingBlockUtils.DBToGain(monitorLevelFunction.CurrentRealValue.RealValue);
                    var inGain = cut ? 0F : mute ? dimGain * monitorGain : monitorGain;

                    studioMonitors[leg].OutputLevel = inGain;

                    debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "CalculateOutputLevel called for \"{0} {1}\". Written DSP value inGain={2}", Regularity, Regular,
                        inGain);
                }
            }
        }

        /// <summary>
        /// Cut state feeds the output gain, so every leg's gain is recomputed.
        /// </summary>
        internal void OpenConfig()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateCutState called for \"{0} {1}\". State = {2}",
                Regularity, Regular, cutFunction.CurrentBoolValue.BoolValue);

            CalculateOutputLevel();
        }

        /// <summary>
        /// The dim level only matters while dim is on, but all gains are recomputed anyway.
        /// </summary>
        internal void IncreaseDeployment()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateDimLevel called for \"{0} {1}\". Value = {2}", Regularity, Regular,
                dimLevelFunction.CurrentRealValue.RealValue);

            CalculateOutputLevel();
        }

        /// <summary>
        /// Toggling dim switches the output gain between the monitor gain and dim times monitor.
        /// </summary>
        internal void CloneEditor()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateDimState called for \"{0} {1}\". State = {2}", Regularity, Regular,
                dimStateFunction.CurrentBoolValue.BoolValue);

            CalculateOutputLevel();
        }

        /// <summary>
        /// The monitor level scales every valid leg that is not cut.
        /// </summary>
        internal void ChangeReference()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateMonitorLevel called for \"{0} {1}\". Value = {2}", Regularity, Regular,
                monitorLevelFunction.CurrentRealValue.RealValue);

            CalculateOutputLevel();
        }

        /// <summary>
        /// The same solo gain, converted from dB, is written to every processor.
        /// </summary>
        internal void HideDatabase()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateSoloLevel called for \"{0} {1}\". Value = {2}",
                Regularity, Regular, soloLevelFunction.CurrentRealValue.RealValue);

            lock (cancelList)
            {
                foreach (var studioMonitor1 in studioMonitors)
                {
                    if (studioMonitor1 == null)
                        continue;

                    var value = soloLevelFunction.CurrentRealValue.RealValue;
                    var soloLevel = (float)ProcessingBlockUtils.DBToGain(value);

                    studioMonitor1.SoloLevel = soloLevel;

                    debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateSoloLevel called for \"{0} {1}\". GUI value {2}, written DSP value {3}", Regularity,
                        Regular, value, soloLevel);
                }
            }
        }

        /// <summary>
        /// Reads the activity flag of the bus chosen as solo source. Any choice other than None
        /// needs the bus arrays, which OnCentreSectionFullyCreated fills.
        /// </summary>
        private bool SoloBusActive()
        {
            switch (soloSourceFunction.CurrentEnumValue.EnumValue)
            {
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.None:
                    return false;
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.AflBus1:
                    return aflSoloBuses[0].GenerateDeployment;
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.AflBus2:
                    return aflSoloBuses[1].GenerateDeployment;
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.PflBus1:
                    return pflSoloBuses[0].GenerateDeployment;
                case AudioProcessingAssignerArgs.StudioMonitorSoloSource.PflBus2:
                    return pflSoloBuses[1].GenerateDeployment;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Solo is on if manual solo is on, or if auto solo is on and the chosen bus is active.
        /// Example: with solo off, auto on and PFL bus 2 active, solo turns on. SoloBusActive is
        /// not read while auto solo is off.
        /// </summary>
        private void UpdateSoloEnable()
        {
            var solo1 = soloStateFunction.CurrentBoolValue.BoolValue;
            var auto1 = autoSoloFunction.CurrentBoolValue.BoolValue && SoloBusActive();
            var on1 = solo1 || auto1;

            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateSoloEnable called for \"{0} {1}\". solo {2}, auto {3}, on {4}", Regularity, Regular, solo1, auto1,
                on1);

            lock (cancelList)
            {
                foreach (var studioMonitor1 in studioMonitors)
                {
                    if (studioMonitor1 == null)
                        continue;

                    studioMonitor1.SoloOn = on1;

                }
            }
        }

        /// <summary>
        /// Manual solo state feeds UpdateSoloEnable directly.
        /// </summary>
        internal void RebuildDrive()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateSoloState called for \"{0} {1}\". State = {2}", Regularity, Regular,
                soloStateFunction.CurrentBoolValue.BoolValue);

            UpdateSoloEnable();
        }

        /// <summary>
        /// Auto solo only takes effect while the chosen bus is active.
        /// </summary>
        internal void ShowActivity()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateAutoSolo called for \"{0} {1}\". State = {2}", Regularity, Regular,
                autoSoloFunction.CurrentBoolValue.BoolValue);

            UpdateSoloEnable();
        }

        /// <summary>
        /// The same talkback dim gain, converted from dB, is written to every processor.
        /// </summary>
        internal void EnableCondition()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateTalkbackDim called for \"{0} {1}\". State = {2}", Regularity, Regular,
                talkbackDimFunction.CurrentRealValue.RealValue);

            lock (cancelList)
            {
                foreach (var studioMonitor1 in studioMonitors)
                {
                    if (studioMonitor1 == null)
                        continue;

                    var value = talkbackDimFunction.CurrentRealValue.RealValue;
                    var talkbackDim = (float)ProcessingBlockUtils.DBToGain(value);

                    studioMonitor1.TalkbackDim = talkbackDim;

                    debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateTalkbackDim called for \"{0} {1}\". GUI value {2}, written DSP value {3}", Regularity,
                        Regular, value, talkbackDim);
                }
            }
        }

        /// <summary>
        /// The same talkback gain, converted from dB, is written to every processor.
        /// </summary>
        internal void SearchSymbol()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateTalkbackLevel called for \"{0} {1}\". State = {2}",
                Regularity, Regular, talkbackLevelFunction.CurrentRealValue.RealValue);

            lock (cancelList)
            {
                foreach (var studioMonitor1 in studioMonitors)
                {
                    if (studioMonitor1 == null)
                        continue;

                    var value = talkbackLevelFunction.CurrentRealValue.RealValue;
                    var talkbackLevel = (float)ProcessingBlockUtils.DBToGain(value);

                    studioMonitor1.TalkbackLevel = talkbackLevel;

                    debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateTalkbackLevel called for \"{0} {1}\". GUI value {2}, written DSP value {3}", Regularity,
                        Regular, value,
                        talkbackLevel);
                }
            }
        }

        /// <summary>
        /// After talkback is published, split stereo is re-evaluated because auto split depends on
        /// talkback. Talkback dim validity is then refreshed.
        /// </summary>
        internal void EnableResource()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateTalkbackState() called for \"{0} {1}\". State = {2}, inhibit = {3}.", Regularity, Regular,
                talkbackStateFunction.CurrentBoolValue.BoolValue, talkbackInhibited);

            var talkbackActive = TalkbackActive();

            lock (cancelList)
            {
                foreach (var studioMonitor1 in studioMonitors)
                {
                    if (studioMonitor1 == null)
                        continue;

                    studioMonitor1.TalkbackOn = talkbackActive;

                    debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                        "UpdateTalkbackState called for \"{0} {1}\". Written DSP value {2}", Regularity, Regular,
                        talkbackActive);
                }
            }

            AttachPackage();

            UpdateTalkbackDimValidity();
        }

        /// <summary>
        /// Changing manual split alters split stereo and, through TalkbackDimValid, whether
        /// talkback dim is usable.
        /// </summary>
        internal void ReplaceActivator()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateSplitStereo called for \"{0} {1}\". State = {2}"
                , Regularity, Regular, splitStereoFunction.CurrentBoolValue.BoolValue);

            lock (cancelList)
            {
                AttachPackage();
            }

            UpdateTalkbackDimValidity();
        }

        /// <summary>
        /// Changing auto split has the same two effects as changing manual split.
        /// </summary>
        internal void ReduceDockingPane()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateAutoSplit called for \"{0} {1}\". State = {2}"
                , Regularity, Regular, autoSplitFunction.CurrentBoolValue.BoolValue);

            lock (cancelList)
            {
                AttachPackage();
            }

            UpdateTalkbackDimValidity();
        }

        /// <summary>
        /// Republishes everything under the lock. monitorSources and validity are updated outside
        /// it, after the processors already reflect the new format.
        /// </summary>
        private void OnFormatChanged()
        {
            lock (cancelList)
            {
                UpdateAll();
            }

            monitorSources.InsertEmulator();
            UpdateSplitStereoValidity();
            UpdateTalkbackDimValidity();
        }

        /// <summary>
        /// An unknown id logs an error and falls back to mono. OnFormatChanged runs every time,
        /// even when the format is unchanged.
        /// </summary>
        private void SetFormat(FormatId formatId)
        {
            var newFormat = Format.FindById(formatId);

            if (newFormat == null)
            {
                debugTraceSource.TraceEvent(TraceEventType.Error, 0,
                    "SetFormat for \"{0} {1}\" couldn't find format for ID {2}. Using Mono.", Regularity, Regular,
                    formatId);
                currentFormat = StandardFormats.MonoFormat;
            }
            else
            {
                currentFormat = newFormat;
            }

            OnFormatChanged();
        }

        /// <summary>
        /// Reads the format id held by the format function and applies it.
        /// </summary>
        internal void OrderDevice()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "UpdateFormat called for \"{0} {1}\". id = {2}"
                , Regularity, Regular, formatFunction.ExitSolution);

            SetFormat(formatFunction.ExitSolution.FormatIdValue);
        }

        /// <summary>
        /// The setter writes the format id into the function, not into currentFormat. The getter
        /// reports the new format only after SetFormat has run. A null value throws on GetFormatId.
        /// </summary>
        internal Format SearchCondition
        {
            get => CurrentFormat;

            set => formatFunction.SetValue(new FormatIdValueEventArgs(value.GetFormatId()), false, 0);
        }

        /// <summary>
        /// Passes the selected index to monitorSources, then rebuilds the route name for that
        /// source.
        /// </summary>
        internal void CleanWindow()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateMonitorSourceSelect() called for \"{0} {1}\". source = {2}", Regularity, Regular,
                monitorSourceSelectFunction.CurrentIntValue);

            monitorSources.ListMemory(monitorSourceSelectFunction.CurrentIntValue);

            UpdateRouteName();
        }

        /// <summary>
        /// Replaces soloRoutes with the slots for the chosen solo source, then republishes inputs 2
        /// and 3. This runs outside the lock.
        /// </summary>
        private void UpdateSoloSlots()
        {
            soloRoutes = soloSlots.SortVector(soloSourceFunction.CurrentEnumValue.EnumValue);
            UpdateSoloRoutes();
        }

        /// <summary>
        /// A new solo source changes both the solo routes and the bus that auto solo watches, so
        /// both are refreshed.
        /// </summary>
        internal void ConnectDevice()
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0,
                "UpdateSoloSourceSelect() called for \"{0} {1}\". source = {2}", Regularity, Regular,
                soloSourceFunction.CurrentEnumValue.EnumValueName);

            UpdateSoloSlots();
            UpdateSoloEnable();
        }

        /// <summary>
        /// Runs when soloSlots raises its event. Only the routes are refreshed here; the solo-on
        /// flag is left as it is.
        /// </summary>
        private void SoloSlotsChangedCallback(object sender, EventArgs e)
        {
            debugTraceSource.TraceEvent(TraceEventType.Verbose, 0, "SoloSlotsChangedCallback()");

            UpdateSoloSlots();
        }

        /// <summary>
        /// Legs below 6 report output slot 0 of their processor and return true. Larger legs report
        /// silence and return false, and a negative leg throws on array access.
        /// </summary>
        internal bool ShowOptions(out int slot, int leg)
        {
            if (leg < 6)
            {
                slot = studioMonitors[leg].GetOutputSlot(0);
                return true;
            }
            slot = FixedRoutes.SILENCE;
            return false;
        }

        /// <summary>
        /// The name is rebuilt only if the changed source is the one currently selected.
        /// </summary>
        internal void PublishAspect(int source)
        {
            if (source == monitorSourceSelectFunction.CurrentIntValue)
            {
                UpdateRouteName();
            }
        }

        /// <summary>
        /// Formats the name as the source index, a colon and the name from monitorSources, for
        /// example "3: " followed by that name.
        /// </summary>
        private void UpdateRouteName()
        {
            var source = monitorSourceSelectFunction.CurrentIntValue;
            var newString1 = string.Format("{0}: {1}",
                source, monitorSources.ExitPackage(source));

            routeNameFunction.SendValue(newString1);
        }

        /// <summary>
        /// Reports cut state straight from the cut function.
        /// </summary>
        public bool DisableQueue()
        {
            return cutFunction.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// Sets cut through the function rather than the processors.
        /// </summary>
        public void ReplaceNode(bool cut)
        {
            cutFunction.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(cut), false, 0);
        }

        /// <summary>
        /// Reports dim state straight from the dim function.
        /// </summary>
        public bool ReduceActivator()
        {
            return dimStateFunction.CurrentBoolValue.BoolValue;
        }

        /// <summary>
        /// Sets dim through the function, the same way ReplaceNode sets cut.
        /// </summary>
        public void OrderProject(bool dim)
        {
            dimStateFunction.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(dim), false, 0);
        }

        /// <summary>
        /// Pushes input validity only when it changes, so repeated calls with the same value do
        /// nothing.
        /// </summary>
        public void PublishProcess(bool valid)
        {
            if (monitorSourceSelectValid != valid)
            {
                monitorSourceSelectValid = valid;

                monitorSourceSelectFunction.GenericAssignerFunction.SetInputValidity(
                    monitorSourceSelectValid ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            }
        }

        /// <summary>
        /// Acts only on a change. It makes the talkback function unusable while inhibited and
        /// switches talkback off if it was on, then republishes talkback, split stereo and talkback
        /// dim validity.
        /// </summary>
        public void ClearTeltanex(bool inhibit)
        {
            if (talkbackInhibited != inhibit)
            {
                talkbackInhibited = inhibit;

                talkbackStateFunction.GenericAssignerFunction.SetValidity(!talkbackInhibited);

                if (talkbackInhibited && talkbackStateFunction.CurrentBoolValue.BoolValue)
                    talkbackStateFunction.SetValue(BoolValueEventArgs.False, false, 0);

                EnableResource();
            }
        }

        /// <summary>
        /// Sets the selected source by wrapping the integer in a real-valued argument.
        /// </summary>
        public void FindOptions(int source)
        {
            monitorSourceSelectFunction.SetValue(new RealValueEventArgs(source), false, 0);
        }
    }
}
