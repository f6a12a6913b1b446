/*
 * Reconciles existing drivers with a new browse result. The lookup splits the matching drivers
 * into compatible and incompatible ones, and incompatible drivers that were never browsed are torn
 * down. Every compatible driver is then refreshed with the browsed properties, name and network
 * status. The out flag tells the caller whether any incompatible driver had to be kept. Both
 * collaborators are MEF property imports, so they are null until composition.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.DanteDotNet.Browsing;

using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

using PRIRORA.TempestDante.IODevice.Destruction;



namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Updates the range of device drivers based on new Dante browsing results.
    /// </summary>
    /// 
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class TreeNodeResolverToolboxSite
    {
        [Import]
        ServerSettingsToolboxSite DeviceDriverIntegrator
        {
            get;
            set;
        }
    
        [Import]
        DeviceDriverDestroyer DeviceDriverDestroyer
        {
            get;
            set;
        }

        public TreeNodeResolverToolboxSite()
        {
        }

        /// <summary>
        /// Updates the existing device drivers based on DANTE Browse Results.
        /// </summary>
        /// <param name="browsedDeviceProperties">The Browsed Device Properties.</param>
        /// <param name="deviceDriverFound"></param>
        /// <returns>The device drivers.</returns>
        /// 
        public HashSet<DanteDeviceDriver> FreeCondition(
            BrowsedDeviceProperties browsedDeviceProperties, out bool deviceDriverFound)
        {
            // The flag starts true, and only a browsed incompatible driver clears it; per the
            // trace text, false means new drivers must not be created. Example: with two
            // incompatible drivers, one browsed and one not, the second is torn down and the flag
            // ends false.
            deviceDriverFound = true;

            HashSet<DanteDeviceDriver> incompatibleDeviceDrivers;
            var danteDeviceDrivers =
                DeviceDriverLookup.Instance.GetDeviceDrivers(
                        browsedDeviceProperties, out incompatibleDeviceDrivers);

            // A null incompatible set means there is nothing to remove.
            if (incompatibleDeviceDrivers != null)
            {
                foreach (var incompatibleDeviceDriver in incompatibleDeviceDrivers)
                {
                    if (incompatibleDeviceDriver.HasBeenBrowsed)
                    {
                        _Directory.TraceEvent(TraceEventType.Error, 0,
                            "UpdateExistingDeviceDrivers({0}): incompatible resolved driver {1} has been browsed, so can not be removed; it's not safe to create new drivers.",
                            browsedDeviceProperties, incompatibleDeviceDriver);

                        deviceDriverFound = false;
                    }
                    else
                    {
                        _Directory.TraceEvent(TraceEventType.Warning, 0,
                            "UpdateExistingDeviceDrivers({0}): deleting incompatible resolved driver {1}.",
                            browsedDeviceProperties, incompatibleDeviceDriver);

                        DeviceDriverDestroyer.TearDownDeviceDriver(incompatibleDeviceDriver);
                    }
                }
            }

            // Compatible drivers are refreshed only after the incompatible ones are handled, and
            // the same set is then returned.
            UpdateDeviceDrivers(danteDeviceDrivers, browsedDeviceProperties);

            return danteDeviceDrivers;
        }

        private void UpdateDeviceDrivers(
            IEnumerable<DanteDeviceDriver> danteDeviceDrivers, BrowsedDeviceProperties browsedDeviceProperties)
        {
            // Computed once for all drivers. It stays Unconfigured when the browsed id resolves to
            // no network node, and that value still overwrites each driver's earlier status below.
            var nodeNetworkStatus = NodeNetworkStatus.Unconfigured;

            var browsedNetworkNodeNetworkStatus = browsedDeviceProperties.DeviceId.GetDevice();
            if (null != browsedNetworkNodeNetworkStatus)
            {
                nodeNetworkStatus =
                    PRIRORA.DanteDotNet.DanteAPI.Browser.GetNetworkNodeNetworkStatus(browsedNetworkNodeNetworkStatus);
            }

            foreach (var danteDeviceDriver in danteDeviceDrivers)
            {
                // Browsed drivers get an in-place update. Unbrowsed ones go through the
                // integrator, which reapplies the properties and tries to connect metering; its
                // result is ignored here.
                if (danteDeviceDriver.HasBeenBrowsed)
                {
                    danteDeviceDriver.EditNodeAndFindStore(browsedDeviceProperties);
                }
                else
                {
                    DeviceDriverIntegrator.FreeCondition(danteDeviceDriver, browsedDeviceProperties);
                }

                // Name and status are set last, for every driver, whichever path it took.
                danteDeviceDriver.Name = browsedDeviceProperties.Name;
                danteDeviceDriver.NodeNetworkStatus = nodeNetworkStatus;
            }
        }

        private static readonly TraceSource _Directory =
            new SeverityTraceSource("TempestDante.IODevice.BrowseHandling.BrowsedDeviceDriversUpdater", SourceLevels.Warning);
    }
}
