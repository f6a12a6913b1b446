using System;
using System.Linq;
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveTabletBridge.AssignerConfig
{
    public partial class TabletEffectsGroups : GroupBuilder
    {
        /// <summary>
        /// Builds the function list for the transfer-function analyser. Most entries are static
        /// network functions with regular and index values of zero, so every tablet instance drives
        /// the same analyser parameters. The few exceptions below carry their own placement or
        /// scope and need care when edited.
        /// </summary>
        private static FunctionGroup BuildTransferFunctionAnalyserFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The displayParamNameSpec names the parameter that controls whether the analyser view
            // is shown. This overload is the only one in this file that passes it; the other
            // effects build their groups without it.
            return new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId("FxTfAnalyser"),
                EffectsRackType.TransferFunctionAnalyser,
                displayParamNameSpec: "TfAnalyser.Visible")
                .AddFunction(
                    "TfAnalyser.GraphSelect.Main.Mag",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Main.Phase",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Main.Ir",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Alt.Mag",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Alt.Phase",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Alt.Ir",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.SelectAltView",
                    groupSpec.Regularity,
                    groupSpec.Regular, groupSpec.Index,
                    AssignerFunctionLocation.Layer
                )
                .AddFunction(
                    "TfAnalyser.Play",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.ResetIr",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.ResetTf",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.Graph.TfCoherence",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.Graph.TfMagDb",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.Graph.TfPhaseDeg",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.Graph.Ir",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.Graph.IrDisplayRangeMs",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.IrZoom.InAndScrollMeterVals",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.IrZoom.OutAndScrollMeterVals",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.IrZoom.Reset",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.IrMeterCentreSample.ScrollL",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.IrMeterCentreSample.ScrollR",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.IrMeterCentreSample.ScrollMeterVals",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnVisiblePeak",
                    AssignerRegularity.Regular,
                    1, 0, 
                    AssignerFunctionLocation.Global
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnPeakAndZoomIn",
                    AssignerRegularity.Regular,
                    1, 0, 
                    AssignerFunctionLocation.Global
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnPeakAndZoomOut",
                    AssignerRegularity.Regular,
                    1, 0, 
                    AssignerFunctionLocation.Global
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnPeakAndResetZoom",
                    AssignerRegularity.Regular,
                    1, 0, 
                    AssignerFunctionLocation.Global
                )
                .AddFunction(
                    "TfAnalyser.Meter.IrPeakDelayMs",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.RefDelay",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.CohBlankThresh",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.MeterSlotFreqs",
                    AssignerRegularity.Blocked,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TfAnalyser.IrDisplay",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                ); 
        }  
        
        /// <summary>
        /// Builds the transient shaper's on-screen controls. Each control id is the instance
        /// namespace plus a dotted suffix, so two tablet instances with different prefixes get
        /// separate control ids for the same effect.
        /// </summary>
        private static ControlGroup BuildTransientShaperControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // String.Format turns a null prefix into an empty string, so a missing prefix yields
            // the bare "FxTransientShaper" namespace rather than an exception. For example, a
            // prefix of "LiveTab1_" gives "LiveTab1_FxTransientShaper".
            string namespaceForControls = String.Format("{0}FxTransientShaper", tabletInstancePrefix);

            // The group id comes from the same namespace as the controls, which keeps the group
            // and its members tied to one tablet instance. The order of the AddControl calls
            // matches the order of BuildTransientShaperFunctionGroup entry for entry, with ten
            // entries on each side. A value control and its display control sit next to each other
            // here, and the function group names the same function twice at those positions. Any
            // reordering, insertion or removal must be made in both places at once.
            ControlGroup temp = (new ControlGroup(groupSpec.ToControlGroupId(namespaceForControls)))
            .AddControl(namespaceForControls + ".Gain")
            .AddControl(namespaceForControls + ".GainDisplay")
 
            .AddControl(namespaceForControls + ".Amount")
            .AddControl(namespaceForControls + ".AmountDisplay")

            .AddControl(namespaceForControls + ".Speed")    
            .AddControl(namespaceForControls + ".Invert")
            .AddControl(namespaceForControls + ".Audition")
  
            .AddControl(namespaceForControls + ".OutGain")
            .AddControl(namespaceForControls + ".OutGainDisplay")
            .AddControl(namespaceForControls + ".SpeedAmount");
            // The chained AddControl calls return the group, so this is the same instance that was
            // created above.
            return temp;
        }   

        /// <summary>
        /// Builds the transient shaper's function list, parallel to
        /// BuildTransientShaperControlGroup. Gain, Amount and OutGain each appear twice, in line
        /// with each control and its display. Speed appears at both the Speed and SpeedAmount
        /// positions, and MomentarySolo sits at the Audition position. All entries are static
        /// network functions, so the tablet prefix has no effect on them.
        /// </summary>
        private static FunctionGroup BuildTransientShaperFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // This group is tagged with EffectsRackType.TransientShaper. That tag must agree with
            // the rack type the group is used for, because the function names here are not
            // prefixed with the instance.
            return new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId("FxTransientShaperFunctions"),
                EffectsRackType.TransientShaper
            )       
                .AddFunction(
                    "TransientShaperGain",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TransientShaperGain",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TransientShaperAmount",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TransientShaperAmount",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TransientShaperSpeed",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TransientShaperInvert",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TransientShaperMomentarySolo",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                        "TransientShaperOutGain",
                        AssignerRegularity.Static,
                        0, 0,
                        AssignerFunctionLocation.Network
                    )
                .AddFunction(
                    "TransientShaperOutGain",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "TransientShaperSpeed",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                );
        }      

        /// <summary>
        /// Builds the ping-pong delay's controls under the instance namespace. Each value control
        /// is followed by its label, and the order must stay in step with
        /// BuildPingPongDelayFunctionGroup, which has the same fifteen entries.
        /// </summary>
        private static ControlGroup BuildPingPongDelayControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // As with the transient shaper, a null prefix gives the bare "FxPingPongDelay"
            // namespace.
            string namespaceForControls = String.Format("{0}FxPingPongDelay", tabletInstancePrefix);

            // The order of entries is the contract with the function list. TempoLink and Tempo
            // come first, then five value and label pairs, then LRFlip, BPM and NoteValue.
            ControlGroup temp = (new ControlGroup(groupSpec.ToControlGroupId(namespaceForControls)))

            .AddControl(namespaceForControls + ".TempoLink")
            .AddControl(namespaceForControls + ".Tempo")

            .AddControl(namespaceForControls + ".Mix")
            .AddControl(namespaceForControls + ".MixLabel")

            .AddControl(namespaceForControls + ".DelayTime")
            .AddControl(namespaceForControls + ".DelayTimeLabel")

            .AddControl(namespaceForControls + ".DelayTimeOffset")
            .AddControl(namespaceForControls + ".DelayTimeOffsetLabel")

            .AddControl(namespaceForControls + ".Feedback")
            .AddControl(namespaceForControls + ".FeedbackLabel")

            .AddControl(namespaceForControls + ".Width")    
            .AddControl(namespaceForControls + ".WidthLabel")

            .AddControl(namespaceForControls + ".LRFlip")   

            .AddControl(namespaceForControls + ".BPM")
            .AddControl(namespaceForControls + ".NoteValue");

            // Returns the instance built by the chain.
            return temp;
        }   

        /// <summary>
        /// Builds the ping-pong delay's function list, parallel to its control group. At each
        /// position, Tempo maps to PingPongDelayDelayTime. The DelayTime pair maps to
        /// PingPongDelayDspDelayTime. BPM maps to PingPongDelayDelayTime again. The remaining pairs
        /// repeat their function once for the value and once for the label. Keeping the fifteen
        /// entries aligned with the controls is what ties each on-screen item to its parameter.
        /// </summary>
        private static FunctionGroup BuildPingPongDelayFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // This group is tagged with EffectsRackType.PingPongDelay; its functions are all
            // static network functions with zero regular and index values.
            return new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId("FxPingPongDelayFunctions"),
                EffectsRackType.PingPongDelay
            ).AddFunction(
                    "PingPongDelayTempoLink",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayDelayTime",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayMix",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayMix",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayDspDelayTime",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayDspDelayTime",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayDelayTimeOffset",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayDelayTimeOffset",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayFeedback",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayFeedback",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayWidth",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayWidth",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayLRFlip",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayDelayTime",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                )
                .AddFunction(
                    "PingPongDelayNoteValue",
                    AssignerRegularity.Static,
                    0, 0,
                    AssignerFunctionLocation.Network
                );
        }      

        /// <summary>
        /// Builds the harmonic distortion unit's controls under the instance namespace "FxVhd".
        /// Most parameters come with a display control, and Input also has a meter, so the order
        /// below groups each parameter's controls together.
        /// </summary>
        private static ControlGroup BuildVhdControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // A null prefix gives the bare "FxVhd" namespace, the same as for the other builders.
            string namespaceForControls = String.Format("{0}FxVhd", tabletInstancePrefix);

            // The group id and the control ids share one namespace, so a change to the suffix text
            // changes both.
            ControlGroup temp = (new ControlGroup(groupSpec.ToControlGroupId(namespaceForControls)))    
            .AddControl(namespaceForControls + ".Input")
            .AddControl(namespaceForControls + ".InputDisplay")    
            .AddControl(namespaceForControls + ".InputMeter")  

            .AddControl(namespaceForControls + ".Effect")
            .AddControl(namespaceForControls + ".EffectDisplay")

            .AddControl(namespaceForControls + ".Clip")
  
            .AddControl(namespaceForControls + ".Curve")
            .AddControl(namespaceForControls + ".CurveDisplay")

            .AddControl(namespaceForControls + ".Order")
            .AddControl(namespaceForControls + ".OrderDisplay")

            .AddControl(namespaceForControls + ".Output")
            .AddControl(namespaceForControls + ".OutputDisplay");

            // Returns the group built by the chain.
            return temp;
        } 
    }
}
