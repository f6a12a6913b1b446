/*
 * Builds the tablet bridge's assigner groups for three effects-rack effects: a dynamic EQ with a
 * variable number of bands, an enhancer and an FFT analyser. Each control-group builder forms an
 * instance path from a caller-supplied prefix and names each tablet control by adding a fixed
 * suffix to that path. Each function-group builder lists named functions for an
 * EffectFunctionGroup tagged with the matching EffectsRackType. For the enhancer and the analyser,
 * the control list and the function list have the same length and order. The builders are static,
 * build a new group on every call and share no state.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using EffectsRackType = PRIRORA.NetworkTypes.EffectsRackType;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Builds one function list whose length depends on the band count: three band-0 entries,
        /// then a 39-entry block for each band. DynamicEQ gives 3 + 4 × 39 = 159 entries,
        /// DynamicEQ2 gives 3 + 2 × 39 = 81, and any other type gives 3 + 39 = 42. Function names
        /// are the enum member name of type followed by a fixed suffix, so DynamicEQ plus "Gain"
        /// becomes "DynamicEQGain", and the same code serves each dynamic EQ variant. Adding or
        /// removing a line here moves every later entry to a new position in the group.
        /// </summary>
        private static FunctionGroup BuildDynamicEqFunctionGroup(FunctionGroupSpecifier groupSpec, EffectsRackType type)
        {
            // Only DynamicEQ (4 bands) and DynamicEQ2 (2 bands) are singled out. Every other
            // EffectsRackType falls through to a single band rather than failing.
            var nBands = (type == EffectsRackType.DynamicEQ) ? 4 : (type == EffectsRackType.DynamicEQ2) ? 2 : 1;
            // The group id is "Fx" followed by the enum name, for example "FxDynamicEQ". These
            // three entries carry band 0, which is outside the 1-based band numbers used in the
            // loop. ScListen is listed again with each band number below.
            var functionGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + type), type)
                .AddFunction(type + "ScSolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(type + "UseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(type + "ScListen", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
            // Bands are numbered from 1 to nBands inclusive. Each band appends the same 39-entry
            // block with its own band number.
            for (var band = 1; band <= nBands; band++)
            {
                // A single-band effect gets the shared LedOnId entry from GroupBuilder in place of
                // a band selector. This keeps the per-band block the same length as in the
                // multi-band case.
                if (nBands == 1)
                {
                    functionGroup.AddFunction(GroupBuilder.LedOnId);
                }
                else
                {
                    // Unlike every other entry in this method, the band selector takes its
                    // regularity and regular value from the caller's groupSpec instead of
                    // PerRackObject and 0.
                    functionGroup.AddFunction("Select" + type + "Band", groupSpec.Regularity, groupSpec.Regular, band);
                }
                // Fourteen per-band entries, all given the current band number. They cover the
                // threshold and gain graphs, the coefficients meter, the three filter shape
                // choices, the trigger modes, band reset and a per-band ScListen.
                functionGroup
                    .AddFunction(type + "BelowThreshGraph", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "AboveThreshGraph", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "StaticGainGraph", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "MaxDynamicGainGraph", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "BiqCoeffsMeter", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "TypeBell", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "TypeLShelf", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "TypeHShelf", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "TriggerMode", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "TriggerMode.Below", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "TriggerMode.Above", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "TriggerMode.Auto", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "ResetBand", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "ScListen", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer);
                // Six entries in which StaticGain and Gain each appear twice, split by
                // ".BandSelect" entries that pass no location argument, unlike the rest. The
                // second ".BandSelect" uses band + nBands, so with 4 bands, band 3 gets indices 3
                // and 7. The two ranges therefore run 1–4 and 5–8 and never overlap.
                functionGroup
                    .AddFunction(type + "StaticGain", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + ".BandSelect", AssignerRegularity.PerRackObject, 0, band)
                    .AddFunction(type + "StaticGain", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + "Gain", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                    .AddFunction(type + ".BandSelect", AssignerRegularity.PerRackObject, 0, band + nBands)
                    .AddFunction(type + "Gain", AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer);
                // Each of the six parameters adds three entries: the parameter, a NoFunctionId
                // entry, then the parameter again. That gives 18 entries per band, in this order.
                foreach (var name in new[] { "Freq", "Q", "Threshold", "Ratio", "Attack", "Release" })
                {
                    functionGroup
                        .AddFunction(type + name, AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer)
                        .AddFunction(NoFunctionId).AddFunction(type + name, AssignerRegularity.PerRackObject, 0, band, AssignerFunctionLocation.AudioServer);
                }
            }
            return functionGroup;
        }

        /// <summary>
        /// Builds sixteen controls under tabletInstancePrefix + "FxEnhancer", each setting followed
        /// by its Display control. They run from input through the low- and high-frequency cut-off,
        /// drive and amount settings to output. The group id is derived from the same instance
        /// path.
        /// </summary>
        private static ControlGroup BuildEnhancerControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            var instancePath = tabletInstancePrefix + "FxEnhancer";
            return new ControlGroup(groupSpec.ToControlGroupId(instancePath))
                .AddControl(instancePath + ".Input")
                .AddControl(instancePath + ".InputDisplay")
                .AddControl(instancePath + ".LfCutOff")
                .AddControl(instancePath + ".LfCutOffDisplay")
                .AddControl(instancePath + ".LfDrive")
                .AddControl(instancePath + ".LfDriveDisplay")
                .AddControl(instancePath + ".LfAmount")
                .AddControl(instancePath + ".LfAmountDisplay")
                .AddControl(instancePath + ".HfCutOff")
                .AddControl(instancePath + ".HfCutOffDisplay")
                .AddControl(instancePath + ".HfDrive")
                .AddControl(instancePath + ".HfDriveDisplay")
                .AddControl(instancePath + ".HfAmount")
                .AddControl(instancePath + ".HfAmountDisplay")
                .AddControl(instancePath + ".Output")
                .AddControl(instancePath + ".OutputDisplay");
        }

        /// <summary>
        /// Sixteen entries, each enhancer function name given twice in a row. These match the value
        /// and Display pairs of BuildEnhancerControlGroup entry for entry. All entries use
        /// PerRackObject, band 0 and the audio server location.
        /// </summary>
        private static FunctionGroup BuildEnhancerFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxEnhancerFunctions"), EffectsRackType.Enhancer)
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
        /// Builds eighteen controls under tabletInstancePrefix + "FxFftAnalyser". Unlike the
        /// enhancer, only Offset and UserFreq carry a companion label control; SpeedSlow and
        /// SpeedFast are separate controls, not a value/label pair.
        /// </summary>
        private static ControlGroup BuildFftAnalyserControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            var instancePath = tabletInstancePrefix + "FxFftAnalyser";
            return new ControlGroup(groupSpec.ToControlGroupId(instancePath))
                .AddControl(instancePath + ".Offset")
                .AddControl(instancePath + ".OffsetLabel")
                .AddControl(instancePath + ".SpeedSlow")
                .AddControl(instancePath + ".SpeedFast")
                .AddControl(instancePath + ".Graph")
                .AddControl(instancePath + ".MasterGraph")
                .AddControl(instancePath + ".ShowMax")
                .AddControl(instancePath + ".ShowUser")
                .AddControl(instancePath + ".UserFreq")
                .AddControl(instancePath + ".UserFreqLabel")
                .AddControl(instancePath + ".UserSlotIndex")
                .AddControl(instancePath + ".UserTime")
                .AddControl(instancePath + ".SlotFreqs")
                .AddControl(instancePath + ".SlotFreqLabels")
                .AddControl(instancePath + ".Difference")
                .AddControl(instancePath + ".Play")
                .AddControl(instancePath + ".SpecgramMode")
                .AddControl(instancePath + ".SpecgramWipe")
                ;
        }

        /// <summary>
        /// Eighteen entries in the same order as BuildFftAnalyserControlGroup. FFTAnalyserOffset
        /// and FFTAnalyserUserFreq appear twice, matching each of those controls and its label.
        /// UserSlotIndex is matched by "FFTAnalyserUserFreq.SlotIndex".
        /// </summary>
        private static FunctionGroup BuildFftAnalyserFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // SpectralyserMode, in the position of the SpecgramMode control, is the one entry with
            // PerConsole regularity and location Here. Every other entry uses PerRackObject on the
            // audio server, and this name is the only one without the FFTAnalyser prefix.
            return new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxFftAnalyserFunctions"), EffectsRackType.FFTAnalyser)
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
                .AddFunction("FFTAnalyserSlotFreqs", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserSlotFreqLabels", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserDifference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("FFTAnalyserPlay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("SpectralyserMode", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here)
                .AddFunction("FFTAnalyserSpecgramWipe", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }
    }
}
