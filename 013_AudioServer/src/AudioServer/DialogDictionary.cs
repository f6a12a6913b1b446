/*
 * Drives a combined compressor/limiter, de-esser and gate block. It builds the per-channel control
 * functions, keeps their validity and displays in step with the active mode, and copies control
 * values into the attached DynamicsProcess. Compressor, limiter and de-esser all share the
 * process's Comp section, so each Comp writer picks its source from IsLimiterMode or
 * IsDeEsserMode, and a mode change re-runs the writers and the Configure methods. DSP writes take
 * the previousSession lock and are skipped while no process is attached. UncheckXmlFile attaches a
 * process and ChangeConnection hands it back. Filter graphs are redrawn as two biquad stages
 * whenever filter settings or the sample rate change.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib.Ranges;

namespace AudioServer
{
    /// <summary>
    /// Abstract base for the block. Subclasses supply the trace source through ClearPlugin, create
    /// the DynamicsProcess on attach through CleanDatabase, and take it back on detach through
    /// UpdateDirectory. Everything else is wired up by the constructor here: the controls, reset
    /// functions, switches and filter graphs.
    /// </summary>
    internal abstract class DialogDictionary : PackageDesigner, LineLoader
    {
        #region Constants

        /// <summary>
        /// About 0.7071. It is used as the Q of the second-order stages in the filter graph, for
        /// example both stages of LowPass24, the second stage of LowPass18 and the Sqrt2 crossover
        /// types.
        /// </summary>
        readonly static double QuadrantMagnitude = 1 / Math.Sqrt(2);

        /// <summary>
        /// Sidechain type written to Comp.SidechainType whenever limiter mode is on. The static
        /// constructor also derives the read-only limiter peak LED from it: the LED is Off only if
        /// this is Rms, so with LimiterPeak it shows On.
        /// </summary>
        readonly static DynamicsCompSidechainType limiterSidechainType = DynamicsCompSidechainType.LimiterPeak;

        /// <summary>
        /// Written as Comp.Ratio in limiter mode in place of the compRatio control. It is also the
        /// value, minimum and maximum of the read-only Global limiter ratio function.
        /// </summary>
        const float LimiterRatio = 1e12F;

        /// <summary>
        /// Gate.Ratio in expander mode. The gateRatio display range is built from the smaller and
        /// larger of this and GateRatio, giving 2 to 20.
        /// </summary>
        const float ExpanderRatio = 2.0F;

        /// <summary>
        /// Gate.Ratio in plain gate mode, and the starting value of the read-only gateRatio
        /// display.
        /// </summary>
        const float GateRatio = 20.0F;

        /// <summary>
        /// Gate.HysteresisDb in gate mode with the peak detector on. RMS detection uses
        /// RmsHysteresisDb instead, and expander mode writes 0.
        /// </summary>
        const float PeakHysteresisDb = 12.0F;

        const float RmsHysteresisDb = 6.0F;

        /// <summary>
        /// Value forced onto the gate knee display while the gate is not in expander mode. It
        /// matches the 0 dB knee that ChangeForm writes in that case.
        /// </summary>
        readonly static RealValueEventArgs ZeroKneeDisplay = new RealValueEventArgs(0.0);

        /// <summary>
        /// Sent to gateRatio's displays by SelectDockingPane. These two carry the same numbers as
        /// ExpanderRatio and GateRatio.
        /// </summary>
        readonly static RealValueEventArgs ExpanderRatioDisplay = new RealValueEventArgs(2.0);

        readonly static RealValueEventArgs GateRatioDisplay = new RealValueEventArgs(20.0);

        /// <summary>
        /// Maps each selectable filter type to the name suffix of its direct-select switch and the
        /// legends shown on it. CreateFilterTypeSwitches looks up every type in a function's sync
        /// list here, so a type missing from this table throws KeyNotFoundException during
        /// construction.
        /// </summary>
        readonly static Dictionary<DynamicsFilterType, Tuple<string, string[]>> FilterTypeSwitches =
            new Dictionary<DynamicsFilterType, Tuple<string, string[]>>
            {
                { DynamicsFilterType.LowPass12, new Tuple<string, string[]>(".LowPass12", new[] { "LP12", "Low Pass 12", "Low Pass 12dB/oct" }) },
                { DynamicsFilterType.LowPass18, new Tuple<string, string[]>(".LowPass18", new[] { "LP18", "Low Pass 18", "Low Pass 18dB/oct" }) },
                { DynamicsFilterType.LowPass24, new Tuple<string, string[]>(".LowPass24", new[] { "LP24", "Low Pass 24", "Low Pass 24dB/oct" }) },
                { DynamicsFilterType.HighPass12, new Tuple<string, string[]>(".HighPass12", new[] { "HP12", "High Pass 12", "High Pass 12dB/oct" }) },
                { DynamicsFilterType.HighPass18, new Tuple<string, string[]>(".HighPass18", new[] { "HP18", "High Pass 18", "High Pass 18dB/oct" }) },
                { DynamicsFilterType.HighPass24, new Tuple<string, string[]>(".HighPass24", new[] { "HP24", "High Pass 24", "High Pass 24dB/oct" }) },
                { DynamicsFilterType.BandPass, new Tuple<string, string[]>(".BandPass", new[] { "BP", "Band Pass" }) },
                { DynamicsFilterType.BandStop, new Tuple<string, string[]>(".BandStop", new[] { "BS", "Band Stop" }) }
            };

        /// <summary>
        /// Legend sets for the comp key solo. SaveStub swaps compKeySolo between this set and
        /// DeEsserKeySoloLegends whenever de-esser mode changes, because the same key solo then
        /// serves the de-esser.
        /// </summary>
        readonly static string[] CompKeySoloLegends = { "Solo", "Key Solo", "Comp Key Solo" };

        readonly static string[] DeEsserKeySoloLegends = { "Solo", "Key Solo", "DeEsser Key Solo" };

        readonly static string[] GateKeySoloLegends = { "Solo", "Key Solo", "Gate Key Solo" };

        /// <summary>
        /// Legends for link bus entry 0, the off position. Entries 1 to managerSet take their
        /// legends from LinkBusLegendCache instead.
        /// </summary>
        readonly static string[] LinkBusOffLegends = { "OFF", "LB OFF", "Link Bus OFF" };

        /// <summary>
        /// Format patterns that GetLinkBusLegends fills with the link bus number for every entry
        /// except 0.
        /// </summary>
        readonly static FormattedLegendCache LinkBusLegendCache =
            new FormattedLegendCache(new[] { "{0}", "LB{0}", "Link Bus {0}" });

        /// <summary>
        /// Number of selectable link buses. GetLinkBusLegends and CreateLinkBusSwitches cover
        /// values 0 to managerSet, which is 33 entries with 0 meaning off. The value is also passed
        /// to both TemplateContext link bus functions.
        /// </summary>
        protected const int managerSet = 32;

        /// <summary>
        /// Passed to the base constructor and required by IsStereoLinked. IsStereoLinked returns
        /// false whenever this is false, whatever the format component.
        /// </summary>
        readonly static bool stereoLinkingEnabled = false;

        #endregion

        #region Private fields

        /// <summary>
        /// Comp-mode lookahead control. It is stored outside StoreCompFunction but added to
        /// compFunctions by hand, so the Comp reset still covers it. SplitMemory writes it as
        /// LookaheadDelayMs, or 0 in limiter mode.
        /// </summary>
        private readonly VectorStream lookaheadDelay;

        /// <summary>
        /// Comp in/out switch. In de-esser mode deesserIn drives Comp.InState instead. Both the
        /// comp and the limiter filter graph are enabled only while this is on.
        /// </summary>
        private readonly PathResolver compIn;

        /// <summary>
        /// Comp external key switch. EnableOutline writes it to Comp.UseExternalKey unless limiter
        /// mode is on, in which case limiterUseExtKey is used.
        /// </summary>
        private readonly SymbolSet compUseExtKey;

        /// <summary>
        /// Comp filter-in switch. Outside limiter mode it drives Comp.FilterInState and, together
        /// with compIn, the comp graph enable.
        /// </summary>
        private readonly PageEventArgs compFilterIn;

        private readonly BitmapCollection compFilterType;

        private readonly SolutionResolver compFilterFreq;

        /// <summary>
        /// Comp bandwidth control. It is editable only in comp mode with the BandPass filter type,
        /// as DetachBitmap enforces.
        /// </summary>
        private readonly StubDictionary compFilterBandwidth;

        /// <summary>
        /// Comp peak switch. On selects the Peak sidechain and off selects Rms, but only outside
        /// limiter mode.
        /// </summary>
        private readonly PackageInfo compPeakMode;

        private readonly ProcessList compThreshold;

        private readonly PaneDesigner compRatio;

        private readonly ProjectStream compKnee;

        private readonly AssemblyManager compAttack;

        private readonly NetworkDictionary compHold;

        private readonly MenuScope compRelease;

        /// <summary>
        /// Manual comp make-up control. While auto make-up is active its display is forced to the
        /// computed gain and its input is made invalid.
        /// </summary>
        private readonly VectorLoader compMakeUp;

        /// <summary>
        /// Auto make-up switch, read through IsCompAutoMakeUp. It has effect only outside limiter
        /// mode.
        /// </summary>
        private readonly ControlEditor compAutoMakeUp;

        /// <summary>
        /// Selects whether the shared Comp section takes the limiter controls or the comp controls.
        /// It is read through IsLimiterMode and is also the source of the two forwarding functions
        /// built in CreateLimiterForwarders.
        /// </summary>
        private readonly CommandToken limiterMode;

        private readonly ClientStack limiterUseExtKey;

        private readonly ConnectionStack limiterFilterIn;

        private readonly DriveLoader limiterFilterType;

        private readonly SymbolOptions limiterFilterFreq;

        /// <summary>
        /// Limiter bandwidth control. It is editable only in limiter mode with the BandPass filter
        /// type, as DisconnectSelection enforces.
        /// </summary>
        private readonly StubDictionary limiterFilterBandwidth;

        private readonly BuilderInvoker limiterThreshold;

        private readonly AssistantStream limiterRelease;

        private readonly MenuItemTable limiterMakeUp;

        private readonly RegistryResolver deesserIn;

        /// <summary>
        /// De-esser mode switch, read through IsDeEsserMode. De-esser mode overrides both limiter
        /// and comp modes. The switch is stored with StoreFunction rather than
        /// StoreDeEsserFunction, so the DeEsser reset leaves the mode itself unchanged.
        /// </summary>
        private readonly MethodEditor deesserMode;

        private readonly ClientDictionary deesserFilterType;

        private readonly DiskType deesserFilterFreq;

        private readonly DeploymentAttribute deesserFilterBandwidth;

        private readonly ReferenceType deesserPeakMode;

        private readonly ProjectDesigner deesserThreshold;

        private readonly DialogSerializer deesserRatio;

        /// <summary>
        /// De-esser split switch, written to the process as DeEsser.Split.
        /// </summary>
        private readonly ContextInfo deesserSplitMode;

        private readonly ProjectManager gateIn;

        private readonly MenuStream gateUseExtKey;

        private readonly CommandService gateFilterIn;

        private readonly ProjectTable gateFilterType;

        private readonly TemplateTable gateFilterFreq;

        private readonly StoreCollection gateFilterBandwidth;

        /// <summary>
        /// Gate peak switch. It sets Gate.UsePeakDetector and chooses between 12 dB and 6 dB
        /// hysteresis in gate mode.
        /// </summary>
        private readonly ViewProvider gatePeakMode;

        private readonly ReferenceOptions gateThreshold;

        /// <summary>
        /// Gate knee control. It is editable only in expander mode; otherwise ConfigureGateKnee
        /// shows a forced 0 dB value.
        /// </summary>
        private readonly AssistantStack gateKnee;

        private readonly ComponentStream gateAttack;

        private readonly BitmapSite gateHold;

        private readonly DeviceProvider gateRelease;

        /// <summary>
        /// Gate range control, written to the process as Gate.DepthDb.
        /// </summary>
        private readonly ActivatorContext gateRange;

        /// <summary>
        /// Expander switch. It picks ratio 2 or 20, decides whether the knee control is used, and
        /// decides whether hysteresis is 0.
        /// </summary>
        private readonly ActivatorList gateExpanderMode;

        /// <summary>
        /// Gate invert switch, written to the process as Gate.Invert.
        /// </summary>
        private readonly ActivityToken gateInvertMode;

        /// <summary>
        /// Read-only display of the gate ratio. WriteGateRatio writes the constants to the process,
        /// not this function's value.
        /// </summary>
        private readonly ReadonlyRealAssignerFunction gateRatio;

        /// <summary>
        /// Gain and status meters, built with meter indices 0, 1 and 2. DisableDatabase refreshes
        /// their source info.
        /// </summary>
        private readonly GroupAwareMeterAssignerFunction compGainMeter;

        private readonly GroupAwareMeterAssignerFunction gateGainMeter;

        private readonly GroupAwareMeterAssignerFunction gateStatusMeter;

        /// <summary>
        /// Filter response displays, one per section. UpdateFilterGraphFunctionBiquads writes stage
        /// 0 and stage 1 to each.
        /// </summary>
        private readonly BitmapConverter compFilterGraph;

        private readonly BitmapConverter limiterFilterGraph;

        private readonly BitmapConverter deesserFilterGraph;

        private readonly BitmapConverter gateFilterGraph;

        /// <summary>
        /// Key solo controls. CheckComponent resolves process output slot 1 for the comp and slot 2
        /// for the gate.
        /// </summary>
        private readonly KeySoloBookmark compKeySolo;

        private readonly KeySoloBookmark gateKeySolo;

        /// <summary>
        /// Link bus selection and group access objects are created only for slave regularities and
        /// stay null otherwise. Code that touches them checks for null, while TemplateContext and
        /// DisconnectFile receive the null as is.
        /// </summary>
        private readonly AssemblyList compLinkBusSelection;

        private readonly TemplateContext compLinkBus;

        private readonly CompGroupAccess compGroupAccess;

        private readonly AssemblyList gateLinkBusSelection;

        private readonly TemplateContext gateLinkBus;

        private readonly GateGroupAccess gateGroupAccess;

        /// <summary>
        /// Member lists of the Comp, Gate and DeEsser reset functions built at the end of the
        /// constructor. They are filled by the Store helpers, the lookahead delay and the key solo
        /// bookmarks.
        /// </summary>
        private readonly List<GenericFunction> compFunctions = new List<GenericFunction>();

        private readonly List<GenericFunction> gateFunctions = new List<GenericFunction>();

        private readonly List<GenericFunction> deesserFunctions = new List<GenericFunction>();

        /// <summary>
        /// Set by LineLoader.DisconnectResource. The key solo bookmarks read it to decide whether
        /// they feed a given solo bus.
        /// </summary>
        private SoloBusToFeed soloFeed;

        /// <summary>
        /// Trace source used for every verbose DSP-write log and for the unsupported filter type
        /// error.
        /// </summary>
        protected abstract SeverityTraceSource ClearPlugin();

        /// <summary>
        /// Supplies the process that UncheckXmlFile attaches under the lock.
        /// </summary>
        protected abstract DynamicsProcess CleanDatabase();

        /// <summary>
        /// Receives the process that ChangeConnection releases, just before the reference is
        /// cleared.
        /// </summary>
        protected abstract void UpdateDirectory(DynamicsProcess dynamicsProcess);

        #endregion

        #region Ctor

        /// <summary>
        /// Creates Global read-only functions for the limiter settings that have no per-instance
        /// control, plus the fixed de-esser knee of 3 dB and the de-esser filter-in LED shown On.
        /// The instances are not kept in fields. The limiter functions use Red and the de-esser
        /// ones Orange, the same section colours the instance constructor uses.
        /// </summary>
        static DialogDictionary()
        {
            // The LED is Off only when the limiter sidechain is Rms; with LimiterPeak it is On.
            var limiterPeakMode = new ReadonlyLedAssignerFunction("DynamicsLimiterPeakMode", AssignerRegularity.Global, 0, 0,
                limiterSidechainType == DynamicsCompSidechainType.Rms ? LedStatus.Off : LedStatus.On, null, LedColourType.None);
            limiterPeakMode.AddLegends(StandardLegends.DynPeakModeLegends);
            limiterPeakMode.SetBaseColour(LedColourType.Red, true);

            var limiterRatio = new ReadonlyRealAssignerFunction("DynamicsLimiterRatio", AssignerRegularity.Global, 0, 0,
                DisplayAs.LimiterRatio, LimiterRatio, LimiterRatio, LimiterRatio, null, false);
            limiterRatio.AddLegends(StandardLegends.DynRatioLegends);
            limiterRatio.SetBaseColour(LedColourType.Red, true);

            var limiterKnee = new ReadonlyRealAssignerFunction("DynamicsLimiterKnee", AssignerRegularity.Global, 0, 0,
                DisplayAs.Decibels, 0.0, 0.0, 0.0, null, false);
            limiterKnee.AddLegends(StandardLegends.DynKneeLegends);
            limiterKnee.SetBaseColour(LedColourType.Red, true);

            var limiterAttack = new ReadonlyRealAssignerFunction("DynamicsLimiterAttack", AssignerRegularity.Global, 0, 0,
                DisplayAs.Milliseconds, 0.0, 0.0, 100.0, null, false);
            limiterAttack.AddLegends(StandardLegends.DynAttackLegends);
            limiterAttack.SetBaseColour(LedColourType.Red, true);

            var limiterHold = new ReadonlyRealAssignerFunction("DynamicsLimiterHold", AssignerRegularity.Global, 0, 0,
                DisplayAs.Milliseconds, 0.0, 0.0, 1000.0, null, false);
            limiterHold.AddLegends(StandardLegends.DynHoldLegends);
            limiterHold.SetBaseColour(LedColourType.Red, true);

            var limiterAutoMakeUp = new ReadonlyLedAssignerFunction("DynamicsLimiterAutoMakeUp", AssignerRegularity.Global, 0, 0,
                LedStatus.Off, null, LedColourType.None);
            limiterAutoMakeUp.AddLegends(StandardLegends.DynAutoMakeUpGainLegends);
            limiterAutoMakeUp.SetBaseColour(LedColourType.Red, true);

            var limiterLookaheadDelay = new ReadonlyRealAssignerFunction("DynamicsLimiterLookaheadDelay", AssignerRegularity.Global, 0, 0,
                DisplayAs.Milliseconds, 0.0, 0.0, 10.0, null, false);
            limiterLookaheadDelay.AddLegends(StandardLegends.DelayLegends);
            limiterLookaheadDelay.SetBaseColour(LedColourType.Red, true);

            var deesserKnee = new ReadonlyRealAssignerFunction("DynamicsDeEsserKnee", AssignerRegularity.Global, 0, 0,
                DisplayAs.Decibels, 3.0, 3.0, 3.0, null, false);
            deesserKnee.AddLegends(StandardLegends.DynKneeLegends);
            deesserKnee.SetBaseColour(LedColourType.Orange, true);

            var deesserFilterIn = new ReadonlyLedAssignerFunction("DynamicsDeEsserFilterIn", AssignerRegularity.Global, 0, 0,
                LedStatus.On, null, LedColourType.None);
            deesserFilterIn.AddLegends(StandardLegends.DynFiltersInLegends);
            deesserFilterIn.SetBaseColour(LedColourType.Orange, true);
        }

        /// <summary>
        /// Builds every control section by section (comp, limiter, de-esser, gate), then the three
        /// reset functions. It then brings validity, make-up, the knee display and the filter
        /// graphs into line with the current control values. objName prefixes every function name,
        /// so each section's names read objName + "Comp", "Limiter", "DeEsser" or "Gate" +
        /// parameter.
        /// </summary>
        protected DialogDictionary(string objName, AssignerRegularity regularity, int regular, AutoSection autoSection, bool addAccess,
            LineTable compLinkBusContext, LineTable gateLinkBusContext,
            int sectionBase) : base(regularity, regular, autoSection, LedColourType.Red, stereoLinkingEnabled)
        {
            #region Compressor / Limiter

            // Stored with no LED colour and added to compFunctions by hand, since
            // StoreCompFunction is not used for it.
            StoreFunction(lookaheadDelay = new VectorStream(objName + "LookaheadDelay", regularity, regular, 0,
                this), null);
            compFunctions.Add(lookaheadDelay);

            var compObjName = objName + "Comp";
            StoreCompFunction(compIn = new PathResolver(compObjName + "In", regularity, regular, 0, addAccess,
                this));
            StoreCompFunction(compUseExtKey = new SymbolSet(compObjName + "UseExtKey", regularity, regular, 0, this));
            StoreCompFunction(compFilterIn = new PageEventArgs(compObjName + "FilterIn", regularity, regular, 0,
                this));
            StoreCompFunction(compFilterBandwidth = new StubDictionary(compObjName + "FilterBandwidth",
                regularity, regular, 0, this));
            StoreCompFunction(compFilterType = new BitmapCollection(compObjName + "FilterType", regularity, regular, 0,
                this));
            StoreCompFunction(compFilterFreq = new SolutionResolver(compObjName + "FilterFreq", regularity,
                regular, 0, this));
            StoreCompFunction(compPeakMode = new PackageInfo(compObjName + "PeakMode", regularity, regular, 0, this));
            StoreCompFunction(compThreshold = new ProcessList(compObjName + "Threshold", regularity, regular, 0, this));
            StoreCompFunction(compRatio = new PaneDesigner(compObjName + "Ratio", regularity, regular, 0, this));
            StoreCompFunction(compKnee = new ProjectStream(compObjName + "Knee", regularity, regular, 0, this));
            StoreCompFunction(compAttack = new AssemblyManager(compObjName + "Attack", regularity, regular, 0, this));
            StoreCompFunction(compHold = new NetworkDictionary(compObjName + "Hold", regularity, regular, 0, this));
            StoreCompFunction(compRelease = new MenuScope(compObjName + "Release", regularity, regular, 0, this));
            StoreCompFunction(compMakeUp = new VectorLoader(compObjName + "MakeUp", regularity, regular, 0, this));
            StoreCompFunction(compAutoMakeUp = new ControlEditor(compObjName + "AutoMakeUp", regularity, regular, 0,
                this));

            // Each filter type function drops its section-colour condition, then gets a cycle
            // switch plus one direct switch per type in its sync list.
            compFilterType.UnregisterCondition(LedColourType.Red);
            CreateFilterTypeSwitches(compFilterType, BitmapCollection.syncObjectMap);

            // Link bus grouping is offered only for slave regularities. SelectQueue starts true,
            // and SaveStub turns it off while de-esser mode is on.
            if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                compGroupAccess = new CompGroupAccess(this);
                compLinkBusSelection = new AssemblyList(compLinkBusContext, compGroupAccess) { SelectQueue = true };
            }

            // compLinkBusSelection is null here for non-slave regularities.
            StoreCompFunction(compLinkBus = new TemplateContext(compObjName + "LinkBus", regularity, regular, 0,
                AutoSection, managerSet, compLinkBusSelection));
            // Adds one RealToSwitch for each value 0 to managerSet onto the link bus function.
            CreateLinkBusSwitches(compLinkBus, sectionBase);

            // The key solo ConditionType is stored through StoreCompFunction, so it joins the Comp
            // reset list with a Yellow LED. Slot 1 is the process output it resolves.
            compKeySolo = new KeySoloBookmark(this, compObjName + "KeySolo", regularity, regular, 0,
                CompKeySoloLegends, 1, StoreCompFunction);

            // adaptor left dangling to self-register with its controlled assigner function.
            new LatchToMomentarySwitch(compObjName + "KeySolo", Regularity, Regular, 0, compObjName + "MomentaryKeySolo",
                true, null);

            // Meter index 0 with a gain reduction display; the gate meters below use indices 1 and
            // 2.
            StoreAssignerFunction(
                compGainMeter = new GroupService(compObjName + "DeEsserGainMeter", regularity, regular, 0, this,
                    null, 0, DisplayAs.GainReduction), LedColourType.Red);

            StoreAssignerFunction(compFilterGraph = new BitmapConverter(compObjName + "FilterGraph", regularity, regular, 0, 2), LedColourType.Red);

            // Limiter controls also go into compFunctions because they drive the same Comp
            // section, so they are reset together with the comp.
            var limObjName = objName + "Limiter";
            StoreCompFunction(limiterMode = new CommandToken(limObjName + "Mode", regularity, regular, 0,
                this));
            StoreCompFunction(limiterUseExtKey = new ClientStack(limObjName + "UseExtKey", regularity, regular, 0,
                this));
            StoreCompFunction(limiterFilterIn = new ConnectionStack(limObjName + "FilterIn", regularity, regular, 0,
                this));
            StoreCompFunction(limiterFilterBandwidth = new StubDictionary(limObjName + "FilterBandwidth", regularity, regular, 0,
                this));
            StoreCompFunction(limiterFilterType = new DriveLoader(limObjName + "FilterType", regularity, regular, 0,
                this));
            StoreCompFunction(limiterFilterFreq = new SymbolOptions(limObjName + "FilterFreq", regularity, regular, 0,
                this));
            StoreCompFunction(limiterThreshold = new BuilderInvoker(limObjName + "Threshold", regularity, regular, 0,
                this));
            StoreCompFunction(limiterRelease = new AssistantStream(limObjName + "Release", regularity, regular, 0,
                this));
            StoreCompFunction(limiterMakeUp = new MenuItemTable(limObjName + "MakeUp", regularity, regular, 0,
                this));

            limiterFilterType.UnregisterCondition(LedColourType.Red);
            CreateFilterTypeSwitches(limiterFilterType, DriveLoader.syncObjectMap);

            StoreAssignerFunction(limiterFilterGraph = new BitmapConverter(limObjName + "FilterGraph", regularity, regular, 0,
                2), LedColourType.Red);

            // Must run after limiterMode, both threshold controls and both make-up controls exist,
            // because the forwarders take their assigner ids.
            CreateLimiterForwarders(objName, regularity, regular);

            #endregion

            #region DeEsser

            var dsrObjName = objName + "DeEsser";
            StoreFunction(deesserMode = new MethodEditor(dsrObjName + "Mode", regularity, regular, 0, this), LedColourType.Orange);
            // StoreDeEsserFunction already defaults to Orange, so the explicit colour on these
            // calls changes nothing.
            StoreDeEsserFunction(deesserIn = new RegistryResolver(dsrObjName + "In", regularity, regular, 0, addAccess, this),
                LedColourType.Orange);
            StoreDeEsserFunction(deesserFilterBandwidth = new DeploymentAttribute(dsrObjName + "FilterBandwidth", regularity, regular, 0, this), LedColourType.Orange);
            StoreDeEsserFunction(deesserFilterType = new ClientDictionary(dsrObjName + "FilterType", regularity, regular, 0, this), LedColourType.Orange);
            StoreDeEsserFunction(deesserFilterFreq = new DiskType(dsrObjName + "FilterFreq", regularity, regular, 0, this), LedColourType.Orange);
            StoreDeEsserFunction(deesserPeakMode = new ReferenceType(dsrObjName + "PeakMode", regularity, regular, 0, this), LedColourType.Orange);
            StoreDeEsserFunction(deesserThreshold = new ProjectDesigner(dsrObjName + "Threshold", regularity, regular, 0, this), LedColourType.Orange);
            StoreDeEsserFunction(deesserRatio = new DialogSerializer(dsrObjName + "Ratio", regularity, regular, 0, this), LedColourType.Orange);
            StoreDeEsserFunction(deesserSplitMode = new ContextInfo(dsrObjName + "SplitMode", regularity, regular, 0, this), LedColourType.Orange);

            // Press-and-hold adaptor targeting the de-esser mode function. Like the key solo
            // adaptors, it is not kept in a field.
            new PressHoldSwitch(dsrObjName + "Mode", regularity, regular, 0, AssignerFunctionLocation.InPatch, "PressHold." + dsrObjName + "Mode", false, false, null, null);

            deesserFilterType.UnregisterCondition(LedColourType.Orange);
            CreateFilterTypeSwitches(deesserFilterType, ClientDictionary.syncObjectMap);

            StoreAssignerFunction(deesserFilterGraph = new BitmapConverter(dsrObjName + "FilterGraph", regularity, regular, 0, 2), LedColourType.Orange);

            #endregion

            #region Gate

            var gatObjName = objName + "Gate";
            // Gate functions carry Coral, which is also the StoreGateFunction default.
            StoreGateFunction(gateIn = new ProjectManager(gatObjName + "In", regularity, regular, 0, addAccess, this), LedColourType.Coral);
            StoreGateFunction(gateUseExtKey = new MenuStream(gatObjName + "UseExtKey", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateFilterIn = new CommandService(gatObjName + "FilterIn", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateFilterBandwidth = new StoreCollection(gatObjName + "FilterBandwidth", regularity, regular, 0,
                this), LedColourType.Coral);
            StoreGateFunction(gateFilterType = new ProjectTable(gatObjName + "FilterType", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateFilterFreq = new TemplateTable(gatObjName + "FilterFreq", regularity, regular, 0,
                this), LedColourType.Coral);
            StoreGateFunction(gatePeakMode = new ViewProvider(gatObjName + "PeakMode", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateThreshold = new ReferenceOptions(gatObjName + "Threshold", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateKnee = new AssistantStack(gatObjName + "Knee", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateAttack = new ComponentStream(gatObjName + "Attack", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateHold = new BitmapSite(gatObjName + "Hold", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateRelease = new DeviceProvider(gatObjName + "Release", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateRange = new ActivatorContext(gatObjName + "Range", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateExpanderMode = new ActivatorList(gatObjName + "ExpanderMode", regularity, regular, 0, this), LedColourType.Coral);
            StoreGateFunction(gateInvertMode = new ActivityToken(gatObjName + "InvertMode", regularity, regular, 0, this), LedColourType.Coral);

            // The display range is 2 to 20, from Math.Min and Math.Max of the two ratios, and it
            // starts at the gate ratio of 20. It is a plain assigner function, so it is not in the
            // Gate reset list.
            StoreAssignerFunction(gateRatio = new ReadonlyRealAssignerFunction(gatObjName + "Ratio", regularity, regular, 0,
                DisplayAs.Ratio, GateRatio, Math.Min(ExpanderRatio, GateRatio), Math.Max(ExpanderRatio, GateRatio), null, false),
                LedColourType.Coral);

            gateFilterType.UnregisterCondition(LedColourType.Coral);
            CreateFilterTypeSwitches(gateFilterType, ProjectTable.syncObjectMap);

            if (AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                gateGroupAccess = new GateGroupAccess(this);
                gateLinkBusSelection = new AssemblyList(gateLinkBusContext, gateGroupAccess) { SelectQueue = true };
            }

            // Built first and stored separately, unlike compLinkBus, but it still lands in
            // gateFunctions through StoreGateFunction.
            gateLinkBus = new TemplateContext(gatObjName + "LinkBus", regularity, regular, 0,
                AutoSection, managerSet, gateLinkBusSelection);
            StoreGateFunction(gateLinkBus, LedColourType.Coral);
            CreateLinkBusSwitches(gateLinkBus, sectionBase);

            // The gate key solo resolves process output slot 2 and joins the Gate reset list.
            gateKeySolo = new KeySoloBookmark(this, gatObjName + "KeySolo", regularity, regular, 0,
                GateKeySoloLegends, 2, StoreGateFunction);

            // adaptor left dangling to self-register with its controlled assigner function.
            new LatchToMomentarySwitch(gatObjName + "KeySolo", Regularity, Regular, 0,
                gatObjName + "MomentaryKeySolo", true, null);

            StoreAssignerFunction(
                gateGainMeter = new GroupService(gatObjName + "GainMeter", regularity, regular, 0, this,
                    null, 1, DisplayAs.GainReduction), LedColourType.Coral);

            StoreAssignerFunction(
                gateStatusMeter = new GroupService(gatObjName + "StatusMeter", regularity, regular, 0, this,
                    null, 2, DisplayAs.GainReduction), LedColourType.Coral);

            StoreAssignerFunction(gateFilterGraph = new BitmapConverter(gatObjName + "FilterGraph", regularity, regular, 0, 2), LedColourType.Coral);

            #endregion

            // Both selections are passed even when they are null for non-slave regularities.
            DisconnectFile(new List<AssemblyList> { compLinkBusSelection, gateLinkBusSelection });

            // Each reset function receives the list gathered above. A control belongs to a reset
            // only if it was stored through the matching Store helper or added by hand.
            StoreFunction(new SelectiveResetGenericFunction(
                    objName + "CompReset",
                    regularity,
                    regular,
                    0,
                    compFunctions,
                    new[] { "Rset", "Reset", "Reset Comp" }), LedColourType.Red);

            StoreFunction(new SelectiveResetGenericFunction(
                    objName + "GateReset",
                    regularity,
                    regular,
                    0,
                    gateFunctions,
                    new[] { "Rset", "Reset", "Reset Gate" }), LedColourType.Coral);

            StoreFunction(new SelectiveResetGenericFunction(
                    objName + "DeEsserReset",
                    regularity,
                    regular,
                    0,
                    deesserFunctions,
                    new[] { "Rset", "Reset", "Reset DeEsser" }), LedColourType.Orange);

            // ConfigureCompSection also runs ConfigureCompMakeUp, and ConfigureGateSection runs
            // ConfigureGateKnee. SaveDevice then applies the make-up display and make-up write for
            // the current auto make-up state.
            ConfigureCompSection();
            ConfigureGateSection();
            SaveDevice();
            ConfigureGateKnee();

            // Format info may not exist yet. The callback subscribes to format changes once it
            // does.
            CallWhenFormatComponentInfoReady(OnFormatComponentInfoReady);
            // Every sample-rate change recomputes the coefficients of all four filter graphs.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;

            // Initial graph state: the enable comes from the In and FilterIn switches, and the
            // coefficients from the current type, frequency and bandwidth.
            UpdateCompFilterGraphEnable();
            UpdateCompFilterGraph();
            UpdateLimiterFilterGraphEnable();
            UpdateLimiterFilterGraph();
            UpdateGateFilterGraphEnable();
            UpdateGateFilterGraph();
            UpdateDeEsserFilterGraphEnable();
            UpdateDeEsserFilterGraph();
        }

        #endregion

        #region Static members

        /// <summary>
        /// Builds managerSet + 1 legend sets. Index 0 is the off legend, and index i is formatted
        /// with i + sectionBase. For example, with sectionBase 32, entry 1 shows bus 33 and entry
        /// 32 shows bus 64.
        /// </summary>
        private static string[][] GetLinkBusLegends(int sectionBase)
        {
            var legends = new string[managerSet + 1][];
            for (int i = 0; i <= managerSet; i++)
            {
                int linkBus = i + sectionBase;
                legends[i] = i == 0 ? LinkBusOffLegends : LinkBusLegendCache.GetLegends(new object[] { linkBus });
            }
            return legends;
        }

        #endregion

        #region Instance members and properties

        /// <summary>
        /// The attached process, held in the base field wrapperEnabled. It is null when nothing is
        /// attached, or when that field holds another type, because of the as cast. The writers
        /// below access it under the previousSession lock.
        /// </summary>
        private DynamicsProcess CompressorLimiter
        {
            get { return wrapperEnabled as DynamicsProcess; }
            set { wrapperEnabled = value; }
        }

        /// <summary>
        /// Fixed port counts reported to the base block: three outputs and two inputs.
        /// </summary>
        public override int NumOutputs
        {
            get { return 3; }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Stores the function with the base block and records it for the Comp reset. A null colour
        /// is passed through unchanged.
        /// </summary>
        private void StoreCompFunction(GenericFunction newFunction, LedColourType? ledColour = null)
        {
            StoreFunction(newFunction, ledColour);
            compFunctions.Add(newFunction);
        }

        private void StoreGateFunction(GenericFunction newFunction, LedColourType? ledColour = LedColourType.Coral)
        {
            StoreFunction(newFunction, ledColour);
            gateFunctions.Add(newFunction);
        }

        private void StoreDeEsserFunction(GenericFunction newFunction, LedColourType? ledColour = LedColourType.Orange)
        {
            StoreFunction(newFunction, ledColour);
            deesserFunctions.Add(newFunction);
        }

        /// <summary>
        /// Each forwarding function maps the limiter mode LED to an index into its target list: Off
        /// gives 0, the comp control, and On gives 1, the limiter control. A single threshold or
        /// make-up assignment therefore follows whichever section is active.
        /// </summary>
        private void CreateLimiterForwarders(string objName, AssignerRegularity regularity, int regular)
        {
            new FunctionForwardingAssignerFunction<LedValueEventArgs>(objName + "CompLimiterThreshold", regularity, regular, 0,
                limiterMode.GenericAssignerFunction.Id, AssignerFunctionLocation.InPatch,
                args => args.LedStatus == LedStatus.On ? 1 : 0, AssignerFunctionLocation.InPatch,
                new[] { compThreshold.GenericAssignerFunction.Id, limiterThreshold.GenericAssignerFunction.Id });

            new FunctionForwardingAssignerFunction<LedValueEventArgs>(objName + "CompLimiterMakeUp", regularity, regular, 0,
                limiterMode.GenericAssignerFunction.Id, AssignerFunctionLocation.InPatch,
                args => args.LedStatus == LedStatus.On ? 1 : 0, AssignerFunctionLocation.InPatch,
                new[] { compMakeUp.GenericAssignerFunction.Id, limiterMakeUp.GenericAssignerFunction.Id });
        }

        /// <summary>
        /// Runs once format info is available. It calls OnFormatComponentChanged at once so the
        /// state matches the current format before the first change event.
        /// </summary>
        private void OnFormatComponentInfoReady()
        {
            if (FormatComponentInfo != null)
            {
                FormatComponentInfo.FormatComponentChangedEvent += OnFormatComponentChanged;
                OnFormatComponentChanged();
            }
        }

        /// <summary>
        /// True only when linking is enabled and the format component is stereo. A null format
        /// component gives false.
        /// </summary>
        private bool IsStereoLinked
        {
            get
            {
                return stereoLinkingEnabled && FormatComponent != null &&
                       FormatComponent.ComponentType == FormatComponentType.Stereo;
            }
        }

        /// <summary>
        /// Link bus selections clear their store unless the block is stereo linked. Both sidechain
        /// mutes are then rewritten, because they depend on the same flag.
        /// </summary>
        private void OnFormatComponentChanged()
        {
            if (compLinkBusSelection != null)
            {
                compLinkBusSelection.ClearStore = !IsStereoLinked;
            }
            if (gateLinkBusSelection != null)
            {
                gateLinkBusSelection.ClearStore = !IsStereoLinked;
            }
            UpdateCompSidechainMute();
            UpdateGateSidechainMute();
        }

        /// <summary>
        /// Yields the three In functions in gate, comp, de-esser order.
        /// </summary>
        public override IEnumerable<DiskEventArgs> OpenView()
        {
            yield return gateIn;
            yield return compIn;
            yield return deesserIn;
        }

        /// <summary>
        /// Creates a cycle switch named after the function plus "Cycle" that steps through
        /// filterTypes. It then creates one direct switch per type named after the function plus
        /// its suffix; for example, BandPass gets the name plus ".BandPass" and the legends "BP"
        /// and "Band Pass".
        /// </summary>
        private void CreateFilterTypeSwitches(EnumGenericFunction<DynamicsFilterType> filterTypeFunction,
            List<DynamicsFilterType> filterTypes)
        {
            var assignerFunction = filterTypeFunction.GenericAssignerFunction;
            new EnumToSwitch<DynamicsFilterType>(assignerFunction.Id, assignerFunction.Name + "Cycle",
                StandardLegends.FilterTypeLegends, filterTypes, null, null, null, null, true, false);
            foreach (var filterType in filterTypes)
            {
                var switchInfo = FilterTypeSwitches[filterType];
                new EnumToSwitch<DynamicsFilterType>(assignerFunction.Id, assignerFunction.Name + switchInfo.Item1,
                    switchInfo.Item2, filterType, null, null, true, false);
            }
        }

        /// <summary>
        /// Creates one RealToSwitch per link bus value 0 to managerSet, named after the function
        /// plus "." + i. It carries value i and the legends built for that entry, so ".0" is off
        /// and ".5" selects bus sectionBase + 5.
        /// </summary>
        private void CreateLinkBusSwitches(TemplateContext linkBus, int sectionBase)
        {
            string[][] legends = GetLinkBusLegends(sectionBase);
            var assignerFunction = linkBus.GenericAssignerFunction;
            for (int i = 0; i <= managerSet; i++)
            {
                new RealToSwitch(assignerFunction.Name, assignerFunction.Regularity, assignerFunction.Regular,
                    assignerFunction.Index, assignerFunction.Name + "." + i, legends[i], i, null, null, 1e-07,
                    null, null, false);
            }
        }

        /// <summary>
        /// Notifies Update subscribers of both group access helpers, when they exist, after the
        /// process is attached or released.
        /// </summary>
        private void RaiseGroupAccessUpdates()
        {
            if (compGroupAccess != null)
            {
                compGroupAccess.ClearView();
            }
            if (gateGroupAccess != null)
            {
                gateGroupAccess.ClearView();
            }
        }

        /// <summary>
        /// Attaches the process under the lock, then notifies group access subscribers and rewrites
        /// both sidechain mutes outside it. Both mute writers take the lock again themselves.
        /// </summary>
        protected sealed override void UncheckXmlFile()
        {
            lock (previousSession)
            {
                CompressorLimiter = CleanDatabase();
            }
            RaiseGroupAccessUpdates();
            UpdateCompSidechainMute();
            UpdateGateSidechainMute();
        }

        /// <summary>
        /// Hands the process to UpdateDirectory and clears the reference in one locked step, so no
        /// writer holding the lock sees a released process. When nothing is attached, nothing is
        /// handed back.
        /// </summary>
        protected sealed override void ChangeConnection()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    UpdateDirectory(CompressorLimiter);
                    CompressorLimiter = null;
                }
            }
            RaiseGroupAccessUpdates();
        }

        /// <summary>
        /// Base work runs first; then the three meters refresh their source info.
        /// </summary>
        public override void DisableDatabase()
        {
            base.DisableDatabase();
            compGainMeter.UpdateMeterSourceInfo();
            gateGainMeter.UpdateMeterSourceInfo();
            gateStatusMeter.UpdateMeterSourceInfo();
        }

        /// <summary>
        /// Makes the control read-only but visible: the input is invalid, the display is forced to
        /// initialValue, and the output is valid.
        /// </summary>
        private void ForceReadOnlyDisplay(GenericFunction foregroundFunction, ValueEventArgs initialValue)
        {
            foregroundFunction.GenericAssignerFunction.SetInputValidity(InputValidity.Invalid, true);

            foregroundFunction.GenericAssignerFunction.ForceDisplay(initialValue);
            foregroundFunction.GenericAssignerFunction.SetOutputValidity(OutputValidity.Valid, true);
        }

        /// <summary>
        /// Undoes ForceReadOnlyDisplay by clearing the forced value and making the function fully
        /// valid again.
        /// </summary>
        private void RestoreDisplay(GenericFunction foregroundFunction)
        {
            foregroundFunction.GenericAssignerFunction.ForceDisplay(null);
            foregroundFunction.GenericAssignerFunction.SetValidity(true);
        }

        /// <summary>
        /// Converts a bandwidth in octaves to Q as 1 / (2 sinh(ln2 / 2 × N)). For N = 1,
        /// sinh(0.3466) ≈ 0.3536, so Q ≈ 1 / 0.7071 ≈ 1.414. For N = 2, sinh(0.6931) = 0.75 and Q ≈
        /// 0.667. It is used for the band-pass and band-stop graph stages.
        /// </summary>
        private static double CalcSeriesQQuadrant(double numOctaves)
        {
            return 1 / (2.0 * Math.Sinh(Math.Log(2.0) / 2.0 * numOctaves));
        }

        /// <summary>
        /// Builds two biquad stages for a filter graph and writes them as stages 0 and 1. The slope
        /// comes from the pair: 12 dB types use the first-order section in both stages, 18 dB types
        /// pair a first-order section with a second-order Q 0.7071 one, and 24 dB types repeat the
        /// second-order section. Band types repeat one section whose Q comes from the bandwidth.
        /// </summary>
        private void UpdateFilterGraphFunctionBiquads(BitmapConverter filterGraph, DynamicsDspFilterType dspFilterType,
            double freq, double bwOctave)
        {
            BiquadCoeffs[] coeffs = new BiquadCoeffs[2];

            switch (dspFilterType)
            {
                case DynamicsDspFilterType.LowPass12:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.FirstOrderLpf, freq, 0.0, 0.0), true);
                    break;
                case DynamicsDspFilterType.LowPass18:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.FirstOrderLpf, freq, 0.0, 0.0), true);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderLpf, freq, 0.0, QuadrantMagnitude), false);
                    break;
                case DynamicsDspFilterType.LowPass24:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderLpf, freq, 0.0, QuadrantMagnitude), false);
                    break;
                case DynamicsDspFilterType.HighPass12:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.FirstOrderHpf, freq, 0.0, 0.0), true);
                    break;
                case DynamicsDspFilterType.HighPass18:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.FirstOrderHpf, freq, 0.0, 0.0), true);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderHpf, freq, 0.0, QuadrantMagnitude), false);
                    break;
                case DynamicsDspFilterType.HighPass24:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderHpf, freq, 0.0, QuadrantMagnitude), false);
                    break;
                case DynamicsDspFilterType.BandPass:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderBandPass, freq, 0.0,
                            CalcSeriesQQuadrant(bwOctave)), true);
                    break;
                case DynamicsDspFilterType.BandStop:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderBandStop, freq, 0.0,
                            CalcSeriesQQuadrant(bwOctave)), true);
                    break;
                // Second-order crossover types use one Q 0.5 section followed by a flat second
                // stage.
                case DynamicsDspFilterType.CrossOverLowPass2:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderLpf, freq, 0.0, 1.0 / 2.0), false);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.Flat, 0.0, 0.0, 0.0), false);
                    break;
                case DynamicsDspFilterType.CrossOverHighPass2:
                    coeffs[0] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderHpf, freq, 0.0, 1.0 / 2.0), false);
                    coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.Flat, 0.0, 0.0, 0.0), false);
                    // Only the high-pass crossover and the band-pass crossover negate CoeffE on
                    // stage 1.
                    coeffs[1].CoeffE *= -1.0;
                    break;
                case DynamicsDspFilterType.LowPass18Butterworth:
                    // Third-order Butterworth sections come from the calculator, and the first two
                    // returned sections become the two stages.
                    BiquadCoeffs[] coeffsBW18LP = BiquadCoeffCalculator.CalcLowPassButterworthCoeffs(3, freq);
                    coeffs[0] = coeffsBW18LP[0];
                    coeffs[1] = coeffsBW18LP[1];
                    break;
                case DynamicsDspFilterType.HighPass18Butterworth:
                    BiquadCoeffs[] coeffsBW18HP = BiquadCoeffCalculator.CalcHighPassButterworthCoeffs(3, freq);
                    coeffs[0] = coeffsBW18HP[0];
                    coeffs[1] = coeffsBW18HP[1];
                    break;
                // The Sqrt2 crossover types draw like the 24 dB filters: the same Q 0.7071
                // second-order section in both stages.
                case DynamicsDspFilterType.CrossOverLowPass2Sqrt2:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderLpf, freq, 0.0, QuadrantMagnitude), false);
                    break;
                case DynamicsDspFilterType.CrossOverHighPass2Sqrt2:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderHpf, freq, 0.0, QuadrantMagnitude), false);
                    break;
                case DynamicsDspFilterType.CrossOverBandPass4:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderBandPass, freq, 0.0, CalcSeriesQQuadrant(bwOctave)), false);
                    coeffs[1].CoeffE *= -1.0;
                    break;
                case DynamicsDspFilterType.CrossOverBandStop4:
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.SecondOrderBandStop, freq, 0.0, CalcSeriesQQuadrant(bwOctave)), false);
                    break;
                default:
                    // Any other type logs an error and draws a flat response instead of throwing.
                    ClearPlugin().TraceEvent(TraceEventType.Error, 0,
                        "UpdateFilterGraphFunctionBiquads: Unsupported filter type {0}", dspFilterType);
                    coeffs[0] = coeffs[1] = BiquadCoeffCalculator.GetCoeffs(
                        new BiquadParams(BiquadMode.Flat, freq, 0.0, 0.0), false);
                    break;
            }
            filterGraph.SearchAssembly(0, coeffs[0], freq, false);
            filterGraph.SearchAssembly(1, coeffs[1], freq, true);
        }

        /// <summary>
        /// Only the coefficients are recomputed; graph enable state is left as it is.
        /// </summary>
        void OnSampleRateChanged(object sender, EventArgs e)
        {
            UpdateCompFilterGraph();
            UpdateLimiterFilterGraph();
            UpdateGateFilterGraph();
            UpdateDeEsserFilterGraph();
        }

        #region Write methods

        /// <summary>
        /// The comp sidechain is muted only when the block is stereo linked and not in de-esser
        /// mode. The method does nothing while no process is attached.
        /// </summary>
        private void UpdateCompSidechainMute()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.MuteSidechain = IsStereoLinked && !IsDeEsserMode;
                }
            }
        }

        /// <summary>
        /// The gate sidechain mute follows stereo linking alone; de-esser mode does not affect it.
        /// </summary>
        private void UpdateGateSidechainMute()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.MuteSidechain = IsStereoLinked;
                }
            }
        }

        /// <summary>
        /// Lookahead is 0 in limiter mode, otherwise the comp lookahead control narrowed from
        /// double to float.
        /// </summary>
        public void SplitMemory()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.LookaheadDelayMs = IsLimiterMode
                        ? 0.0F
                        : (float)lookaheadDelay.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value LookaheadDelayMs={2}",
                        Regularity, Regular, CompressorLimiter.LookaheadDelayMs);
                }
            }
        }

        /// <summary>
        /// Comp bandwidth is editable only in comp mode, meaning neither de-esser nor limiter, with
        /// the BandPass filter type. DisconnectSelection, FindDockingPane and DeleteIcon apply the
        /// same rule to the limiter, gate and de-esser bandwidths.
        /// </summary>
        public void DetachBitmap()
        {
            compFilterBandwidth.GenericAssignerFunction.SetValidity(!IsDeEsserMode && !IsLimiterMode &&
                                                                    compFilterType.CurrentEnumValue.EnumValue ==
                                                                    DynamicsFilterType.BandPass);
        }

        public void DisconnectSelection()
        {
            limiterFilterBandwidth.GenericAssignerFunction.SetValidity(!IsDeEsserMode && IsLimiterMode &&
                                                                       limiterFilterType.CurrentEnumValue.EnumValue ==
                                                                       DynamicsFilterType.BandPass);
        }

        public void FindDockingPane()
        {
            gateFilterBandwidth.GenericAssignerFunction.SetValidity(!IsDeEsserMode &&
                                                                    gateFilterType.CurrentEnumValue.EnumValue ==
                                                                    DynamicsFilterType.BandPass);
        }

        public void DeleteIcon()
        {
            deesserFilterBandwidth.GenericAssignerFunction.SetValidity(IsDeEsserMode &&
                                                                       deesserFilterType.CurrentEnumValue.EnumValue ==
                                                                       DynamicsFilterType.BandPass);
        }

        /// <summary>
        /// Mode precedence is de-esser, then limiter, then comp, so exactly one of the three flags
        /// is true. For example, limiter and de-esser both on give deesserOn true, limiterOn false
        /// and compOn false.
        /// </summary>
        private void ConfigureCompSection()
        {
            var deesserOn = IsDeEsserMode;
            var limiterOn = IsLimiterMode && !deesserOn;
            var compOn = !(deesserOn || limiterOn);

            lookaheadDelay.GenericAssignerFunction.SetValidity(compOn);
            compUseExtKey.GenericAssignerFunction.SetValidity(compOn);
            compFilterIn.GenericAssignerFunction.SetValidity(compOn);
            DetachBitmap();
            compFilterType.GenericAssignerFunction.SetValidity(compOn);
            compFilterFreq.GenericAssignerFunction.SetValidity(compOn);
            compPeakMode.GenericAssignerFunction.SetValidity(compOn);
            compThreshold.GenericAssignerFunction.SetValidity(compOn);
            compRatio.GenericAssignerFunction.SetValidity(compOn);
            compKnee.GenericAssignerFunction.SetValidity(compOn);
            compAttack.GenericAssignerFunction.SetValidity(compOn);
            compHold.GenericAssignerFunction.SetValidity(compOn);
            compRelease.GenericAssignerFunction.SetValidity(compOn);
            compAutoMakeUp.GenericAssignerFunction.SetValidity(compOn);
            compFilterGraph.SetValidity(compOn);

            limiterUseExtKey.GenericAssignerFunction.SetValidity(limiterOn);
            limiterFilterIn.GenericAssignerFunction.SetValidity(limiterOn);
            DisconnectSelection();
            limiterFilterType.GenericAssignerFunction.SetValidity(limiterOn);
            limiterFilterFreq.GenericAssignerFunction.SetValidity(limiterOn);
            limiterThreshold.GenericAssignerFunction.SetValidity(limiterOn);
            limiterRelease.GenericAssignerFunction.SetValidity(limiterOn);
            limiterMakeUp.GenericAssignerFunction.SetValidity(limiterOn);
            limiterFilterGraph.SetValidity(limiterOn);

            deesserIn.GenericAssignerFunction.SetValidity(deesserOn);
            DeleteIcon();
            deesserFilterType.GenericAssignerFunction.SetValidity(deesserOn);
            deesserFilterFreq.GenericAssignerFunction.SetValidity(deesserOn);
            deesserPeakMode.GenericAssignerFunction.SetValidity(deesserOn);
            deesserThreshold.GenericAssignerFunction.SetValidity(deesserOn);
            deesserRatio.GenericAssignerFunction.SetValidity(deesserOn);
            deesserSplitMode.GenericAssignerFunction.SetValidity(deesserOn);
            deesserFilterGraph.SetValidity(deesserOn);

            // Limiter mode, comp In and comp link bus stay usable in both comp and limiter modes;
            // only de-esser mode hides them.
            limiterMode.GenericAssignerFunction.SetValidity(!deesserOn);
            compIn.GenericAssignerFunction.SetValidity(!deesserOn);
            compLinkBus.GenericAssignerFunction.SetValidity(!deesserOn);

            // Make-up validity also depends on auto make-up, so it is set in its own method.
            ConfigureCompMakeUp();
        }

        /// <summary>
        /// Gate controls are valid unless de-esser mode is on. The knee is left to
        /// ConfigureGateKnee because it also depends on expander mode.
        /// </summary>
        private void ConfigureGateSection()
        {
            var gateOn = !IsDeEsserMode;

            gateIn.GenericAssignerFunction.SetValidity(gateOn);
            gateUseExtKey.GenericAssignerFunction.SetValidity(gateOn);
            gateFilterIn.GenericAssignerFunction.SetValidity(gateOn);
            FindDockingPane();
            gateFilterType.GenericAssignerFunction.SetValidity(gateOn);
            gateFilterFreq.GenericAssignerFunction.SetValidity(gateOn);
            gatePeakMode.GenericAssignerFunction.SetValidity(gateOn);
            gateThreshold.GenericAssignerFunction.SetValidity(gateOn);
            gateAttack.GenericAssignerFunction.SetValidity(gateOn);
            gateHold.GenericAssignerFunction.SetValidity(gateOn);
            gateRelease.GenericAssignerFunction.SetValidity(gateOn);
            gateRange.GenericAssignerFunction.SetValidity(gateOn);
            gateExpanderMode.GenericAssignerFunction.SetValidity(gateOn);
            gateInvertMode.GenericAssignerFunction.SetValidity(gateOn);
            gateLinkBus.GenericAssignerFunction.SetValidity(gateOn);
            gateRatio.SetValidity(gateOn);
            gateGainMeter.SetValidity(gateOn);
            gateStatusMeter.SetValidity(gateOn);
            gateFilterGraph.SetValidity(gateOn);
            gateKeySolo.SetValidity(gateOn);

            ConfigureGateKnee();
        }

        #region Clamped updates

        #region Clamped updates: Comp

        /// <summary>
        /// The shared Comp section's in state follows deesserIn in de-esser mode and compIn
        /// otherwise.
        /// </summary>
        public void ClearRegistry()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.InState = IsDeEsserMode
                        ? deesserIn.CurrentBoolValue.BoolValue
                        : compIn.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.InState={2}",
                        Regularity, Regular, CompressorLimiter.Comp.InState);
                }
            }
        }

        private bool IsLimiterMode
        {
            get { return limiterMode.CurrentBoolValue.BoolValue; }
        }

        /// <summary>
        /// Re-runs every Comp writer. Each picks its source from IsLimiterMode, so this brings the
        /// whole shared Comp section in line with the current mode. SaveDevice then refreshes the
        /// make-up display and write, and ConfigureCompSection the validity.
        /// </summary>
        public void ExitNetwork()
        {
            SplitMemory();
            EnableOutline();
            DisableSolution();
            SplitReference();
            EnableSolution();
            UnregisterSelection();
            HideServer();
            PrintProject();
            FreeCommand();
            OpenAspect();
            UpdateMethod();
            ResolveLine();
            ClearQueue();
            FreeAddin();
            SaveDevice();
            ConfigureCompSection();
        }

        /// <summary>
        /// compIn gates both the comp and the limiter graph enable, so both are refreshed before
        /// the Comp in state is rewritten.
        /// </summary>
        public void ChangeDomain()
        {
            UpdateCompFilterGraphEnable();
            UpdateLimiterFilterGraphEnable();
            ClearRegistry();
        }

        /// <summary>
        /// The external key follows the limiter switch in limiter mode and the comp switch
        /// otherwise. De-esser mode does not change the source here.
        /// </summary>
        public void EnableOutline()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.UseExternalKey = IsLimiterMode
                        ? limiterUseExtKey.CurrentBoolValue.BoolValue
                        : compUseExtKey.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Comp.UseExternalKey={2}", Regularity, Regular,
                        CompressorLimiter.Comp.UseExternalKey);
                }
            }
        }

        /// <summary>
        /// Picks the filter-in source and refreshes only the active section's graph enable before
        /// taking the lock.
        /// </summary>
        public void DisableSolution()
        {
            bool compFilterInStateVal;
            if (IsLimiterMode)
            {
                compFilterInStateVal = limiterFilterIn.CurrentBoolValue.BoolValue;
                UpdateLimiterFilterGraphEnable();
            }
            else
            {
                compFilterInStateVal = compFilterIn.CurrentBoolValue.BoolValue;
                UpdateCompFilterGraphEnable();
            }
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.FilterInState = compFilterInStateVal;

                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.FilterInState={2}",
                        Regularity, Regular, CompressorLimiter.Comp.FilterInState);
                }
            }
        }

        /// <summary>
        /// The limiter graph is shown only when both comp In and limiter filter In are on, because
        /// comp In is shared by the comp and the limiter.
        /// </summary>
        private void UpdateLimiterFilterGraphEnable()
        {
            limiterFilterGraph.IncreasePath(compIn.CurrentBoolValue.BoolValue &&
                                            limiterFilterIn.CurrentBoolValue.BoolValue, true);
        }

        private void UpdateCompFilterGraphEnable()
        {
            compFilterGraph.IncreasePath(compIn.CurrentBoolValue.BoolValue &&
                                         compFilterIn.CurrentBoolValue.BoolValue, true);
        }

        /// <summary>
        /// The UI filter type is mapped to the DSP enum by GetCompGateDspFilterType before drawing.
        /// </summary>
        private void UpdateLimiterFilterGraph()
        {
            UpdateFilterGraphFunctionBiquads(limiterFilterGraph,
                DynamicsProcess.GetCompGateDspFilterType(limiterFilterType.CurrentEnumValue.EnumValue),
                limiterFilterFreq.CurrentRealValue.RealValue, limiterFilterBandwidth.CurrentRealValue.RealValue);
        }

        private void UpdateCompFilterGraph()
        {
            UpdateFilterGraphFunctionBiquads(compFilterGraph,
                DynamicsProcess.GetCompGateDspFilterType(compFilterType.CurrentEnumValue.EnumValue),
                compFilterFreq.CurrentRealValue.RealValue, compFilterBandwidth.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Writes the mapped filter type, then redraws only the active section's graph outside the
        /// lock.
        /// </summary>
        public void SplitReference()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.DspFilterType = DynamicsProcess.GetCompGateDspFilterType(IsLimiterMode
                        ? limiterFilterType.CurrentEnumValue.EnumValue
                        : compFilterType.CurrentEnumValue.EnumValue);
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Comp.DspFilterType={2}", Regularity, Regular,
                        CompressorLimiter.Comp.DspFilterType);
                }
            }
            if (IsLimiterMode)
            {
                UpdateLimiterFilterGraph();
                return;
            }
            UpdateCompFilterGraph();
        }

        /// <summary>
        /// Frequency follows the same pattern: a locked write from the active section's control,
        /// then a redraw of that section's graph.
        /// </summary>
        public void EnableSolution()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.FilterFreqHz = IsLimiterMode
                        ? (float)limiterFilterFreq.CurrentRealValue.RealValue
                        : (float)compFilterFreq.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Comp.FilterFreqHz={2}", Regularity, Regular,
                        CompressorLimiter.Comp.FilterFreqHz);
                }
            }
            if (IsLimiterMode)
            {
                UpdateLimiterFilterGraph();
                return;
            }
            UpdateCompFilterGraph();
        }

        /// <summary>
        /// Bandwidth is written from the active section even when its control is invalid because
        /// the filter type is not BandPass.
        /// </summary>
        public void UnregisterSelection()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.FilterBandwidthOct = IsLimiterMode
                        ? (float)limiterFilterBandwidth.CurrentRealValue.RealValue
                        : (float)compFilterBandwidth.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Comp.FilterBandwidthOct={2}", Regularity, Regular,
                        CompressorLimiter.Comp.FilterBandwidthOct);
                }
            }
            if (IsLimiterMode)
            {
                UpdateLimiterFilterGraph();
                return;
            }
            UpdateCompFilterGraph();
        }

        /// <summary>
        /// Limiter mode forces the fixed limiter sidechain type. Otherwise the comp peak switch
        /// chooses Peak when on and Rms when off.
        /// </summary>
        public void HideServer()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.SidechainType = IsLimiterMode
                        ? limiterSidechainType
                        : compPeakMode.CurrentBoolValue.BoolValue
                            ? DynamicsCompSidechainType.Peak
                            : DynamicsCompSidechainType.Rms;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Comp.SidechainType={2}", Regularity, Regular,
                        CompressorLimiter.Comp.SidechainType);
                }
            }
        }

        public void PrintProject()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.ThresholdDb = IsLimiterMode
                        ? (float)limiterThreshold.CurrentRealValue.RealValue
                        : (float)compThreshold.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Comp.RelativeThresholdDb={2}", Regularity, Regular,
                        CompressorLimiter.Comp.ThresholdDb);
                }
                // Threshold feeds the auto make-up formula, so the make-up is recomputed here.
                // WriteCompMakeUp takes the same lock again, which a C# lock allows on the same
                // thread.
                WriteCompAutoMakeUp();
            }
        }

        public void FreeCommand()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    // Limiter mode writes the fixed LimiterRatio. The comp ratio also feeds auto
                    // make-up, hence the WriteCompAutoMakeUp call after it.
                    CompressorLimiter.Comp.Ratio = IsLimiterMode
                        ? LimiterRatio
                        : (float)compRatio.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.Ratio={2}",
                        Regularity, Regular, CompressorLimiter.Comp.Ratio);
                }
                WriteCompAutoMakeUp();
            }
        }

        /// <summary>
        /// Knee here, attack in UpdateMethod and hold in ResolveLine are all written as 0 in
        /// limiter mode, which has no per-instance control for them.
        /// </summary>
        public void OpenAspect()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.KneeDb = IsLimiterMode
                        ? 0.0F
                        : (float)compKnee.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.KneeDb={2}",
                        Regularity, Regular, CompressorLimiter.Comp.KneeDb);
                }
            }
        }

        public void UpdateMethod()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.AttackMs = IsLimiterMode
                        ? 0.0F
                        : (float)compAttack.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.AttackMs={2}",
                        Regularity, Regular, CompressorLimiter.Comp.AttackMs);
                }
            }
        }

        public void ResolveLine()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.HoldMs = IsLimiterMode
                        ? 0.0F
                        : (float)compHold.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.HoldMs={2}",
                        Regularity, Regular, CompressorLimiter.Comp.HoldMs);
                }
            }
        }

        /// <summary>
        /// Release is the one timing value for which the limiter has its own control.
        /// </summary>
        public void ClearQueue()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.ReleaseMs = IsLimiterMode
                        ? (float)limiterRelease.CurrentRealValue.RealValue
                        : (float)compRelease.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.ReleaseMs={2}",
                        Regularity, Regular, CompressorLimiter.Comp.ReleaseMs);
                }
            }
        }

        /// <summary>
        /// Single point for Comp.MakeUpGainDb writes, shared by the manual, limiter and auto
        /// make-up paths.
        /// </summary>
        private void WriteCompMakeUp(double makeUpdBValue)
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Comp.MakeUpGainDb = (float)makeUpdBValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Comp.MakeUpGainDb={2}",
                        Regularity, Regular, CompressorLimiter.Comp.MakeUpGainDb);
                }
            }
        }

        private bool IsCompAutoMakeUp
        {
            get { return compAutoMakeUp.CurrentBoolValue.BoolValue; }
        }

        /// <summary>
        /// Auto make-up is 0 unless the threshold is at or below -18 dB; a NaN threshold also gives
        /// 0 because the comparison fails. Otherwise it is (thr + 18) × (1/ratio − 1), clamped to
        /// ±36. For example, thr -30 and ratio 4 give -12 × -0.75 = 9 dB, and ratio 1 gives 0.
        /// </summary>
        private double GetCompAutoMakeUpGain()
        {
            var thrdB = compThreshold.CurrentRealValue.RealValue;
            var ratio = compRatio.CurrentRealValue.RealValue;

            if (!(thrdB <= -18.0))
            {
                return 0.0;
            }

            return RangeLimitHelper.RangeLimit((thrdB + 18.0) * (1.0 / ratio - 1.0), -36.0, 36.0);
        }

        /// <summary>
        /// Writes manual make-up: the limiter value in limiter mode, or the comp value when auto
        /// make-up is off. With comp auto make-up on it writes nothing, because WriteCompAutoMakeUp
        /// owns the value then.
        /// </summary>
        public void FreeAddin()
        {
            if (IsLimiterMode)
            {
                WriteCompMakeUp(limiterMakeUp.CurrentRealValue.RealValue);
                return;
            }
            if (!IsCompAutoMakeUp)
            {
                WriteCompMakeUp(compMakeUp.CurrentRealValue.RealValue);
            }
        }

        /// <summary>
        /// Auto make-up applies only to the comp; limiter mode ignores the switch.
        /// </summary>
        private bool IsCompAutoMakeUpActive()
        {
            return IsCompAutoMakeUp && !IsLimiterMode;
        }

        /// <summary>
        /// Computes the auto make-up, shows it on the make-up control as a forced display, and
        /// writes it to the process. It does nothing unless auto make-up is active.
        /// </summary>
        private void WriteCompAutoMakeUp()
        {
            if (IsCompAutoMakeUpActive())
            {
                double newMakeUpWriteVal = GetCompAutoMakeUpGain();

                compMakeUp.GenericAssignerFunction.ForceDisplay(new RealValueEventArgs(newMakeUpWriteVal));
                WriteCompMakeUp(newMakeUpWriteVal);
            }
        }

        /// <summary>
        /// When auto make-up is active, writes and shows the computed gain. When it is inactive,
        /// clears the forced display and writes the manual or limiter value. Either way, validity
        /// is then updated to match.
        /// </summary>
        public void SaveDevice()
        {
            if (IsCompAutoMakeUpActive())
            {
                WriteCompAutoMakeUp();
            }
            else
            {
                compMakeUp.GenericAssignerFunction.ForceDisplay(null);
                FreeAddin();
            }
            ConfigureCompMakeUp();
        }

        /// <summary>
        /// De-esser mode hides make-up entirely. Otherwise the output stays valid and the input is
        /// blocked while auto make-up drives the value, which leaves a read-only display.
        /// </summary>
        private void ConfigureCompMakeUp()
        {
            if (IsDeEsserMode)
            {
                compMakeUp.GenericAssignerFunction.SetValidity(false);
                return;
            }
            compMakeUp.GenericAssignerFunction.SetOutputValidity(OutputValidity.Valid, true);
            compMakeUp.GenericAssignerFunction.SetInputValidity(IsCompAutoMakeUpActive() ? InputValidity.Invalid : InputValidity.Valid, true);
        }

        #endregion

        #region Clamped updates: DeEsser

        private bool IsDeEsserMode
        {
            get { return deesserMode.CurrentBoolValue.BoolValue; }
        }

        /// <summary>
        /// Handles a de-esser mode change. It writes the mode, then the Comp in state (whose source
        /// switches), the sidechain mute, the gate status meter, the key solo legends and the
        /// validity of both sections.
        /// </summary>
        public void SaveStub()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsserMode = IsDeEsserMode;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsserMode={2}", Regularity, Regular,
                        CompressorLimiter.DeEsserMode);
                }
            }
            ClearRegistry();
            UpdateCompSidechainMute();
            UpdateGateStatusMeter();
            compKeySolo.ReplaceLegends(IsDeEsserMode ? DeEsserKeySoloLegends : CompKeySoloLegends);
            ConfigureCompSection();
            ConfigureGateSection();

            // In de-esser mode the comp link bus is dropped: the selection queue is turned off and
            // the read and write groups are set to the process's own Num. Leaving de-esser mode
            // turns the selection queue back on when one exists.
            if (IsDeEsserMode)
            {
                if (compLinkBusSelection != null)
                {
                    compLinkBusSelection.SelectQueue = false;
                }
                lock (previousSession)
                {
                    if (CompressorLimiter != null)
                    {
                        CompressorLimiter.Comp.ReadGroup = CompressorLimiter.Num;
                        CompressorLimiter.Comp.WriteGroup = CompressorLimiter.Num;
                        ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                            "\"{0} {1}\" written DSP values Comp.ReadGroup={2}, Comp.WriteGroup={3}", Regularity, Regular,
                            CompressorLimiter.Comp.ReadGroup, CompressorLimiter.Comp.WriteGroup);
                    }
                }
            }
            else if (compLinkBusSelection != null)
            {
                compLinkBusSelection.SelectQueue = true;
            }
        }

        /// <summary>
        /// De-esser In toggle: refreshes the de-esser graph enable and Comp.InState, which takes
        /// deesserIn while in de-esser mode.
        /// </summary>
        public void UpdateTeltanex()
        {
            UpdateDeEsserFilterGraphEnable();
            ClearRegistry();
        }

        /// <summary>
        /// The de-esser graph depends only on deesserIn, since the de-esser filter is always in.
        /// </summary>
        private void UpdateDeEsserFilterGraphEnable()
        {
            deesserFilterGraph.IncreasePath(deesserIn.CurrentBoolValue.BoolValue, true);
        }

        /// <summary>
        /// Uses the de-esser mapping GetDeEsserDspFilterType rather than the comp/gate one.
        /// </summary>
        private void UpdateDeEsserFilterGraph()
        {
            UpdateFilterGraphFunctionBiquads(deesserFilterGraph,
                DynamicsProcess.GetDeEsserDspFilterType(deesserFilterType.CurrentEnumValue.EnumValue),
                deesserFilterFreq.CurrentRealValue.RealValue, deesserFilterBandwidth.CurrentRealValue.RealValue);
        }

        /// <summary>
        /// Each de-esser writer updates the DeEsser section of the process. Filter type, frequency
        /// and bandwidth also redraw the de-esser graph after the lock is released.
        /// </summary>
        public void CloneFile()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsser.DspFilterType = DynamicsProcess.GetDeEsserDspFilterType(
                        deesserFilterType.CurrentEnumValue.EnumValue);
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsser.DspFilterType={2}", Regularity, Regular,
                        CompressorLimiter.DeEsser.DspFilterType);
                }
            }
            UpdateDeEsserFilterGraph();
        }

        public void SaveActivity()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsser.FreqHz = (float)deesserFilterFreq.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsser.FreqHz={2}", Regularity, Regular,
                        CompressorLimiter.DeEsser.FreqHz);
                }
            }
            UpdateDeEsserFilterGraph();
        }

        public void ChangeTeltanex()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsser.BandwidthOct = (float)deesserFilterBandwidth.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsser.BandwidthOct={2}", Regularity, Regular,
                        CompressorLimiter.DeEsser.BandwidthOct);
                }
            }
            UpdateDeEsserFilterGraph();
        }

        /// <summary>
        /// The de-esser peak switch maps straight to UsePeakDetector; unlike the gate, no
        /// hysteresis depends on it.
        /// </summary>
        public void OrderRegistry()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsser.UsePeakDetector = deesserPeakMode.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsser.UsePeakDetector={2}", Regularity, Regular,
                        CompressorLimiter.DeEsser.UsePeakDetector);
                }
            }
        }

        public void QuoteDialog()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsser.RelativeThresholdDb = (float)deesserThreshold.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsser.RelativeThresholdDb={2}", Regularity,
                        Regular, CompressorLimiter.DeEsser.RelativeThresholdDb);
                }
            }
        }

        public void ReduceSolution()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsser.Ratio = (float)deesserRatio.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsser.Ratio={2}", Regularity, Regular,
                        CompressorLimiter.DeEsser.Ratio);
                }
            }
        }

        public void OrderConfig()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.DeEsser.Split = deesserSplitMode.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value DeEsser.Split={2}", Regularity, Regular,
                        CompressorLimiter.DeEsser.Split);
                }
            }
        }

        #endregion

        #region Clamped updates: Gate

        private bool IsGateExpanderMode
        {
            get { return gateExpanderMode.CurrentBoolValue.BoolValue; }
        }

        /// <summary>
        /// De-esser mode hides the knee and expander mode makes it editable. Plain gate mode shows
        /// a forced 0 dB read-only knee, matching ChangeForm writing 0.
        /// </summary>
        private void ConfigureGateKnee()
        {
            if (IsDeEsserMode)
            {
                gateKnee.GenericAssignerFunction.SetValidity(false);
                return;
            }
            if (IsGateExpanderMode)
            {
                RestoreDisplay(gateKnee);
                return;
            }
            ForceReadOnlyDisplay(gateKnee, ZeroKneeDisplay);
        }

        /// <summary>
        /// The status meter output is valid only with the gate in and de-esser mode off.
        /// </summary>
        private void UpdateGateStatusMeter()
        {
            gateStatusMeter.SetOutputValidity(gateIn.CurrentBoolValue.BoolValue && !IsDeEsserMode
                ? OutputValidity.Valid
                : OutputValidity.Invalid, true);
        }

        /// <summary>
        /// Gate In toggle: updates the meter and graph enable first, then the DSP in state.
        /// </summary>
        public void EnableSelection()
        {
            UpdateGateStatusMeter();
            UpdateGateFilterGraphEnable();
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.InState = gateIn.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.InState={2}",
                        Regularity, Regular, CompressorLimiter.Gate.InState);
                }
            }
        }

        public void UpdateNode()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.UseExternalKey = gateUseExtKey.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.UseExternalKey={2}", Regularity, Regular,
                        CompressorLimiter.Gate.UseExternalKey);
                }
            }
        }

        public void NavigatePartition()
        {
            UpdateGateFilterGraphEnable();
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.FilterInState = gateFilterIn.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.FilterInState={2}", Regularity, Regular,
                        CompressorLimiter.Gate.FilterInState);
                }
            }
        }

        /// <summary>
        /// The gate graph shows only with both gate In and gate filter In on.
        /// </summary>
        private void UpdateGateFilterGraphEnable()
        {
            gateFilterGraph.IncreasePath(gateIn.CurrentBoolValue.BoolValue &&
                                         gateFilterIn.CurrentBoolValue.BoolValue, true);
        }

        private void UpdateGateFilterGraph()
        {
            UpdateFilterGraphFunctionBiquads(gateFilterGraph,
                DynamicsProcess.GetCompGateDspFilterType(gateFilterType.CurrentEnumValue.EnumValue),
                gateFilterFreq.CurrentRealValue.RealValue, gateFilterBandwidth.CurrentRealValue.RealValue);
        }

        public void RegisterBuilder()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.DspFilterType = DynamicsProcess.GetCompGateDspFilterType(gateFilterType.CurrentEnumValue.EnumValue);
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.DspFilterType={2}", Regularity, Regular,
                        CompressorLimiter.Gate.DspFilterType);
                }
            }

            UpdateGateFilterGraph();
        }

        public void SearchTemplate()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.FilterFreqHz = (float)gateFilterFreq.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.FilterFreqHz={2}", Regularity, Regular,
                        CompressorLimiter.Gate.FilterFreqHz);
                }
            }

            UpdateGateFilterGraph();
        }

        public void FindIcon()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.FilterBandwidthOct = (float)gateFilterBandwidth.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.FilterBandwidthOct={2}", Regularity, Regular,
                        CompressorLimiter.Gate.FilterBandwidthOct);
                }
            }

            UpdateGateFilterGraph();
        }

        /// <summary>
        /// Hysteresis depends on the peak mode, so it is rewritten after the detector setting.
        /// </summary>
        public void ReplacePackage()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.UsePeakDetector = gatePeakMode.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.UsePeakDetector={2}", Regularity, Regular,
                        CompressorLimiter.Gate.UsePeakDetector);
                }
            }
            WriteGateHysteresis();
        }

        public void FreeDrive()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.ThresholdDb = (float)gateThreshold.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.ThresholdDb={2}", Regularity, Regular,
                        CompressorLimiter.Gate.ThresholdDb);
                }
            }
        }

        /// <summary>
        /// Expander mode writes 2 and gate mode writes 20, independent of the gateRatio display.
        /// </summary>
        private void WriteGateRatio()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.Ratio = IsGateExpanderMode
                        ? ExpanderRatio
                        : GateRatio;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.Ratio={2}",
                        Regularity, Regular, CompressorLimiter.Gate.Ratio);
                }
            }
        }

        /// <summary>
        /// The knee reaches the DSP only in expander mode; gate mode writes 0 regardless of the
        /// control.
        /// </summary>
        public void ChangeForm()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.KneeDb = IsGateExpanderMode
                        ? (float)gateKnee.CurrentRealValue.RealValue
                        : 0.0F;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.KneeDb={2}",
                        Regularity, Regular, CompressorLimiter.Gate.KneeDb);
                }
            }
        }

        /// <summary>
        /// Expander mode gives 0 dB; gate mode gives 12 dB with the peak detector and 6 dB with
        /// RMS.
        /// </summary>
        private void WriteGateHysteresis()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.HysteresisDb = IsGateExpanderMode
                        ? 0.0F
                        : gatePeakMode.CurrentBoolValue.BoolValue
                            ? PeakHysteresisDb
                            : RmsHysteresisDb;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.HysteresisDb={2}", Regularity, Regular,
                        CompressorLimiter.Gate.HysteresisDb);
                }
            }
        }

        public void ListXmlFile()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.AttackMs = (float)gateAttack.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.AttackMs={2}",
                        Regularity, Regular, CompressorLimiter.Gate.AttackMs);
                }
            }
        }

        public void AllocateBookmark()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.HoldMs = (float)gateHold.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.HoldMs={2}",
                        Regularity, Regular, CompressorLimiter.Gate.HoldMs);
                }
            }
        }

        public void AllocatePage()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.ReleaseMs = (float)gateRelease.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.ReleaseMs={2}",
                        Regularity, Regular, CompressorLimiter.Gate.ReleaseMs);
                }
            }
        }

        public void PublishDialog()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.DepthDb = (float)gateRange.CurrentRealValue.RealValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0, "\"{0} {1}\" written DSP value Gate.DepthDb={2}",
                        Regularity, Regular, CompressorLimiter.Gate.DepthDb);
                }
            }
        }

        /// <summary>
        /// Expander toggle: rewrites knee, ratio and hysteresis, which all depend on it, then the
        /// knee display and the read-only ratio display, which shows 2 or 20.
        /// </summary>
        public void SelectDockingPane()
        {
            ChangeForm();
            WriteGateRatio();
            WriteGateHysteresis();
            ConfigureGateKnee();
            gateRatio.SendToDisplays(IsGateExpanderMode ? ExpanderRatioDisplay : GateRatioDisplay);
        }

        public void OpenPlugin()
        {
            lock (previousSession)
            {
                if (CompressorLimiter != null)
                {
                    CompressorLimiter.Gate.Invert = gateInvertMode.CurrentBoolValue.BoolValue;
                    ClearPlugin().TraceEvent(TraceEventType.Verbose, 0,
                        "\"{0} {1}\" written DSP value Gate.Invert={2}", Regularity, Regular,
                        CompressorLimiter.Gate.Invert);
                }
            }
        }

        /// <summary>
        /// On a new solo feed, both key solos are reset through EnableDeployment before soloFeed is
        /// replaced.
        /// </summary>
        void LineLoader.DisconnectResource(SoloBusToFeed feed)
        {
            ((Bookmark)compKeySolo).EnableDeployment();
            ((Bookmark)gateKeySolo).EnableDeployment();

            soloFeed = feed;
        }

        /// <summary>
        /// Exposes a key solo ConditionType as a Bookmark. It feeds a solo bus whenever the
        /// parent's soloFeed does, and resolves its process output slot through the parent's
        /// process.
        /// </summary>
        private class KeySoloBookmark : Bookmark
        {
            private readonly DialogDictionary parentBlock;

            private readonly ConditionType keySolo;

            /// <summary>
            /// 1 for the comp and 2 for the gate, passed to GetOutputSlot.
            /// </summary>
            private readonly int outputSlot;

            /// <summary>
            /// The storeFunction delegate decides which reset list the key solo joins; the LED
            /// colour is always Yellow.
            /// </summary>
            public KeySoloBookmark(DialogDictionary parentBlock, string objName, AssignerRegularity regularity,
                int regular, int index, string[] legends, int outputSlot,
                Action<GenericFunction, LedColourType?> storeFunction)
            {
                this.parentBlock = parentBlock;
                this.outputSlot = outputSlot;
                storeFunction(keySolo = new ConditionType(objName, regularity, regular, index, this, legends, null, null, false),
                    LedColourType.Yellow);
            }

            #region Public interface

            /// <summary>
            /// Used by SaveStub to switch between the comp and de-esser legends.
            /// </summary>
            internal void ReplaceLegends(string[] newLegends)
            {
                keySolo.GenericAssignerFunction.ReplaceLegends(newLegends, true);
            }

            internal void SetValidity(bool valid)
            {
                keySolo.GenericAssignerFunction.SetValidity(valid);
            }

            #endregion

            /// <summary>
            /// Delegates to SoloFeedHelpers with the parent's current soloFeed, which is null until
            /// DisconnectResource sets it.
            /// </summary>
            bool Bookmark.SortResource(AssignerRegularity regularity, int regular)
            {
                return SoloFeedHelpers.FeedsSoloBus(parentBlock.soloFeed, regularity, regular);
            }

            /// <summary>
            /// Returns null when no process is attached; otherwise asks the process for the slot
            /// under the parent's lock.
            /// </summary>
            int? Bookmark.CheckComponent()
            {
                int? slot = null;
                lock (parentBlock.previousSession)
                {
                    if (parentBlock.CompressorLimiter != null)
                    {
                        slot = parentBlock.CompressorLimiter.GetOutputSlot(outputSlot);
                    }
                }
                return slot;
            }

            /// <summary>
            /// No format component or panner gains are supplied; both members return null.
            /// </summary>
            FormatComponent Bookmark.ConnectAssembly
            {
                get { return null; }
            }

            /// <summary>
            /// Called for both key solos when the solo feed changes.
            /// </summary>
            void Bookmark.EnableDeployment()
            {
                keySolo.UncheckDockingPane();
            }

            IPannerGains Bookmark.PublishForm()
            {
                return null;
            }
        }

        // These two classes let the comp and gate link buses set the read and write groups of their processors.
        private abstract class GroupAccess : DeploymentContext
        {
            private DialogDictionary parentBlock;

            protected GroupAccess(DialogDictionary d)
            {
                ParentBlock = d;
            }

            protected DialogDictionary ParentBlock
            {
                get { return parentBlock; }
                private set { parentBlock = value; }
            }

            #region DeploymentContext implementation

            /// <summary>
            /// Write group from the link bus. A null group is written as -1, and nothing is written
            /// while no process is attached.
            /// </summary>
            void DeploymentContext.BuildAssistant(int? group)
            {
                lock (ParentBlock.previousSession)
                {
                    if (ParentBlock.CompressorLimiter != null)
                    {
                        SetWriteGroup(group.HasValue ? group.Value : -1);
                    }
                }
            }

            /// <summary>
            /// Read group, with the same null-to -1 rule and the same attached-process check.
            /// </summary>
            void DeploymentContext.FreeCondition(int? group)
            {
                lock (ParentBlock.previousSession)
                {
                    if (ParentBlock.CompressorLimiter != null)
                    {
                        SetReadGroup(group.HasValue ? group.Value : -1);
                    }
                }
            }

            /// <summary>
            /// The process number, or null when no process is attached.
            /// </summary>
            int? DeploymentContext.ConnectEmulator()
            {
                var compLim = ParentBlock.CompressorLimiter;
                return compLim == null ? null : (int?)compLim.Num;
            }

            #endregion

            public event Action Update;

            /// <summary>
            /// Raises Update. Copying the handler to a local first avoids a race with the last
            /// handler unsubscribing between the check and the call.
            /// </summary>
            public void ClearView()
            {
                var handler = Update;
                if (handler != null)
                {
                    handler();
                }
            }

            /// <summary>
            /// Implementations dereference the process without a null check. GroupAccess calls them
            /// only inside the lock after checking it.
            /// </summary>
            protected abstract void SetReadGroup(int group);
            protected abstract void SetWriteGroup(int group);
        }

        /// <summary>
        /// Routes link bus groups to the Comp section of the process.
        /// </summary>
        private class CompGroupAccess : GroupAccess
        {
            public CompGroupAccess(DialogDictionary d) : base(d)
            {
            }

            protected override void SetReadGroup(int group)
            {
                ParentBlock.CompressorLimiter.Comp.ReadGroup = group;
            }

            protected override void SetWriteGroup(int group)
            {
                ParentBlock.CompressorLimiter.Comp.WriteGroup = group;
            }
        }

        /// <summary>
        /// Routes link bus groups to the Gate section of the process.
        /// </summary>
        private class GateGroupAccess : GroupAccess
        {
            public GateGroupAccess(DialogDictionary d) : base(d)
            {
            }

            protected override void SetReadGroup(int group)
            {
                ParentBlock.CompressorLimiter.Gate.ReadGroup = group;
            }

            protected override void SetWriteGroup(int group)
            {
                ParentBlock.CompressorLimiter.Gate.WriteGroup = group;
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
