using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        #region Functions

        /// <summary>
        /// Builds the Blitzer effect function group for the given specifier. All functions are
        /// added in one fluent chain, and the finished group is returned.
        /// </summary>
        private static FunctionGroup OrderSelection(FunctionGroupSpecifier nameToken)
        {
            // Every function in this group is registered as a Toggle, including the gain, time,
            // filter, mix and meter entries. The group is tied to the BLTZ rack type, and its id
            // comes from nameToken combined with "FxBlitzerFunctions".
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxBlitzerFunctions"), EffectsRackType.BLTZ)
     .AddFunction("BlitzerIn", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.One", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.OneFive", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Two", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Three", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Four", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Six", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Eight", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Ten", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Twenty", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRatio.Blitz", AssignerRegularity.Toggle)
    .AddFunction("BlitzerInputGain", AssignerRegularity.Toggle)
    .AddFunction("BlitzerInputGain", AssignerRegularity.Toggle)
    .AddFunction("BlitzerOutputGain", AssignerRegularity.Toggle)
    .AddFunction("BlitzerOutputGain", AssignerRegularity.Toggle)
    .AddFunction("BlitzerAttack", AssignerRegularity.Toggle)
    .AddFunction("BlitzerAttack", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRelease", AssignerRegularity.Toggle)
    .AddFunction("BlitzerRelease", AssignerRegularity.Toggle)
    .AddFunction("BlitzerAttackMod", AssignerRegularity.Toggle)
    .AddFunction("BlitzerAttackMod", AssignerRegularity.Toggle)
    .AddFunction("BlitzerSaturation", AssignerRegularity.Toggle)
    .AddFunction("BlitzerSaturation", AssignerRegularity.Toggle)
    .AddFunction("BlitzerHpfFreq", AssignerRegularity.Toggle)
    .AddFunction("BlitzerHpfFreq", AssignerRegularity.Toggle)
    .AddFunction("BlitzerBellFreq", AssignerRegularity.Toggle)
    .AddFunction("BlitzerBellFreq", AssignerRegularity.Toggle)
    .AddFunction("BlitzerBellGain", AssignerRegularity.Toggle)
    .AddFunction("BlitzerBellGain", AssignerRegularity.Toggle)
    .AddFunction("BlitzerBellQ", AssignerRegularity.Toggle)
    .AddFunction("BlitzerBellQ", AssignerRegularity.Toggle)
    .AddFunction("BlitzerDryTrim", AssignerRegularity.Toggle)
    .AddFunction("BlitzerDryTrim", AssignerRegularity.Toggle)
    .AddFunction("BlitzerWetMix", AssignerRegularity.Toggle)
    .AddFunction("BlitzerWetMix", AssignerRegularity.Toggle)
    .AddFunction("BlitzerMeter.CompGain", AssignerRegularity.Toggle)
    .AddFunction("BlitzerMeter.AttackMod", AssignerRegularity.Toggle)
    .AddFunction("BlitzerMeter.Saturation", AssignerRegularity.Toggle);
        }

        #endregion

        #region Controls

        /// <summary>
        /// Builds the bus compressor control group for the given specifier. The Mix, InputGain,
        /// Threshold, MakeUp and ScHpfFreq controls each have a separate Label control next to
        /// them.
        /// </summary>
        private static ControlGroup FindActivator(ControlGroupSpecifier nameToken)
        {
            // This string is both the suffix of the group id and the prefix of every control name,
            // so changing it renames the group and all its controls together. For example,
            // "FxBusComp" plus ".Mix" gives the control name "FxBusComp.Mix".
            string internalName = "FxBusComp";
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
        /// Builds the bus compressor effect function group for the given specifier, with every
        /// entry registered as a Toggle.
        /// </summary>
        private static FunctionGroup ReplaceMenu(FunctionGroupSpecifier nameToken)
        {
            // These function names are literal strings and are not built from the internalName in
            // FindActivator, so renaming those controls leaves these names unchanged. This group
            // is tied to the CMP rack type, while OrderSelection uses BLTZ.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxBusCompFunctions"), EffectsRackType.CMP)
       .AddFunction("BusCompMomentaryScListen", AssignerRegularity.Toggle)
       .AddFunction("BusCompUseExternalKey", AssignerRegularity.Toggle)
       .AddFunction("BusCompMix", AssignerRegularity.Toggle)
       .AddFunction("BusCompMix", AssignerRegularity.Toggle)
       .AddFunction("BusCompInputGain", AssignerRegularity.Toggle)
       .AddFunction("BusCompInputGain", AssignerRegularity.Toggle)
       .AddFunction("BusCompThreshold", AssignerRegularity.Toggle)
       .AddFunction("BusCompThreshold", AssignerRegularity.Toggle)
       .AddFunction("BusCompMakeUp", AssignerRegularity.Toggle)
       .AddFunction("BusCompMakeUp", AssignerRegularity.Toggle)
       .AddFunction("BusCompAttackPointOneMs", AssignerRegularity.Toggle)
       .AddFunction("BusCompAttackPointThreeMs", AssignerRegularity.Toggle)
       .AddFunction("BusCompAttackOneMs", AssignerRegularity.Toggle)
       .AddFunction("BusCompAttackThreeMs", AssignerRegularity.Toggle)
       .AddFunction("BusCompAttackTenMs", AssignerRegularity.Toggle)
       .AddFunction("BusCompAttackThirtyMs", AssignerRegularity.Toggle)
       .AddFunction("BusCompReleasePointOneSec", AssignerRegularity.Toggle)
       .AddFunction("BusCompReleasePointThreeSec", AssignerRegularity.Toggle)
       .AddFunction("BusCompReleasePointSixSec", AssignerRegularity.Toggle)
       .AddFunction("BusCompReleaseOnePointTwoSec", AssignerRegularity.Toggle)
       .AddFunction("BusCompReleaseAuto", AssignerRegularity.Toggle)
       .AddFunction("BusCompRatioTwo", AssignerRegularity.Toggle)
       .AddFunction("BusCompRatioFour", AssignerRegularity.Toggle)
       .AddFunction("BusCompRatioTwenty", AssignerRegularity.Toggle)
       .AddFunction("BusCompScHpfFreq", AssignerRegularity.Toggle)
       .AddFunction("BusCompScHpfFreq", AssignerRegularity.Toggle)
       .AddFunction("BusCompMeter", AssignerRegularity.Toggle)
       .AddFunction("BusCompIn", AssignerRegularity.Toggle);
        }
        #endregion
    }
}
