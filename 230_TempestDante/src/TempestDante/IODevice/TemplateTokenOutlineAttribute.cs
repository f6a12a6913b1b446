/*
 * Builds and integrates Dante device drivers for a device found by browsing. AttachWindow asks the
 * global driver factory for candidate driver types, keeps those the caller's predicate accepts,
 * and builds each one through BuildDriverForBrowsedDevice, collecting the successes in a set. Each
 * build reserves a hosting index and gets or builds a device of that type through DeviceBuilder.
 * It then applies the browsed properties and integrates the driver through
 * BookmarkListOutlineAttribute under the Discovered origin. Finally it loads a stored
 * configuration snapshot when one exists and sets the network status and the allowed flag. A
 * failed check returns null and drops out of the set, while exceptions are traced and rethrown.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteDotNet;
    using SolteRen.Browsing;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.AllowedDevices;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.SolraLor.Diagnostics;
    using PRIRORA.SolraLor.LifeCycle;
    using PRIRORA.IODevice;
    using Metering;
    using PRIRORA.NetworkTypes;
    using Construction;
    using Snapshotting;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using Device = IODevice.Device;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TemplateTokenOutlineAttribute
    {
        /// <summary>
        /// Origin assigned to the drivers built for browsed devices.
        /// </summary>
        private const DeviceOrigin BrowsedDeviceOrigin = DeviceOrigin.Discovered;

        /// <summary>
        /// Integrator used to bring the built drivers into the system.
        /// </summary>
        private readonly BookmarkListOutlineAttribute deviceDriverIntegrator;

        [ImportingConstructor]
        private TemplateTokenOutlineAttribute(BookmarkListOutlineAttribute deviceDriverIntegrator)
        {
            this.deviceDriverIntegrator = deviceDriverIntegrator;
        }

        private static readonly TraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder",
                SourceLevels.Warning);

        /// <summary>
        /// Attempts to build the suitable drivers available for a browsed device.
        /// </summary>
        /// <param name="browsedDeviceProperties">Browsed device properties.</param>
        /// <param name="shouldBuildDriverType">Function to determine device driver build criteria.</param>
        /// <returns>Set of the <see cref="DanteDeviceDriver"/> instances that could be built; empty if none could be built.</returns>
        public HashSet<DanteDeviceDriver> AttachWindow(
            BrowsedDeviceProperties browsedDeviceProperties,
            Func<Type, bool> shouldBuildDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");

            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
                browsedDeviceProperties);

            // The Select runs lazily while the set is filled, so each candidate type is built in
            // turn, and an exception rethrown by one build ends the whole call without a set.
            // WhereNotNull drops the types whose build returned null, and equal drivers are kept
            // only once.
            var deviceDrivers = new HashSet<DanteDeviceDriver>(
                GlobalDanteDeviceDriversFactory.Instance.EditTextFile(browsedDeviceProperties)
                    .Where(shouldBuildDriverType)
                    .Select(deviceDriverType => BuildDriverForBrowsedDevice(browsedDeviceProperties, deviceDriverType))
                    .WhereNotNull());

            // An empty result is only traced at Information level; the caller receives an empty
            // set, never null.
            if (deviceDrivers.Count == 0)
            {
                traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
                    browsedDeviceProperties);
            }

            return deviceDrivers;
        }

        /// <summary>
        /// Attempts to build a specific driver type suitable for use by a browsed device.
        /// </summary>
        /// <param name="browsedDeviceProperties">Browsed device properties.</param>
        /// <param name="deviceDriverType">/Type of the device driver to be built and assigned to the device.</param>
        /// <returns>Reference a newly built <see cref="DanteDeviceDriver"/> if built, a null reference otherwise.</returns>
        private DanteDeviceDriver BuildDriverForBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // The factory's check on this browsed device and type comes first, so a rejected pair
            // consumes no hosting index.
            if (!GlobalDanteDeviceDriversFactory.Instance.BuildMethod(browsedDeviceProperties, deviceDriverType))
            {
                traceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.",
                    browsedDeviceProperties,
                    deviceDriverType);

                return null;
            }

            ushort deviceHostingIndex;
            // DeviceBuilder needs a hosting index; when none can be generated, this type is
            // skipped without a trace.
            if (!DanteDevicesHost.Instance.GenerateHostingIndex(out deviceHostingIndex))
            {
                return null;
            }

            DanteDeviceDriver deviceDriverInstance;
            try
            {
                // The builder is disposed right after use. The "as" cast yields null for any
                // device that is not a DanteDeviceDriver, which is then handled below like a
                // failed build.
                using (var deviceBuilder = new DeviceBuilder(DanteDevicesHost.Instance))
                {
                    deviceDriverInstance = deviceBuilder.GetOrBuildDevice(
                            deviceHostingIndex,
                            GlobalDanteDeviceDriversFactory.Instance,
                            deviceDriverType,
                            BrowsedDeviceOrigin)
                        as DanteDeviceDriver;
                }

                if (deviceDriverInstance == null)
                {
                    traceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.",
                        browsedDeviceProperties,
                        deviceDriverType);

                    return null;
                }
            }
            catch (Exception e)
            {
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                    browsedDeviceProperties,
                    deviceDriverType,
                    e.Message);

                // A bare throw keeps the original stack trace after the error has been traced.
                throw;
            }

            try
            {
                // The browsed properties go onto the driver before ShowNetwork, so integration
                // works on a driver that already carries them.
                deviceDriverInstance.UpdateRegistryAndReplacePage(browsedDeviceProperties);

                // ShowNetwork returns false when the driver could not integrate into the
                // environment; the driver, although already built, is then left out of the result.
                if (!deviceDriverIntegrator.ShowNetwork(deviceDriverInstance, BrowsedDeviceOrigin))
                {
                    traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                        browsedDeviceProperties,
                        deviceDriverType,
                        deviceDriverInstance);

                    return null;
                }

                {
                    DanteDeviceConfigurationMemento lastSnapshot;
                    // A configuration is loaded only when a snapshot is stored for this DeviceId;
                    // otherwise the driver keeps the configuration it was built with.
                    if (DanteDeviceConfigurationSnapshotter.Instance.TryRetrieveSnapshotDataLookup(
                        deviceDriverInstance.DeviceId,
                        out lastSnapshot))
                    {
                        deviceDriverInstance.LoadConfigData(lastSnapshot);
                    }
                }

                {
                    // The network status is copied only when the browsed DeviceId resolves to a
                    // network node; otherwise NodeNetworkStatus is left unchanged.
                    var networkNode = browsedDeviceProperties.DeviceId.GetDevice();
                    if (networkNode != null)
                    {
                        deviceDriverInstance.NodeNetworkStatus = networkNode.GetNetworkNodeNetworkStatus();
                    }
                }

                // The allowed flag is looked up by the browsed device name, not by its DeviceId.
                deviceDriverInstance.IsAllowed = NetManager.Instance.AllowedDevicesDatabase.IsDeviceAllowed(
                    browsedDeviceProperties.Name);
            }
            catch (Exception e)
            {
                // Any exception after a successful build, including one from integration or
                // snapshot loading, is traced and rethrown, so AttachWindow does not finish its
                // set.
                traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                    browsedDeviceProperties,
                    deviceDriverType,
                    e.Message);

                throw;
            }

            return deviceDriverInstance;
        }
    }
}
