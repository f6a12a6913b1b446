/*
 * Builds two fixed assigner groups for the tablet effects configuration: a function group for the
 * function generator rack and a control group for the Fusion effect block. Each builder is a
 * static method that starts from an id derived from the caller's specifier, chains additions in a
 * fixed order and returns the finished group. The two methods share no state and can be called in
 * any order. Only the Fusion builder takes a per-tablet prefix, which it folds into both the group
 * id and every control name.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {

        /// <summary>
        /// Produces the function generator's function group from the specifier alone; unlike the
        /// Fusion control group, no tablet prefix is involved, so every caller passing the same
        /// specifier gets the same group id built from the fixed key "FxFuncGenFunctions".
        /// </summary>
        private static FunctionGroup BuildFunctionGeneratorFunctionGroup(FunctionGroupSpecifier groupSpec)
        {


            // The group is tied to the FuncGen rack type, and all 14 chained entries pass the same
            // PerRackObject regularity, the two zero arguments and the AudioServer location, so
            // entries differ only by name and position. The first four select a generator mode,
            // followed by GeneratorGain and GeneratorFrequency entries. Several names,
            // GeneratorGain above all, appear more than once with identical arguments, so the
            // count and order of the calls are part of what this method returns; keep both in mind
            // before reordering or merging lines.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxFuncGenFunctions"),
                    EffectsRackType.FuncGen)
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
                .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GeneratorGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Builds the control group for one tablet's Fusion effect block, where every control name
        /// is the per-tablet block name followed by a dot and a control path. Because the prefix is
        /// part of each name, two tablets with different prefixes get disjoint control names and,
        /// through the same block string, separate group ids.
        /// </summary>
        private static ControlGroup BuildFusionControlGroup(ControlGroupSpecifier groupSpec, string
            tabletInstancePrefix)
        {
            // The block name is the prefix joined directly to "FxFusion" with no separator, so a
            // prefix of "Tab1" gives "Tab1FxFusion" and controls such as
            // "Tab1FxFusion.HpfInState". A null prefix is treated by C# string concatenation as
            // empty, giving just "FxFusion", which is also what an empty prefix gives.
            var block = tabletInstancePrefix + "FxFusion";
            
            // The group id is derived from the same block string used for the control names, so a
            // change to the prefix or to the "FxFusion" suffix moves both together. The controls
            // come in two runs. First are the settings of six processing sections in this order:
            // Hpf, VintageDrive, VioletEq, HfCompressor, StereoImage and Transformer, each with
            // its InState, InputTrim and OutputTrim, preceded by ProcessingOrder. Most continuous
            // settings carry a companion with a "Str" suffix, while switch-like settings such as
            // the Hpf and VioletEq frequency choices and the AutoGain, Fat, SoloSide and LfExtend
            // states have none. After those come the meters, each added as a pair: a "Meter." path
            // followed by a "Tablet" path with the same suffix, for example "Meter.HpfInputL" then
            // "TabletHpfInputL". Every section meters left and right input and output, and
            // StereoImage adds mid and side meters for input and output. New controls should
            // follow the same naming and pairing so each meter keeps its tablet counterpart next
            // to it.
            return new ControlGroup(groupSpec.ToControlGroupId(block))
                .AddControl(block+".ProcessingOrder")
                .AddControl(block+".HpfInState")
                .AddControl(block+".HpfInputTrim")
                .AddControl(block+".HpfInputTrimStr")
                .AddControl(block+".HpfFreqOff")
                .AddControl(block+".HpfFreq30")
                .AddControl(block+".HpfFreq40")
                .AddControl(block+".HpfFreq50")
                .AddControl(block+".HpfFatState")
                .AddControl(block+".HpfOutputTrim")
                .AddControl(block+".HpfOutputTrimStr")
                .AddControl(block+".VintageDriveInState")
                .AddControl(block+".VintageDriveInputTrim")
                .AddControl(block+".VintageDriveInputTrimStr")
                .AddControl(block+".VintageDriveDrive")
                .AddControl(block+".VintageDriveDriveStr")
                .AddControl(block+".VintageDriveDensity")
                .AddControl(block+".VintageDriveDensityStr")
                .AddControl(block+".VintageDriveDryWetMix")
                .AddControl(block+".VintageDriveDryWetMixStr")
                .AddControl(block+".VintageDriveAutoGainState")
                .AddControl(block+".VintageDriveOutputTrim")
                .AddControl(block+".VintageDriveOutputTrimStr")
                .AddControl(block+".VioletEqInState")
                .AddControl(block+".VioletEqInputTrim")
                .AddControl(block+".VioletEqInputTrimStr")
                .AddControl(block+".VioletEqLowGain")
                .AddControl(block+".VioletEqLowGainStr")
                .AddControl(block+".VioletEqLowCutOff30")
                .AddControl(block+".VioletEqLowCutOff50")
                .AddControl(block+".VioletEqLowCutOff70")
                .AddControl(block+".VioletEqLowCutOff90")
                .AddControl(block+".VioletEqHighGain")
                .AddControl(block+".VioletEqHighGainStr")
                .AddControl(block+".VioletEqHighCutOff8")
                .AddControl(block+".VioletEqHighCutOff12")
                .AddControl(block+".VioletEqHighCutOff16")
                .AddControl(block+".VioletEqHighCutOff20")
                .AddControl(block+".VioletEqOutputTrim")
                .AddControl(block+".VioletEqOutputTrimStr")
                .AddControl(block+".HfCompressorInState")
                .AddControl(block+".HfCompressorInputTrim")
                .AddControl(block+".HfCompressorInputTrimStr")
                .AddControl(block+".HfCompressorThreshold")
                .AddControl(block+".HfCompressorThresholdStr")
                .AddControl(block+".HfCompressorXOverFreq")
                .AddControl(block+".HfCompressorXOverFreqStr")
                .AddControl(block+".HfCompressorDryWetMix")
                .AddControl(block+".HfCompressorDryWetMixStr")
                .AddControl(block+".HfCompressorAutoGainState")
                .AddControl(block+".HfCompressorOutputTrim")
                .AddControl(block+".HfCompressorOutputTrimStr")
                .AddControl(block+".StereoImageInState")
                .AddControl(block+".StereoImageInputTrim")
                .AddControl(block+".StereoImageInputTrimStr")
                .AddControl(block+".StereoImageShuffle")
                .AddControl(block+".StereoImageShuffleStr")
                .AddControl(block+".StereoImageSpace")
                .AddControl(block+".StereoImageSpaceStr")
                .AddControl(block+".StereoImageWidth")
                .AddControl(block+".StereoImageWidthStr")
                .AddControl(block+".StereoImageSoloSide")
                .AddControl(block+".StereoImageOutputTrim")
                .AddControl(block+".StereoImageOutputTrimStr")
                .AddControl(block+".TransformerInState")
                .AddControl(block+".TransformerInputTrim")
                .AddControl(block+".TransformerInputTrimStr")
                .AddControl(block+".TransformerMix")
                .AddControl(block+".TransformerMixStr")
                .AddControl(block+".TransformerAmount")
                .AddControl(block+".TransformerAmountStr")
                .AddControl(block+".TransformerShine")
                .AddControl(block+".TransformerShineStr")
                .AddControl(block+".TransformerLfExtendState")
                .AddControl(block+".TransformerOutputTrim")
                .AddControl(block+".TransformerOutputTrimStr")
                .AddControl(block+".Meter.HpfInputL")
                .AddControl(block+".TabletHpfInputL")
                .AddControl(block+".Meter.HpfInputR")
                .AddControl(block+".TabletHpfInputR")
                .AddControl(block+".Meter.HpfOutputL")
                .AddControl(block+".TabletHpfOutputL")
                .AddControl(block+".Meter.HpfOutputR")
                .AddControl(block+".TabletHpfOutputR")
                .AddControl(block+".Meter.VintageDriveInputL")
                .AddControl(block+".TabletVintageDriveInputL")
                .AddControl(block+".Meter.VintageDriveInputR")
                .AddControl(block+".TabletVintageDriveInputR")
                .AddControl(block+".Meter.VintageDriveOutputL")
                .AddControl(block+".TabletVintageDriveOutputL")
                .AddControl(block+".Meter.VintageDriveOutputR")
                .AddControl(block+".TabletVintageDriveOutputR")
                .AddControl(block+".Meter.VioletEqInputL")
                .AddControl(block+".TabletVioletEqInputL")
                .AddControl(block+".Meter.VioletEqInputR")
                .AddControl(block+".TabletVioletEqInputR")
                .AddControl(block+".Meter.VioletEqOutputL")
                .AddControl(block+".TabletVioletEqOutputL")
                .AddControl(block+".Meter.VioletEqOutputR")
                .AddControl(block+".TabletVioletEqOutputR")
                .AddControl(block+".Meter.HfCompressorInputL")
                .AddControl(block+".TabletHfCompressorInputL")
                .AddControl(block+".Meter.HfCompressorInputR")
                .AddControl(block+".TabletHfCompressorInputR")
                .AddControl(block+".Meter.HfCompressorOutputL")
                .AddControl(block+".TabletHfCompressorOutputL")
                .AddControl(block+".Meter.HfCompressorOutputR")
                .AddControl(block+".TabletHfCompressorOutputR")
                .AddControl(block+".Meter.StereoImageInputL")
                .AddControl(block+".TabletStereoImageInputL")
                .AddControl(block+".Meter.StereoImageInputR")
                .AddControl(block+".TabletStereoImageInputR")
                .AddControl(block+".Meter.StereoImageInputM")
                .AddControl(block+".TabletStereoImageInputM")
                .AddControl(block+".Meter.StereoImageInputS")
                .AddControl(block+".TabletStereoImageInputS")
                .AddControl(block+".Meter.StereoImageOutputL")
                .AddControl(block+".TabletStereoImageOutputL")
                .AddControl(block+".Meter.StereoImageOutputR")
                .AddControl(block+".TabletStereoImageOutputR")
                .AddControl(block+".Meter.StereoImageOutputM")
                .AddControl(block+".TabletStereoImageOutputM")
                .AddControl(block+".Meter.StereoImageOutputS")
                .AddControl(block+".TabletStereoImageOutputS")
                .AddControl(block+".Meter.TransformerInputL")
                .AddControl(block+".TabletTransformerInputL")
                .AddControl(block+".Meter.TransformerInputR")
                .AddControl(block+".TabletTransformerInputR")
                .AddControl(block+".Meter.TransformerOutputL")
                .AddControl(block+".TabletTransformerOutputL")
                .AddControl(block+".Meter.TransformerOutputR")
                .AddControl(block+".TabletTransformerOutputR");
        }
        
    }
    
}
