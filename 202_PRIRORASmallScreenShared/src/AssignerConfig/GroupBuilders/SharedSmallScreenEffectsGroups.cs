/*
 * Maps each EffectsRackType value to a small-screen ControlGroup and FunctionGroup through two
 * static switch dispatchers. Each dispatcher passes the ControlGroupSpecifier or
 * FunctionGroupSpecifier to a per-effect builder and returns that builder's result as it is. The
 * GroupBuilder overrides have empty bodies, so an instance adds no groups itself; callers use
 * BuildControlGroup and BuildFunctionGroup directly, and the two share no state and need no call
 * order. Both switches list the same rack types and send the variants of one effect to a single
 * builder along with the type. The AllPass builders show the pattern: a control list and a
 * function list of equal length whose entries match by position.
 */
using System.Windows.Controls;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Provides a Group Builder for creating the relevant small screen control and function groups
    /// that are shared by subsidiary snapshot encoders
    /// </summary>
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        #region Constructor

        /// <summary>
        /// Parameterless constructor with no body. All group building here runs through the static
        /// helpers, so an instance is only useful where a GroupBuilder object is required, and its
        /// empty overrides contribute nothing.
        /// </summary>
        public SharedSmallScreenEffectsGroups() { }

        #endregion Constructor

        #region Overrides

        /// <summary>
        /// Override the functionality to allow the derived encoder to build the relative control groups
        /// </summary>
        protected override void BuildControlGroups()
        {
        }

        /// <summary>
        /// Override the functionality to allow the derived encoder to build the relative function groups
        /// </summary>
        protected override void BuildFunctionGroups()
        {
        }



        #endregion Overrides

        #region Helpers

        /// <summary>
        /// Exposes a public method to allow derived subsidiary encoders to build the relative control groups
        /// </summary>
        public static ControlGroup BuildControlGroup(EffectsRackType type, ControlGroupSpecifier groupSpecifier)
        {
            // Every case returns directly from its builder, so no break statements are needed and
            // no case falls into another builder. A rack type needs a case here and a matching
            // case in BuildFunctionGroup; a type missing from either switch gets null from that
            // method.
            switch (type)
            {
                // Single-variant effects pass only the specifier, so the builder fixes the whole
                // control set from the effect alone and never sees the type value.
                case EffectsRackType.AllPass:
                    return BuildAllPassControlGroup(groupSpecifier);
                case EffectsRackType.AmbisonicsTranscoder:
                    return BuildAmbisonicsTranscoderControlGroup(groupSpecifier);
                case EffectsRackType.AmpCab:
                    return BuildAmpCabControlGroup(groupSpecifier);
                case EffectsRackType.AutoBpm:
                    return BuildAutoBpmControlGroup(groupSpecifier);
                // The five AutoGain sizes stack their case labels onto one builder and forward the
                // type. For example, AutoGain12 reaches BuildAutoGainControlGroup with type equal
                // to EffectsRackType.AutoGain12, so any difference between the sizes has to come
                // from that method reading the type.
                case EffectsRackType.AutoGain4:
                case EffectsRackType.AutoGain8:
                case EffectsRackType.AutoGain12:
                case EffectsRackType.AutoGain16:
                case EffectsRackType.AutoGain24:
                    return BuildAutoGainControlGroup(groupSpecifier, type);
                case EffectsRackType.AutoPan:
                    return BuildAutoPanControlGroup(groupSpecifier);
                case EffectsRackType.BassAmp:
                    return BuildBassAmpControlGroup(groupSpecifier);
                case EffectsRackType.BlitsGenerator:
                    return BuildBlitsGeneratorControlGroup(groupSpecifier);
                case EffectsRackType.Blitzer:
                    return BuildBlitzerControlGroup(groupSpecifier);
                case EffectsRackType.BbcPpm:
                    return BuildBbcPpmControlGroup(groupSpecifier);
                // Small, Medium and Large binaural renderers share one builder and forward the
                // type in the same way as the AutoGain sizes.
                case EffectsRackType.BinauralRendererSmall:
                case EffectsRackType.BinauralRendererMedium:
                case EffectsRackType.BinauralRendererLarge:
                    return BuildBinauralRendererControlGroup(groupSpecifier, type);
                case EffectsRackType.BusComp:
                    return BuildBusCompControlGroup(groupSpecifier);
                case EffectsRackType.ChorusBandSplit:
                    return BuildChorusBandSplitControlGroup(groupSpecifier);
                case EffectsRackType.ChorusGuitar:
                    return BuildChorusGuitarControlGroup(groupSpecifier);
                case EffectsRackType.ChorusStereo:
                    return BuildChorusStereoControlGroup(groupSpecifier);
                case EffectsRackType.ChorusVocal:
                    return BuildChorusVocalControlGroup(groupSpecifier);
                // Builder names do not follow one prefix: Build, Create, Fx and bare names all
                // occur. Find the builder for an effect through its case label here rather than by
                // guessing a name pattern.
                case EffectsRackType.DeEsser:
                    return FxDeEsserControlGroup(groupSpecifier);
                case EffectsRackType.DeNoiser:
                    return FxDeNoiserControlGroup(groupSpecifier);
                case EffectsRackType.DownMixerMono:
                    return CreateMonoDownMixerControlGroup(groupSpecifier);
                case EffectsRackType.DownMixerStereo:
                    return BuildStereoDownMixerControlGroup(groupSpecifier);
                case EffectsRackType.DrawEQ:
                    return FxDrawEqControlGroup(groupSpecifier);
                // DynamicEQ, DynamicEQ1 and DynamicEQ2 reach a single builder together with the
                // type, so that builder is the one place where the three variants can differ.
                case EffectsRackType.DynamicEQ:
                case EffectsRackType.DynamicEQ1:
                case EffectsRackType.DynamicEQ2:
                    return BuildDynamicEqControlGroup(groupSpecifier, type);
                case EffectsRackType.Enhancer:
                    return BuildEnhancerControlGroup(groupSpecifier);
                case EffectsRackType.FFTAnalyser:
                    return BuildFftAnalyserControls(groupSpecifier);
                case EffectsRackType.FlangerBandsplit:
                    return BuildFlangerBandsplitControls(groupSpecifier);
                case EffectsRackType.FlangerClassic:
                    return BuildFlangerClassicControls(groupSpecifier);
                case EffectsRackType.FlangerEnvelope:
                    return BuildFlangerEnvelopeControls(groupSpecifier);
                case EffectsRackType.FlangerPanning:
                    return BuildFlangerPanningControlGroup(groupSpecifier);
                case EffectsRackType.FuncGen:
                    return BuildFuncGenControlGroup(groupSpecifier);
                case EffectsRackType.FuncGenPlus:
                    return BuildFuncGenPlusControlGroup(groupSpecifier);
                case EffectsRackType.GraphicEQ:
                    return BuildGraphicEqControlGroup(groupSpecifier);
                case EffectsRackType.JellyfishPhaseScope:
                    return BuildJellyfishPhaseScopeControlGroup(groupSpecifier);
                case EffectsRackType.LissajousPhaseScope:
                    return LissajousPhaseScopeControls(groupSpecifier);
                case EffectsRackType.ListenMicComp:
                    return ListenMicCompControls(groupSpecifier);
                // Long and short basic delays share one builder keyed by the forwarded type.
                // BuildFunctionGroup groups the same two labels onto its own shared builder.
                case EffectsRackType.LongBasicDelay:
                case EffectsRackType.ShortBasicDelay:
                    return BuildBasicDelayControlGroup(groupSpecifier, type);
                case EffectsRackType.LoudnessMeter:
                    return LoudnessMeterControls(groupSpecifier);
                case EffectsRackType.LtRtDecoder:
                    return LtRtDecoderControls(groupSpecifier);
                case EffectsRackType.LtRtDownMixer:
                    return LtRtDownMixerControls(groupSpecifier);
                // The three MEQ sizes share CreateEqControlGroup and forward the type. The
                // function side groups the same three labels onto CreateEqFunctionGroup.
                case EffectsRackType.MEQ8:
                case EffectsRackType.MEQ16:
                case EffectsRackType.MEQ24:
                    return CreateEqControlGroup(groupSpecifier, type);
                case EffectsRackType.MultiBandComp:
                    return BuildMultiBandCompControlGroup(groupSpecifier);
                case EffectsRackType.MultiFormatMonitoring:
                    return BuildMultiFormatMonitoringControlGroup(groupSpecifier);
                // The case labels are not in numeric order (MultiTap, Multi4Tap, Multi2Tap), but
                // label order has no effect. All three tap variants arrive at one builder along
                // with the type.
                case EffectsRackType.MultiTapDelay:
                case EffectsRackType.Multi4TapDelay:
                case EffectsRackType.Multi2TapDelay:
                    return CreateMultiTapDelayControlGroup(groupSpecifier, type);
                // ParametricEQ and Parametric6EQ share one builder and forward the type.
                case EffectsRackType.ParametricEQ:
                case EffectsRackType.Parametric6EQ:
                    return CreateParametricEqGroup(groupSpecifier, type);
                case EffectsRackType.PhaserClassic:
                    return FxPhaserClassicControlGroup(groupSpecifier);
                case EffectsRackType.PingPongDelay:
                    return FxPingPongDelayControlGroup(groupSpecifier);
                case EffectsRackType.PitchShifter:
                    return FxPitchShifterControlGroup(groupSpecifier);
                case EffectsRackType.PrimarySourceExpander:
                    return FxPSEControlGroup(groupSpecifier);
                case EffectsRackType.RackGate:
                    return FxGateControlTemplate(groupSpecifier);
                case EffectsRackType.Reverb:
                    return BuildReverbControlGroup(groupSpecifier);
                case EffectsRackType.ReverbDegen:
                    return FxReverbDegenControlTemplate(groupSpecifier);
                case EffectsRackType.ReverbGated:
                    return BuildReverbGatedControlGroup(groupSpecifier);
                // The six hall reverb variants all map to BuildReverbHallControlGroup with the
                // type. Plain Reverb, ReverbDegen, ReverbGated and ReverbPlate each have their own
                // separate builders.
                case EffectsRackType.ReverbHall:
                case EffectsRackType.ReverbHallAmbient:
                case EffectsRackType.ReverbHallCathedral:
                case EffectsRackType.ReverbHallRecordingRoom:
                case EffectsRackType.ReverbHallStadium:
                case EffectsRackType.ReverbHallTight:
                    return BuildReverbHallControlGroup(groupSpecifier, type);
                case EffectsRackType.ReverbPlate:
                    return BuildReverbPlateControlGroup(groupSpecifier);
                // SimpleDelay and ShortSimpleDelay share one builder keyed by type, separate from
                // the basic delay pair above.
                case EffectsRackType.SimpleDelay:
                case EffectsRackType.ShortSimpleDelay:
                    return BuildSimpleDelayControlGroup(groupSpecifier, type);
                case EffectsRackType.SignalDetector:
                    return BuildSignalDetectorControlGroup(groupSpecifier);
                case EffectsRackType.FENLEDEXMeter:
                    return BuildFenledexMeterControlGroup(groupSpecifier);
                case EffectsRackType.StereoIdentGenerator:
                    return BuildStereoIdentGeneratorControlGroup(groupSpecifier);
                case EffectsRackType.StereoMonitoring:
                    return BuildStereoMonitoringControlGroup(groupSpecifier);
                case EffectsRackType.Summer:
                    return BuildSummerControlGroup(groupSpecifier);
                case EffectsRackType.SubSynth:
                    return BuildSubSynthControlGroup(groupSpecifier);
                case EffectsRackType.TapeEcho:
                    return BuildTapeEchoControlGroup(groupSpecifier);
                case EffectsRackType.TransferFunctionAnalyser:
                    return BuildTransferFunctionAnalyserControlGroup(groupSpecifier);
                case EffectsRackType.TransientShaper:
                    return BuildTransientShaperControlGroup(groupSpecifier);
                case EffectsRackType.TruePeakMeter:
                    return BuildTruePeakMeterControls(groupSpecifier);
                case EffectsRackType.UpMixer:
                    return BuildUpMixerControls(groupSpecifier);
                case EffectsRackType.VHD:
                    // Last listed type. Any further rack type must be added both above this point
                    // and in the matching switch in BuildFunctionGroup.
                    return BuildVhdControls(groupSpecifier);

            }

            // Reached only for an EffectsRackType value that no case lists, including a cast
            // integer outside the named values. The caller gets null rather than an exception and
            // must check for it before using the group.
            return null;
        }

        /// <summary>
        /// Exposes a public method to allow derived subsidiary encoders to build the relative function groups
        /// </summary>
        public static FunctionGroup BuildFunctionGroup(EffectsRackType type, FunctionGroupSpecifier groupSpecifier)
        {
            // Lists the same rack types as BuildControlGroup and applies the same variant
            // groupings, each forwarding the type. A few labels sit in a different order (BbcPpm
            // comes before the binaural renderers here), which has no effect in a switch.
            switch (type)
            {
                // Goes to BuildAllPassFunctionGroup below, which creates an EffectFunctionGroup
                // tagged with EffectsRackType.AllPass.
                case EffectsRackType.AllPass:
                    return BuildAllPassFunctionGroup(groupSpecifier);
                case EffectsRackType.AmbisonicsTranscoder:
                    return BuildAmbisonicsTranscoderFunctionGroup(groupSpecifier);
                case EffectsRackType.AmpCab:
                    return BuildAmpCabFunctionGroup(groupSpecifier);
                case EffectsRackType.AutoBpm:
                    return BuildAutoBpmFunctionGroup(groupSpecifier);
                case EffectsRackType.AutoGain4:
                case EffectsRackType.AutoGain8:
                case EffectsRackType.AutoGain12:
                case EffectsRackType.AutoGain16:
                case EffectsRackType.AutoGain24:
                    return BuildAutoGainFunctionGroup(groupSpecifier, type);
                case EffectsRackType.AutoPan:
                    return BuildAutoPanFunctionGroup(groupSpecifier);
                case EffectsRackType.BassAmp:
                    return BuildBassAmpFunctionGroup(groupSpecifier);
                case EffectsRackType.BbcPpm:
                    return BuildBbcPpmFunctionGroup(groupSpecifier);
                case EffectsRackType.BinauralRendererSmall:
                case EffectsRackType.BinauralRendererMedium:
                case EffectsRackType.BinauralRendererLarge:
                    return BuildBinauralRendererFunctionGroup(groupSpecifier, type);
                case EffectsRackType.BlitsGenerator:
                    return BuildBlitsGeneratorFunctionGroup(groupSpecifier);
                case EffectsRackType.Blitzer:
                    return BuildBlitzerFunctionGroup(groupSpecifier);
                case EffectsRackType.BusComp:
                    return BuildBusCompFunctionGroup(groupSpecifier);
                case EffectsRackType.ChorusBandSplit:
                    return BuildChorusBandSplitFunctionGroup(groupSpecifier);
                case EffectsRackType.ChorusGuitar:
                    return BuildChorusGuitarFunctionGroup(groupSpecifier);
                case EffectsRackType.ChorusStereo:
                    return BuildChorusStereoFunctionGroup(groupSpecifier);
                case EffectsRackType.ChorusVocal:
                    // ChorusVocal uses an Fx-prefixed function builder, while its control builder
                    // above uses the Build prefix. The two sides of one effect can have unrelated
                    // names.
                    return FxChorusVocalFunctionGroup(groupSpecifier);
                case EffectsRackType.DeEsser:
                    return FxDeEsserFunctionGroup(groupSpecifier);
                case EffectsRackType.DeNoiser:
                    return FxDeNoiserFunctionGroup(groupSpecifier);
                case EffectsRackType.DownMixerMono:
                    return CreateMonoDownMixerFunctionGroup(groupSpecifier);
                case EffectsRackType.DownMixerStereo:
                    return BuildStereoDownMixerFunctionGroup(groupSpecifier);
                case EffectsRackType.DrawEQ:
                    return FxDrawEqFunctionGroup(groupSpecifier);
                case EffectsRackType.DynamicEQ:
                case EffectsRackType.DynamicEQ1:
                case EffectsRackType.DynamicEQ2:
                    return BuildDynamicEqFunctionGroup(groupSpecifier, type);
                case EffectsRackType.Enhancer:
                    return BuildEnhancerFunctions(groupSpecifier);
                case EffectsRackType.FFTAnalyser:
                    return BuildFftAnalyserFunctions(groupSpecifier);
                case EffectsRackType.FlangerBandsplit:
                    return BuildFlangerBandsplitFunctions(groupSpecifier);
                case EffectsRackType.FlangerClassic:
                    return BuildFlangerClassicFunctions(groupSpecifier);
                case EffectsRackType.FlangerEnvelope:
                    return BuildFlangerEnvelopeFunctionGroup(groupSpecifier);
                case EffectsRackType.FlangerPanning:
                    return BuildFlangerPanningFunctionGroup(groupSpecifier);
                case EffectsRackType.FuncGen:
                    return BuildFuncGenFunctionGroup(groupSpecifier);
                case EffectsRackType.FuncGenPlus:
                    return BuildFuncGenPlusFunctionGroup(groupSpecifier);
                case EffectsRackType.GraphicEQ:
                    return BuildGraphicEqFunctionGroup(groupSpecifier);
                case EffectsRackType.JellyfishPhaseScope:
                    return BuildJellyfishPhaseScopeFunctionGroup(groupSpecifier);
                case EffectsRackType.LissajousPhaseScope:
                    return LissajousPhaseScopeFunctions(groupSpecifier);
                case EffectsRackType.ListenMicComp:
                    return ListenMicCompFunctions(groupSpecifier);
                case EffectsRackType.LongBasicDelay:
                case EffectsRackType.ShortBasicDelay:
                    return BuildBasicDelayFunctionGroup(groupSpecifier, type);
                case EffectsRackType.LoudnessMeter:
                    return LoudnessMeterFunctions(groupSpecifier);
                case EffectsRackType.LtRtDecoder:
                    return LtRtDecoderFunctions(groupSpecifier);
                case EffectsRackType.LtRtDownMixer:
                    return LtRtDownMixerFunctions(groupSpecifier);
                case EffectsRackType.MEQ8:
                case EffectsRackType.MEQ16:
                case EffectsRackType.MEQ24:
                    return CreateEqFunctionGroup(groupSpecifier, type);
                case EffectsRackType.MultiBandComp:
                    return BuildMultiBandCompFunctionGroup(groupSpecifier);
                case EffectsRackType.MultiFormatMonitoring:
                    return BuildMultiFormatMonitoringFunctionGroup(groupSpecifier);
                case EffectsRackType.MultiTapDelay:
                case EffectsRackType.Multi4TapDelay:
                case EffectsRackType.Multi2TapDelay:
                    return BuildMultiTapDelayFunctionGroup(groupSpecifier, type);
                case EffectsRackType.ParametricEQ:
                case EffectsRackType.Parametric6EQ:
                    return BuildParametricEqFunctionGroup(groupSpecifier, type);
                case EffectsRackType.PhaserClassic:
                    return FxPhaserClassicFunctionGroup(groupSpecifier);
                case EffectsRackType.PingPongDelay:
                    return FxPingPongDelayFunctionGroup(groupSpecifier);
                case EffectsRackType.PitchShifter:
                    return FxPitchShifterFunctionGroup(groupSpecifier);
                case EffectsRackType.PrimarySourceExpander:
                    // PrimarySourceExpander maps to FxPresenceSend here but to FxPSEControlGroup
                    // on the control side. RackGate (FxGate versus FxGateControlTemplate) and
                    // ReverbDegen differ in the same way, so match the two sides by case label,
                    // not by name.
                    return FxPresenceSend(groupSpecifier);
                case EffectsRackType.RackGate:
                    return FxGate(groupSpecifier);
                case EffectsRackType.Reverb:
                    return BuildReverbFunctionGroup(groupSpecifier);
                case EffectsRackType.ReverbDegen:
                    return FxReverbDegen(groupSpecifier);
                case EffectsRackType.ReverbGated:
                    return BuildReverbGatedFunctionGroup(groupSpecifier);
                case EffectsRackType.ReverbHall:
                case EffectsRackType.ReverbHallAmbient:
                case EffectsRackType.ReverbHallCathedral:
                case EffectsRackType.ReverbHallRecordingRoom:
                case EffectsRackType.ReverbHallStadium:
                case EffectsRackType.ReverbHallTight:
                    return BuildReverbHallFunctionGroup(groupSpecifier, type);
                case EffectsRackType.ReverbPlate:
                    return BuildReverbPlateFunctionGroup(groupSpecifier);
                case EffectsRackType.SimpleDelay:
                case EffectsRackType.ShortSimpleDelay:
                    return BuildSimpleDelayFunctionGroup(groupSpecifier, type);
                case EffectsRackType.SignalDetector:
                    return BuildSignalDetectorFunctionGroup(groupSpecifier);
                case EffectsRackType.FENLEDEXMeter:
                    return BuildFenledexMeterFunctionGroup(groupSpecifier);
                case EffectsRackType.StereoIdentGenerator:
                    return BuildStereoIdentGeneratorFunctionGroup(groupSpecifier);
                case EffectsRackType.StereoMonitoring:
                    return BuildStereoMonitoringFunctionGroup(groupSpecifier);
                case EffectsRackType.Summer:
                    return BuildSummerFunctionGroup(groupSpecifier);
                case EffectsRackType.SubSynth:
                    return BuildSubSynthFunctionGroup(groupSpecifier);
                case EffectsRackType.TapeEcho:
                    return BuildTapeEchoFunctionGroup(groupSpecifier);
                case EffectsRackType.TransferFunctionAnalyser:
                    return BuildTransferFunctionAnalyserFunctionGroup(groupSpecifier);
                case EffectsRackType.TransientShaper:
                    return BuildTransientShaperFunctions(groupSpecifier);
                case EffectsRackType.TruePeakMeter:
                    return BuildTruePeakMeterFunctions(groupSpecifier);
                case EffectsRackType.UpMixer:
                    return BuildUpMixerFunctions(groupSpecifier);
                case EffectsRackType.VHD:
                    return BuildVhdFunctions(groupSpecifier);

            }

           
            // As in BuildControlGroup, an unlisted type yields null rather than an exception, so
            // callers must handle a missing function group as well as a missing control group.
            return null;

            
        }


        #region EffectsRackType.AllPass

        /// <summary>
        /// Builds the AllPass control group. Its id comes from the specifier through
        /// ToControlGroupId with the base name FxAllPass. The nameToken parameter is the
        /// ControlGroupSpecifier that BuildControlGroup passes through.
        /// </summary>
        private static ControlGroup BuildAllPassControlGroup(ControlGroupSpecifier nameToken)
        {
            // Adds fifteen control paths in order: seven directly under FxAllPass and eight under
            // FxAllPass.AllPass. AllPassSelected appears at both levels, as two distinct paths.
            // The value of the whole chain is what gets returned, so a control must stay inside
            // the chain to belong to the group.
            return new ControlGroup(nameToken.ToControlGroupId("FxAllPass"))
              .AddControl("FxAllPass.AllPassSelected")
              .AddControl("FxAllPass.AllpassFBar")
              .AddControl("FxAllPass.AllpassFDisplay")
              .AddControl("FxAllPass.AllpassQBar")
              .AddControl("FxAllPass.AllpassQDisplay")
              .AddControl("FxAllPass.AllPassOrder")
              .AddControl("FxAllPass.AllPassPhi")
              .AddControl("FxAllPass.AllPass.AllPassInLed")
              .AddControl("FxAllPass.AllPass.AllPassGraphDisplay")
              .AddControl("FxAllPass.AllPass.AllPassSelected")
              .AddControl("FxAllPass.AllPass.AllPassFreqThumb")
              .AddControl("FxAllPass.AllPass.AllPassQThumb")
              .AddControl("FxAllPass.AllPass.AllPassFreq")
              .AddControl("FxAllPass.AllPass.AllPassQ")
              .AddControl("FxAllPass.AllPass.SecondOrderLed");
        }

        /// <summary>
        /// Builds the AllPass function group from the FunctionGroupSpecifier, using the base name
        /// FxAllPassFunctions. Its fifteen entries match the fifteen controls of
        /// BuildAllPassControlGroup position by position. For example, the third control,
        /// FxAllPass.AllpassFDisplay, faces AllPassFreq, and the seventh, AllPassPhi, faces
        /// AllPassPolarity. Names repeat because several controls (bar, display, thumb and value)
        /// face the same function. Mirror any insertion or removal in the other list to keep that
        /// match.
        /// </summary>
        private static FunctionGroup BuildAllPassFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // Every entry uses AssignerRegularity.PerRackObject, and a repeated name always
            // carries the same pair of numbers: AllPassIn and AllPassPolarity pass 0, 0, and every
            // other named entry passes 0, 1. The tenth entry uses the AddFunction overload that
            // takes only LedOnId and faces the nested AllPassSelected control.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxAllPassFunctions"), EffectsRackType.AllPass)
                .AddFunction("AllPassIn", AssignerRegularity.PerRackObject, 0, 0)
                .AddFunction("AllPassFreq", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassFreq", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassTypeSecondOrder", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassPolarity", AssignerRegularity.PerRackObject, 0, 0)
                .AddFunction("AllPassIn", AssignerRegularity.PerRackObject, 0, 0)
                .AddFunction("AllPassGraph", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction(LedOnId)
                .AddFunction("AllPassFreq", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassFreq", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassQ", AssignerRegularity.PerRackObject, 0, 1)
                .AddFunction("AllPassTypeSecondOrder", AssignerRegularity.PerRackObject, 0, 1);
        }

        #endregion EffectsRackType.AllPass

        #endregion Helpers
    }
}
