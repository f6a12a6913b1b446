/*
 * Builds the named control lists and matching function lists that the small-screen assigner uses
 * for several effects racks: the graphic EQ, the mono down-mixer and the multi-tap delays. Each
 * control group is a list of control names prefixed with a rack token. Each function group adds
 * its functions in the same order and number as the controls in the matching control group, so a
 * control and its function share an index. When a control is added, moved or removed, the paired
 * function list must change in step or every later pairing shifts. Control and function names are
 * built by string concatenation at run time, so a misspelt token is not caught at compile time.
 */
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.GUIUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Lists the EQ rack's controls under the prefix "Fx" plus the rack type: 14 rack-wide
        /// controls first, then five controls for each of 32 bands, 174 names in all.
        /// CreateEqFunctionGroup must keep the same order and count.
        /// </summary>
        private static ControlGroup CreateEqControlGroup(
            ControlGroupSpecifier specifier,
            EffectsRackType rackType)
        {
            // Concatenating an enum with a string uses the enum member's name, so the prefix
            // follows whatever EffectsRackType value is passed in.
            string text = "Fx" + rackType;
            ControlGroup controlGroup = new ControlGroup(specifier.ToControlGroupId(text));
            controlGroup.AddControl(text + ".DspUsageBar");
            controlGroup.AddControl(text + ".DspUsageLabel");
            controlGroup.AddControl(text + ".ConstButton");
            controlGroup.AddControl(text + ".PropButton");
            controlGroup.AddControl(text + ".6dBButton");
            controlGroup.AddControl(text + ".12dBButton");
            controlGroup.AddControl(text + ".18dBButton");
            controlGroup.AddControl(text + ".GainFader");
            controlGroup.AddControl(text + ".GainFaderDisplay");
            controlGroup.AddControl(text + ".SelectGainFader");
            controlGroup.AddControl(text + ".GainLabel");
            controlGroup.AddControl(text + ".Group1Select");
            controlGroup.AddControl(text + ".Group2Select");
            controlGroup.AddControl(text + ".Group3Select");
            // Bands are numbered from 1 to 32 inclusive, and each band's five names end in its
            // number: band 3 gives "EQGainFader3", "EQGainLabel3", "EQFrequencyLabel3",
            // "SelectEQGainFader3" and "BandIsNode3". The bands follow the 14 fixed entries, so
            // band 1's first control sits at index 14.
            for (int index = 1; index <= 32; ++index)
            {
                controlGroup.AddControl(text + ".EQGainFader" + index);
                controlGroup.AddControl(text + ".EQGainLabel" + index);
                controlGroup.AddControl(text + ".EQFrequencyLabel" + index);
                controlGroup.AddControl(text + ".SelectEQGainFader" + index);
                controlGroup.AddControl(text + ".BandIsNode" + index);
            }
            return controlGroup;
        }

        /// <summary>
        /// Builds the EQ function list to mirror CreateEqControlGroup entry for entry. The fourth
        /// AddFunction argument is 0 for the rack-wide entries and the band number for the per-band
        /// entries.
        /// </summary>
        private static FunctionGroup CreateEqFunctionGroup(
            FunctionGroupSpecifier specifier,
            EffectsRackType rackType)
        {
            string text = "Fx" + rackType;
            EffectFunctionGroup effectFunctionGroup = new EffectFunctionGroup(specifier.ToFunctionGroupId(text + "Functions"), rackType, null);
            // The selection group's name is the same "SelectSSFx…Thumb" string that each band's
            // fourth function uses below, and its count of 32 equals the number of bands.
            new SelectionGroup("SelectSSFx" + rackType + "Thumb", 32, specifier.Regularity, specifier.Regular);
            // These 14 entries pair with the 14 fixed controls by position. BiquadUsage appears
            // twice because both the DSP usage bar and its label show it, and InputGain appears
            // twice for the gain fader and its display. The two NoFunctionId entries fill the
            // slots of SelectGainFader and GainLabel so that the three page selections that follow
            // stay aligned with Group1Select to Group3Select.
            effectFunctionGroup
                .AddFunction(rackType + "BiquadUsage", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "BiquadUsage", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "TypeConstantQ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "TypeProportionalQ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "GainRange6dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "GainRange12dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "GainRange18dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "InputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(rackType + "InputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(NoFunctionId)
                .AddFunction(NoFunctionId)
                .AddFunction("SelectSSFx" + rackType + "Page1")
                .AddFunction("SelectSSFx" + rackType + "Page2")
                .AddFunction("SelectSSFx" + rackType + "Page3");
            // Each band adds five functions in the same order as its five controls. Gain is listed
            // twice, once for the fader and once for its label. The thumb selection passes nulls
            // for regularity and location and uses the band index, which keeps band n at index 14
            // + 5 × (n − 1) in both lists.
            for (int index = 1; index <= 32; ++index)
            {
                effectFunctionGroup
                    .AddFunction(rackType + "Gain", AssignerRegularity.PerRackObject, 0, index, AssignerFunctionLocation.AudioServer)
                    .AddFunction(rackType + "Gain", AssignerRegularity.PerRackObject, 0, index, AssignerFunctionLocation.AudioServer)
                    .AddFunction(rackType + "FreqLabel", AssignerRegularity.PerRackObject, 0, index, AssignerFunctionLocation.AudioServer)
                    .AddFunction("SelectSSFx" + rackType + "Thumb", null, null, index)
                    .AddFunction(rackType + "BandSwitch", AssignerRegularity.PerRackObject, 0, index, AssignerFunctionLocation.AudioServer);
            }
            return effectFunctionGroup;
        }

        /// <summary>
        /// Lists the 18 mono down-mixer controls. Level settings each have a ".Real" control and a
        /// ".Label" control, so each such setting takes two consecutive slots.
        /// </summary>
        private static ControlGroup CreateMonoDownMixerControlGroup(ControlGroupSpecifier specifier)
        {
            // With EffectsRackType.DownMixerMono the prefix becomes "FxDownMixerMono", and both
            // the group id and every control name are built from it.
            string text = "Fx" + EffectsRackType.DownMixerMono;
            ControlGroup controlGroup = new ControlGroup(specifier.ToControlGroupId(text));
            controlGroup.AddControl(text + ".LeftRightLevel.Real");
            controlGroup.AddControl(text + ".LeftRightLevel.Label");
            controlGroup.AddControl(text + ".CentreLevel.Real");
            controlGroup.AddControl(text + ".CentreLevel.Label");
            controlGroup.AddControl(text + ".SurroundLevel.Real");
            controlGroup.AddControl(text + ".SurroundLevel.Label");
            controlGroup.AddControl(text + ".OutputLevel.Real");
            controlGroup.AddControl(text + ".OutputLevel.Label");
            controlGroup.AddControl(text + ".Meter1");
            controlGroup.AddControl(text + ".TbDim.Real");
            controlGroup.AddControl(text + ".TbDim.Label");
            controlGroup.AddControl(text + ".TbToOutput");
            controlGroup.AddControl(text + ".Tone");
            controlGroup.AddControl(text + ".DefaultFoldDown");
            controlGroup.AddControl(text + ".AlternateFoldDown");
            controlGroup.AddControl(text + ".M3");
            controlGroup.AddControl(text + ".M6");
            controlGroup.AddControl(text + ".Solo");
            return controlGroup;
        }

        /// <summary>
        /// Returns 18 functions in the order of CreateMonoDownMixerControlGroup's 18 controls.
        /// Trims, output level and talkback dim each appear twice to serve a ".Real" control and
        /// its ".Label" control. The meter, enables, fold-downs, the −3 dB and −6 dB attenuations
        /// and solo take one slot each. Unlike the EQ group, this group passes
        /// "MonoDownMixer.Visible" as the third constructor argument rather than null.
        /// </summary>
        private static FunctionGroup CreateMonoDownMixerFunctionGroup(FunctionGroupSpecifier specifier)
        {
            return new EffectFunctionGroup(specifier.ToFunctionGroupId("FxMonoDownMixer"), EffectsRackType.DownMixerMono, "MonoDownMixer.Visible").AddFunction("DownMixerMonoFrontTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoFrontTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoCentreTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoCentreTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoSurroundTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoSurroundTrim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoOutputLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoOutputLevel", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoTalkbackDim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoTalkbackDim", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoTalkbackEnable", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoToneEnable", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoDefaultFolddown", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoAlternateFolddown", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoMonoAttenuation.Minus3dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoMonoAttenuation.Minus6dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer).AddFunction("DownMixerMonoSoloEnable", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }

        /// <summary>
        /// Builds a multi-tap delay control group with five top-level controls plus a nested page
        /// group that holds 20 controls for each of the two sides. The group name comes from the
        /// tap count, not from the enum member's name.
        /// </summary>
        private static ControlGroup CreateMultiTapDelayControlGroup(
            ControlGroupSpecifier specifier,
            EffectsRackType rackType)
        {
            var converter = new MultiTapDelaySidePrefix();
            int num = 0;
            // Maps the rack type to its tap count: 6, 4 or 2. Only these three rack types are
            // handled.
            switch (rackType)
            {
                case EffectsRackType.MultiTapDelay:
                    num = 6;
                    break;
                case EffectsRackType.Multi4TapDelay:
                    num = 4;
                    break;
                case EffectsRackType.Multi2TapDelay:
                    num = 2;
                    break;
                // Any other rack type leaves num at 0. If the assertion returns, the token becomes
                // "FxMulti0TapDelay".
                default:
                    PriroraAssert.Assert(condition: false, "Unknown type of Multi Tap Delay");
                    break;
            }
            // For example, Multi4TapDelay gives num 4 and the token "FxMulti4TapDelay", while
            // MultiTapDelay gives "FxMulti6TapDelay". The token is stored on the converter before
            // the side names below are mapped through it.
            converter.nameToken = "FxMulti" + num + "TapDelay";
            var controlGroup = new ControlGroup(specifier.ToControlGroupId(converter.nameToken));
            controlGroup.AddControl(converter.nameToken + ".SelectPage1");
            controlGroup.AddControl(converter.nameToken + ".SelectPage2");
            controlGroup.AddControl(converter.nameToken + ".SelectPage3");
            controlGroup.AddControl(converter.nameToken + ".Mix");
            controlGroup.AddControl(converter.nameToken + ".MixDisplay");
            // The page group's id is the rack token followed by ".Page", and it is attached to the
            // outer group before any controls are added to it.
            var controlGroup2 = new ControlGroup(specifier.ToControlGroupId(converter.nameToken + ".Page"));
            controlGroup.AddControlGroup(controlGroup2);
            // LINQ Select is lazy, so converter.CheckComponent runs once for "Left" and once for
            // "Right" as the foreach reaches each side, after nameToken has been set. Its return
            // value becomes the prefix for that side's controls.
            foreach (string text in new[]
                     {
                         "Left",
                         "Right"
                     }.Select(converter.CheckComponent))
            {
                // Each side gets the same 20 suffixes: tempo link settings, then paired value and
                // display controls for gain, delay, feedback, filter frequency and modulation rate
                // and depth, then four filter-type choices. Two sides give 40 page controls in
                // all.
                controlGroup2.AddControl(text + "TempoLink");
                controlGroup2.AddControl(text + "DelayTimeTempo");
                controlGroup2.AddControl(text + "BPM");
                controlGroup2.AddControl(text + "NoteValue");
                controlGroup2.AddControl(text + "Gain");
                controlGroup2.AddControl(text + "GainDisplay");
                controlGroup2.AddControl(text + "Delay");
                controlGroup2.AddControl(text + "DelayDisplay");
                controlGroup2.AddControl(text + "Feedback");
                controlGroup2.AddControl(text + "FeedbackDisplay");
                controlGroup2.AddControl(text + "FilterFrequency");
                controlGroup2.AddControl(text + "FilterFrequencyDisplay");
                controlGroup2.AddControl(text + "ModRate");
                controlGroup2.AddControl(text + "ModRateDisplay");
                controlGroup2.AddControl(text + "ModDepth");
                controlGroup2.AddControl(text + "ModDepthDisplay");
                controlGroup2.AddControl(text + "FilterTypeOff");
                controlGroup2.AddControl(text + "FilterTypeLowPass");
                controlGroup2.AddControl(text + "FilterTypeHighPass");
                controlGroup2.AddControl(text + "FilterTypeBandPass");
            }
            return controlGroup;
        }
    }
}
