/*
 * Builds, for three tablet effects panels, the named control lists and the function lists the
 * assigner uses. Each control-group builder prefixes every control name with the tablet instance
 * prefix plus a panel name, and derives the group ID from the specifier and that prefixed name.
 * Each function-group builder creates an EffectFunctionGroup tied to an effects rack type and
 * appends function IDs in a fixed order. For the graphic EQ and the Jellyfish scope, the function
 * list has as many entries as its control list, in the fixed block and in the loop alike, so each
 * control has a function entry at the same position. The Lissajous builder here produces only a
 * control group.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {

        // CONTROL GROUPS FOR GRAPHIC EQ

        private static ControlGroup BuildGraphEqControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // The tablet prefix is joined with no separator, so any separator must already end
            // tabletInstancePrefix; with prefix "T1_" the first control becomes
            // "T1_FxGraphicEQ.ConstButton".
            string graphEqPrefix = tabletInstancePrefix + "FxGraphicEQ";

            // The group ID is built from the same prefixed name as the controls, so it carries the
            // tablet instance prefix. These twelve fixed controls match in count the twelve fixed
            // entries in BuildGraphEqFunctionGroup.
            var group = new ControlGroup(groupSpec.ToControlGroupId(graphEqPrefix))
                // Appearance
                .AddControl(graphEqPrefix + ".ConstButton")
                .AddControl(graphEqPrefix + ".PropButton")
                .AddControl(graphEqPrefix + ".6dBButton")
                .AddControl(graphEqPrefix + ".12dBButton")
                .AddControl(graphEqPrefix + ".18dBButton")
                .AddControl(graphEqPrefix + ".GainFader")
                .AddControl(graphEqPrefix + ".GainFaderDisplay")
                .AddControl(graphEqPrefix + ".SelectGainFader")
                .AddControl(graphEqPrefix + ".GainLabel")
                .AddControl(graphEqPrefix + ".Group1Select")
                .AddControl(graphEqPrefix + ".Group2Select")
                .AddControl(graphEqPrefix + ".Group3Select")
                ;

            // Bands run 1 to 32. The suffix on each control name matches the index value used
            // for the same band in the function group. Band 7's five controls end in "7" and map
            // to functions with index = 7.
            for (int i = 1; i <= 32; ++i)
            {
                // Five controls are added per band, band by band, so the group ends with 12 + 32 ×
                // 5 = 172 controls. Band b fills positions 12 + 5(b − 1) + 1 through 12 + 5b; for
                // example, band 32 fills positions 168 to 172.
                group
                    .AddControl(graphEqPrefix + ".EQGainFader" + i.ToString())
                    .AddControl(graphEqPrefix + ".EQGainLabel" + i.ToString())
                    .AddControl(graphEqPrefix + ".EQFrequencyLabel" + i.ToString())
                    .AddControl(graphEqPrefix + ".SelectEQGainFader" + i.ToString())
                    .AddControl(graphEqPrefix + ".BandIsNode" + i.ToString())
                    ;
            }

            return group;
        }

        // FUNCTION GROUPS FOR GRAPHIC EQ

        private static PRIRORA.AssignerGroups.FunctionGroup BuildGraphEqFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The function group ID uses the fixed name FxGraphicEQFunctions with no tablet
            // prefix, unlike the control group, and the group is tied to the GraphicEQ rack type.
            var group = new PRIRORA.GraphicsAssignerLib.EffectFunctionGroup(groupSpec.ToFunctionGroupId(@"FxGraphicEQFunctions"), EffectsRackType.GraphicEQ);

            new PRIRORA.GraphicsAssignerLib.Functions.SelectionGroup(@"SelectSSFxGraphicEQThumb", 32, groupSpec.Regularity, groupSpec.Regular, null, default(LedColourType));

            // These twelve entries sit at the same positions as the twelve fixed controls.
            // GraphicEQInputGain fills both the GainFader and GainFaderDisplay slots, the two
            // NoFunctionId entries fill the SelectGainFader and GainLabel slots, and the three
            // page selects fill Group1Select to Group3Select. Entries without a location argument
            // take AddFunction's default.
            group
                .AddFunction(@"GraphicEQTypeConstantQ", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"GraphicEQTypeProportionalQ", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"GraphicEQGainRange6dB", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"GraphicEQGainRange12dB", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"GraphicEQGainRange18dB", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"GraphicEQInputGain", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"GraphicEQInputGain", location: AssignerFunctionLocation.CurrentServer)
            .AddFunction(NoFunctionId)
            .AddFunction(NoFunctionId)
            .AddFunction(@"SelectSSFxGraphicEQPage1")
            .AddFunction(@"SelectSSFxGraphicEQPage2")
            .AddFunction(@"SelectSSFxGraphicEQPage3")
            ;

            // The bounds equal the control loop's 1 to 32, which keeps the suffix-equals-index
            // rule and gives 172 entries in total, the same as the control count.
            for (int i = 1; i <= 32; ++i)
            {
                // Per band, GraphicEQGain appears twice, at the EQGainFader and EQGainLabel
                // positions, and GraphicEQBandIsActive sits at the BandIsNode position. The thumb
                // selection entry passes no location, so it takes the default.
                group
                    .AddFunction(@"GraphicEQGain", index: i, location: AssignerFunctionLocation.CurrentServer)
                    .AddFunction(@"GraphicEQGain", index: i, location: AssignerFunctionLocation.CurrentServer)
                    .AddFunction(@"GraphicEQFreqLabel", index: i, location: AssignerFunctionLocation.CurrentServer)
                    .AddFunction(@"SelectSSFxGraphicEQThumb", index: i)
                    .AddFunction(@"GraphicEQBandIsActive", index: i, location: AssignerFunctionLocation.CurrentServer)
                    ;
            }

            return group;
        }

        // CONTROL GROUPS FOR JELLYFISH PHASE SCOPE

        private static ControlGroup BuildJellyfishPhaseScopeControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // Same prefixing as the graphic EQ: with prefix "T1_" the graph control is
            // "T1_FxJellyfishPhaseScope.JellyfishGraph.Graph".
            string jellyfishPrefix = tabletInstancePrefix + "FxJellyfishPhaseScope";

            // Twenty-four fixed controls, matching in count the twenty-four fixed entries of
            // BuildJellyfishPhaseScopeFunctionGroup. Some names carry a BasicPanel or
            // JellyfishGraph segment and others sit directly under the prefix.
            var group = new ControlGroup(groupSpec.ToControlGroupId(jellyfishPrefix))
                // Basic panel.
                .AddControl(jellyfishPrefix + ".BasicPanel.ReferenceBar")
                .AddControl(jellyfishPrefix + ".BasicPanel.ReferenceDisplay")
                .AddControl(jellyfishPrefix + ".BasicPanel.CorrelationMeter")
                .AddControl(jellyfishPrefix + ".TabPhaseMeter")
                .AddControl(jellyfishPrefix + ".TabPhaseChannelMeter")
                .AddControl(jellyfishPrefix + ".TabletSignalMeterType")
                .AddControl(jellyfishPrefix + ".TabletSignalMeterPeakHoldTime")
                .AddControl(jellyfishPrefix + ".TabletLeqIntegration")
                .AddControl(jellyfishPrefix + ".PeakHoldReset")
                .AddControl(jellyfishPrefix + ".LeqReset")
                .AddControl(jellyfishPrefix + ".LeqMeterDisplay")
                .AddControl(jellyfishPrefix + ".BasicPanel.LeqMeter")
                .AddControl(jellyfishPrefix + ".BasicPanel.MeterTypeInput")
                .AddControl(jellyfishPrefix + ".BasicPanel.PeakHoldTimeInput")
                .AddControl(jellyfishPrefix + ".BasicPanel.LeqIntegrationInput")
                .AddControl(jellyfishPrefix + ".BasicPanel.ReferenceMarker")
                .AddControl(jellyfishPrefix + ".BasicPanel.SignalMeter")
                .AddControl(jellyfishPrefix + ".BasicPanel.SignalMeterAttack")
                .AddControl(jellyfishPrefix + ".BasicPanel.SignalMeterRelease")
                .AddControl(jellyfishPrefix + ".BasicPanel.SignalMeterReference")
                .AddControl(jellyfishPrefix + ".BasicPanel.SignalMeterType")
                .AddControl(jellyfishPrefix + ".BasicPanel.SignalMeterPeakHoldTime")
                // Graph panel.
                .AddControl(jellyfishPrefix + ".JellyfishGraph.Graph")
                .AddControl(jellyfishPrefix + ".JellyfishGraph.Zoom")
                ;

            // Legs are numbered from 0, unlike the 1-based EQ bands, which gives LegSelectButton0
            // to LegSelectButton7 and 24 + 8 = 32 controls in all.
            for (int i = 0; i < 8; ++i)
            {
                group
                    .AddControl(jellyfishPrefix + ".JellyfishGraph.LegSelectButton" + i.ToString())
                    ;
            }

            return group;
        }

        /// <summary>
        /// Fills an EffectFunctionGroup for the JellyfishPhaseScope rack type under a fixed name
        /// that carries no tablet prefix.
        /// </summary>
        private static FunctionGroup BuildJellyfishPhaseScopeFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // Several function IDs repeat so that each of the 24 fixed controls has its own entry.
            // Reference sits at the ReferenceBar, ReferenceDisplay, ReferenceMarker and
            // SignalMeterReference positions (1, 2, 16, 20). MeterType sits at
            // TabletSignalMeterType, MeterTypeInput and SignalMeterType (6, 13, 21), and
            // PeakHoldTime follows the same pattern (7, 14, 22).
            var group = new PRIRORA.GraphicsAssignerLib.EffectFunctionGroup(groupSpec.ToFunctionGroupId(@"FxJellyfishPhaseScopeFunctions"), EffectsRackType.JellyfishPhaseScope)
                .AddFunction(@"JellyfishPhaseScopeReference", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeReference", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeCorrelationMeter", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeCorrelationMeter", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeSignalMeter", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeMeterType", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopePeakHoldTime", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeLeqIntegration", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopePeakHoldReset", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeLeqReset", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeLeqMeter", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeLeqMeter", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeMeterType", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopePeakHoldTime", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeLeqIntegration", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeReference", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeSignalMeter", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeAttackRate", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeReleaseRate", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeReference", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeMeterType", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopePeakHoldTime", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeGraph", location: AssignerFunctionLocation.CurrentServer)
                .AddFunction(@"JellyfishPhaseScopeZoom", location: AssignerFunctionLocation.CurrentServer)
            ;

            // Indices 0 to 7 match the LegSelectButton suffixes, so leg n's button and its
            // JellyfishPhaseScopeLegSelect entry share n and both sit at position 25 + n.
            for (int i = 0; i < 8; ++i)
            {
                group.AddFunction(@"JellyfishPhaseScopeLegSelect", index: i, location: AssignerFunctionLocation.CurrentServer);
            }

            return group;
        }

        //
        // CONTROL GROUPS FOR LISSAJOUS PHASE SCOPE
        // 

        private static ControlGroup BuildLissajousPhaseScopeControlGroup(ControlGroupSpecifier groupSpec,
            string tabletInstancePrefix)
        {
            // The Lissajous scope reuses the Jellyfish basic-panel and meter names under its own
            // prefix, so the two scopes' controls differ only in prefix, graph segment and the
            // trailing extras.
            string lissajousPrefix = tabletInstancePrefix + "FxLissajousPhaseScope";

            // Twenty-seven controls in all: the same 22 basic-panel and meter names as the
            // Jellyfish scope, the two LissajousGraph controls, then the two phase-invert controls
            // and ZoomBar. ZoomBar is added through an AddControl overload taking three further
            // arguments, all passed as null here.
            var group = new ControlGroup(groupSpec.ToControlGroupId(lissajousPrefix))
                .AddControl(lissajousPrefix + ".BasicPanel.ReferenceBar")
                .AddControl(lissajousPrefix + ".BasicPanel.ReferenceDisplay")
                .AddControl(lissajousPrefix + ".BasicPanel.CorrelationMeter")
                .AddControl(lissajousPrefix + ".TabPhaseMeter")
                .AddControl(lissajousPrefix + ".TabPhaseChannelMeter")
                .AddControl(lissajousPrefix + ".TabletSignalMeterType")
                .AddControl(lissajousPrefix + ".TabletSignalMeterPeakHoldTime")
                .AddControl(lissajousPrefix + ".TabletLeqIntegration")
                .AddControl(lissajousPrefix + ".PeakHoldReset")
                .AddControl(lissajousPrefix + ".LeqReset")
                .AddControl(lissajousPrefix + ".LeqMeterDisplay")
                .AddControl(lissajousPrefix + ".BasicPanel.LeqMeter")
                .AddControl(lissajousPrefix + ".BasicPanel.MeterTypeInput")
                .AddControl(lissajousPrefix + ".BasicPanel.PeakHoldTimeInput")
                .AddControl(lissajousPrefix + ".BasicPanel.LeqIntegrationInput")
                .AddControl(lissajousPrefix + ".BasicPanel.ReferenceMarker")
                .AddControl(lissajousPrefix + ".BasicPanel.SignalMeter")
                .AddControl(lissajousPrefix + ".BasicPanel.SignalMeterAttack")
                .AddControl(lissajousPrefix + ".BasicPanel.SignalMeterRelease")
                .AddControl(lissajousPrefix + ".BasicPanel.SignalMeterReference")
                .AddControl(lissajousPrefix + ".BasicPanel.SignalMeterType")
                .AddControl(lissajousPrefix + ".BasicPanel.SignalMeterPeakHoldTime")
                // Graph panel.
                .AddControl(lissajousPrefix + ".LissajousGraph.Graph")
                .AddControl(lissajousPrefix + ".LissajousGraph.Zoom")
                .AddControl(lissajousPrefix + ".YPhaseInvert")
                .AddControl(lissajousPrefix + ".XPhaseInvert")
                .AddControl(lissajousPrefix + ".ZoomBar", null, null, null)
                ;

            // No per-leg loop follows, unlike the Jellyfish builder, so the group ends with
            // ZoomBar.
            return group;

        }
    }

}
