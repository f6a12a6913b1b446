namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Builds the enhancer's function group. The id comes from nameToken, so each caller's
        /// specifier yields a distinct group id while the function names stay fixed.
        /// </summary>
        private static FunctionGroup BuildEnhancerFunctions(FunctionGroupSpecifier nameToken)
        {
            // Every enhancer function appears twice in a row, so each parameter takes two
            // consecutive slots in this group, following the same control-plus-display pairing the
            // flanger groups use. Dropping one copy shifts every later slot by one.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxEnhancerFunctions"), EffectsRackType.Enhancer)
                .AddFunction("EnhancerInGain", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerInGain", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerLfCutOff", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerLfCutOff", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerLfDrive", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerLfDrive", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerLfAmount", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerLfAmount", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerHfCutOff", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerHfCutOff", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerHfDrive", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerHfDrive", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerHfAmount", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerHfAmount", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerOutGain", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("EnhancerOutGain", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network);
        }

        /// <summary>
        /// Builds the on-screen controls for the spectrum analyser page. Control names carry the
        /// FxFftAnalyser prefix, matching the group id suffix.
        /// </summary>
        private static ControlGroup BuildFftAnalyserControls(ControlGroupSpecifier nameToken)
        {
            // The order of these controls is significant. BuildFftAnalyserFunctions lists its
            // functions in the same sequence, and pairing is by position.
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
        /// Builds the console functions that drive the spectrum analyser controls.
        /// </summary>
        private static FunctionGroup BuildFftAnalyserFunctions(FunctionGroupSpecifier nameToken)
        {
            // Nineteen entries, in the same order as the nineteen controls in
            // BuildFftAnalyserControls, so the n-th function lines up with the n-th control. A
            // control and its label both map to one function name, which is why Offset, UserFreq
            // and UserTime appear twice. Adding, removing or reordering an entry here without the
            // same change to the control list shifts every later pairing.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFftAnalyserFunctions"), EffectsRackType.FftAnalyser)
                .AddFunction("FFTAnalyserOffset", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserOffset", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserSpeedSlow", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserSpeedFast", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserGraph", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserMasterGraph", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserShowMax", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserShowUser", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserUserFreq", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserUserFreq", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserUserFreq.SlotIndex", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserUserTime", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserUserTime", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserSlotFreqs", AssignerRegularity.Both, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserSlotFreqLabels", AssignerRegularity.Both, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserDifference", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FFTAnalyserPlay", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("SelectFftAnalyserSpecgramPage")
                .AddFunction("FFTAnalyserSpecgramWipe", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network);
        }

        /// <summary>
        /// Builds the controls for the band-split flanger page.
        /// </summary>
        private static ControlGroup BuildFlangerBandsplitControls(ControlGroupSpecifier nameToken)
        {
            // Each parameter contributes a control followed by its Display control.
            // BuildFlangerBandsplitFunctions repeats each function name to match this pairing.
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
        /// Builds the band-split flanger functions.
        /// </summary>
        private static FunctionGroup BuildFlangerBandsplitFunctions(FunctionGroupSpecifier nameToken)
        {
            // Bandsplit is tied to EffectsRackType.Flanger2, while Classic uses Flanger1. Swapping
            // the two would attach these functions to the other flanger rack. Each name is listed
            // twice, once for the control and once for its Display control, matching the eight
            // controls in BuildFlangerBandsplitControls.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFlangerBandsplitFunctions"), EffectsRackType.Flanger2)
                .AddFunction("FlangerBandsplitMix", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerBandsplitMix", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerBandsplitModRate", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerBandsplitModRate", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerBandsplitModDepth", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerBandsplitModDepth", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerBandsplitFeedback", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerBandsplitFeedback", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network);
        }

        /// <summary>
        /// Builds the controls for the classic flanger page.
        /// </summary>
        private static ControlGroup BuildFlangerClassicControls(ControlGroupSpecifier nameToken)
        {
            // This is the same Mix, ModRate, ModDepth and Feedback layout as Bandsplit, plus two
            // curve-shape buttons at the end. The order must stay in step with
            // BuildFlangerClassicFunctions.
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
        /// Builds the classic flanger functions.
        /// </summary>
        private static FunctionGroup BuildFlangerClassicFunctions(FunctionGroupSpecifier nameToken)
        {
            // Ten entries pair in order with the ten controls in BuildFlangerClassicControls. The
            // first eight are control and Display pairs, so each name appears twice. The two curve
            // buttons each get their own single function.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxFlangerClassicFunctions"), EffectsRackType.Flanger1)
                .AddFunction("FlangerClassicMix", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicMix", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicModRate", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicModRate", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicModDepth", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicModDepth", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicFeedback", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicFeedback", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicCurveTriangle", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network)
                .AddFunction("FlangerClassicCurveSine", AssignerRegularity.Output, 0, 0, AssignerFunctionLocation.Network);
        }

        /// <summary>
        /// Builds the controls for the envelope flanger page.
        /// </summary>
        private static ControlGroup BuildFlangerEnvelopeControls(ControlGroupSpecifier nameToken)
        {
            // The envelope flanger has no ModRate pair. Threshold and Sensitivity pairs take its
            // place after Feedback, each again followed by its Display control.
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
