namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.UtilsLib;
    using PRIRORA.Severity;
    using SolteRen.Browsing;
    
        /// <summary>
        /// Handles browsed <see cref="Device"/> objects via <see cref="DeviceDriverLookup"/> and <see cref="BrowsedDeviceIndexAllocator"/> objects.
        /// </summary>
        
        [Export, PartCreationPolicy(CreationPolicy.Shared)]
        internal sealed class ConditionSetStubLoader
        {
            /// <summary>
            /// <see cref="DeviceDriverLookup"/> export.
            /// </summary>
            [Import]
            private DeviceDriverLookup _driverLookup;

            /// <summary>
            /// Provider of drivers for device models supported by the PluginData file.
            /// </summary>
            [Import]
            private ImageEventArgsStubLoader _pluginDataDrivers;

            /// <summary>
            /// Device browsing index export.
            /// </summary>
            [Import]
            private BrowsedDeviceIndexAllocator _indexer;

            /// <summary>
            /// Applies browsed properties to drivers.
            /// </summary>
            [Import]
            private EmulatorEventArgsStubLoader _propertiesApplicator;

            private static readonly TraceSource _log = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", true);

            /// <summary>
            /// Gets or builds <see cref="DanteDeviceDriver"/> objects for each and any specifically supported device model family contained within the specified <paramref name="device"/> object.
            /// </summary>
            /// <param name="device">The browsed device.</param>
            /// <returns>Returns zero or more <b>DanteDeviceDriver</b> objects.</returns>
            
            public DanteDeviceDriver[] QuoteOptions(Device device)
            {
                // The filter is a holder whose known types are filled in after the Dante drivers
                // are gathered, so the plugin lookup can exclude those types.
                var filter = new DriverTypeFilter();
                _log.TraceEvent(TraceEventType.Information, 0, "GetOrBuildDeviceDrivers({0})", device);

                // Get all the required properties of the device.
                BrowsedDeviceProperties properties = BrowsedDeviceProperties.UnregisterEditor(device);
                // Null, not an empty array, signals both a device missing required properties and
                // one that yields no drivers, so callers must check for null.
                if (properties == null)
                {
                    _log.TraceEvent(TraceEventType.Warning, 0, "GetOrBuildDeviceDrivers({0}): Unable to extract all required properties from browsed device.", device);
                    return null;
                }

                // Get or create driver objects for whatever model families contained in the device.
                HashSet<DanteDeviceDriver> drivers = _driverLookup.GetDeviceDrivers(properties);

                // Some devices will possibly already have a driver even though this is only the first browse to discover that device.
                // This can happen if the device is also reported via the IPv4 address to which the device is associated with, as the IPv4 address can appear as an independent network.
                // In these cases, this driver was browsed the last time the browse function was called.
                // So only configure the ones that haven't been browsed yet.
                foreach (var driver in drivers.Where(x => !x.HasBeenBrowsed))
                {
                    // Configure their Dante device components.
                    this.InitialiseDanteComponents(driver, properties);
                }
                
                // Plugin-data drivers are built only for driver types not already returned by the
                // lookup, so one model family never gets two drivers.
                filter.knownTypes = new
                    HashSet<Type>(drivers.Select(x => x.GetType()));

                // Also create driver objects for any device models supported only by components contained within the PluginData file.
                var pluginDrivers = _pluginDataDrivers.SortForm(properties, type => filter.IsUnknown(type));

                // Return the created drivers.
                return (drivers.Count == 0 && pluginDrivers.Count == 0) ? null : FileTypeStubLoader.ConnectWindow(new IEnumerable<DanteDeviceDriver>[] { drivers, pluginDrivers }).ToArray();
            }

            /// <summary>
            /// Properties are applied before the index is allocated, so the log line reports a
            /// driver that is fully configured.
            /// </summary>
            private void InitialiseDanteComponents(DanteDeviceDriver driver, BrowsedDeviceProperties properties)
            {
                _propertiesApplicator.JoinAspect(driver, properties);
                
                // Allocate a browsing index.
                int index = _indexer.AllocateIndexToDevice(properties.DeviceId);
                // Allocation and commit are separate steps, so the index stays provisional until
                // committed; both are keyed by the device id.
                _indexer.CommitAllocation(properties.DeviceId);

                _log.TraceEvent(TraceEventType.Information, 0, "InitialiseDanteComponentsOfDevice({0}): Applied browsed properties and allocated browsing index {1}.", properties, index);
            }
            
            private sealed class DriverTypeFilter
            {
                public HashSet<Type> knownTypes;

                public bool IsUnknown(Type type)
                {
                    return !this.knownTypes.Contains(type);
                }
            }
        }
}
