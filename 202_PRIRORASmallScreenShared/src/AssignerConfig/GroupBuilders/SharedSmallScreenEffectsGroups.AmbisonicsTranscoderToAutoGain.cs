/*
 * Builds the assigner control groups and function groups for several effect rack types: ambisonics
 * transcoder, amp cab, auto BPM and a gain-style rack whose names come from its rack type. Each
 * control group lists named controls under an id made from the caller's specifier, and each
 * function group lists function ids tagged with its rack type. The transcoder and amp cab builders
 * come in matched pairs whose control and function lists have the same length and order, so the
 * nth function lines up with the nth control. The gain builder returns only a control group, made
 * of two nested subgroups.
 */
namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    using PRIRORA.AssignerGroups;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using static PRIRORA.AssignerGroups.GroupBuilderNetworkLocationHelpers;

    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Lists 25 controls and then a nested ShowMicView subgroup. Each adjustable parameter has
        /// a value control, and five of them (MicRotation, FrontRearZoom, FrontTilt, RearTilt,
        /// HfBalance) also have a Select control and a Label control. Only the group ids come from
        /// nameToken; the control names are fixed strings. Adding, removing or reordering a control
        /// here changes how it lines up against BuildAmbisonicsTranscoderFunctionGroup.
        /// </summary>
        private static ControlGroup BuildAmbisonicsTranscoderControlGroup(ControlGroupSpecifier nameToken) => new ControlGroup(nameToken.ToControlGroupId("FxAmbisonicsTranscoder")).AddControl("FxAmbisonicsTranscoder.InputFormat").AddControl("FxAmbisonicsTranscoder.MicInvert").AddControl("FxAmbisonicsTranscoder.MicEndfire").AddControl("FxAmbisonicsTranscoder.MicRotation").AddControl("FxAmbisonicsTranscoder.SelectMicRotation").AddControl("FxAmbisonicsTranscoder.MicRotation.Label").AddControl("FxAmbisonicsTranscoder.MicRotationAroundForwardAxis").AddControl("FxAmbisonicsTranscoder.MicRotationAroundLeftAxis").AddControl("FxAmbisonicsTranscoder.FrontRearZoom").AddControl("FxAmbisonicsTranscoder.SelectFrontRearZoom").AddControl("FxAmbisonicsTranscoder.FrontRearZoom.Label").AddControl("FxAmbisonicsTranscoder.FrontTilt").AddControl("FxAmbisonicsTranscoder.SelectFrontTilt").AddControl("FxAmbisonicsTranscoder.FrontTilt.Label").AddControl("FxAmbisonicsTranscoder.RearTilt").AddControl("FxAmbisonicsTranscoder.SelectRearTilt").AddControl("FxAmbisonicsTranscoder.RearTilt.Label").AddControl("FxAmbisonicsTranscoder.HfBalance").AddControl("FxAmbisonicsTranscoder.SelectHfBalance").AddControl("FxAmbisonicsTranscoder.HfBalance.Label").AddControl("FxAmbisonicsTranscoder.InPhase").AddControl("FxAmbisonicsTranscoder.EnableCentre").AddControl("FxAmbisonicsTranscoder.FrontWidth").AddControl("FxAmbisonicsTranscoder.RearWidth").AddControl("FxAmbisonicsTranscoder.MicViewSelect").AddControlGroup(new ControlGroup(nameToken.ToControlGroupId("FxAmbisonicsTranscoder.ShowMicView")).AddControl("FxAmbisonicsTranscoder.ShowMicView"));
        /// <summary>
        /// Has 25 functions in the same order as the 25 controls above. A NoFunctionId entry sits
        /// opposite each of the five Select controls. Value and Label controls of the same
        /// parameter get the same function id, for example MicRotation at positions 4 and 6 around
        /// the empty slot at 5. MicViewSelect is opposite AmbiTrans.ShowMicView, which uses the
        /// short AddFunction overload without regularity or location. The trailing blank
        /// ShowMicView group is opposite the nested ShowMicView control subgroup.
        /// </summary>
        private static FunctionGroup BuildAmbisonicsTranscoderFunctionGroup(FunctionGroupSpecifier nameToken) => new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxAmbisonicsTranscoderFunctions"), EffectsRackType.AmbisonicsTranscoder).AddFunction("AmbiTrans.InputFormat", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.MicInvert", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.MicEndfire", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.MicRotation", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction((FunctionId)NoFunctionId).AddFunction("AmbiTrans.MicRotation", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.MicRotationAroundFwdAxis", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.MicRotationAroundLeftAxis", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.FrontRearZoom", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction((FunctionId)NoFunctionId).AddFunction("AmbiTrans.FrontRearZoom", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.FrontTilt.Linked", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction((FunctionId)NoFunctionId).AddFunction("AmbiTrans.FrontTilt.Linked", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.RearTilt.Linked", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction((FunctionId)NoFunctionId).AddFunction("AmbiTrans.RearTilt.Linked", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.HfBalance", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction((FunctionId)NoFunctionId).AddFunction("AmbiTrans.HfBalance", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.InPhase", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.EnableCentre", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.FrontWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.RearWidth", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmbiTrans.ShowMicView").AddBlankFunctionGroup("ShowMicView");
        /// <summary>
        /// Holds eight parameters, each added as a value control followed by its Label control, for
        /// 16 controls in all.
        /// </summary>
        private static ControlGroup BuildAmpCabControlGroup(ControlGroupSpecifier nameToken) => new ControlGroup(nameToken.ToControlGroupId("FxAmpCab")).AddControl("FxAmpCab.PreGain").AddControl("FxAmpCab.PreGainLabel").AddControl("FxAmpCab.Buzz").AddControl("FxAmpCab.BuzzLabel").AddControl("FxAmpCab.Punch").AddControl("FxAmpCab.PunchLabel").AddControl("FxAmpCab.Crunch").AddControl("FxAmpCab.CrunchLabel").AddControl("FxAmpCab.Drive").AddControl("FxAmpCab.DriveLabel").AddControl("FxAmpCab.Low").AddControl("FxAmpCab.LowLabel").AddControl("FxAmpCab.High").AddControl("FxAmpCab.HighLabel").AddControl("FxAmpCab.PostGain").AddControl("FxAmpCab.PostGainLabel");
        /// <summary>
        /// Each function id is added twice in a row, so both the value control and the Label
        /// control at the same position in BuildAmpCabControlGroup map to one function. The result
        /// is 16 entries matching the 16 controls.
        /// </summary>
        private static FunctionGroup BuildAmpCabFunctionGroup(FunctionGroupSpecifier nameToken) => new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxAmpCabFunctions"), EffectsRackType.AmpCab).AddFunction("AmpCabPreGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabPreGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabBuzz", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabBuzz", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabPunch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabPunch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabCrunch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabCrunch", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabDrive", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabLow", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabHigh", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabPostGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("AmpCabPostGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        /// <summary>
        /// Creates a group with only an id and no controls, so the auto BPM rack takes part with no
        /// assignable controls.
        /// </summary>
        private static ControlGroup BuildAutoBpmControlGroup(ControlGroupSpecifier nameToken) => new ControlGroup(nameToken.ToControlGroupId("FxAutoBpm"));
        /// <summary>
        /// Creates an empty function group tagged with EffectsRackType.AutoBpm, which matches the
        /// empty control group above.
        /// </summary>
        private static FunctionGroup BuildAutoBpmFunctionGroup(FunctionGroupSpecifier nameToken) => new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxAutoBpmFunctions"), EffectsRackType.AutoBpm);
        /// <summary>
        /// Takes the rack type as a parameter, so one builder serves any rack type with this
        /// control layout. Every id and control name is prefixed with "Fx" plus the enum's name
        /// from ToString. For a member named N, the outer id is built from "FxN", and the gain
        /// control is "FxN.Gain".
        /// </summary>
        private static ControlGroup BuildAutoGainControlGroup(ControlGroupSpecifier nameToken, EffectsRackType rackType)
        {
            // The outer group gets no controls of its own; all controls sit in the two subgroups
            // added below.
            var token = nameToken.ToControlGroupId("Fx" + rackType.ToString());

            var ret = new ControlGroup(token);
            // The ".Control" subgroup holds 12 controls: Gain, Atk and Rls, each with a Display
            // control, then Group1 to Group6. The return value of AddControlGroup is not used; ret
            // itself is what the method returns.
            ret.AddControlGroup(new ControlGroup(nameToken.ToControlGroupId("Fx" + rackType.ToString() + ".Control"))
                .AddControl("Fx" + rackType.ToString() + ".Gain")
                .AddControl("Fx" + rackType.ToString() + ".GainDisplay")
                .AddControl("Fx" + rackType.ToString() + ".Atk")
                .AddControl("Fx" + rackType.ToString() + ".AtkDisplay")
                .AddControl("Fx" + rackType.ToString() + ".Rls")
                .AddControl("Fx" + rackType.ToString() + ".RlsDisplay")
                .AddControl("Fx" + rackType.ToString() + ".Group1")
                .AddControl("Fx" + rackType.ToString() + ".Group2")
                .AddControl("Fx" + rackType.ToString() + ".Group3")
                .AddControl("Fx" + rackType.ToString() + ".Group4")
                .AddControl("Fx" + rackType.ToString() + ".Group5")
                .AddControl("Fx" + rackType.ToString() + ".Group6")
            );

            // The ".Panel" subgroup holds four repeated channel strips, numbered 1 to 4 to match
            // the loop bounds.
            var panelCtrlGroup = new ControlGroup(nameToken.ToControlGroupId("Fx" + rackType.ToString() + ".Panel"));
            // The bounds are inclusive, so the loop runs for i = 1, 2, 3, 4 and adds 4 × 6 = 24
            // controls. Changing the count changes how many numbered controls exist, such as
            // Meter1 to Meter4.
            for (int i = 1; i <= 4; ++i)
            {
                // The controls are grouped by channel, not by kind. Channel 1 adds C1Title,
                // Meter1, Weight1, Weight1Display, In1 and Mute1 before channel 2 begins, giving a
                // total order such as FxN.C1Title, …, FxN.Mute1, FxN.C2Title.
                panelCtrlGroup.AddControl("Fx" + rackType.ToString() + ".C" + i.ToString() + "Title")
                    .AddControl("Fx" + rackType.ToString() + ".Meter" + i.ToString())
                    .AddControl("Fx" + rackType.ToString() + ".Weight" + i.ToString())
                    .AddControl("Fx" + rackType.ToString() + ".Weight" + i.ToString() + "Display")
                    .AddControl("Fx" + rackType.ToString() + ".In" + i.ToString())
                    .AddControl("Fx" + rackType.ToString() + ".Mute" + i.ToString());
            }
            // The panel subgroup is added after the ".Control" subgroup, so the two nested groups
            // sit in that order inside ret.
            ret.AddControlGroup(panelCtrlGroup);

            return ret;
        }
    }
}
