using System.Globalization;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders {
    /// <summary>
    /// Contains the Effects Groups that need to be on all Small Screens.
    /// </summary>
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder {

        /// <summary>
        /// Centralized function group of commands to send for all inserts.
        /// </summary>
        static FunctionGroup BuildAutoGainFunctionGroup(FunctionGroupSpecifier nameToken, EffectsRackType effectsRackType) {

            // The parameter count fixes how many four-channel pages the insert gets: 4 gives 1
            // page, 8 gives 2, 12 gives 3, 16 gives 4 and 24 gives 6.
            int paramCount;
            switch(effectsRackType) {
                case EffectsRackType.AutoGain4:
                    paramCount = 4;
                    break;
                case EffectsRackType.AutoGain8:
                    paramCount = 8;
                    break;
                case EffectsRackType.AutoGain12:
                    paramCount = 12;
                    break;
                case EffectsRackType.AutoGain16:
                    paramCount = 16;
                    break;
                case EffectsRackType.AutoGain24:
                    paramCount = 24;
                    break;
                default:
                    // An unrecognised rack type leaves the count at 0, so no page-select functions
                    // and no panel groups are built. Only the six control functions and the six
                    // navigation slots remain.
                    PriroraAssert.Assert(false, "Unknown type of Auto Gain");
                    paramCount = 0;
                    break;
            }

            // Integer division: each page carries four channels, so a count that is not a multiple
            // of 4 would drop its remainder.
            var pages = paramCount / 4;
            
            // The group id is built from the rack type name, so each rack type gets its own group.
            var insertFunctionGroup = new FunctionGroup(nameToken.ToFunctionGroupId("Fx" + effectsRackType + "Functions"));

            var controlFunctionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId($"{effectsRackType}.ControlFunctions"), effectsRackType);
            insertFunctionGroup.AddFunctionGroup(controlFunctionGroup);

            // The six control functions come in pairs, two entries each for PostGain, Attack and
            // Release. Keep the pairs together, because the entries are taken by position.
            controlFunctionGroup
                .AddFunction($"{effectsRackType}PostGain", location: AssignerFunctionLocation.AudioServer)
                .AddFunction($"{effectsRackType}PostGain", location: AssignerFunctionLocation.AudioServer)
                .AddFunction($"{effectsRackType}Attack", location: AssignerFunctionLocation.AudioServer)
                .AddFunction($"{effectsRackType}Attack", location: AssignerFunctionLocation.AudioServer)
                .AddFunction($"{effectsRackType}Release", location: AssignerFunctionLocation.AudioServer)
                .AddFunction($"{effectsRackType}Release", location: AssignerFunctionLocation.AudioServer);

            // The navigation area always ends up with six entries after the control functions. A
            // single page needs no page selection, so all six slots are filled with NoFunctionId.
            if(pages == 1) {
                controlFunctionGroup
                    .AddFunction(NoFunctionId)
                    .AddFunction(NoFunctionId)
                    .AddFunction(NoFunctionId)
                    .AddFunction(NoFunctionId)
                    .AddFunction(NoFunctionId)
                    .AddFunction(NoFunctionId);
            } else {
                // There is one page-select function per page, for example "SelectFx0108Page1" and
                // "SelectFx0108Page2".
                for(var page = 1; page <= pages; ++page) {
                    controlFunctionGroup
                        .AddFunction("Select" + effectsRackType + "Page" + page);
                }

                // Unused navigational bits and pieces
                for(var page = pages; page < 6; ++page) {
                    // The padding starts at pages and stops before 6, adding 6 - pages entries.
                    // With 2 pages that is 2 selects plus 4 blanks, and with 6 pages it is 6
                    // selects and no blanks, so the slot count stays at six.
                    controlFunctionGroup
                        .AddFunction(NoFunctionId);
                }
            }

            // One panel group is built per page, each holding four channels of six functions,
            // which is 24 entries per page.
            for(var page = 1; page <= pages; ++page) {
                var panelFunctionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId($"{effectsRackType}PanelFunctions.{page}"), effectsRackType);
                // Only the first page's panel group is added to the insert group, under the name
                // "PanelFunctions".
                if(page == 1) {
                    insertFunctionGroup.AddFunctionGroup(panelFunctionGroup, "PanelFunctions");
                }

                // Four channels per page. The inner count must agree with the divisor used to
                // derive pages.
                for(int i = 0; i < 4; ++i) {
                    // Construct an index continuous over multiple screens
                    // First screen starts at index zero as Panels arrays use zero-based index paras
                    var indexContinuous = i + (page - 1) * 4;

                    // The display label is one-based while indexA is zero-based. On page 3,
                    // channel i = 2 gives index 10 and the label "11". PreGain appears twice in a
                    // row like the paired control functions.
                    panelFunctionGroup
                        .AddFunction(CommonFunctionStore.GetDisplayFunctionId((indexContinuous + 1).ToString(CultureInfo.InvariantCulture)))
                        .AddFunction($"{effectsRackType}Meter", location: AssignerFunctionLocation.AudioServer, index: indexContinuous)
                        .AddFunction($"{effectsRackType}PreGain", location: AssignerFunctionLocation.AudioServer, index: indexContinuous)
                        .AddFunction($"{effectsRackType}PreGain", location: AssignerFunctionLocation.AudioServer, index: indexContinuous)
                        .AddFunction($"{effectsRackType}ChannelIn", location: AssignerFunctionLocation.AudioServer, index: indexContinuous)
                        .AddFunction($"{effectsRackType}ChannelMute", location: AssignerFunctionLocation.AudioServer, index: indexContinuous);
                }
            }

            // The returned group holds the control functions and the first page's panel group.
            return insertFunctionGroup;
        }

        /// <summary>
        /// Centralized control group of identify element states for all inserts.
        /// </summary>
        private static ControlGroup BuildBasicDelayControlGroup(ControlGroupSpecifier nameToken, EffectsRackType reasonCount) {
            // The group id and every control name share the "Fx" + rack type prefix, for example
            // "FxFx0108.Mode". This is the same text the function group builds its own id from.
            var name = "Fx" + reasonCount;

            return new ControlGroup(nameToken.ToControlGroupId(name))
                .AddControl(name + ".Mode") // Allows Mode flag to indicate which controls are attached
                .AddControl(name + ".Delay.Real") // Allows graphic of knob flag to indicate which controls are attached
                .AddControl(name + ".Delay.Label") // Allows graphic of knob flag to indicate which controls are attached
                .AddControl(name + ".Dec") // Allows graphic of Dec
                .AddControl(name + ".Inc"); // Allows graphic of Inc
        }
        
        /// <summary>
        /// Centralized control group of identify element states for the AutoPan.
        /// </summary>
        private static ControlGroup BuildAutoPanControlGroup(ControlGroupSpecifier nameToken) {
            // There are 24 controls here, matching the 24 functions in the AutoPan function group.
            // The two lists appear to line up one for one by position, so a change to one needs
            // the same change to the other.
            return new ControlGroup(nameToken.ToControlGroupId("FxAutoPan"))
                .AddControl("FxAutoPan.Offset")
                .AddControl("FxAutoPan.OffsetLabel")
                .AddControl("FxAutoPan.Width")
                .AddControl("FxAutoPan.WidthLabel")
                .AddControl("FxAutoPan.Rate")
                .AddControl("FxAutoPan.RateLabel")
                .AddControl("FxAutoPan.Sin")
                .AddControl("FxAutoPan.Tri")
                .AddControl("FxAutoPan.SwLeftRight")
                .AddControl("FxAutoPan.SwRightLeft")
                .AddControl("FxAutoPan.ShapeCycle")
                .AddControl("FxAutoPan.ResetL")
                .AddControl("FxAutoPan.ResetCenterL")
                .AddControl("FxAutoPan.ResetCenterR")
                .AddControl("FxAutoPan.ResetR")
                .AddControl("FxAutoPan.Steps")
                .AddControl("FxAutoPan.StepsLabel")
                .AddControl("FxAutoPan.Smoothing")
                .AddControl("FxAutoPan.SmoothingLabel")
                .AddControl("FxAutoPan.BPM")
                .AddControl("FxAutoPan.NoteValue")
                .AddControl("FxAutoPan.TempoLink")
                .AddControl("FxAutoPan.DelayTimeTempo")
                .AddControl("FxAutoPan.Meter");
        }

        /// <summary>
        /// Centralized function group of commands to send for the AutoPan.
        /// </summary>
        private static FunctionGroup BuildAutoPanFunctionGroup(FunctionGroupSpecifier nameToken) {
            // The AutoPan functions are registered under the Fx0306 rack type.
            var autoPanFunctionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxAutoPan"), EffectsRackType.AutoPan);

            // Functions are listed in the same order as the AutoPan controls. Each value control
            // with a label takes its function twice, for example Offset and OffsetLabel both take
            // AutoPanOffset. Every entry addresses index 0.
            return autoPanFunctionGroup
                .AddFunction("AutoPanOffset", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanOffset", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanWidth", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanWidth", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanDspDelayTime", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanDspDelayTime", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanLfoShapeSin", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanLfoShapeTri", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanLfoShapeSwLR", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanLfoShapeSwRL", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanLfoShapeCycle", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanResetL", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanResetCL", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanResetCR", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanResetR", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanSteps", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanSteps", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanSmoothing", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanSmoothing", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanDelayTime", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanNoteValue", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanTempoLink", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanDelayTime", location: AssignerFunctionLocation.AudioServer, index: 0)
                .AddFunction("AutoPanMeter", location: AssignerFunctionLocation.AudioServer, index: 0);
        }

        /// <summary>
        /// Centralized control group of identify element states for all BassAmps.
        /// </summary>
        private static ControlGroup BuildBassAmpControlGroup(ControlGroupSpecifier nameToken) {
            // There are 14 controls in seven value and label pairs, matching the 14 functions in
            // the bass amp function group.
            return new ControlGroup(nameToken.ToControlGroupId("FxBassAmp"))
                .AddControl("FxBassAmp.Drive") // Allows Drive flag to indicate which controls are attached
                .AddControl("FxBassAmp.DriveLabel") // Allows graphic of Drive pot when Drive attached
                .AddControl("FxBassAmp.Presence") // Allows Presence flag to indicate which controls are attached
                .AddControl("FxBassAmp.PresenceLabel") // Allows graphic of Presence pot when Presence attached
                .AddControl("FxBassAmp.Blend") // Allows Blend flag to indicate which controls are attached
                .AddControl("FxBassAmp.BlendLabel") // Allows graphic of Blend pot when Blend attached
                .AddControl("FxBassAmp.Bass") // Allows Bass flag to indicate which controls are attached
                .AddControl("FxBassAmp.BassLabel") // Allows graphic of Bass pot when Bass attached
                .AddControl("FxBassAmp.Mid") // Allows Mid flag to indicate which controls are attached
                .AddControl("FxBassAmp.MidLabel") // Allows graphic of Mid pot when Mid attached
                .AddControl("FxBassAmp.Treble") // Allows Treble flag to indicate which controls are attached
                .AddControl("FxBassAmp.TrebleLabel") // Allows graphic of Treble pot when Treble attached
                .AddControl("FxBassAmp.PostGain") // Allows Post Gain flag to indicate which controls are attached
                .AddControl("FxBassAmp.PostGainLabel"); // Allows graphic of Post Gain pot when Post Gain attached
        }


        /// <summary>
        /// Centralized function group of commands to send for all BassAmps.
        /// </summary>
        private static FunctionGroup BuildBassAmpFunctionGroup(FunctionGroupSpecifier nameToken) {
            // The group id uses "FxBassAmpFunctions", which differs from the control group id
            // "FxBassAmp".
            var bassAmpFunctionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId("FxBassAmpFunctions"), EffectsRackType.BassAmp);

            // Each function appears twice, once for the value control and once for its label, in
            // the same order as the bass amp controls. All entries address index 0.
            return bassAmpFunctionGroup
                    .AddFunction("BassAmpDrive", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpDrive", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpPresence", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpPresence", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpBlend", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpBlend", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpBass", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpBass", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpMid", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpMid", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpTreble", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpTreble", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpPostGain", location: AssignerFunctionLocation.AudioServer, index:0)
                    .AddFunction("BassAmpPostGain", location: AssignerFunctionLocation.AudioServer, index:0);
        }
    }
}
