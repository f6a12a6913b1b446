/*
 * Gathers the live front panel's effect, EQ, tool and usage view models into one container and
 * connects them to the assigner. The constructor creates all children up front, registers them
 * through AddChildren, and routes the selected effect's slave and label changes to the source
 * view. LoadInScope then attaches them to an AssignerScope in a fixed order. It first gives
 * SelectedEffect a per-effect-type DSP usage provider built from the scope, then loads the usage
 * and selection views directly, builds the overall DSP usage control, and finally loads each
 * effect view model under its own dotted name prefix. Several view model types serve more than one
 * effect and are told apart only by the EffectsRackType and count passed to them.
 */
using PRIRORA.Effects.ViewModels;
using PRIRORA.ViewModel.Effects.AutoMix;
using PRIRORA.ViewModel.Effects.Delay.MultiTapDelay;
using PRIRORA.Effects.ViewModels.Delay.PingPongDelay;
using PRIRORA.Effects.ViewModels.Delay.SimpleDelay;
using PRIRORA.Effects.ViewModels.Delay.TapeEchoDelay;
using PRIRORA.Effects.ViewModels.Dynamics;
using PRIRORA.Effects.ViewModels.EQ;
using PRIRORA.Effects.ViewModels.Modulation;
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.Effects.ViewModels.Reverb;
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.Effects.ViewModels.Tools.PhaseScope;
using PRIRORA.Effects.ViewModels.Tools.TransferFunctionAnalyser;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using System.Collections.Generic;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;
using DrawEQViewModel = PRIRORA.ViewModel.Effects.EQ.DrawEQViewModel;
using GraphicEQViewModel = PRIRORA.ViewModel.Effects.EQ.GraphicEQViewModel;
using MEQViewModel = PRIRORA.ViewModel.Effects.EQ.MEQViewModel;
using SelectedEffectViewModel = PRIRORA.ViewModel.Effects.SelectedEffectViewModel;
using PerEffectTypeDspUsageAssignerControl = PRIRORA.ViewModel.Effects.PerEffectTypeDspUsageAssignerControl;
using FftAnalyserViewModel = PRIRORA.ViewModel.Effects.Tools.FftAnalyserViewModel;
using AutoBpmViewModel = PRIRORA.ViewModel.Effects.Tools.AutoBpmViewModel;
using FunctionGeneratorViewModel = PRIRORA.ViewModel.Effects.Tools.FunctionGeneratorViewModel;
using LmcViewModel = PRIRORA.ViewModel.Effects.Dynamics.LmcViewModel;
using FlangerPanningViewModel = PRIRORA.ViewModel.Effects.Modulation.FlangerPanningViewModel;
using VoicedChorusViewModel = PRIRORA.ViewModel.Effects.Modulation.VoicedChorusViewModel;
using PhaserClassicViewModel = PRIRORA.ViewModel.Effects.Modulation.PhaserClassicViewModel;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    /// Sealed container that owns one view model per effect variant; it implements
    /// ILoadsInAssignerScope so whatever loads it can pass an AssignerScope to LoadInScope, which
    /// in turn loads the children.
    /// </summary>
    public sealed class EffectsContainer : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Every child is created here, so the properties below are already set before LoadInScope
        /// runs, and LoadInScope only reads them.
        /// </summary>
        public EffectsContainer()
        {
            // Each argument is an assignment expression, so C# stores the new instance in its
            // property and passes that same instance to AddChildren; arguments are evaluated left
            // to right, so every property in this list is set once the call returns. Where one
            // type serves several effects, the rack type selects the variant and the integer
            // repeats the count in the property name, for example MultiTapDelayMainViewVm gets
            // EffectsRackType.Multi4TapDelay and 4 for Multi4TapDelay, and GraphicEQViewModel gets
            // 32 for ThirtyTwoBandGraphicEq.
            this.AddChildren(
                Parametric6EQControlGraph = new EqControlViewModel(EffectsRackType.Parametric6EQ),
                Parametric10EQControlGraph = new EqControlViewModel(EffectsRackType.ParametricEQ),

                SelectedEffect = new SelectedEffectViewModel(),
                RackDspUsage = new RackDspUsageAssignerControlViewModel(),
                SlotsUsage = new OverallSlotsUsageViewModel(),

                #region Delays

                PingPongDelay = new PingPongDelayViewModel(),
                TapeEchoDelay = new TapeEchoDelayViewModel(),
                Multi6TapDelay = new MultiTapDelayMainViewVm(EffectsRackType.MultiTapDelay, 6),
                Multi4TapDelay = new MultiTapDelayMainViewVm(EffectsRackType.Multi4TapDelay, 4),
                Multi2TapDelay = new MultiTapDelayMainViewVm(EffectsRackType.Multi2TapDelay, 2),
                LongSimpleDelay = new SimpleDelayViewModel(EffectsRackType.SimpleDelay),
                ShortSimpleDelay = new SimpleDelayViewModel(EffectsRackType.ShortSimpleDelay),

                #endregion

                #region Automix

                FourBandAutoMix = new FourBandAutoMixViewModel(),
                EightBandAutoMix = new EightBandAutoMixViewModel(),
                TwelveBandAutoMix = new TwelveBandAutoMixViewModel(),

                #endregion

                #region EQ

                DrawEq = new DrawEQViewModel(),
                ThirtyTwoBandGraphicEq = new GraphicEQViewModel(EffectsRackType.GraphicEQ, 32),
                EightBandMEq = new MEQViewModel(EffectsRackType.MEQ8, 8),
                SixteenBandMEq = new MEQViewModel(EffectsRackType.MEQ16, 16),
                TwentyFourBandMEq = new MEQViewModel(EffectsRackType.MEQ24, 24),

                #endregion

                #region Dynamics

                DeEsser = new DeEsserViewModel(),
                LeVerb = new LeVerbViewModel(),
                BusComp = new BusCompViewModel(),
                BassAmp = new BassAmpViewModel(),
                AmpCab = new AmpCabViewModel(),
                ReverbDegen = new ReverbDegenViewModel(),
                FunctionGenerator = new FunctionGeneratorViewModel(),

                #endregion

                #region Modulation

                ChorusVocal = new VoicedChorusViewModel(EffectsRackType.ChorusVocal),
                ChorusStereo = new VoicedChorusViewModel(EffectsRackType.ChorusStereo),
                ChorusGuitar = new ChorusGuitarViewModel(),
                ChorusBandSplit = new ChorusBandSplitViewModel(),
                PhaserClassic = new PhaserClassicViewModel(),
                FlangerClassic = new FlangerClassicViewModel(),
                FlangerEnvelope = new FlangerEnvelopeViewModel(),
                FlangerBandSplit = new FlangerBandSplitViewModel(),
                FlangerPanning = new FlangerPanningViewModel(),

                #endregion

                #region Dynamc EQ

                DynamicEq4 = new DynamicEQViewModel(EffectsRackType.DynamicEQ),
                DynamicEq2 = new DynamicEQViewModel(EffectsRackType.DynamicEQ2),
                DynamicEq1 = new DynamicEQViewModel(EffectsRackType.DynamicEQ1),

                #endregion

                #region Tools


                LissajousPhaseScope = new PhaseScopeFrontPanelViewModel(EffectsRackType.LissajousPhaseScope),
                JellyfishPhaseScope = new PhaseScopeFrontPanelViewModel(EffectsRackType.JellyfishPhaseScope),

                #endregion

                #region Audio FX

                RackGate = new RackGateViewModel(),

                MultiBandComp = new MultiBandCompViewModel(),
                ReverbGated = new ReverbGatedViewModel(),
                ReverbPlate = new ReverbPlateViewModel(),
                ReverbHallAmbient = new ReverbHallViewModel(EffectsRackType.ReverbHallAmbient),
                ReverbHallCathedral = new ReverbHallViewModel(EffectsRackType.ReverbHallCathedral),
                ReverbHallOriginal = new ReverbHallViewModel(EffectsRackType.ReverbHall),
                ReverbHallRecordingRoom = new ReverbHallViewModel(EffectsRackType.ReverbHallRecordingRoom),
                ReverbHallStadium = new ReverbHallViewModel(EffectsRackType.ReverbHallStadium),
                ReverbHallTight = new ReverbHallViewModel(EffectsRackType.ReverbHallTight),
                DeNoiser = new DeNoiserViewModel(),
                ListenMicCompressor = new LmcViewModel(),
                PitchShifter = new PitchShifterViewModel(),
                Vhd = new VhdViewModel(),
                TransientShaper = new TransientShaperViewModel(),
                Enhancer = new EnhancerViewModel(),

                FftAnalyser = new FftAnalyserViewModel(),
                StereoMonitoring = new StereoMonitoringViewModel(),
                MultiFormatMonitoring = new MultiFormatMonitoringViewModel(),
                AutoBpm = new AutoBpmViewModel(),
                FenledexMeter = new FenledexMeterViewModel(),
                SubSynth = new SubSynthViewModel(),
                AutoPan = new AutoPanViewModel()

                #endregion
            );
            // TfAnalyser is built after the AddChildren list rather than inside it; LoadInScope
            // still loads it under the "FxTfAnalyser." prefix.
            this.TfAnalyser = new TfAnalyserViewModel();
            // The source view follows the selected effect's slaves, as in the broadcast effects container.
            this.AddChildren(this.SourceView = new EffectsViewSourceViewModel());
            // This subscription dereferences both SelectedEffect and SourceView, so it must stay
            // after the second AddChildren call; moved any earlier, SourceView would still be null
            // and the constructor would throw a NullReferenceException.
            this.SelectedEffect.InstanceData.RackSlavesAndLabelsChanged += this.SourceView.RackSlavesAndLabelsChanged;
        }

        /// <summary>
        /// Receives its PerEffectTypeDspUsageProvider only when LoadInScope runs, not at
        /// construction, because the provider's ControlId needs values taken from the scope.
        /// </summary>
        public SelectedEffectViewModel SelectedEffect { get; private set; }
        /// <summary>
        /// Its handler is subscribed to SelectedEffect.InstanceData.RackSlavesAndLabelsChanged, and
        /// it is loaded directly into the scope, without a prefix, together with SlotsUsage and
        /// SelectedEffect.
        /// </summary>
        public EffectsViewSourceViewModel SourceView { get; private set; }
        /// <summary>
        /// Not loaded like the other children but built as a single assigner control named
        /// "OverallDspUsage".
        /// </summary>
        public RackDspUsageAssignerControlViewModel RackDspUsage { get; private set; }
        public OverallSlotsUsageViewModel SlotsUsage { get; private set; }

        /// <summary>Parametric 6 Band EQ view model</summary>
        public EqControlViewModel Parametric6EQControlGraph { get; private set; }
        /// <summary>Parametric 10 Band EQ view model</summary>
        public EqControlViewModel Parametric10EQControlGraph { get; private set; }

        public PingPongDelayViewModel PingPongDelay { get; private set; }
        public TapeEchoDelayViewModel TapeEchoDelay { get; set; }
        /// <summary>
        /// Uses rack type MultiTapDelay with 6 taps, and its assigner prefix is "FxMultiTapDelay."
        /// without a digit, unlike the 4- and 2-tap variants.
        /// </summary>
        public MultiTapDelayMainViewVm Multi6TapDelay { get; set; }
        public MultiTapDelayMainViewVm Multi4TapDelay { get; set; }
        public MultiTapDelayMainViewVm Multi2TapDelay { get; set; }
        /// <summary>
        /// LongSimpleDelay and ShortSimpleDelay share SimpleDelayViewModel and differ only in rack
        /// type; they load under "FxSimpleDelay." and "FxShortSimpleDelay.".
        /// </summary>
        public SimpleDelayViewModel LongSimpleDelay { get; set; }
        public SimpleDelayViewModel ShortSimpleDelay { get; set; }

        /// <summary>
        /// The three auto mix view models load under the prefixes "FxAutoGain4.", "FxAutoGain8."
        /// and "FxAutoGain12.", not under names containing AutoMix.
        /// </summary>
        public FourBandAutoMixViewModel FourBandAutoMix { get; private set; }
        public EightBandAutoMixViewModel EightBandAutoMix { get; private set; }
        public TwelveBandAutoMixViewModel TwelveBandAutoMix { get; private set; }



        public DrawEQViewModel DrawEq { get; private set; }
        public GraphicEQViewModel ThirtyTwoBandGraphicEq { get; private set; }
        /// <summary>
        /// The three MEQ properties share MEQViewModel, with rack types MEQ8, MEQ16 and MEQ24
        /// paired with band counts 8, 16 and 24.
        /// </summary>
        public MEQViewModel EightBandMEq { get; private set; }
        public MEQViewModel SixteenBandMEq { get; private set; }
        public MEQViewModel TwentyFourBandMEq { get; private set; }
        public DeEsserViewModel DeEsser { get; private set; }
        public LeVerbViewModel LeVerb { get; private set; }
        public BusCompViewModel BusComp { get; private set; }
        public BassAmpViewModel BassAmp { get; private set; }
        public AmpCabViewModel AmpCab { get; private set; }
        public ReverbDegenViewModel ReverbDegen { get; private set; }
        public FunctionGeneratorViewModel FunctionGenerator { get; private set; }

        /// <summary>
        /// ChorusVocal and ChorusStereo share VoicedChorusViewModel and are told apart only by
        /// their rack type.
        /// </summary>
        public VoicedChorusViewModel ChorusVocal { get; private set; }
        public VoicedChorusViewModel ChorusStereo { get; private set; }
        public ChorusGuitarViewModel ChorusGuitar { get; private set; }
        public ChorusBandSplitViewModel ChorusBandSplit { get; private set; }
        public PhaserClassicViewModel PhaserClassic { get; private set; }
        public FlangerClassicViewModel FlangerClassic { get; private set; }
        public FlangerEnvelopeViewModel FlangerEnvelope { get; private set; }
        public FlangerBandSplitViewModel FlangerBandSplit { get; private set; }
        public FlangerPanningViewModel FlangerPanning { get; private set; }

        /// <summary>
        /// DynamicEq4 uses rack type DynamicEQ and prefix "FxDynamicEQ.", while DynamicEq2 and
        /// DynamicEq1 carry their digit in both the rack type and the prefix.
        /// </summary>
        public DynamicEQViewModel DynamicEq4 { get; private set; }
        public DynamicEQViewModel DynamicEq2 { get; private set; }
        public DynamicEQViewModel DynamicEq1 { get; private set; }

        /// <summary>
        /// Both phase scopes share PhaseScopeFrontPanelViewModel, and the rack type chooses
        /// Lissajous or Jellyfish.
        /// </summary>
        public PhaseScopeFrontPanelViewModel LissajousPhaseScope { get; private set; }
        public PhaseScopeFrontPanelViewModel JellyfishPhaseScope { get; private set; }

        public RackGateViewModel RackGate { get; private set; }

        public MultiBandCompViewModel MultiBandComp { get; private set; }
        public ReverbGatedViewModel ReverbGated { get; private set; }
        public ReverbPlateViewModel ReverbPlate { get; private set; }


        /// <summary>
        /// The six hall reverbs share ReverbHallViewModel, one instance per rack type.
        /// </summary>
        public ReverbHallViewModel ReverbHallAmbient { get; private set; }
        public ReverbHallViewModel ReverbHallCathedral { get; private set; }
        /// <summary>
        /// Maps to rack type ReverbHall and prefix "FxReverbHall.", so "Original" appears only in
        /// the property name.
        /// </summary>
        public ReverbHallViewModel ReverbHallOriginal { get; private set; }
        public ReverbHallViewModel ReverbHallRecordingRoom { get; private set; }
        public ReverbHallViewModel ReverbHallStadium { get; private set; }
        public ReverbHallViewModel ReverbHallTight { get; private set; }

        public DeNoiserViewModel DeNoiser { get; private set; }
        /// <summary>
        /// Loaded under the prefix "FxListenMicComp.".
        /// </summary>
        public LmcViewModel ListenMicCompressor { get; private set; }
        public PitchShifterViewModel PitchShifter { get; private set; }
        public VhdViewModel Vhd { get; private set; }
        public TransientShaperViewModel TransientShaper { get; private set; }
        public EnhancerViewModel Enhancer { get; private set; }

        public FftAnalyserViewModel FftAnalyser { get; private set; }
        public StereoMonitoringViewModel StereoMonitoring { get; private set; }
        public MultiFormatMonitoringViewModel MultiFormatMonitoring { get; private set; }
        public AutoBpmViewModel AutoBpm { get; private set; }
        public FenledexMeterViewModel FenledexMeter { get; private set; }
        public SubSynthViewModel SubSynth { get; private set; }
        public AutoPanViewModel AutoPan { get; private set; }
        public TfAnalyserViewModel TfAnalyser { get; private set; }

        /// <summary>
        /// Order matters here. The provider is assigned to SelectedEffect before assignerScope.Load
        /// receives SelectedEffect, and the effect view models are loaded last. Each call builds a
        /// new provider, so calling this method again replaces the one set earlier.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            this.ConfigureSelectedEffect(assignerScope);

            // These three are loaded into the current scope itself, with no name prefix added.
            assignerScope.Load(
                this.SlotsUsage,
                this.SelectedEffect,
                this.SourceView);

            // "OverallDspUsage" is the name this control is built under in the current scope.
            assignerScope.BuildAssignerControl(
                this.RackDspUsage, "OverallDspUsage");

            // Each key is a name prefix ending in a dot, and each value is the child loaded with
            // it. The trailing dot keeps keys such as "FxReverbHall." and "FxReverbHallAmbient."
            // from being leading parts of one another. Two identical keys would make the
            // collection initializer throw ArgumentException while building the dictionary, before
            // ExtendAndLoad is called. Adding an effect needs both a property set in the
            // constructor and an entry here.
            assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
            {
                { "Parametric6EQ.", this.Parametric6EQControlGraph },
                { "ParametricEQ.", this.Parametric10EQControlGraph },

                 {"FxPingPongDelay.", this.PingPongDelay },
                 {"FxTapeEcho.", this.TapeEchoDelay },
                 {"FxMultiTapDelay.", this.Multi6TapDelay },
                 {"FxMulti4TapDelay.", this.Multi4TapDelay },
                 {"FxMulti2TapDelay.", this.Multi2TapDelay },
                 {"FxSimpleDelay.", this.LongSimpleDelay },
                 {"FxShortSimpleDelay.", this.ShortSimpleDelay },
                 {"FxAutoGain4.", this.FourBandAutoMix },
                 {"FxAutoGain8.", this.EightBandAutoMix },
                 {"FxAutoGain12.", this.TwelveBandAutoMix },
                 
                 {"FxDrawEQ.", this.DrawEq },
                 {"FxGraphicEQ.", this.ThirtyTwoBandGraphicEq },
                 {"FxMEQ8.", this.EightBandMEq },
                 {"FxMEQ16.", this.SixteenBandMEq },
                 {"FxMEQ24.", this.TwentyFourBandMEq },
                 
                 {"DeEsser.", this.DeEsser },
                 {"FxLeVerb.", this.LeVerb },
                 {"FxBusComp.", this.BusComp },



                 {"FxBassAmp.", this.BassAmp },
                 {"FxAmpCab.", this.AmpCab },
                 {"FxReverbDegen.", this.ReverbDegen },
                 {"FxFuncGen.", this.FunctionGenerator },

                 {"FxChorusVocal.", this.ChorusVocal },
                 {"FxChorusStereo.", this.ChorusStereo },
                 {"FxChorusGuitar.", this.ChorusGuitar },
                 {"FxChorusBandSplit.", this.ChorusBandSplit },
                 {"FxPhaserClassic.", this.PhaserClassic },

                 {"FxFlangerClassic.", this.FlangerClassic},
                 {"FxFlangerEnvelope.", this.FlangerEnvelope},
                 {"FxFlangerBandsplit.", this.FlangerBandSplit},
                 {"FxFlangerPanning.", this.FlangerPanning},

                 {"FxDynamicEQ.", this.DynamicEq4 },
                 {"FxDynamicEQ2.", this.DynamicEq2 },
                 {"FxDynamicEQ1.", this.DynamicEq1 },

                 {"FxLissajousPhaseScope.", this.LissajousPhaseScope },
                 {"FxJellyfishPhaseScope.", this.JellyfishPhaseScope },
                 {"FxRackGate.", this.RackGate },
                 {"FxMultiBandComp.", this.MultiBandComp },
                 {"FxReverbGated.", this.ReverbGated },
                 {"FxReverbPlate.", this.ReverbPlate },
                 {"FxReverbHallAmbient.", this.ReverbHallAmbient },
                 {"FxReverbHallCathedral.", this.ReverbHallCathedral },
                 {"FxReverbHall.", this.ReverbHallOriginal },
                 {"FxReverbHallRecordingRoom.", this.ReverbHallRecordingRoom },
                 {"FxReverbHallStadium.", this.ReverbHallStadium },
                 {"FxReverbHallTight.", this.ReverbHallTight },
                 {"FxDeNoiser.", this.DeNoiser },
                 {"FxListenMicComp.", this.ListenMicCompressor },
                 {"FxPitchShifter.", this.PitchShifter },
                 {"FxVhd.", this.Vhd },
                 {"FxTransientShaper.", this.TransientShaper },
                 {"FxEnhancer.", this.Enhancer },

                 {"FxFftAnalyser.", this.FftAnalyser },
                 {"FxStereoMonitoring.", this.StereoMonitoring },
                 {"FxMultiFormatMonitoring.", this.MultiFormatMonitoring },
                 {"FxAutoBpm.", this.AutoBpm },
                 {"FxFenledexMeter.", this.FenledexMeter },
                 {"FxSubSynth.", this.SubSynth },
                 {"FxAutoPan.", this.AutoPan },
                 {"FxTfAnalyser.", this.TfAnalyser }

            });
        }

        /// <summary>
        /// Creates a PerEffectTypeDspUsageAssignerControl whose ControlId combines the name
        /// "PerEffectTypeDspUsage", the scope's Regularity and Regular, and the value 0, then hands
        /// it to SelectedEffect as its DSP usage provider. The ControlId depends on the scope,
        /// which the constructor does not have, so this runs from LoadInScope.
        /// </summary>
        private void ConfigureSelectedEffect(AssignerScope assignerScope)
        {
            var perEffectTypeDspUsageControl = new PerEffectTypeDspUsageAssignerControl(new ControlId("PerEffectTypeDspUsage", assignerScope.Regularity, assignerScope.Regular, 0));

            this.SelectedEffect.PerEffectTypeDspUsageProvider = perEffectTypeDspUsageControl;
        }
    }
}
