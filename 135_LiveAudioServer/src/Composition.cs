/*
 * Collects the parts that the audio server's MEF container composes. One part builds the parameter
 * controllers and extra assigner functions for an input source control section. Bootstrap parts do
 * all their work in their constructors, so it runs when the container creates them: they hook MADI
 * and Blacklight status handlers into `AudioEngine.Instance`, close MADI range registration, and
 * map I/O availability onto connection-status setters whenever the system model is applied.
 * Smaller parts provide the master host name, a shared command level, and numbered name functions
 * for MADI port domains. The shared state lives in singletons: `AudioEngine.Instance`,
 * `Assigner.TheAssigner`, `SystemModel` and `SystemCapabilitiesManager`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.IO;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.AudioServer.ProcessingBlockLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.GenericControl;
using PRIRORA.Blacklight.GenericControl.Diagnostics;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleIO.Control;
using PRIRORA.ConsoleIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.LocalIO;
using PRIRORA.Madi.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.GenericControl;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    /// <summary>
    /// Builds the section's parameter controllers and the assigner functions that sit beside them.
    /// It reports the display table and the compensated gain function name from static data.
    /// </summary>
    [Export(typeof(IBuildsInputSourceControlSectionParameterControllers))]
    internal sealed class InputSourceControlSectionBuilder : IBuildsInputSourceControlSectionParameterControllers
    {
        /// <summary>
        /// Passed with the trim table to the gain compensation status LED. It flashes red, with Off
        /// as its second colour.
        /// </summary>
        private static readonly LedValueEventArgs defaultGainCompensationLed = new LedValueEventArgs(
            LedStatus.Flashing,
            LedColourType.Red,
            LedColourType.Off);

        /// <summary>
        /// `SortedDictionary` keeps these keys in ascending order, 0.0 then 1e-06. The table is
        /// handed to the compensation status `RealToLed` together with the default LED above.
        /// </summary>
        private static readonly SortedDictionary<double, LedValueEventArgs> gainCompensationLedsByTrim = new SortedDictionary
             <double, LedValueEventArgs>
        {
            { 0.0, LedValueEventArgs.Off },

            { 1e-06, new LedValueEventArgs(LedStatus.Flashing, LedColourType.Yellow, LedColourType.Off) }
        };

        /// <summary>
        /// Computed once when the type initialises; `CompensatedGainFunctionName` returns this
        /// cached string.
        /// </summary>
        private static readonly string compensatedGainFunctionName = EmulatorTableBuilderType.RebuildOutline(
            ConnectionProviderBuilderType.AchievedGain);

        /// <summary>
        /// A static constructor runs once, before the type is first used. Both `Init` calls,
        /// channel first and talkback second, therefore finish before any builder member runs.
        /// </summary>
        static InputSourceControlSectionBuilder()
        {
            ChannelAdcParameterSchemeConversion.Init();
            TalkbackChannelAdcParameterSchemeConversion.Init();
        }

        public Dictionary<string, DisplayAs> DisplayAsByFunctionNameStem
        {
            get
            {
                return EmulatorTableBuilderType.ReduceBuilder;
            }
        }

        public string CompensatedGainFunctionName
        {
            get
            {
                return compensatedGainFunctionName;
            }
        }

        /// <summary>
        /// Gets every function ID and controller from one factory and links the gain controller to
        /// the gain offset controller's offsetter. It then wraps IDs in switch, LED and action
        /// functions. The controllers are returned, and all extra functions come back flattened
        /// through `supplementaryAssignerFunctions`.
        /// </summary>
        public ParameterController[] BuildParameterControllers(
            Func<string, FunctionId> buildIdFromName,
            AutoSection autoSection,
            out AssignerFunction[] supplementaryAssignerFunctions)
        {
            // The locals are declared up front with default values and assigned only inside the
            // `using` block, so they can be read after the factory is disposed.
            var parameterControllersByParamName = default(Dictionary<ConnectionProviderBuilderType, ParameterController>);
            var gainAuditionId = default(FunctionId);
            var momentaryAssignerFunction = default(AssignerFunction);
            var familyFunction = default(IoParametersFamilyAssignerFunction);
            var localOwnershipActionFunction = default(LocalOwnershipActionAssignerFunction);
            var assignerFunctions = default(AssignerFunction[]);
            var moreAssignerFunctions = default(AssignerFunction[]);
            var compensationPointId = default(FunctionId);
            var nudgeIncrement = default(RealToDeltaSwitch);
            var nudgeDecrement = default(RealToDeltaSwitch);
            var compensatingTrimId = default(FunctionId);
            var compensationStatusLed = default(RealToLed);
            var assignerFunctionGroups = default(List<AssignerFunction[]>);
            var parameterControllers = default(ParameterController[]);

            // The factory is disposed when this block ends. Every ID and controller must therefore
            // be fetched from it inside the block.
            using (var controllerFactory = new DeviceQueueBuilderType(
                buildIdFromName,
                autoSection))
            {
                // Keyed by `ConnectionProviderBuilderType`. The casts below assume that the Gain,
                // GainOffset, Attention and LocalOwnership entries exist with those exact
                // controller types. A missing key throws `KeyNotFoundException` and a different
                // type throws `InvalidCastException`.
                parameterControllersByParamName = controllerFactory.InsertPathAndClearCommand();

                ((AnalogueGainParameterController)parameterControllersByParamName[ConnectionProviderBuilderType.Gain])
                  .AttachGainOffsetter(
                      ((GainOffsetParameterController)parameterControllersByParamName[ConnectionProviderBuilderType
                          .GainOffset]).GainOffsetter);

                gainAuditionId = controllerFactory.QuoteOptionsAndClearCommand(
                    ConnectionProviderBuilderType.GainAudition);

                // Only the momentary function is kept. Its name is "Momentary" followed by the
                // audition ID's name, so an ID named X gives "MomentaryX".
                momentaryAssignerFunction = new LatchToMomentarySwitch(
                    gainAuditionId,
                    "Momentary" + gainAuditionId.Name).MomentaryAssignerFunction;

                new PerRegularClearAllAttentionLedsFunction(
                    controllerFactory.QuoteOptionsAndClearCommand(
                        ConnectionProviderBuilderType.ClearAllAttentionLeds),
                    (AttentionParameterController)parameterControllersByParamName[ConnectionProviderBuilderType
                        .Attention]);

                familyFunction = new IoParametersFamilyAssignerFunction(
                    controllerFactory.QuoteOptionsAndClearCommand(ConnectionProviderBuilderType.Family));

                localOwnershipActionFunction = new LocalOwnershipActionAssignerFunction(
                    controllerFactory.QuoteOptionsAndClearCommand(ConnectionProviderBuilderType.LocalOwnershipAction),
                    (LocalOwnershipStateParameterController)parameterControllersByParamName[ConnectionProviderBuilderType
                        .LocalOwnership]);

                // The factory's ID method is passed in as a delegate so these helpers can request
                // their own IDs. `ToArray` forces the enumeration here, while the factory is still
                // alive, rather than after disposal.
                assignerFunctions = RegistryFactoryBuilderType.SearchDevice(
                    controllerFactory.QuoteOptionsAndClearCommand).ToArray();

                moreAssignerFunctions = DiskStreamBuilderType.AllocateTemplate(
                    controllerFactory.QuoteOptionsAndClearCommand).ToArray();

                // One ID feeds both nudge switches, so they step the same compensation point
                // value.
                compensationPointId = controllerFactory.QuoteOptionsAndClearCommand(
                    ConnectionProviderBuilderType.ActiveNetIoGainCompensationPoint);

                // Steps by +3.0 under the short name "Inc"; the matching switch below steps by
                // -3.0 under "Dec".
                nudgeIncrement = new RealToDeltaSwitch(
                    compensationPointId,
                    "NudgeIncrement" + compensationPointId.Name,
                    new[] { "Inc" },
                    3.0);

                nudgeDecrement = new RealToDeltaSwitch(
                    compensationPointId,
                    "NudgeDecrement" + compensationPointId.Name,
                    new[] { "Dec" },
                    -3.0);

                // The status LED follows this trim ID, not the compensation point that the nudges
                // change.
                compensatingTrimId = controllerFactory.QuoteOptionsAndClearCommand(
                    ConnectionProviderBuilderType.ActiveNetIoGainCompensatingTrim);

                // Shows the trim through `gainCompensationLedsByTrim`, with
                // `defaultGainCompensationLed` as the extra argument. It carries three name
                // variants of decreasing brevity.
                compensationStatusLed = new RealToLed(
                    compensatingTrimId,
                    "LedStatus" + compensatingTrimId.Name,
                    new[] { "GCSt", "Gain Comp Status", "Gain Compensation Status" },
                    gainCompensationLedsByTrim,
                    defaultGainCompensationLed);

                // Four groups in a fixed order: family, ownership and momentary first, then the
                // two generated arrays, then both nudges and the status LED.
                assignerFunctionGroups = new List<AssignerFunction[]>
                {
                    new AssignerFunction[]
                    {
                        familyFunction,
                        localOwnershipActionFunction,
                        momentaryAssignerFunction
                    },
                    assignerFunctions,
                    moreAssignerFunctions,
                    new[]
                    {
                        nudgeIncrement.SwitchFunction, nudgeDecrement.SwitchFunction,
                        compensationStatusLed.LedFunction
                    }
                };

                // Flattening keeps the group order. With n and m generated functions, the output
                // holds 3 + n + m + 3 functions.
                supplementaryAssignerFunctions = assignerFunctionGroups.Flatten().ToArray();

                // Every controller the factory produced is returned, including those the casts
                // above used.
                parameterControllers = parameterControllersByParamName.Values.ToArray();
            }

            return parameterControllers;
        }
    }

    /// <summary>
    /// Has no members besides its constructor; constructing it is the whole effect.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class HardwarePortStatusBootstrapper : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private HardwarePortStatusBootstrapper(
            MadiPortsSignalLockStatusListener MadiPortsSignalLockStatusListeners,
            MadiPortsRedundancyController MadiPortsRedundancyController,
            BlacklightPortUpdatesHandler blacklightPortUpdatesHandler,
            BlacklightDeviceDetectionAnnouncer blacklightDeviceDetectionAnnouncer)
        {
            // Installs the listener's and controller's handlers on the engine singleton, replacing
            // whatever handlers were there before.
            AudioEngine.Instance.MadiPortsLockStatus.HardwareRangeSignalLockUpdateHandler = MadiPortsSignalLockStatusListeners
                .SignalLockUpdateHandler;
            AudioEngine.Instance.MadiPortsRedundancyControl.HardwareRangeRedundancyController =
                MadiPortsRedundancyController.HardwareRangeRedundancyController;
            // The cast throws `InvalidCastException` if the engine's push handler does not
            // implement `IAnnouncesBlacklightHardwareStatusChanges`.
            blacklightDeviceDetectionAnnouncer.SetHardwareStatusChangeAnnouncer(
                (IAnnouncesBlacklightHardwareStatusChanges)AudioEngine.Instance.BlacklightStatusPushHandler);

            // Started last, after the announcer and the MADI handlers are in place.
            blacklightPortUpdatesHandler.StartHandlingUpdates();
        }
    }

    /// <summary>
    /// The `Shared` policy makes the container hand out one instance to every importer.
    /// </summary>
    [Export(typeof(IProvidesLocalHostName))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class MasterLocalHostNameProvider : LocalHostNameProvider
    {
        /// <summary>
        /// Resolves the name service once, during construction; the base class receives null if the
        /// master connectivity was absent then.
        /// </summary>
        [ImportingConstructor]
        private MasterLocalHostNameProvider()
            : base(MasterNameService)
        {
        }

        /// <summary>
        /// Casts `Assigner.TheAssigner` to `EmulatorOptionsBuilderType`. Any other assigner type
        /// throws `InvalidCastException`.
        /// </summary>
        private static ServerNameService MasterNameService
        {
            get
            {
                var masterConnectivityFunctions = ((EmulatorOptionsBuilderType)Assigner.TheAssigner).MasterConnectivity;
                // Having no master connectivity is not an error here; null is returned instead.
                if (masterConnectivityFunctions == null)
                {
                    return null;
                }

                return masterConnectivityFunctions.NameService;
            }
        }
    }

    internal static class MadiPortDomainNames
    {
        /// <summary>
        /// A null driver is ignored, so no functions are created for it.
        /// </summary>
        public static void CreateDomainNameFunctions(MainDspCorePrimaryMadiPortDriver portDriver)
        {
            if (portDriver == null)
            {
                return;
            }

            // All of the driver's domain name functions share these three arguments; they differ
            // only in their name.
            AssignerRegularity regularity;
            int regular;
            int subRegular;
            portDriver.GetAssignerFunctionArguments(
                out regularity,
                out regular,
                out subRegular);

            // Inputs and outputs are numbered separately, each starting at 1. This gives IDs such
            // as "Input Name 1" and "Output Name 1".
            CreateNumberedDomainNameFunctions(
                portDriver.MadiPortNetDomains.NumberedInputDomains,
                number => new FunctionId(string.Concat("Input Name ", number), regularity, regular, subRegular));
            CreateNumberedDomainNameFunctions(
                portDriver.MadiPortNetDomains.NumberedOutputDomains,
                number => new FunctionId(string.Concat("Output Name ", number), regularity, regular, subRegular));
        }

        private static void CreateNumberedDomainNameFunctions(
            IEnumerable<Domain> domains,
            Func<int, FunctionId> buildFunctionId)
        {
            // Pairs each domain with its 1-based position. The third domain gets number 3, the ID
            // "Input Name 3" or "Output Name 3", and the text "3".
            foreach (var numberedDomain in domains.Select(
                (domain, index) => new { domain, number = index + 1 }))
            {
                var functionId = buildFunctionId.Invoke(numberedDomain.number);
                // `CultureInfo.InvariantCulture` keeps the numeric label free of culture-specific
                // digit formatting.
                var domainNameFunction = new DomainNameFunction(
                    functionId,
                    numberedDomain.number.ToString(CultureInfo.InvariantCulture));

                domainNameFunction.Domain = numberedDomain.domain;
                // Called with static-method syntax, although it is declared as an extension
                // method.
                domainNameFunction.IsUserConfigurable = IsUserConfigurable(functionId);
            }
        }

        /// <summary>
        /// MADI and Blacklight IDs are fixed, while every other regularity, Local included, is left
        /// configurable.
        /// </summary>
        private static bool IsUserConfigurable(this FunctionId functionId)
        {
            switch (functionId.Regularity)
            {
                case AssignerRegularity.Madi:
                case AssignerRegularity.Blacklight:
                {
                    return false;
                }

                default:
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// A nested private part; MEF still discovers it through the `Export` attribute and hands
        /// each port to `CreateDomainNameFunctions`.
        /// </summary>
        [Export(typeof(IControlsMadiPorts))]
        private class MadiPortsController : IControlsMadiPorts
        {
            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver portDriver)
            {
                CreateDomainNameFunctions(portDriver);
            }
        }
    }

    /// <summary>
    /// Exported under two contracts with a shared policy, so both imports resolve to one instance
    /// with one command level.
    /// </summary>
    [Export(typeof(IProvidesCmdLevel))]
    [Export(typeof(IProvidesBlacklightCmdLevel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class IoCmdLevelProvider : IProvidesCmdLevel, IProvidesBlacklightCmdLevel
    {
        private readonly PRIRORA.CmdInterp.CmdLevel cmdLevel;

        [ImportingConstructor]
        private IoCmdLevelProvider(
            IoCommandLevel ioCommandLevel)
        {
            // Captured once at construction; later changes to `ioCommandLevel` are not followed.
            this.cmdLevel = ioCommandLevel.CmdLevel;
        }

        PRIRORA.CmdInterp.CmdLevel IProvidesCmdLevel.CmdLevel
        {
            get
            {
                return cmdLevel;
            }
        }

        PRIRORA.CmdInterp.CmdLevel IProvidesBlacklightCmdLevel.CmdLevel
        {
            get
            {
                return cmdLevel;
            }
        }
    }

    /// <summary>
    /// Its only effect is the call in the constructor, made when the container composes bootstrap
    /// parts.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class MadiPortRangeRegistrationCloser : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private MadiPortRangeRegistrationCloser(
            DeviceManager deviceManager)
        {
            // Closes registration on the driver collection that the `DeviceManager` holds.
            deviceManager.MadiPortRangeDrivers.CloseRegistration();
        }
    }

    /// <summary>
    /// Reacts to the current system model by reconfiguring I/O names and port associations, then
    /// setting each regular's connection status.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class IoAvailabilityModelMonitor : ModelMonitor, IServerBootstrapComponent
    {
        private InternalIODriver internalIODriver;

        /// <summary>
        /// The fixed order is Local, Madi, Blacklight, and each value matches a case in
        /// `GetConnectionStatusSetter`.
        /// </summary>
        public static IEnumerable<AssignerRegularity> ConfigurableRegularities
        {
            get
            {
                yield return AssignerRegularity.Local;
                yield return AssignerRegularity.Madi;
                yield return AssignerRegularity.Blacklight;
            }
        }

        /// <summary>
        /// Set by MEF through property import after the instance is constructed; it must be
        /// assigned before the model configuration runs.
        /// </summary>
        [Import]
        private InternalIODriver InternalIODriver
        {
            get
            {
                return internalIODriver;
            }

            set
            {
                internalIODriver = value;
            }
        }

        /// <summary>
        /// Looked up afresh on every access through `GetGlobalIOController`, as is the Blacklight
        /// controller below.
        /// </summary>
        private GlobalMadiBufferCardsController MadiBufferCardsController
        {
            get
            {
                return GetGlobalIOController<GlobalMadiBufferCardsController>();
            }
        }

        private GlobalMadiOnBlacklightController MadiOnBlacklightController
        {
            get
            {
                return GetGlobalIOController<GlobalMadiOnBlacklightController>();
            }
        }

        /// <summary>
        /// `Unknown` changes nothing. L200 and L300 pass false, while L500 and L500Plus pass true,
        /// to the same three calls. Each case then applies its own availability table. Any other
        /// model throws `ArgumentOutOfRangeException`.
        /// </summary>
        protected override void UpdateConfigurationAccordingToModel()
        {
            switch (Singleton<SystemModel>.Instance.CurrentModel)
            {
                case Model.Unknown:
                {
                    return;
                }

                case Model.L200:
                {
                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);

                    ApplyIoAvailability(
                        Singleton<SystemCapabilitiesManager>.Instance.L200IOAvailability);
                    return;
                }

                case Model.L300:
                {
                    InternalIODriver.RefreshIONames(false);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(false);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(false);

                    ApplyIoAvailability(
                        Singleton<SystemCapabilitiesManager>.Instance.L300IOAvailability);
                    return;
                }

                case Model.L500:
                {
                    InternalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);

                    ApplyIoAvailability(
                        Singleton<SystemCapabilitiesManager>.Instance.L500IOAvailability);
                    return;
                }

                case Model.L500Plus:
                {
                    InternalIODriver.RefreshIONames(true);
                    MadiBufferCardsController.ConfigureAssociationsBetweenPortsAndHostRanges(true);
                    MadiOnBlacklightController.ConfigureAssociationsBetweenPortsAndHostRanges(true);

                    ApplyIoAvailability(
                        Singleton<SystemCapabilitiesManager>.Instance.L500PlusIOAvailability);
                    return;
                }

                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// For each configurable regularity, every regular is looked up in the table and written
        /// through that regularity's setter.
        /// </summary>
        private void ApplyIoAvailability(IoAvailability ioAvailability)
        {
            foreach (var assignerRegularity in ConfigurableRegularities)
            {
                var connectionStatusSetter = GetConnectionStatusSetter(assignerRegularity);

                foreach (var num in assignerRegularity.AllRegulars())
                {
                    var flag = ioAvailability.GetAvailability(assignerRegularity, num);
                    // The setter is indexed from zero while regulars start at 1, so regular 1 sets
                    // index 0 and regular 4 sets index 3.
                    connectionStatusSetter.SetConnectionStatus(num - 1, flag);
                }
            }
        }

        /// <summary>
        /// Public, so callers outside the model update can reach the same setters. Any regularity
        /// outside Local, Madi and Blacklight throws `ArgumentException`.
        /// </summary>
        public ISetsConnectionStatus<int> GetConnectionStatusSetter(AssignerRegularity regularity)
        {
            var assignerRegularity = regularity;
            switch (assignerRegularity)
            {
                case AssignerRegularity.Local:
                    return InternalIODriver;
                case AssignerRegularity.Madi:
                    return MadiBufferCardsController;
                case AssignerRegularity.Blacklight:
                    return MadiOnBlacklightController;
                default:
                    throw new ArgumentException("Invalid regularity", "regularity");
            }
        }
    }
}
