/*
 * Builds assigner layouts for two tablet effects panels. The multi-tap delay builder maps the rack
 * type to a tap count. It then fills a header of page-select or empty slots plus two Mix slots,
 * followed by page groups of per-tap parameter functions, each tagged with a tap index. The
 * monitoring builder produces a flat control group whose control ids are all formed from one name
 * built from the tablet instance prefix. Both methods are static, share no state and return the
 * finished group.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Returns the function group for one multi-tap delay rack type. The two-tap type gets a
        /// single nested page, while the four- and six-tap types get page-select slots and numbered
        /// page groups, two taps per page.
        /// </summary>
        private static AssignerGroups.FunctionGroup BuildMultiTapDelayFunctionGroup(AssignerGroups.FunctionGroupSpecifier groupSpec, EffectsRackType type)
        {
            int numTaps = 0;

            // Any rack type not matched here leaves numTaps at zero. That takes the else branch,
            // which adds the Page1 and Page2 selectors, an empty slot and Mix, while its page loop
            // runs zero times.
            switch (type)
            {
                case EffectsRackType.MultiTapDelay:
                    numTaps = 6;
                    break;

                case EffectsRackType.Multi4TapDelay:
                    numTaps = 4;
                    break;

                case EffectsRackType.Multi2TapDelay:
                    numTaps = 2;
                    break;
            }

            // The enum member name prefixes every function id and group id below, so renaming a
            // member changes all ids this method produces.
            string baseName = type.ToString();

            // The top-level id is "Fx<type>Functions". Page groups extend it with ".Page<n>".
            GraphicsAssignerLib.EffectFunctionGroup fxGroup = new GraphicsAssignerLib.EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + baseName + "Functions"), type);

            // The two-tap layout has no page selectors, so three empty slots stand in their place.
            // This keeps the two Mix slots in the fourth and fifth positions, as in the else
            // branch.
            if (numTaps == 2)
            {
                fxGroup
                    .AddFunction(NoFunctionId)
                    .AddFunction(NoFunctionId)
                    .AddFunction(NoFunctionId)
                    .AddFunction(baseName + "Mix", location: AssignerFunctionLocation.AudioServer)
                    .AddFunction(baseName + "Mix", location: AssignerFunctionLocation.AudioServer);

                // Only one page exists for two taps, so its id is fixed at ".Page1" and it is
                // nested directly into the top-level group.
                GraphicsAssignerLib.EffectFunctionGroup pageGroup = new GraphicsAssignerLib.EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + baseName + "Functions.Page1"), type);

                fxGroup.AddFunctionGroup(pageGroup);

                // Each tap adds 20 entries. TempoLink, NoteValue and the four filter types take
                // one slot each, and each of the other seven parameters takes two consecutive
                // slots. A page therefore holds 40 entries for taps 1 and 2.
                for (int tapIdx = 1; tapIdx <= 2; ++tapIdx)
                {
                    pageGroup
                        .AddFunction(baseName + "TempoLink", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DelayTime", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DelayTime", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "NoteValue", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Gain", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Gain", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DspDelayTime", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DspDelayTime", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Feedback", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Feedback", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterFrequency", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterFrequency", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModRate", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModRate", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModDepth", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModDepth", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeOff", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeLowPass", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeHighPass", index: tapIdx, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeBandPass", index: tapIdx, location: AssignerFunctionLocation.AudioServer);
                }
            }
            else
            {
                // The first functions select a tap page, followed by the Mix function
                if (numTaps / 2 > 2)
                {
                    // numTaps / 2 is the page count. Only the six-tap type gives three pages, so
                    // it is the only one that gets three selectors.
                    fxGroup.AddFunction("SelectSSFx" + baseName + ".Page1")
                        .AddFunction("SelectSSFx" + baseName + ".Page2")
                        .AddFunction("SelectSSFx" + baseName + ".Page3");
                }
                else
                {
                    // The four-tap type has two pages, so the third selector slot is left empty to
                    // keep Mix at the same position.
                    fxGroup.AddFunction("SelectSSFx" + baseName + ".Page1")
                        .AddFunction("SelectSSFx" + baseName + ".Page2")
                        .AddFunction(NoFunctionId);
                }

                fxGroup.AddFunction(baseName + "Mix", location: AssignerFunctionLocation.AudioServer)
                    .AddFunction(baseName + "Mix", location: AssignerFunctionLocation.AudioServer);

                // Create a page function group
                fxGroup.AddBlankFunctionGroup("PageFunctions");

                // Populate the functions

                for (int pageIdx = 1; pageIdx <= numTaps / 2; ++pageIdx)
                {
                    // Page ids follow the same "Fx<type>Functions.Page<n>" pattern as the two-tap
                    // page, numbered from 1 up to numTaps / 2.
                    GraphicsAssignerLib.EffectFunctionGroup pageGroup = new GraphicsAssignerLib.EffectFunctionGroup(groupSpec.ToFunctionGroupId("Fx" + baseName + "Functions.Page" + pageIdx.ToString()), type);

                    for (int tapIdx = 1; tapIdx <= 2; ++tapIdx)
                    {
                        // Maps a page and its local tap to a global tap number. For example, page
                        // 3, tap 2 gives (3 - 1) * 2 + 2 = 6, so the pages cover taps 1–2, 3–4 and
                        // 5–6.
                        int actualTapIndex = (pageIdx - 1) * 2 + tapIdx;

                        // Same 20-entry parameter sequence as the two-tap page, so slot positions
                        // within a page match across all delay types.
                        pageGroup
                        .AddFunction(baseName + "TempoLink", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DelayTime", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DelayTime", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "NoteValue", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Gain", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Gain", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DspDelayTime", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "DspDelayTime", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Feedback", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "Feedback", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterFrequency", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterFrequency", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModRate", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModRate", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModDepth", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "ModDepth", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeOff", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeLowPass", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeHighPass", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer)
                        .AddFunction(baseName + "FilterTypeBandPass", index: actualTapIndex, location: AssignerFunctionLocation.AudioServer);
                    }
                }
            }

            return fxGroup;
        }

        /// <summary>
        /// Builds the multi-format monitoring control group. Every control id is the prefixed group
        /// name plus a dotted suffix, which gives each tablet instance its own set of ids.
        /// </summary>
        private static ControlGroup BuildMultiFormatMonitoringControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            var groupName = tabletInstancePrefix + "FxMultiFormatMonitoring";

            // Controls are added in a fixed order: mono routing, left/right reverse, folddown,
            // bass management level and crossover with their labels, then slope orders, mute/solo
            // and leg mutes.
            var group = new ControlGroup(groupSpec.ToControlGroupId(groupName))
                .AddControl(groupName + ".MonoState")
                .AddControl(groupName + ".InvertLeft")
                .AddControl(groupName + ".MonoFromLeft")
                .AddControl(groupName + ".MonoFromRight")
                .AddControl(groupName + ".MonoFromLeftAndRight")
                .AddControl(groupName + ".MonoToLeft")
                .AddControl(groupName + ".MonoToRight")
                .AddControl(groupName + ".MonoToLeftAndRight")
                .AddControl(groupName + ".LeftRightReverse")
                .AddControl(groupName + ".MainFolddown")
                .AddControl(groupName + ".AlternateFolddown")
                .AddControl(groupName + ".FolddownState")
                .AddControl(groupName + ".BassManagementState")
                .AddControl(groupName + ".BassManagementCrossoverFreq")
                .AddControl(groupName + ".BassManagementCrossoverFreqLabel")
                .AddControl(groupName + ".BassManagementLevel")
                .AddControl(groupName + ".BassManagementLevelLabel")
            ;

            // Adds three high-pass order controls, suffixed 0, 1 and 2.
            for (var hpSlope = 0; hpSlope < 3; ++hpSlope)
            {
                group.AddControl(groupName + ".BassManagementHpOrder." + hpSlope);
            }

            // Adds three low-pass order controls with the same 0 to 2 suffixes.
            for (var lpSlope = 0; lpSlope < 3; ++lpSlope)
            {
                group.AddControl(groupName + ".BassManagementLpOrder." + lpSlope);
            }

            group
                .AddControl(groupName + ".Mute")
                .AddControl(groupName + ".Solo")
            ;

            // Adds six per-leg mute controls, suffixed 0 to 5, after the group-wide Mute and Solo.
            for (var legIndex = 0; legIndex < 6; ++legIndex)
            {
                group.AddControl(groupName + ".MuteLeg." + legIndex);
            }

            return group;
        }
    }
}
