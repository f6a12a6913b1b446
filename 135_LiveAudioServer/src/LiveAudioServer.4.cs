using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using ServerBootstrapComponent = PRIRORA.UtilsLib.Composition.IServerBootstrapComponent;

namespace LiveAudioServer
{
    /// <summary>
    /// A component that runs at server boot time, which indirectly restricts the channel count for
    /// <see cref="DanteExpansionMadiDriver"/>.
    /// </summary>
    /// <remarks>
    /// This is only functional on consoles.
    /// </remarks>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteExpansionChannelCountRestrictor
    {
        readonly DanteExpansionMadiDriver madiDriver;
        readonly ConsoleSampleRateStatus consoleSampleRateStatus;

        [ImportingConstructor]
        private DanteExpansionChannelCountRestrictor(DanteExpansionMadiDriver madiDriver, ConsoleSampleRateStatus consoleSampleRateStatus)
        {
            this.madiDriver = madiDriver;
            this.consoleSampleRateStatus = consoleSampleRateStatus;
            // Three sources can change the restricted count (Dante rate, SRC state reaching
            // hardware, console rate), so each re-runs ApplyChannelCount; the instance is shared,
            // so these subscriptions are made once and never removed.
            DanteSampleRateStatus.SampleRateChanged += OnDanteSampleRateChanged;
            DanteSrcController.LastInStateAppliedToHardwareChanged += OnLastInStateAppliedToHardwareChanged;
            consoleSampleRateStatus.SampleRateChanged += OnConsoleSampleRateChanged;
        }

        private static bool IsNotOnConsole
        {
            get
            {
                return !ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole;
            }
        }
        private static SampleRateStatus DanteSampleRateStatus
        {
            get
            {
                return AudioEngine.Instance.DanteSampleRatePushHandler;
            }
        }
        private static IControlsSrc DanteSrcController
        {
            get
            {
                return AudioEngine.Instance.DanteBrooklynSrcController;
            }
        }
        /// <summary>
        /// The channel count that is appropriate for the hardware and the Dante sample rate.
        /// </summary>
        /// <remarks>
        /// Assumes the Dante sample rate no higher than the hardware sample rate.
        /// </remarks>
        public ushort? RestrictedChannelCount
        {
            get
            {
                // Off a console (and not pretending to be one) no restriction applies, which makes
                // every caller of ApplyChannelCount return early.
                if (IsNotOnConsole)
                {
                    return null;
                }
            
                // With no Dante sample rate there is nothing to restrict against, so callers treat
                // null as "leave the channel count alone".
                SampleRate? danteSampleRate = DanteSampleRateStatus.SampleRate;
                if (!danteSampleRate.HasValue) {
                    return null;
                }
                SampleRate? consoleSampleRate = this.consoleSampleRateStatus.SampleRate;
                // The Dante rate is known to be set here but the console rate is not checked; the
                // result is the smaller MADI channel count of the two rates, so the slower domain
                // always bounds it.
                return (ushort)Math.Min(consoleSampleRate.Value.MadiConnectionChannelCount(), danteSampleRate.Value.MadiConnectionChannelCount());
            }
        }

        /// <summary>
        /// Reports the restricted channel count for each primary MADI port.
        /// </summary>
        public void ApplyChannelCount()
        {
            // Reads RestrictedChannelCount once here and once per loop in effect; a null result
            // means no port is touched, so this is a no-op off a console or before the Dante rate
            // is known.
            if (!RestrictedChannelCount.HasValue)
            {
                return;
            }

            // Runs once per primary MADI port; the only effect shown is a trace entry naming each
            // port.
            foreach (PrimaryMadiPortDriver portDriver in madiDriver.PrimaryMadiPortDrivers)
            {
                madiDriver.Trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Imposing restricted channel count on {0}.", portDriver);
            }
        }

        /// <summary>
        /// <see cref="IControlsSrc.LastInStateAppliedToHardwareChanged"/> handler.
        /// </summary>
        private void OnLastInStateAppliedToHardwareChanged(object sender, EventArgs e)
        {
            // The SRC state applied to hardware can change the effective Dante path, so the
            // channel count is reapplied.
            ApplyChannelCount();
        }

        /// <summary>
        /// Dante <see cref="SampleRateStatus.SampleRateChanged"/> handler.
        /// </summary>
        private void OnDanteSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            ApplyChannelCount();
        }

        /// <summary>
        /// Console <see cref="SampleRateStatus.SampleRateChanged"/> handler.
        /// </summary>
        private void OnConsoleSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            ApplyChannelCount();
        }
    }

    /// <summary>
    /// Component that retrieves the appropriate objects for building unique <c>MadiPort</c>s.
    /// </summary>
    [Export(typeof(IProvidesDanteExpansionMadiResources))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteExpansionMadiResources : IProvidesDanteExpansionMadiResources, IProvidesDualDomainMadiResources
    {
        private readonly MadiIoRange madiIoRange;
        /// <summary>
        /// Taken once per process from the engine and shared by every instance of this class.
        /// </summary>
        private static readonly int[] danteMadiConnectorIndices = AudioEngine.DanteMadiConnectorIndices.ToArray();

        [ImportingConstructor]
        private DanteExpansionMadiResources(ConsoleSampleRateStatus consoleSampleRateStatus)
        {
            this.madiIoRange = new MadiIoRange(danteMadiConnectorIndices, consoleSampleRateStatus);
        }

        /// <summary>
        /// The range of <c>MadiIo</c> on this device.
        /// </summary>
        public MadiIoRange MadiIoRange
        {
            get
            {
                return madiIoRange;
            }
        }

        /// <summary>
        /// The SRC controller to use.
        /// </summary>
        public IControlsSrc SrcController
        {
            get
            {
                return AudioEngine.Instance.DanteBrooklynSrcController;
            }
        }

        /// <summary>
        /// Returns the Dante <c>SampleRateStatus</c>.
        /// </summary>
        public SampleRateStatus GetDanteSampleRateStatus(int index)
        {
            // The index is ignored; every index maps to the single Dante sample rate status.
            return AudioEngine.Instance.DanteSampleRatePushHandler;
        }

        /// <summary>
        /// Returns the objects that connect a <c>MadiConnector</c> to a <c>MadiPort</c> (or <c>MadiPort</c>s).
        /// </summary>
        public IEnumerable<MadiConnector> GetMadiConnectors(int index)
        {
            // Yields exactly one connector regardless of index, which is null when the range has
            // no connectors.
            yield return madiIoRange.MadiConnectors.FirstOrDefault();
        }
    }

    /// <summary>
    /// Generic control of the Dante Expansion MADI device for Live Audio Server.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(PRIRORA.BulkIO.GenericControl.GlobalController))]
    internal sealed class DanteExpansionController : BulkIOFamilyController
    {
        readonly DanteExpansionMadiDriver madiDriver;
        readonly IProvidesInteropMode interopModeProvider;
        readonly DanteExpansionRecorderInitializer recorderInitializer;
        readonly SrcFunctionInjector srcInjector;
        readonly DanteExpansionChannelCountRestrictor channelCountRestrictor;
        
        [ImportingConstructor]
        private DanteExpansionController(DanteExpansionMadiDriver madiDriver, IProvidesInteropMode interopModeProvider, DanteExpansionRecorderInitializer recorderInitializer, SrcFunctionInjector srcInjector, DanteExpansionChannelCountRestrictor channelCountRestrictor)
            : base(madiDriver.MadiResourcesProvider.MadiIoRange, DanteSampleRateStatus)
        {
            this.interopModeProvider = interopModeProvider;
            this.recorderInitializer = recorderInitializer;
            this.srcInjector = srcInjector;
            this.channelCountRestrictor = channelCountRestrictor;
            this.madiDriver = madiDriver;
            // Driver activity and fitted state both feed the sub host status, so each change
            // refreshes it.
            madiDriver.IsActiveChanged += OnIsActiveChanged;
            madiDriver.IsFittedChanged += OnIsFittedChanged;
        }

        private static SampleRateStatus DanteSampleRateStatus
        {
            get
            {
                return AudioEngine.Instance.DanteSampleRatePushHandler;
            }
        }

        /// <summary>
        /// Completes device initialization.
        /// </summary>
        protected override void FinishInit()
        {
            base.FinishInit();
            
            // Subscribed here rather than in the constructor so the handlers only run once base
            // initialization has completed.
            AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFittedChanged += OnDanteIsFittedChanged;
            srcInjector.InjectSrcFunction();
            interopModeProvider.InteropModeChanged += OnInteropModeChanged;
            // Connection status is set before activity so the sub host update that follows sees
            // current state.
            UpdateConnectionStatus();
            UpdateIsActive();
            // Must follow UpdateIsActive, since the sub host reads Driver.IsActive and the driver
            // data must already be valid.
            UpdateSubHost();
            // Needs the driver's MADI ports to exist, as the recorder is configured from the first
            // port.
            recorderInitializer.ConfigureRecorder();
            // Applied last so the restriction sees the connection and activity state set above.
            channelCountRestrictor.ApplyChannelCount();
        }

        private bool IsDanteConnected
        {
            get
            {
                // Off a console the Dante link is always reported connected; on a console it
                // follows whether Dante is fitted.
                return (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole) || AudioEngine.Instance.DanteSampleRatePushHandler.DanteIsFitted;
            }
        }
        private bool ShouldBeActive
        {
            get
            {
                // Active when the hardware is fitted, or in interop mode even without it.
                return Driver.IsFitted || interopModeProvider.InInteropMode;
            }
        }
        protected override AssignerRegularity Regularity
        {
            get
            {
                return AssignerRegularity._48kHz;
            }
        }
        /// <summary>
        /// The number of MADI ports per range.
        /// </summary>
        public override int NumMadiPortsPerRange
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Gets the <c>MadiPortRangeDrivers</c> for this device.
        /// </summary>
        /// <returns>The <c>MadiPortRangeDrivers</c> for this device.</returns>
        protected override MadiPortRangeDriver[] GetMadiPortRangeDrivers()
        {
            return new MadiPortRangeDriver[1]
            {
                madiDriver
            };
        }
        /// <summary>
        /// Gets the <c>MadiPortRangeControllers</c>s for this device.
        /// </summary>
        /// <param name="madiPortRangeDrivers">The <c>MadiPortRangeDrivers</c> associated to each of the controllers.</param>
        /// <returns>A <c>MadiPortRangeController</c>s for each of the <c>MadiPortRangeDrivers</c>.</returns>
        /// <see cref="MadiPortRangeDriver"/>
        protected override MadiPortRangeController[] GetMadiPortRangeControllers(MadiPortRangeDriver[] madiPortRangeDrivers)
        {
            return madiPortRangeDrivers.Select(driver => new MadiPortRangeController(driver))
                .ToArray();
        }
        DanteExpansionMadiDriver Driver
        {
            get
            {
                return madiDriver;
            }
        }
        NetworkStatus DriverNetworkStatus
        {
            get
            {
                bool isUp = Driver.IsActive;
                // On a console a driver that is active but not fitted still reports UNSTABLE;
                // elsewhere activity alone decides.
                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                {
                    isUp &= Driver.IsFitted;
                }
                return isUp ? NetworkStatus.IN_SYNC_FREERUN : NetworkStatus.UNSTABLE;
            }
        }
        /// <summary>
        /// Updates the connection and network status of the sub host.
        /// </summary>
        /// <remarks>Requires all data in MADI driver to be valid.</remarks>
        void UpdateSubHost()
        {
            var subHost = SubHost;
            subHost.IsConnected = Driver.IsActive;
            subHost.NetStatus = DriverNetworkStatus;
        }
        /// <summary>
        /// Updates connection status from scratch.
        /// </summary>
        void UpdateConnectionStatus()
        {
            // Connector index 0 is the only one, matching the single MADI port per range.
            SetConnectionStatus(0, IsDanteConnected);
        }
        void UpdateIsActive()
        {
            Driver.IsActive = ShouldBeActive;
        }
        /// <summary>
        /// Handler for when <see cref="SampleRateStatus.DanteIsFittedChanged"/>.
        /// </summary>
        void OnDanteIsFittedChanged(object sender, EventArgs e)
        {
            UpdateConnectionStatus();
            // Fitting or removing Dante changes the Dante rate availability, so the restriction is
            // reapplied as well.
            channelCountRestrictor.ApplyChannelCount();
        }
        private void OnInteropModeChanged(object sender, EventArgs e)
        {
            UpdateIsActive();
        }

        /// <summary>
        /// Handler for <see cref="HardwareObject.IsFittedChanged"/>.
        /// </summary>
        void OnIsFittedChanged(object sender, EventArgs e)
        {
            // Order matters: activity is updated first so the sub host reflects the new IsActive
            // value.
            UpdateIsActive();
            UpdateSubHost();
        }

        /// <summary>
        /// Handler for <see cref="Card.IsActiveChanged"/>.
        /// </summary>
        void OnIsActiveChanged(object sender, EventArgs e)
        {
            UpdateSubHost();
        }
    }

    #region VirtualTieLines
    /// <summary>
    /// Export <see cref="IProvidesDanteVirtualTieLinesAddress"/> as required for Dante Virtual Tie Lines.
    /// </summary>
    [Export(typeof(IProvidesDanteVirtualTieLinesAddress))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteVirtualTieLinesAddressProvider : IProvidesDanteVirtualTieLinesAddress
    {
        private readonly Address address;

        [ImportingConstructor]
        private DanteVirtualTieLinesAddressProvider(IProvidesLocalHost localHostProvider)
        {
            // Uses this host's ID with a fixed port of 22, so the address depends only on the
            // local host.
            this.address = new Address(localHostProvider.LocalHost.Address.HostID, (ushort)22);
        }

        /// <summary>
        /// The address used by Dante Virtual Sound Card for inter-device TCP communication
        /// </summary>
        public Address DanteVirtualTieLinesAddress
        {
            get
            {
                return address;
            }
        }
    }
    #endregion

    #region Live Dante Expansion
    /// <summary>
    /// A component that runs at server boot time, managing discovery of the Live Dante Expansion device.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionDiscovery : ConnectionLayoutMemoryResolver
    {
        [ImportingConstructor]
        private LiveDanteExpansionDiscovery(DomainsManager domainsManager, IProvidesGroupingIds groupingIds, ConfiguredLiveDanteExpansionDetector detector)
            : base(domainsManager, groupingIds, new List<ConfiguredDeviceDetector>() {detector})
        {
        }
    }

    /// <summary>
    /// Adapts <see cref="DanteExpansionRecorderConfiguration"/> to be consumable by the Live Dante Expansion device.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRequiresMaximumVirtualTieLines))]
    internal sealed class DanteExpansionVirtualTieLinesRequirement : IRequiresMaximumVirtualTieLines
    {
        private bool requiresMaximumVtls;

        [ImportingConstructor]
        private DanteExpansionVirtualTieLinesRequirement(DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            // The recorder may already exist when this part is built; otherwise the requirement is
            // set once the configuration reports one.
            if (recorderConfiguration.Recorder != null)
            {
                AttachRecorder(recorderConfiguration.Recorder);
            }
            else
            {
                recorderConfiguration.ConfiguredRecorder += OnConfiguredRecorder;
            }
        }

        /// <summary>
        /// <see cref="DanteExpansionRecorderConfiguration.ConfiguredRecorder"/> handler.
        /// </summary>
        void OnConfiguredRecorder(Object sender, RecorderEventArgs e)
        {
            AttachRecorder(e.Recorder);
        }

        /// <summary>
        /// Called whenever a <see cref="Recorder"/> has been acquired.
        /// </summary>
        private void AttachRecorder(Recorder recorder)
        {
            recorder.RecorderNumberChanging += OnRecorderNumberChanging;
            recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            // Recorder number 0 means no Dante recorder is in use, so maximum tie lines are needed
            // for any other number.
            RequiresMaximumVtls = recorder.RecorderNumber != 0;
        }

        /// <summary>
        /// Indicates whether or not the Live Dante Expansion device needs Dante Virtual Tie Lines at 
        /// maximum capacity.
        /// </summary>
        public bool RequiresMaximumVtls
        {
            get
            {
                return requiresMaximumVtls;
            }
            private set
            {
                // Raises the change event only on a real change, so repeated recorder
                // notifications stay silent.
                if (requiresMaximumVtls == value)
                {
                    return;
                }
                requiresMaximumVtls = value;
                OnRequiresMaximumVtlsChanged();
            }
        }

        #region Events
        /// <summary>
        /// Event sent when <see cref="RequiresMaximumVtls"/> changes.
        /// </summary>
        public event EventHandler RequiresMaximumVtlsChanged;

        void OnRequiresMaximumVtlsChanged()
        {
            EventHandler handler = RequiresMaximumVtlsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnRecorderNumberChanging(Object sender, IntValueEventArgs e)
        {
            // Set before the number changes so capacity is raised ahead of a recorder becoming
            // non-zero.
            if (e.IntValue != 0)
            {
                RequiresMaximumVtls = true;
            }
        }

        private void OnRecorderNumberChanged(Object sender, IntValueEventArgs e)
        {
            // Cleared only after the change completes, so capacity is kept until the recorder is
            // really at 0.
            if (((Recorder)sender).RecorderNumber == 0)
            {
                RequiresMaximumVtls = false;
            }
        }
        #endregion
    }

    /// <summary>
    /// Component that provides the base name for device naming on Live Dante Expansion.
    /// Used for overriding the default device name to TALBEREN LDE on Live Audio Server.
    /// </summary>
    [Export(typeof(IProvidesLiveDanteExpansionDeviceName))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class LiveDanteExpansionDeviceNameProvider : IProvidesLiveDanteExpansionDeviceName
    {
        private readonly ActivatorServiceMemoryResolver deviceNameSetting;

        [ImportingConstructor]
        private LiveDanteExpansionDeviceNameProvider(ActivatorServiceMemoryResolver deviceNameSetting)
        {
            this.deviceNameSetting = deviceNameSetting;
            // When JoinDirectory is set the name is fixed, so no setting change can alter it and
            // no subscription is made.
            if (!TeltanexTreeMemoryResolver.JoinDirectory)
            {
                deviceNameSetting.optionsDisposedAndgeneratorCache += OnDeviceNameSettingChanged;
            }
        }

        string IProvidesLiveDanteExpansionDeviceName.DeviceName
        {
            get
            {
                if (!TeltanexTreeMemoryResolver.JoinDirectory)
                {
                    return deviceNameSetting.CurrentTextValue.TxtValue;
                }

                // Matches the name given to the driver settings built by
                // LiveDanteExpansionDriverBootstrap.
                return "TALBEREN LDE";
            }
        }

        #region Events
        /// <summary>
        /// Occurs when <see cref="IProvidesLiveDanteExpansionDeviceName.DeviceName"/> changes.
        /// </summary>
        public event EventHandler DeviceNameChanged;

        private void OnDeviceNameChanged()
        {
            EventHandler handler = DeviceNameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        void OnDeviceNameSettingChanged(object sender, EventArgs e)
        {
            OnDeviceNameChanged();
        }
        #endregion
    }

    /// <summary>
    /// A component that runs a server boot time, managing the instantiation of the Live Dante Expansion driver
    /// for TALBEREN.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ServerBootstrapComponent))]
    internal sealed class LiveDanteExpansionDriverBootstrap : ServerBootstrapComponent
    {
        private readonly IBuildsDeviceDriversFromSettings driverBuilder;
        private readonly LiveDanteExpansionDeviceClassification classification;
        private readonly DomainsManager domainsManager;
        private DanteDeviceDriver driver;
        [ImportingConstructor]
        private LiveDanteExpansionDriverBootstrap(IBuildsDeviceDriversFromSettings driverBuilder, LiveDanteExpansionDeviceClassification classification, BlacklightPortDriversManager blacklightPortDriversManager, DomainsManager domainsManager)
        {
            // The driver is only built when JoinDirectory is set; otherwise every field stays
            // unset and no driver is created.
            if (!TeltanexTreeMemoryResolver.JoinDirectory)
            {
                return;
            }

            this.driverBuilder = driverBuilder;
            this.classification = classification;
            this.domainsManager = domainsManager;
            driver = null;
            CreateDriver();
        }

        private static DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification classification)
        {
            return new DeviceSettings() {Classification = classification, Name = "TALBEREN LDE", WasAutodetected = false};
        }

        private void CreateDriver()
        {
            // Guards against building a second driver for the same shared part.
            if (driver == null)
            {
                DanteDeviceDriver newDriver = driverBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(classification));
                if (newDriver == null)
                {
                    // A null driver is treated as fatal so boot does not continue without the
                    // device.
                    throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
                }
                driver = newDriver;
                // The new device is placed in the "DDR" grouping by its network address.
                domainsManager.AssignToGroup(newDriver.NetHost.Address, new GroupingID("DDR"));
            }
        }
    }

    /// <summary>
    /// Component for configuring the Dante recorder of the Live Dante Expansion device.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DanteExpansionRecorderInitializer
    {
        private readonly DanteExpansionMadiDriver madiDriver;
        private readonly DanteExpansionRecorderConfiguration recorderConfiguration;

        [ImportingConstructor]
        private DanteExpansionRecorderInitializer(DanteExpansionMadiDriver madiDriver, DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            this.madiDriver = madiDriver;
            this.recorderConfiguration = recorderConfiguration;
        }

        public void ConfigureRecorder()
        {
            // Takes the first MADI port; if it is not a main DSP core port the cast gives null and
            // the next line throws.
            MainDspCorePrimaryMadiPortDriver dspCorePort = madiDriver.MadiPorts.First() as MainDspCorePrimaryMadiPortDriver;

            recorderConfiguration.ConfigureDanteRecorder(dspCorePort.MadiPortNetDomains);
        }
    }
    #endregion

    #region Src

    /// <summary>
    /// Component to inject the SRC function into the server.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class SrcFunctionInjector
    {
        private const AssignerRegularity Regularity = AssignerRegularity._48kHz;

        public SrcFunctionInjector() {}

        private static IControlsSrc SrcController
        {
            get
            {
                return AudioEngine.Instance.DanteBrooklynSrcController;
            }
        }

        public void InjectSrcFunction()
        {
            // The minimum rate is derived from the fixed 48 kHz regularity; the new function is
            // not kept here, so whatever retains it happens inside its construction.
            new SrcInFunction(new FunctionId("SrcIn", Regularity, AssignerRegularityHelper.Min(Regularity), 0), SrcController);
        }
    }

    #endregion
}
