/*
 * Builds one view model per effect type, registers every one of them as a child of this container,
 * and later binds each of them to an assigner scope. The constructor creates the instances, stores
 * each in a read-only property, passes them to AddChildren, and then calls FirstViewAttached on
 * the FFT analyser and on the metered graphs of the three dynamic EQs. LoadInScope is called on a
 * finished instance, so every property is already set. It first builds the single DSP-deallocated
 * control by name, then loads most effects through one prefix-to-child map, and finally loads the
 * three dynamic EQs one at a time through scopes made with Extend.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System.Collections.Generic;
    using NetworkTypes;
    using PRIRORA.ViewModel.Effects.EQ;
    using PRIRORA.Effects.ViewModels.Other;
    using PRIRORA.Effects.ViewModels.Reverb;
    using PRIRORA.Effects.ViewModels.Delay.PingPongDelay;
    using PRIRORA.Effects.ViewModels.Delay.SimpleDelay;
    using PRIRORA.ViewModel.Effects.Delay.MultiTapDelay;
    using PRIRORA.Effects.ViewModels.Delay.TapeEchoDelay;
    using PRIRORA.Effects.ViewModels.Modulation;
    using PRIRORA.Effects.ViewModels.Tools;
    using PRIRORA.Effects.ViewModels.Dynamics;
    using PRIRORA.UIFramework.Assigner;
    using LmcViewModel = PRIRORA.ViewModel.Effects.Dynamics.LmcViewModel;
    using FlangerPanningViewModel = PRIRORA.ViewModel.Effects.Modulation.FlangerPanningViewModel;

    /// <summary>
    /// Because it implements ILoadsInAssignerScope, a parent scope can load this container under a
    /// prefix in the same way that LoadInScope below loads its children.
    /// </summary>
    public sealed class EffectsContainer : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Public Properties

        /// <summary>
        /// Every property has a private setter and is assigned only in the constructor, so
        /// consumers can read the instances but cannot replace them after construction.
        /// </summary>
        public TabletBusCompViewModel BusComp { get; private set; }
        public GraphicEQViewModel GraphicEq { get; private set; }
        public LmcViewModel ListenMicComp { get; private set; }
        public TabletMultiBandCompViewModel MultiBandComp { get; private set; }
        public TabletDeEsserViewModel DeEsser { get; private set; }
        public DeNoiserSmallScreenViewModel DeNoiser { get; private set; }
        /// <summary>
        /// The 8, 16 and 24 band variants share MEQViewModel and differ only in the rack type and
        /// band count passed to the constructor, for example MEQ8 with 8.
        /// </summary>
        public MEQViewModel Multi8BandEq { get; private set; }
        public MEQViewModel Multi16BandEq { get; private set; }
        public MEQViewModel Multi24BandEq { get; private set; }
        public TabletContourEqVm DrawEq { get; private set; }
        public TabletEqControlViewModel Param6EqControlVm { get; private set; }
        /// <summary>
        /// Param10EqControlVm is built with EffectsRackType.ParametricEQ and loaded under the
        /// "FxParametric10EQ." prefix, so neither of those names matches the property name.
        /// </summary>
        public TabletEqControlViewModel Param10EqControlVm { get; private set; }
        public TabletRackGateViewModel RackGate { get; private set; }
        /// <summary>
        /// The three dynamic EQ instances share one type, and each is given its own rack type. They
        /// are left out of the ExtendAndLoad map and are loaded separately at the end of
        /// LoadInScope.
        /// </summary>
        public TabletDynamicEQViewModel DynamicEq { get; private set; }
        public TabletDynamicEQViewModel DynamicEq2 { get; private set; }
        public TabletDynamicEQViewModel DynamicEq1 { get; private set; }


        /// <summary>
        /// These six reverbs share ReverbHallSmallScreenViewModel and are told apart only by the
        /// EffectsRackType passed in, from ReverbHall through ReverbHallTight.
        /// </summary>
        public ReverbHallSmallScreenViewModel ReverbHallOriginal { get; private set; }
        public ReverbHallSmallScreenViewModel ReverbAmbient { get; private set; }
        public ReverbHallSmallScreenViewModel ReverbCathedral { get; private set; }
        public ReverbHallSmallScreenViewModel ReverbRecordingRoom { get; private set; }
        public ReverbHallSmallScreenViewModel ReverbStadium { get; private set; }
        public ReverbHallSmallScreenViewModel ReverbTight { get; private set; }
        public LeVerbSmallScreenViewModel LeVerb { get; private set; }
        public TabletReverbGatedViewModel GatedVerb { get; private set; }
        public TabletReverbPlateViewModel PlateVerb { get; private set; }
        public TabletReverbDegenViewModel DegenVerb { get; private set; }

        public FlangerPanningViewModel FlangerPanning { get; private set; }
        public FlangerBandSplitViewModel FlangerBandSplit { get; private set; }
        public FlangerClassicViewModel FlangerClassic { get; private set; }
        public FlangerEnvelopeViewModel FlangerEnvelope { get; private set; }
        public TabletChorusBandSplitViewModel ChorusBandSplit { get; private set; }
        public TabletChorusGuitarViewModel ChorusGuitar { get; private set; }
        public TabletVoicedChorusVm ChorusVocal { get; private set; }
        public TabletVoicedChorusVm ChorusStereo { get; private set; }
        public TabletPhaserClassicViewModel PhaserClassic { get; private set; }

        public TapeEchoDelaySmallScreenVm TapeEcho { get; private set; }
        public PingPongDelaySmallScreenVm PingPong { get; private set; }
        /// <summary>
        /// LongSimpleDelay uses EffectsRackType.SimpleDelay and the "FxSimpleDelay." prefix, while
        /// ShortSimpleDelay uses ShortSimpleDelay for both.
        /// </summary>
        public SimpleDelaySmallScreenVm LongSimpleDelay { get; private set; }
        public SimpleDelaySmallScreenVm ShortSimpleDelay { get; private set; }
        /// <summary>
        /// The 6-tap delay is built with EffectsRackType.MultiTapDelay, which has no count in its
        /// name, and it is loaded under "FxMulti6TapDelay.".
        /// </summary>
        public MultiTapDelaySmallScreenVm Multi6TapDelay { get; private set; }
        public MultiTapDelaySmallScreenVm Multi4TapDelay { get; private set; }
        public MultiTapDelaySmallScreenVm Multi2TapDelay { get; private set; }
        public TabletVhdViewModel Vhd { get; private set; }

        public TabletAmpCabViewModel AmpCab { get; private set; }
        public TabletBassAmpViewModel BassAmp { get; private set; }

        public EnhancerSmallScreenViewModel Enhancer { get; private set; }
        /// <summary>
        /// SubmoniX is loaded under "FxSubSynth.", so look up its scope by that key and not by the
        /// property name.
        /// </summary>
        public TabletSubSynthViewModel SubmoniX { get; private set; }
        public MultiFormatMonitoringViewModel MultiMon { get; private set; }
        public PitchShifterViewModel PitchShifter { get; private set; }
        public TabletFftAnalyserViewModel FftAnalyser { get; private set; }
        public TabletTransientShaperViewModel TransientShaper { get; private set; }
        public TabletFenledexMeterVm FenledexMeterVm { get; private set; }

        public StereoMonitoringViewModel StereoMon { get; private set; }
        public TabletFunctionGeneratorViewModel FuncGen { get; private set; }
        public LissajousTabletPhaseScopeVm LissajousGraph { get; private set; }
        public JellyfishTabletPhaseScopeVm JellyFishGraph { get; private set; }
        /// <summary>
        /// The five auto-mix instances are constructed identically with no arguments. They differ
        /// only in which property holds them and in their prefixes "FxAutoGain4." through
        /// "FxAutoGain24.".
        /// </summary>
        public TabletAutoMixViewModel AutoMix4 { get; private set; }
        public TabletAutoMixViewModel AutoMix8 { get; private set; }
        public TabletAutoMixViewModel AutoMix12 { get; private set; }
        public TabletAutoMixViewModel AutoMix16 { get; private set; }
        public TabletAutoMixViewModel AutoMix24 { get; private set; }
        public TabletTfAnalyserViewModel TfAnalyser { get; private set; }
        public AutoPanViewModel AutoPan { get; private set; }
        /// <summary>
        /// Sourcerer is loaded under the prefix "FxPSE.".
        /// </summary>
        public TabletSourcererViewModel Sourcerer { get; private set; }
        public TabletBlitzerViewModel Blitzer { get; private set; }
        public TabletFusionViewModel FSN { get; private set; }
        /// <summary>
        /// This is the one child handled as a single assigner control: BuildAssignerControls
        /// registers it under the name "DSPDeallocated", and it gets no prefix in the ExtendAndLoad
        /// map.
        /// </summary>
        public LedSwitchAssignerControlViewModel DspDeallocated { get; private set; }

        #endregion Public Properties

        /// <summary>
        /// Creates every effect view model in one pass. After the constructor returns, no property
        /// is null, and LoadInScope relies on that.
        /// </summary>
        public EffectsContainer()
        {
            // Each argument is an assignment expression, and its value is the new instance. This
            // lets one statement both set the property and pass the same object to AddChildren. C#
            // evaluates the arguments left to right, so the instances are created in the order
            // listed here, which differs from the order of the property declarations.
            this.AddChildren(
                this.AmpCab = new TabletAmpCabViewModel(),
                this.BassAmp = new TabletBassAmpViewModel(),
                this.BusComp = new TabletBusCompViewModel(),
                this.Enhancer = new EnhancerSmallScreenViewModel(),
                this.GraphicEq = new GraphicEQViewModel(EffectsRackType.GraphicEQ, 32),
                this.Multi8BandEq = new MEQViewModel(EffectsRackType.MEQ8, 8),
                this.Multi16BandEq = new MEQViewModel(EffectsRackType.MEQ16, 16),
                this.Multi24BandEq = new MEQViewModel(EffectsRackType.MEQ24, 24),
                this.DrawEq = new TabletContourEqVm(),
                this.Param6EqControlVm = new TabletEqControlViewModel(EffectsRackType.Parametric6EQ),
                this.Param10EqControlVm = new TabletEqControlViewModel(EffectsRackType.ParametricEQ),
                this.ListenMicComp = new LmcViewModel(),
                this.MultiBandComp = new TabletMultiBandCompViewModel(),
                this.DeEsser = new TabletDeEsserViewModel(),

                this.DynamicEq = new TabletDynamicEQViewModel(EffectsRackType.DynamicEQ),
                this.DynamicEq2 = new TabletDynamicEQViewModel(EffectsRackType.DynamicEQ2),
                this.DynamicEq1 = new TabletDynamicEQViewModel(EffectsRackType.DynamicEQ1),

                this.ReverbHallOriginal = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHall),
                this.ReverbAmbient = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallAmbient),
                this.ReverbCathedral = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallCathedral),
                this.ReverbRecordingRoom = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallRecordingRoom),
                this.ReverbStadium = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallStadium),
                this.ReverbTight = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallTight),
                this.LeVerb = new LeVerbSmallScreenViewModel(),
                this.GatedVerb = new TabletReverbGatedViewModel(),
                this.PlateVerb = new TabletReverbPlateViewModel(),
                this.DegenVerb = new TabletReverbDegenViewModel(),

                this.TapeEcho = new TapeEchoDelaySmallScreenVm(),
                this.PingPong = new PingPongDelaySmallScreenVm(),
                this.Vhd = new TabletVhdViewModel(),
                this.FftAnalyser = new TabletFftAnalyserViewModel(),
                this.LongSimpleDelay = new SimpleDelaySmallScreenVm(EffectsRackType.SimpleDelay),
                this.ShortSimpleDelay = new SimpleDelaySmallScreenVm(EffectsRackType.ShortSimpleDelay),
                this.Multi6TapDelay = new MultiTapDelaySmallScreenVm(EffectsRackType.MultiTapDelay),
                this.Multi4TapDelay = new MultiTapDelaySmallScreenVm(EffectsRackType.Multi4TapDelay),
                this.Multi2TapDelay = new MultiTapDelaySmallScreenVm(EffectsRackType.Multi2TapDelay),

                this.TransientShaper = new TabletTransientShaperViewModel(),
                this.FenledexMeterVm = new TabletFenledexMeterVm(),
                this.StereoMon = new StereoMonitoringViewModel(),

                this.FlangerPanning = new FlangerPanningViewModel(),
                this.FlangerBandSplit = new FlangerBandSplitViewModel(),
                this.FlangerClassic = new FlangerClassicViewModel(true),
                this.FlangerEnvelope = new FlangerEnvelopeViewModel(true),
                this.FuncGen = new TabletFunctionGeneratorViewModel(),
                this.SubmoniX = new TabletSubSynthViewModel(),
                this.RackGate = new TabletRackGateViewModel(),
                this.MultiMon = new MultiFormatMonitoringViewModel(),

                this.ChorusBandSplit = new TabletChorusBandSplitViewModel(),
                this.ChorusGuitar = new TabletChorusGuitarViewModel(),
                this.ChorusVocal = new TabletVoicedChorusVm(EffectsRackType.ChorusVocal),
                this.ChorusStereo = new TabletVoicedChorusVm(EffectsRackType.ChorusStereo),

                this.AutoMix4 = new TabletAutoMixViewModel(),
                this.AutoMix8 = new TabletAutoMixViewModel(),
                this.AutoMix12 = new TabletAutoMixViewModel(),
                this.AutoMix16 = new TabletAutoMixViewModel(),
                this.AutoMix24 = new TabletAutoMixViewModel(),
                this.LissajousGraph = new LissajousTabletPhaseScopeVm(),
                this.DeNoiser = new DeNoiserSmallScreenViewModel(),
                this.PhaserClassic = new TabletPhaserClassicViewModel(),
                this.PitchShifter = new PitchShifterViewModel(),
                this.JellyFishGraph = new JellyfishTabletPhaseScopeVm(),
                this.DspDeallocated = new LedSwitchAssignerControlViewModel(),
                this.TfAnalyser = new TabletTfAnalyserViewModel(),
                this.AutoPan = new AutoPanViewModel(),
                this.Sourcerer = new TabletSourcererViewModel(),
                this.Blitzer = new TabletBlitzerViewModel(),
                this.FSN = new TabletFusionViewModel()
            );
            // These calls must stay after AddChildren. Before it, FftAnalyser and the three
            // dynamic EQ properties are still null, and the calls would throw
            // NullReferenceException. Only these four objects receive the call; no other child
            // does.
            this.FftAnalyser.FirstViewAttached();
            // The call goes to the MeteredGraph member of each dynamic EQ and not to the view
            // model itself.
            this.DynamicEq.MeteredGraph.FirstViewAttached();
            this.DynamicEq2.MeteredGraph.FirstViewAttached();
            this.DynamicEq1.MeteredGraph.FirstViewAttached();
        }

        /// <summary>
        /// Binds every child to the given scope. It calls methods on assignerScope with no null
        /// check, so passing null throws NullReferenceException on the first call.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The map goes from control to name, which is the reverse of the prefix-to-child map
            // below. The DSP-deallocated control is registered here by its bare name
            // "DSPDeallocated", with no "Fx" prefix.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { this.DspDeallocated, "DSPDeallocated" }
            });

            // Each key is the scope prefix for its child, and the key string, not the property
            // name, decides the child's scope. Every key has the form "Fx" plus a name plus a
            // trailing period. The collection initializer calls Dictionary.Add for each pair, so
            // two entries with the same key throw ArgumentException when this method runs. A new
            // effect therefore needs a prefix that is not already used. The values are typed
            // ILoadsInAssignerScope, so only view models implementing that interface compile here.
            // Several keys differ from their property names: "FxAutoGain…" for AutoMix, "FxPSE."
            // for Sourcerer, "FxFusion." for FSN, "FxFlangerBandsplit." with a lowercase s, and
            // "FxLissajousPhaseScope." for LissajousGraph.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                { "FxAmpCab.", this.AmpCab },
                { "FxBassAmp.", this.BassAmp },
                { "FxBusComp.", this.BusComp },
                { "FxEnhancer.", this.Enhancer },
                { "FxGraphicEQ.", this.GraphicEq },
                { "FxMEQ8.", this.Multi8BandEq },
                { "FxMEQ16.", this.Multi16BandEq },
                { "FxMEQ24.", this.Multi24BandEq },
                { "FxDrawEQ.", this.DrawEq },
                { "FxParametric6EQ.", this.Param6EqControlVm },
                { "FxParametric10EQ.", this.Param10EqControlVm },
                { "FxListenMicComp.", this.ListenMicComp },
                { "FxMultiBandComp.", this.MultiBandComp },
                { "FxDeEsser.", this.DeEsser },

                { "FxReverbHall.", this.ReverbHallOriginal },
                { "FxReverbHallAmbient.", this.ReverbAmbient },
                { "FxReverbHallCathedral.", this.ReverbCathedral },
                { "FxReverbHallRecordingRoom.", this.ReverbRecordingRoom },
                { "FxReverbHallStadium.", this.ReverbStadium },
                { "FxReverbHallTight.", this.ReverbTight },
                { "FxLeVerb.", this.LeVerb },
                { "FxReverbGated.", this.GatedVerb },
                { "FxReverbPlate.", this.PlateVerb },
                { "FxReverbDegen.", this.DegenVerb },

                { "FxTapeEcho.", TapeEcho },
                { "FxPingPongDelay.", PingPong },
                { "FxVhd.", Vhd },
                { "FxFftAnalyser.", FftAnalyser },
                { "FxSimpleDelay.", LongSimpleDelay },
                { "FxShortSimpleDelay.", ShortSimpleDelay },
                { "FxMulti6TapDelay.", Multi6TapDelay },
                { "FxMulti4TapDelay.", Multi4TapDelay },
                { "FxMulti2TapDelay.", Multi2TapDelay },

                { "FxTransientShaper.", TransientShaper },
                { "FxFenledexMeter.", FenledexMeterVm },
                { "FxStereoMonitoring.", StereoMon },

                { "FxFlangerPanning.", FlangerPanning },
                { "FxFlangerBandsplit.", FlangerBandSplit },
                { "FxFlangerClassic.", FlangerClassic },
                { "FxFlangerEnvelope.", FlangerEnvelope },
                { "FxFuncGen.", FuncGen },
                { "FxSubSynth.", SubmoniX },
                { "FxRackGate.", RackGate },
                { "FxMultiFormatMonitoring.", MultiMon },

                { "FxChorusBandSplit.", ChorusBandSplit },
                { "FxChorusGuitar.", ChorusGuitar },
                { "FxChorusVocal.", ChorusVocal },
                { "FxChorusStereo.", ChorusStereo},

                { "FxAutoGain4.", AutoMix4 },
                { "FxAutoGain8.", AutoMix8 },
                { "FxAutoGain12.", AutoMix12 },
                { "FxAutoGain16.", AutoMix16 },
                { "FxAutoGain24.", AutoMix24 },
                { "FxLissajousPhaseScope.", LissajousGraph },
                { "FxDeNoiser.", DeNoiser },


                { "FxPhaserClassic.", PhaserClassic },
                { "FxPitchShifter.", PitchShifter },

                { "FxJellyfishPhaseScope.", JellyFishGraph },
                { "FxTfAnalyser.", TfAnalyser },
                { "FxAutoPan.", AutoPan },
                { "FxPSE.", Sourcerer },
                { "FxBlitzer.", Blitzer },
                { "FxFusion.", FSN }
            });

            // The dynamic EQs are loaded one by one instead of through the map. Extend returns a
            // scope for the given prefix, and that scope is passed straight to the child's own
            // LoadInScope. These three run after the ExtendAndLoad call above.
            this.DynamicEq.LoadInScope(assignerScope.Extend("FxDynamicEQ."));
            // Keep the "FxDynamicEQ2." prefix paired with DynamicEq2, which was built with
            // EffectsRackType.DynamicEQ2. Swapping the prefix with the next line would bind each
            // instance to the other's scope.
            this.DynamicEq2.LoadInScope(assignerScope.Extend("FxDynamicEQ2."));
            // DynamicEq1 is loaded last, under "FxDynamicEQ1.". Its constructor gave it
            // EffectsRackType.DynamicEQ1, which matches this prefix.
            this.DynamicEq1.LoadInScope(assignerScope.Extend("FxDynamicEQ1."));
        }
    }
}
