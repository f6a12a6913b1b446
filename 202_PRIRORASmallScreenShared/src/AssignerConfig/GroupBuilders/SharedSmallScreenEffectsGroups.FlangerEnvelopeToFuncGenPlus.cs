/*
 * Builds the assigner's control groups and function groups for four effects-rack types: flanger
 * envelope, flanger panning, function generator and function generator plus. Each builder is
 * private and static. It turns the passed specifier into a group id by adding a fixed suffix, then
 * fills a new group through a fluent chain and returns what the last call in the chain yields.
 * Control groups hold control-name strings. Function groups are EffectFunctionGroup instances
 * bound to one EffectsRackType value, and every entry in them passes PerRackObject, the same two
 * zero arguments and AudioServer. The builders share no state and can be called in any order, but
 * where a rack type has both kinds of group, the two lists have the same length and the same
 * order.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
  // Description: Effects
  // ---------------------------------------------------------------------------
  public partial class SharedSmallScreenEffectsGroups : GroupBuilder
  {
    // Definition of Function group 'BuildFlangerEnvelopeFunctionGroup':
    private static FunctionGroup BuildFlangerEnvelopeFunctionGroup(FunctionGroupSpecifier nameToken)
    {
      // Builds ten entries from five parameter names, Mix, ModDepth, Feedback, Threshold and
      // Sensitivity, with each name added twice in a row. This is the same
      // two-entries-per-parameter layout as the flanger panning function group, whose control
      // group lists a value control and a display control for each parameter. Keep each pair
      // adjacent when adding or removing a parameter. The group id comes from nameToken with the
      // suffix "FxFlangerEnvelopeFunctions", and the group is bound to
      // EffectsRackType.FlangerEnvelope.
      return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFlangerEnvelopeFunctions"), PRIRORA.NetworkTypes.EffectsRackType.FlangerEnvelope)
                                    .AddFunction("FlangerEnvelopeMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeThreshold", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeSensitivity", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerEnvelopeSensitivity", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
    }

    // Definition of Control group 'BuildFlangerPanningControlGroup':
    private static ControlGroup BuildFlangerPanningControlGroup(ControlGroupSpecifier nameToken)
    {
      // Lists twelve controls as six pairs, each a value control followed by its Display control:
      // Mix, ModRate, ModDepth, Feedback, PanRate and PanDepth. Every name carries the
      // "FxFlangerPanning." prefix, which is also the suffix passed to ToControlGroupId. The order
      // matches BuildFlangerPanningFunctionGroup entry for entry, so both builders must change
      // together to keep the lists parallel.
      return new ControlGroup(nameToken.ToControlGroupId("FxFlangerPanning")).AddControl("FxFlangerPanning.Mix")
                                                                       .AddControl("FxFlangerPanning.MixDisplay")
                                                                       .AddControl("FxFlangerPanning.ModRate")
                                                                       .AddControl("FxFlangerPanning.ModRateDisplay")
                                                                       .AddControl("FxFlangerPanning.ModDepth")
                                                                       .AddControl("FxFlangerPanning.ModDepthDisplay")
                                                                       .AddControl("FxFlangerPanning.Feedback")
                                                                       .AddControl("FxFlangerPanning.FeedbackDisplay")
                                                                       .AddControl("FxFlangerPanning.PanRate")
                                                                       .AddControl("FxFlangerPanning.PanRateDisplay")
                                                                       .AddControl("FxFlangerPanning.PanDepth")
                                                                       .AddControl("FxFlangerPanning.PanDepthDisplay");
    }

    // Definition of Function group 'BuildFlangerPanningFunctionGroup':
    private static FunctionGroup BuildFlangerPanningFunctionGroup(FunctionGroupSpecifier nameToken)
    {
      // Holds twelve entries that follow the panning control group position for position. Each of
      // the six parameter functions appears twice, once beside the value control and once beside
      // its display control. For example, entries five and six are both FlangerPanningModDepth,
      // opposite ModDepth and ModDepthDisplay. Reordering only one of the two lists breaks this
      // parallel.
      return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFlangerPanningFunctions"), PRIRORA.NetworkTypes.EffectsRackType.FlangerPanning)
                                    .AddFunction("FlangerPanningMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningPanRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningPanRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningPanDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("FlangerPanningPanDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
    }

    // Definition of Control group 'BuildFuncGenControlGroup':
    private static ControlGroup BuildFuncGenControlGroup(ControlGroupSpecifier nameToken)
    {
      // Lists twelve controls in three runs: four source selectors (white noise, pink noise,
      // oscillator and 1K tone), then gain and frequency each with a label, then four graph
      // controls. The graphs come in the reverse of the selector order, starting with 1kGraph and
      // ending with WhiteNoiseGraph. Names begin with "FxFuncGen.", the same text passed to
      // ToControlGroupId.
      return new ControlGroup(nameToken.ToControlGroupId("FxFuncGen")).AddControl("FxFuncGen.WhiteNoise")
                                                                       .AddControl("FxFuncGen.PinkNoise")
                                                                       .AddControl("FxFuncGen.Oscillator")
                                                                       .AddControl("FxFuncGen.1KTone")
                                                                       .AddControl("FxFuncGen.Gain")
                                                                       .AddControl("FxFuncGen.GainLabel")
                                                                       .AddControl("FxFuncGen.Freq")
                                                                       .AddControl("FxFuncGen.FreqLabel")
                                                                       .AddControl("FxFuncGen.1kGraph")
                                                                       .AddControl("FxFuncGen.OscillatorGraph")
                                                                       .AddControl("FxFuncGen.PinkNoiseGraph")
                                                                       .AddControl("FxFuncGen.WhiteNoiseGraph");
    }

    // Definition of Function group 'BuildFuncGenFunctionGroup':
    private static FunctionGroup BuildFuncGenFunctionGroup(FunctionGroupSpecifier nameToken)
    {
      // Has twelve entries matching the FuncGen control list by position. The four generate
      // functions sit opposite the four source selectors, with the variable-tone function opposite
      // Oscillator. GeneratorGain and GeneratorFrequency each appear twice, opposite their value
      // and label controls. The last four entries are all GeneratorGain, sitting opposite the four
      // graph controls, so GeneratorGain occurs six times in total. The group is bound to
      // EffectsRackType.FuncGen.
      return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFuncGenFunctions"), PRIRORA.NetworkTypes.EffectsRackType.FuncGen)
                                    .AddFunction("GeneratorFunctionGenerateWhiteNoise", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorFunctionGeneratePinkNoise", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorFunctionGenerateVariableTone", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorFunctionGenerate1KTone", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorFrequency", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorFrequency", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
    }

    // Definition of Control group 'BuildFuncGenPlusControlGroup':
    private static ControlGroup BuildFuncGenPlusControlGroup(ControlGroupSpecifier nameToken)
    {
      // Lists sixteen controls. They cover an input state, four generate selectors, a band-pass
      // state, two fixed band-pass presets at 40 Hz and 1 kHz, centre frequency, Real and Label
      // pairs for frequency and gain, the function type and the bandwidth.
      // "FxFuncGenPlus.BandPassCentreFreq" is added at position nine and again at position
      // fifteen. The function list also carries a centre-frequency entry at both of those
      // positions. Names begin with "FxFuncGenPlus.", the same text passed to ToControlGroupId.
      return new ControlGroup(nameToken.ToControlGroupId("FxFuncGenPlus")).AddControl("FxFuncGenPlus.InState")
                                                                       .AddControl("FxFuncGenPlus.Generate1KHzTone")
                                                                       .AddControl("FxFuncGenPlus.GenerateVariableTone")
                                                                       .AddControl("FxFuncGenPlus.GeneratePinkNoise")
                                                                       .AddControl("FxFuncGenPlus.GenerateWhiteNoise")
                                                                       .AddControl("FxFuncGenPlus.BandPassInState")
                                                                       .AddControl("FxFuncGenPlus.BandPass40Hz")
                                                                       .AddControl("FxFuncGenPlus.BandPass1KHz")
                                                                       .AddControl("FxFuncGenPlus.BandPassCentreFreq")
                                                                       .AddControl("FxFuncGenPlus.Freq.Real")
                                                                       .AddControl("FxFuncGenPlus.Freq.Label")
                                                                       .AddControl("FxFuncGenPlus.Gain.Real")
                                                                       .AddControl("FxFuncGenPlus.Gain.Label")
                                                                       .AddControl("FxFuncGenPlus.FunctionType")
                                                                       .AddControl("FxFuncGenPlus.BandPassCentreFreq")
                                                                       .AddControl("FxFuncGenPlus.BandPassBandwidth");
    }

    // Definition of Function group 'BuildFuncGenPlusFunctionGroup':
    private static FunctionGroup BuildFuncGenPlusFunctionGroup(FunctionGroupSpecifier nameToken)
    {
      // Holds sixteen entries for EffectsRackType.FuncGenPlus that follow the FuncGenPlus control
      // list by position. For example, the 40 Hz and 1 kHz band-pass controls sit opposite
      // GeneratorPlusBandPassCentreFreq.40 and .1000, and the FunctionType control sits opposite
      // GeneratorPlusFunction. GeneratorPlusFrequency and GeneratorPlusGain each appear twice,
      // opposite their Real and Label controls. GeneratorPlusBandPassCentreFreq without a suffix
      // appears at positions nine and fifteen, matching the two centre-frequency controls. The
      // generate functions keep the same order as their selectors: 1K tone, variable tone, pink
      // noise, white noise.
      return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFuncGenPlusFunctions"), PRIRORA.NetworkTypes.EffectsRackType.FuncGenPlus)
                                    .AddFunction("FuncGenPlusIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusFunctionGenerate1KTone", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusFunctionGenerateVariableTone", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusFunctionGeneratePinkNoise", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusFunctionGenerateWhiteNoise", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusBandPassIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusBandPassCentreFreq.40", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusBandPassCentreFreq.1000", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusBandPassCentreFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusFrequency", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusFrequency", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusFunction", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusBandPassCentreFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                                    .AddFunction("GeneratorPlusBandPassBandwidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
    }
  }
}
