/*
 * Keeps Dante devices reported by configured-device detectors in a domains-manager group named
 * "DDR". It returns them to the unidentified grouping when they are removed or no detector still
 * considers them configured. The constructor subscribes to three events on each detector, and
 * private handlers forward them to protected virtual hooks that subclasses can override. A
 * lock-guarded set records which devices this object has grouped, so repeated additions and
 * removals are ignored. Each new addition also sweeps out grouped devices that are no longer
 * configured.
 */
namespace LiveAudioServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;

    internal abstract class DualDomainDeviceGrouper : ServerBootstrapComponent
    {
        /// <summary>
        /// This is the grouping name passed to the domains manager for every device that joins the
        /// group.
        /// </summary>
        public const string DualDomainGroupName = "DDR";

        /// <summary>
        /// Tracks membership and also serves as the lock object for every change to that
        /// membership.
        /// </summary>
        private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();
        private readonly DomainsManager             domainsManager;
        private readonly ConfiguredDeviceDetector[] deviceDetectors;

        protected DualDomainDeviceGrouper(DomainsManager domainsManager,
                                               IEnumerable<ConfiguredDeviceDetector> configuredDeviceDetectors)
        {
            this.domainsManager    = domainsManager;
            // Copied to an array, so IsConfigured always checks the same fixed set of detectors
            // that were subscribed here.
            deviceDetectors = configuredDeviceDetectors.ToArray();

            foreach (ConfiguredDeviceDetector configuredDeviceDetector in deviceDetectors)
            {
                configuredDeviceDetector.DetectedConfiguredDevice   += HandleDetectedConfiguredDevice;
                configuredDeviceDetector.DeviceConfigurationChanged += HandleDeviceConfigurationChanged;
                configuredDeviceDetector.PreConfiguredDeviceRemoved += HandlePreConfiguredDeviceRemoved;
            }
        }

        /// <summary>
        /// A device counts as configured if any detector says so, and with no detectors every
        /// device counts as unconfigured.
        /// </summary>
        protected bool IsConfigured(DanteDeviceDriver device)
        {
            return deviceDetectors.Any(ceddd => ceddd.DeviceIsConfigured(device));
        }

        protected virtual void RemoveUnconfiguredDevices()
        {
            lock (groupedDevices)
            {
                // Iterates over a copy, because RemoveFromDualDomainGroup removes items from the
                // set. Taking the same lock again there is allowed because C# locks are reentrant.
                foreach (DanteDeviceDriver ddd in groupedDevices.ToArray().Where(ddd => IsNotConfigured(ddd)))
                    RemoveFromDualDomainGroup(ddd);
            }
        }

        protected void AddToDualDomainGroup(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                // A device already in the set returns early, skipping both the reassignment and
                // the sweep.
                if (groupedDevices.Contains(device))
                    return;

                // The domains manager is updated before the set, so the device is recorded as
                // grouped only after its assignment call returns.
                domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(DualDomainGroupName));
                groupedDevices.Add(device);

                // The sweep also checks the device that was just added, so a device reported by an
                // event but not confirmed by any detector is removed again at once.
                RemoveUnconfiguredDevices();
            }
        }

        protected void RemoveFromDualDomainGroup(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                if (!groupedDevices.Contains(device))
                    return;

                groupedDevices.Remove(device);

                // A removed device goes back to the grouping id for an unidentified device origin,
                // not to the group it had before.
                domainsManager.AssignToGroup(device.NetHost.Address,
                                                  GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.Unidentified));
            }
        }

        /// <summary>
        /// Both the detection hook and the configuration-change hook add the device to the group,
        /// relying on AddToDualDomainGroup to ignore duplicates.
        /// </summary>
        protected virtual void OnDetectedConfiguredDevice(object                              sender,
                                             ConfiguredDualDomainDeviceEventArgs e)
        {
            AddToDualDomainGroup(e.DanteDevice );
        }

        protected virtual void OnDeviceConfigurationChanged(object                              sender,
                                            ConfiguredDualDomainDeviceEventArgs e)
        {
            AddToDualDomainGroup(e.DanteDevice );
        }

        protected virtual void OnPreConfiguredDeviceRemoved(object                sender,
                                           DanteDeviceEventArgs e)
        {
            RemoveFromDualDomainGroup(e.DanteDevice );
        }

        /// <summary>
        /// The private handlers are bound in the constructor and call the virtual hooks, so
        /// subclass overrides take effect without any re-subscription.
        /// </summary>
        private void HandleDetectedConfiguredDevice(object                              sender,
                                       ConfiguredDualDomainDeviceEventArgs e)
        {
            OnDetectedConfiguredDevice(sender, e);
        }

        private void HandleDeviceConfigurationChanged(object                              sender,
                                   ConfiguredDualDomainDeviceEventArgs e)
        {
            OnDeviceConfigurationChanged(sender, e);
        }

        private void HandlePreConfiguredDeviceRemoved(object                sender,
                                 DanteDeviceEventArgs e)
        {
            OnPreConfiguredDeviceRemoved(sender, e);
        }

        private bool IsNotConfigured(DanteDeviceDriver device)
        {
            return !IsConfigured(device);
        }
    }
}
