/*
 * Sets up the server's start-up wiring. A static routine hands providers and factory delegates to
 * global registries and construction initialisers. Composition-exported components then build the
 * input-source parameter controllers and start port and device handling. The builder gets the
 * section's controllers from a repository, links some of them to each other and returns extra
 * assigner functions through an out array. Two helper classes turn static id tables into those
 * functions through a caller-supplied id-building delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using TempestDanteConstruction = PRIRORA.TempestDante.Construction;
using IODeviceConstruction = PRIRORA.TempestDante.IODevice.Construction;

namespace LiveAudioServer
{
    internal static class BitmapResolverMethodTree
    {
        /// <summary>
        /// Runs its steps in a fixed order: providers are registered, then the core importer and
        /// its tags registry are initialised, and only then do both construction initialisers
        /// receive their factories. The tags registry is reached through CoreComponentsImporter, so
        /// it is initialised only after the importer's own Initialise call.
        /// </summary>
        internal static void PublishLine()
        {
            Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new DeviceInfoMethodTree());
            RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());
            CoreComponentsImporter.Initialise();
            CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());
            // The factory arguments are lambdas, so each object is created when the initialiser
            // invokes its factory, not at this point.
            TempestDanteConstruction.CoreComponentsInitialiserFactories componentsInitialiserFactories = new TempestDanteConstruction.CoreComponentsInitialiserFactories(() => new GroupTypeMethodTree());
            // The third factory supplies the grouping-id provider declared below, which maps
            // device origins to grouping ids.
            IODeviceConstruction.CoreComponentsInitialiserFactories componentsInitialiserFactories1 = new IODeviceConstruction.CoreComponentsInitialiserFactories(() => new NodeScopeMethodTree(), () => new StoreEditorMethodTree(), () => new ExpansionGroupingIdsProvider());
            TempestDanteConstruction.CoreComponentsInitialiser.Init(componentsInitialiserFactories);
            IODeviceConstruction.CoreComponentsInitialiser.Init(componentsInitialiserFactories1);
            // Registers a builder delegate rather than an object, so AudioEngine.Instance, the
            // connector indices and the sample-rate status are read each time the delegate runs.
            // ToArray takes a fresh copy of the indices on every call.
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new ActivityManagerMethodTree(AudioEngine.DanteMadiConnectorIndices.ToArray(), ConsoleSampleRateStatus.Instance, AudioEngine.Instance.DanteBrooklynSrcController, AudioEngine.Instance.DanteSampleRatePushHandler));
        }
    }

    internal sealed class ExpansionGroupingIdsProvider : IProvidesGroupingIds
    {
        /// <summary>
        /// A single shared instance, so both expansion-card origins return the same GroupingID
        /// object.
        /// </summary>
        private static readonly GroupingID configuredNetworkIoGroupingId = new GroupingID("Configured Network IO");

        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
            switch (deviceOrigin)
            {
                // Unknown is rejected explicitly with NotSupportedException. Any value that
                // matches no case reaches the default branch and throws
                // ArgumentOutOfRangeException instead.
                case DeviceOrigin.Unknown:
                    throw new NotSupportedException("Unknown device origin is not supported");
                case DeviceOrigin.ResidentExpansionCard:
                case DeviceOrigin.ExternalExpansionCard:
                    return ExpansionGroupingIdsProvider.configuredNetworkIoGroupingId;
                case DeviceOrigin.Host:
                    // Host devices keep the default grouping rather than the configured network IO
                    // grouping.
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                default:
                    throw new ArgumentOutOfRangeException("deviceOrigin");
            }
        }
    }

    internal sealed class CoupledSwitchFunctions
    {
        /// <summary>
        /// A family missing from this table is treated by GetFamilyIndex as index 0, the same index
        /// as Analog.
        /// </summary>
        private static readonly Dictionary<Families, int> familyIndices = new Dictionary<Families, int>()
        {
            { Families.Analog, 0 },
            { Families.Digital, 1 }
        };

        /// <summary>
        /// Each key is a local parameter, and its array lists the two foreign parameters that the
        /// generated switch function is built with.
        /// </summary>
        private static readonly Dictionary<
                InputSourceControlParameterId, InputSourceControlParameterId[]>
            switchedParameters =
                new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
                {
                    {
                        InputSourceControlParameterId.ActiveGain, new[]
                        {
                            InputSourceControlParameterId.Gain,
                            InputSourceControlParameterId.ActiveNetIoGain
                        }
                    },
                    {
                        InputSourceControlParameterId.ActivePad, new[]
                        {
                            InputSourceControlParameterId.Pad,
                            InputSourceControlParameterId.NetIoPad
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveHighGainSensitivity, new[]
                        {
                            InputSourceControlParameterId.HighSensitivity,
                            InputSourceControlParameterId.NetIoAnalogueMicInputMode
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking, new[]
                        {
                            InputSourceControlParameterId.HpfIn,
                            InputSourceControlParameterId.LimiterIn
                        }
                    }
                };

        private static int GetFamilyIndex(EnumValueEventArgs<Families> familyArgs)
        {
            // TryGetValueOrDefault supplies 0 when the family is not a key, so an unlisted family
            // never throws here.
            return DictionaryHelperFunctions.TryGetValueOrDefault(CoupledSwitchFunctions.familyIndices, familyArgs.EnumValue, 0);
        }

        public static IEnumerable<AssignerFunction> CreateCoupledSwitches(Func<InputSourceControlParameterId, FunctionId> buildId)
        {
            // The query is deferred, so buildId runs only when the result is enumerated: once for
            // the key and once per foreign id, and again on every re-enumeration. For ActiveGain
            // it produces a local id from buildId(ActiveGain) and foreign ids [buildId(Gain),
            // buildId(ActiveNetIoGain)]. The four table entries yield four SwitchFunctions, all
            // with Local location.
            return from variablePair in CoupledSwitchFunctions.switchedParameters
                   let localId = buildId(variablePair.Key)
                   let foreignId = variablePair.Value.Select(buildId).ToArray()
                   select new SwitchFunction(localId, foreignId, AssignerFunctionLocation.Local);
        }
    }

    internal sealed class NetIoGainForwardingFunctions
    {
        /// <summary>
        /// Every entry has a line variant first and a mic variant second.
        /// </summary>
        private static readonly Dictionary<
                InputSourceControlParameterId, InputSourceControlParameterId[]>
            forwardedParameters =
                new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>()
                {
                    {
                        InputSourceControlParameterId.ActiveNetIoGain, new[]
                        {
                            InputSourceControlParameterId.NetIoLineGain,
                            InputSourceControlParameterId.NetIoMicGain
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
                        new[]
                        {
                            InputSourceControlParameterId.NetIoLineGainCompensationPoint,
                            InputSourceControlParameterId.NetIoMicGainCompensationPoint
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim, new[]
                        {
                            InputSourceControlParameterId.NetIoLineGainCompensatingTrim,
                            InputSourceControlParameterId.NetIoMicGainCompensatingTrim
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
                        new[]
                        {
                            InputSourceControlParameterId.ResetNetIoLineGainCompensation,
                            InputSourceControlParameterId.ResetNetIoMicGainCompensation
                        }
                    }
                };

        /// <summary>
        /// This is an iterator, so nothing runs until the caller enumerates it, including the
        /// selector id lookup just below. Each enumeration calls buildId again.
        /// </summary>
        public static IEnumerable<AssignerFunction> CreateGainForwardingFunctions(Func<InputSourceControlParameterId, FunctionId> buildId)
        {
            // A single selector id, the analogue mic input mode, is shared by all four forwarding
            // functions.
            FunctionId lineOrMicSelectId =
                buildId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);

            // Turns the selector's LED value into an index: On gives 1, and every other status
            // gives 0.
            FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex convertor
                = x => x.LedStatus == LedStatus.On ? 1 : 0;

            foreach (var pair in NetIoGainForwardingFunctions.forwardedParameters)
            {
                FunctionId localId = buildId(pair.Key);

                FunctionId[] foreignIds =
                    pair.Value.Select(buildId).ToArray();

                // Unlike the coupled switches, which are Local, both the local and the forwarded
                // side here use Domain location.
                yield return
                    new FunctionForwardingAssignerFunction<LedValueEventArgs>(localId,
                        lineOrMicSelectId, AssignerFunctionLocation.Domain, convertor,
                        AssignerFunctionLocation.Domain, foreignIds);
            }
        }
    }

    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class InputSourceControlParameterControllersBuilder : IBuildsInputSourceControlSectionParameterControllers
    {
        /// <summary>
        /// The green LED value is passed to RealToLed as its active LED.
        /// </summary>
        private static readonly LedValueEventArgs gainCompensationActiveLed =
            LedValueEventArgs.Create(LedStatus.On, colour: LedColourType.Green, options: LedColourType.None);

        /// <summary>
        /// SortedDictionary keeps the keys in ascending order whatever the insertion order. The
        /// tiny second key separates exactly 0.0, mapped to Off, from any value of 0.000001 or
        /// more, mapped to amber.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> gainCompensationLedThresholds =
            new SortedDictionary<double, LedValueEventArgs>()
            {
                { 0.0, LedValueEventArgs.Off },
                { 0.000001, LedValueEventArgs.Create(LedStatus.On,colour: LedColourType.Amber, options: LedColourType.None) }
            };

        /// <summary>
        /// These names are computed once during type initialisation, and the properties below
        /// return the cached strings.
        /// </summary>
        private static readonly string compensatedGainFunctionName =
            ActivatorMethodTree.RebuildServer(InputSourceControlParameterId.AchievedGain);

        private static readonly string netIoMicGainFunctionName =
            ActivatorMethodTree.RebuildServer(InputSourceControlParameterId.NetIoMicGain);

        private static readonly string netIoMicGainCompPointFunctionName =
            ActivatorMethodTree.RebuildServer(InputSourceControlParameterId.NetIoMicGainCompensationPoint);

        private static readonly string netIoPadFunctionName =
            ActivatorMethodTree.RebuildServer(InputSourceControlParameterId.NetIoPad);

        private static readonly string netIoPadAmountFunctionName =
            ActivatorMethodTree.RebuildServer(InputSourceControlParameterId.NetIoPadAmount);

        private static readonly string netIoAutoPadFunctionName =
            ActivatorMethodTree.RebuildServer(InputSourceControlParameterId.NetIoAutoPadEngage);

        /// <summary>
        /// C# runs the static field initialisers above before this body. So the RebuildServer calls
        /// happen before both Init calls, and both happen before first use of the type.
        /// </summary>
        static InputSourceControlParameterControllersBuilder()
        {
            ChannelAdcParameterSchemeConversion.Init();
            TalkbackChannelAdcParameterSchemeConversion.Init();
        }

        /// <summary>
        /// Reads ActivatorMethodTree.CheckDatabase on every access instead of caching it, unlike
        /// the name properties below.
        /// </summary>
        public HashSet<string> FunctionNameStems => ActivatorMethodTree.CheckDatabase;

        public string CompensatedGainFunctionName => compensatedGainFunctionName;

        public string NetIoMicGainFunctionName => netIoMicGainFunctionName;

        public string NetIoMicGainCompPointFunctionName => netIoMicGainCompPointFunctionName;

        public string NetIoPadFunctionName => netIoPadFunctionName;
        public string NetIoPadAmountFunctionName => netIoPadAmountFunctionName;

        public string NetIoAutoPadFunctionName => netIoAutoPadFunctionName;

        public ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
        {
            // The repository is disposed when the using block ends, even if an exception is
            // thrown. So every id lookup through it, including those done by the deferred helper
            // enumerations, must finish inside this block.
            using (DeploymentDictionaryMethodTree localAndForeignFunctionsRepository = new DeploymentDictionaryMethodTree(buildIdFromName, autoSection))
            {
                // The casts below throw InvalidCastException if a controller has a different type,
                // and the indexers throw KeyNotFoundException if an id is missing.
                Dictionary<InputSourceControlParameterId, ParameterController> parameterControllers
                    = localAndForeignFunctionsRepository.IncreaseProcessAndPublishLine();

                ((AnalogueGainParameterController)parameterControllers[InputSourceControlParameterId.Gain])
                    .AttachGainOffsetter(((GainOffsetParameterController)parameterControllers[InputSourceControlParameterId.GainOffset])
                        .GainOffsetter);

                // The gain audition id feeds a latch-to-momentary adaptor, and only its momentary
                // function is kept. If the id's Name is X, that function is named "MomentaryX".
                FunctionId gainAuditionToMomentaryId =
                    localAndForeignFunctionsRepository.HideFormAndPublishLine(InputSourceControlParameterId.GainAudition);

                AssignerFunction gainAuditionToMomentarySwitch =
                    new LatchToMomentarySwitch(gainAuditionToMomentaryId,
                        "Momentary" + gainAuditionToMomentaryId.Name).MomentaryAssignerFunction;

                // Links the clear-all id to the Attention controller; this object is not put into
                // the supplementary array.
                new PerRegularClearAllAttentionLedsFunction(
                    localAndForeignFunctionsRepository.HideFormAndPublishLine(InputSourceControlParameterId.ClearAllAttentionLeds),
                    (AttentionParameterController)parameterControllers[InputSourceControlParameterId.Attention]);

                IoParametersFamilyAssignerFunction familySwitchingAssignerFunction
                    = new IoParametersFamilyAssignerFunction(localAndForeignFunctionsRepository.HideFormAndPublishLine
                        (InputSourceControlParameterId.Family));

                // Ties the ownership-action id to the LocalOwnership controller taken from the
                // same dictionary.
                LocalOwnershipActionAssignerFunction localResourceOwnershipActionFunction =
                    new LocalOwnershipActionAssignerFunction(
                        localAndForeignFunctionsRepository.HideFormAndPublishLine(InputSourceControlParameterId.LocalOwnershipAction),
                        (LocalOwnershipStateParameterController)parameterControllers[InputSourceControlParameterId.LocalOwnership]);

                // ToArray forces both iterator helpers to run now, while the repository is still
                // alive, rather than after the using block has disposed it.
                AssignerFunction[] netIoMicrogainAssignerFunctions =
                    NetIoGainForwardingFunctions.CreateGainForwardingFunctions(localAndForeignFunctionsRepository.HideFormAndPublishLine).ToArray();

                AssignerFunction[] netIoMicrogainCoupledSwitches =
                    CoupledSwitchFunctions.CreateCoupledSwitches(localAndForeignFunctionsRepository.HideFormAndPublishLine).ToArray();

                // The increment and decrement switches share one id and differ only in name, label
                // and sign: +3.0 and -3.0.
                FunctionId valueStatusFunctionId = localAndForeignFunctionsRepository.HideFormAndPublishLine(
                    InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);

                RealToDeltaSwitch nudgeIncrementSwitch =
                    new RealToDeltaSwitch(valueStatusFunctionId, "NudgeIncrement" + valueStatusFunctionId.Name,
                        new[] { "Inc" }, 3.0);

                RealToDeltaSwitch nudgeDecrementSwitch =
                    new RealToDeltaSwitch(valueStatusFunctionId, "NudgeDecrement" + valueStatusFunctionId.Name,
                        new[] { "Dec" }, -3.0);

                FunctionId gainCompStatusFunctionId = localAndForeignFunctionsRepository.HideFormAndPublishLine(
                    InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);

                // Uses the threshold table for LED colour and gives the function one short label
                // and two longer ones.
                RealToLed gainCompStatusLedFunction =
                    new RealToLed(gainCompStatusFunctionId, "LedStatus" + gainCompStatusFunctionId.Name,
                        new[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" },
                        InputSourceControlParameterControllersBuilder.gainCompensationLedThresholds, InputSourceControlParameterControllersBuilder.gainCompensationActiveLed);

                // The array holds fourteen functions in this order: family, ownership and
                // momentary; four forwarding functions; four coupled switches; then increment,
                // decrement and the LED function.
                supplementaryAssignerFunctions = Enumerables.Flatten(
                    new IEnumerable<AssignerFunction>[]
                    {
                        new AssignerFunction[] { familySwitchingAssignerFunction, localResourceOwnershipActionFunction, gainAuditionToMomentarySwitch },
                        netIoMicrogainAssignerFunctions, netIoMicrogainCoupledSwitches,
                        new AssignerFunction[] { nudgeIncrementSwitch.SwitchFunction, nudgeDecrementSwitch.SwitchFunction, gainCompStatusLedFunction.LedFunction }
                    }).ToArray();

                // Returns every controller from the repository, including those linked to each
                // other above, in the dictionary's value order.
                return parameterControllers.Values.ToArray();
            }
        }
    }

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PortsBootstrapComponent : ServerBootstrapComponent
    {
        /// <summary>
        /// The constructor is private and marked ImportingConstructor, so only the composition
        /// container creates this component and supplies the port drivers manager. All the setup
        /// happens here, so creating the component is what starts port update handling.
        /// </summary>
        [ImportingConstructor]
        private PortsBootstrapComponent(BlacklightPortDriversManager portDriversManager)
            : base()
        {
            MadiPortsSignalLockStatusListener hardwareSignalLockStatusListener = new MadiPortsSignalLockStatusListener();
            MadiPortsRedundancyController hardwareRedundancyController = new MadiPortsRedundancyController();
            
            // Assigns the new listener's and controller's handlers to the engine's MADI
            // lock-status and redundancy objects, replacing whatever was assigned there before.
            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = hardwareSignalLockStatusListener.SignalLockUpdateHandler;
            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = hardwareRedundancyController.HardwareRangeRedundancyController;

            BlacklightDeviceDetectionAnnouncer blacklightDeviceDetectionAnnouncer =
                BlacklightDeviceDetectionAnnouncer.Instance;

            // The announcer gets its target before the update handler is built and started, so it
            // already has somewhere to report status changes when updates begin.
            blacklightDeviceDetectionAnnouncer
                .SetHardwareStatusChangeAnnouncer(AudioEngine.Instance
                    .BlacklightStatusPushHandler);

            BlacklightPortUpdatesHandler blacklightPortUpdatesHandler = new BlacklightPortUpdatesHandler(portDriversManager, blacklightDeviceDetectionAnnouncer);

            blacklightPortUpdatesHandler
                .StartHandlingUpdates();

            BlacklightBridgeAutoAssociation blacklightBridgeAutoAssociation
                = new BlacklightBridgeAutoAssociation(new BlacklightBridgeConnectedDeviceDetectionMonitor());

            // The expansion monitor receives the engine's connected-device announcer, while the
            // bridge monitor above is created with no arguments.
            LiveDanteExpansionAutoAssociation liveDanteExpansionAutoAssociation =
                new LiveDanteExpansionAutoAssociation(
                    new LiveDanteExpansionConnectedDeviceDetectionMonitor(AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
        }
    }
}
