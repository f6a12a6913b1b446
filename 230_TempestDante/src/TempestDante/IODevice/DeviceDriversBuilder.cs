/*
 * Turns a browse result into new device drivers. For each driver type that the global factory
 * offers for the browsed device and the caller's filter accepts, it builds a driver on a freshly
 * generated hosting index and applies the browsed properties. It then integrates the driver
 * through ServerSettingsToolboxSite, loads any saved configuration snapshot and sets network
 * status and allowed state. A failed step that throws no exception yields null, and null results
 * are filtered out of the returned set; an exception is traced and rethrown. The static extension
 * methods pick driver factories or types by each factory's DeviceClassification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.DanteDotNet.Browsing;

using PRIRORA.IODevice;

using PRIRORA.SolraLor;

using PRIRORA.NetworkTypes.IODevice;

using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// A class that builds relevant Dante device drivers based on browsed Dante devices.
    /// </summary>
    /// 
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class DomainScopeToolboxSite
    {
        /// <summary>
        /// Constructs a <see cref="DomainScopeToolboxSite"/>.
        /// Should only be constructed by MEF, and be a shared instance.
        /// </summary>
        /// <param name="deviceDriverIntegrator">The service that integrates devices into the environment.</param>
        /// 
        [ImportingConstructor]
        private DomainScopeToolboxSite(ServerSettingsToolboxSite deviceDriverIntegrator)
        {
            _DeviceDriverIntegrator = deviceDriverIntegrator;
        }

        /// <summary>
        /// Builds all relevant device drivers given an PRIRORA DANTE Browse Result.
        /// </summary>
        /// <param name="browsedDeviceProperties">The Browsed Device Properties.</param>
        /// <param name="shouldBuildDriverType">A filter to run over the device driver types.</param>
        /// <returns>The device drivers.</returns>
        /// 
        public HashSet<DanteDeviceDriver> FreeCondition(
            BrowsedDeviceProperties browsedDeviceProperties, Func<Type, bool> shouldBuildDriverType)
        {
            // The lambda only captures browsedDeviceProperties and runs lazily inside the LINQ
            // chain below, so it is first invoked after the asserts.
            var buildDriver = new Func<Type, DanteDeviceDriver>(
                deviceDriverType => BuildDriverForBrowsedDevice(browsedDeviceProperties, deviceDriverType));

            PriroraAssert.Assert(browsedDeviceProperties != null);
            PriroraAssert.Assert(shouldBuildDriverType != null);

            _Directory.TraceEvent(TraceEventType.Information, 0,
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.",
                browsedDeviceProperties);

            // The chain is enumerated once, by the HashSet constructor. It yields candidate types
            // for the browsed device, applies the caller's filter, makes one build attempt per
            // type and drops null results. Because BuildDriverForBrowsedDevice rethrows, an
            // exception for one type stops the enumeration, and this method throws without
            // returning drivers already built for earlier types.
            var combinedDeviceDriver =
                new HashSet<DanteDeviceDriver>(
                    GlobalDanteDeviceDriversFactory.Instance
                    .IncreasePlugin(browsedDeviceProperties)
                    .Where(shouldBuildDriverType)
                    .Select(buildDriver)
                    .WhereNotNull()
                );

            // An empty set is a normal result: there were no candidate types, the filter rejected
            // them all, or every build attempt returned null.
            if (combinedDeviceDriver.Count == 0)
            {
                _Directory.TraceEvent(TraceEventType.Information, 0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.",
                    browsedDeviceProperties);
            }

            return combinedDeviceDriver;
        }

        /// <summary>
        /// Returns null when ClosePartition reports anything other than false for the type, when no
        /// hosting index can be generated, when the built device is not a DanteDeviceDriver, or
        /// when integration fails. Exceptions are traced and rethrown.
        /// </summary>
        private DanteDeviceDriver BuildDriverForBrowsedDevice(
            BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null);
            PriroraAssert.Assert(deviceDriverType != null);

            // Any result other than false makes the type count as already driven, so it is skipped
            // with a warning instead of being built a second time.
            var browsedNetworkNodeNetworkStatus =
                GlobalDanteDeviceDriversFactory.Instance
                .ClosePartition(browsedDeviceProperties, deviceDriverType);
            if (browsedNetworkNodeNetworkStatus != false)
            {
                _Directory.TraceEvent(TraceEventType.Warning, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): device driver already exists.",
                    browsedDeviceProperties, deviceDriverType);
                return null;
            }

            ushort hostingIndex;
            // A hosting index must be obtained before building; if none can be generated the type
            // is skipped without any trace.
            if (!DanteDevicesHost.Instance.GenerateHostingIndex(out hostingIndex))
            {
                return null;
            }

            DanteDeviceDriver newDeviceDriver;
            try
            {
                // The builder is disposed as soon as the device is obtained, before any of the
                // configuration below.
                using (var deviceBuilder = new DeviceBuilder(DanteDevicesHost.Instance))
                {
                    // The as cast turns a built device of another type into null, which is handled
                    // as a build failure just below. HardDisk is passed here and again at
                    // integration, where it selects the grouping id.
                    newDeviceDriver =
                        deviceBuilder.GetOrBuildDevice(
                            hostingIndex, GlobalDanteDeviceDriversFactory.Instance, deviceDriverType,
                            DeviceOrigin.HardDisk) as
                            DanteDeviceDriver;
                }

                if (newDeviceDriver == null)
                {
                    _Directory.TraceEvent(TraceEventType.Warning, 0,
                        "BuildDriverForBrowsedDevice({0}, {1}): No driver instance could be built.",
                        browsedDeviceProperties, deviceDriverType);
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Only the message is traced; the exception is rethrown unchanged, so callers
                // still see the original stack.
                _Directory.TraceEvent(TraceEventType.Error, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Failed to build Dante device driver: {2}.",
                    browsedDeviceProperties, deviceDriverType, ex.Message);

                throw;
            }

            try
            {
                // Browsed properties are applied before integration, so integration works on a
                // driver that already carries them; keep this order when reordering steps.
                newDeviceDriver.CloseToolbarAndFindStore(browsedDeviceProperties);

                // On integration failure the driver built above is not returned, and the null is
                // dropped by the caller's WhereNotNull.
                if (!_DeviceDriverIntegrator.BuildAssistant(newDeviceDriver, DeviceOrigin.HardDisk))
                {
                    _Directory.TraceEvent(TraceEventType.Error, 0,
                        "BuildDriverForBrowsedDevice({0}, {1}): Failed during integration ({2}).",
                        browsedDeviceProperties, deviceDriverType, newDeviceDriver);
                    return null;
                }


                DanteDeviceConfigurationMemento configData;
                // A snapshot saved under this device id, if present, is loaded only after
                // integration has succeeded; without one the driver keeps its built state.
                if (DanteDeviceConfigurationSnapshotter.Instance
                    .TryRetrieveSnapshotDataLookup(newDeviceDriver.DeviceId, out configData))
                {
                    newDeviceDriver.LoadConfigData(configData);
                }

                var networkNode = browsedDeviceProperties.DeviceId.GetDevice();
                // When the browsed id resolves to no network node, NodeNetworkStatus keeps
                // whatever value the driver was built with.
                if (networkNode != null)
                {
                    newDeviceDriver.NodeNetworkStatus =
                        PRIRORA.DanteDotNet.DanteAPI.Browser.GetNetworkNodeNetworkStatus(networkNode);
                }

                // Allowed state is looked up by the browsed name, not by the device id.
                newDeviceDriver.IsAllowed =
                    NetManager.Instance.AllowedDevicesDatabase
                    .IsDeviceAllowed(browsedDeviceProperties.Name);
            }
            catch (Exception ex)
            {
                _Directory.TraceEvent(TraceEventType.Error, 0,
                    "BuildDriverForBrowsedDevice({0}, {1}): Building of a device driver failed: {2}.",
                    browsedDeviceProperties, deviceDriverType, ex.Message);

                throw;
            }

            return newDeviceDriver;
        }

        private readonly ServerSettingsToolboxSite _DeviceDriverIntegrator;

        private static readonly TraceSource _Directory =
            new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", SourceLevels.Warning);
    }

    static class StoreStreamToolboxSite
    {
        /// <summary>
        /// Maps each factory's classification to its driver type. ToDictionary throws if two
        /// factories share a classification, so the sequence must hold at most one factory per
        /// classification.
        /// </summary>
        public static Dictionary<Classification, Type> PublishDeployment(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null);

            return
                deviceDriverFactories.ToDictionary<DeviceDriverFactory, Classification, Type>(
                    deviceDriverFactory => deviceDriverFactory.DeviceClassification,
                    deviceDriverFactory => deviceDriverFactory.DeviceType);
        }

        /// <summary>
        /// Returns, as an array, only the factories whose classification is a
        /// DanteDeviceClassification that accepts the browsed device. Factories with any other
        /// classification, or none, are excluded because the as cast yields null.
        /// </summary>
        public static DeviceDriverFactory[] FindStore(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories,
            BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(deviceDriverFactories != null);
            PriroraAssert.Assert(browsedDeviceProperties != null);

            return
                deviceDriverFactories
                .Where(deviceDriverFactory =>
                {
                    var danteDeviceClassification =
                        deviceDriverFactory.DeviceClassification as
                            DanteDeviceClassification;
                    return danteDeviceClassification != null &&
                        danteDeviceClassification.CheckBrowsedDevice(browsedDeviceProperties);
                }
                ).ToArray();
        }

        /// <summary>
        /// Returns the driver type of the first factory in sequence order whose classification is
        /// generic, or null if there is none. Unlike FindStore it reads DeviceClassification
        /// directly, so every factory it reaches must have a non-null classification.
        /// </summary>
        public static Type BuildAssistant(
            this IEnumerable<DeviceDriverFactory> deviceDriverFactories)
        {
            PriroraAssert.Assert(deviceDriverFactories != null);

            var genericDeviceDriverFactory =
                deviceDriverFactories.FirstOrDefault(deviceDriverFactory =>
                    deviceDriverFactory.DeviceClassification.IsGeneric);

            return genericDeviceDriverFactory == null ? null : genericDeviceDriverFactory.DeviceType;
        }
    }
}
