/*
 * Builds offline Dante device drivers from saved DeviceSettings. It finds the driver type whose
 * classification name matches the settings, then reserves a hosting index and constructs the
 * driver through a builder. It applies the settings to the driver and hands it to the shared
 * EmulatorEventArgsStubLoader for integration, using the offline device source. Each failing step
 * returns null rather than throwing, and an integration failure is traced to both the class trace
 * source and the system events source.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice {
    /// <summary>
    /// Composes Dante device drivers from device settings.
    /// </summary>
    [Export(typeof(IBuildsDeviceDriversFromSettings))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    internal sealed class GroupDictionaryStubLoader
        : GroupTokenStubLoader, IBuildsDeviceDriversFromSettings {
        /// <summary>
        /// The same source value goes to both the builder and the integrator, so construction and
        /// group assignment see one source.
        /// </summary>
        private const ContextContextRegistryTree OfflineDeviceSource = (ContextContextRegistryTree)1;

        /// <summary>
        /// Initialises a new instance of the <see cref="GroupDictionaryStubLoader"/> class.
        /// </summary>
        [ImportingConstructor]
        private GroupDictionaryStubLoader(EmulatorEventArgsStubLoader integrator) {
            this.integrator = integrator;
        }
        private readonly EmulatorEventArgsStubLoader integrator;
        private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Construction.OfflineDeviceDriversBuilder", true);

        /// <summary>
        /// Returns null when no supported classification has the same name as the settings'
        /// classification.
        /// </summary>
        public DanteDeviceDriver BuildDeviceDriverFromSettings(DeviceSettings deviceSettings) {
            var driverType = GetDeviceDriverType(deviceSettings);
            if (driverType == null) {
                trace.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): No device driver type available for settings {0}.", deviceSettings);
                return null;
            }

            return BuildDeviceDriver(deviceSettings, driverType);
        }

        private DanteDeviceDriver BuildDeviceDriver(DeviceSettings settings, Type driverType) {
            ushort index;
            // If no hosting index can be reserved, nothing is built and null is returned.
            if (!SplitStore.GenerateHostingIndex(out index)) {
                return null;
            }

            DanteDeviceDriver driver;
            using (var builder = new MemoryTypeRegistryTree((ActionCollectionRegistryTree)SplitStore)) {
                // The builder is disposed as soon as this call returns. The `as` cast gives null
                // when the built object is not a DanteDeviceDriver, which the next check handles.
                driver = builder.QuoteOptions((int)index, (ConnectionTreeRegistryTree)NavigateSolution, driverType, OfflineDeviceSource) as DanteDeviceDriver;
            }

            if (driver == null) {
                return null;
            }

            // Settings are applied before integration, so integration works on the configured
            // driver.
            driver.RegisterFileAndTestStream(settings);

            if (!integrator.DetachBookmark(driver, OfflineDeviceSource)) {
                trace.TraceEvent(TraceEventType.Error, 0, "BuildDeviceDriverFromSettings({0}): Failed during integration.", driver);
                PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to integrate Dante device \"{0}\" into the Tempest environment.", driver.addressPosition);
                return null;
            }

            return driver;
        }

        /// <summary>
        /// Matches on the classification Name string, not on the object, and the first match wins.
        /// With no match, FirstOrDefault returns a default pair whose Value is a null Type.
        /// </summary>
        private Type GetDeviceDriverType(DeviceSettings settings) {
            return NavigateSolution.SupportedClassifications.FirstOrDefault(
                pair => pair.Key.Name == settings.Classification.Name).Value;
        }
    }
}
