/*
 * Builds new drivers for a browsed device. The global factory proposes driver types for the
 * browsed properties, the caller's predicate filters them, and each remaining type goes through
 * BuildDriverForBrowsedDevice. Null results are dropped, and the remaining drivers are collected
 * into a set. Each build checks the type with TestEmulator, reserves a hosting index, creates the
 * driver with BrowsedFromDante origin through DeviceBuilder, applies the browsed properties, and
 * integrates the driver through the imported integrator. Exceptions from construction or
 * integration are logged and rethrown; other failures return null.
 */
using PRIRORA.Config;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Construction;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Builds and integrates drivers for Dante devices as they're browsed.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class QueueLoaderDatabaseEditor
    {
        private const DeviceOrigin Origin = DeviceOrigin.BrowsedFromDante;
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", SourceLevels.Warning);
        private readonly PartitionOptionsDatabaseEditor deviceDriverIntegrator;

        [ImportingConstructor]
        private QueueLoaderDatabaseEditor(PartitionOptionsDatabaseEditor deviceDriverIntegrator)
        {
            this.deviceDriverIntegrator = deviceDriverIntegrator;
        }

        /// <summary>
        /// The query is enumerated inside the HashSet constructor, so the types are built one after
        /// another at that point. An exception from one build propagates out of this method, and
        /// drivers already built earlier in the sequence are not returned.
        /// </summary>
        public HashSet<DanteDeviceDriver> InsertXmlFile(BrowsedDeviceProperties browsedDeviceProperties, System.Func<Type, bool> shouldBuildDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");

            Log.TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.", (object) browsedDeviceProperties);
            var deviceDrivers = new HashSet<DanteDeviceDriver>(GlobalDanteDeviceDriversFactory.Instance.ExtractBuilder(browsedDeviceProperties)
                                                                                              .Where(shouldBuildDriverType)
                                                                                              .Select(deviceDriverType => BuildDriverForBrowsedDevice(browsedDeviceProperties, deviceDriverType))
                                                                                              .WhereNotNull());

            // No drivers found means that there are no device driver types available that support the browsed device.
            if (deviceDrivers.Count == 0)
            {
                // An empty set also results when the predicate rejected every type or every build
                // returned null, not only when no type exists.
                Log.TraceEvent(TraceEventType.Information, 0, "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.", (object) browsedDeviceProperties);
            }
            return deviceDrivers;
        }

        private DanteDeviceDriver BuildDriverForBrowsedDevice(BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // Returns null before reserving a hosting index when TestEmulator rejects this type
            // for these properties.
            if (!GlobalDanteDeviceDriversFactory.Instance.TestEmulator(browsedDeviceProperties, deviceDriverType))
            {
                Log.TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.", browsedDeviceProperties, deviceDriverType);
                return null;
            }

            ushort deviceNumber;
            // With no free hosting index, the type is skipped and contributes nothing to the set.
            if (!DevicesHost.Instance.GenerateHostingIndex(out deviceNumber))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;
            try
            {
                using (var deviceBuilder = new DeviceBuilder(DevicesHost.Instance))
                {
                    // Uses the same BrowsedFromDante origin that is later passed to the
                    // integrator, which chooses the driver's grouping from it.
                    deviceDriver = deviceBuilder.GetOrBuildDevice(deviceNumber, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType, DeviceOrigin.BrowsedFromDante) as DanteDeviceDriver;
                }

                if (deviceDriver == null)
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.", browsedDeviceProperties, deviceDriverType);
                    return null;
                }
            }
            catch (System.Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.", browsedDeviceProperties, deviceDriverType, exception.Message);
                // The bare throw rethrows the exception with its original stack, so the caller's
                // HashSet construction fails with the real cause.
                throw;
            }

            try
            {
                // Browsed properties are applied before integration. When integration returns
                // false, this method returns null and does nothing further with the built driver.
                deviceDriver.DeleteActivityAndExtractControl(browsedDeviceProperties);
                if (!deviceDriverIntegrator.EnableQueue(deviceDriver, DeviceOrigin.BrowsedFromDante))
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).", browsedDeviceProperties, deviceDriverType, deviceDriver);
                    return null;
                }
            }
            catch (System.Exception exception)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.", browsedDeviceProperties, deviceDriverType, exception.Message);
                // Rethrown after logging, as in the construction step, so failures during
                // integration also abort the whole InsertXmlFile call.
                throw;
            }

            return deviceDriver;
        }
    }
}
