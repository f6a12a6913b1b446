/*
 * Builds paired control and function groups for several effects rack entries on the small screen.
 * Each control group lists named screen controls, and each function group lists the functions
 * bound to them. Control names are a prefix plus a dotted suffix, while function names mostly use
 * the effect's name without the Fx prefix. Pairing is by position: the nth control lines up with
 * the nth function in its partner, so a function serving two controls appears twice, and a control
 * with no function takes NoFunctionId. Every builder here is static, shares no state and returns a
 * new group.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    using System;
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// The group id and every function name come from the rack type's name. For a type named D,
        /// the id is built from FxD and the five functions are DMode, D, D, DDec and DInc, all per
        /// console. The bare name fills both the second and third slots, so those two slots share
        /// one function.
        /// </summary>
        private static FunctionGroup BuildBasicDelayFunctionGroup(FunctionGroupSpecifier nameToken, EffectsRackType rackEffectsType)
        {
            var rackEffect = rackEffectsType.ToString();
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("Fx" + rackEffectsType.ToString()), rackEffectsType)
                .AddFunction(rackEffectsType.ToString() + "Mode", AssignerRegularity.PerConsole)
                .AddFunction(rackEffect, AssignerRegularity.PerConsole)
                .AddFunction(rackEffect, AssignerRegularity.PerConsole)
                .AddFunction(rackEffectsType.ToString() + "Dec", AssignerRegularity.PerConsole)
                .AddFunction(rackEffectsType.ToString() + "Inc", AssignerRegularity.PerConsole);
        }

        private static ControlGroup BuildBbcPpmControlGroup(ControlGroupSpecifier nameToken)
        {
            // One prefix starts both the group id and all seven control names: three settings,
            // then Meter0 to Meter3.
            string prefix = "FxBbcPpm";
            var group = new ControlGroup(nameToken.ToControlGroupId(prefix));
            group.AddControl(prefix + ".S20");
            group.AddControl(prefix + ".NumLegs");
            group.AddControl(prefix + ".ShowMS");

            // The loop bound of 4 must equal the one in BuildBbcPpmFunctionGroup, or meters and their functions
            // pair up wrongly.
            for (int i = 0; i < 4; i += 1)
            {
                // i.ToString() yields the digits 0 to 3, so the names run Meter0 through Meter3.
                group.AddControl(prefix + ".Meter" + i.ToString());
            }

            return group;
        }

        /// <summary>
        /// Function group paired with BuildBbcPpmControlGroup, one function per control in the same order.
        /// </summary>
        private static FunctionGroup BuildBbcPpmFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // The three leading functions line up in order with the S20, NumLegs and ShowMS
            // controls. Unlike the meters below, they are added without a regularity argument.
            var group = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxBbcPpm"), EffectsRackType.BbcPpm)
                    .AddFunction("BbcPpmS20.SmallScreen")
                    .AddFunction("BbcPpmNumLegs")
                    .AddFunction("BbcPpmSmallScreenShowMS");

            for (int i = 0; i < 4; i += 1)
            {
                // All four meter functions share the name BbcPpmMeter and differ only in the last
                // argument, which takes the loop index. Slot i therefore matches control Meter i;
                // for example, the third pass adds index 2 against Meter2.
                group.AddFunction("BbcPpmMeter", AssignerRegularity.PerConsole, 0, i);
            }
            return group;
        }

        private static ControlGroup BuildBinauralRendererControlGroup(ControlGroupSpecifier nameToken, EffectsRackType rackEffectsType)
        {
            // Enum.GetName returns the declared member name, or null for a value with no member,
            // in which case the prefix is just Fx.
            var rackEffectName = Enum.GetName(typeof(EffectsRackType), rackEffectsType);
            var prefix = "Fx" + rackEffectName;
            return new ControlGroup(nameToken.ToControlGroupId(prefix))
                    .AddControl(prefix + ".LfeMute")
                    .AddControl(prefix + ".LfeGain")
                    .AddControl(prefix + ".SelectLfeGain")
                    .AddControl(prefix + ".LfeGain.Label")
                    .AddControl(prefix + ".InputMeter")
                    .AddControl(prefix + ".OutputMeter");
        }

        /// <summary>
        /// Function list paired slot by slot with BuildBinauralRendererControlGroup's six controls. The id gets a
        /// "Functions" suffix, so it differs from the control group id.
        /// </summary>
        private static FunctionGroup BuildBinauralRendererFunctionGroup(FunctionGroupSpecifier nameToken, EffectsRackType rackEffectsType)
        {
            var rackEffectName = Enum.GetName(typeof(EffectsRackType), rackEffectsType);
            var prefix = rackEffectName + ".";
            // Control names use Fx, the name and a dot, but function names use the bare name and a
            // dot. The slots trace as follows: LfeMute to LfeMute, LfeGain to LfeGain,
            // SelectLfeGain to NoFunctionId, LfeGain.Label to LfeGain again, and both meters to
            // their namesakes.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("Fx" + rackEffectName + "Functions"), rackEffectsType)
                .AddFunction(prefix + "LfeMute")
                .AddFunction(prefix + "LfeGain")
                .AddFunction((FunctionId)NoFunctionId)
                .AddFunction(prefix + "LfeGain")
                .AddFunction(prefix + "InputMeter")
                .AddFunction(prefix + "OutputMeter");
        }

        private static ControlGroup BuildBlitsGeneratorControlGroup(ControlGroupSpecifier nameToken)
        {
            // These nine controls are matched slot by slot with the nine functions of
            // BuildBlitsGeneratorFunctionGroup.
            return new ControlGroup(nameToken.ToControlGroupId("FxBlitsGenerator"))
                    .AddControl("FxBlitsGenerator.Loop")
                    .AddControl("FxBlitsGenerator.Gen51")
                    .AddControl("FxBlitsGenerator.GenStereo")
                    .AddControl("FxBlitsGenerator.GenPhaseCheck")
                    .AddControl("FxBlitsGenerator.Generate")
                    .AddControl("FxBlitsGenerator.ResetSequence")
                    .AddControl("FxBlitsGenerator.AlignLevel.Real")
                    .AddControl("FxBlitsGenerator.AlignLevel.Label")
                    .AddControl("FxBlitsGenerator.ProgressMeter");
        }

        private static FunctionGroup BuildBlitsGeneratorFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            // Among the groups built here, only this one passes a third constructor argument,
            // BlitsGenerator.Visible. BlitsGeneratorAlignLevel is added twice so that
            // AlignLevel.Real and AlignLevel.Label, the seventh and eighth controls, both map to
            // it.
            return new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxBlitsGenerator"), EffectsRackType.BlitsGenerator, "BlitsGenerator.Visible")
                    .AddFunction("BlitsGeneratorLoop")
                    .AddFunction("BlitsGeneratorGen51")
                    .AddFunction("BlitsGeneratorGenStereo")
                    .AddFunction("BlitsGeneratorGenPhaseCheck")
                    .AddFunction("BlitsGeneratorGenerate")
                    .AddFunction("BlitsGeneratorResetSequence")
                    .AddFunction("BlitsGeneratorAlignLevel")
                    .AddFunction("BlitsGeneratorAlignLevel")
                    .AddFunction("BlitsGeneratorProgressMeter");
        }

        private static ControlGroup BuildBlitzerControlGroup(ControlGroupSpecifier nameToken)
        {
            // The group holds thirty-eight controls. InState comes first, then ten ratio choices
            // from RatioOne to RatioBlitz. Next are twelve parameters from InputGain to WetMix,
            // each followed by its Str twin. Last come the three meters CompGain, AttackMod and
            // Saturation.
            return new ControlGroup(nameToken.ToControlGroupId("FxBlitzer"))
                    .AddControl("FxBlitzer.InState")
                    .AddControl("FxBlitzer.RatioOne")
                    .AddControl("FxBlitzer.RatioOneFive")
                    .AddControl("FxBlitzer.RatioTwo")
                    .AddControl("FxBlitzer.RatioThree")
                    .AddControl("FxBlitzer.RatioFour")
                    .AddControl("FxBlitzer.RatioSix")
                    .AddControl("FxBlitzer.RatioEight")
                    .AddControl("FxBlitzer.RatioTen")
                    .AddControl("FxBlitzer.RatioTwenty")
                    .AddControl("FxBlitzer.RatioBlitz")
                    .AddControl("FxBlitzer.InputGain")
                    .AddControl("FxBlitzer.InputGainStr")
                    .AddControl("FxBlitzer.OutputGain")
                    .AddControl("FxBlitzer.OutputGainStr")
                    .AddControl("FxBlitzer.Attack")
                    .AddControl("FxBlitzer.AttackStr")
                    .AddControl("FxBlitzer.Release")
                    .AddControl("FxBlitzer.ReleaseStr")
                    .AddControl("FxBlitzer.AttackMod")
                    .AddControl("FxBlitzer.AttackModStr")
                    .AddControl("FxBlitzer.Saturation")
                    .AddControl("FxBlitzer.SaturationStr")
                    .AddControl("FxBlitzer.HpfFreq")
                    .AddControl("FxBlitzer.HpfFreqStr")
                    .AddControl("FxBlitzer.BellFreq")
                    .AddControl("FxBlitzer.BellFreqStr")
                    .AddControl("FxBlitzer.BellGain")
                    .AddControl("FxBlitzer.BellGainStr")
                    .AddControl("FxBlitzer.BellQ")
                    .AddControl("FxBlitzer.BellQStr")
                    .AddControl("FxBlitzer.DryTrim")
                    .AddControl("FxBlitzer.DryTrimStr")
                    .AddControl("FxBlitzer.WetMix")
                    .AddControl("FxBlitzer.WetMixStr")
                    .AddControl("FxBlitzer.Meter.CompGain")
                    .AddControl("FxBlitzer.Meter.AttackMod")
                    .AddControl("FxBlitzer.Meter.Saturation");
        }
    }
}
