/*
 * Declares, for the partial GroupBuilder subclass TabletEffectsGroups, the assigner groups for
 * several effects racks: a function group for the transfer function analyser, control and function
 * groups for the transient shaper and ping-pong delay, and a control group for VHD. Each control
 * group builder takes a ControlGroupSpecifier and a tablet instance prefix, then names every
 * control as prefix + effect namespace + "." + suffix. Each function group builder takes a
 * FunctionGroupSpecifier, builds an EffectFunctionGroup tagged with an EffectsRackType, and chains
 * AddFunction calls. All builders are private static, keep no state, and can be called in any
 * order.
 */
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
        /// Most functions here are registered PerConsole with both numeric arguments 0 and located
        /// on the AudioServer. The exceptions are TfAnalyser.SelectAltView, which takes its
        /// regularity and both numbers from groupSpec and lives Here; the four
        /// LiveTab1_FxTfAnalyser.* peak and zoom functions, which pass 1, 0 and also live Here; and
        /// TfAnalyser.MeterSlotFreqs, which is PerRackObject. The group id is built only from the
        /// fixed string "FxTfAnalyser" through groupSpec.ToFunctionGroupId. No tablet prefix goes
        /// into it, and the LiveTab1_ names are literal strings that do not change with any prefix.
        /// </summary>
        private static FunctionGroup BuildTransferFunctionAnalyserFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The visibleFunctionName names the parameter that controls whether the analyser view
            // is shown. This overload is the only one in this file that passes it; the other
            // effects build their groups without it.
            return new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId("FxTfAnalyser"),
                EffectsRackType.TransferFunctionAnalyser,
                visibleFunctionName: "TfAnalyser.Visible")
                .AddFunction(
                    "TfAnalyser.GraphSelect.Main.Mag",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Main.Phase",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Main.Ir",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Alt.Mag",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Alt.Phase",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.GraphSelect.Alt.Ir",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.SelectAltView",
                    groupSpec.Regularity,
                    groupSpec.Regular, groupSpec.Index,
                    AssignerFunctionLocation.Here
                )
                .AddFunction(
                    "TfAnalyser.Play",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.ResetIr",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.ResetTf",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.Graph.TfCoherence",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.Graph.TfMagDb",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.Graph.TfPhaseDeg",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.Graph.Ir",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.Graph.IrDisplayRangeMs",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.IrZoom.InAndScrollMeterVals",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.IrZoom.OutAndScrollMeterVals",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.IrZoom.Reset",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.IrMeterCentreSample.ScrollL",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.IrMeterCentreSample.ScrollR",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.IrMeterCentreSample.ScrollMeterVals",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnVisiblePeak",
                    AssignerRegularity.PerConsole,
                    1, 0, 
                    AssignerFunctionLocation.Here
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnPeakAndZoomIn",
                    AssignerRegularity.PerConsole,
                    1, 0, 
                    AssignerFunctionLocation.Here
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnPeakAndZoomOut",
                    AssignerRegularity.PerConsole,
                    1, 0, 
                    AssignerFunctionLocation.Here
                )
                .AddFunction(
                    "LiveTab1_FxTfAnalyser.IrCentreOnPeakAndResetZoom",
                    AssignerRegularity.PerConsole,
                    1, 0, 
                    AssignerFunctionLocation.Here
                )
                .AddFunction(
                    "TfAnalyser.Meter.IrPeakDelayMs",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.RefDelay",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.CohBlankThresh",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.MeterSlotFreqs",
                    AssignerRegularity.PerRackObject,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TfAnalyser.IrDisplay",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                ); 
        }  
        
        /// <summary>
        /// Builds the transient shaper control group by chaining AddControl on a new ControlGroup.
        /// The result of the last AddControl call is what the method returns. Callers that want a
        /// different set of tablet controls change only this chain.
        /// </summary>
        private static ControlGroup BuildTransientShaperControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // Every control name and the group id share this namespace, so changing the format
            // string renames all of them together. For example, a prefix of "LiveTab1_" gives
            // "LiveTab1_FxTransientShaper", and the first control becomes
            // "LiveTab1_FxTransientShaper.Gain".
            string namespaceForControls = String.Format("{0}FxTransientShaper", tabletInstancePrefix);

            // The same namespaceForControls string is passed through groupSpec.ToControlGroupId to
            // form the group id. Two tablet instances with different prefixes therefore get
            // different group ids as well as different control names.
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
            // temp holds the result of the final AddControl in the chain, here the one for
            // SpeedAmount, which is what the caller receives.
            return temp;
        }   

        /// <summary>
        /// Builds the transient shaper function group. Every function in this chain is PerConsole
        /// with both numeric arguments 0 and located on the AudioServer, so none of them varies
        /// with groupSpec beyond the group id.
        /// </summary>
        private static FunctionGroup BuildTransientShaperFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The id comes from the fixed string "FxTransientShaperFunctions" and not from the
            // tablet prefix. The function names carry no namespace either, unlike the control
            // names built in BuildTransientShaperControlGroup. No visibleFunctionName is passed to
            // this EffectFunctionGroup.
            return new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId("FxTransientShaperFunctions"),
                EffectsRackType.TransientShaper
            )       
                .AddFunction(
                    "TransientShaperGain",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TransientShaperGain",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TransientShaperAmount",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TransientShaperAmount",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TransientShaperSpeed",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TransientShaperInvert",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TransientShaperMomentarySolo",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                        "TransientShaperOutGain",
                        AssignerRegularity.PerConsole,
                        0, 0,
                        AssignerFunctionLocation.AudioServer
                    )
                .AddFunction(
                    "TransientShaperOutGain",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "TransientShaperSpeed",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                );
        }      

        /// <summary>
        /// Builds the ping-pong delay control group in the same way as the transient shaper one.
        /// Controls are added in the order written, and the group returned is whatever the last
        /// AddControl in the chain yields.
        /// </summary>
        private static ControlGroup BuildPingPongDelayControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // With a prefix of "LiveTab1_", this gives "LiveTab1_FxPingPongDelay", so the tempo
            // link control is named "LiveTab1_FxPingPongDelay.TempoLink".
            string namespaceForControls = String.Format("{0}FxPingPongDelay", tabletInstancePrefix);

            // The group id is derived from the same prefixed namespace as the controls. Keeping
            // the two in step lets each tablet instance's ping-pong delay group be told apart by
            // its prefix.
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

            // Returns the chain's final result, ending with the NoteValue control.
            return temp;
        }   

        /// <summary>
        /// Builds the ping-pong delay function group tagged with EffectsRackType.PingPongDelay. As
        /// with the transient shaper, every entry is PerConsole with 0, 0 and located on the
        /// AudioServer.
        /// </summary>
        private static FunctionGroup BuildPingPongDelayFunctionGroup(FunctionGroupSpecifier groupSpec)
        {
            // The id is built from the fixed string "FxPingPongDelayFunctions" through
            // groupSpec.ToFunctionGroupId, so it does not depend on any tablet instance prefix.
            // Only the specifier can make it differ between calls.
            return new EffectFunctionGroup(
                groupSpec.ToFunctionGroupId("FxPingPongDelayFunctions"),
                EffectsRackType.PingPongDelay
            ).AddFunction(
                    "PingPongDelayTempoLink",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayDelayTime",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayMix",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayMix",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayDspDelayTime",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayDspDelayTime",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayDelayTimeOffset",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayDelayTimeOffset",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayFeedback",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayFeedback",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayWidth",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayWidth",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayLRFlip",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayDelayTime",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                )
                .AddFunction(
                    "PingPongDelayNoteValue",
                    AssignerRegularity.PerConsole,
                    0, 0,
                    AssignerFunctionLocation.AudioServer
                );
        }      

        /// <summary>
        /// Builds the VHD control group from the tablet prefix. It follows the same pattern as the
        /// other control group builders here: one namespace string is used both for the group id
        /// and as the stem of every control name.
        /// </summary>
        private static ControlGroup BuildVhdControlGroup(ControlGroupSpecifier groupSpec, string tabletInstancePrefix)
        {
            // With a prefix of "LiveTab1_", this yields "LiveTab1_FxVhd", and the input control is
            // "LiveTab1_FxVhd.Input".
            string namespaceForControls = String.Format("{0}FxVhd", tabletInstancePrefix);

            // ToControlGroupId receives the prefixed namespace, so the VHD group id changes with
            // the tablet prefix just like its control names.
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

            // Returns the result of the last AddControl, the one for OutputDisplay.
            return temp;
        } 
    }
}
