using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Destruction
{
    /// <summary>
    /// Updates existing device drivers with the properties of browsed devices, tearing down incompatible ones.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed internal class BrowsedDeviceDriversUpdater
    {
        // Fields

        DeviceDriverIntegrator _deviceDriverIntegrator;
        /// <summary>
        /// Both collaborators are set by MEF through the imported properties at the end of the
        /// class.
        /// </summary>
        DeviceDriverDestroyer _deviceDriverDestroyer;

        // Methods

        /// <summary>
        ///     Takes the properties of a browsed device and updates the existing <see cref="DanteDeviceDriver" />
        ///     objects with the properties specified.  This method is thread safe.
        /// </summary>
        /// <param name="browsedDevice">
        ///     The browsed device properties used to
        ///     update the device drivers.
        /// </param>
        /// <param name="newDeviceDriversAllowed">
        ///     Indicates whether or not this method is prohibited from
        ///     creating any new device drivers, set to false if it is.
        /// </param>
        /// <returns>
        ///     The existing device drivers for <paramref name="browsedDevice" />.
        /// </returns>
        public HashSet<DanteDeviceDriver> UpdateExistingDeviceDrivers(BrowsedDeviceProperties browsedDevice, out bool newDeviceDriversAllowed)
        {
            // Starts as true and is cleared only when an incompatible driver that has already been
            // browsed is found.
            newDeviceDriversAllowed = true;
            // Update existing drivers; incompatible driver(s) will be returned in newDeviceDrivers
            HashSet<DanteDeviceDriver> newDeviceDrivers;
            // Drivers that match the browse are returned. Incompatible ones come back through the
            // out set, which may be null.
            HashSet<DanteDeviceDriver> existingDeviceDrivers =
                DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDevice, out newDeviceDrivers);

            // We need to delete any mis-matched device drivers.  These must be removed
            // before any new device drivers are added, since device paths need to be
            // unique within the system.  It is safe (and correct) to perform these
            // deletes in the same thread as we perform the updates in, since the existing
            // driver updates can return messages.

            // Deleting drivers is ok, if none of them have been browsed. If any have been
            // browsed however we can not create new drivers, because device paths will
            // conflict.  The updating of these driver(s) will cause the browse configuration
            // to change, and we can be sure of another browse.  When the next browse
            // occurs, there will be no drivers using the IP address, so we can remove
            // the bad drivers and create new ones.
            if (newDeviceDrivers != null)
            {
                foreach (var deviceDriverToPurge in newDeviceDrivers)
                {
                    // Determine if the device driver has been browsed and set a flag to warn us
                    // when creation of new drivers is prohibited.
                    if (deviceDriverToPurge.HasBeenBrowsed)
                    {
                        // An incompatible driver that has already been browsed is left in place.
                        // Building new drivers would clash with its device path, so creation waits
                        // for a later browse.
                        traceSource.TraceEvent(
                            TraceEventType.Error, 0,
                            "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed," +
                            " so can not be removed; it's not safe to create new drivers.",
                            browsedDevice, deviceDriverToPurge);
                        newDeviceDriversAllowed = false; // Disable creation of new drivers.
                    }
                    else
                    {
                        // Destroy the driver as it is using a resource we either need to create, or need to
                        // avoid as the network has changed.
                        traceSource.TraceEvent(
                            TraceEventType.Warning, 0,
                            "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.",
                            browsedDevice, deviceDriverToPurge);
                        // Each teardown happens before the method returns, and therefore before
                        // any new driver is built, so device paths stay unique.
                        DeviceDriverDestroyer.TearDownDeviceDriver(deviceDriverToPurge);
                    }
                }
            }

            // Next we can update the common existing properties
            UpdateDeviceDrivers(existingDeviceDrivers, browsedDevice);

            // Return all the driver info
            return existingDeviceDrivers;
        }

        /// <summary>
        ///     Updates a collection of DanteDeviceDrivers with properties found in a browse.
        /// </summary>
        /// <param name="existingDeviceDrivers">
        ///     The collection of
        ///     existing device drivers</param>
        /// <param name="browsedDevice">
        ///     The device properties as a result of the latest
        ///     browse.    
        /// </param>
        void   UpdateDeviceDrivers(IEnumerable<DanteDeviceDriver> existingDeviceDrivers, BrowsedDeviceProperties browsedDevice)
        {
            // Zero stands for "no status" when the browse API cannot find the device. Every driver
            // in the set is then given zero.
            DanteDotNet.Browsing.NodeNetworkStatus nodeNetworkStatus = 0;
            SolteRen.Browsing.Device device = DanteDotNet.Browsing.DeviceExtensions.GetDevice(browsedDevice.DeviceId);
            if (device != null)
            {
                nodeNetworkStatus = DanteDotNet.DanteAPI.Browser.GetNetworkNodeNetworkStatus(device);
            }

            foreach (DanteDeviceDriver deviceDriver in existingDeviceDrivers)
            {
                // This is measured before the update, because the update may change the driver's
                // Name.
                bool wasUsingTemporaryName = !deviceDriver.Name.Equals(browsedDevice.Name);
                // Drivers that have never been browsed go through full integration instead of
                // UpdateFromBrowse, so that their network addresses get cleared.
                if (deviceDriver.HasBeenBrowsed)
                {
                    // Has been browsed: Update as normal
                    deviceDriver.UpdateFromBrowse(browsedDevice);
                }
                else
                {
                    // Hasn't been browsed: Update using new device driver update so that the 
                    // network addresses get cleared.
                    _deviceDriverIntegrator.IntegrateDeviceDriver(deviceDriver, browsedDevice);
                }

                // The browsed name replaces a differing local name only when that local name is
                // not one being applied to the device. A pending rename therefore survives the
                // browse.
                if (wasUsingTemporaryName && !deviceDriver.IsApplyingName(deviceDriver.Name))
                {
                    deviceDriver.Name = browsedDevice.Name;
                }
                // The pending rename is cleared once the browse reports the name that was being
                // applied.
                if (deviceDriver.IsApplyingName(browsedDevice.Name))
                    deviceDriver.ClearApplyingName();

                // Every driver in the set gets the same status, so they stay consistent.
                deviceDriver.NodeNetworkStatus = nodeNetworkStatus;
            }
        }

        // Properties

        /// <summary>
        ///     Exposes the device driver integrator.
        /// </summary>
        [Import]
        DeviceDriverIntegrator DeviceDriverIntegrator
        {
            get { return _deviceDriverIntegrator; }
            set { _deviceDriverIntegrator = value; }
        }

        /// <summary>
        /// MEF sets this property. The stored field is the instance used for teardown.
        /// </summary>
        [Import]
        DeviceDriverDestroyer DeviceDriverDestroyer 
        {
            get { return _deviceDriverDestroyer; }
            set { _deviceDriverDestroyer = value; }
        }

        // Fields

        static readonly TraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater",
                SourceLevels.Warning);
    }

    /// <summary>
    /// Instantiates and wires-up required components controlling browsing, AKA
    /// the FINDMATCHING process.  This class provides an entry point for any
    /// device browsed events.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed internal class BrowsedDeviceHandler
    {
        // Fields

        static readonly TraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.BrowseHandling.BrowsedDeviceHandler",
                SourceLevels.Information);

        /// <summary>
        /// Both dependencies come from the constructor and are shared MEF parts.
        /// </summary>
        readonly BrowsedDeviceDriversUpdater _deviceDriversUpdater;
        readonly DeviceDriverCreator _deviceDriverCreator;

        // Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowsedDeviceHandler"/> class.
        /// </summary>
        [ImportingConstructor]
        internal BrowsedDeviceHandler(BrowsedDeviceDriversUpdater deviceDriversUpdater,DeviceDriverCreator deviceDriverCreator)
        {
            _deviceDriversUpdater = deviceDriversUpdater;
            _deviceDriverCreator = deviceDriverCreator;
        }

        // Methods

        /// <summary>
        /// Handles a device that was browsed (or has become in/out of scope)
        /// Actions the view of drivers.
        /// </summary>
        public void UpdateOrBuildDeviceDrivers(SolteRen.Browsing.Device browsedDevice)
        {
            PriroraAssert.Assert(browsedDevice != null, "browsedDevice != null");

            // Get the device properties from the browsed device
            BrowsedDeviceProperties deviceProperties = BrowsedDeviceProperties.FromDevice(browsedDevice);
            // A browse that lacks required properties gives null here. It is ignored without
            // queuing any work.
            if (deviceProperties == null)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                         "UpdateOrBuildDeviceDrivers({0}): Browsing has not provided all required properties; aborting update/build.",
                                         browsedDevice);
                return;
            }

            
            // queue the driver update to occur in the driver operation queue
            DriverOperationQueue.Instance.EnqueueAction(() =>
            {
                // The update runs later on the driver operation queue, not on the browse thread.
                // That keeps updates, teardowns and builds in sequence with other driver
                // operations.
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                         "UpdateOrBuildDeviceDrivers({0})", browsedDevice);

                bool newDeviceDriversAllowed;

                // Update existing drivers
                HashSet<DanteDeviceDriver> existingDeviceDrivers =
                    _deviceDriversUpdater.UpdateExistingDeviceDrivers(
                        deviceProperties,
                        out newDeviceDriversAllowed);

                // The updater has found a browsed incompatible driver. No drivers are built until
                // a later browse.
                if (!newDeviceDriversAllowed)
                {
                    traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                             "UpdateOrBuildDeviceDrivers({0}): Prohibited from building new driver(s) for {1}.",
                                             browsedDevice, deviceProperties);
                    return;
                }

                //
                // Next step is to create new drivers
                //
                // We will create drivers of all types in the assembly that we know about, and
                // which are not already instantiated.
                HashSet<DanteDeviceDriver> instantiatedDeviceDrivers =
                    BuildMissingDeviceDrivers(deviceProperties, existingDeviceDrivers);

                // The count can be zero when every driver type already exists.
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                         "UpdateOrBuildDeviceDrivers({0}): Built {1} driver(s) for {2}.",
                                         browsedDevice, instantiatedDeviceDrivers.Count, deviceProperties);
            });
        }

        /// <summary>
        /// Call Update Network Status on all Drivers.
        /// </summary>
        /// <param name="browsedDevice"></param>
        /// <param name="deviceNetworkStatus"></param>
        public void UpdateNetworkStatus(SolteRen.Browsing.Device browsedDevice, DanteDotNet.Browsing.NodeNetworkStatus deviceNetworkStatus)
        {
            // Drivers are looked up by browsed name only. Every driver with that name gets the new
            // status.
            var deviceDrivers = DeviceDriverLookup.Instance.GetDeviceDrivers(browsedDevice.Name, false);
            foreach (DanteDeviceDriver deviceDriver in deviceDrivers)
            {
                traceSource.TraceEvent(TraceEventType.Verbose, 0, "Updating device driver {0} with device network status {1}", deviceDriver, deviceNetworkStatus);
                deviceDriver.NodeNetworkStatus = deviceNetworkStatus;
            }
        }

        /// <summary>
        /// Builds only the driver types not already present. For example, if a driver of type A
        /// exists and the creator knows types A and B, only B is built.
        /// </summary>
        HashSet<DanteDeviceDriver> BuildMissingDeviceDrivers(
            BrowsedDeviceProperties browsedDeviceProperties,
            HashSet<DanteDeviceDriver> existingDeviceDrivers)
        {
            PriroraAssert.Assert(browsedDeviceProperties != null, "browsedDeviceProperties != null");
            PriroraAssert.Assert(existingDeviceDrivers != null, "existingDeviceDrivers != null");

            // First work out what types of drivers we already have.
            HashSet<Type> existingDriverTypes = new HashSet<Type>(existingDeviceDrivers.Select(d => d.GetType()));

            // Now we all all drivers that aren't already present
            return _deviceDriverCreator.BuildDeviceDrivers(browsedDeviceProperties, (deviceDriverType) => !existingDriverTypes.Contains(deviceDriverType));
        }
    }
}
