/*
 * Acts as the shared global controller for all Blacklight ports. In order, its constructor builds
 * per-port net-domain data from the IO provider's MADI connectors, has the drivers manager create
 * the port drivers from that data, wraps each driver in a primary or secondary port controller and
 * registers console commands. InitControl then creates a console-wide redundancy function and
 * initialises each port controller. FinishGlobalControllerInit raises a static event before
 * applying configured device types to the primary ports.
 */
namespace PRIRORA.Blacklight.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using global::Blacklight.GenericControl;
    using PRIRORA.CmdInterp;
    using ConsoleIO.Diagnostics;
    using BulkIO;
    using BulkIO.GenericControl;
    using Functions;
    using NetworkTypes;
    using UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(GlobalController))]
    public sealed class GlobalBlacklightController : GlobalController
    {
        private readonly BlacklightPortDriversManager portDriversManager;
        private readonly BlacklightIOProvider ioProvider;
        /// <summary>
        /// Holds one controller per port driver, in the drivers manager's order. InitCommands and
        /// the members below read it through BlacklightPortControllers, which asserts that it is
        /// set.
        /// </summary>
        private readonly BlacklightPortController[] contextSets;
        private readonly ConfiguredDeviceTypesApplier deviceTypesApplier;
        private readonly IoCommandLevel ioCommandLevel;

        [ImportingConstructor]
        private GlobalBlacklightController(BlacklightPortDriversManager portDriversManager, BlacklightIOProvider ioProvider,
                                           DeviceManager deviceManager,
                                           ConfiguredDeviceTypesApplier deviceTypesApplier)
        {
            this.portDriversManager = portDriversManager;
            // Must be assigned before the next statement, since BuildPortNetDomains reads it for
            // every port index.
            this.ioProvider = ioProvider;
            var portIndexToNetDomainData =
                    GlobalBlacklightController.PortIndices.ToDictionary(portIndex => portIndex,
                                                                        this.BuildPortNetDomains);
            // The drivers must exist before the controllers are created from them on the next
            // line.
            this.portDriversManager.CreateAllBlacklightPortDrivers(portIndexToNetDomainData);

            this.contextSets = GlobalBlacklightController.CreateContextSets(portDriversManager.AllBlacklightPortDrivers, deviceManager);
            this.deviceTypesApplier = deviceTypesApplier;
            this.ioCommandLevel = Singleton<IoCommandLevel>.Instance;
            // Runs last because the commands read the controllers and the command level assigned
            // above.
            this.InitCommands();
        }

        /// <summary>
        /// Static, so subscribers are not tied to an instance; it is raised with a null sender and
        /// empty arguments during FinishGlobalControllerInit.
        /// </summary>
        public static event EventHandler<EventArgs> FinishGlobalBlacklightControllerInit;

        private static BlacklightPortController[] CreateContextSets(IEnumerable<BlacklightPortDriver> portDrivers,
                                                      DeviceManager deviceManager)
        {
            // The local function captures deviceManager so that the driver sequence can be mapped
            // with a one-argument selector.
            return portDrivers.Select(CreateForDriver)
                              .ToArray();

            BlacklightPortController CreateForDriver(BlacklightPortDriver blacklightPortDriver)
                => GlobalBlacklightController.CreateContextSet(blacklightPortDriver, deviceManager);
        }

        private static BlacklightPortController CreateContextSet(BlacklightPortDriver portDriver, DeviceManager deviceManager)
        {
            PriroraAssert.Assert(portDriver != null);
            PriroraAssert.Assert(deviceManager != null);
            // Turns the driver's index in range into the per-card regular that picks which DSP's
            // Dante sample-rate status is read.
            var dspIndex = AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, portDriver.IndexInRange);
            if (portDriver is PrimaryBlacklightPortDriver primaryBlacklightPortDriver)
            {
                primaryBlacklightPortDriver.PeripheralSampleRateProvider =
                        new IODevice.SampleRateStatusProvider(AudioEngineLib.AudioEngine.Instance
                                                                                     .GetActiveDspBlacklightDeviceDanteSampleRateStatus(dspIndex),
                                                              "Primary Blacklight Port");

                return new PrimaryBlacklightPortController(primaryBlacklightPortDriver, deviceManager);
            }

            if (portDriver is SecondaryBlacklightPortDriver secondaryBlacklightPortDriver)
            {
                secondaryBlacklightPortDriver.PeripheralSampleRateProvider = new IODevice.SampleRateStatusProvider(
                        AudioEngineLib.AudioEngine.Instance.GetActiveDspBlacklightDeviceDanteSampleRateStatus(
                                dspIndex), "Secondary Blacklight Port");
                // The secondary controller is built without the device manager.
                return new SecondaryBlacklightPortController(secondaryBlacklightPortDriver);
            }

            // A driver that is neither primary nor secondary stops construction of the controller.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Yields 0 up to one less than the per-card maximum; for example, a maximum of 2 gives
        /// ports 0 and 1.
        /// </summary>
        private static IEnumerable<int> PortIndices
            => Enumerable.Range(0, AssignerRegularityHelper.Max(AssignerRegularity.PerBlacklightCard));

        internal IEnumerable<BlacklightPortController> BlacklightPortControllers
        {
            get
            {
                PriroraAssert.Assert(this.contextSets != null);
                return this.contextSets;
            }
        }

        private static void RaiseFinishGlobalBlacklightControllerInit()
        {
            GlobalBlacklightController.FinishGlobalBlacklightControllerInit?.Invoke(null, System.EventArgs.Empty);
        }

        private BlacklightPortNetDomains BuildPortNetDomains(int portIndex)
        {
            // Each MADI connector of the port becomes a MadiPortNetDomains tagged with its
            // zero-based position within the port, so there are at most 8 entries per port.
            return new BlacklightPortNetDomains(this.ioProvider.GetMadiConnectors(portIndex)
                                                    .Select((madiConnector, index) => new MadiPortNetDomains(madiConnector, index))
                                                    .ToArray());
        }

        public override void InitControl()
        {
            base.InitControl();

            // Creates one console-wide function with regular 0 and index 0 before the per-port
            // controllers are initialised.
            new GlobalRedundancyEnabledStateFunction(new FunctionId("GlobalRedundancyEnabledState",
                                                                    AssignerRegularity.PerConsole, 0, 0),
                                                     this.portDriversManager, true);

            foreach (var contextSet in this.BlacklightPortControllers)
            {
                contextSet.InitControl();
            }
        }

        protected override void FinishGlobalControllerInit()
        {
            base.FinishGlobalControllerInit();

            GlobalBlacklightController.RaiseFinishGlobalBlacklightControllerInit();

            // The cast yields null for secondary drivers and WhereNotNull drops them, so device
            // types are applied to primary ports only, after the event's subscribers have run.
            this.deviceTypesApplier.ApplyConfiguredDeviceTypesToPorts(
                this.BlacklightPortControllers
                    .Select(contextSet => contextSet.BlacklightPortDriver as PrimaryBlacklightPortDriver)
                    .WhereNotNull());
        }

        private void InitCommands()
        {
            // Port-mode commands exist only in the live family; the information commands below are
            // registered in every case.
            if (Options.Options.IsLiveFamily)
            {
                this.InitPortModeCommands();
            }

            new global::Blacklight.GenericControl.BlacklightPortsInformationCommands(this.ioCommandLevel.CmdLevel, this.BlacklightPortControllers);
        }

        private void InitPortModeCommands()
        {
            // Both levels hang directly under the IO command level; each command is given its own
            // level and, where it needs them, the port controllers.
            var parentLevel = this.ioCommandLevel.CmdLevel;
            var blacklightPortModeLevel = new CmdLevel("BlacklightPortMode", "Commands relating to the Configured BlacklightPortMode.");
            parentLevel.AddCmd(blacklightPortModeLevel);
            var physicalPortModeLevel = new CmdLevel("PhysicalPortMode", "Commands relating to the PhysicalPortMode.");
            parentLevel.AddCmd(physicalPortModeLevel);

            new ListBlacklightPortModesCommand(blacklightPortModeLevel);
            new ListConfiguredBlacklightPortModesCommand(blacklightPortModeLevel, this.BlacklightPortControllers);
            new SetConfiguredBlacklightPortModeCommand(blacklightPortModeLevel, this.BlacklightPortControllers);
            new ListPhysicalPortModesCommand(physicalPortModeLevel);
            new ListConfiguredPhysicalPortModesCommand(physicalPortModeLevel, this.BlacklightPortControllers);
            new SetConfiguredPhysicalPortModeCommand(physicalPortModeLevel, this.BlacklightPortControllers);
        }
    }
}
