/*
 * Builds the assigner groups for several effects racks of the shared small-screen configuration:
 * control groups that list named screen controls, and function groups that tie function names to
 * one effects rack type. Each builder is a private static method that takes a specifier, derives
 * the group id from it together with a fixed base name, and returns a new group filled by chained
 * AddControl or AddFunction calls. The builders hold no state of their own and build a fresh group
 * on each call, so they can be called in any order. Where a control list sits beside a function
 * list, the two have the same length and order, so a control with a Display or Label partner gets
 * its function name twice in a row.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// The declared return type is the base FunctionGroup, but the object built is an
        /// EffectFunctionGroup, which also carries EffectsRackType.Enhancer; callers that need the
        /// rack type must rely on the runtime type.
        /// </summary>
        private static FunctionGroup BuildEnhancerFunctions(FunctionGroupSpecifier nameToken)
        {
            // Sixteen entries for eight parameters, each name given twice in a row in the same
            // doubled pattern as the flanger lists; every entry is per rack object on the audio
            // server and passes the same two zeros, so a new parameter would normally be added as
            // another identical pair.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxEnhancerFunctions"), EffectsRackType.Enhancer)
                .AddFunction("EnhancerInGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerInGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerLfCutOff", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerLfCutOff", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerLfDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerLfDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerLfAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerLfAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerHfCutOff", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerHfCutOff", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerHfDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerHfDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerHfAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerHfAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("EnhancerOutGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// The nineteen controls here are in the same order as the nineteen entries of
        /// BuildFftAnalyserFunctions, so a control inserted or removed here needs the matching
        /// change there to keep the two lists aligned.
        /// </summary>
        private static ControlGroup BuildFftAnalyserControls(ControlGroupSpecifier nameToken)
        {
            // Label controls such as OffsetLabel, UserFreqLabel and UserTimeLabel sit right after
            // their value control; SlotFreqLabels is its own control and has its own function name
            // rather than a repeat of SlotFreqs.
            return new ControlGroup(nameToken.ToControlGroupId("FxFftAnalyser"))
                .AddControl("FxFftAnalyser.Offset")
                .AddControl("FxFftAnalyser.OffsetLabel")
                .AddControl("FxFftAnalyser.SpeedSlow")
                .AddControl("FxFftAnalyser.SpeedFast")
                .AddControl("FxFftAnalyser.Graph")
                .AddControl("FxFftAnalyser.MasterGraph")
                .AddControl("FxFftAnalyser.ShowMax")
                .AddControl("FxFftAnalyser.ShowUser")
                .AddControl("FxFftAnalyser.UserFreq")
                .AddControl("FxFftAnalyser.UserFreqLabel")
                .AddControl("FxFftAnalyser.UserSlotIndex")
                .AddControl("FxFftAnalyser.UserTime")
                .AddControl("FxFftAnalyser.UserTimeLabel")
                .AddControl("FxFftAnalyser.SlotFreqs")
                .AddControl("FxFftAnalyser.SlotFreqLabels")
                .AddControl("FxFftAnalyser.Difference")
                .AddControl("FxFftAnalyser.Play")
                .AddControl("FxFftAnalyser.SpecgramMode")
                .AddControl("FxFftAnalyser.SpecgramWipe");
        }

        /// <summary>
        /// The repeated names mirror the Label controls in BuildFftAnalyserControls: Offset,
        /// UserFreq and UserTime each appear twice, while SlotFreqs and SlotFreqLabels get separate
        /// names.
        /// </summary>
        private static FunctionGroup BuildFftAnalyserFunctions(FunctionGroupSpecifier nameToken)
        {
            // Tracing the alignment by position: entry 11, FFTAnalyserUserFreq.SlotIndex, stands
            // opposite the UserSlotIndex control, and entry 18, SelectFftAnalyserSpecgramPage,
            // stands opposite SpecgramMode. That entry is the only one in this file using the
            // one-argument AddFunction overload, so its regularity, numeric arguments and location
            // are not set here and come from that overload.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFftAnalyserFunctions"), EffectsRackType.FFTAnalyser)
                .AddFunction("FFTAnalyserOffset", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserOffset", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserSpeedSlow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserSpeedFast", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserGraph", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserMasterGraph", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserShowMax", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserShowUser", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserUserFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserUserFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserUserFreq.SlotIndex", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserUserTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserUserTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserSlotFreqs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserSlotFreqLabels", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserDifference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserPlay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("SelectFftAnalyserSpecgramPage")
                .AddFunction("FFTAnalyserSpecgramWipe", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Eight controls, four parameters each followed by its Display control; the matching
        /// function list in BuildFlangerBandsplitFunctions follows the same order.
        /// </summary>
        private static ControlGroup BuildFlangerBandsplitControls(ControlGroupSpecifier nameToken)
        {
            // Control names are built as the group's base name plus a dot and the parameter, so
            // renaming the group id here without renaming the controls leaves the two prefixes out
            // of step.
            return new ControlGroup(nameToken.ToControlGroupId("FxFlangerBandsplit"))
                .AddControl("FxFlangerBandsplit.Mix")
                .AddControl("FxFlangerBandsplit.MixDisplay")
                .AddControl("FxFlangerBandsplit.ModRate")
                .AddControl("FxFlangerBandsplit.ModRateDisplay")
                .AddControl("FxFlangerBandsplit.ModDepth")
                .AddControl("FxFlangerBandsplit.ModDepthDisplay")
                .AddControl("FxFlangerBandsplit.Feedback")
                .AddControl("FxFlangerBandsplit.FeedbackDisplay");
        }

        /// <summary>
        /// The eight entries run Mix, ModRate, ModDepth, Feedback, each doubled, which is the order
        /// of the Classic list without its two curve entries.
        /// </summary>
        private static FunctionGroup BuildFlangerBandsplitFunctions(FunctionGroupSpecifier nameToken)
        {
            // Bandsplit is tied to EffectsRackType.FlangerPanning, while Classic uses Flanger1. Swapping
            // the two would attach these functions to the other flanger rack. Each name is listed
            // twice, once for the control and once for its Display control, matching the eight
            // controls in BuildFlangerBandsplitControls.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFlangerBandsplitFunctions"), EffectsRackType.FlangerPanning)
                .AddFunction("FlangerBandsplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Ten controls: the four doubled parameters as in Bandsplit, then CurveTriangle and
        /// CurveSine, which have no Display partner.
        /// </summary>
        private static ControlGroup BuildFlangerClassicControls(ControlGroupSpecifier nameToken)
        {
            // The two curve controls come last, so the matching function list also ends with
            // exactly one entry for each of them.
            return new ControlGroup(nameToken.ToControlGroupId("FxFlangerClassic"))
                .AddControl("FxFlangerClassic.Mix")
                .AddControl("FxFlangerClassic.MixDisplay")
                .AddControl("FxFlangerClassic.ModRate")
                .AddControl("FxFlangerClassic.ModRateDisplay")
                .AddControl("FxFlangerClassic.ModDepth")
                .AddControl("FxFlangerClassic.ModDepthDisplay")
                .AddControl("FxFlangerClassic.Feedback")
                .AddControl("FxFlangerClassic.FeedbackDisplay")
                .AddControl("FxFlangerClassic.CurveTriangle")
                .AddControl("FxFlangerClassic.CurveSine");
        }

        /// <summary>
        /// Ten entries lining up with the ten controls of BuildFlangerClassicControls: eight
        /// doubled parameter names, then one entry each for the triangle and sine curves.
        /// </summary>
        private static FunctionGroup BuildFlangerClassicFunctions(FunctionGroupSpecifier nameToken)
        {
            // This group is tied to EffectsRackType.FlangerClassic, a different rack type from the
            // Bandsplit group, so the same parameter names under the Classic prefix reach only the
            // classic flanger rack.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFlangerClassicFunctions"), EffectsRackType.FlangerClassic)
                .AddFunction("FlangerClassicMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicCurveTriangle", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerClassicCurveSine", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Ten controls in five value and Display pairs; there is no ModRate pair as in the other
        /// flangers, and Threshold and Sensitivity take its place.
        /// </summary>
        private static ControlGroup BuildFlangerEnvelopeControls(ControlGroupSpecifier nameToken)
        {
            // The pairs are listed value first, then Display, the same order the other flanger
            // control lists use, so a function list built for this group would need each name
            // doubled in that order to stay aligned.
            return new ControlGroup(nameToken.ToControlGroupId("FxFlangerEnvelope"))
                .AddControl("FxFlangerEnvelope.Mix")
                .AddControl("FxFlangerEnvelope.MixDisplay")
                .AddControl("FxFlangerEnvelope.ModDepth")
                .AddControl("FxFlangerEnvelope.ModDepthDisplay")
                .AddControl("FxFlangerEnvelope.Feedback")
                .AddControl("FxFlangerEnvelope.FeedbackDisplay")
                .AddControl("FxFlangerEnvelope.Threshold")
                .AddControl("FxFlangerEnvelope.ThresholdDisplay")
                .AddControl("FxFlangerEnvelope.Sensitivity")
                .AddControl("FxFlangerEnvelope.SensitivityDisplay");
        }
    }
}
