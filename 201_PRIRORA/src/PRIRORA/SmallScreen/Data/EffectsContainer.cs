/*
 * Creates one small-screen view model per effect rack type, keeps them in a lookup keyed by
 * EffectsRackType, and registers each with an assigner scope under its own name prefix. The
 * constructor builds an LED switch control and all the effect view models, storing each both in a
 * typed property and in effectsVmDictionary, then adds them as children of this container.
 * LoadInScope later binds the LED switch to a fixed name and hands the same view models to the
 * assigner scope keyed by string prefixes, so it depends on the constructor having filled every
 * property. GetEffectVmFromType lets callers that only hold a rack type reach the matching view
 * model without naming its property.
 */
using System.Collections.Generic;
using PRIRORA.ViewModel.Effects.EQ;
using PRIRORA.Effects.ViewModels.Delay.PingPongDelay;
using PRIRORA.Effects.ViewModels.Delay.TapeEchoDelay;
using PRIRORA.ViewModel.Effects.Delay.MultiTapDelay;
using PRIRORA.Effects.ViewModels.Delay.SimpleDelay;
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.Effects.ViewModels.Dynamics;
using PRIRORA.Effects.ViewModels.Reverb;
using PRIRORA.ViewModel.Effects.Tools.PhaseScope;
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.Effects.ViewModels.Tools.TransferFunctionAnalyser;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;
using PRIRORA.Effects.ViewModels.Modulation;
using FftAnalyserViewModel = PRIRORA.ViewModel.Effects.Tools.FftAnalyserViewModel;
using AutoBpmViewModel = PRIRORA.ViewModel.Effects.Tools.AutoBpmViewModel;
using FunctionGeneratorViewModel = PRIRORA.ViewModel.Effects.Tools.FunctionGeneratorViewModel;
using LmcViewModel = PRIRORA.ViewModel.Effects.Dynamics.LmcViewModel;
using FlangerPanningViewModel = PRIRORA.ViewModel.Effects.Modulation.FlangerPanningViewModel;
using VoicedChorusViewModel = PRIRORA.ViewModel.Effects.Modulation.VoicedChorusViewModel;
using PhaserClassicViewModel = PRIRORA.ViewModel.Effects.Modulation.PhaserClassicViewModel;

namespace PRIRORA.SmallScreen.Data
{
  /// <summary>
  /// Sealed container whose children are the effect view models; implementing ILoadsInAssignerScope
  /// lets an enclosing assigner scope load it the same way LoadInScope below loads each effect.
  /// </summary>
  public sealed class EffectsContainer : ContainerViewModel, ILoadsInAssignerScope
  {
    /// <summary>
    /// Created and added as a child before the effect lookup is built, and kept out of
    /// effectsVmDictionary, so a rack type lookup can never reach it.
    /// </summary>
    public LedSwitchAssignerControlViewModel DspDeallocated { get; private set; }
    /// <summary>
    /// Each effect property is assigned exactly once, inside the constructor's dictionary
    /// initializer; the private setters stop other classes from replacing an instance, which would
    /// leave the property and its lookup entry pointing at different objects.
    /// </summary>
    public PingPongDelaySmallScreenVm PingPongDelay { get; private set; }
    public TapeEchoDelaySmallScreenVm TapeEchoDelay { get; private set; }
    /// <summary>
    /// Multi6TapDelay, Multi4TapDelay and Multi2TapDelay share one class and differ only by the
    /// rack type passed to their constructor; Multi6TapDelay is keyed as plain
    /// EffectsRackType.MultiTapDelay but registered as "FxMulti6TapDelay.".
    /// </summary>
    public MultiTapDelaySmallScreenVm Multi6TapDelay { get; private set; }
    public MultiTapDelaySmallScreenVm Multi4TapDelay { get; private set; }
    public MultiTapDelaySmallScreenVm Multi2TapDelay { get; private set; }
    /// <summary>
    /// LongSimpleDelay is keyed as EffectsRackType.SimpleDelay and registered as "FxSimpleDelay.",
    /// so neither key carries the word used in the property name.
    /// </summary>
    public SimpleDelaySmallScreenVm LongSimpleDelay { get; private set; }
    public SimpleDelaySmallScreenVm ShortSimpleDelay { get; private set; }
    public StereoMonitoringViewModel StereoMonitoring { get; private set; }
    public MultiFormatMonitoringViewModel MultiFormatMonitoring { get; private set; }
    public BusCompViewModel BusComp { get; private set; }
    public PitchShifterViewModel PitchShifter { get; private set; }
    public FftAnalyserViewModel FftAnalyser { get; private set; }

    /// <summary>
    /// Six instances of one reverb class, told apart only by their EffectsRackType constructor
    /// argument; ReverbHallOriginal takes the plain ReverbHall type and the "FxReverbHall." prefix.
    /// </summary>
    public ReverbHallSmallScreenViewModel ReverbHallOriginal { get; private set; }
    public ReverbHallSmallScreenViewModel ReverbAmbient { get; private set; }
    public ReverbHallSmallScreenViewModel ReverbCathedral { get; private set; }
    public ReverbHallSmallScreenViewModel ReverbRecordingRoom { get; private set; }
    public ReverbHallSmallScreenViewModel ReverbStadium { get; private set; }
    public ReverbHallSmallScreenViewModel ReverbTight { get; private set; }
    public AutoBpmViewModel AutoBpm { get; private set; }

    public GraphicEQViewModel GraphicEq { get; private set; }
    /// <summary>
    /// The three MEQ instances share one class; each one's rack type key and its "FxMEQ" prefix
    /// must stay in step, since the same object is reached through both.
    /// </summary>
    public MEQViewModel Multi8BandEq { get; private set; }
    public MEQViewModel Multi16BandEq { get; private set; }
    public MEQViewModel Multi24BandEq { get; private set; }
    /// <summary>
    /// LeVerb is stored under EffectsRackType.Reverb but registered with the assigner as
    /// "FxLeVerb.", so a search for either name alone finds only one of its two uses.
    /// </summary>
    public LeVerbSmallScreenViewModel LeVerb { get; private set; }
    public PhaseScopeSmallScreenViewModel LissajousPhaseScope { get; private set; }
    public PhaseScopeSmallScreenViewModel JellyfishPhaseScope { get; private set; }
    public FenledexMeterSmallScreenViewModel FenledexMeterVm { get; private set; }


    public SubSynthSmallScreenViewModel SubSynth { get; private set; }
    public AutoPanViewModel AutoPan { get; private set; }

    /// <summary>
    /// Getter-only wrapper over the tfAnalyserVm field rather than an auto-property; the field is
    /// filled inside the constructor's initializer, keyed as TransferFunctionAnalyser and
    /// registered as "FxTfAnalyser.".
    /// </summary>
    public TfAnalyserViewModel TfAnalyser { get{ return tfAnalyserVm; } }
    /// <summary>
    /// Param10EqControlVm is keyed as EffectsRackType.ParametricEQ yet registered as
    /// "FxParametric10EQ.", while Param6EqControlVm uses Parametric6EQ in both places.
    /// </summary>
    public EqControlViewModel Param6EqControlVm { get; private set; }
    public EqControlViewModel Param10EqControlVm { get; private set; }
    public LmcViewModel LmcVm { get; private set; }
    public TransientShaperViewModel TransientShaperVm { get; private set; }
    /// <summary>
    /// Five SSAutoMixVm instances keyed AutoGain4 through AutoGain24 and registered with matching
    /// "FxAutoGain" prefixes, although the property names spell the numbers out in words.
    /// </summary>
    public SSAutoMixVm FourBandAutoMix { get; private set; }
    public SSAutoMixVm EightBandAutoMix { get; private set; }
    public SSAutoMixVm TwelveBandAutoMix { get; private set; }
    public SSAutoMixVm SixteenBandAutoMix { get; private set; }
    public SSAutoMixVm TwentyfourBandAutoMix { get; private set; }
    public DeEsserViewModel DeEsser { get; private set; }
    public ChorusBandSplitViewModel ChorusBandSplit { get; private set; }
    public ChorusGuitarViewModel ChorusGuitar { get; private set; }
    public BassAmpViewModel BassAmp { get; private set; }
    public AmpCabViewModel AmpCab { get; private set; }
    public FunctionGeneratorViewModel FunctionGenerator { get; private set; }
    public ReverbDegenViewModel ReverbDegen { get; private set; }
    /// <summary>
    /// ChorusStereo and ChorusVocal share VoicedChorusViewModel and are distinguished only by the
    /// rack type passed to it.
    /// </summary>
    public VoicedChorusViewModel ChorusStereo { get; private set; }
    public VoicedChorusViewModel ChorusVocal { get; private set; }

    public PhaserClassicViewModel PhaserClassic { get; private set; }
    public FlangerClassicViewModel FlangerClassic { get; private set; }
    public FlangerEnvelopeViewModel FlangerEnvelope { get; private set; }
    public FlangerBandSplitViewModel FlangerBandSplit { get; private set; }
    public FlangerPanningViewModel FlangerPanning { get; private set; }

    public DeNoiserViewModel DeNoiser { get; private set; }
    public EnhancerViewModel Enhancer { get; private set; }
    public VhdViewModel Vhd { get; private set; }

    public ReverbGatedViewModel ReverbGated { get; private set; }
    public ReverbPlateViewModel ReverbPlate { get; private set; }
    /// <summary>
    /// DynamicEq4 is the instance keyed as plain EffectsRackType.DynamicEQ and registered as
    /// "FxDynamicEQ."; all three dynamic EQ instances receive the same four flag arguments and
    /// differ only by rack type.
    /// </summary>
    public DynamicEQViewModel DynamicEq4 { get; private set; }
    public DynamicEQViewModel DynamicEq2 { get; private set; }
    public DynamicEQViewModel DynamicEq1 { get; private set; }
    public  RackGateSmallScreenViewModel RackGate { get; private set; }
    public  MultiBandCompViewModel MultiBandComp { get; private set; }
    public  DrawEQViewModel DrawEq { get; private set; }
    public  SignalDetectorViewModel SignalDetector { get; private set; }
    /// <summary>
    /// Blitzer and PSE, like TfAnalyser, expose readonly fields through getter-only properties; PSE
    /// is keyed as PrimarySourceExpander and registered as "FxPSE.".
    /// </summary>
    public  BlitzerViewModel Blitzer { get { return blitzerVm; } }
    public PrimarySourceExpanderViewModel PSE { get { return pseVm; } }

    /// <summary>
    /// Assigned inside the constructor's collection initializer, which readonly permits because the
    /// initializer runs in the constructor; they cannot be reassigned afterwards.
    /// </summary>
    private readonly TfAnalyserViewModel tfAnalyserVm;
    private readonly BlitzerViewModel blitzerVm;
    private readonly PrimarySourceExpanderViewModel pseVm;

    /// <summary>
    /// Maps each rack type to the view model built for it; written only in the constructor and read
    /// by AddChildren and GetEffectVmFromType. Keys must be unique: a repeated EffectsRackType in
    /// the initializer makes Dictionary.Add throw ArgumentException and the constructor fail.
    /// </summary>
    private readonly Dictionary<EffectsRackType, UIFramework.ViewModel> effectsVmDictionary;

    /// <summary>
    /// Each entry creates a view model and assigns it to its property in one expression, so adding
    /// an effect means adding a property, an entry here and a prefix in LoadInScope; where the rack
    /// type is also passed to the view model's constructor, it must match the key.
    /// </summary>
    public EffectsContainer()
    {
      // Added as a child on its own because it is not among the dictionary values added at the end
      // of the constructor.
      AddChildren(DspDeallocated = new LedSwitchAssignerControlViewModel());
      // For example, the MEQ16 entry builds MEQViewModel(EffectsRackType.MEQ16, 16), stores it in
      // Multi16BandEq, and Add places that same reference under the MEQ16 key, so the property and
      // the lookup share one instance.
      effectsVmDictionary = new Dictionary<EffectsRackType, UIFramework.ViewModel>
      {
        { EffectsRackType.Parametric6EQ, Param6EqControlVm = new EqControlViewModel(EffectsRackType.Parametric6EQ) },
        { EffectsRackType.ParametricEQ, Param10EqControlVm = new EqControlViewModel(EffectsRackType.ParametricEQ) },
        { EffectsRackType.PingPongDelay, PingPongDelay = new PingPongDelaySmallScreenVm(false) },
        { EffectsRackType.TapeEcho, TapeEchoDelay = new TapeEchoDelaySmallScreenVm(false) },
        { EffectsRackType.MultiTapDelay, Multi6TapDelay = new MultiTapDelaySmallScreenVm(EffectsRackType.MultiTapDelay, false) },
        { EffectsRackType.Multi4TapDelay, Multi4TapDelay = new MultiTapDelaySmallScreenVm(EffectsRackType.Multi4TapDelay, false) },
        { EffectsRackType.Multi2TapDelay, Multi2TapDelay = new MultiTapDelaySmallScreenVm(EffectsRackType.Multi2TapDelay, false) },
        { EffectsRackType.SimpleDelay, LongSimpleDelay = new SimpleDelaySmallScreenVm(EffectsRackType.SimpleDelay, false) },
        { EffectsRackType.ShortSimpleDelay, ShortSimpleDelay = new SimpleDelaySmallScreenVm(EffectsRackType.ShortSimpleDelay, false) },
        { EffectsRackType.AutoGain4, FourBandAutoMix = new SSAutoMixVm(EffectsRackType.AutoGain4) },
        { EffectsRackType.AutoGain8, EightBandAutoMix = new SSAutoMixVm(EffectsRackType.AutoGain8) },
        { EffectsRackType.AutoGain12, TwelveBandAutoMix = new SSAutoMixVm(EffectsRackType.AutoGain12) },
        { EffectsRackType.AutoGain16, SixteenBandAutoMix = new SSAutoMixVm(EffectsRackType.AutoGain16) },
        { EffectsRackType.AutoGain24, TwentyfourBandAutoMix = new SSAutoMixVm(EffectsRackType.AutoGain24) },
        { EffectsRackType.DrawEQ, DrawEq = new DrawEQViewModel()},
        { EffectsRackType.GraphicEQ, GraphicEq = new GraphicEQViewModel(EffectsRackType.GraphicEQ, 32) },
        { EffectsRackType.MEQ8, Multi8BandEq = new MEQViewModel(EffectsRackType.MEQ8, 8) },
        { EffectsRackType.MEQ16, Multi16BandEq = new MEQViewModel(EffectsRackType.MEQ16, 16) },
        { EffectsRackType.MEQ24, Multi24BandEq = new MEQViewModel(EffectsRackType.MEQ24, 24)},
        { EffectsRackType.DeEsser, DeEsser = new DeEsserViewModel(true) },
        { EffectsRackType.Reverb, LeVerb = new LeVerbSmallScreenViewModel() },
        { EffectsRackType.BusComp, BusComp = new BusCompViewModel() },
        { EffectsRackType.BassAmp, BassAmp = new BassAmpViewModel(true) },
        { EffectsRackType.AmpCab, AmpCab = new AmpCabViewModel(true) },
        { EffectsRackType.ReverbDegen, ReverbDegen = new ReverbDegenViewModel(true) },
        { EffectsRackType.FuncGen, FunctionGenerator = new FunctionGeneratorViewModel() },
        { EffectsRackType.ChorusVocal, ChorusVocal = new VoicedChorusViewModel(EffectsRackType.ChorusVocal) },
        { EffectsRackType.ChorusStereo, ChorusStereo = new VoicedChorusViewModel(EffectsRackType.ChorusStereo) },
        { EffectsRackType.ChorusGuitar, ChorusGuitar = new ChorusGuitarViewModel( true) },
        { EffectsRackType.ChorusBandSplit, ChorusBandSplit = new ChorusBandSplitViewModel( true) },
        { EffectsRackType.PhaserClassic, PhaserClassic = new PhaserClassicViewModel() },
        { EffectsRackType.FlangerClassic, FlangerClassic = new FlangerClassicViewModel( true) },
        { EffectsRackType.FlangerEnvelope, FlangerEnvelope = new FlangerEnvelopeViewModel( true) },
        { EffectsRackType.FlangerBandsplit, FlangerBandSplit = new FlangerBandSplitViewModel( true) },
        { EffectsRackType.FlangerPanning, FlangerPanning = new FlangerPanningViewModel() },
        { EffectsRackType.DynamicEQ, DynamicEq4 = new DynamicEQViewModel(EffectsRackType.DynamicEQ, true, false, true, false) },
        { EffectsRackType.DynamicEQ2, DynamicEq2 = new DynamicEQViewModel(EffectsRackType.DynamicEQ2, true, false, true, false) },
        { EffectsRackType.DynamicEQ1, DynamicEq1 = new DynamicEQViewModel(EffectsRackType.DynamicEQ1, true, false, true, false) },
        { EffectsRackType.LissajousPhaseScope, LissajousPhaseScope = new PhaseScopeSmallScreenViewModel(EffectsRackType.LissajousPhaseScope) },
        { EffectsRackType.JellyfishPhaseScope, JellyfishPhaseScope = new PhaseScopeSmallScreenViewModel(EffectsRackType.JellyfishPhaseScope) },
        { EffectsRackType.RackGate, RackGate = new RackGateSmallScreenViewModel() },
        { EffectsRackType.MultiBandComp, MultiBandComp = new MultiBandCompViewModel() },
        { EffectsRackType.ReverbGated, ReverbGated = new ReverbGatedViewModel( true) },
        { EffectsRackType.ReverbPlate, ReverbPlate = new ReverbPlateViewModel( true) },
        { EffectsRackType.ReverbHall, ReverbHallOriginal = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHall) },
        { EffectsRackType.ReverbHallAmbient, ReverbAmbient = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallAmbient) },
        { EffectsRackType.ReverbHallCathedral, ReverbCathedral = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallCathedral) },
        { EffectsRackType.ReverbHallRecordingRoom, ReverbRecordingRoom = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallRecordingRoom) },
        { EffectsRackType.ReverbHallStadium, ReverbStadium = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallStadium) },
        { EffectsRackType.ReverbHallTight, ReverbTight = new ReverbHallSmallScreenViewModel(EffectsRackType.ReverbHallTight) },
        { EffectsRackType.DeNoiser, DeNoiser = new DeNoiserViewModel( true) },
        { EffectsRackType.ListenMicComp, LmcVm = new LmcViewModel() },
        { EffectsRackType.PitchShifter, PitchShifter = new PitchShifterViewModel( true) },
        { EffectsRackType.VHD, Vhd = new VhdViewModel( true) },
        { EffectsRackType.TransientShaper, TransientShaperVm = new TransientShaperViewModel(true) },
        { EffectsRackType.Enhancer, Enhancer = new EnhancerViewModel( true) },
        { EffectsRackType.FFTAnalyser, FftAnalyser = new FftAnalyserViewModel( true, false) },
        { EffectsRackType.StereoMonitoring, StereoMonitoring = new StereoMonitoringViewModel () },
        { EffectsRackType.MultiFormatMonitoring, MultiFormatMonitoring = new MultiFormatMonitoringViewModel() },
        { EffectsRackType.AutoBpm, AutoBpm = new AutoBpmViewModel(true, false) },
        { EffectsRackType.FENLEDEXMeter, FenledexMeterVm = new FenledexMeterSmallScreenViewModel() },
        { EffectsRackType.SubSynth, SubSynth = new SubSynthSmallScreenViewModel()},
        { EffectsRackType.AutoPan, AutoPan = new AutoPanViewModel(true, true) },
        { EffectsRackType.TransferFunctionAnalyser, tfAnalyserVm = new TfAnalyserViewModel() },
        { EffectsRackType.SignalDetector, SignalDetector = new SignalDetectorViewModel(true) },
        { EffectsRackType.Blitzer, blitzerVm = new BlitzerViewModel(true, true) },
        { EffectsRackType.PrimarySourceExpander, pseVm = new PrimarySourceExpanderViewModel(false, true, true) }
      };
      // Registers all the effect view models as children of this container in one call; without it
      // they would be reachable by property and by lookup but not through the container's
      // children.
      AddChildren(effectsVmDictionary.Values);
    }

    /// <summary>
    /// Requires a non-null assignerScope: the first statement dereferences it, so null throws
    /// NullReferenceException before anything is bound.
    /// </summary>
    public void LoadInScope(AssignerScope assignerScope)
    {
      // The LED switch is bound directly under a fixed control name, unlike the effects, which
      // each load their own controls beneath a prefix through ExtendAndLoad.
      assignerScope.BuildAssignerControl(DspDeallocated, "DSPDeallocated");
      // Each key is a prefix ending in a dot, paired with the view model that loads its controls
      // under it; every effect view model built in the constructor appears here once. Prefix names
      // do not always follow the rack type names, so both lists must be kept in step by hand. A
      // repeated prefix makes the initializer throw ArgumentException before ExtendAndLoad runs,
      // and every value must implement ILoadsInAssignerScope or the entry will not compile.
      assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
      {
        { "FxPingPongDelay.", PingPongDelay},
        { "FxTapeEcho.", TapeEchoDelay},
        { "FxMulti6TapDelay.", Multi6TapDelay},
        { "FxMulti4TapDelay.", Multi4TapDelay},
        { "FxMulti2TapDelay.", Multi2TapDelay},
        { "FxSimpleDelay.", LongSimpleDelay},
        { "FxShortSimpleDelay.", ShortSimpleDelay},
        { "FxStereoMonitoring.", StereoMonitoring},
        { "FxMultiFormatMonitoring.", MultiFormatMonitoring},
        { "FxBusComp.", BusComp},
        { "FxPitchShifter." , PitchShifter},
        { "FxFftAnalyser.", FftAnalyser},
        { "FxReverbHall.", ReverbHallOriginal},
        { "FxReverbHallAmbient." , ReverbAmbient},
        { "FxReverbHallCathedral." , ReverbCathedral},
        { "FxReverbHallRecordingRoom.", ReverbRecordingRoom},
        { "FxReverbHallStadium.",ReverbStadium},
        { "FxReverbHallTight.",ReverbTight},
        { "FxAutoBpm.",AutoBpm},
        { "FxGraphicEQ.", GraphicEq},
        { "FxMEQ8.", Multi8BandEq},
        { "FxMEQ16.", Multi16BandEq},
        { "FxMEQ24.", Multi24BandEq},
        { "FxLeVerb.", LeVerb},
        { "FxLissajousPhaseScope.", LissajousPhaseScope},
        { "FxJellyfishPhaseScope.", JellyfishPhaseScope},
        { "FxFenledexMeter." ,FenledexMeterVm},
        { "FxSubSynth." ,SubSynth},
        { "FxAutoPan.", AutoPan},
        { "FxTfAnalyser." ,TfAnalyser},
        { "FxParametric6EQ." ,Param6EqControlVm},
        { "FxParametric10EQ." ,Param10EqControlVm},
        { "FxListenMicComp." ,LmcVm},
        { "FxTransientShaper.", TransientShaperVm},
        { "FxDeEsser." ,DeEsser},
        { "FxChorusBandSplit." ,ChorusBandSplit},
        { "FxChorusGuitar." ,ChorusGuitar},
        { "FxBassAmp." ,BassAmp},
        { "FxAmpCab." ,AmpCab},
        { "FxFuncGen." ,FunctionGenerator},
        { "FxReverbDegen." ,ReverbDegen },
        { "FxChorusStereo." ,ChorusStereo},
        { "FxChorusVocal." ,ChorusVocal},
        { "FxPhaserClassic." ,PhaserClassic},
        { "FxFlangerClassic." ,FlangerClassic},
        { "FxFlangerEnvelope." ,FlangerEnvelope},
        { "FxFlangerBandsplit." ,FlangerBandSplit},
        { "FxFlangerPanning." ,FlangerPanning},
        { "FxDeNoiser." ,DeNoiser},
        { "FxEnhancer." ,Enhancer},
        { "FxVhd." ,Vhd},
        { "FxReverbGated."  ,ReverbGated},
        { "FxReverbPlate."  ,ReverbPlate},
        { "FxDynamicEQ."  ,DynamicEq4},
        { "FxDynamicEQ1." ,DynamicEq1},
        { "FxDynamicEQ2." ,DynamicEq2},
        { "FxRackGate."  ,RackGate},
        { "FxMultiBandComp." ,MultiBandComp},
        { "FxDrawEQ." ,DrawEq},
        { "FxAutoGain4."  ,FourBandAutoMix},
        { "FxAutoGain8." ,EightBandAutoMix},
        { "FxAutoGain12." ,TwelveBandAutoMix},
        { "FxAutoGain16." ,SixteenBandAutoMix},
        { "FxAutoGain24." ,TwentyfourBandAutoMix},
        { "FxSignalDetector." ,SignalDetector},
        { "FxBlitzer." ,Blitzer},
        {"FxPSE." ,PSE}
      });
    }

    /// <summary>
    /// Returns the view model registered for a rack type, or null when the type has no entry, so
    /// callers must check the result before using it.
    /// </summary>
    public UIFramework.ViewModel GetEffectVmFromType(EffectsRackType type)
    {
      // ContainsKey followed by the indexer does two lookups, and because the dictionary is
      // written only in the constructor, the key cannot disappear between them. Example:
      // EffectsRackType.ReverbPlate yields the ReverbPlate instance, while a rack type with no
      // entry yields null rather than a KeyNotFoundException.
      return effectsVmDictionary.ContainsKey(type)
        ? effectsVmDictionary[type]
        : null;
    }
  }
}
