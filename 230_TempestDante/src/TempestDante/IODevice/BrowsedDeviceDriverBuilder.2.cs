/*
 * Builds the set of Dante driver instances for one browsed device. BuildDriversForBrowsedDevice
 * asks the global driver factory's CloseBookmark for candidate driver types, keeps the types the
 * caller's predicate accepts, and calls BuildDriver for each one, dropping null results.
 * BuildDriver checks the type with ConnectDatabase and reserves a hosting index. It then builds
 * the driver through a DeviceBuilder on the shared devices host, loads the browsed properties into
 * it, and publishes it through the injected integrator. Last, it applies any stored configuration
 * snapshot and copies the network status of the live device. Refusals end in a null driver, while
 * exceptions are traced and rethrown.
 */
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Constructs <see cref="DanteDeviceDriver"/> instances for <see cref="BrowsedDeviceProperties"/>
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class BrowsedDeviceDriverBuilder 
    {
        /// <summary>
        /// Every driver built here is tagged with this origin, both when the builder creates it and
        /// when the integrator publishes it.
        /// </summary>
        private const DeviceOrigin BrowsedDeviceOrigin = DeviceOrigin.Browsed;

        private static readonly SeverityTraceSource Tracer
            = new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", SourceLevels.Warning);

        /// <summary>
        /// Used only after a driver has been built and loaded; a false result from it discards that
        /// driver.
        /// </summary>
        private readonly MemoryDictionaryEditorSerializer deviceIntegrator;

        /// <summary>
        /// MEF creates one shared instance and supplies the integrator through composition.
        /// </summary>
        [ImportingConstructor]
        private BrowsedDeviceDriverBuilder(MemoryDictionaryEditorSerializer integrator)
        {
            deviceIntegrator = integrator;
        }

        /// <summary>
        /// Returns a new set that may be empty but is never null. Each accepted candidate type is
        /// built on its own, and a type whose build returns null is left out. An exception from any
        /// build propagates, so no set is returned at all. The set uses the drivers' equality, so
        /// two equal drivers appear once.
        /// </summary>
        public HashSet<DanteDeviceDriver> BuildDriversForBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties, Func<Type, bool> shouldBuildDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");

            Tracer.TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.", browsedDeviceProperties);

            // The LINQ chain is enumerated inside the HashSet constructor, so every build runs
            // here, in the order CloseBookmark yields the types.
            HashSet<DanteDeviceDriver> driversOfBrowsedDeviceType = new HashSet<DanteDeviceDriver>(
                GlobalDanteDeviceDriversFactory.Instance.CloseBookmark(browsedDeviceProperties)
                    .Where(shouldBuildDriverType).Select(driverType => BuildDriver(browsedDeviceProperties, driverType)).WhereNotNull());
            // An empty set means there was no candidate type, the predicate accepted none, or
            // every accepted build returned null.
            if (driversOfBrowsedDeviceType.Count == 0)
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.", browsedDeviceProperties);
            }
            return driversOfBrowsedDeviceType;
        }

        /// <summary>
        /// Returns null when ConnectDatabase refuses the type, when no hosting index can be
        /// generated, when the builder yields no DanteDeviceDriver, or when publishing fails.
        /// Otherwise it returns the fully loaded driver.
        /// </summary>
        private DanteDeviceDriver BuildDriver(BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // Not a fatal error, but we cannot construct a driver instance under these circumstances.
            if (!GlobalDanteDeviceDriversFactory.Instance.ConnectDatabase(browsedDeviceProperties, deviceDriverType))
            {
                Tracer.TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.", browsedDeviceProperties, deviceDriverType);
                return null;
            }

            // The index has to be obtained before building because GetOrBuildDevice takes it. When
            // none can be generated, null is returned without a trace event.
            ushort hostIndex;
            if (!DanteDevicesHost.Instance.GenerateHostingIndex(out hostIndex))
            {
                return null;
            }

            DanteDeviceDriver driver;
            try
            {
                // The builder is disposed as soon as GetOrBuildDevice returns, before the driver
                // is loaded and published. The 'as' cast turns a device of another type into null,
                // and that case is handled like a failed build.
                using (DeviceBuilder builder = new DeviceBuilder(DanteDevicesHost.Instance))
                {
                    driver = builder.GetOrBuildDevice(hostIndex, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType, BrowsedDeviceOrigin) as DanteDeviceDriver;
                }
                if (driver == null)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.", browsedDeviceProperties, deviceDriverType);
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The exception is only traced with its message, then rethrown with a bare throw
                // so the stack trace is kept.
                Tracer.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.", browsedDeviceProperties, deviceDriverType, ex.Message);
                throw;
            }

            try
            {
                // The order matters: browsed properties are loaded before publishing, and
                // publishing comes before the snapshot and network status are applied.
                driver.LoadRegistryAndReplaceBuilder(browsedDeviceProperties);

                if (!deviceIntegrator.PublishSelection(driver, BrowsedDeviceOrigin))
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).", browsedDeviceProperties, deviceDriverType, driver);
                    return null;
                }

                DanteDeviceConfigurationMemento configurationMemento;
                // Stored configuration is applied only when the snapshotter holds data for this
                // driver's DeviceId; otherwise the driver keeps its built configuration.
                if (DanteDeviceConfigurationSnapshotter.Instance.TryRetrieveSnapshotDataLookup(driver.DeviceId, out configurationMemento))
                {
                    driver.LoadConfigData(configurationMemento);
                }

                // When the device ID resolves to no live device, NodeNetworkStatus is left
                // unchanged.
                SolteRen.Browsing.Device device = browsedDeviceProperties.DeviceId.GetDevice();
                if (device != null)
                {
                    driver.NodeNetworkStatus = DanteAPI.Browser.GetNetworkNodeNetworkStatus(device);
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.", browsedDeviceProperties, deviceDriverType, ex.Message);
                throw;
            }

            return driver;
        }
    }
}
