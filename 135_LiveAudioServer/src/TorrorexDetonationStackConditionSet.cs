/*
 * Wires live audio server startup and the input-source control functions. HideEmulator registers a
 * local host provider and a route name generator, initialises the core component importers with
 * factory lambdas, and registers a builder for Dante expansion MADI resources.
 * AssemblySiteConditionSet is exported through MEF and builds the parameter controllers while a
 * ConditionAttributeConditionSet is in scope. It also calls SolutionLayoutConditionSet and
 * ToolbarSetConditionSet, each of which pairs a public function id with a condition function, an
 * index selector and an array of target ids. PluginManagerConditionSet is an exported bootstrap
 * component whose constructor hooks MADI port handlers and Blacklight and Dante expansion device
 * detection into the audio engine.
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
using PRIRORA.UtilsLib.Composition;
using NetworkCoreComponents = PRIRORA.TempestDante.Construction;
using IoDeviceCoreComponents = PRIRORA.TempestDante.IODevice.Construction;

namespace LiveAudioServer
{

    internal static class TreeNodeSerializerConditionSet
    {
        /// <summary>
        /// The importer is initialised before its GlobalTagsRegistry is initialised. The factory
        /// arguments are lambdas, so the condition-set instances are created only when the
        /// initialisers invoke them, not during this call.
        /// </summary>
        internal static void HideEmulator()
        {
            Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new ServerTypeConditionSet());

            RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());

            CoreComponentsImporter.Initialise();
            CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());
            NetworkCoreComponents.CoreComponentsInitialiser.Init(
                new NetworkCoreComponents.CoreComponentsInitialiserFactories(() => new EmulatorSerializerConditionSet()));
            IoDeviceCoreComponents.CoreComponentsInitialiser.Init(
                new IoDeviceCoreComponents.CoreComponentsInitialiserFactories(() => new ActionCollectionConditionSet(), () => new ActionStackConditionSet(), () => new ToolbarStreamConditionSet()));

            // Only the lambda is registered here. The connector indices array and the AudioEngine
            // members are read each time the builder runs, so every build gets a fresh ToArray
            // snapshot of the current indices.
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new QueueConditionSet(
                AudioEngine.DanteMadiConnectorIndices.ToArray(), 
                ConsoleSampleRateStatus.Instance,
                AudioEngine.Instance.DanteBrooklynSrcController,
                AudioEngine.Instance.DanteSampleRatePushHandler));
        }
    }

    /// <summary>
    /// Maps a device origin to a grouping id. Live and LiveMirror share one group, Hardcoded falls
    /// back to the default grouping id, Unknown throws NotSupportedException, and any other enum
    /// value throws ArgumentOutOfRangeException.
    /// </summary>
    internal sealed class ToolbarStreamConditionSet : IProvidesGroupingIds
    {
        /// <summary>
        /// One static instance, returned for both Live and LiveMirror devices.
        /// </summary>
        private static readonly GroupingID ConfiguredNetworkIoGroupingId = new GroupingID("Configured Network IO");

        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
            switch (deviceOrigin)
            {
                case DeviceOrigin.Unknown:
                    throw new NotSupportedException("Unknown device origin is not supported");

                case DeviceOrigin.Live:
                case DeviceOrigin.LiveMirror:
                    return ConfiguredNetworkIoGroupingId;

                case DeviceOrigin.Hardcoded:
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;

                default:
                    throw new ArgumentOutOfRangeException("deviceOrigin");
            }
        }
    }

    internal sealed class SolutionLayoutConditionSet
    {
        /// <summary>
        /// The 0 and 1 here match the two positions of each two-entry target array in
        /// _conditionalPublicFunctionIds.
        /// </summary>
        private static readonly Dictionary<Families, int> _networkIoIndices = new Dictionary<Families, int>
        {
            { Families.Madi, 0 },
            { Families.Dante, 1 },
        };

        private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> _conditionalPublicFunctionIds = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
        {
            // Explicit notation is more readable in this instance

            {
                InputSourceControlParameterId.ActiveGain,
                new[] { InputSourceControlParameterId.Gain, InputSourceControlParameterId.ActiveNetIoGain}
            },
            {
                InputSourceControlParameterId.ActivePad,
                new[] { InputSourceControlParameterId.Pad, InputSourceControlParameterId.NetIoPad}
            },
            {
                InputSourceControlParameterId.ActiveHighGainSensitivity,
                new[] { InputSourceControlParameterId.HighSensitivity, InputSourceControlParameterId.NetIoAnalogueMicInputMode }
            },
            {
                InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking,
                new[] { InputSourceControlParameterId.HpfIn, InputSourceControlParameterId.LimiterIn}
            },
        };

        /// <summary>
        /// Index selector for the family menu's event args. For example, Dante gives 1 and Madi
        /// gives 0. Any family that is not in the map also gives 0, the same result as Madi.
        /// </summary>
        private static int GetNetworkIoIndex(EnumValueEventArgs<Families> args)
        {
            return _networkIoIndices.TryGetValueOrDefault(args.EnumValue, 0);
        }

        /// <summary>
        /// This is a lazy iterator, so buildIdFromId is not called until the result is enumerated,
        /// and it is called again on every enumeration. It yields one forwarding function per
        /// dictionary entry (four here). Each public id is conditioned on the parameter family menu
        /// and paired with its two target ids, built through the same delegate.
        /// </summary>
        public static IEnumerable<AssignerFunction> AttachDialog(Func<InputSourceControlParameterId, FunctionId> buildIdFromId)
        {
            foreach (var kvp in _conditionalPublicFunctionIds)
            {
                var publicFunctionId = buildIdFromId(kvp.Key);
                var conditionalFunctionIds = kvp.Value.Select(buildIdFromId).ToArray();

                // The generic argument matches the family menu's events, which carry a Families
                // enum value and are fed to GetNetworkIoIndex.
                yield return new FunctionForwardingAssignerFunction<EnumValueEventArgs<Families>>
                (
                    publicFunctionId,
                    StandardFunctionIds.ParameterFamilyMenu,
                    AssignerFunctionLocation.Local,
                    GetNetworkIoIndex,
                    AssignerFunctionLocation.Local,
                    conditionalFunctionIds
                );
            }
        }
    }

    internal sealed class ToolbarSetConditionSet
    {
        /// <summary>
        /// Each public "Active" net IO id maps to a Line variant at position 0 and a Mic variant at
        /// position 1. The selector in PublishAssistant chooses between these two positions.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> _conditionalPublicIdToPlatformIds = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
        {
            // Explicit notation is more readable in this instance

            {
                InputSourceControlParameterId.ActiveNetIoGain,
                new[] { InputSourceControlParameterId.NetIoLineGain, InputSourceControlParameterId.NetIoMicGain }
            },
            {
                InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
                new[] { InputSourceControlParameterId.NetIoLineGainCompensationPoint, InputSourceControlParameterId.NetIoMicGainCompensationPoint }
            },
            {
                InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim,
                new[] { InputSourceControlParameterId.NetIoLineGainCompensatingTrim, InputSourceControlParameterId.NetIoMicGainCompensatingTrim }
            },
            {
                InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
                new[] { InputSourceControlParameterId.ResetNetIoLineGainCompensation, InputSourceControlParameterId.ResetNetIoMicGainCompensation }
            },
        };

        /// <summary>
        /// This is also a lazy iterator. The condition id and selector below are created on the
        /// first MoveNext, not when PublishAssistant is called.
        /// </summary>
        public static IEnumerable<AssignerFunction> PublishAssistant(Func<InputSourceControlParameterId, FunctionId> buildIdFromId)
        {
            // Every forwarder yielded here shares this one condition function, the analogue mic
            // input mode. They also share the single selector instance built below.
            var conditionFunctionId = buildIdFromId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
            var conditionChoiceSelector = new FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex(e =>
            {
                // Only LedStatus.On gives 1, which is the Mic entry in each array. Every other
                // status gives 0, the Line entry.
                return e.LedStatus == LedStatus.On ? 1 : 0;
            });

            foreach (var kvp in _conditionalPublicIdToPlatformIds)
            {
                var publicFunctionId = buildIdFromId(kvp.Key);
                var conditionalFunctionIds = kvp.Value.Select(buildIdFromId).ToArray();

                yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>
                (
                    publicFunctionId,
                    conditionFunctionId,
                    AssignerFunctionLocation.Local,
                    conditionChoiceSelector,
                    AssignerFunctionLocation.Local,
                    conditionalFunctionIds
                );
            }
        }
    }

    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class AssemblySiteConditionSet : IBuildsInputSourceControlSectionParameterControllers
    {
        private static readonly LedValueEventArgs EnabledLed = LedValueEventArgs.Create(LedStatus.On, LedColourType.Green, LedColourType.Unknown);

        /// <summary>
        /// The SortedDictionary keeps its keys ascending, so the entries are ordered 0.0 then
        /// 1e-06. The second key sits just above zero and separates a zero trim from any positive
        /// one.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> ColourMap = new SortedDictionary<double, LedValueEventArgs>
        {
            {0.0, LedValueEventArgs.Off},
            {1e-06, LedValueEventArgs.Create(LedStatus.On, LedColourType.Blue, LedColourType.Unknown)},
        };

        /// <summary>
        /// These names are computed once, during type initialisation, from DeleteStore. The name
        /// properties below then return them unchanged.
        /// </summary>
        private static readonly string MetadataFunctionName_AchievedGain = ConditionContextConditionSet.DeleteStore(InputSourceControlParameterId.AchievedGain);
        private static readonly string MetadataFunctionName_NetIoMicGain = ConditionContextConditionSet.DeleteStore(InputSourceControlParameterId.NetIoMicGain);
        private static readonly string MetadataFunctionName_NetIoMicGainCompPoint = ConditionContextConditionSet.DeleteStore(InputSourceControlParameterId.NetIoMicGainCompensationPoint);
        private static readonly string MetadataFunctionName_NetIoMicPad = ConditionContextConditionSet.DeleteStore(InputSourceControlParameterId.NetIoPad);
        private static readonly string MetadataFunctionName_NetIoMicPadAmount = ConditionContextConditionSet.DeleteStore(InputSourceControlParameterId.NetIoPadAmount);
        private static readonly string MetadataFunctionName_NetIoMicAutoPad = ConditionContextConditionSet.DeleteStore(InputSourceControlParameterId.NetIoAutoPadEngage);

        /// <summary>
        /// Because the type has an explicit static constructor, the static field initialisers above
        /// run first, before these two Init calls.
        /// </summary>
        static AssemblySiteConditionSet()
        {
            ChannelAdcParameterSchemeConversion.Init();
            TalkbackChannelAdcParameterSchemeConversion.Init();
        }

        public HashSet<string> FunctionNameStems
        {
            // Delegates to ConditionContextConditionSet's AttachDialog set.
            get { return ConditionContextConditionSet.AttachDialog; }
        }

        public string CompensatedGainFunctionName
        {
            get { return MetadataFunctionName_AchievedGain; }
        }

        public string NetIoMicGainFunctionName
        {
            get { return MetadataFunctionName_NetIoMicGain; }
        }

        public string NetIoMicGainCompPointFunctionName
        {
            get { return MetadataFunctionName_NetIoMicGainCompPoint; }
        }

        public string NetIoPadFunctionName
        {
            get { return MetadataFunctionName_NetIoMicPad; }
        }

        public string NetIoPadAmountFunctionName
        {
            get { return MetadataFunctionName_NetIoMicPadAmount; }
        }

        public string NetIoAutoPadFunctionName
        {
            get { return MetadataFunctionName_NetIoMicAutoPad; }
        }

        /// <summary>
        /// The condition set is disposed when the using block ends. Every function id and assigner
        /// function is therefore built inside the block, and the two lazy sequences are forced with
        /// ToArray before returning. Controllers come from TogglePageAndPublishAssistant. Further
        /// ids come from OrderWindowAndPublishAssistant and are turned into the extra assigner
        /// functions returned through the out parameter.
        /// </summary>
        public ParameterController[] BuildParameterControllers(Func<string, FunctionId> buildIdFromName, AutoSection autoSection, out AssignerFunction[] supplementaryAssignerFunctions)
        {
            using (var conditionSet = new ConditionAttributeConditionSet(buildIdFromName, autoSection))
            {
                // Get all parameter controllers
                var parameterControllers = conditionSet.TogglePageAndPublishAssistant();

                // These explicit casts throw InvalidCastException if the controller stored under
                // Gain or GainOffset is not of the expected type.
                var analogueGainController = (AnalogueGainParameterController)parameterControllers[InputSourceControlParameterId.Gain];
                var gainOffsetController = (GainOffsetParameterController)parameterControllers[InputSourceControlParameterId.GainOffset];

                // Setup analogue gain
                analogueGainController.AttachGainOffsetter(gainOffsetController.GainOffsetter);

                // Setup Audition Switch
                var auditionSwitchFunctionId = conditionSet.OrderWindowAndPublishAssistant(InputSourceControlParameterId.GainAudition);
                // Only the momentary side of the latch wrapper is kept. Its name is "Momentary"
                // followed by the audition function's name.
                AssignerFunction momentaryAuditionSwitch = new LatchToMomentarySwitch(auditionSwitchFunctionId, "Momentary" + auditionSwitchFunctionId.Name).MomentaryAssignerFunction;

                // Setup clear all attention LEDs
                var clearAllAttentionLedsFunctionId = conditionSet.OrderWindowAndPublishAssistant(InputSourceControlParameterId.ClearAllAttentionLeds);
                new PerRegularClearAllAttentionLedsFunction(clearAllAttentionLedsFunctionId, (AttentionParameterController)parameterControllers[InputSourceControlParameterId.Attention]);

                // Setup Networked IO parameter family menu
                var networkedIoParameterFamilyMenuFunctionId = conditionSet.OrderWindowAndPublishAssistant(InputSourceControlParameterId.Family);
                var networkedIoParameterFamilyAssignerFunction = new IoParametersFamilyAssignerFunction(networkedIoParameterFamilyMenuFunctionId);

                // Setup IO parameter local ownership action menu
                var ioParameterLocalOwnershipActionFunctionId = conditionSet.OrderWindowAndPublishAssistant(InputSourceControlParameterId.LocalOwnershipAction);
                var ioParameterLocalOwnershipActionAssignerFunction = new LocalOwnershipActionAssignerFunction(ioParameterLocalOwnershipActionFunctionId, (LocalOwnershipStateParameterController)parameterControllers[InputSourceControlParameterId.LocalOwnership]);

                // ToArray runs both iterators now, while conditionSet is still alive. Each
                // iterator calls OrderWindowAndPublishAssistant for every public and target id it
                // uses.
                var toolbarSetAssignerFunctions = ToolbarSetConditionSet.PublishAssistant(conditionSet.OrderWindowAndPublishAssistant).ToArray();
                var solutionLayoutAssignerFunctions = SolutionLayoutConditionSet.AttachDialog(conditionSet.OrderWindowAndPublishAssistant).ToArray();

                FunctionId networkIoGainCompensationStateFunctionId = conditionSet.OrderWindowAndPublishAssistant(InputSourceControlParameterId.ActiveNetIoGainCompensationPoint);
                // Two nudge switches drive the same compensation point function, one with a step
                // of 3 and one with a step of -3. Their names are prefixed, so a function named
                // "X" yields "NudgeIncrementX" and "NudgeDecrementX".
                RealToDeltaSwitch gainCompensationIncrementSwitch = new RealToDeltaSwitch(networkIoGainCompensationStateFunctionId, "NudgeIncrement" + networkIoGainCompensationStateFunctionId.Name, new[] { "Inc" }, 3);
                RealToDeltaSwitch gainCompensationDecrementSwitch = new RealToDeltaSwitch(networkIoGainCompensationStateFunctionId, "NudgeDecrement" + networkIoGainCompensationStateFunctionId.Name, new[] { "Dec" }, -3);

                var networkioGainCompensatingTrimFunctionId = conditionSet.OrderWindowAndPublishAssistant(InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim);
                // Derives an LED function from the compensating trim value, using the short and
                // long display names given here together with ColourMap and EnabledLed.
                RealToLed gainCompensationLedMap = new RealToLed(networkioGainCompensatingTrimFunctionId, "LedStatus" + networkioGainCompensatingTrimFunctionId.Name, new[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" }, ColourMap, EnabledLed);

                // Patch the list of parameter controllers with the non-parameter controller assigner functions
                var allAssignerFunctions = new AssignerFunction[]
                {
                    networkedIoParameterFamilyAssignerFunction, ioParameterLocalOwnershipActionAssignerFunction, momentaryAuditionSwitch
                };

                // The flattened order is fixed: family menu, local ownership action and momentary
                // audition (3), then the toolbar-set forwarders (4), then the solution-layout
                // forwarders (4), then the increment, decrement and LED functions (3). That gives
                // 14 functions in total.
                supplementaryAssignerFunctions = new IEnumerable<AssignerFunction>[]
                                                 {
                                                     allAssignerFunctions,
                                                     toolbarSetAssignerFunctions,
                                                     solutionLayoutAssignerFunctions,
                                                     new AssignerFunction[]
                                                     {
                                                         gainCompensationIncrementSwitch.SwitchFunction,
                                                         gainCompensationDecrementSwitch.SwitchFunction,
                                                         gainCompensationLedMap.LedFunction
                                                     }
                                                 }.Flatten()
                                                 .ToArray();

                // Returns every controller produced by TogglePageAndPublishAssistant, including
                // the ones cast above.
                return parameterControllers.Values.ToArray();
            }
        }
    }

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PluginManagerConditionSet : ServerBootstrapComponent
    {
        /// <summary>
        /// MEF calls this private importing constructor and supplies the
        /// BlacklightPortDriversManager, so all wiring below happens while the bootstrap component
        /// is composed.
        /// </summary>
        [ImportingConstructor]
        private PluginManagerConditionSet(BlacklightPortDriversManager blacklightPortDriversManager)
        {
            var madiPortsSignalLockStatusListener = new MadiPortsSignalLockStatusListener();
            var madiPortsRedundancyController = new MadiPortsRedundancyController();

            // Assigning these properties replaces any handler or controller already set on the
            // audio engine with the ones from the new listener and controller.
            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = madiPortsSignalLockStatusListener.SignalLockUpdateHandler;
            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController = madiPortsRedundancyController.HardwareRangeRedundancyController;
            

            var blacklightDeviceDetectionAnnouncer = BlacklightDeviceDetectionAnnouncer.Instance;
            // The push handler is set before the port updates handler is created and started, so
            // the announcer already has it when update handling begins.
            blacklightDeviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(AudioEngine.Instance.BlacklightStatusPushHandler);

            var portUpdatesHandler = new BlacklightPortUpdatesHandler(blacklightPortDriversManager, blacklightDeviceDetectionAnnouncer);
            portUpdatesHandler.StartHandlingUpdates();

            new BlacklightBridgeAutoAssociation(new BlacklightBridgeConnectedDeviceDetectionMonitor());
            new LiveDanteExpansionAutoAssociation(new LiveDanteExpansionConnectedDeviceDetectionMonitor(AudioEngine.Instance.LiveDanteExpansionConnectedDeviceChangedAnnouncer));
            
        }
    }
}
