/*
 * Builds the tablet-side control groups and the audio-server function groups for four flanger
 * variants, plus the control group for the function generator. Each control builder puts the
 * tablet instance prefix in front of a fixed effect base name, derives the group id from that
 * prefixed name through the supplied specifier, and chains AddControl for every widget name under
 * it. Each function builder creates an EffectFunctionGroup tagged with one EffectsRackType and
 * adds entries that are all marked per rack object and located on the audio server. The methods
 * are private, static and share no state, so each call returns a new group and they can be called
 * in any order.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace PRIRORA.LiveTabletBridge.AssignerConfig {
    public partial class TabletEffectsGroups : GroupBuilder {

        #region Flanger Bandsplit

        /// <summary>
        /// Produces eight control names, a value control followed by its Display control, for each
        /// of Mix, ModRate, ModDepth and Feedback, in that order.
        /// </summary>
        private static ControlGroup BuildFlangerBandsplitControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix) {
            // The prefix is joined with no separator, so a prefix of "T1_" gives the base
            // "T1_FxFlangerBandsplit" and controls such as "T1_FxFlangerBandsplit.Mix" and
            // "T1_FxFlangerBandsplit.MixDisplay"; any separator must already be part of the
            // prefix.
            var ctrlGroupBaseName = tabletInstancePrefix + "FxFlangerBandsplit";
            // The group id comes from the prefixed base name rather than the bare effect name, so
            // the tablet instance prefix feeds into the id as well as into every control name.
            return new ControlGroup(groupSpec.ToControlGroupId(ctrlGroupBaseName))
                .AddControl(ctrlGroupBaseName + ".Mix")
                .AddControl(ctrlGroupBaseName + ".MixDisplay")
                .AddControl(ctrlGroupBaseName + ".ModRate")
                .AddControl(ctrlGroupBaseName + ".ModRateDisplay")
                .AddControl(ctrlGroupBaseName + ".ModDepth")
                .AddControl(ctrlGroupBaseName + ".ModDepthDisplay")
                .AddControl(ctrlGroupBaseName + ".Feedback")
                .AddControl(ctrlGroupBaseName + ".FeedbackDisplay");
        }

        /// <summary>
        /// Takes no tablet prefix, so the id and the entries depend only on the specifier and the
        /// fixed name "FxFlangerBandsplitFunctions". The eight entries match the control list in
        /// length and order, and each parameter name appears twice, once in the position of the
        /// value control and once in the position of its Display control.
        /// </summary>
        private static FunctionGroup BuildFlangerBandsplitFunctionGroup(FunctionGroupSpecifier groupSpec) {
            // The EffectsRackType value ties this group to the bandsplit flanger; it is the only
            // thing, besides the id and the entry names, that sets it apart from the other flanger
            // function groups here.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxFlangerBandsplitFunctions"), EffectsRackType.FlangerBandsplit, null)
                .AddFunction("FlangerBandsplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FlangerBandsplitFeedback", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        #endregion Flanger Bandsplit

        #region Flanger Classic

        /// <summary>
        /// Same four value/Display pairs as the bandsplit variant, then CurveTriangle and
        /// CurveSine, which have no Display partner, giving ten controls in total.
        /// </summary>
        private static ControlGroup BuildFlangerClassicControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix) {
            // With a prefix of "T1_" the first control is "T1_FxFlangerClassic.Mix" and the last
            // is "T1_FxFlangerClassic.CurveSine".
            var ctrlGroupBaseName = tabletInstancePrefix + "FxFlangerClassic";
            return new ControlGroup(groupSpec.ToControlGroupId(ctrlGroupBaseName))
                .AddControl(ctrlGroupBaseName + ".Mix")
                .AddControl(ctrlGroupBaseName + ".MixDisplay")
                .AddControl(ctrlGroupBaseName + ".ModRate")
                .AddControl(ctrlGroupBaseName + ".ModRateDisplay")
                .AddControl(ctrlGroupBaseName + ".ModDepth")
                .AddControl(ctrlGroupBaseName + ".ModDepthDisplay")
                .AddControl(ctrlGroupBaseName + ".Feedback")
                .AddControl(ctrlGroupBaseName + ".FeedbackDisplay")
                .AddControl(ctrlGroupBaseName + ".CurveTriangle")
                .AddControl(ctrlGroupBaseName + ".CurveSine");
        }

        /// <summary>
        /// Ten entries that follow the ten controls in order: Mix, ModRate, ModDepth and Feedback
        /// each appear twice, while the two curve names appear once each, in the same way the curve
        /// controls have no Display partner.
        /// </summary>
        private static FunctionGroup BuildFlangerClassicFunctionGroup(FunctionGroupSpecifier groupSpec) {
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxFlangerClassicFunctions"), EffectsRackType.FlangerClassic, null)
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

        #endregion Flanger Classic

        #region Flanger Envelope&Triangles

        /// <summary>
        /// The envelope variant has no ModRate pair; after Mix, ModDepth and Feedback it adds
        /// Threshold and Sensitivity, each with a Display control, giving ten controls.
        /// </summary>
        private static ControlGroup BuildFlangerEnvelopeControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix) {
            // The base name is "FxFlangerEnvelope", so a prefix of "T1_" gives controls such as
            // "T1_FxFlangerEnvelope.Threshold" and "T1_FxFlangerEnvelope.ThresholdDisplay".
            var ctrlGroupBaseName = tabletInstancePrefix + "FxFlangerEnvelope";
            return new ControlGroup(groupSpec.ToControlGroupId(ctrlGroupBaseName))
                .AddControl(ctrlGroupBaseName + ".Mix")
                .AddControl(ctrlGroupBaseName + ".MixDisplay")
                .AddControl(ctrlGroupBaseName + ".ModDepth")
                .AddControl(ctrlGroupBaseName + ".ModDepthDisplay")
                .AddControl(ctrlGroupBaseName + ".Feedback")
                .AddControl(ctrlGroupBaseName + ".FeedbackDisplay")
                .AddControl(ctrlGroupBaseName + ".Threshold")
                .AddControl(ctrlGroupBaseName + ".ThresholdDisplay")
                .AddControl(ctrlGroupBaseName + ".Sensitivity")
                .AddControl(ctrlGroupBaseName + ".SensitivityDisplay");
        }

        /// <summary>
        /// Ten entries, each of the five parameter names appearing twice in a row, in the same
        /// order as the five value/Display pairs of the envelope control group.
        /// </summary>
        private static FunctionGroup BuildFlangerEnvelopeFunctionGroup(FunctionGroupSpecifier groupSpec) {
            // The id string "FxFlangerEnvelopeFunctions" and the rack type FlangerEnvelope are
            // fixed, so only the specifier varies between calls.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxFlangerEnvelopeFunctions"), EffectsRackType.FlangerEnvelope, null)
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

        #endregion Flanger Envelope&Triangles

        #region Flanger Panning

        /// <summary>
        /// The largest flanger group: the four bandsplit pairs (Mix, ModRate, ModDepth, Feedback)
        /// followed by PanRate and PanDepth pairs, twelve controls in all.
        /// </summary>
        private static ControlGroup BuildFlangerPanningControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix) {
            // With a prefix of "T1_" the last control becomes
            // "T1_FxFlangerPanning.PanDepthDisplay".
            var ctrlGroupBaseName = tabletInstancePrefix + "FxFlangerPanning";
            return new ControlGroup(groupSpec.ToControlGroupId(ctrlGroupBaseName))
                .AddControl(ctrlGroupBaseName + ".Mix")
                .AddControl(ctrlGroupBaseName + ".MixDisplay")
                .AddControl(ctrlGroupBaseName + ".ModRate")
                .AddControl(ctrlGroupBaseName + ".ModRateDisplay")
                .AddControl(ctrlGroupBaseName + ".ModDepth")
                .AddControl(ctrlGroupBaseName + ".ModDepthDisplay")
                .AddControl(ctrlGroupBaseName + ".Feedback")
                .AddControl(ctrlGroupBaseName + ".FeedbackDisplay")
                .AddControl(ctrlGroupBaseName + ".PanRate")
                .AddControl(ctrlGroupBaseName + ".PanRateDisplay")
                .AddControl(ctrlGroupBaseName + ".PanDepth")
                .AddControl(ctrlGroupBaseName + ".PanDepthDisplay");
        }

        /// <summary>
        /// Twelve entries, two per parameter, in the same order as the six value/Display pairs of
        /// the panning control group.
        /// </summary>
        private static FunctionGroup BuildFlangerPanningFunctionGroup(FunctionGroupSpecifier groupSpec) {
            // Uses the FlangerPanning rack type and the fixed id name "FxFlangerPanningFunctions".
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxFlangerPanningFunctions"), EffectsRackType.FlangerPanning, null)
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

        #endregion Flanger Panning

        
        #region Function Generator

        /// <summary>
        /// Twelve controls in three parts: four source selectors (WhiteNoise, PinkNoise,
        /// Oscillator, 1KTone) with no Display partners, then Gain and Freq each paired with a
        /// Display control, then four graph controls, again with no Display partners.
        /// </summary>
        private static ControlGroup BuildFunctionGeneratorControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix) {
            // The base name is the short "FxFuncGen", so a prefix of "T1_" gives controls such as
            // "T1_FxFuncGen.Gain" and "T1_FxFuncGen.1kGraph"; the control names are used exactly
            // as written, including the mixed "1K" and "1k" spellings.
            var ctrlGroupBaseName = tabletInstancePrefix + "FxFuncGen";
            // As with the flanger builders, the group id is derived from the prefixed base name
            // through the supplied specifier, so it varies with the tablet instance prefix.
            return new ControlGroup(groupSpec.ToControlGroupId(ctrlGroupBaseName))
                .AddControl(ctrlGroupBaseName + ".WhiteNoise")
                .AddControl(ctrlGroupBaseName + ".PinkNoise")
                .AddControl(ctrlGroupBaseName + ".Oscillator")
                .AddControl(ctrlGroupBaseName + ".1KTone")
                .AddControl(ctrlGroupBaseName + ".Gain")
                .AddControl(ctrlGroupBaseName + ".GainDisplay")
                .AddControl(ctrlGroupBaseName + ".Freq")
                .AddControl(ctrlGroupBaseName + ".FreqDisplay")
                .AddControl(ctrlGroupBaseName + ".1kGraph")
                .AddControl(ctrlGroupBaseName + ".OscillatorGraph")
                .AddControl(ctrlGroupBaseName + ".PinkNoiseGraph")
                .AddControl(ctrlGroupBaseName + ".WhiteNoiseGraph");
        }

        #endregion Function Generator
    }
}
