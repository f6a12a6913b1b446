/*
 * Builds the tablet assigner configuration for three effects: the multiband compressor, the
 * listen-mic compressor and the Lissajous phase scope. Control-group builders take a tablet
 * instance prefix and join it directly to a fixed effect name to form every control and group id,
 * so one builder serves any number of tablet instances. Function-group builders take no prefix and
 * return one EffectFunctionGroup per rack type, with each entry marked PerRackObject and
 * AudioServer. All groups are assembled with fluent Add calls that return the group, so entries go
 * in the order written.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        #region FxMultiBandComp
        /// <summary>
        /// Returns a nested group: six top-level controls, then three band-button subgroups, then
        /// six meters, then a subgroup of shared compressor parameters. With prefix "T1", controls
        /// are named like "T1FxMultiBandComp.LowFreq".
        /// </summary>
        private static ControlGroup BuildMultiBandCompControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // No separator is inserted, so the prefix must carry its own; a null or empty prefix
            // yields just "FxMultiBandComp", because C# string concatenation treats null as empty.
            string controlFunctionPrefix = tabletInstancePrefix + "FxMultiBandComp";

            // The group id comes from the specifier applied to the bare prefix, so ids from
            // different tablet instances differ only by their prefix.
            ControlGroup controlGroup = new ControlGroup(groupSpec.ToControlGroupId(controlFunctionPrefix))
                .AddControl(controlFunctionPrefix + ".LowFreq")
                .AddControl(controlFunctionPrefix + ".LowFreqDisplay")
                .AddControl(controlFunctionPrefix + ".HighFreq")
                .AddControl(controlFunctionPrefix + ".HighFreqDisplay")
                .AddControl(controlFunctionPrefix + ".SideChainSoloButton")
                .AddControl(controlFunctionPrefix + ".UseExternalKeyButton");

            // Each pass nests one subgroup under the main group, in the order Low, Mid, High.
            foreach (string undoSuffix in new[] { "Low", "Mid", "High" })
            {
                // For prefix "T1" and suffix "Mid" this gives the subgroup id from
                // "T1FxMultiBandComp.MidButton", holding "T1FxMultiBandComp.MidButton.BandSelect"
                // and "T1FxMultiBandComp.MidButton.PressHoldButton".
                controlGroup.AddControlGroup(new ControlGroup(groupSpec.ToControlGroupId(controlFunctionPrefix + "." + undoSuffix + "Button"))
                    .AddControl(controlFunctionPrefix + "." + undoSuffix + "Button.BandSelect")
                    .AddControl(controlFunctionPrefix + "." + undoSuffix + "Button.PressHoldButton"));
            }


            // Bridge compression meter is animated based on main group
            controlGroup.AddControl(controlFunctionPrefix + ".CompressionMeterLow")
                .AddControl(controlFunctionPrefix + ".TabCompMeterLow")
                .AddControl(controlFunctionPrefix + ".CompressionMeterMid")
                .AddControl(controlFunctionPrefix + ".TabCompMeterMid")
                .AddControl(controlFunctionPrefix + ".CompressionMeterHigh")
                .AddControl(controlFunctionPrefix + ".TabCompMeterHigh")
                .AddControlGroup(new ControlGroup(groupSpec.ToControlGroupId(controlFunctionPrefix + "Panel.PerBand"))
                    .AddControl(controlFunctionPrefix + ".Threshold")
                    .AddControl(controlFunctionPrefix + ".ThresholdDisplay")
                    .AddControl(controlFunctionPrefix + ".Ratio")
                    .AddControl(controlFunctionPrefix + ".RatioDisplay")
                    .AddControl(controlFunctionPrefix + ".Attack")
                    .AddControl(controlFunctionPrefix + ".AttackDisplay")
                    .AddControl(controlFunctionPrefix + ".Release")
                    .AddControl(controlFunctionPrefix + ".ReleaseDisplay")
                    .AddControl(controlFunctionPrefix + ".Knee")
                    .AddControl(controlFunctionPrefix + ".KneeDisplay")
                    .AddControl(controlFunctionPrefix + ".MaxGR")
                    .AddControl(controlFunctionPrefix + ".MaxGRDisplay")
                    .AddControl(controlFunctionPrefix + ".MakeUp")
                    .AddControl(controlFunctionPrefix + ".MakeUpDisplay")
                    );

            // The meters and the parameter subgroup were appended to this same instance, so the
            // returned group holds everything added above.
            return controlGroup;
        }
        #endregion

        #region FxListenMicComp
        /// <summary>
        /// Flat group of nine controls with no subgroups, named the same way as the multiband
        /// group, for example "T1FxListenMicComp.Mix".
        /// </summary>
        private static ControlGroup BuildListenMicCompControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // Same direct join as the multiband builder, with the same result for a null or empty
            // prefix.
            string controlFunctionPrefix = tabletInstancePrefix + "FxListenMicComp";

            // Each of Mix, Comp and MakeUp is followed by its Display control, so the order is
            // value then display.
            return new ControlGroup(groupSpec.ToControlGroupId(controlFunctionPrefix))
                .AddControl(controlFunctionPrefix + ".SideChainSoloButton")
                .AddControl(controlFunctionPrefix + ".UseExternalKeyButton")
                .AddControl(controlFunctionPrefix + ".Mix")
                .AddControl(controlFunctionPrefix + ".MixDisplay")
                .AddControl(controlFunctionPrefix + ".Comp")
                .AddControl(controlFunctionPrefix + ".CompDisplay")
                .AddControl(controlFunctionPrefix + ".MakeUp")
                .AddControl(controlFunctionPrefix + ".MakeUpDisplay")
                .AddControl(controlFunctionPrefix + ".EQButton");
        }
        /// <summary>
        /// Function group for the ListenMicComp rack; the id is fixed, so only the specifier
        /// changes it.
        /// </summary>
        private static FunctionGroup BuildListenMicCompFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The third constructor argument is passed as null here and in the phase scope group.
            EffectFunctionGroup fxGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxListenMicCompFunctions"),
                EffectsRackType.ListenMicComp, null);

            // Nine entries, matching the nine controls of BuildListenMicCompControlGroup in count
            // and order: Mix, Amount and MakeUp each appear twice, in the same positions where a
            // control and its Display partner appear in that group. Every entry passes
            // PerRackObject, two zeros and AudioServer.
            return fxGroup.AddFunction("ListenMicCompMomentaryScSolo", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompUseExternalKey", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompMix", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompAmount", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompMakeUp", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompMakeUp", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("ListenMicCompEqIn", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }
        #endregion

        #region FxLissajousPhaseScope
        /// <summary>
        /// Function group for the LissajousPhaseScope rack, built like the listen-mic group with a
        /// fixed id and no tablet prefix.
        /// </summary>
        private static FunctionGroup BuildLissajousPhaseScopeFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The rack type set here ties every function added below to the phase scope rack.
            EffectFunctionGroup fxGroup = new EffectFunctionGroup(groupSpec.ToFunctionGroupId("FxLissajousPhaseScopeFunctions"),
                EffectsRackType.LissajousPhaseScope, null);
            // Several names recur at different points in the chain, such as Reference, MeterType,
            // PeakHoldTime and LeqIntegration, and are added again each time, in the order
            // written. Every entry but one passes two zeros positionally; the second PhaseInvert
            // entry instead passes index 1 by name and leaves the other numeric parameter at its
            // default, which sets it apart from the first PhaseInvert entry.
            return fxGroup.AddFunction("LissajousPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeCorrelationMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeCorrelationMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeSignalMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeMeterType", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopePeakHoldTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeLeqIntegration", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopePeakHoldReset", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeLeqReset", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeLeqMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeLeqIntegration", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeMeterType", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopePeakHoldTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeLeqIntegration", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeSignalMeter", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeAttackRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeReleaseRate", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeReference", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeMeterType", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopePeakHoldTime", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeGraph", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeZoom", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopePhaseInvert", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopePhaseInvert", AssignerRegularity.PerRackObject, index: 1, location: AssignerFunctionLocation.AudioServer)
                .AddFunction("LissajousPhaseScopeZoom", AssignerRegularity.PerRackObject, 0, 0, AssignerFunctionLocation.AudioServer);
        }
        #endregion
    }
}
