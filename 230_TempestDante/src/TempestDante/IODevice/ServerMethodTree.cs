/*
 * Creates missing device drivers for browsed devices and pushes network-status changes to drivers
 * that already exist. CheckDatabase first resolves the device's browsed properties on the caller's
 * thread. It then hands the rest of the work to DeviceIntegrationQueue: the existing-driver finder
 * returns the matching drivers plus a permission flag, and only when permitted does the builder
 * create drivers. The builder receives a filter that rejects any type already present.
 * SelectDockingPane runs directly on the caller's thread and sets DeviceNetworkStatus on every
 * driver registered under the device's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.TempestDante.IODevice
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class ServerMethodTree
    {
        /// <summary>
        /// The source name is the BrowsedDeviceHandler one, so these traces appear under that
        /// source. At Information level the Verbose events below are filtered out unless the level
        /// is raised.
        /// </summary>
        static readonly TraceSource Tracer = new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler", SourceLevels.Information);
        readonly FunctionResolverMethodTree existingDriverFinder;
        readonly IconContextMethodTree driverBuilder;

        [ImportingConstructor]
        internal ServerMethodTree(FunctionResolverMethodTree existingDriverFinder, IconContextMethodTree driverBuilder)
        {
            this.existingDriverFinder = existingDriverFinder;
            this.driverBuilder = driverBuilder;
        }

        public void CheckDatabase(Device browsedDevice)
        {
            PriroraAssert.Assert(browsedDevice != null, "browsedDevice != null");
            BrowsedDeviceProperties properties = BrowsedDeviceProperties.SelectDockingPane(browsedDevice);
            // Missing properties end the call here, so nothing is queued and no driver is read or
            // built for this notification.
            if (properties == null)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0,
                    "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.",
                    browsedDevice);
                return;
            }

            // The queued lambda captures the properties read above, and the lookup and build run
            // when the queue executes it rather than inside this call.
            DeviceIntegrationQueue.Instance.EnqueueAction(() =>
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "UpdateOrBuildDeviceDrivers({0})", browsedDevice);
                bool allowed;
                HashSet<DanteDeviceDriver> existingDeviceDrivers =
                    this.existingDriverFinder.CheckDatabase(properties, out allowed);
                // When building is not allowed, the existing drivers are left untouched and only a
                // trace is written.
                if (!allowed)
                {
                    Tracer.TraceEvent(
                        TraceEventType.Verbose, 0,
                        "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.",
                        browsedDevice, properties);
                }
                else
                {
                    HashSet<DanteDeviceDriver> newDeviceDrivers =
                        this.BuildMissingDeviceDrivers(properties, existingDeviceDrivers);
                    Tracer.TraceEvent(
                        TraceEventType.Verbose, 0,
                        "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.",
                        browsedDevice, newDeviceDrivers.Count, properties);
                }
            });
        }

        /// <summary>
        /// The builder is asked only for types not yet present. For example, if existing drivers
        /// are of types A and B, the predicate rejects A and B, so only other types such as C can
        /// be returned as new.
        /// </summary>
        HashSet<DanteDeviceDriver> BuildMissingDeviceDrivers(BrowsedDeviceProperties browsedDeviceProperties, HashSet<DanteDeviceDriver> existingDeviceDrivers)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(existingDeviceDrivers != null, "existingDeviceDrivers != null");

            HashSet<Type> searchResultsExistingDeviceDriverTypes =
                new HashSet<Type>(existingDeviceDrivers.Select(driver => driver.GetType()));
            // Matching is by exact runtime type, so two existing drivers of one type count once,
            // and a subclass does not block its base type.
            bool SearchResultsNotMatchedById(Type type) => !searchResultsExistingDeviceDriverTypes.Contains(type);
 
            return this.driverBuilder.CheckDatabase(browsedDeviceProperties, SearchResultsNotMatchedById);
        }

        public void SelectDockingPane(Device browsedDevice, DeviceNetworkStatus deviceNetworkStatus)
        {
            // The driver lookup is keyed by device name; when no driver matches, the loop does
            // nothing.
            foreach (DanteDeviceDriver ioDevice in DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDevice.Name, false))
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "Updating device driver {0} with device network status {1}",
                    ioDevice, deviceNetworkStatus);
                ioDevice.DeviceNetworkStatus = deviceNetworkStatus;
            }
        }
    }
}
