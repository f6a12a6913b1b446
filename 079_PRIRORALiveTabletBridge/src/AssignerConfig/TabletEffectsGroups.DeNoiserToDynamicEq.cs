/*
 * Builds the assigner groups for three tablet effects racks: the function list for the DeNoiser,
 * both the control and function lists for the DrawEQ, and the control list for the dynamic EQ
 * family. Each builder creates one group from the specifier's id and then appends entries in a
 * fixed order through chained AddFunction or AddControl calls, with per-band entries generated in
 * loops. Control names are the tablet instance prefix plus "Fx" and the rack name, followed by a
 * dotted suffix. The two DrawEQ lists line up entry for entry, both in count and in order, so an
 * edit to one should be mirrored in the other.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        #region DeNoiser
        /// <summary>
        /// Produces 24 entries: two threshold entries, two gain entries for each of six bands, then
        /// ten range, attack and release entries.
        /// </summary>
        static FunctionGroup BuildDeNoiserFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The threshold function is added twice with identical arguments, the same doubling
            // used below for each band's gain.
            var fg = new GraphicsAssignerLib.EffectFunctionGroup(
                    groupSpec.ToFunctionGroupId("FxDeNoiserFunctions"),
                    EffectsRackType.DeNoiser,
                    visibleFunctionName: null)
                .AddFunction("DeNoiserThreshold",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserThreshold",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
            // bandNum runs 0 to 5 and is passed as the fourth argument, while the third stays 0,
            // so the twelve gain entries differ only by band.
            for (var bandNum = 0; bandNum < 6; bandNum++)
            {
                fg.AddFunction("DeNoiserGain",
                        AssignerRegularity.PerRackObject, 0, bandNum, AssignerFunctionLocation.AudioServer)
                    .AddFunction("DeNoiserGain",
                        AssignerRegularity.PerRackObject, 0, bandNum, AssignerFunctionLocation.AudioServer)
                    ;
            }

            // Every entry in this chain uses 0 for both numeric arguments, because none of them is
            // tied to a band.
            fg.AddFunction("DeNoiserRangeLow",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeLowMid",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeMid",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeMidHigh",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeHigh",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserRangeFull",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserAttackFast",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserAttackSlow",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserReleaseFast",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DeNoiserReleaseSlow",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                ;
            return fg;
        }
        #endregion

        #region DrawEQ
        /// <summary>
        /// The result is 170 controls: ten rack-wide controls followed by five controls for each of
        /// 32 bands.
        /// </summary>
        private static PRIRORA.AssignerGroups.ControlGroup BuildDrawEqControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            ControlGroup newControlGroup;
            // The band loop below always creates all 32 bands. The function group repeats the
            // literal 32, so the two values must change together.
            const int maxPossibleEQBands = 32;
            // For example, the prefix "T1" gives "T1FxDrawEQ". That string is used both for the
            // group id and as the stem of every control name.
            string tabletEffectsRackNameOfTablet = tabletInstancePrefix + "FxDrawEQ";

            newControlGroup = new ControlGroup(groupSpec.ToControlGroupId(tabletEffectsRackNameOfTablet));

            // These ten controls pair in order with the first ten functions in
            // BuildDrawEqFunctionGroup, starting with the two usage controls and the two biquad
            // usage functions.
            newControlGroup
                .AddControl(tabletEffectsRackNameOfTablet + ".DspUsageBar", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".DspUsageLabel", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".Group1Select", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".Group2Select", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".Group3Select", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".Graph", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".GainFader", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".GainFaderDisplay", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".SelectGainFader", null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".GainLabel", null, null, null);

            // Band numbers in control names run from 1 to 32, so the controls for band 1 pair with
            // the functions built with bandNum 0.
            for (var i = 1; i <= maxPossibleEQBands; i++) //eq bandspecific controls
            {
                newControlGroup
                    .AddControl(tabletEffectsRackNameOfTablet + ".EQGainFader" + i.ToString(), null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".EQGainLabel" + i.ToString(), null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".EQFrequencyLabel" + i.ToString(), null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".SelectEQGainFader" + i.ToString(), null, null, null)
                 .AddControl(tabletEffectsRackNameOfTablet + ".BandIsNode" + i.ToString(), null, null, null);
            }
            return newControlGroup;
        }
        /// <summary>
        /// Returns 170 function entries, matching the control count of BuildDrawEqControlGroup.
        /// </summary>
        private static FunctionGroup BuildDrawEqFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            var fg = new GraphicsAssignerLib.EffectFunctionGroup(
                    groupSpec.ToFunctionGroupId("FxDrawEQFunctions"),
                    EffectsRackType.DrawEQ,
                    visibleFunctionName: null);

            // The name and the count of 32 match the thumb function added per band below with the
            // indices 1 to 32.
            new GraphicsAssignerLib.Functions.SelectionGroup("SelectSSFxDrawEQThumb", 32, groupSpec.Regularity, groupSpec.Regular);

            // In order, this chain maps DspUsageBar and DspUsageLabel to the usage function, the
            // three group selects to the three page functions, Graph to the graph function,
            // GainFader and GainFaderDisplay to output gain, and SelectGainFader and GainLabel to
            // NoFunctionId. The two NoFunctionId entries keep the count at ten.
            fg.AddFunction("DrawEQBiquadUsage",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DrawEQBiquadUsage",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("SelectSSFxDrawEQPage1")
                .AddFunction("SelectSSFxDrawEQPage2")
                .AddFunction("SelectSSFxDrawEQPage3")
                .AddFunction("DrawEQGraph",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DrawEQOutputGain",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("DrawEQOutputGain",
                    AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(GroupBuilder.NoFunctionId)
                .AddFunction(GroupBuilder.NoFunctionId);
            // Each band adds five entries, matching the five band controls: the gain twice for
            // fader and label, then frequency label, thumb select and node flag. The thumb index
            // is bandNum + 1, so it matches the 1-based numbers in the control names.
            for (var bandNum = 0; bandNum < 32; bandNum++)
            {
                fg.AddFunction("DrawEQGain",
                        AssignerRegularity.PerRackObject, 0, bandNum, AssignerFunctionLocation.AudioServer)
                    .AddFunction("DrawEQGain",
                        AssignerRegularity.PerRackObject, 0, bandNum, AssignerFunctionLocation.AudioServer)
                    .AddFunction("DrawEQFreqLabel",
                        AssignerRegularity.PerRackObject, 0, bandNum, AssignerFunctionLocation.AudioServer)
                    .AddFunction("SelectSSFxDrawEQThumb", index: bandNum + 1)
                    .AddFunction("DrawEQBandIsNode",
                        AssignerRegularity.PerRackObject, 0, bandNum, AssignerFunctionLocation.AudioServer);
            }
            return fg;
        }
        #endregion

        #region Dynamic EQ
        /// <summary>
        /// Builds one control group for a dynamic EQ rack, with a band count that depends on the
        /// rack type.
        /// </summary>
        static ControlGroup BuildDynamicEqControlGroup(ControlGroupSpecifier groupSpec, EffectsRackType type,
            string tabletInstancePrefix)
        {
            int bands;
            // DynamicEQ2 gets 2 bands and DynamicEQ gets 4. Any other type falls back to 1 band
            // rather than failing.
            switch (type)
            {
                case EffectsRackType.DynamicEQ2:
                    bands = 2;
                    break;
                case EffectsRackType.DynamicEQ:
                    bands = 4;
                    break;
                default:
                    bands = 1;
                    break;
            }

            // For example, the prefix "T1" with DynamicEQ2 gives "T1FxDynamicEQ2", so the type's
            // enum name becomes part of every control name.
            var tabletEffectsRackNameOfTablet = tabletInstancePrefix + "Fx" + type.ToString();

            // These three sidechain controls are shared by the whole rack and come before all band
            // controls.
            var newControlGroup = new ControlGroup(groupSpec.ToControlGroupId(tabletEffectsRackNameOfTablet))
                                    .AddControl(tabletEffectsRackNameOfTablet + ".ScSolo", null, null, null)
                                    .AddControl(tabletEffectsRackNameOfTablet + ".UseExternalKey", null, null, null)
                                    .AddControl(tabletEffectsRackNameOfTablet + ".ScListenPreEQ", null, null, null);
            for (var i = 1; i <= bands; i++)
            {
                // The five graph controls reuse the same name for every band and pass the
                // zero-based band index i - 1 as the last argument. The other controls carry the
                // 1-based band number in the name and pass null instead.
                newControlGroup
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".IsSelected", null, null, null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".BelowThresh.BandGraph", null, null, i - 1)
                    .AddControl(tabletEffectsRackNameOfTablet + ".AboveThresh.BandGraph", null, null, i - 1)
                    .AddControl(tabletEffectsRackNameOfTablet + ".StaticGain.BandGraph", null, null, i - 1)
                    .AddControl(tabletEffectsRackNameOfTablet + ".MaxDynamicGain.BandGraph", null, null, i - 1)
                    .AddControl(tabletEffectsRackNameOfTablet + ".MeteredGraph", null, null, i - 1)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".TypeBell", null, null, null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".TypeLowShelf", null, null,
                        null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".TypeHighShelf", null, null,
                        null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".TriggerMode", null, null, null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".TriggerBelow", null, null,
                        null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".TriggerAbove", null, null,
                        null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".TriggerAuto", null, null, null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".Reset", null, null, null)
                    .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".ScListen", null, null, null);
                // For each parameter, three controls are added: the value, a Select control and a
                // ".Str" control. For band 1 and StaticGain these are "Band1.StaticGain",
                // "Band1.SelectStaticGain" and "Band1.StaticGain.Str".
                foreach (var which in new[] { "StaticGain", "GainRange" })
                {
                    newControlGroup
                        .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + "." + which, null, null,
                            null)
                        .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".Select" + which, null,
                            null, null)
                        .AddControl(
                            tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + "." + which + ".Str", null, null,
                            null);
                }
                // This loop uses the same three-control pattern for six more parameters, which
                // adds 18 controls per band after the 6 from the gain loop.
                foreach (var which in new[] { "Freq", "Q", "Threshold", "Ratio", "Attack", "Release" })
                {
                    newControlGroup
                        .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + "." + which, null, null,
                            null)
                        .AddControl(tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + ".Select" + which, null,
                            null, null)
                        .AddControl(
                            tabletEffectsRackNameOfTablet + ".Band" + i.ToString() + "." + which + ".Str", null, null,
                            null);
                }
            }
            // Each band contributes 39 controls, so the totals are 3 + 4 × 39 = 159 for DynamicEQ,
            // 81 for DynamicEQ2 and 42 for any other type.
            return newControlGroup;
        }
        #endregion
    }
}
