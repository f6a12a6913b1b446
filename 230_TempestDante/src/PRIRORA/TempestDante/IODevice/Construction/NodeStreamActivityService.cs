/*
 * Turns one browsed network device into driver updates and new drivers. IncreaseAction reads the
 * device's browsed properties and stops if they are null; otherwise it stores the handler, device
 * and properties in a BrowseUpdate object and passes that object's Run method to the action
 * runner. Run first has the drivers updater remove incompatible unbrowsed drivers and reconfigure
 * the matching ones. If the updater permits it, Run then asks the drivers builder for drivers of
 * every type not already among the matching drivers, and traces how many were built.
 */
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class NodeStreamActivityService
    {
        private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Warning);
        [Import]
        private DiskInfoActivityService driversUpdater;
        [Import]
        private ToolbarTokenActivityService driversBuilder;
        [Import]
        private ClientOptionsActivityService actionRunner;
        public void IncreaseAction(SolteRen.Browsing.Device device)
        {
            BrowseUpdate browseUpdate = new BrowseUpdate();
            browseUpdate.handler = this;
            browseUpdate.device = device;
            NodeStreamActivityService.trace.TraceEvent(TraceEventType.Information, 0,
                "UpdateOrBuildDeviceDrivers({0})", browseUpdate.device);
            // A null result means browsing has not yet supplied every required property, so
            // nothing is updated or built for this device.
            browseUpdate.properties = BrowsedDeviceProperties.IncreaseAction(browseUpdate.device);
            if (browseUpdate.properties == null)
            {
                NodeStreamActivityService.trace.TraceEvent(TraceEventType.Information, 0,
                    "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.",
                    browseUpdate.device);
                return;
            }
            // The state Run needs lives only in the fields set above, so they must all be filled
            // in before the delegate is handed to the action runner.
            actionRunner.LoadActivity(new System.Action(browseUpdate.Run));
        }
        private System.Collections.Generic.HashSet<DanteDeviceDriver> BuildMissingDrivers(
            BrowsedDeviceProperties properties,
            System.Collections.Generic.HashSet<DanteDeviceDriver> existingDrivers)
        {
            UnbuiltTypeFilter typeFilter = new UnbuiltTypeFilter();
            // The filter works by driver type. For example, if the matching drivers hold one
            // driver of type A, the filter rejects A and accepts any other type, so at most the
            // absent types are built.
            typeFilter.existingTypes = new System.Collections.Generic.HashSet<System.Type>(existingDrivers.Select(driver => driver.GetType()));
            System.Func<System.Type, bool> isUnbuilt = typeFilter.IsUnbuilt;
            return driversBuilder.DisableForm(properties, isUnbuilt);
        }

        private sealed class BrowseUpdate
        {
            public NodeStreamActivityService handler;
            public BrowsedDeviceProperties properties;
            public SolteRen.Browsing.Device device;
            internal void Run()
            {
                bool updatePermitted;
                System.Collections.Generic.HashSet<DanteDeviceDriver> drivers = handler.driversUpdater.IncreaseAction(properties, out updatePermitted);
                // The updater reports false when an incompatible driver that has already been
                // browsed could not be removed. Building is skipped in that case, but the matching
                // drivers have already been reconfigured by the call above.
                if (!updatePermitted)
                {
                    NodeStreamActivityService.trace.TraceEvent(TraceEventType.Information, 0,
                        "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.", device, properties);
                    return;
                }
                System.Collections.Generic.HashSet<DanteDeviceDriver> builtDrivers = handler.BuildMissingDrivers(properties, drivers);
                NodeStreamActivityService.trace.TraceEvent(TraceEventType.Information, 0,
                    "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.", device, builtDrivers.Count, properties);
            }
        }

        private sealed class UnbuiltTypeFilter
        {
            public System.Collections.Generic.HashSet<System.Type> existingTypes;
            internal bool IsUnbuilt(System.Type driverType)
            {
                return !this.existingTypes.Contains(driverType);
            }
        }
    }
}
