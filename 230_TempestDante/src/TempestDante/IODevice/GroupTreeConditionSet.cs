/*
 * Builds every applicable Dante device driver for a device found by browsing. AttachDialog asks
 * the global factory for candidate driver types via FormatVector, keeps those the caller's
 * predicate accepts, builds one driver per type and returns the non-null results as a set.
 * Building one type checks ResolveSymbol, reserves a hosting index, gets or builds the device with
 * the enumeration origin, hands it the browsed properties and passes it to the drives manager's
 * DeleteStore. Expected failures return null and are dropped from the set, while exceptions are
 * logged and rethrown.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Snapshotting;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Builds Fenrovo Dante device drivers from a <see cref="BrowsedDeviceProperties"/>.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class GroupTreeConditionSet
    {
        private const DeviceOrigin deviceOrigin = DeviceOrigin.EnumerationOrBuilt;

        private readonly DriveAttributeConditionSet drivesManager;

        [ImportingConstructor]
        private GroupTreeConditionSet(DriveAttributeConditionSet drivesManager)
        {
            this.drivesManager = drivesManager;
        }

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", SourceLevels.Warning);
        /// <summary>
        /// The HashSet constructor runs the whole query at once, so every accepted type is built
        /// during this call. An exception rethrown by BuildDeviceDriver ends the call with no set
        /// returned, even if earlier types were already built. If GetOrBuildDevice hands back the
        /// same instance for two types, it appears once in the result.
        /// </summary>
        public HashSet<DanteDeviceDriver> AttachDialog(BrowsedDeviceProperties browsedDeviceProperties, Func<Type, bool> shouldBuildDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(shouldBuildDriverType != null, "shouldBuildDriverType != null");

            GroupTreeConditionSet.TraceSource.TraceEvent(
                TraceEventType.Information, 
                0, 
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
                browsedDeviceProperties);

            var deviceDriversToAttempt =
                new HashSet<DanteDeviceDriver>(GlobalDanteDeviceDriversFactory.Instance
                                                                              .FormatVector(browsedDeviceProperties)
                                                                              .Where(shouldBuildDriverType)
                                                                              .Select(
                                                                                  deviceDriverType
                                                                                      => this.BuildDeviceDriver(
                                                                                          browsedDeviceProperties, deviceDriverType))
                                                                              .WhereNotNull());

            // When no type could be built the result is an empty set, not null, and the case is
            // traced only at Information level.
            if (deviceDriversToAttempt.Count == 0)
            {
                GroupTreeConditionSet.TraceSource.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
                    browsedDeviceProperties);

            }

            return deviceDriversToAttempt;
        }

        private DanteDeviceDriver BuildDeviceDriver(BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");

            // A type that ResolveSymbol rejects for these properties is skipped with a warning;
            // returning null lets AttachDialog drop it.
            if (!GlobalDanteDeviceDriversFactory.Instance.ResolveSymbol(browsedDeviceProperties, deviceDriverType))
            {
                GroupTreeConditionSet.TraceSource.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): not safe to build a driver of the provided type.",
                    browsedDeviceProperties,
                    deviceDriverType);

                return null;
            }

            ushort deviceIndex;
            // When no hosting index is available this type is skipped silently, since the caller
            // filters out null.
            if (!DevicesHost.Instance.GenerateHostingIndex(out deviceIndex))
            {
                return null;
            }

            DanteDeviceDriver deviceDriver;
            try
            {
                using (var deviceBuilder = new DeviceBuilder(DevicesHost.Instance))
                {
                    deviceDriver =
                        deviceBuilder.GetOrBuildDevice(deviceIndex, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType, DeviceOrigin.EnumerationOrBuilt) as
                        DanteDeviceDriver;
                }

                // The as-cast makes a built device that is not a DanteDeviceDriver look the same
                // as no device; both are reported as no instance built.
                if (deviceDriver == null)
                {
                    GroupTreeConditionSet.TraceSource.TraceEvent(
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
                GroupTreeConditionSet.TraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                    browsedDeviceProperties,
                    deviceDriverType,
                    e.Message);
                // Rethrowing after logging keeps the message in the trace while the exception
                // still reaches AttachDialog's caller.
                throw;
            }

            try
            {
                // The browsed properties are given to the driver before integration. If this call
                // or DeleteStore throws, the exception is logged as a build failure and rethrown
                // rather than turned into null.
                deviceDriver.FreeCommandAndPublishAssistant(browsedDeviceProperties);

                // A false result from DeleteStore counts as an integration failure: it is logged
                // and null is returned, so this driver is left out of the result set.
                if (!this.drivesManager.DeleteStore(deviceDriver, DeviceOrigin.EnumerationOrBuilt))
                {
                    GroupTreeConditionSet.TraceSource.TraceEvent(TraceEventType.Error,
                                  0,
                                  "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                                  browsedDeviceProperties,
                                  deviceDriverType,
                                  deviceDriver);
                    return null;
                }
            }
            catch (Exception e)
            {
                GroupTreeConditionSet.TraceSource.TraceEvent(TraceEventType.Error,
                              0,
                              "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                              browsedDeviceProperties,
                              deviceDriverType,
                              e.Message);
                throw;
            }

            return deviceDriver;
        }
    }
}
