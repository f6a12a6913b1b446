using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Represents an object that builds <see cref="DanteDeviceDriver"/> objects from ConMon browse data.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BrowsedDeviceDriverBuilder
    {
        /// <summary>
        /// Drivers built here are always tagged as discovered; the same origin is passed to both
        /// the device builder and the integrator so the two steps agree.
        /// </summary>
        private const DeviceOrigin browsedDeviceOrigin = DeviceOrigin.Detected;

        private static readonly TraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder",
                SourceLevels.Warning);

        private readonly DeviceDriverIntegrator deviceIntegrator;

        [ImportingConstructor]
        private BrowsedDeviceDriverBuilder(DeviceDriverIntegrator deviceIntegrator)
        {
            this.deviceIntegrator = deviceIntegrator;
        }

        /// <summary>
        /// When invoked when <paramref name="browsedDeviceProperties"/> represents an available Dante device that the
        /// Tempest Network supports, builds Tempest Network device drivers that govern that Dante device.
        /// </summary>
        /// <param name="browsedDeviceProperties">
        /// Browsed Dante device properties which might represent a Tempest Dante device.
        /// </param>
        /// <param name="shouldBuildDriverType">
        /// Predicate used to determine whether a particular type of device driver should be built to model the
        /// specified Dante device.
        /// </param>
        /// <returns>
        /// Returns a collection of device driver objects that were created to model the Dante device that is
        /// represented by <paramref name="browsedDeviceProperties"/>.
        /// <para/>
        /// Returns an empty collection if the Dante device is not available or if the network does not support it.
        /// <para/>
        /// Never returns <c>null</c>.
        /// </returns>
        public HashSet<DanteDeviceDriver> BuildDriversForBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties,
            Func<Type, bool> shouldBuildDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");

            trace.TraceEvent(TraceEventType.Information, 0,
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to " +
                "build one.",
                browsedDeviceProperties);

            // A driver type is skipped when the predicate rejects it or when BuildDriver returns
            // null, so the set can be empty but is never null.
            var builtDrivers = new HashSet<DanteDeviceDriver>(GlobalDanteDeviceDriversFactory.Instance
                .DeployCommand(browsedDeviceProperties)
                .Where(shouldBuildDriverType)
                .Select(deviceDriverType => BuildDriver(browsedDeviceProperties, deviceDriverType))
                .WhereNotNull());

            // An empty result is logged but not treated as an error; callers get an empty set.
            if (builtDrivers.Count == 0)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed " +
                    "device {0}.",
                    browsedDeviceProperties);
            }

            return builtDrivers;
        }

        private DanteDeviceDriver BuildDriver(BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // Only a result of exactly false lets the build go ahead; any other value is taken to
            // mean a driver already exists, and null is returned without touching the host.
            var driverExists =
                GlobalDanteDeviceDriversFactory.Instance.BatchBuildEmulator(browsedDeviceProperties,
                    deviceDriverType);
            if (driverExists != false)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): device driver already exists.",
                    browsedDeviceProperties, deviceDriverType);
                return null;
            }

            ushort indexOnHost;
            // No hosting index is available, so nothing is built and the host is left unchanged.
            if (!DanteDevicesHost.Instance.GenerateHostingIndex(out indexOnHost))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;

            try
            {
                // The builder is disposed before the result is checked, so a null driver still
                // releases the builder.
                using (var builder = new DeviceBuilder(DanteDevicesHost.Instance))
                {
                    deviceDriver = builder.GetOrBuildDevice(indexOnHost,
                        GlobalDanteDeviceDriversFactory.Instance,
                        deviceDriverType,
                        browsedDeviceOrigin) as DanteDeviceDriver;
                }

                // The cast yields null when the built device is not a DanteDeviceDriver, which is
                // treated the same as a failed build.
                if (deviceDriver == null)
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                        "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.",
                        browsedDeviceProperties, deviceDriverType);
                    return null;
                }
            }
            catch (Exception exc)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                    browsedDeviceProperties, deviceDriverType, exc.Message);
                // Exceptions are logged and rethrown, so one failing type stops the whole
                // BuildDriversForBrowsedDevice query rather than being skipped.
                throw;
            }

            try
            {
                // Browsed properties must be applied before integration so the integrator sees the
                // device's real identity.
                deviceDriver.ApplyVendorSpecificDataPreIntegration(browsedDeviceProperties);

                // On integration failure null is returned, but the driver is not removed from the
                // host here.
                if (!deviceIntegrator.IntegrateDeviceDriver(deviceDriver, browsedDeviceOrigin))
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                        browsedDeviceProperties, deviceDriverType, deviceDriver);
                    return null;
                }

                // If snapshot data can be used to configure the device driver, do so.
                DanteDeviceConfigurationMemento memento;
                // The snapshot is looked up by the driver's own DeviceId, so this must come after
                // the browsed properties have been applied.
                if (DanteDeviceConfigurationSnapshotter.Instance.TryRetrieveSnapshotDataLookup(
                    /*device driver*/deviceDriver.DeviceId, out memento))
                {
                    deviceDriver.LoadConfigData(memento);
                }

                var deviceInfo = browsedDeviceProperties.DeviceId.GetDevice();
                // Network status is set only when the browsed id resolves to a device; otherwise
                // the driver keeps its default.
                if (deviceInfo != null)
                {
                    deviceDriver.NodeNetworkStatus = DanteAPI.Browser.GetNetworkNodeNetworkStatus(deviceInfo);
                }

                // Allowed status is looked up by the browsed name, not by device id.
                deviceDriver.IsAllowed =
                    PRIRORA.SolraLor.NetManager.Instance.AllowedDevicesDatabase.IsDeviceAllowed(
                        browsedDeviceProperties.Name);
            }
            catch (Exception exc)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                    browsedDeviceProperties, deviceDriverType, exc.Message);
                throw;
            }

            return deviceDriver;
        }

    }
}
