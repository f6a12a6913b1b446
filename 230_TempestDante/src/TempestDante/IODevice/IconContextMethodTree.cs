namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteDotNet.Browsing;
    using PRIRORA.DanteDotNet.DanteAPI;
    using PRIRORA.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using PRIRORA.UtilsLib;
    using Device = SolteRen.Browsing.Device;

    /// <summary>
    /// <para>
    /// Builds <see cref="DanteDeviceDriver"/> instances based on a <see cref="BrowsedDeviceProperties"/> structure.
    /// </para>
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class IconContextMethodTree
    {
        /// <summary>
        /// Drivers built here are integrated and grouped as browsed devices, even though the build
        /// call passes its own origin value.
        /// </summary>
        private const DeviceOrigin OriginOfDevice = DeviceOrigin.Browsing;

        /// <summary>
        /// Used to integrate new <see cref="DanteDeviceDriver"/> instances built from <see cref="BrowsedDeviceProperties"/> objects.
        /// </summary>
        private readonly AspectQueueMethodTree deviceDriverIntegrator;

        /// <summary>
        ///     Initializes a new instance of the <see cref="IconContextMethodTree"/> class.
        /// </summary>
        /// <param name="integrator">
        /// Integrator used to integrate new <see cref="DanteDeviceDriver"/> instances.
        /// </param>
        [ImportingConstructor]
        private IconContextMethodTree([Import] AspectQueueMethodTree integrator)
        {
            this.deviceDriverIntegrator = integrator;
        }

        /// <summary>
        /// Trace message source for this class.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", SourceLevels.Warning);

        /// <summary>
        /// Create new driver instances for the <see cref="BrowsedDeviceProperties"/> instance.
        /// </summary>
        /// <param name="browsedDeviceProperties"><see cref="BrowsedDeviceProperties"/> instance from which to create a <see cref="DanteDeviceDriver"/> instance.</param>
        /// <param name="shouldBuildDriverType">Callback that returns <c>true</c> if a driver of the provided type should be built, else
        /// <c>false</c>.</param>
        /// <returns>
        ///     <see cref="DanteDeviceDriver"/> instances hosting a Dante device associated with the <see cref="BrowsedDeviceProperties"/> instance.
        /// </returns>
        public HashSet<DanteDeviceDriver> CheckDatabase(BrowsedDeviceProperties browsedDeviceProperties, Func<Type, bool> shouldBuildDriverType)
        {
            // Asserts only; in a release build a null argument goes on to fail in the factory
            // lookup or the predicate call.
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");
            TraceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
                browsedDeviceProperties);

            // Build new driver (may throw)
            var result = new HashSet<DanteDeviceDriver>(
                GlobalDanteDeviceDriversFactory.Instance.JoinView(browsedDeviceProperties)
                    .Where(shouldBuildDriverType)
                    .Select(r => this.BuildDriverForBrowsedDevice(browsedDeviceProperties, r)).WhereNotNull());

            // An empty set is a normal result here, not an error; it covers both "no matching
            // type" and "every build returned null".
            if (result.Count == 0)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
                    browsedDeviceProperties);
            }

            return result;
        }

        /// <summary>
        /// Create new driver instances for the <see cref="BrowsedDeviceProperties"/> instance.
        /// </summary>
        /// <param name="browsedDeviceProperties"><see cref="BrowsedDeviceProperties"/> instance from which to create a <see cref="DanteDeviceDriver"/> instance.</param>
        /// <param name="deviceDriverType">The driver type.</param>
        /// <returns>
        ///     <see cref="DanteDeviceDriver"/> instances hosting a Dante device associated with the <see cref="BrowsedDeviceProperties"/> instance; otherwise <c>null</c>.
        /// </returns>
        private DanteDeviceDriver BuildDriverForBrowsedDevice(
            BrowsedDeviceProperties browsedDeviceProperties,
            Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // The factory decides whether this type may be built for the device; a refusal is
            // logged as a warning and yields null rather than throwing.
            if (!GlobalDanteDeviceDriversFactory.Instance.CopyConnection(
                    browsedDeviceProperties,
                    deviceDriverType))
            {
                TraceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.",
                    browsedDeviceProperties,
                    deviceDriverType);
                return null;
            }

            // Reserve a free device hosting index.
            ushort hostingIndex;
            // If no hosting index is free the build is abandoned quietly, with no trace message.
            if (!DevicesHost.Instance.GenerateHostingIndex(out hostingIndex))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;

            // Build driver.
            try
            {
                // The builder is disposed before the driver is used further; the cast yields null
                // for any device that is not a DanteDeviceDriver.
                using (var deviceBuilder = new DeviceBuilder(DevicesHost.Instance))
                {
                    deviceDriver =
                        deviceBuilder.GetOrBuildDevice(hostingIndex, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType, DeviceOrigin.Browsing) as
                        DanteDeviceDriver;
                }

                if (deviceDriver == null)
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.",
                        browsedDeviceProperties,
                        deviceDriverType);
                    return null;
                }
            }
            catch (Exception deviceBuildEx)
            {
                TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                    browsedDeviceProperties,
                    deviceDriverType,
                    deviceBuildEx.Message);

                // Build failures are logged and rethrown, so one failing type aborts the whole
                // CheckDatabase call rather than being skipped.
                throw;
            }

            // Integrate driver and configure its channels.
            try
            {
                // Browsed properties are applied before integration so that the integrator sees
                // the driver as already browsed.
                deviceDriver.EnableConfigAndPublishLine(browsedDeviceProperties);

                // On integration failure the built driver is simply not returned; this method does
                // nothing else with it.
                if (!this.deviceDriverIntegrator.RebuildServer(deviceDriver, OriginOfDevice))
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                        browsedDeviceProperties,
                        deviceDriverType,
                        deviceDriver);
                    return null;
                }

                DanteDeviceConfigurationMemento savedConfig;
                // A saved snapshot is applied only after integration, so restored configuration
                // lands on a driver that is already part of the environment.
                if (DanteDeviceConfigurationSnapshotter.Instance.TryRetrieveSnapshotDataLookup(deviceDriver.DeviceId, out savedConfig))
                {
                    // We have a saved snapshot for this device, so apply its configuration to the device.
                    // This will happen if a Unit was saved and loaded in a previous session of the application.  All dynamic devices
                    // are offline by default when the app starts up.
                    deviceDriver.LoadConfigData(savedConfig);
                }

                // Track status.
                Device dd = browsedDeviceProperties.DeviceId.GetDevice();
                // Network status is copied only when the facade still knows the device; otherwise
                // the driver keeps its existing status.
                if (dd != null)
                {
                    deviceDriver.DeviceNetworkStatus = dd.GetDeviceNetworkStatus();
                }
            }
            catch (Exception deviceBuildEx)
            {
                TraceSource.TraceEvent(
                   TraceEventType.Error,
                   0,
                   "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                   browsedDeviceProperties,
                   deviceDriverType,
                   deviceBuildEx.Message);

                // Errors after a successful build are rethrown as well, leaving the driver built
                // and possibly integrated.
                throw;
            }


            return deviceDriver;
        }
    }
}
