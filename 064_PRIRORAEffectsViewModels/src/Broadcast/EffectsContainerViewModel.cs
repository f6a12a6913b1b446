/*
 * Builds one view model for each supported effects rack type, keeps them in a dictionary keyed by
 * rack type, and also exposes each one through its own property. When the selected effect reports
 * a new rack type, the matching view model is looked up and published as the selected one, and the
 * presets model is told the new type. Manual routing availability is derived from that selection
 * and from the manual routing return routes, and a change notification is raised whenever either
 * input changes. LoadInScope connects the selected effect, three assigner controls, routing, the
 * source view and every rack model that can load under an "EffectsContainerVM." name prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.Effects.ViewModels.Common;
using PRIRORA.Effects.ViewModels.Delay.BasicDelay;
using PRIRORA.Effects.ViewModels.Delay.MultiTapDelay;
using PRIRORA.Effects.ViewModels.Delay.PingPongDelay;
using PRIRORA.Effects.ViewModels.Delay.SimpleDelay;
using PRIRORA.Effects.ViewModels.Delay.TapeEchoDelay;
using PRIRORA.Effects.ViewModels.Dynamics;
using PRIRORA.Effects.ViewModels.Dynamics.DynamicEQ;
using PRIRORA.Effects.ViewModels.EQ;
using PRIRORA.Effects.ViewModels.Modulation;
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.Effects.ViewModels.Reverb;
using PRIRORA.Effects.ViewModels.Tools;
using PRIRORA.Effects.ViewModels.Tools.LoudnessMeter;
using PRIRORA.Effects.ViewModels.Tools.MatrixMixer;
using PRIRORA.Effects.ViewModels.Tools.PhaseScope;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;

namespace PRIRORA.Effects.ViewModels.Broadcast
{
	using ViewModel = PRIRORA.UIFramework.ViewModel;

	/// <summary>
	/// Acts as the parent of all effect front-panel view models and switches between them based on
	/// the selected effect's rack type.
	/// </summary>
	public class EffectsContainerViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		/// <summary>
		/// Created before the rack dictionary so that the Summer view model receives a non-null
		/// source view, and later subscribed to the selected effect's rack-slave and label changes.
		/// </summary>
		private readonly EffectsViewSourceViewModel sourceView;
		/// <summary>
		/// Maps each rack type to its single view model instance; the same instances are also held
		/// by the typed properties, so a lookup here and the matching property return the same
		/// object until a public setter reassigns that property.
		/// </summary>
		private readonly Dictionary<EffectsRackType, ViewModel> rackViewModels;
		/// <summary>
		/// Null when the current rack type has no entry in rackViewModels, which is one of the
		/// conditions for manual routing to be available.
		/// </summary>
		private ViewModel selectedRackViewModel;
		private ManualRoutingGuiViewModel manualRoutingGuiViewModel;

		/// <summary>
		/// The order of steps matters: sourceView must exist before the dictionary is built, and
		/// the routing view model must exist before its return routes are subscribed to.
		/// </summary>
		public EffectsContainerViewModel(EffectsPresetsViewModel effectsPresets)
		{
			Presets = effectsPresets;
			// Summer's constructor below reads SourceView, so assigning sourceView here first
			// keeps it from receiving null.
			AddChildren(sourceView = new EffectsViewSourceViewModel());
			// The collection initializer calls Add for each entry, so a rack type listed twice
			// would throw ArgumentException here; each entry also stores its instance in the
			// matching property.
			rackViewModels = new Dictionary<EffectsRackType, ViewModel>
				{
					{ EffectsRackType.AllPass, AllPass = new AllPassViewModel() },
					{ EffectsRackType.AmbisonicsDecoder, AmbisonicsDecoder = new AmbisonicsDecoderViewModel() },
					{ EffectsRackType.AmbisonicsDecoder2, AmbisonicsDecoder2 = new AmbisonicsDecoder2ViewModel() },
					{ EffectsRackType.AmbisonicsEncoder, AmbisonicsEncoder = new AmbisonicsEncoderViewModel() },
					{ EffectsRackType.AmbisonicsTranscoder, AmbisonicsTranscoder = new AmbisonicsTranscoderViewModel(false, true, false) },
					{ EffectsRackType.AmpCab, AmpCab = new AmpCabViewModel(false) },
					{ EffectsRackType.BassAmp, BassAmp = new BassAmpViewModel(false) },
					{ EffectsRackType.BbcPpm, BbcPpm = new BbcPpmViewModel("Tools\\BbcPpm\\BbcPpm_Mono.png", "Tools\\BbcPpm\\BbcPpm_LR.png", "Tools\\BbcPpm\\BbcPpm_MS.png", "Tools\\BbcPpm\\BbcPpm_Frame.png") },
					{ EffectsRackType.BinauralRendererLarge, BinauralRendererLarge = new BinauralRendererViewModel(EffectsRackType.BinauralRendererLarge, false) },
					{ EffectsRackType.BinauralRendererMedium, BinauralRendererMedium = new BinauralRendererViewModel(EffectsRackType.BinauralRendererMedium, false) },
					{ EffectsRackType.BinauralRendererSmall, BinauralRendererSmall = new BinauralRendererViewModel(EffectsRackType.BinauralRendererSmall, false) },
					{ EffectsRackType.BlitsGenerator, BlitsGenerator = new MainMenuBlitsGeneratorViewModel() },
					{ EffectsRackType.BusComp, BusComp = new BusCompViewModel() },
					{ EffectsRackType.ChorusBandSplit, ChorusBandSplit = new ChorusBandSplitViewModel(false) },
					{ EffectsRackType.ChorusGuitar, ChorusGuitar = new ChorusGuitarViewModel(false) },
					{ EffectsRackType.ChorusStereo, ChorusStereo = new VoicedChorusViewModel(EffectsRackType.ChorusStereo, false) },
					{ EffectsRackType.ChorusVocal, ChorusVocal = new VoicedChorusViewModel(EffectsRackType.ChorusVocal, false) },
					{ EffectsRackType.DeEsser, DeEsser = new DeEsserViewModel(false) },
					{ EffectsRackType.DeNoiser, DeNoiser = new DeNoiserViewModel(false) },
					{ EffectsRackType.DownMixerMono, MonoDownMixer = new DownMixerViewModel(EffectsRackType.DownMixerMono) },
					{ EffectsRackType.DownMixerStereo, StereoDownMixer = new DownMixerViewModel(EffectsRackType.DownMixerStereo) },
					{ EffectsRackType.DynamicEq4, DynamicEq4 = new DynamicEQViewModel(EffectsRackType.DynamicEq4, false, true, false, true) },
					{ EffectsRackType.DynamicEq1, DynamicEq1 = new DynamicEQViewModel(EffectsRackType.DynamicEq1, false, true, false, true) },
					{ EffectsRackType.DynamicEq2, DynamicEq2 = new DynamicEQViewModel(EffectsRackType.DynamicEq2, false, true, false, true) },
					{ EffectsRackType.Enhancer, Enhancer = new EnhancerViewModel(false) },
					{ EffectsRackType.FftAnalyser, FftAnalyser = new FftAnalyserViewModel() },
					{ EffectsRackType.FlangerBandsplit, FlangerBandsplit = new FlangerBandSplitViewModel(false) },
					{ EffectsRackType.FlangerClassic, FlangerClassic = new FlangerClassicViewModel(false) },
					{ EffectsRackType.FlangerEnvelope, FlangerEnvelope = new FlangerEnvelopeViewModel(false) },
					{ EffectsRackType.FlangerPanning, FlangerPanning = new FlangerPanningViewModel(false) },
					{ EffectsRackType.FunctionGeneratorPlus, FunctionGeneratorPlus = new FunctionGeneratorPlusViewModel() },
					{ EffectsRackType.GraphicEq, GraphicEq = new GraphicEQViewModel(EffectsRackType.GraphicEq, 32) },
					{ EffectsRackType.JellyfishPhaseScope, JellyfishPhaseScope = new PhaseScopeFrontPanelViewModel(EffectsRackType.JellyfishPhaseScope) },
					{ EffectsRackType.LissajousPhaseScope, LissajousPhaseScope = new PhaseScopeFrontPanelViewModel(EffectsRackType.LissajousPhaseScope) },
					{ EffectsRackType.ListenMicComp, ListenMicComp = new LmcViewModel(false) },
					{ EffectsRackType.LongBasicDelay, LongBasicDelay = new BasicDelayViewModel(EffectsRackType.LongBasicDelay) },
					{ EffectsRackType.LoudnessMeter, LoudnessMeter = new LoudnessMeterViewModel(true, true, true, string.Empty) },
					{ EffectsRackType.LtRtDecoder, LtRtDecoder = new LtRtDecoderViewModel() },
					{ EffectsRackType.LtRtDownMixer, LtRtDownMixer = new LtRtDownMixerViewModel() },
					{ EffectsRackType.MatrixMixerLarge, MatrixMixerLarge = new MatrixMixerViewModel(EffectsRackType.MatrixMixerLarge, 12) },
					{ EffectsRackType.MatrixMixerSmall, MatrixMixerSmall = new MatrixMixerViewModel(EffectsRackType.MatrixMixerSmall, 12) },
					{ EffectsRackType.Multi16BandEq, Multi16BandEq = new MEQViewModel(EffectsRackType.Multi16BandEq, 16) },
					{ EffectsRackType.Multi24BandEq, Multi24BandEq = new MEQViewModel(EffectsRackType.Multi24BandEq, 24) },
					{ EffectsRackType.Multi8BandEq, Multi8BandEq = new MEQViewModel(EffectsRackType.Multi8BandEq, 8) },
					{ EffectsRackType.Multi2TapDelay, Multi2TapDelay = new MultiTapDelayMainViewVm(EffectsRackType.Multi2TapDelay, 2) },
					{ EffectsRackType.Multi4TapDelay, Multi4TapDelay = new MultiTapDelayMainViewVm(EffectsRackType.Multi4TapDelay, 4) },
					{ EffectsRackType.MultiBandComp, MultiBandComp = new MultiBandCompViewModel() },
					{ EffectsRackType.Multi6TapDelay, Multi6TapDelay = new MultiTapDelayMainViewVm(EffectsRackType.Multi6TapDelay, 6) },
					{ EffectsRackType.Parametric6EQControlGraph, Parametric6EQControlGraph = new EqControlViewModel(EffectsRackType.Parametric6EQControlGraph) },
					{ EffectsRackType.Parametric10EQControlGraph, Parametric10EQControlGraph = new EqControlViewModel(EffectsRackType.Parametric10EQControlGraph) },
					{ EffectsRackType.PhaserClassic, PhaserClassic = new PhaserClassicViewModel(false) },
					{ EffectsRackType.PingPongDelay, PingPongDelay = new PingPongDelayViewModel() },
					{ EffectsRackType.PitchShifter, PitchShifter = new PitchShifterViewModel(false) },
					{ EffectsRackType.RackGate, RackGate = new RackGateViewModel() },
					{ EffectsRackType.LeVerb, LeVerb = new LeVerbViewModel() },
					{ EffectsRackType.ReverbDegen, ReverbDegen = new ReverbDegenViewModel(false) },
					{ EffectsRackType.ReverbGated, ReverbGated = new ReverbGatedViewModel(false) },
					{ EffectsRackType.ReverbHallAmbient, ReverbHallAmbient = new ReverbHallViewModel(EffectsRackType.ReverbHallAmbient) },
					{ EffectsRackType.ReverbHallCathedral, ReverbHallCathedral = new ReverbHallViewModel(EffectsRackType.ReverbHallCathedral) },
					{ EffectsRackType.ReverbHallRecordingRoom, ReverbHallRecordingRoom = new ReverbHallViewModel(EffectsRackType.ReverbHallRecordingRoom) },
					{ EffectsRackType.ReverbHallStadium, ReverbHallStadium = new ReverbHallViewModel(EffectsRackType.ReverbHallStadium) },
					{ EffectsRackType.ReverbHallTight, ReverbHallTight = new ReverbHallViewModel(EffectsRackType.ReverbHallTight) },
					{ EffectsRackType.ReverbPlate, ReverbPlate = new ReverbPlateViewModel(false) },
					{ EffectsRackType.ShortBasicDelay, ShortBasicDelay = new BasicDelayViewModel(EffectsRackType.ShortBasicDelay) },
					{ EffectsRackType.ShortSimpleDelay, ShortSimpleDelay = new SimpleDelayViewModel(EffectsRackType.ShortSimpleDelay) },
					{ EffectsRackType.SignalDetector, SignalDetector = new SignalDetectorViewModel(false) },
					{ EffectsRackType.LongSimpleDelay, LongSimpleDelay = new SimpleDelayViewModel(EffectsRackType.LongSimpleDelay) },
					{ EffectsRackType.FenledexMeter, FenledexMeter = new FenledexMeterViewModel() },
					{ EffectsRackType.StereoIdentGenerator, StereoIdentGenerator = new MainMenuStereoIdentGeneratorViewModel() },
					{ EffectsRackType.Summer, Summer = new SummerViewModel(string.Empty, "Tools\\Summer\\Summer_Diagram.png", SourceView) },
					{ EffectsRackType.TapeEchoDelay, TapeEchoDelay = new TapeEchoDelayViewModel() },
					{ EffectsRackType.TransientShaper, TransientShaper = new TransientShaperViewModel(false) },
					{ EffectsRackType.TruePeakMeter, TruePeakMeter = new TruePeakMeterViewModel(false, true, string.Empty) },
					{ EffectsRackType.UpMixer, UpMixer = new UpMixerViewModel() },
					{ EffectsRackType.Vhd, Vhd = new VhdViewModel(false) }
				};
			// Registers every rack view model as a child of the container in a single call.
			AddChildren(rackViewModels.Values);
			AddChildren(SelectedEffect = new SelectedEffectViewModel(), FxResetViewModel = new LedSwitchAssignerControlViewModel(), SlotAssignmentViewModel = new AssignmentViewModel(), DspDeallocated = new LedSwitchAssignerControlViewModel());
			// Goes through the property setter, which raises the IsManualRoutingAvailable
			// notification once the routing model exists.
			AddChildren(ManualRoutingGuiViewModel = new ManualRoutingGuiViewModel());
			// Without this subscription, IsManualRoutingAvailable would not be re-announced when
			// the return routes change, because its value reads ReturnRoutes.Any.
			ManualRoutingGuiViewModel.ReturnRoutes.PropertyChanged += OnReturnRoutesPropertyChanged;
			// This event drives the whole selection path: rack type, then the selected rack view
			// model, then presets.
			SelectedEffect.EffectInstanceRackTypeChanged += OnEffectInstanceRackTypeChanged;
			// Forwards rack-slave and label changes from the selected effect's instance data
			// straight to the source view's handler.
			SelectedEffect.InstanceData.RackSlavesAndLabelsChanged += SourceView.RackSlavesAndLabelsChanged;
		}

		/// <summary>
		/// Assigned once in the constructor; its InstanceData supplies the rack type that chooses
		/// the displayed view model.
		/// </summary>
		public SelectedEffectViewModel SelectedEffect { get; private set; }

		[SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "value")]
		public ViewModel SelectedEffectRackEffectTypeViewModel
		{
			get { return selectedRackViewModel; }
			// Has no equality check, so both notifications are raised even when the same view
			// model is assigned again.
			private set
			{
				selectedRackViewModel = value;
				OnPropertyChanged("SelectedEffectRackEffectTypeViewModel");
				// Raised too because IsManualRoutingAvailable depends on whether a rack view model
				// is selected.
				OnPropertyChanged("IsManualRoutingAvailable");
			}
		}

		public ManualRoutingGuiViewModel ManualRoutingGuiViewModel
		{
			get { return manualRoutingGuiViewModel; }
			// Only the constructor sets this, so the routing model stays non-null after
			// construction.
			private set
			{
				manualRoutingGuiViewModel = value;
				OnPropertyChanged("IsManualRoutingAvailable");
			}
		}

		public LedSwitchAssignerControlViewModel FxResetViewModel { get; private set; }

		public AssignmentViewModel SlotAssignmentViewModel { get; private set; }

		/// <summary>
		/// True only when no rack view model is selected, the routing model exists and
		/// ReturnRoutes.Any holds. For example, a rack type with a dictionary entry yields a
		/// non-null selection and so false, whatever the routes are.
		/// </summary>
		public bool IsManualRoutingAvailable
		{
			get { return SelectedEffectRackEffectTypeViewModel == null && ManualRoutingGuiViewModel != null && ManualRoutingGuiViewModel.ReturnRoutes.Any; }
		}

		/// <summary>
		/// Receives SetEffectsRackType on every rack type change, including types that have no rack
		/// view model.
		/// </summary>
		public EffectsPresetsViewModel Presets { get; private set; }

		/// <summary>
		/// These properties are filled in the constructor alongside the dictionary entries.
		/// Reassigning one that has a public setter does not update rackViewModels, so selection
		/// and LoadInScope keep using the instance created in the constructor.
		/// </summary>
		public AllPassViewModel AllPass { get; private set; }

		public AmbisonicsEncoderViewModel AmbisonicsEncoder { get; private set; }

		public AmbisonicsDecoderViewModel AmbisonicsDecoder { get; private set; }

		/// <summary>
		/// Get-only auto-properties such as this one can be assigned only during construction,
		/// which happens inside the dictionary initializer.
		/// </summary>
		public AmbisonicsDecoder2ViewModel AmbisonicsDecoder2 { get; }

		public AmpCabViewModel AmpCab { get; set; }

		public BassAmpViewModel BassAmp { get; set; }

		public MainMenuBlitsGeneratorViewModel BlitsGenerator { get; set; }

		public BusCompViewModel BusComp { get; set; }

		public ChorusBandSplitViewModel ChorusBandSplit { get; private set; }

		public ChorusGuitarViewModel ChorusGuitar { get; private set; }

		public VoicedChorusViewModel ChorusStereo { get; private set; }

		public VoicedChorusViewModel ChorusVocal { get; private set; }

		public BasicDelayViewModel ShortBasicDelay { get; set; }

		public BasicDelayViewModel LongBasicDelay { get; set; }

		public DeEsserViewModel DeEsser { get; set; }

		public DeNoiserViewModel DeNoiser { get; set; }

		public DynamicEQViewModel DynamicEq4 { get; set; }

		public DynamicEQViewModel DynamicEq2 { get; set; }

		public DynamicEQViewModel DynamicEq1 { get; set; }

		public EnhancerViewModel Enhancer { get; set; }

		public FlangerBandSplitViewModel FlangerBandsplit { get; set; }

		public FlangerClassicViewModel FlangerClassic { get; set; }

		public FlangerEnvelopeViewModel FlangerEnvelope { get; set; }

		public FlangerPanningViewModel FlangerPanning { get; set; }

		public FftAnalyserViewModel FftAnalyser { get; private set; }

		public FunctionGeneratorPlusViewModel FunctionGeneratorPlus { get; set; }

		public GraphicEQViewModel GraphicEq { get; set; }

		public PhaseScopeFrontPanelViewModel LissajousPhaseScope { get; private set; }

		public PhaseScopeFrontPanelViewModel JellyfishPhaseScope { get; private set; }

		public LmcViewModel ListenMicComp { get; private set; }

		public LoudnessMeterViewModel LoudnessMeter { get; private set; }

		public LtRtDecoderViewModel LtRtDecoder { get; private set; }

		public LtRtDownMixerViewModel LtRtDownMixer { get; private set; }

		public MatrixMixerViewModel MatrixMixerSmall { get; private set; }

		public MatrixMixerViewModel MatrixMixerLarge { get; private set; }

		public MEQViewModel Multi8BandEq { get; private set; }

		public MEQViewModel Multi16BandEq { get; private set; }

		public MEQViewModel Multi24BandEq { get; private set; }

		public EqControlViewModel Parametric6EQControlGraph { get; private set; }

		public EqControlViewModel Parametric10EQControlGraph { get; private set; }

		public DownMixerViewModel MonoDownMixer { get; private set; }

		public MultiTapDelayMainViewVm Multi2TapDelay { get; set; }

		public MultiTapDelayMainViewVm Multi4TapDelay { get; set; }

		public MultiTapDelayMainViewVm Multi6TapDelay { get; set; }

		public MultiBandCompViewModel MultiBandComp { get; set; }

		public PhaserClassicViewModel PhaserClassic { get; set; }

		public PingPongDelayViewModel PingPongDelay { get; set; }

		public PitchShifterViewModel PitchShifter { get; set; }

		public RackGateViewModel RackGate { get; set; }

		public LeVerbViewModel LeVerb { get; set; }

		public ReverbGatedViewModel ReverbGated { get; set; }

		public ReverbHallViewModel ReverbHallAmbient { get; set; }

		public ReverbHallViewModel ReverbHallCathedral { get; set; }

		public ReverbHallViewModel ReverbHallRecordingRoom { get; set; }

		public ReverbHallViewModel ReverbHallStadium { get; set; }

		public ReverbHallViewModel ReverbHallTight { get; set; }

		public ReverbPlateViewModel ReverbPlate { get; set; }

		public ReverbDegenViewModel ReverbDegen { get; set; }

		public SimpleDelayViewModel LongSimpleDelay { get; set; }

		public SimpleDelayViewModel ShortSimpleDelay { get; set; }

		public FenledexMeterViewModel FenledexMeter { get; set; }

		public DownMixerViewModel StereoDownMixer { get; set; }

		public MainMenuStereoIdentGeneratorViewModel StereoIdentGenerator { get; set; }

		public SummerViewModel Summer { get; set; }

		public TransientShaperViewModel TransientShaper { get; set; }

		public TruePeakMeterViewModel TruePeakMeter { get; set; }

		public TapeEchoDelayViewModel TapeEchoDelay { get; set; }

		public UpMixerViewModel UpMixer { get; private set; }

		public VhdViewModel Vhd { get; set; }

		public AmbisonicsTranscoderViewModel AmbisonicsTranscoder { get; }

		public BbcPpmViewModel BbcPpm { get; }

		public SignalDetectorViewModel SignalDetector { get; }

		public BinauralRendererViewModel BinauralRendererSmall { get; }

		public BinauralRendererViewModel BinauralRendererMedium { get; }

		public BinauralRendererViewModel BinauralRendererLarge { get; }

		/// <summary>
		/// Returns the readonly field, so the same instance is shared with Summer and with the
		/// selected effect's label-change subscription.
		/// </summary>
		public EffectsViewSourceViewModel SourceView
		{
			get { return sourceView; }
		}

		/// <summary>
		/// Built as an assigner control named "DSPDeallocated", without the SelectedEffect prefix
		/// that the other two controls use.
		/// </summary>
		public LedSwitchAssignerControlViewModel DspDeallocated { get; private set; }

		/// <summary>
		/// Ignores the sender and the property name, so any property change on the return routes
		/// re-announces IsManualRoutingAvailable.
		/// </summary>
		private void OnReturnRoutesPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("IsManualRoutingAvailable");
		}

		/// <summary>
		/// Loads children into the assigner scope in a fixed order: the selected effect, the three
		/// assigner controls, the routing and source views, then the rack models.
		/// </summary>
		public void LoadInScope(AssignerScope assignerScope)
		{
			// Every name loaded below is prefixed with "EffectsContainerVM."; the extended scope
			// is disposed when the using block ends.
			using (var scope = assignerScope.Extend("EffectsContainerVM."))
			{
				scope.Load(SelectedEffect);
				// Each key control is built under the paired name, so FxResetViewModel ends up as
				// "EffectsContainerVM.SelectedEffect.FxReset" inside the extended scope.
				scope.BuildAssignerControls(
					new Dictionary<IBuildsAssignerControl, string>
						{
							{ FxResetViewModel, "SelectedEffect.FxReset" },
							{ SlotAssignmentViewModel, "SelectedEffect.FXSlotAssignment" },
							{ DspDeallocated, "DSPDeallocated" }
						});
				scope.Load(ManualRoutingGuiViewModel, SourceView);
				// Skips rack view models that do not implement ILoadsInAssignerScope and loads
				// each remaining one under its rack type's control name prefix; ToDictionary
				// throws ArgumentException if two rack types produce the same prefix.
				scope.ExtendAndLoad(
					rackViewModels
						.Where(pair => pair.Value is ILoadsInAssignerScope)
						.ToDictionary(pair => pair.Key.GetEffectsRackTypeControlNamePrefix(), pair => pair.Value as ILoadsInAssignerScope));
			}
		}

		/// <summary>
		/// Runs whenever the selected effect's rack type changes, and re-reads the type from
		/// InstanceData instead of from the event arguments.
		/// </summary>
		private void OnEffectInstanceRackTypeChanged(object sender, EventArgs e)
		{
			var effRackT = SelectedEffect.InstanceData.RackEffectType.RackType;
			// A rack type without an entry selects null rather than throwing. For example, an
			// unmapped type clears the selection, and IsManualRoutingAvailable then depends only
			// on the return routes.
			SelectedEffectRackEffectTypeViewModel = rackViewModels.ContainsKey(effRackT) ? rackViewModels[effRackT] : null;
			// Called after the selection is updated and regardless of whether a rack view model
			// was found.
			Presets.SetEffectsRackType(effRackT);
		}
	}
}
