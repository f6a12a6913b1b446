/*
 * Builds the assigner's groups for two effect racks: function groups for the Blitzer and the bus
 * compressor, and a control group for the bus compressor. Each builder takes a specifier token,
 * turns a fixed internal name into a group id through it, and fills a new group by chaining add
 * calls. The entries are therefore added in the order they are written. Every function entry in
 * both function groups is registered per rack object. The bus compressor control list and function
 * list both hold 28 entries and line up position by position.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        #region Functions

        /// <summary>
        /// Returns a new Blitzer effect group of 38 function names: the in switch, ten ratio
        /// choices, twelve parameters each listed twice in a row, and three meter readings.
        /// </summary>
        private static FunctionGroup BuildBlitzerFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // The group id comes from the caller's token combined with the fixed name
            // FxBlitzerFunctions, and the rack type ties the group to Blitzer racks. Each
            // duplicated name is added twice, so removing one copy lowers the count from 38 and
            // shifts the position of every later entry.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxBlitzerFunctions"), EffectsRackType.Blitzer)
     .AddFunction("BlitzerIn", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.One", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.OneFive", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Two", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Three", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Four", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Six", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Eight", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Ten", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Twenty", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRatio.Blitz", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerInputGain", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerInputGain", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerOutputGain", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerOutputGain", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerAttack", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerAttack", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRelease", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerRelease", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerAttackMod", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerAttackMod", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerSaturation", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerSaturation", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerHpfFreq", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerHpfFreq", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerBellFreq", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerBellFreq", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerBellGain", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerBellGain", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerBellQ", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerBellQ", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerDryTrim", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerDryTrim", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerWetMix", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerWetMix", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerMeter.CompGain", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerMeter.AttackMod", AssignerRegularity.PerRackObject)
    .AddFunction("BlitzerMeter.Saturation", AssignerRegularity.PerRackObject);
        }

        #endregion

        #region Controls

        /// <summary>
        /// Builds the bus compressor control group from 28 control names, each made of the internal
        /// name plus a dotted suffix. Attack, release and ratio each get one control per fixed
        /// setting, such as AttackTenMs or RatioFour, and the list ends with the meter and the
        /// effect-in control.
        /// </summary>
        private static ControlGroup BuildBusCompControlGroup(ControlGroupSpecifier nameToken)
        {
            // Held in a local so that the group id and every control name share one prefix.
            // Changing it renames the group id and all 28 controls together; for example, Solo
            // becomes FxBusComp.Solo. It does not rename the literal names in
            // BuildBusCompFunctionGroup.
            string internalName = "FxBusComp";
            // Reads against BuildBusCompFunctionGroup entry for entry: Solo sits beside
            // BusCompMomentaryScListen, MixLabel beside the second BusCompMix, and EffectIn beside
            // BusCompIn. Adding or removing a control here without the matching function there
            // breaks that alignment.
            return new ControlGroup(nameToken.ToControlGroupId(internalName))
            .AddControl($"{internalName}.Solo")
            .AddControl($"{internalName}.UseExternalKey")
            .AddControl($"{internalName}.Mix")
            .AddControl($"{internalName}.MixLabel")
            .AddControl($"{internalName}.InputGain")
            .AddControl($"{internalName}.InputGainLabel")
            .AddControl($"{internalName}.Threshold")
            .AddControl($"{internalName}.ThresholdLabel")
            .AddControl($"{internalName}.MakeUp")
            .AddControl($"{internalName}.MakeUpLabel")
            .AddControl($"{internalName}.AttackPointOneMs")
            .AddControl($"{internalName}.AttackPointThreeMs")
            .AddControl($"{internalName}.AttackOneMs")
            .AddControl($"{internalName}.AttackThreeMs")
            .AddControl($"{internalName}.AttackTenMs")
            .AddControl($"{internalName}.AttackThirtyMs")
            .AddControl($"{internalName}.ReleasePointOneSec")
            .AddControl($"{internalName}.ReleasePointThreeSec")
            .AddControl($"{internalName}.ReleasePointSixSec")
            .AddControl($"{internalName}.ReleaseOnePointTwoSec")
            .AddControl($"{internalName}.ReleaseAuto")
            .AddControl($"{internalName}.RatioTwo")
            .AddControl($"{internalName}.RatioFour")
            .AddControl($"{internalName}.RatioTwenty")
            .AddControl($"{internalName}.ScHpfFreq")
            .AddControl($"{internalName}.ScHpfFreqLabel")
            .AddControl($"{internalName}.CompressionMeter")
            .AddControl($"{internalName}.EffectIn");
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns a bus compressor effect group of 28 per-rack-object functions, one for each
        /// control in BuildBusCompControlGroup and in the same order. Mix, InputGain, Threshold,
        /// MakeUp and ScHpfFreq appear twice, matching each of those controls and its Label
        /// control. The single BusCompMeter and BusCompIn entries match CompressionMeter and
        /// EffectIn.
        /// </summary>
        private static FunctionGroup BuildBusCompFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // These function names are literal strings and are not built from the internalName in
            // BuildBusCompControlGroup, so renaming those controls leaves these names unchanged. This group
            // is tied to the CMP rack type, while BuildBlitzerFunctionGroup uses BLTZ.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxBusCompFunctions"), EffectsRackType.BusComp)
       .AddFunction("BusCompMomentaryScListen", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompUseExternalKey", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompMix", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompMix", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompInputGain", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompInputGain", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompThreshold", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompThreshold", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompMakeUp", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompMakeUp", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompAttackPointOneMs", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompAttackPointThreeMs", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompAttackOneMs", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompAttackThreeMs", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompAttackTenMs", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompAttackThirtyMs", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompReleasePointOneSec", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompReleasePointThreeSec", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompReleasePointSixSec", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompReleaseOnePointTwoSec", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompReleaseAuto", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompRatioTwo", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompRatioFour", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompRatioTwenty", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompScHpfFreq", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompScHpfFreq", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompMeter", AssignerRegularity.PerRackObject)
       .AddFunction("BusCompIn", AssignerRegularity.PerRackObject);
        }
        #endregion
    }
}
