/*
 * Builds assigner groups for two small-screen effects: a function group for the multi-tap delay
 * variants and a control group for the multi-band compressor. The delay builder picks a page count
 * from the rack type. It then fills the leading entries with page-select functions or placeholders
 * and the mix slider, and creates per-page groups whose entries address delay parameters by a
 * running index. The compressor builder nests sub-groups for the three band buttons and the
 * per-band parameter panel inside one top-level group. Both are static helpers that create new
 * group objects on each call and use no shared state.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Builds one function group for the given delay rack type, with every group id scoped
        /// through nameToken.ToFunctionGroupId. The order of AddFunction calls is positional, as
        /// the button labels in the existing comments show, so reordering entries moves functions
        /// to other controls.
        /// </summary>
        private static FunctionGroup BuildMultiTapDelayFunctionGroup(FunctionGroupSpecifier nameToken, EffectsRackType effectType)
        {
            int pageCount;
            // The page count sets both the layout branch and the highest parameter index used: 6
            // gives indices 1 to 6, 4 gives 1 to 4, and 2 gives 1 and 2.
            switch (effectType)
            {
                case EffectsRackType.Multi4TapDelay: pageCount = 6; break;
                case EffectsRackType.MultiTapDelay: pageCount = 4; break;
                case EffectsRackType.Multi2TapDelay: pageCount = 2; break;
                // An unrecognised type asserts and, if execution continues, takes the multi-page
                // branch with pageCount 0. That adds the Page1 and Page2 selectors, a placeholder,
                // the mix entries and the blank group, but no page entries, because the page loop
                // runs zero times.
                default:
                    PriroraAssert.Assert(false, "Unknown type of Multi Tap Delay");
                    pageCount = 0;
                    break;
            }

            // Every function and group id is built from the enum member's name, so renaming an
            // enum member changes all ids this method produces.
            var effectName = effectType.ToString();
            var functionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId($"Fx{effectName}Functions"), effectType);            
            // With only two pages' worth of parameters there is a single page, so no page
            // selectors are needed.
            if (pageCount == 2)
            {
                // Three placeholders hold the button 6 to 8 positions, and the mix slider takes
                // index 0, which no delay parameter entry uses.
                functionGroup
                    .AddFunction(NoFunctionId)      // Button 6
                    .AddFunction(NoFunctionId)      // Button 7
                    .AddFunction(NoFunctionId)      // Button 8

                    .AddFunction($"{effectName}Mix", index: 0)    // MixSlider
                    .AddFunction($"{effectName}Mix", index: 0);
                
                // The single page group is attached directly as a child of the top-level group.
                var pageFunctionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId($"Fx{effectName}Functions.Page1"), effectType);
                functionGroup.AddFunctionGroup(pageFunctionGroup);
                for (var i = 1; i <= 2; ++i)
                {
                    // Each pass adds 20 entries sharing index i. Paired entries repeat a function
                    // twice, and the filter type takes four separate entries, one per mode, so the
                    // page ends with 40 entries.
                    pageFunctionGroup
                        .AddFunction($"{effectName}TempoLink", index: i)
                        .AddFunction($"{effectName}DelayTime", index: i)
                        .AddFunction($"{effectName}DelayTime", index: i)
                        .AddFunction($"{effectName}NoteValue", index: i)

                        .AddFunction($"{effectName}Gain", index: i)
                        .AddFunction($"{effectName}Gain", index: i)

                        .AddFunction($"{effectName}DspDelayTime", index: i)
                        .AddFunction($"{effectName}DspDelayTime", index: i)

                        .AddFunction($"{effectName}Feedback", index: i)
                        .AddFunction($"{effectName}Feedback", index: i)

                        .AddFunction($"{effectName}FilterFrequency", index: i)
                        .AddFunction($"{effectName}FilterFrequency", index: i)

                        .AddFunction($"{effectName}ModRate", index: i)
                        .AddFunction($"{effectName}ModRate", index: i)

                        .AddFunction($"{effectName}ModDepth", index: i)
                        .AddFunction($"{effectName}ModDepth", index: i)

                        .AddFunction($"{effectName}FilterTypeOff", index: i)
                        .AddFunction($"{effectName}FilterTypeLowPass", index: i)
                        .AddFunction($"{effectName}FilterTypeHighPass", index: i)
                        .AddFunction($"{effectName}FilterTypeBandPass", index: i);
                }
            }
            else
            {
                // Example: 6 pages gives 3 selectable pages, and 4 pages gives 2.
                var pagesBeforeExtraFunction = pageCount / 2;
                // Only the 6-page type fills button 8 with a third page selector. The 4-page type
                // leaves it as a placeholder.
                if (pagesBeforeExtraFunction > 2)
                {
                    functionGroup
                        .AddFunction($"SelectSSFx{effectName}.Page1")         // Button 6 - page 1
                        .AddFunction($"SelectSSFx{effectName}.Page2")         // Button 7 - page 2
                        .AddFunction($"SelectSSFx{effectName}.Page3");        // Button 8 - page 3
                }
                else
                {
                    functionGroup
                        .AddFunction($"SelectSSFx{effectName}.Page1")         // Button 6 - page 1
                        .AddFunction($"SelectSSFx{effectName}.Page2")         // Button 7 - page 2
                        .AddFunction(NoFunctionId);           // Button 8 - extra page
                }
                
                // The mix slider entries keep the same position and index 0 as in the two-tap
                // layout.
                functionGroup
                    .AddFunction($"{effectName}Mix", index: 0)    // MixSlider
                    .AddFunction($"{effectName}Mix", index: 0);
                // The blank "PageFunctions" group is added after the mix entries and before the
                // page loop builds its groups.
                functionGroup.AddBlankFunctionGroup("PageFunctions");
                
                for (var page = 1; page <= pagesBeforeExtraFunction; ++page)
                {
                    // The page number in this id matches the number in the SelectSSFx selector id
                    // for the same page.
                    var pageFunctionGroup = new EffectFunctionGroup(nameToken.ToFunctionGroupId($"Fx{effectName}Functions.Page{page}"), effectType);

                    for (var i = 1; i <= 2; ++i)
                    {
                        // Each page takes two consecutive indices starting at 1. For example, page
                        // 2 with i = 1 gives (2 - 1) * 2 + 1 = 3, and page 3 with i = 2 gives 6.
                        var functionGroupIndex =  (page - 1) * 2 + i;
                        // This is the same 20-entry block as the two-tap layout, differing only in
                        // the index it passes.
                        pageFunctionGroup
                            .AddFunction($"{effectName}TempoLink", index: functionGroupIndex)
                            .AddFunction($"{effectName}DelayTime", index: functionGroupIndex)
                            .AddFunction($"{effectName}DelayTime", index: functionGroupIndex)
                            .AddFunction($"{effectName}NoteValue", index: functionGroupIndex)

                            .AddFunction($"{effectName}Gain", index: functionGroupIndex)
                            .AddFunction($"{effectName}Gain", index: functionGroupIndex)

                            .AddFunction($"{effectName}DspDelayTime", index: functionGroupIndex)
                            .AddFunction($"{effectName}DspDelayTime", index: functionGroupIndex)

                            .AddFunction($"{effectName}Feedback", index: functionGroupIndex)
                            .AddFunction($"{effectName}Feedback", index: functionGroupIndex)

                            .AddFunction($"{effectName}FilterFrequency", index: functionGroupIndex)
                            .AddFunction($"{effectName}FilterFrequency", index: functionGroupIndex)

                            .AddFunction($"{effectName}ModRate", index: functionGroupIndex)
                            .AddFunction($"{effectName}ModRate", index: functionGroupIndex)

                            .AddFunction($"{effectName}ModDepth", index: functionGroupIndex)
                            .AddFunction($"{effectName}ModDepth", index: functionGroupIndex)

                            .AddFunction($"{effectName}FilterTypeOff", index: functionGroupIndex)
                            .AddFunction($"{effectName}FilterTypeLowPass", index: functionGroupIndex)
                            .AddFunction($"{effectName}FilterTypeHighPass", index: functionGroupIndex)
                            .AddFunction($"{effectName}FilterTypeBandPass", index: functionGroupIndex);
                    }
                }
            }

            // The caller receives the top-level group, which holds the leading entries and any
            // child groups attached above.
            return functionGroup;
        }

        /// <summary>
        /// Builds the compressor's control group tree, with ids scoped through
        /// nameToken.ToControlGroupId.
        /// </summary>
        private static ControlGroup BuildMultiBandCompControlGroup(ControlGroupSpecifier nameToken)
        {
            // Controls are added in order. The two crossover frequencies come first, each followed
            // by its display, then the side-chain solo and external key buttons. Next come three
            // nested band-button groups, each with BandSelect and PressHoldButton, and one
            // compression meter per band. Last is a PerBand sub-group holding a single set of
            // seven parameter and display pairs, not one set per band.
            return new ControlGroup(nameToken.ToControlGroupId("FxMultiBandComp"))
                .AddControl("FxMultiBandComp.LowFreq")
                .AddControl("FxMultiBandComp.LowFreqDisplay")

                .AddControl("FxMultiBandComp.HighFreq")
                .AddControl("FxMultiBandComp.HighFreqDisplay")

                .AddControl("FxMultiBandComp.SideChainSoloButton")
                .AddControl("FxMultiBandComp.UseExternalKeyButton")
            
                .AddControlGroup(new ControlGroup(nameToken.ToControlGroupId("FxMultiBandComp.LowButton"))
                    .AddControl("FxMultiBandComp.LowButton.BandSelect")
                    .AddControl("FxMultiBandComp.LowButton.PressHoldButton"))

                .AddControlGroup(new ControlGroup(nameToken.ToControlGroupId("FxMultiBandComp.MidButton"))
                    .AddControl("FxMultiBandComp.MidButton.BandSelect")
                    .AddControl("FxMultiBandComp.MidButton.PressHoldButton"))

                .AddControlGroup(new ControlGroup(nameToken.ToControlGroupId("FxMultiBandComp.HighButton"))
                    .AddControl("FxMultiBandComp.HighButton.BandSelect")
                    .AddControl("FxMultiBandComp.HighButton.PressHoldButton"))

                .AddControl("FxMultiBandComp.CompressionMeterLow")
                .AddControl("FxMultiBandComp.CompressionMeterMid")
                .AddControl("FxMultiBandComp.CompressionMeterHigh")

                .AddControlGroup(new ControlGroup(nameToken.ToControlGroupId("FxMultiBandCompPanel.PerBand"))
                    .AddControl("FxMultiBandComp.Threshold")
                    .AddControl("FxMultiBandComp.ThresholdDisplay")

                    .AddControl("FxMultiBandComp.Ratio")
                    .AddControl("FxMultiBandComp.RatioDisplay")

                    .AddControl("FxMultiBandComp.Attack")
                    .AddControl("FxMultiBandComp.AttackDisplay")

                    .AddControl("FxMultiBandComp.Release")
                    .AddControl("FxMultiBandComp.ReleaseDisplay")

                    .AddControl("FxMultiBandComp.Knee")
                    .AddControl("FxMultiBandComp.KneeDisplay")

                    .AddControl("FxMultiBandComp.MaxGR")
                    .AddControl("FxMultiBandComp.MaxGRDisplay")

                    .AddControl("FxMultiBandComp.MakeUp")
                    .AddControl("FxMultiBandComp.MakeUpDisplay"));
        }
    }
}
