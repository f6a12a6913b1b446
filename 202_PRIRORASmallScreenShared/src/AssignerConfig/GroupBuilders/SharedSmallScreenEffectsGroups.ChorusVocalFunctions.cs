/*
 * Builds the function group for the vocal chorus effect rack. Every entry is tied to a rack
 * object, uses index 0 and lives on the audio server. The single fluent chain means the order of
 * the AddFunction calls sets the order of the entries.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    using GraphicsAssignerLib;
    using NetworkTypes;
    using PRIRORA.AssignerGroups;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Mix, ModRate, ModDepth and Width are each added twice in a row, and the four voice-count
        /// functions are added once each, for twelve entries in all. Every call passes index 0, so
        /// the two copies in a pair differ only by their position in the list.
        /// </summary>
        private static FunctionGroup FxChorusVocalFunctionGroup(FunctionGroupSpecifier specifier) =>
            new EffectFunctionGroup(specifier.ToFunctionGroupId("FxChorusVocalFunctions"), EffectsRackType.ChorusVocal)
                .AddFunction("ChorusVocalMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalModRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalModDepth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalVoicesTwo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalVoicesFour", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalVoicesSix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ChorusVocalVoicesEight", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

    }
}
