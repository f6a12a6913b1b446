using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;
using static PRIRORA.AssignerGroups.GroupBuilderNetworkLocationHelpers;

namespace PRIRORA.SmallScreen.Shared.AssignerConfig.GroupBuilders
{
    /// <summary>
    /// Builds the control and function groups for three effects panels: graphic EQ, phase scope and
    /// reverb. Each control group is laid out in the same order and count as its function group, so
    /// entry n in one list sits opposite entry n in the other.
    /// </summary>
    public partial class SharedSmallScreenEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Control side of the graphic EQ panel. It holds 12 fixed controls plus 5 per band for 32
        /// bands, 12 + 32 × 5 = 172 entries. BuildGraphicEqFunctionGroup must produce the same 172 in the same
        /// order.
        /// </summary>
        private static ControlGroup BuildGraphicEqControlGroup(ControlGroupSpecifier nameToken)
        {
            string groupName = "FxGraphicEQ";

            var joinIconGroup = new ControlGroup(nameToken.ToControlGroupId(groupName))
                .AddControl(groupName + ".ConstButton")
                .AddControl(groupName + ".PropButton")
                .AddControl(groupName + ".6dBButton")
                .AddControl(groupName + ".12dBButton")
                .AddControl(groupName + ".18dBButton")
                .AddControl(groupName + ".GainFader")
                .AddControl(groupName + ".GainFaderDisplay")
                .AddControl(groupName + ".SelectGainFader")
                .AddControl(groupName + ".GainLabel")
                .AddControl(groupName + ".Group1Select")
                .AddControl(groupName + ".Group2Select")
                .AddControl(groupName + ".Group3Select");

            // Bands are numbered from 1 to 32, not from 0. The suffix must match the index passed
            // to the functions in BuildGraphicEqFunctionGroup's band loop.
            for (int i = 1; i <= 32; ++i)
            {
                // These five per-band controls line up with the five per-band functions in
                // BuildGraphicEqFunctionGroup. Adding, removing or reordering one here shifts every later band
                // unless the same change is made there.
                joinIconGroup
                    .AddControl(groupName + ".EQGainFader"    + i)
                    .AddControl(groupName + ".EQGainLabel"    + i)
                    .AddControl(groupName + ".EQFrequencyLabel"    + i)
                    .AddControl(groupName + ".SelectEQGainFader" + i)
                    .AddControl(groupName + ".BandIsNode" + i);
            }

            return joinIconGroup;
        }



        
        /// <summary>
        /// Function side of the graphic EQ panel, in step with BuildGraphicEqControlGroup.
        /// </summary>
        private static FunctionGroup BuildGraphicEqFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            var quoteConditionGroup = new EffectFunctionGroup(
                nameToken.ToFunctionGroupId("FxGraphicEQFunctions"),
                EffectsRackType.GraphicEQ
            );

            new SelectionGroup("SelectSSFxGraphicEQThumb", 32, nameToken.Regularity, nameToken.Regular);

            // Opposite the 12 fixed controls in BuildGraphicEqControlGroup. GraphicEQInputGain appears twice so the
            // gain fader and its display both reach the same parameter. The two NoFunctionId
            // entries fill the SelectGainFader and GainLabel slots, so that the three page
            // selections still land on Group1Select to Group3Select.
            quoteConditionGroup
                .AddFunction("GraphicEQTypeConstantQ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GraphicEQTypeProportionalQ", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GraphicEQGainRange6dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GraphicEQGainRange12dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GraphicEQGainRange18dB", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GraphicEQInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("GraphicEQInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction(NoFunctionId)
                .AddFunction(NoFunctionId)

                .AddFunction("SelectSSFxGraphicEQPage1")
                .AddFunction("SelectSSFxGraphicEQPage2")
                .AddFunction("SelectSSFxGraphicEQPage3");

            // Band index i is the same value appended to the control names in BuildGraphicEqControlGroup, from 1 to
            // 32.
            for (int i = 1; i <= 32; ++i)
            {
                // GraphicEQGain is listed twice to match the fader and its gain label.
                // SelectSSFxGraphicEQThumb is the only per-band entry added without a regularity
                // or network location.
                quoteConditionGroup
                    .AddFunction("GraphicEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                    .AddFunction("GraphicEQGain", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                    .AddFunction("GraphicEQFreqLabel", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer)
                    .AddFunction("SelectSSFxGraphicEQThumb", null, null, i)
                    .AddFunction("GraphicEQBandIsActive", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer);
            }

            return quoteConditionGroup;
        }



        /// <summary>
        /// Control side of the phase scope panel: 16 fixed controls plus 8 leg select buttons, 24
        /// entries. BuildJellyfishPhaseScopeFunctionGroup must produce the same 24 in the same order.
        /// </summary>
        private static ControlGroup BuildJellyfishPhaseScopeControlGroup
            (ControlGroupSpecifier nameToken)
        {
            var viewSelectionControlGroup = new ControlGroup(nameToken.ToControlGroupId("FxJellyfishPhaseScope"))
                .AddControl("FxJellyfishPhaseScope.BasicPanel.ReferenceBar")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.ReferenceDisplay")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.CorrelationMeter")  
                .AddControl("FxJellyfishPhaseScope.BasicPanel.LeqMeter")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.MeterTypeInput")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.PeakHoldTimeInput")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.LeqIntegrationInput")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.ReferenceMarker")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.SignalMeter")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.SignalMeterAttack")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.SignalMeterRelease")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.SignalMeterReference")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.SignalMeterType")
                .AddControl("FxJellyfishPhaseScope.BasicPanel.SignalMeterPeakHoldTime")
                .AddControl("FxJellyfishPhaseScope.JellyfishGraph.Graph")
                .AddControl("FxJellyfishPhaseScope.JellyfishGraph.Zoom");

            // Leg buttons are numbered from 0 to 7, unlike the graphic EQ bands, which start at 1.
            // The function loop in BuildJellyfishPhaseScopeFunctionGroup uses the same 0-based index.
            for (int i = 0; i < 8; ++i)
            {
                viewSelectionControlGroup
                    .AddControl("FxJellyfishPhaseScope.JellyfishGraph.LegSelectButton" + i);
            }

            return viewSelectionControlGroup;
        }



        /// <summary>
        /// Function side of the phase scope panel, in step with BuildJellyfishPhaseScopeControlGroup.
        /// </summary>
        private static FunctionGroup BuildJellyfishPhaseScopeFunctionGroup(FunctionGroupSpecifier nameToken)
        {
            var effectFunctionGroup = new EffectFunctionGroup(
                nameToken.ToFunctionGroupId("FxJellyfishPhaseScopeFunctions"),
                EffectsRackType.JellyfishPhaseScope
            );

            // Several controls share one parameter, so names repeat. JellyfishPhaseScopeReference
            // appears four times, opposite ReferenceBar, ReferenceDisplay, ReferenceMarker and
            // SignalMeterReference. MeterType and PeakHoldTime appear twice each, once for the
            // basic panel input and once for the signal meter. Removing a repeat shifts every
            // later pairing.
            var freeToolboxFunctionGroup = effectFunctionGroup.
                AddFunction("JellyfishPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeCorrelationMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)  
                .AddFunction("JellyfishPhaseScopeLeqMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeMeterType", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopePeakHoldTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeLeqIntegration", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeSignalMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeAttackRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeReleaseRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeMeterType", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopePeakHoldTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeGraph", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("JellyfishPhaseScopeZoom", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

            // One leg select function for each leg button from BuildJellyfishPhaseScopeControlGroup, with the same
            // 0-based index i.
            for (int i = 0; i < 8; ++i)
            {
                freeToolboxFunctionGroup
                    .AddFunction("JellyfishPhaseScopeLegSelect", AssignerRegularity.PerRackObject, 0, i, AssignerFunctionLocation.AudioServer);
            }

            return freeToolboxFunctionGroup;
        }

        /// <summary>
        /// Control side of the reverb panel. There are eight parameters, each with a control
        /// followed by its display, giving 16 entries. BuildReverbFunctionGroup lists the functions in the same
        /// order.
        /// </summary>
        private static ControlGroup BuildReverbControlGroup 
            (ControlGroupSpecifier nameToken)
        {
            var splitMenuControlGroup = new ControlGroup(nameToken.ToControlGroupId("FxLeVerb"))
                .AddControl("FxLeVerb.Input")
                .AddControl("FxLeVerb.InputDisplay")
                .AddControl("FxLeVerb.Pre")
                .AddControl("FxLeVerb.PreDisplay")
                .AddControl("FxLeVerb.Room")
                .AddControl("FxLeVerb.RoomDisplay")
                .AddControl("FxLeVerb.Reflect")
                .AddControl("FxLeVerb.ReflectDisplay")
                .AddControl("FxLeVerb.LowPass")
                .AddControl("FxLeVerb.LowPassDisplay")
                .AddControl("FxLeVerb.HighPass")
                .AddControl("FxLeVerb.HighPassDisplay")
                .AddControl("FxLeVerb.Output")
                .AddControl("FxLeVerb.OutputDisplay")
                .AddControl("FxLeVerb.Mix")
                .AddControl("FxLeVerb.MixDisplay");

            return splitMenuControlGroup;
        }
        

        /// <summary>
        /// Function side of the reverb panel. Each parameter is added twice so that both the
        /// control and its display in BuildReverbControlGroup are paired with it. The order follows BuildReverbControlGroup:
        /// Reflect is paired with ReverbDamp, and Mix with ReverbDryWet.
        /// </summary>
        private static FunctionGroup BuildReverbFunctionGroup
            (FunctionGroupSpecifier nameToken)
        {
            var effectFunctionGroup = new EffectFunctionGroup(
                nameToken.ToFunctionGroupId("FxLeVerbFunctions"),
                EffectsRackType.Reverb);

            FunctionGroup joinImageFunctionGroup = effectFunctionGroup
                .AddFunction("ReverbInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbInputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                .AddFunction("ReverbPreDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbPreDelay", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                .AddFunction("ReverbRoomSize", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbRoomSize", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                .AddFunction("ReverbDamp", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbDamp", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                .AddFunction("ReverbLPFFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbLPFFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                .AddFunction("ReverbHPFFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbHPFFreq", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                .AddFunction("ReverbOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbOutputGain", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)

                .AddFunction("ReverbDryWet", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ReverbDryWet", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);

            return joinImageFunctionGroup;
        }
    }
}
