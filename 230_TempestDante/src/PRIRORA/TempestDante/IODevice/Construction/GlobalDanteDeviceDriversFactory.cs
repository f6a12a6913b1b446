using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary> A device drivers factory. </summary>
    /// <remarks> Thread safe. </remarks>
    public sealed class GlobalDanteDeviceDriversFactory : ICreatesDeviceDrivers
    {
        /// <summary> Gets the only instance of this class. </summary>
        /// <value> The instance. </value>
        public static GlobalDanteDeviceDriversFactory Instance
        {
            // The instance is created on first access; Lazy<T> with default mode makes that
            // creation thread safe.
            get { return LazyInstance.Value; }
        }

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("GlobalDanteDeviceDriversFactory", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Registration order matters: lookups by device type and the generic fallback both take
        /// the first matching factory.
        /// </summary>
        private readonly List<DeviceDriverFactory> factories;

        private static readonly Lazy<GlobalDanteDeviceDriversFactory> LazyInstance =
            new Lazy<GlobalDanteDeviceDriversFactory>(() => new GlobalDanteDeviceDriversFactory());

        private GlobalDanteDeviceDriversFactory()
        {
            factories = new List<DeviceDriverFactory>();
        }

        /// <summary> Adds a device driver factory to the possible list of factories.</summary>
        /// <param name="deviceDriverFactory"> The device driver factory. </param>
        public void RegisterDeviceDriverFactory(DeviceDriverFactory deviceDriverFactory)
        {
            PriroraAssert.Assert(deviceDriverFactory != null, "deviceDriverFactory != null");
            // Registering the same factory twice is a no-op, so repeated registration at startup
            // cannot create duplicates.
            if (!factories.Contains(deviceDriverFactory))
            {
                factories.Add(deviceDriverFactory);
            }
        }

        /// <summary> Adds a device driver factory(s) to the possible list of factories.</summary>
        /// <param name="deviceDriverFactories"> A variable-length parameters list containing device driver factories. </param>
        public void RegisterDeviceDriverFactories(params DeviceDriverFactory[] deviceDriverFactories)
        {
            // Each factory goes through the single-factory path, so null checks and duplicate
            // skipping apply per element.
            deviceDriverFactories.ForEach(RegisterDeviceDriverFactory);
        }

        /// <summary> Searches for a device driver factory with the specified device driver type.</summary>
        /// <param name="deviceDriverType"> Type of the device driver. </param>
        /// <returns> The found device driver factory, or null. </returns>
        private DeviceDriverFactory FindFactory(Type deviceDriverType)
        {
            // Returns null when no factory matches; callers must log and return null rather than
            // dereference it.
            return factories.FirstOrDefault(deviceDriverFactory => deviceDriverFactory.DeviceType == deviceDriverType);
        }

        /// <summary> Gets a dictionary of classifications mapped to a valid device driver type. </summary>
        /// <value> The supported classifications and related device driver type. </value>
        public Dictionary<Classification, Type> SupportedClassifications
        {
            get
            {
                // The map is recomputed from the current factory list on every read, so newly
                // registered factories appear at once.
                return DeviceDriverFactoryEnumerableExtensions.ToDeviceTypesByClassification(factories);
            }
        }

        /// <summary> Queries if a batch build of an emulator is supported.</summary>
        /// <param name="browsedDeviceProperties"> The browsed device properties. </param>
        /// <param name="deviceDriverType"> Type of the device driver. </param>
        /// <returns> Null if it fails, else the true if supported, false if not supported. </returns>
        internal bool? BatchBuildEmulator(BrowsedDeviceProperties browsedDeviceProperties, Type deviceDriverType)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(deviceDriverType != null, "deviceDriverType != null");
            PriroraAssert.Assert(deviceDriverType.IsSubclassOf(typeof(DanteDeviceDriver)), "deviceDriverType.IsSubclassOf(typeof(DanteDeviceDriver))");

            // A missing factory yields null instead of false, so callers can tell "no factory"
            // apart from "not supported".
            var factory = FindFactory(deviceDriverType);
            if (factory != null)
            {
                var factoryType = factory.ConvertDanteDeviceIdToDriverDeviceId(browsedDeviceProperties.DeviceId);
                // True when at least one existing driver already has the device ID this factory
                // derives from the browsed device.
                return DeviceDriverLookup.Instance.FindDeviceDrivers(driver => driver.DeviceId == factoryType).Any();
            }
            ((System.Diagnostics.TraceSource)Trace).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot find device driver factory for device drivers of type {0}", deviceDriverType);
            return null;
        }

        /// <summary> Gets a device driver base. </summary>
        /// <remarks> Thread safe. </remarks>
        /// <param name="deviceDriverType"> Type of the device driver. </param>
        /// <param name="hostingContext"> Context for the hosting. </param>
        /// <param name="deviceId"> Identifier for the device. </param>
        /// <returns> The new device driver. </returns>
        DeviceDriverBase ICreatesDeviceDrivers.CreateDeviceDriver(Type deviceDriverType, IHostsDevices hostingContext, int deviceId)
        {
            var factory = FindFactory(deviceDriverType);
            if (factory != null)
            {
                // The ID is narrowed to ushort; values above 65535 wrap silently. A factory result
                // that is not a DanteDeviceDriver is returned as null.
                var driver = factory.CreateDevice(hostingContext, (ushort)deviceId) as DanteDeviceDriver;
                if (driver != null)
                {
                    // The con mon host is built before the classification is copied from the
                    // factory, so every created driver leaves here with both set.
                    driver.BuildConMonDeviceHost();
                    driver.DanteDeviceClassification = factory.DeviceClassification;
                }
                return driver;
            }

            ((System.Diagnostics.TraceSource)Trace).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot find device driver factory for device drivers of type {0}", deviceDriverType);
            return null;
        }

        /// <summary> Attempts to find device driver for device ID. </summary>
        /// <param name="browsedDeviceProperties"> The browsed device properties. </param>
        /// <returns> The found device driver for device ID. </returns>
        internal IEnumerable<Type> DeployCommand(BrowsedDeviceProperties browsedDeviceProperties)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");

            // Candidate factories are those matching the browsed device; the generic fallback
            // applies only when none match.
            var candidateDeviceDriverFactories = DeviceDriverFactoryEnumerableExtensions.WhereSupportsBrowsedDevice(factories, browsedDeviceProperties);

            // If there are no candidates and no generic factory, the sequence is empty.
            if (candidateDeviceDriverFactories.Length == 0 && factories.Count(factory => factory.DeviceClassification.IsGeneric) > 0)
            {
                // backup look up the generic device driver
                var genericFactory = factories.First(factory => factory.DeviceClassification.IsGeneric);
                yield return genericFactory.DeviceType;
                yield break;
            }

            foreach (var deviceDriverFactory in candidateDeviceDriverFactories)
            {
                yield return deviceDriverFactory.DeviceType;
            }
        }
    }
}
