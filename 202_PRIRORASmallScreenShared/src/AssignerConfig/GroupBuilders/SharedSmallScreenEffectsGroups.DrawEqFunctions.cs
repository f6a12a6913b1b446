/*
 * Builds the DrawEQ function group with 170 entries that match FxDrawEqControlGroup position by
 * position: ten fixed entries, then five per band for 32 bands. Rack functions are per rack object
 * on the audio server. The page and thumb selection entries are added without that regularity and
 * location.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using GraphicsAssignerLib;
    using GraphicsAssignerLib.Functions;
    using NetworkTypes;
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder {
        private static FunctionGroup FxDrawEqFunctionGroup(FunctionGroupSpecifier specifier) {
            var functionGroup = new EffectFunctionGroup(specifier.ToFunctionGroupId("FxDrawEQFunctions"), EffectsRackType.DrawEQ);
            // The selection group is created with 32 entries and the specifier's regularity,
            // matching the 32 thumb entries added in the loop below.
            new SelectionGroup("SelectSSFxDrawEQThumb", 32, specifier.Regularity, specifier.Regular);
            // The two NoFunctionId entries sit opposite SelectGainFader and GainLabel, keeping the
            // ten fixed entries in step with the ten fixed controls.
            functionGroup.AddFunction("DrawEQBiquadUsage", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DrawEQBiquadUsage", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("SelectSSFxDrawEQPage1", null, null, null)
                .AddFunction("SelectSSFxDrawEQPage2", null, null, null)
                .AddFunction("SelectSSFxDrawEQPage3", null, null, null)
                .AddFunction("DrawEQGraph", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DrawEQOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DrawEQOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(NoFunctionId)
                .AddFunction(NoFunctionId);
            // Band i uses index i for its rack functions but i + 1 for the thumb selection. So the
            // first pass lines DrawEQGain index 0 up with EQGainFader1 and selects thumb 1.
            for (var i = 0; i < 32; i++) {
                functionGroup.AddFunction("DrawEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                    .AddFunction("DrawEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                    .AddFunction("DrawEQFreqLabel", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                    .AddFunction("SelectSSFxDrawEQThumb", null, null, i + 1)
                    .AddFunction("DrawEQBandIsNode", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer);
            }
            return functionGroup;
        }
    }
}
