/*
 * Builds Dante device drivers for a browsed device, one for each candidate driver type that passes
 * a caller's filter. SortForm asks the drivers factory for candidate types, builds each one
 * through BuildDriverForBrowsedDevice and returns the results as a set. Each build reserves a
 * hosting index and a per-device index, constructs the driver, attaches the browsed properties and
 * integrates the driver. Once the device index is allocated, it is committed only on full success
 * and cancelled on every other path. The host, index allocator and factory come from MEF field
 * imports on GroupTokenStubLoader.
 */
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Holds the MEF-imported host, index allocator and drivers factory and exposes them read-only
    /// to derived builders. MEF sets these fields by composition after construction, not in the
    /// constructor.
    /// </summary>
    abstract class GroupTokenStubLoader
    {
        [Import]
        private PRIRORA.TempestDante.IODevice.DevicesHost devicesHost;

        [Import]
        private PRIRORA.TempestDante.BrowsedDeviceIndexAllocator indexAllocator;

        [Import]
        private PRIRORA.TempestDante.IODevice.Construction.GlobalDanteDeviceDriversFactory driversFactory;

        protected GroupTokenStubLoader()
        {
        }

        public PRIRORA.TempestDante.IODevice.Construction.GlobalDanteDeviceDriversFactory NavigateSolution
        {
            get { return driversFactory; }
        }

        public DevicesHost SplitStore
        {
            get { return devicesHost; }
        }

        public PRIRORA.TempestDante.BrowsedDeviceIndexAllocator DisconnectDialog
        {
            get { return indexAllocator; }
        }
    }

    /// <summary>
    /// Builds instances of device driver classes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ImageEventArgsStubLoader : GroupTokenStubLoader
    {
        private readonly EmulatorEventArgsStubLoader integrator;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Construction.BrowsedDeviceDriverBuilder", true);

        [ImportingConstructor]
        private ImageEventArgsStubLoader(EmulatorEventArgsStubLoader integrator)
        {
            this.integrator = integrator;
        }

        /// <summary>
        /// Returns an empty set when no type passes the filter or nothing could be built. The built
        /// drivers pass through Utils.ProcessEventArgsStubLoader.TestStream before they are
        /// collected, and the HashSet drops duplicate instances.
        /// </summary>
        public HashSet<DanteDeviceDriver> SortForm(BrowsedDeviceProperties properties, Func<Type, bool> typeFilter)
        {
            // Convert Type instances to device driver instances
            var buildContext = new DriverBuildContext();
            buildContext.builder = this;
            buildContext.properties = properties;
            trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "BuildDriverForBrowsedDevice({0}): No suitable driver instance exists; attempting to build one.", buildContext.properties);
            var driverInstances = Utils.ProcessEventArgsStubLoader.TestStream(NavigateSolution.ProcessNetwork(buildContext.properties).Where(typeFilter).Select(buildContext.Build)).ToArray();

            // This case is logged at Verbose only; the empty set is still returned.
            if (driverInstances.Length == 0)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                    "BuildDriverForBrowsedDevice({0}): No device driver type(s) available for browsed device {0}.", buildContext.properties);
            }

            return new HashSet<DanteDeviceDriver>(driverInstances);
        }
        /// <summary>
        /// Carries the builder and the properties so that Build can be passed to Select as a method
        /// group, binding both values without a lambda.
        /// </summary>
        private sealed class DriverBuildContext
        {
            public ImageEventArgsStubLoader builder;
            public PRIRORA.TempestDante.IODevice.BrowsedDeviceProperties properties;
            public DanteDeviceDriver Build(Type driverType)
            {
                return builder.BuildDriverForBrowsedDevice(properties, driverType);
            }
        }

        /// <summary>
        /// Returns null when no hosting index or device index can be obtained, when construction
        /// yields no driver, or when integration fails. Exceptions from construction or post-build
        /// steps are traced and rethrown.
        /// </summary>
        private DanteDeviceDriver BuildDriverForBrowsedDevice(PRIRORA.TempestDante.IODevice.BrowsedDeviceProperties properties, Type driverType)
        {
            // The same Dynamic IO type is used both to construct the driver and to integrate it.
            const global::IODevice.ContextContextRegistryTree iodType = global::IODevice.ContextContextRegistryTree.Dynamic;

            // Ensure that we can obtain a hosting index.

            ushort index;

            if (!SplitStore.GenerateHostingIndex(out index))
            {
                return null;
            }

            // An allocator result of -1 means no index was allocated for this device id. The
            // method returns before the try blocks, so CancelAllocation is not called on this
            // path.
            if (DisconnectDialog.AllocateIndexToDevice(properties.DeviceId) == -1)
            {
                return null;
            }

            // The device driver instance we build.
            DanteDeviceDriver device = null;

            try
            {
                try
                {
                    // Build the driver.
                    using (var envThing = new global::IODevice.MemoryTypeRegistryTree(SplitStore))
                    {
                        // The as cast turns a built object that isn't a DanteDeviceDriver into
                        // null, which then takes the no-instance path.
                        device =
                            envThing.QuoteOptions(index, NavigateSolution, driverType, iodType) as DanteDeviceDriver;
                    }

                    if (device == null)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                            "BuildDriverForBrowsedDevice({0}): No driver instance could be built.", properties);
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                        "BuildDriverForBrowsedDevice({0}): Failed to build Dante device driver: {1}.", properties,
                        ex.Message);
                    throw;
                }
            }
            finally
            {
                // Runs on the null return and on a rethrown exception alike, releasing the device
                // allocation whenever no driver was produced.
                if (device == null)
                {
                    DisconnectDialog.CancelAllocation(properties.DeviceId);
                }
            }
            // Perform post-build actions on the driver.
            try
            {
                // Attach as a browsed device and link.
                device.EditTreeNodeAndTestStream(properties);
                // Integrate the device driver.
                if (!integrator.DetachBookmark(device, iodType))
                {
                    // A false integration result is not an exception, so the allocation is
                    // cancelled explicitly here before null is returned.
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                        "BuildDriverForBrowsedDevice({0}): Failed during integration.", device);
                    PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Failed to integrate Dante device \"{0}\" into the Tempest environment.", device.addressPosition);

                    // Failed to integrate, so...
                    DisconnectDialog.CancelAllocation(properties.DeviceId);
                    return null;
                }
            }
            catch (Exception ex)
            {
                // The build process for the device driver failed.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "BuildDriverForBrowsedDevice({0}): Building of a device driver failed: {1}.", properties, ex.Message);

                // Exceptions from attaching or integrating cancel the allocation and then
                // propagate to the caller.
                DisconnectDialog.CancelAllocation(properties.DeviceId);
                throw;
            }

            // All is well if execution makes it here...
            DisconnectDialog.CommitAllocation(properties.DeviceId);
            // Reached only after integration succeeded, so the allocation is committed once for
            // each returned driver.
            return device;
        }
    }
}
