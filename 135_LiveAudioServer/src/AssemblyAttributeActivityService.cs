/*
 * Supplies the input source control section with its parameter controllers, and is exported to MEF
 * under IBuildsInputSourceControlSectionParameterControllers. BuildParameterControllers uses a
 * PaneContextActivityService builder to create the main controllers. It then links the gain
 * controller to the gain offset controller. It also creates extra assigner functions: a momentary
 * gain audition, attention LED clearing, family, local ownership, mic audio and IO selection
 * tables, ±3 nudges and a compensation status LED. The controllers are the return value and the
 * extra functions go out through an out parameter. The function-name properties expose enum stems,
 * and the static constructor initializes two legacy scheme conversions before any instance is
 * used.
 */
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using ChannelSchemeConversion = PRIRORA.AudioServer.IO.Control.Legacy.ChannelAdcParameterSchemeConversion;
using TalkbackSchemeConversion = PRIRORA.AudioServer.IO.Control.Legacy.TalkbackChannelAdcParameterSchemeConversion;

namespace LiveAudioServer {
    /// <summary>
    /// Builds the input source control parameter controllers and their supplementary assigner functions.
    /// </summary>
    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class AssemblyAttributeActivityService : IBuildsInputSourceControlSectionParameterControllers {
        /// <summary>
        /// Gain compensation status LED lookup: off at 0dB, lit for any compensation above 0dB.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> calibrationForView = new
            SortedDictionary<double, LedValueEventArgs>{
                { 0.0, LedValueEventArgs.Off },
                { 1.0E-6, new LedValueEventArgs(
                    LedStatus.Active,
                    LedColourType.Amber,
                    LedColourType.None) }};
        /// <summary>
        /// This LED state is passed to the compensation status RealToLed together with
        /// calibrationForView. It is active, with a full primary colour and no secondary colour.
        /// </summary>
        private static readonly LedValueEventArgs _activeLedData = new LedValueEventArgs(
            LedStatus.Active,
            LedColourType.Full,
            LedColourType.None);

        /// <summary>
        /// Each stem is computed once from an enum member name and returned by the matching
        /// *FunctionName property below. Use the field names as they stand: gain48VStem holds the
        /// NetIoMicGain stem.
        /// </summary>
        private static readonly string achievedGainStem = InputSourceControlParameterId.AchievedGain.GetModellingStem();
        private static readonly string gain48VStem = InputSourceControlParameterId.NetIoMicGain.GetModellingStem();
        private static readonly string gainOffsetStem = InputSourceControlParameterId.NetIoMicGainCompensationPoint.GetModellingStem();
        private static readonly string padStem = InputSourceControlParameterId.NetIoPad.GetModellingStem();
        private static readonly string smallPadStem = InputSourceControlParameterId.NetIoPadAmount.GetModellingStem();
        private static readonly string autoPadStem = InputSourceControlParameterId.NetIoAutoPadEngage.GetModellingStem();

        /// <summary>
        /// C# runs this after the static field initializers and before first use of the type, so
        /// both scheme conversions are ready before any controller is built.
        /// </summary>
        static AssemblyAttributeActivityService() {
            ChannelSchemeConversion.Init();
            TalkbackSchemeConversion.Init();
        }

        /// <summary>
        /// A public parameterless constructor is what allows MEF to create the exported part.
        /// </summary>
        public AssemblyAttributeActivityService() { }

        /// <summary>
        /// Returns the table shared with ActionQueueActivityService, not a copy, so any change a
        /// caller makes is seen everywhere.
        /// </summary>
        public Dictionary<string, DisplayAs> DisplayAsByFunctionNameStem {
            get { return ActionQueueActivityService.DisplayAsByFunctionNameStem; }
        }

        public string CompensatedGainFunctionName {
            get { return achievedGainStem; }
        }

        public string NetIoMicGainFunctionName {
            get { return gain48VStem; }
        }

        public string NetIoMicGainCompPointFunctionName {
            get { return gainOffsetStem; }
        }

        public string NetIoPadFunctionName {
            get { return padStem; }
        }

        public string NetIoPadAmountFunctionName {
            get { return smallPadStem; }
        }

        public string NetIoAutoPadFunctionName {
            get { return autoPadStem; }
        }

        /// <summary>
        /// Every id is built through the builder while it is still alive. The builder is disposed
        /// when the using block ends, after the supplementary array has been fully materialized.
        /// </summary>
        public ParameterController[] BuildParameterControllers(
            Func<string, FunctionId> buildIdFromName,
            AutoSection autoSection,
            out AssignerFunction[] supplementaryAssignerFunctions) {

            using (var builder = new PaneContextActivityService(buildIdFromName, autoSection)) {
                // Create the main model function pipeline.
                var parameterControls = builder.ProcessDiskAndClonePane();

                // Link the compensated gain function to the gain offset parameter.
                var gainFunction = (AnalogueGainParameterController) parameterControls[InputSourceControlParameterId.Gain];
                // An explicit cast throws InvalidCastException if the builder produced a different
                // controller type for Gain or GainOffset.
                var gainOffsetFunction = (GainOffsetParameterController) parameterControls[InputSourceControlParameterId.GainOffset];
                // This must run before the controllers are returned, so the gain controller
                // already holds the offsetter when callers get it.
                gainFunction.AttachGainOffsetter(gainOffsetFunction.GainOffsetter);

                {
                    // The gain audition function is wrapped so it acts momentarily, with
                    // useHoldState false. Only the momentary assigner function is kept and
                    // returned.
                    var checkNudgePeriodOperand = builder.BatchBuildPathAndClonePane(InputSourceControlParameterId.GainAudition);
                    var checkNudgePeriodWhenInvoked =
                        new LatchToMomentarySwitch(
                            checkNudgePeriodOperand,
                            "Momentary" + checkNudgePeriodOperand.Name,
                            useHoldState: false)
                            .MomentaryAssignerFunction;

                    // This object is not stored and is not added to the supplementary list. It
                    // receives the built ClearAllAttentionLeds function and the Attention
                    // controller.
                    new PerRegularClearAllAttentionLedsFunction(
                        builder.BatchBuildPathAndClonePane(InputSourceControlParameterId.ClearAllAttentionLeds),
                        (AttentionParameterController)parameterControls[InputSourceControlParameterId.Attention]);

                    var plainFamilyFunction =
                        new IoParametersFamilyAssignerFunction(
                            builder.BatchBuildPathAndClonePane(
                                InputSourceControlParameterId.Family));

                    var localOwnershipEditor =
                        new LocalOwnershipActionAssignerFunction(
                            builder.BatchBuildPathAndClonePane(
                                InputSourceControlParameterId.LocalOwnershipAction),
                                (LocalOwnershipStateParameterController)
                                    parameterControls[InputSourceControlParameterId.LocalOwnership]);

                    // Both table services receive the builder's method as a delegate, so their ids
                    // come from the same builder. ToArray evaluates the results at once, before
                    // the builder is disposed.
                    var micAudioParameters = ToolboxTableActivityService.ClonePane(builder.BatchBuildPathAndClonePane)
                        .ToArray();
                    var micIoSelectionIoParameters = TeltanexTableActivityService.IncreaseAction(builder.BatchBuildPathAndClonePane)
                        .ToArray();

                    // Both nudge switches operate on this one ActiveNetIoGainCompensationPoint
                    // function. Increment uses an operand of +3.0 and decrement uses −3.0, and
                    // they are told apart by their name bases and the "Inc" and "Dec" labels.
                    var nudgeFunctionName = builder.BatchBuildPathAndClonePane(
                        InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
                    var plainIncrementCompensationFunction =
                        new RealToDeltaSwitch(
                            nudgeFunctionName,
                            nameBase: "NudgeIncrement" + nudgeFunctionName.Name,
                            operandValue: 3.0,
                            name: new[] { "Inc" });
                    var plainDecrementCompensationFunction =
                        new RealToDeltaSwitch(
                            nudgeFunctionName,
                            nameBase: "NudgeDecrement" + nudgeFunctionName.Name,
                            operandValue: -3.0,
                            name: new[] { "Dec" });

                    var compensationLedFunctionName = builder.BatchBuildPathAndClonePane(
                        InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
                    // The status LED is driven from ActiveNetIoGainCompensatingTrim, with
                    // calibrationForView as its value table and _activeLedData as its active
                    // state.
                    var compensationLedStatusFunction =
                        new RealToLed(
                            compensationLedFunctionName,
                            "LedStatus" + compensationLedFunctionName.Name,
                            new[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" },
                            calibrationForView,
                            _activeLedData);

                    // The flattened order is: family, local ownership, momentary audition, mic
                    // audio parameters, mic IO selection parameters, increment, decrement, then
                    // compensation LED.
                    supplementaryAssignerFunctions = Enumerables.Flatten(new IEnumerable<AssignerFunction>[] {
                            new AssignerFunction[] { plainFamilyFunction, localOwnershipEditor, checkNudgePeriodWhenInvoked },
                            micAudioParameters,
                            micIoSelectionIoParameters,
                            new AssignerFunction[] {
                                plainIncrementCompensationFunction.SwitchFunction,
                                plainDecrementCompensationFunction.SwitchFunction,
                                compensationLedStatusFunction.LedFunction}})
                        .ToArray();
                }
                // These values include the Gain and GainOffset controllers that were linked above.
                return parameterControls.Values.ToArray();
            }
        }
    }
}
