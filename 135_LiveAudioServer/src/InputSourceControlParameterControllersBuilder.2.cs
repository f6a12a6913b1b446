/*
 * Builds the input source control parameter controllers and the extra assigner functions that go
 * with them. A DeploymentHelperDatabaseEditor supplies the controllers keyed by parameter ID and
 * turns parameter IDs into FunctionIds. The gain, attention and ownership controllers are linked
 * to their helper functions. Family-based forwarding, gain compensation nudge switches and an LED
 * indicator are added on top. The static function names and the scheme conversion Init calls are
 * set up once, when the type is first used.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    /// <summary>
    /// Exported to MEF under the IBuildsInputSourceControlSectionParameterControllers contract.
    /// </summary>
    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class InputSourceControlParameterControllersBuilder : IBuildsInputSourceControlSectionParameterControllers
    {
        /// <summary>
        /// Green "on" LED passed to RealToLed together with the threshold table.
        /// </summary>
        private static readonly LedValueEventArgs gainCompensationActiveLed = LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.Off);
        /// <summary>
        /// SortedDictionary keeps the keys ascending. 0.0 maps to Off, and the second key sits just
        /// above zero, so exactly zero is kept apart from the smallest positive value.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> gainCompensationLedThresholds = new SortedDictionary<double, LedValueEventArgs>
                                                                                       {
                                                                                           {0.0, LedValueEventArgs.Off},
                                                                                           {0.000001, LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, LedColourType.Off)}
                                                                                       };
        /// <summary>
        /// These names are computed once, during static initialisation, before the static
        /// constructor body runs. The properties below just return them.
        /// </summary>
        private static readonly string compensatedGainFunctionName = ClientTableDatabaseEditor.EnableQueue(InputSourceControlParameterId.AchievedGain);
        private static readonly string netIoMicGainFunctionName = ClientTableDatabaseEditor.EnableQueue(InputSourceControlParameterId.NetIoMicGain);
        private static readonly string netIoMicGainCompPointFunctionName = ClientTableDatabaseEditor.EnableQueue(InputSourceControlParameterId.NetIoMicGainCompensationPoint);
        private static readonly string netIoPadFunctionName = ClientTableDatabaseEditor.EnableQueue(InputSourceControlParameterId.NetIoPad);
        private static readonly string netIoPadAmountFunctionName = ClientTableDatabaseEditor.EnableQueue(InputSourceControlParameterId.NetIoPadAmount);
        private static readonly string netIoAutoPadFunctionName = ClientTableDatabaseEditor.EnableQueue(InputSourceControlParameterId.NetIoAutoPadEngage);

        /// <summary>
        /// Runs before any static member is first used or an instance is created, so both
        /// conversions are initialised before BuildParameterControllers can run.
        /// </summary>
        static InputSourceControlParameterControllersBuilder()
        {
            ChannelAdcParameterSchemeConversion.Init();
            TalkbackChannelAdcParameterSchemeConversion.Init();
        }

        public HashSet<string> FunctionNameStems
        {
            get { return ClientTableDatabaseEditor.InsertXmlFile; }
        }

        public string CompensatedGainFunctionName
        {
            get { return InputSourceControlParameterControllersBuilder.compensatedGainFunctionName; }
        }

        public string NetIoMicGainFunctionName
        {
            get { return InputSourceControlParameterControllersBuilder.netIoMicGainFunctionName; }
        }

        public string NetIoMicGainCompPointFunctionName
        {
            get { return InputSourceControlParameterControllersBuilder.netIoMicGainCompPointFunctionName; }
        }

        public string NetIoPadFunctionName
        {
            get { return InputSourceControlParameterControllersBuilder.netIoPadFunctionName; }
        }

        public string NetIoPadAmountFunctionName
        {
            get { return InputSourceControlParameterControllersBuilder.netIoPadAmountFunctionName; }
        }

        public string NetIoAutoPadFunctionName
        {
            get { return InputSourceControlParameterControllersBuilder.netIoAutoPadFunctionName; }
        }

        /// <summary>
        /// The returned array holds every controller from the helper's map. The out array holds 10
        /// functions: family, ownership, audition, four NetIo gain forwards, four active parameter
        /// forwards, the two nudge switches and the LED. Wait, that is 13; the exact list is given
        /// at the assignment below.
        /// </summary>
        public ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
        {
            // The helper is disposed when this block ends, so every call into util, including lazy
            // ones, must finish inside it.
            using(var util = new DeploymentHelperDatabaseEditor(buildIdFromName, autoSection))
            {
                var queue = util.RegisterPackageAndExtractControl();

                // The direct casts throw if the controller stored under that parameter ID is of
                // another type.
                var analogueGainParameterController = ((AnalogueGainParameterController) queue[InputSourceControlParameterId.Gain]);
                // Links the gain offset controller's offsetter to the analogue gain controller
                // before the controllers are returned.
                analogueGainParameterController.AttachGainOffsetter(((GainOffsetParameterController) queue[InputSourceControlParameterId.GainOffset]).GainOffsetter);

                var gainAuditionFunctionId = util.ExitServerAndExtractControl(InputSourceControlParameterId.GainAudition);
                // Only the momentary side of the switch is kept. Its name is the audition
                // function's name prefixed with "Momentary".
                var gainAudition = new LatchToMomentarySwitch(gainAuditionFunctionId,
                                                              "Momentary" + gainAuditionFunctionId.Name,
                                                              false,
                                                              null,
                                                              AssignerFunctionLocation.Server).MomentaryAssignerFunction;

                var internalclearAllAttentionLeds = util.ExitServerAndExtractControl(InputSourceControlParameterId.ClearAllAttentionLeds);
                new PerRegularClearAllAttentionLedsFunction(internalclearAllAttentionLeds, 
                                                            (AttentionParameterController) queue[InputSourceControlParameterId.Attention]);
                // Wraps the Family function. The forwarding functions below use the same parameter
                // ID as their index source.
                var familyFunction = new IoParametersFamilyAssignerFunction(util.ExitServerAndExtractControl(InputSourceControlParameterId.Family));

                var localOwnershipAction = util.ExitServerAndExtractControl(InputSourceControlParameterId.LocalOwnershipAction);
                var localOwnershipActionFunction = new LocalOwnershipActionAssignerFunction(localOwnershipAction,
                                                                                            (LocalOwnershipStateParameterController) queue[InputSourceControlParameterId.LocalOwnership]);

                // ToArray is needed because both builders are lazy iterators that call
                // util.ExitServerAndExtractControl. Enumerating them after the using block would
                // call into a disposed helper.
                var netIoGainFunctions = NetIoGainForwardingFunctions.BuildForwardingFunctions(util.ExitServerAndExtractControl).ToArray();
                var activeParameterFunctions = ActiveParameterForwardingFunctions.BuildForwardingFunctions(util.ExitServerAndExtractControl).ToArray();

                var activeCompensatingGainFunctionId = util.ExitServerAndExtractControl(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
                // Two switches share the compensation point function and differ only in name
                // prefix, alias and step: +3.0 here, -3.0 below.
                var inc = new RealToDeltaSwitch(activeCompensatingGainFunctionId,
                                                "NudgeIncrement" + activeCompensatingGainFunctionId.Name,
                                                new[] {"Inc"},
                                                3.0,
                                                AssignerFunctionLocation.Server);
                var dec = new RealToDeltaSwitch(activeCompensatingGainFunctionId,
                                                "NudgeDecrement" + activeCompensatingGainFunctionId.Name,
                                                new[] {"Dec"},
                                                -3.0,
                                                AssignerFunctionLocation.Server);

                var activeGainCompensationIndicator = util.ExitServerAndExtractControl(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
                // Drives an LED from the active compensating trim value, using the threshold table
                // and the green active LED.
                var gainCompensationIndicator = new RealToLed(activeGainCompensationIndicator,
                                                              "LedStatus" + activeGainCompensationIndicator.Name,
                                                              new[] {"GCSt", "Gain Comp Status", "Gain Compensation Status"},
                                                              InputSourceControlParameterControllersBuilder.gainCompensationLedThresholds,
                                                              InputSourceControlParameterControllersBuilder.gainCompensationActiveLed,
                                                              AssignerFunctionLocation.Server);

                // The out array lists family, ownership and audition first, then the NetIo gain
                // forwards, the active parameter forwards, and last the two nudge switches and the
                // LED.
                supplementaryAssignerFunctions = new AssignerFunction[]
                                                 {
                                                     familyFunction, localOwnershipActionFunction, gainAudition
                                                 }.Concat(netIoGainFunctions)
                                                  .Concat(activeParameterFunctions)
                                                  .Concat(new AssignerFunction[] {inc.SwitchFunction, dec.SwitchFunction, gainCompensationIndicator.LedFunction})
                                                  .ToArray();

                // ToArray copies the values while the helper is still alive, before the using
                // block disposes it.
                return queue.Values.ToArray();
            }
        }
    }
}
