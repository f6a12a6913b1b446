/*
 * Supplies the input source control section's parameter controllers and extra front-panel assigner
 * functions for the processing block library, exported through composition. Function names are
 * each parameter id's enum name, computed once when the type initialises.
 * BuildParameterControllers opens one builder for the call, reads the controllers keyed by
 * parameter id, and links gain to gain offset. It derives switch, LED and ownership assigner
 * functions from ids built by that builder. The controllers are returned, and the assigner
 * functions go out through the out parameter.
 */
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
    [System.ComponentModel.Composition.Export(typeof(
        PRIRORA.AudioServer.ProcessingBlockLib.IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class InputSourceControlParameterControllersBuilder :
        PRIRORA.AudioServer.ProcessingBlockLib.IBuildsInputSourceControlSectionParameterControllers
    {
        /// <summary>
        /// Passed to RealToLed as its default state, alongside the threshold table below.
        /// </summary>
        private static readonly PRIRORA.NetworkTypes.LedValueEventArgs compensationLedDefault = PRIRORA.NetworkTypes.LedValueEventArgs.Create(
            PRIRORA.NetworkTypes.LedStatus.Solid,
            PRIRORA.NetworkTypes.LedColourType.Green,
            PRIRORA.NetworkTypes.LedColourType.NoColour);

        /// <summary>
        /// SortedDictionary keeps keys in ascending order, so 0 comes before 1e-6 whatever order
        /// entries are added.
        /// </summary>
        private static readonly System.Collections.Generic.SortedDictionary<double, PRIRORA.NetworkTypes.LedValueEventArgs> compensationLedThresholds =
            new System.Collections.Generic.SortedDictionary<double, PRIRORA.NetworkTypes.LedValueEventArgs>
            {
                {0d, PRIRORA.NetworkTypes.LedValueEventArgs.Off},
                {1e-6, PRIRORA.NetworkTypes.LedValueEventArgs.Create(PRIRORA.NetworkTypes.LedStatus.Solid, PRIRORA.NetworkTypes.LedColourType.Red, PRIRORA.NetworkTypes.LedColourType.NoColour)}
            };

        /// <summary>
        /// Runs once, after the static field initialisers and before the first instance is created
        /// or a static member is used, so both conversions are initialised before any build.
        /// </summary>
        static InputSourceControlParameterControllersBuilder()
        {
            PRIRORA.AudioServer.IO.Control.Legacy.ChannelAdcParameterSchemeConversion.Init();
            PRIRORA.AudioServer.IO.Control.Legacy.TalkbackChannelAdcParameterSchemeConversion.Init();
        }

        public InputSourceControlParameterControllersBuilder()
        {
        }

        /// <summary>
        /// Returns the same shared HashSet instance on every call, so a caller that changes it
        /// changes it for every other user too.
        /// </summary>
        public HashSet<string> FunctionNameStems => ClientDirectoryManager.SortStore;

        /// <summary>
        /// ConnectToolbox returns the enum member's ToString, so AchievedGain yields the name
        /// "AchievedGain"; the same applies to the names below.
        /// </summary>
        private static readonly string compensatedGainFunctionName =
            IO.InputSourceControlParameterId.AchievedGain.ConnectToolbox();

        public string CompensatedGainFunctionName => compensatedGainFunctionName;

        private static readonly string netIoMicGainFunctionName =
            IO.InputSourceControlParameterId.NetIoMicGain.ConnectToolbox();

        public string NetIoMicGainFunctionName => netIoMicGainFunctionName;

        private static readonly string netIoMicGainCompPointFunctionName =
            IO.InputSourceControlParameterId.NetIoMicGainCompensationPoint.ConnectToolbox();

        public string NetIoMicGainCompPointFunctionName => netIoMicGainCompPointFunctionName;

        private static readonly string netIoPadFunctionName =
            IO.InputSourceControlParameterId.NetIoPad.ConnectToolbox();

        public string NetIoPadFunctionName => netIoPadFunctionName;

        private static readonly string netIoPadAmountFunctionName =
            IO.InputSourceControlParameterId.NetIoPadAmount.ConnectToolbox();

        public string NetIoPadAmountFunctionName => netIoPadAmountFunctionName;

        private static readonly string netIoAutoPadFunctionName =
            IO.InputSourceControlParameterId.NetIoAutoPadEngage.ConnectToolbox();

        public string NetIoAutoPadFunctionName => netIoAutoPadFunctionName;

        /// <summary>
        /// Everything built here uses the one builder created below, and its ids must be produced
        /// before the builder is disposed. The out array and the returned controllers are the only
        /// outputs kept.
        /// </summary>
        public PRIRORA.SolraLor.GenericControl.ParameterController[] BuildParameterControllers(
            System.Func<string, PRIRORA.NetworkTypes.FunctionId> buildIdFromName,
            PRIRORA.NetworkTypes.AutoSection autoSection,
            out PRIRORA.AssignerLib.AssignerFunction[] supplementaryAssignerFunctions)
        {
            // The using block disposes the builder when the method leaves, including when a cast
            // or lookup throws.
            using (var descriptionBuilderDirectoryManager =
                new NetworkServiceDirectoryManager(buildIdFromName, autoSection))
            {
                // Controllers are keyed by parameter id. The Gain controller receives the
                // GainOffset controller's offsetter, and each cast throws InvalidCastException if
                // the entry is another controller type.
                var serviceParamDictionary =
                    descriptionBuilderDirectoryManager.SearchMenuAndReplaceDomain();

                ((PRIRORA.SolraLor.GenericControl.AnalogueGainParameterController) serviceParamDictionary[
                        IO.InputSourceControlParameterId.Gain])
                    .AttachGainOffsetter(
                        ((PRIRORA.SolraLor.GenericControl.GainOffsetParameterController) serviceParamDictionary[
                            IO.InputSourceControlParameterId.GainOffset]).GainOffsetter);

                // The GainAudition id feeds a latch-to-momentary adaptor named "Momentary" plus
                // the id's Name. Only its MomentaryAssignerFunction is kept for the output.
                var momentarySwitchNetworkFunctionId = descriptionBuilderDirectoryManager
                    .BatchBuildActionAndReplaceDomain(
                        IO.InputSourceControlParameterId.GainAudition);

                var momentarySwitchAssignerFunction =
                    new PRIRORA.AssignerLib.Adaptors.LatchToMomentarySwitch(
                        momentarySwitchNetworkFunctionId,
                        "Momentary" + momentarySwitchNetworkFunctionId.Name,
                        false,
                        null,
                        PRIRORA.NetworkTypes.AssignerFunctionLocation.FrontPanel).MomentaryAssignerFunction;

                // Built with the ClearAllAttentionLeds id and the Attention controller. The object
                // is not stored and is not part of the supplementary functions.
                new PRIRORA.ConsoleIO.PerRegularClearAllAttentionLedsFunction(
                    descriptionBuilderDirectoryManager
                        .BatchBuildActionAndReplaceDomain(
                            IO.InputSourceControlParameterId.ClearAllAttentionLeds),
                    (PRIRORA.ConsoleIO.Control.AttentionParameterController) serviceParamDictionary[
                        IO.InputSourceControlParameterId.Attention]);

                // The Family id becomes an IO parameter family assigner function, which is listed
                // first in the output.
                var ioParamsFamilyAssignerFunction =
                    new PRIRORA.ConsoleIO.Control.IoParametersFamilyAssignerFunction(
                        descriptionBuilderDirectoryManager
                            .BatchBuildActionAndReplaceDomain(
                                IO.InputSourceControlParameterId.Family));

                // Pairs the LocalOwnershipAction id with the LocalOwnership state controller; that
                // cast throws if the entry has another type.
                var localOwnershipActionAssignerFunction =
                    new PRIRORA.TempestDante.IODevice.GenericControl.LocalOwnershipActionAssignerFunction(
                        descriptionBuilderDirectoryManager
                            .BatchBuildActionAndReplaceDomain(
                                IO.InputSourceControlParameterId.LocalOwnershipAction),
                        (PRIRORA.TempestDante.IODevice.GenericControl.LocalOwnershipStateParameterController)
                        serviceParamDictionary[IO.InputSourceControlParameterId.LocalOwnership]);

                // The builder's method goes in as a delegate. ToArray forces enumeration here, so
                // any deferred id building finishes while the builder is still undisposed.
                var trimSwitchAssignerFunctions =
                    StoreQueueDirectoryManager.ReplaceDomain(
                            descriptionBuilderDirectoryManager.BatchBuildActionAndReplaceDomain)
                        .ToArray();

                // Compensation switches are materialised the same way, inside the using block.
                var compensationSwitchAssignerFunctions =
                    ActivityTokenDirectoryManager
                        .SortStore(
                            descriptionBuilderDirectoryManager.BatchBuildActionAndReplaceDomain)
                        .ToArray();

                // One id serves both nudge switches, so they act on the same compensation point.
                var pointId = descriptionBuilderDirectoryManager
                    .BatchBuildActionAndReplaceDomain(
                        IO.InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);

                // Each press applies a delta of +3 to the point; the switch below applies -3, so
                // one up press followed by one down press nets to zero.
                var nudgeUpSwitch = new PRIRORA.AssignerLib.RealToDeltaSwitch(
                    pointId, "NudgeIncrement" + pointId.Name, new[] {"Inc"}, 3d,
                    PRIRORA.NetworkTypes.AssignerFunctionLocation.FrontPanel);

                var nudgeDownSwitch = new PRIRORA.AssignerLib.RealToDeltaSwitch(
                    pointId, "NudgeDecrement" + pointId.Name, new[] {"Dec"}, -3d,
                    PRIRORA.NetworkTypes.AssignerFunctionLocation.FrontPanel);

                // Feeds the status LED below, which uses the thresholds and default declared at
                // the top.
                var statusId = descriptionBuilderDirectoryManager
                    .BatchBuildActionAndReplaceDomain(
                        IO.InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);

                // The short label "GCSt" is listed first, before the longer forms of the name.
                var statusLed = new PRIRORA.AssignerLib.RealToLed(
                    statusId,
                    "LedStatus" + statusId.Name,
                    new[] {"GCSt", "Gain Comp Status", "Gain Compensation Status"},
                    compensationLedThresholds, compensationLedDefault,
                    PRIRORA.NetworkTypes.AssignerFunctionLocation.FrontPanel);

                // Arrays are passed to Flatten in this order: family, local ownership, momentary,
                // trim switches, compensation switches, nudge up, nudge down, LED. C# requires
                // this out parameter to be assigned before the method returns.
                supplementaryAssignerFunctions =
                    PRIRORA.UtilsLib.Enumerables.Flatten(
                            new[]
                            {
                                new PRIRORA.AssignerLib.AssignerFunction[]
                                {
                                    ioParamsFamilyAssignerFunction,
                                    localOwnershipActionAssignerFunction,
                                    momentarySwitchAssignerFunction
                                },
                                trimSwitchAssignerFunctions,
                                compensationSwitchAssignerFunctions,
                                new PRIRORA.AssignerLib.AssignerFunction[]
                                {
                                    nudgeUpSwitch.SwitchFunction, nudgeDownSwitch.SwitchFunction,
                                    statusLed.LedFunction
                                }
                            })
                        .ToArray();

                // Returns every controller in the dictionary's enumeration order, including the
                // ones already cast and linked above.
                return serviceParamDictionary.Values.ToArray();
            }
        }
    }
}
