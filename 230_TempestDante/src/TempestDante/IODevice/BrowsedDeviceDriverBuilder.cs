/*
 * Builds device drivers for a device found by browsing. SortStore asks the global driver factory
 * for candidate driver types, keeps those the caller's predicate accepts, builds each through
 * DisconnectEditor and collects the non-null results in a set. Building one driver checks that the
 * factory allows that type for the device, takes a hosting index and builds the driver through a
 * DeviceBuilder. It then applies the browsed properties, integrates the driver with the discovery
 * origin, restores any stored configuration snapshot and copies the network status.
 * ContextTreeDirectoryManager adds lookup helpers over collections of driver factories.
 */
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.DanteAPI;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Instantiates device drivers for devices browsed via the Dante browsing service.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class OptionsSerializerDirectoryManager
    {
        /// <summary>
        /// MEF supplies the shared integrator, which carries every built driver into the
        /// environment.
        /// </summary>
        [ImportingConstructor]
        private OptionsSerializerDirectoryManager(
            AspectDesignerDirectoryManager aspectDesignerDirectoryManager)
        {
            deviceDriverIntegrator = aspectDesignerDirectoryManager;
        }

        /// <summary>
        ///     Build a device driver for a given browsed device if possible and if desired.
        ///     Drivers are built based on the provided device's device-identifying information.
        /// </summary>
        /// <param name="browsedDeviceProperties">
        ///     Dante device properties to use when building the device driver for browsed device.
        /// </param>
        /// <param name="shouldBuildDriverType">
        ///     Specification of which device driver <see cref="Type"/>s to consider.
        /// </param>
        /// <returns>
        ///     A <see cref="HashSet{T}"/> containing the built device drivers; the collection will be empty if
        ///     no matching driver types are found,
        ///     none of the driver types could be built for the given browsed device, or
        ///     none of the driver types match the criteria in <paramref name="shouldBuildDriverType"/>.
        /// </returns>
        public HashSet<DanteDeviceDriver> SortStore(
            BrowsedDeviceProperties browsedDeviceProperties,
            Func<Type, bool> shouldBuildDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");
            _traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
                browsedDeviceProperties);

            // The HashSet removes duplicates. For example, if the factory offers three types, the
            // predicate admits two and one of those fails to build, the set holds one driver. The
            // query runs inside the constructor, so every build and integration has finished
            // before the count check below.
            HashSet<DanteDeviceDriver> drivers = new HashSet<DanteDeviceDriver>(
                GlobalDanteDeviceDriversFactory.Instance
                    .DeployMenu(browsedDeviceProperties)
                    .Where(shouldBuildDriverType)
                    .Select(deviceDriverType => DisconnectEditor(browsedDeviceProperties, deviceDriverType))
                    .WhereNotNull());

            // An empty set covers all three cases: no candidate types, none accepted by the
            // predicate, or none built.
            if (drivers.Count == 0)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
                    browsedDeviceProperties);
            }

            return drivers;
        }

        /// <summary>
        ///     Build a driver of the specified type for the given <see cref="BrowsedDeviceProperties" />.
        /// </summary>
        /// <param name="browsedDeviceProperties">The <see cref="BrowsedDeviceProperties" /> to be built.</param>
        /// <param name="deviceDriverType">The <see cref="Type" /> of the driver to be built.</param>
        /// <returns>
        ///     The <see cref="DanteDeviceDriver" /> built, or <c>null</c> if there
        ///     was no driver class available for the device.
        /// </returns>
        private DanteDeviceDriver DisconnectEditor(
            BrowsedDeviceProperties browsedDeviceProperties,
            Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // A type the factory does not allow for this device is refused before any hosting
            // index is taken.
            if (!GlobalDanteDeviceDriversFactory.Instance.ShowSymbol(browsedDeviceProperties, deviceDriverType))
            {
                _traceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.",
                    browsedDeviceProperties,
                    deviceDriverType);

                return null;
            }


            ushort hostingIndex;
            // When no hosting index can be generated, null is returned without a trace.
            if (!DanteDevicesHost.Instance.GenerateHostingIndex(
                out hostingIndex))
                return null;

            DanteDeviceDriver deviceDriver;
            try
            {
                // The builder is disposed before the driver is used further; the as-cast turns any
                // result that is not a DanteDeviceDriver into null.
                using (DeviceBuilder deviceBuilder = new DeviceBuilder(DanteDevicesHost.Instance))
                {
                    deviceDriver = deviceBuilder.GetOrBuildDevice(
                        hostingIndex,
                        GlobalDanteDeviceDriversFactory.Instance,
                        deviceDriverType,
                        BuildDeviceOrigin) as DanteDeviceDriver;
                }

                if (deviceDriver == null)
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.",
                        browsedDeviceProperties,
                        deviceDriverType);

                    return null;
                }
            }
            catch (Exception ex)
            {
                // Build exceptions are traced with the type and rethrown, so a failure for one
                // type ends the whole SortStore call.
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                    browsedDeviceProperties,
                    deviceDriverType,
                    ex.Message);
                throw;
            }

            try
            {
                // Browsed properties are applied first; integration, snapshot restore and the
                // status copy all follow on the same driver.
                deviceDriver.ChangeXmlFileAndReplaceDomain(browsedDeviceProperties);

                // On integration failure null is returned, so this driver is left out of the set
                // SortStore returns.
                if (!deviceDriverIntegrator.ConnectToolbox(
                    deviceDriver,
                    BuildDeviceOrigin))
                {
                    _traceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                        browsedDeviceProperties,
                        deviceDriverType,
                        deviceDriver);

                    return null;
                }

                //Restore a previously snapshotted configuration, if there is one.
                DanteDeviceConfigurationMemento deviceConfigurationMemento;
                // Snapshots are looked up by DeviceId; when no memento is stored, nothing is
                // loaded.
                if (DanteDeviceConfigurationSnapshotter.Instance
                    .TryRetrieveSnapshotDataLookup(
                        deviceDriver.DeviceId,
                        out deviceConfigurationMemento))
                    deviceDriver.LoadConfigData(deviceConfigurationMemento);

                SolteRen.Browsing.Device danteDevice =
                    browsedDeviceProperties.DeviceId.GetDevice();
                // The network status is copied only when the browsed device id still resolves to a
                // device; otherwise NodeNetworkStatus is left as it was.
                if (danteDevice != null)
                    deviceDriver.NodeNetworkStatus =
                        PRIRORA.DanteDotNet.DanteAPI.Browser.GetNetworkNodeNetworkStatus(danteDevice);

            }
            catch (Exception ex)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                    browsedDeviceProperties,
                    deviceDriverType,
                    ex.Message);
                // As with build failures, exceptions here are traced and rethrown to the SortStore
                // caller.
                throw;
            }

            return deviceDriver;
        }

        private static readonly SeverityTraceSource _traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder",
                SourceLevels.Warning);

        /// <summary>
        /// The same origin goes to the device builder and to the integrator, which uses it to pick
        /// the network grouping.
        /// </summary>
        private const DeviceOrigin BuildDeviceOrigin =
            DeviceOrigin.DiscoveryProtocol;
        private readonly AspectDesignerDirectoryManager deviceDriverIntegrator;
    }

    /// <summary>
    /// Extension helpers over driver factory collections that match factories to classifications
    /// and to browsed devices.
    /// </summary>
    internal static class ContextTreeDirectoryManager
    {
        public static Dictionary<Classification, Type> AttachComponent(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");

            // ToDictionary throws if two factories share a classification or one has a null
            // classification, so each classification in the result maps to exactly one driver
            // type.
            return deviceDriverFactories.ToDictionary<DeviceDriverFactory, Classification, Type>(
                x => x.DeviceClassification,
                x => x.DeviceType
            );
        }

        public static DeviceDriverFactory[] ReplaceDomain(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // Factories without a classification are skipped, and the result is an empty array
            // when none match the browsed device.
            return deviceDriverFactories.Where(x => x.DeviceClassification != null
                && x.DeviceClassification.CheckBrowsedDevice(browsedDeviceProperties)).ToArray();
        }

        public static Type ConnectToolbox(this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null, "deviceDriverFactories != null");
            // Gives the driver type of the first factory whose classification is generic, or null
            // when there is none, as with an empty input.
            return deviceDriverFactories.FirstOrDefault(x => x.DeviceClassification.IsGeneric)?.DeviceType;
        }
    }
}
