/*
 * Builds the parameter controllers for an input source control section, plus the extra assigner
 * functions that sit beside them, and exposes the function name stems the section uses.
 * BuildParameterControllers opens a NodeQueueDriveConverter over the caller's name-to-id function
 * and AutoSection, takes the controllers from ToggleSymbolAndAddCommand and wires some of them
 * together. It then requests further ids through DisconnectTreeNodeAndAddCommand to build
 * switches, an LED and helper functions, all inside one using block that ends when the method
 * returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using AudioServer;
using LiveAudioServer.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace LiveAudioServer
{
    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    sealed class InputSourceControlSectionParameterControllersBuilder : IBuildsInputSourceControlSectionParameterControllers
    {
        /// <summary>
        /// Yellow lit state passed to RealToLed together with the threshold table for the
        /// compensating-trim status LED.
        /// </summary>
        static readonly LedValueEventArgs gainCompensatingLed =
            LedValueEventArgs.Create(LedStatus.On, LedColourType.Yellow, LedColourType.NotSet);
        /// <summary>
        /// Kept in ascending key order by SortedDictionary: key 0 maps to off and key 1e-6 to red
        /// on, so the two entries are separated only by a tiny positive value.
        /// </summary>
        static readonly SortedDictionary<Double, LedValueEventArgs> gainCompensatingLedThresholds = new SortedDictionary<double, LedValueEventArgs>
        {
            { 0, LedValueEventArgs.Off },
            { 1e-6, LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, LedColourType.NotSet) }
        };

        #region Function Name Stems
        /// <summary>
        /// Each stem is the enum name as text, because ToFunctionNameStem returns ToString(); for
        /// example AchievedGain gives "AchievedGain", which is exposed as
        /// CompensatedGainFunctionName.
        /// </summary>
        static readonly string compensatedGainFunctionName = InputSourceControlParameterId.AchievedGain.ToFunctionNameStem();
        static readonly string netIoMicGainFunctionName = InputSourceControlParameterId.NetIoMicGain.ToFunctionNameStem();
        static readonly string netIoMicGainCompPointFunctionName = InputSourceControlParameterId.NetIoMicGainCompensationPoint.ToFunctionNameStem();
        static readonly string netIoPadFunctionName = InputSourceControlParameterId.NetIoPad.ToFunctionNameStem();
        static readonly string netIoPadAmountFunctionName = InputSourceControlParameterId.NetIoPadAmount.ToFunctionNameStem();
        static readonly string netIoAutoPadFunctionName = InputSourceControlParameterId.NetIoAutoPadEngage.ToFunctionNameStem();
        #endregion

        /// <summary>
        /// Runs once, after the static field initializers above and before the first instance is
        /// created or a static member is used.
        /// </summary>
        static InputSourceControlSectionParameterControllersBuilder()
        {
            NodeConverterDriveConverter.CleanAspect();
            SymbolSerializerDriveConverter.SortVector();
        }

        public InputSourceControlSectionParameterControllersBuilder() { }

        /// <summary>
        /// Returns the shared static set itself, so a caller that adds or removes entries changes
        /// it for every user.
        /// </summary>
        public HashSet<string> FunctionNameStems
        {
            get { return InputSourceControlParameterNames.FunctionNameStems; }
        }

        public string CompensatedGainFunctionName
        {
            get { return compensatedGainFunctionName; }
        }

        public string NetIoMicGainFunctionName
        {
            get { return netIoMicGainFunctionName; }
        }

        public string NetIoMicGainCompPointFunctionName
        {
            get { return netIoMicGainCompPointFunctionName; }
        }
        public string NetIoPadFunctionName
        {
            get { return netIoPadFunctionName; }
        }
        public string NetIoPadAmountFunctionName
        {
            get { return netIoPadAmountFunctionName; }
        }
        public string NetIoAutoPadFunctionName
        {
            get { return netIoAutoPadFunctionName; }
        }

        public ParameterController[] BuildParameterControllers(
            Func<string, FunctionId> buildIdFromName,
            AutoSection autoSection,
            out AssignerFunction[] supplementaryAssignerFunctions)
        {
            
            // The converter is disposed when this block ends, after the return value at the bottom
            // has been copied into an array, so all work that needs it stays inside.
            using (var buildInstanceAssembler = new NodeQueueDriveConverter(buildIdFromName, autoSection))
            {
                // The result is indexed by InputSourceControlParameterId; the casts below assume
                // the Gain, GainOffset, Attention and LocalOwnership entries have those concrete
                // controller types and throw InvalidCastException otherwise.
                var parameterControllers = buildInstanceAssembler.ToggleSymbolAndAddCommand();
                ((AnalogueGainParameterController)parameterControllers[InputSourceControlParameterId.Gain]).AttachGainOffsetter(((GainOffsetParameterController)parameterControllers[InputSourceControlParameterId.GainOffset]).GainOffsetter);

                var gainAuditionId = buildInstanceAssembler.DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId.GainAudition);
                // Only the momentary assigner function of the switch is kept for the supplementary
                // list.
                var momentaryGainAudition = new LatchToMomentarySwitch(gainAuditionId, "Momentary" + gainAuditionId.Name, false, null).MomentaryAssignerFunction;
                // The created function is discarded rather than added to the supplementary list.
                _ = new PerRegularClearAllAttentionLedsFunction(buildInstanceAssembler.DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId.ClearAllAttentionLeds), (AttentionParameterController)parameterControllers[InputSourceControlParameterId.Attention]);

                var ioParametersFamilyAssignerFunction = new IoParametersFamilyAssignerFunction(buildInstanceAssembler.DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId.Family));
                var localOwnershipActionAssignerFunction = new LocalOwnershipActionAssignerFunction(buildInstanceAssembler.DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId.LocalOwnershipAction), (LocalOwnershipStateParameterController)parameterControllers[InputSourceControlParameterId.LocalOwnership]);

                AssignerFunction[] serverProviderFunctions = ServerProviderDriveConverter.AddCommand(buildInstanceAssembler.DisconnectTreeNodeAndAddCommand).ToArray();

                // CreateFunctions is an iterator, so the delegate is only called during this
                // ToArray; enumerating it after the using block would call the converter after
                // disposal.
                AssignerFunction[] dictionaryFunctions = DictionaryParameterFunctions.CreateFunctions(buildInstanceAssembler.DisconnectTreeNodeAndAddCommand).ToArray();

                var gainCompensationPointId = buildInstanceAssembler.DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
                // Both switches share the compensation point id and differ only in name, label and
                // step: +3.0 for Inc and -3.0 for Dec.
                var nudgeIncrementSwitch = new RealToDeltaSwitch(gainCompensationPointId, "NudgeIncrement" + gainCompensationPointId.Name, new[] { "Inc" }, 3.0);
                var nudgeDecrementSwitch = new RealToDeltaSwitch(gainCompensationPointId, "NudgeDecrement" + gainCompensationPointId.Name, new[] { "Dec" }, -3.0);

                var gainCompensatingTrimId = buildInstanceAssembler.DisconnectTreeNodeAndAddCommand(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
                var gainCompensationStatusLed = new RealToLed(gainCompensatingTrimId, "LedStatus" + gainCompensatingTrimId.Name, new[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" }, gainCompensatingLedThresholds, gainCompensatingLed);

                // Flattened order: family, local ownership action, momentary audition, server
                // provider functions, dictionary functions, then the two nudge switches and the
                // status LED.
                supplementaryAssignerFunctions =
                    new AssignerFunction[][]
                            {
                                new AssignerFunction[]
                                {
                                    ioParametersFamilyAssignerFunction,
                                    localOwnershipActionAssignerFunction,
                                    momentaryGainAudition
                                },
                                serverProviderFunctions,
                                dictionaryFunctions,
                                new AssignerFunction[]
                                {
                                    nudgeIncrementSwitch.SwitchFunction,
                                    nudgeDecrementSwitch.SwitchFunction,
                                    gainCompensationStatusLed.LedFunction
                                }
                            }.Flatten().ToArray();

                // Only the controllers are returned; the extra functions reach the caller through
                // the out parameter assigned above.
                return parameterControllers.Values.ToArray();
            }
        }
    }
}
