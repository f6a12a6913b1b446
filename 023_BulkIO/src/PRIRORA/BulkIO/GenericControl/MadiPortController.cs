namespace PRIRORA.BulkIO.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using global::BulkIO.GenericControl;

    using PRIRORA.AssignerLib;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a MADI port which can host a <see cref="Device"/>.
    /// </summary>
    public class MadiPortController : ISnapshotable<PortConfiguration>, IHasMutableData
    {
        /// <summary>
        /// Trace source used to write trace information.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BulkIO.GenericControl.MadiPortController", SourceLevels.Information);

        /// <summary>
        /// The store for the hardware object.
        /// </summary>
        private readonly MadiPortDriver madiPortDriver;

        /// <summary>
        /// The port signal lock function prefix provider.
        /// </summary>
        private static readonly PortFunctionNameProvider signalLockNameProvider = new PortFunctionNameProvider("MadiPortSignalLock");

        /// <summary>
        /// The port sample rate function prefix provider.
        /// </summary>
        private static readonly PortFunctionNameProvider sampleRateNameProvider = new PortFunctionNameProvider("PortSampleRate");

        /// <summary>
        /// The port peripheral sample rate function prefix provider.
        /// </summary>
        private static readonly PortFunctionNameProvider peripheralSampleRateNameProvider = new PortFunctionNameProvider("PeripheralSampleRate");

        /// <summary>
        /// The port redundancy function prefix provider.
        /// </summary>
        private static readonly PortFunctionNameProvider redundancyNameProvider = new PortFunctionNameProvider("ActiveRedundantPort");

        /// <summary>
        /// Maps supported device classifications to legacy device setting converters.
        /// </summary>
        private static readonly Dictionary<Classification, IConvertsDeviceSettings> legacyDeviceSettingsConverters = new Dictionary<Classification, IConvertsDeviceSettings>();

        /// <summary>
        /// Store for device manager for use in the assigner functions.
        /// </summary>
        private readonly DeviceManager deviceManager;

        /// <summary>
        /// Cache for the last MADI port device snapshot.
        /// </summary>
        private PortConfiguration lastSnapshot;

        /// <summary>
        /// Cached version of device data to determine if data has changed
        /// </summary>
        private PortConfiguration savedSnapshot;

        /// <summary>
        /// Assigner functions which may be disabled.
        /// </summary>
        private readonly List<AssignerFunction> reportingFunctions = new List<AssignerFunction>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MadiPortController"/> class.
        /// </summary>
        /// <param name="madiPortDriver">the hardware port being emulated</param>
        /// <param name="deviceManager">
        /// Optional device controller - should be provided for primary ports only
        /// </param>
        public MadiPortController(MadiPortDriver madiPortDriver, DeviceManager deviceManager = null)
        {
            this.madiPortDriver = madiPortDriver;
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// Gets the MADI port driver.
        /// </summary>
        internal MadiPortDriver PortDriver => this.madiPortDriver;

        /// <summary>
        /// Gets or sets the redundancy enabled state function.
        /// </summary>
        public RedundancyEnabledStateFunction RedundancyEnabledStateFunction { get; private set; }

        /// <summary>
        /// Creates the assigner functions providing access to the MADI port.
        /// </summary>
        internal void CreateAssignerFunctions()
        {
            AssignerRegularity regularity;
            int index;
            int index2;
            // These three values address every function created for this port, so all of them
            // share one regularity and index pair.
            this.madiPortDriver.GetAssignerFunctionArguments(out regularity, out index, out index2);

            // signal lock
            this.reportingFunctions.AddRange(
                new AssignerFunction[]
                    {
                        new SignalLockAssignerFunction(
                            signalLockNameProvider.GetFunctionName(this.madiPortDriver), regularity, index, index2,
                            (IHasSignalLock)this.madiPortDriver),
                        new RedundancyAssignerFunction(
                            new FunctionId(redundancyNameProvider.GetFunctionName(this.madiPortDriver), regularity, index, index2), this.madiPortDriver)
                    });

            // sample rate
            new SampleRateAssignerFunction(sampleRateNameProvider.GetFunctionName(this.madiPortDriver), regularity, index, index2, (IHasSampleRate)this.madiPortDriver);
            // The sample rate functions are not added to reportingFunctions, so enabling or
            // disabling status reporting leaves them active.
            new SampleRateAssignerFunction(peripheralSampleRateNameProvider.GetFunctionName(this.madiPortDriver), regularity, index, index2, this.madiPortDriver.PeripheralSampleRateProvider);

            // assigner functions which must always be active.
            new PRIRORA.IODevice.GenericControl.Reporting.RedundancyReporter(this.madiPortDriver);
            // The two reporters subscribe to driver events in their constructors, so they stay
            // alive through those subscriptions although no reference is kept here.
            new PRIRORA.BulkIO.GenericControl.Reporting.UnsafeMadiPortRedundancyReporter(this.madiPortDriver);
            // This must exist before the range controller links main and backup functions, which
            // reads RedundancyEnabledStateFunction from each port.
            this.RedundancyEnabledStateFunction = RedundancyEnabledStateFunctionFactory.Create(this.madiPortDriver, index, index2);
            this.CreateDeviceAssignerFunctions();
            // Both caches start equal, so DataChanged is false right after creation.
            this.savedSnapshot = this.lastSnapshot = this.madiPortDriver.Configuration;
        }

        /// <summary>
        /// Creates the device controller assigner functions if the port has a device manager attached.
        /// </summary>
        private void CreateDeviceAssignerFunctions()
        {
            // Secondary ports are built without a device manager, so only primary ports get device
            // functions.
            if (this.deviceManager == null)
            {
                return;
            }

            // A device manager alone is not enough; the port must also be a main DSP core primary
            // port, because only that type exposes DevicesHost.
            MainDspCorePrimaryMadiPortDriver primaryPort = this.madiPortDriver as MainDspCorePrimaryMadiPortDriver;

            if (primaryPort == null)
            {
                return;
            }

            // determine which address the port should respond to
            AssignerRegularity regularity;
            int index;
            int index2;
            primaryPort.GetAssignerFunctionArguments(out regularity, out index, out index2);

            // create the control endpoints

            BulkIODevicesHost devicesHost = primaryPort.DevicesHost;
            DeviceCollection hostedDevices = devicesHost.HostedDevices;
            // These functions register themselves on construction; the locals are not used after
            // this point.
            var supportedClassificationsFunction = new SupportedDeviceClassificationsAssignerFunction(
                regularity, index, index2, devicesHost);
            var devicesSettingsFunction = new DevicesSettingsAssignerFunction(
                regularity, index, index2, hostedDevices);
            var conflictingDevicesFunction = new ConflictingDevicesSettingsAssignerFunction(
                regularity, index, index2, devicesHost.ConflictingDevices);
            var resolveDeviceConflictFunction = new ResolveDeviceConflictAssignerFunction(
                regularity, index, index2, devicesHost);
            var optionsFunction = new SetDeviceAssignerFunction(regularity, index, index2, devicesHost, this.deviceManager);
            var changeDeviceSettingsFunction = new ChangeDeviceSettingsAssignerFunction(
                regularity, index, index2, hostedDevices);
            var firmwareFunction = new DeviceFirmwareAssignerFunction(
                regularity, index, index2, hostedDevices);
        }

        /// <summary>
        /// Registers a converter to convert legacy device settings to current device settings.
        /// </summary>
        /// <param name="deviceSettingsConverter">Converter to register</param>
        public static void RegisterLegacyDeviceSettingsConverter(IConvertsDeviceSettings deviceSettingsConverter)
        {
            lock (legacyDeviceSettingsConverters)
            {
                // A later registration for the same source classification replaces the earlier
                // one. The lock guards against registration racing with LoadDevices.
                legacyDeviceSettingsConverters[deviceSettingsConverter.SourceClassification] = deviceSettingsConverter;
            }
        }

        /// <summary>
        /// Allows clients to request status is reported
        /// </summary>
        public void EnableStatusReporting()
        {
            this.SetOutputValidity(OutputValidity.OutputValid);
        }

        /// <summary>
        /// Allows clients to request status is no longer reported
        /// </summary>
        public void DisableStatusReporting()
        {
            this.SetOutputValidity(OutputValidity.OutputInvalid);
        }

        /// <summary>
        /// Changes <see cref="AssignerFunction.OutputValidity"/>.
        /// </summary>
        /// <param name="outputValidity"><see cref="OutputValidity"/> to apply.</param>
        private void SetOutputValidity(OutputValidity outputValidity)
        {
            foreach (var assignerFunction in this.reportingFunctions)
            {
                assignerFunction.SetOutputValidity(outputValidity, true);
            }
        }

        /// <summary>
        /// Loads the given device settings onto this port, converting legacy settings where a converter is registered.
        /// </summary>
        /// <param name="currentDeviceSettings">Device settings to load</param>
        private void LoadDevices(IEnumerable<DeviceSettings> currentDeviceSettings)
        {
            if (currentDeviceSettings == null)
            {
                return;
            }

            DeviceManager deviceManager = this.deviceManager;
            if (deviceManager == null)
            {
                return;
            }

            // Null entries and entries without a classification are skipped rather than treated as
            // errors.
            foreach (var currentPortDeviceSettings in
                currentDeviceSettings.Where(settings => settings != null && settings.Classification != null))
            {
                var deviceSettings = currentPortDeviceSettings;
                AssignerRegularity tempestRegularity;
                int deviceIndex;
                int deviceSlot;
                this.madiPortDriver.GetAssignerFunctionArguments(out tempestRegularity, out deviceIndex, out deviceSlot);
                IConvertsDeviceSettings converter = null;
                DeviceSettings legacyDeviceSettings = null;

                lock (legacyDeviceSettingsConverters)
                {
                    // When a converter exists, the converted settings are loaded, and the original
                    // legacy settings are applied afterwards through the converter.
                    if (legacyDeviceSettingsConverters.TryGetValue(currentPortDeviceSettings.Classification, out converter))
                    {
                        legacyDeviceSettings = deviceSettings;
                        deviceSettings = converter.ConvertDeviceSettings(deviceSettings);
                        trace.TraceEvent(
                            TraceEventType.Information, 0,
                            $"Converting device settings of Classification {converter.SourceClassification}"
                            + $" to type {deviceSettings.Classification} with device id {deviceSettings.Id}"
                            + $" at MADI port {tempestRegularity}, regular: {deviceIndex}, index: {deviceSlot} from showfile.");
                    }
                }

                // The device is loaded before the legacy settings are applied, so
                // ApplyDeviceSettings works on a device that already exists.
                deviceManager.LoadDevice(deviceSettings, this.madiPortDriver.GlobalIndex);

                if (converter != null)
                {
                    PriroraAssert.Assert(legacyDeviceSettings != null, "legacyDeviceSettings is null, they should exist as there is a deviceSettingsConverter.");
                    converter.ApplyDeviceSettings(legacyDeviceSettings, tempestRegularity, deviceIndex, deviceSlot);
                    trace.TraceEvent(
                        TraceEventType.Information, 0,
                        $"Applying legacy device settings of Classification {converter.SourceClassification}"
                        + $" with device id {deviceSettings.Id}" + $" at MADI port {tempestRegularity}," + $" regular: {deviceIndex}, index: {deviceSlot} from showfile.");
                }
            }
        }

        /// <summary>
        /// Clears all devices from this port. 
        /// </summary>
        /// <param name="removalPolicy">Synchronisation policy</param>
        public void ClearAllDevices(DeviceCollection.RemovalPolicy removalPolicy = DeviceCollection.RemovalPolicy.Try)
        {
            // Unlike ClearSnapshotableData, this only clears primary ports and uses the caller's
            // removal policy, which defaults to Try.
            if (this.madiPortDriver is PrimaryMadiPortDriver primary && this.deviceManager != null)
            {
                this.deviceManager.ClearAllDevices(primary.GlobalIndex, removalPolicy);
            }
        }

        /// <inheritdoc/>
        public bool DataChanged => !this.savedSnapshot.Equals(this.lastSnapshot);

        /// <inheritdoc/>
        public void ResetDataChanged()
        {
            this.savedSnapshot = this.lastSnapshot;
        }

        /// <inheritdoc />
        public PortConfiguration CurrentSnapshot => this.lastSnapshot = this.madiPortDriver.Configuration;

        /// <inheritdoc />
        public bool LoadSnapshot(PortConfiguration portConfiguration)
        {
            if (portConfiguration == null)
            {
                throw new ArgumentNullException(nameof(portConfiguration));
            }

            trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "LoadSnapshot on {0}",
                this.madiPortDriver);

            // Only device settings are restored from a port configuration; other fields of the
            // snapshot are not applied here.
            if (portConfiguration.DevicesSettings != null)
            {
                // load the settings of the port's devices
                this.LoadDevices(portConfiguration.DevicesSettings);
            }

            return true;
        }

        /// <inheritdoc />
        public void ClearSnapshotableData()
        {
            trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "ClearSnapshotableData on {0}",
                this.madiPortDriver);

            // remove device hardware
            if (this.deviceManager != null)
            {
                // Removal is Force here, not the Try default of ClearAllDevices.
                this.deviceManager.ClearAllDevices(this.madiPortDriver.GlobalIndex, DeviceCollection.RemovalPolicy.Force);
            }

            // Clearing also disables redundancy, so a cleared port starts without a redundancy
            // pair.
            this.madiPortDriver.RequestSetRedundancyEnabled(false);

            // store data back into the snapshot cache
            this.savedSnapshot = this.lastSnapshot = this.madiPortDriver.Configuration;
        }
    }
}
