/*
 * Builds the per-rack-slot selection functions that switch pages and views for a set of effect
 * types, and builds nothing else. BuildSelectionFunctions runs the work once for each
 * per-rack-slot function group specifier. For each effect type it makes function names, legends
 * and target group ids from the type's name, then builds RadioGroupSelectionFunctions,
 * AndSwitchFunction and OrSwitchFunction objects with that specifier's regular and index 0. For
 * the parametric EQ the build order matters: the And switches look up the radio entries by name,
 * and the Or switches look up the And switches by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig
{
    /// <summary>
    /// Only the selection-function step of GroupBuilder does any work here; the control-group and
    /// function-group steps are left empty.
    /// </summary>
    class FXGroupSharedFunctions : GroupBuilder
    {
        public FXGroupSharedFunctions()
        { }

        /// <summary>
        /// Empty, so this builder adds no control groups.
        /// </summary>
        protected override void BuildControlGroups()
        { }

        /// <summary>
        /// Empty, so this builder adds no function groups.
        /// </summary>
        protected override void BuildFunctionGroups()
        { }

        protected override void BuildSelectionFunctions()
        {
            // All selection functions come from this one helper, so new effect pages belong inside
            // its loop.
            BuildPageSwappingSelectionFunctions();
        }

        /// <summary>
        /// None of the objects built here is kept in a variable, so any effect comes from the
        /// constructors alone. Every call uses PerRackSlot regularity, the current specifier's
        /// regular and index 0. Because of that, the same names (for example "SelectGraphicEQ1")
        /// are built once for each specifier, and the regular keeps them apart.
        /// </summary>
        private void BuildPageSwappingSelectionFunctions()
        {
            // Each specifier returned here gets the full set of effect selections below. If the
            // call returns nothing, nothing is built.
            foreach (var fxPageGroupSpecifier in
                     GetFunctionGroupSpecifiers(AssignerRegularity.PerRackSlot))
            {
                // The regular of the current specifier. It goes to every constructor and every
                // NetworkFunctionId below, so all functions built in one pass share it.
                var pageRegular = fxPageGroupSpecifier.Regular;
                // A one-element array holding only the current specifier. Some calls below write
                // new[] { fxPageGroupSpecifier } inline instead; both hold the same single
                // specifier.
                var fxPageIfApplicableFunctionGroupSpecifiers =
                    new[]
                    {
                        fxPageGroupSpecifier,
                    };

                // Reused for several groups. It is set to a new list before each group, and
                // ToArray takes a copy for each constructor, so a group never sees another group's
                // entries.
                List<RadioGroupSelectionFunctions.FunctionDetails> functionDetails;
                
                {
                    // Graphic EQ...
                    functionDetails = new List<RadioGroupSelectionFunctions.FunctionDetails>();
                    // There are always three graphic EQ bands, so the loop adds exactly three
                    // entries.
                    for (var curBand = 1;
                         curBand <= 3;
                         curBand++)
                    {
                        // Each entry has a function name, a legend and one target page. For
                        // curBand = 2 these are "SelectGraphicEQ2", legend "GEQ2" and target
                        // "FXBayFPPage.GraphicEQ.2".
                        functionDetails.Add(
                            new RadioGroupSelectionFunctions.FunctionDetails(
                                $"SelectGraphicEQ{curBand}",
                                new[] { $"GEQ{curBand}" },
                                $"FXBayFPPage.GraphicEQ.{curBand}"));
                    }
                    // Uses the overload that takes one group name and one id
                    // ("FXBayFPSection.GraphicEQ" and "GEQPage"), because each entry targets a
                    // single page.
                    new RadioGroupSelectionFunctions(
                        AssignerRegularity.PerRackSlot,
                        pageRegular,
                        0,
                        "FXBayFPSection.GraphicEQ",
                        "GEQPage",
                        fxPageIfApplicableFunctionGroupSpecifiers,
                        functionDetails.ToArray());
                    
                    // MEQ...
                    foreach (var curMEQEffectsRackType in FxGroups.MEQEffectsRackTypes)
                    {
                        // The type name goes into every name, legend target and section id for
                        // this MEQ type. Two MEQ types therefore get separate functions, such as
                        // "Select{A}1" and "Select{B}1".
                        var curMEQTypeName = FxGroups.GetMEQTypeName(curMEQEffectsRackType);
                        // A fresh list per MEQ type, so the entries of one type do not carry over
                        // into the next.
                        functionDetails = new List<RadioGroupSelectionFunctions.FunctionDetails>();
                        // There are three bands for every MEQ type, whatever
                        // FxGroups.MEQEffectsRackTypes returns.
                        for (var curBand = 1;
                             curBand <= 3;
                             curBand++)
                        {
                            // The legend is "MEQ{n}" for every type; only the function name and
                            // the target change with the type name.
                            functionDetails.Add(
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    $"Select{curMEQTypeName}{curBand}",
                                    new[] { $"MEQ{curBand}" },
                                    $"FXBayFPPage.{curMEQTypeName}.{curBand}"));
                        }
                        // One radio group per MEQ type. Each uses its own section
                        // "FXBayFPSection.{type}" and the shared id "MEQPage".
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            $"FXBayFPSection.{curMEQTypeName}",
                            "MEQPage",
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            functionDetails.ToArray());
                    }
                }
                
                {
                    // Draw EQ...
                    functionDetails = new List<RadioGroupSelectionFunctions.FunctionDetails>();
                    // The Draw EQ also has three bands. Its legends use the "CEQ" prefix, not
                    // "DrawEQ".
                    for (var curBand = 1;
                         curBand <= 3;
                         curBand++)
                    {
                        // For curBand = 3 this gives "SelectDrawEQ3", legend "CEQ3" and target
                        // "FXBayFPPage.DrawEQ.3".
                        functionDetails.Add(
                            new RadioGroupSelectionFunctions.FunctionDetails(
                                $"SelectDrawEQ{curBand}",
                                new[] { $"CEQ{curBand}" },
                                $"FXBayFPPage.DrawEQ.{curBand}"));
                    }
                    // Built the same way as the graphic EQ group, with section
                    // "FXBayFPSection.DrawEQ" and id "DrawEQPage".
                    new RadioGroupSelectionFunctions(
                        AssignerRegularity.PerRackSlot,
                        pageRegular,
                        0,
                        "FXBayFPSection.DrawEQ",
                        "DrawEQPage",
                        fxPageIfApplicableFunctionGroupSpecifiers,
                        functionDetails.ToArray());
                    
                    // Multi Tap Delay...
                    foreach (var curMultiTapDelayEffectsRackType in FxGroups.MultiTapDelayEffectsRackTypes)
                    {
                        // The type name is the shared prefix for the function names, the screen
                        // group name and the section id below.
                        var curMTDNamePrefix = FxGroups.GetMultiTapDelayTypeName(curMultiTapDelayEffectsRackType);
                        // Names the second group that each tap selection drives, besides the
                        // FXBayFPSection page. For a prefix P it is "FxPFunctions".
                        var curScreenGroupName2 = $"Fx{curMTDNamePrefix}Functions";
                        // The section group for this delay type. It is matched by position with
                        // the "MTDelayPage" id in the constructor below.
                        var curPageIdName = "FXBayFPSection." + curMTDNamePrefix;
                        // The tap count sets how many entries are made. A count of zero gives an
                        // empty radio group, and a negative count makes Enumerable.Range throw.
                        var n = FxGroups.GetMultiTapDelayNumTaps(curMultiTapDelayEffectsRackType);
                        // Each tap targets two groups, in the same order as the group names in the
                        // constructor. For prefix P and tap 2 the targets are
                        // "FxPFunctions.Panel.2" and "FXBayFPPage.P.2", and every tap is dark
                        // yellow.
                        var functionDetails2 =
                            Enumerable
                            .Range(start: 1,
                                   count: n)
                            .Select(curTap => new RadioGroupSelectionFunctions.FunctionDetails(
                                                  $"Select{curMTDNamePrefix}Tap{curTap}",
                                                  new[] { $"Tap{curTap}" },
                                                  new[] { $"{curScreenGroupName2}.Panel.{curTap}",
                                                          $"FXBayFPPage.{curMTDNamePrefix}.{curTap}" },
                                                  baseColour: Colours.YELLOW_DARK))
                            .ToArray();
                        // Uses the array overload. The group names, the ids ("Panel",
                        // "MTDelayPage") and each entry's targets are all two long and are matched
                        // by position.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            new[] { curScreenGroupName2, curPageIdName },
                            new[] { "Panel", "MTDelayPage" },
                            new[] { fxPageGroupSpecifier },
                            functionDetails2);
                    }

                    // For each parametric EQ type this builds a radio group over the bands and an
                    // analyser entry, then one And switch per band, one for the FFT overlay, and
                    // two Or switches over the first and last band.
                    foreach (var curParametricEQEffectsRackType in FxGroups.ParametricEQEffectsRackTypes)
                    {
                        // The prefix names the radio entries ("Select{P}Main{b}"), which the And
                        // switches below look up by exact name. Changing one spelling without the
                        // other breaks that link.
                        var curPEQNamePrefix = FxGroups.GetParametricEQTypeName(curParametricEQEffectsRackType);
                        // The band count decides how many radio entries and And switches are made,
                        // and which And switches the Or switches combine.
                        var numBands = FxGroups.GetParametricEQNumBands(curParametricEQEffectsRackType);
                        // Bands 1 to numBands each get three targets: the filter picker, the knobs
                        // and the FXBayFPPage page. After them comes one extra "Analyser" entry
                        // that targets the FFTOverlay member of the same three groups. With
                        // numBands = 4 the array has five entries.
                        var functionDetails2 =
                            Enumerable
                            .Range(start: 1,
                                   count: numBands)
                            .Select(curBand => new RadioGroupSelectionFunctions.FunctionDetails(
                                                   $"Select{curPEQNamePrefix}Main{curBand}",
                                                   new[] { $"Band{curBand}" },
                                                   new[] { $"FilterPickerFunctions{curPEQNamePrefix}.{curBand}",
                                                   $"{curPEQNamePrefix}KnobsFunctions.{curBand}",
                                                   $"FXBayFPPage.{curPEQNamePrefix}.{curBand}" }))
                            .Append(new RadioGroupSelectionFunctions.FunctionDetails(
                                        $"Select{curPEQNamePrefix}MainFFTOverlay",
                                        new[] { "Analyser" },
                                        new[] { $"FilterPickerFunctions{curPEQNamePrefix}.FFTOverlay",
                                        $"{curPEQNamePrefix}KnobsFunctions.FFTOverlay",
                                        $"FXBayFPPage.{curPEQNamePrefix}.FFTOverlay" }))
                            .ToArray();
                        // The three group names line up with the three ids and the three targets
                        // per entry. Both picker and knob groups live under "FXFunctions", so the
                        // type-specific ids are what tell them apart.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            new[] { "FXFunctions", "FXFunctions", $"FXBayFPSection.{curPEQNamePrefix}" },
                            new[] { $"{curPEQNamePrefix}FilterPicker", $"{curPEQNamePrefix}Knobs", "PEQPage" },
                            new[] { fxPageGroupSpecifier },
                            functionDetails2);

                        // Each band gets a switch named "Select{P}Band{b}", and the Or switches
                        // below refer to the first and last of these by name.
                        for (var b = 1;
                             b <= numBands;
                             b++)
                        {
                            // The first band is labelled "HPF" and the last "LPF". Bands in
                            // between are numbered from one, so with numBands = 5 the labels run
                            // HPF, Band 1, Band 2, Band 3, LPF. With numBands = 1 the only band is
                            // labelled HPF, because that test comes first.
                            var bandLabel =
                                b == 1
                                    ? "HPF"
                                    : b == numBands
                                      ? "LPF"
                                      : $"Band {b-1}";
                            // Built per band. It pairs the blank params group with this band's
                            // multi-params group "FXMultiParamsFunctions.{P}.{b}" under the
                            // current specifier.
                            var curBandParamsSelectFunction =
                                FxGroups.MakeParamsSelectFunction(
                                    fxPageGroupSpecifier,
                                    "FXParamsFunctions.Blank",
                                    $"FXMultiParamsFunctions.{curPEQNamePrefix}.{b}");
                            // Combines two functions: the radio entry "Select{P}Main{b}" at this
                            // rack slot (AssignerFunctionLocation.Here, same regular, index 0) and
                            // the band's params-select function. The name and regular must match
                            // the radio group above exactly, or the first id points at no
                            // function.
                            new AndSwitchFunction(
                                name: $"Select{curPEQNamePrefix}Band{b}",
                                regularity: AssignerRegularity.PerRackSlot,
                                regular: pageRegular,
                                index: 0,
                                legends: new[] { bandLabel },
                                functionIdsToCombine: new[]
                                        {
                                            new NetworkFunctionId($"Select{curPEQNamePrefix}Main{b}",
                                                                  AssignerRegularity.PerRackSlot,
                                                                  pageRegular,
                                                                  0, AssignerFunctionLocation.Here),
                                            new NetworkFunctionId(curBandParamsSelectFunction)
                                        });
                        }
                        
                        // Works like the per-band switches, but for the analyser entry
                        // "Select{P}MainFFTOverlay" and its multi-params group
                        // "FXMultiParamsFunctions.{P}.FFTOverlay".
                        new AndSwitchFunction(
                            name: $"Select{curPEQNamePrefix}FFTOverlay",
                            regularity: AssignerRegularity.PerRackSlot,
                            regular: pageRegular,
                            index: 0,
                            legends: new[] { "FFT Ovrl" },
                            functionIdsToCombine: new[]
                                    {
                                        new NetworkFunctionId($"Select{curPEQNamePrefix}MainFFTOverlay",
                                                              AssignerRegularity.PerRackSlot,
                                                              pageRegular,
                                                              0, AssignerFunctionLocation.Here),
                                        new NetworkFunctionId(FxGroups.MakeParamsSelectFunction(fxPageGroupSpecifier,
                                                                                                fxParamsGroupName: "FXParamsFunctions.Blank",
                                                                                                fxMultiParamsGroupName: $"FXMultiParamsFunctions.{curPEQNamePrefix}.FFTOverlay"))
                                    });
                        
                        // Combines the HPF switch (band 1) and the LPF switch (band numBands)
                        // under one "Filters" legend. When numBands is 1, both ids name the same
                        // switch.
                        new OrSwitchFunction(name: $"Select{curPEQNamePrefix}HPF/LPF",
                                             regularity: AssignerRegularity.PerRackSlot,
                                             regular: pageRegular,
                                             index: 0,
                                             legends: new[] { "Filters" },
                                             functionIdsToCombine: new FunctionId[] { new NetworkFunctionId($"Select{curPEQNamePrefix}Band{1}",
                                                                                              AssignerRegularity.PerRackSlot,
                                                                                              pageRegular,
                                                                                              0, AssignerFunctionLocation.Here),
                                                                        new NetworkFunctionId($"Select{curPEQNamePrefix}Band{numBands}",
                                                                                              AssignerRegularity.PerRackSlot,
                                                                                              pageRegular,
                                                                                              0, AssignerFunctionLocation.Here) });

                        // Holds the same two switches as the switch above, in reverse order, and
                        // uses the same "Filters" legend. It also needs the band switches to exist
                        // under those names.
                        new OrSwitchFunction(name: $"Select{curPEQNamePrefix}LPF/HPF",
                                             regularity: AssignerRegularity.PerRackSlot,
                                             regular: pageRegular,
                                             index: 0,
                                             legends: new[] { "Filters" },
                                             functionIdsToCombine: new FunctionId[] { new NetworkFunctionId($"Select{curPEQNamePrefix}Band{numBands}",
                                                                                              AssignerRegularity.PerRackSlot,
                                                                                              pageRegular,
                                                                                              0, AssignerFunctionLocation.Here),
                                                                        new NetworkFunctionId($"Select{curPEQNamePrefix}Band{1}",
                                                                                              AssignerRegularity.PerRackSlot,
                                                                                              pageRegular,
                                                                                              0, AssignerFunctionLocation.Here) });
                    }
                    
                    // Dynamic EQ...
                    var dynEQFunctionColours = new[]
                                               {
                                                   Colours.BURGUNDY_DARK,
                                                   Colours.BLUE_DARK,
                                                   Colours.ORANGE_DARK,
                                                   Colours.GREEN_DARK,
                                               };
                    // The colour list above has four entries, and band b takes
                    // dynEQFunctionColours[b-1]. Any type built here must therefore have at most
                    // four bands.
                    foreach (var curDynamicEQEffectsRackType in FxGroups.DynamicEQEffectsRackTypes)
                    {
                        // The band count sets both the number of band entries and which strip list
                        // is used.
                        var n = FxGroups.GetDynamicEQNumBands(curDynamicEQEffectsRackType);

                        // Types with fewer than two bands get no page or band selection functions
                        // at all.
                        if (n >= 2)
                        {
                            // The type name T forms the groups "FxT" and "FXBayFPSection.T" and
                            // all the function names below.
                            var typeName = FxGroups.GetDynamicEQTypeName(curDynamicEQEffectsRackType);
                            // A four-way page choice (band, threshold, range, gain). Each page
                            // targets two groups, matched by position with "PageType" and "Page".
                            // The legends give longer and shorter spellings of one label, for
                            // example "Thrs", "Thrs View" and "Thresh View". The whole group uses
                            // Colours.BLUE_NORMAL.
                            new RadioGroupSelectionFunctions(
                                AssignerRegularity.PerRackSlot,
                                pageRegular,
                                0,
                                new[] { "Fx" + typeName, $"FXBayFPSection.{typeName}" },
                                new[] { "PageType", "Page" },
                                fxPageIfApplicableFunctionGroupSpecifiers,
                                new[]
                                {
                                    new RadioGroupSelectionFunctions.FunctionDetails(
                                        $"Select{typeName}BandPage",
                                        new[] { "Band", "Band View" },
                                        new[] { $"Fx{typeName}.BandView", $"FXBayFPPage.{typeName}.Band" }),
                                    new RadioGroupSelectionFunctions.FunctionDetails(
                                        $"Select{typeName}ThresholdPage",
                                        new[] { "Thrs", "Thrs View", "Thresh View" },
                                        new[] { $"Fx{typeName}.ThreshView", $"FXBayFPPage.{typeName}.Threshold" }),
                                    new RadioGroupSelectionFunctions.FunctionDetails(
                                        $"Select{typeName}RangePage",
                                        new[] { "Rnge", "Rnge View", "Range View" },
                                        new[] { $"Fx{typeName}.GainRangeView", $"FXBayFPPage.{typeName}.Range" }),
                                    new RadioGroupSelectionFunctions.FunctionDetails(
                                        $"Select{typeName}GainPage",
                                        new[] { "Gain", "Gain View" },
                                        new[] { $"Fx{typeName}.GainView", $"FXBayFPPage.{typeName}.Gain" }),
                                },
                                Colours.BLUE_NORMAL);

                            // Picks the strips that carry band parameters: nine strips (3 to 10
                            // and 12) for two bands, or ten strips that add strip 1 for more
                            // bands. The list length fixes the length of the group, id and target
                            // arrays below.
                            var swappedStrips = n == 2
                                                    ? new[]
                                                      {
                                                          // Note: Technically, we can use any range of Strips for this.
                                                          3,
                                                          4,
                                                          5,
                                                          6,
                                                          7,
                                                          8,
                                                          9,
                                                          10,
                                                          12,
                                                      }
                                                    : new[]
                                                      {
                                                          // Note: Technically, we can use any range of Strips for this.
                                                          1,
                                                          3,
                                                          4,
                                                          5,
                                                          6,
                                                          7,
                                                          8,
                                                          9,
                                                          10,
                                                          12,
                                                      };
                            // The group names are "FxT.BandView" followed by one
                            // "FXBayFPPage.T.Band" per strip; the lambda ignores the strip so the
                            // name is repeated. The ids are "Band" then "Strip{s}". Each band's
                            // targets follow the same order, so with two bands, band 1 on strip 3
                            // targets "FXBayFPPage.T.Band.3.Band1", and each array has ten
                            // entries.
                            new RadioGroupSelectionFunctions(
                                AssignerRegularity.PerRackSlot,
                                pageRegular,
                                0,
                                $"Fx{typeName}.BandView".Yield()
                                   .Concat(swappedStrips.Select(s => $"FXBayFPPage.{typeName}.Band"))
                                   .ToArray(),
                                "Band".Yield()
                                   .Concat(swappedStrips.Select(s => $"Strip{s}"))
                                   .ToArray(),
                                fxPageIfApplicableFunctionGroupSpecifiers,
                                Enumerable
                                .Range(start: 1,
                                       count: n)
                                .Select(band => new RadioGroupSelectionFunctions.FunctionDetails(
                                                    $"Select{typeName}Band{band}",
                                                    new[] { $"{band}",
                                                    $"B{band}",
                                                    $"Band {band}" },
                                                    new[] { $"Fx{typeName}.BandView.{band}" }
                                                       .Concat(swappedStrips.Select(
                                                               s => $"FXBayFPPage.{typeName}.Band.{s}.Band{band}"))
                                                       .ToArray(),
                                                    baseColour: dynEQFunctionColours[band-1]))
                                .ToArray());
                        }
                    }

                    {
                        // Multiband Compressor...
                        const string curPageName = "MultiBandComp";
                        // Indexed by curBand-1 below. Its three names must stay in step with the
                        // count of three in the range.
                        var bandNames =
                            new[]
                            {
                                "Low",
                                "Mid",
                                "High",
                            };
                        
                        // Each of the three bands targets its per-band panel and its page, in the
                        // same order as the two group names below. Band 2 gives
                        // "SelectMultiBandCompBand2", legend "Mid", and targets
                        // "FxMultiBandCompFunctions.PerBandPanel.2" and
                        // "FXBayFPPage.MultiBandComp.2".
                        var functionDetails2 =
                            Enumerable
                            .Range(start: 1,
                                   count: 3)
                            .Select(curBand =>
                                    {
                                        return new RadioGroupSelectionFunctions.FunctionDetails(
                                                   $"Select{curPageName}Band{curBand}",
                                                   new[] { bandNames[curBand-1] },
                                                   new[] { $"Fx{curPageName}Functions.PerBandPanel.{curBand}",
                                                           $"FXBayFPPage.{curPageName}.{curBand}" },
                                                   baseColour: Colours.BLUE_NORMAL);
                                    })
                            .ToArray();
                        // Two groups, matched by position with the ids "PerBandPanel" and
                        // "MBCompPage". Uses the page specifier directly, the same one as
                        // fxPageIfApplicableFunctionGroupSpecifiers.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            new[] { $"Fx{curPageName}Functions.Panel", $"FXBayFPSection.{curPageName}" },
                            new[] { "PerBandPanel", "MBCompPage" },
                            new[] { fxPageGroupSpecifier },
                            functionDetails2);
                    }

                    {
                        // Reverb..., including ER
                        foreach (var curReverbHallEffectsRackType in FxGroups.ReverbHallEffectsRackTypes)
                        {
                            // One name is used for both the reverb and early-reflection entries of
                            // this hall type.
                            var curReverbHallTypeName = FxGroups.GetReverbHallTypeName(curReverbHallEffectsRackType);
                            // Only another name for the hall type name; the section and the
                            // function names all use it.
                            var curVerbERTypeName = curReverbHallTypeName;
                            // A two-way Verb/ER choice with Verb preselected. The function names
                            // start with the type name rather than "Select" (for example
                            // "{T}SelectVerb"), and the group uses Colours.GREEN_NORMAL.
                            new RadioGroupSelectionFunctions(
                                AssignerRegularity.PerRackSlot,
                                pageRegular,
                                0,
                                $"FXBayFPSection.{curVerbERTypeName}",
                                "VerbERPage",
                                fxPageIfApplicableFunctionGroupSpecifiers,
                                new[]
                                {
                                    new RadioGroupSelectionFunctions.FunctionDetails(
                                        $"{curVerbERTypeName}SelectVerb",
                                        new[] { "Verb" },
                                        $"FXBayFPPage.{curVerbERTypeName}.Verb",
                                        isDefaultSelected: true),
                                    new RadioGroupSelectionFunctions.FunctionDetails(
                                        $"{curVerbERTypeName}SelectER",
                                        new[] { "ER" },
                                        $"FXBayFPPage.{curVerbERTypeName}.ER"),
                                },
                                Colours.GREEN_NORMAL);
                        }
                        
                        // Used only for the Main entry below; the Bass entry sets its own colour.
                        var anchorsColour = Colours.BURGUNDY_NORMAL;
                        // Main is preselected. The group colour is Colours.NONE, so each entry
                        // sets its own baseColour.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            "FXBayFPSection.MultiFormatMonitoring",
                            "Page",
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            new[]
                            {
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "MultiFormatMonitoringSelectMain",
                                    new[] { "Main" },
                                    "FXBayFPPage.MultiFormatMonitoring.Main",
                                    baseColour: anchorsColour,
                                    isDefaultSelected: true),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "MultiFormatMonitoringSelectBass",
                                    new[] { "Bass", "Bass Mgmt", "Bass Management" },
                                    "FXBayFPPage.MultiFormatMonitoring.Bass",
                                    baseColour: Colours.GREEN_NORMAL),
                            },
                            Colours.NONE);
                        
                        // A Gains/Frequency page choice with Gains preselected. Its functions are
                        // named "SelectSubSynth...Page".
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            $"FXBayFPSection.SubSynth",
                            "Page",
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            new[]
                            {
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "SelectSubSynthGainsPage",
                                    new[] { "Gains" },
                                    "FXBayFPPage.SubSynth.Gains",
                                    isDefaultSelected: true),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "SelectSubSynthFreqPage",
                                    new[] { "Frequency" },
                                    "FXBayFPPage.SubSynth.Freq"),
                            },
                            Colours.YELLOW_NORMAL);

                        // Picks one of four bands across four groups. "FxSubSynth" is matched with
                        // "FreqPageBand", and the Freq page is repeated for strips 5, 6 and 7. For
                        // band 3 the strip targets are "Freq.5.CentreFreqBand3",
                        // "Freq.6.BandwidthBand3" and "Freq.7.GainBand3".
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            new[] { $"FxSubSynth", "FXBayFPPage.SubSynth.Freq", "FXBayFPPage.SubSynth.Freq", "FXBayFPPage.SubSynth.Freq" },
                            new[] { "FreqPageBand", "Strip5", "Strip6", "Strip7" },
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            Enumerable
                            .Range(start: 1,
                                   count: 4)
                            .Select(band => new RadioGroupSelectionFunctions.FunctionDetails(
                                                $"SelectSubSynthFreqPageBand{band}",
                                                new[] { $"Band {band}" },
                                                new[] { $"FxSubSynth.FreqPageBand{band}",
                                                        $"FXBayFPPage.SubSynth.Freq.5.CentreFreqBand{band}",
                                                        $"FXBayFPPage.SubSynth.Freq.6.BandwidthBand{band}",
                                                        $"FXBayFPPage.SubSynth.Freq.7.GainBand{band}" }))
                            .ToArray(),
                            Colours.YELLOW_NORMAL);

                        // A Graphs/Settings view choice with Graphs preselected. The function
                        // names contain a dot, as in "TfAnalyser.SelectGraphsView", unlike most
                        // names here.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            $"FXBayFPSection.TfAnalyser",
                            "Page",
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            new[]
                            {
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "TfAnalyser.SelectGraphsView",
                                    new[] { "Grph", "Graphs View" },
                                    "FXBayFPPage.TfAnalyser.Graphs",
                                    isDefaultSelected: true),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "TfAnalyser.SelectSettingsView",
                                    new[] { "Set", "Settings View" },
                                    "FXBayFPPage.TfAnalyser.Settings"),
                            },
                            Colours.BURGUNDY_NORMAL);
                        
                        // A Main/Alt choice that drives the Graphs page on strips 3, 4 and 5
                        // together. The group name is repeated three times so it lines up with the
                        // three strip ids and the three targets per entry. Main is preselected.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            new[] { $"FXBayFPPage.TfAnalyser.Graphs", 
                                    $"FXBayFPPage.TfAnalyser.Graphs", 
                                    $"FXBayFPPage.TfAnalyser.Graphs" },
                            new[] { "Strip3", "Strip4", "Strip5" },
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            new[]
                            {
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "TfAnalyser.SelectMainView",
                                    new[] { "Main", "Main View" },
                                    new[] { "FXBayFPPage.TfAnalyser.Graphs.3.Main",
                                            "FXBayFPPage.TfAnalyser.Graphs.4.Main",
                                            "FXBayFPPage.TfAnalyser.Graphs.5.Main" },
                                    isDefaultSelected: true),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "TfAnalyser.SelectAltView",
                                    new[] { "Alt", "Alt View" },
                                    new[] { "FXBayFPPage.TfAnalyser.Graphs.3.Alt",
                                        "FXBayFPPage.TfAnalyser.Graphs.4.Alt",
                                        "FXBayFPPage.TfAnalyser.Graphs.5.Alt" }),
                            },
                            Colours.BURGUNDY_NORMAL);
                        
                        // Builds a page-number radio group for each auto-gain type except the two
                        // automix types tested below.
                        foreach (var curAutoMixEffectsRackType in FxGroups.AutoGainEffectsRackTypes)
                        {
                            // Automix and AutomixExpander are skipped, so they get no page
                            // selection functions here.
                            if (curAutoMixEffectsRackType != EffectsRackType.Automix &&
                                curAutoMixEffectsRackType != EffectsRackType.AutomixExpander)
                            {
                                var curAutoMixTypeName = FxGroups.GetAutoGainTypeName(curAutoMixEffectsRackType);
                                var curPageIdName = "FXBayFPSection." + curAutoMixTypeName;
                                // The page count sets the number of entries. For three pages the
                                // names are "Select{T}Page1" to "Page3", and the targets are
                                // "FXBayFPSection" pages "FXBayFPPage.{T}.1" to ".3".
                                var p = FxGroups.GetAutoGainPages(curAutoMixEffectsRackType);
                                var functionDetails2 =
                                    Enumerable
                                    .Range(start: 1,
                                           count: p)
                                    .Select(curPage => new RadioGroupSelectionFunctions.FunctionDetails(
                                                           $"Select{curAutoMixTypeName}Page{curPage}",
                                                           new[] { $"Page{curPage}" },
                                                           $"FXBayFPPage.{curAutoMixTypeName}.{curPage}"))
                                    .ToArray();
                                // Every auto-gain type shares the id "AutoMixPage" but has its own
                                // section "FXBayFPSection.{T}".
                                new RadioGroupSelectionFunctions(
                                    AssignerRegularity.PerRackSlot,
                                    pageRegular,
                                    0,
                                    curPageIdName,
                                    "AutoMixPage",
                                    fxPageIfApplicableFunctionGroupSpecifiers,
                                    functionDetails2);
                            }
                        }
                        
                        // Line/spectrogram choice over strips 9 and 12 of the FFT analyser page.
                        // Line is preselected; it shows the max view on strip 9, sends strip 12 to
                        // the blank function group, and gives one group specifier per target.
                        // Spectrogram sets strip 9 to the wipe view and strip 12 to user time.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            new[] { $"FXBayFPPage.FftAnalyser", $"FXBayFPPage.FftAnalyser" },
                            new[] { "Strip9", "Strip12" },
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            new[]
                            {
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "SelectFftAnalyserNormalPage",
                                    new[] { "Line" },
                                    new[] { "FXBayFPStrip.FftAnalyser.9.ShowMax",
                                            FunctionGroup.BlankFunctionGroupId.Name },
                                    new[] { fxPageGroupSpecifier, 
                                            FunctionGroupSpecifierHelpers.GetFunctionGroupSpecifier(FunctionGroup.BlankFunctionGroupId) },
                                    isDefaultSelected: true),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "SelectFftAnalyserSpecgramPage",
                                    new[] { "Spec", "Spectrogram" },
                                    new[] { "FXBayFPStrip.FftAnalyser.9.SpecgramWipe",
                                            "FXBayFPStrip.FftAnalyser.12.UserTime" }),
                            },
                            Colours.BURGUNDY_NORMAL);
                        
                        // A Main/Sidechain view choice with Main preselected. Each entry sets
                        // baseColour to NONE, although the group passes Colours.BLUE_NORMAL.
                        new RadioGroupSelectionFunctions(
                            AssignerRegularity.PerRackSlot,
                            pageRegular,
                            0,
                            $"FXBayFPSection.Blitzer",
                            "Page",
                            fxPageIfApplicableFunctionGroupSpecifiers,
                            new[]
                            {
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "SelectBlitzerMainView",
                                    new[] { "Main" },
                                    "FXBayFPPage.Blitzer.Main",
                                    isDefaultSelected: true,
                                    baseColour: Colours.NONE),
                                new RadioGroupSelectionFunctions.FunctionDetails(
                                    "SelectBlitzerSidechainView",
                                    new[] { "s/c", "Sidechain" },
                                    "FXBayFPPage.Blitzer.Sidechain",
                                    baseColour: Colours.NONE),
                            },
                            Colours.BLUE_NORMAL);
                    }
                }
            }
        }
    }
}
