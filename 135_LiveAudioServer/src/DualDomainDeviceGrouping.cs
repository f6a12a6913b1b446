/*
 * Tracks which Dante devices belong to the dual-domain group and mirrors that membership into the
 * domains manager by network address. The constructor subscribes to three events on each detector:
 * detection and configuration changes add the device, and removal of a pre-configured device
 * removes it. Adding assigns the address to the "DDR" grouping and then prunes every member that
 * no detector still reports as configured. Removing puts the address back into the
 * known-Dante-device grouping. Every change to the set runs under a lock on the set itself. The
 * lock is re-entrant, so an add can prune and remove inside the same lock.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    internal abstract class DualDomainDeviceGrouping : ServerBootstrapComponent
    {
        public const string DualDomainGroupName = "DDR";
        private readonly DomainsManager domainsManager;
        private readonly ConfiguredDeviceDetector[] detectors;
        /// <summary>
        /// Devices currently assigned to the dual-domain grouping. It is also the lock object for
        /// all membership changes.
        /// </summary>
        private readonly HashSet<DanteDeviceDriver> dualDomainDevices = new HashSet<DanteDeviceDriver>();

        protected DualDomainDeviceGrouping(DomainsManager domainsManager,
            IEnumerable<ConfiguredDeviceDetector> detectors)
        {
            this.domainsManager = domainsManager;
            // Copied to an array so that subscription and every later IsConfigured check enumerate
            // the same fixed detectors instead of re-evaluating the incoming sequence.
            this.detectors = detectors.ToArray();
            foreach (var configuredDeviceDetector in this.detectors)
            {
                configuredDeviceDetector.DetectedConfiguredDevice += HandleDetectedConfiguredDevice;
                configuredDeviceDetector.DeviceConfigurationChanged += HandleDeviceConfigurationChanged;
                configuredDeviceDetector.PreConfiguredDeviceRemoved += HandlePreConfiguredDeviceRemoved;
            }
        }

        protected bool IsConfigured(DanteDeviceDriver device)
        {
            // A device counts as configured when at least one detector reports it. With an empty
            // detector array, no device does.
            return detectors.Any(detector => detector.DeviceIsConfigured(device));
        }

        protected virtual void RemoveUnconfiguredDevices()
        {
            lock (dualDomainDevices)
            {
                // The query is materialised into a list before looping because
                // RemoveDualDomainDevice removes from the same HashSet, and changing a HashSet
                // while enumerating it throws.
                foreach (DanteDeviceDriver danteDeviceDriver in (from driver in dualDomainDevices.ToArray()
                    where IsNotConfigured(driver)
                    select driver).ToList())
                {
                    RemoveDualDomainDevice(danteDeviceDriver);
                }
            }
        }

        protected void AddDualDomainDevice(DanteDeviceDriver device)
        {
            lock (dualDomainDevices)
            {
                // A repeated add returns early, so the domains manager is not asked to regroup an
                // address that is already in DDR.
                if (dualDomainDevices.Contains(device))
                {
                    return;
                }
                domainsManager.AssignToGroup(device.NetHost.Address,
                    new GroupingID(DualDomainGroupName));
                dualDomainDevices.Add(device);
                // Pruning runs after every add. A just-added device that no detector reports as
                // configured is removed again and regrouped at once.
                RemoveUnconfiguredDevices();
            }
        }

        protected void RemoveDualDomainDevice(DanteDeviceDriver device)
        {
            lock (dualDomainDevices)
            {
                // Removing an unknown device does nothing, so its address keeps whatever grouping
                // it already has.
                if (!dualDomainDevices.Contains(device))
                {
                    return;
                }
                dualDomainDevices.Remove(device);
                domainsManager.AssignToGroup(device.NetHost.Address,
                    GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.KnownDanteDevice));
            }
        }

        /// <summary>
        /// Virtual hooks that derived classes can override. By default, detection and configuration
        /// changes both add the device, and adding is idempotent.
        /// </summary>
        protected virtual void OnDetectedConfiguredDevice(object sender,
            ConfiguredDualDomainDeviceEventArgs e)
        {
            AddDualDomainDevice(e.DanteDevice);
        }

        protected virtual void OnDeviceConfigurationChanged(object sender,
            ConfiguredDualDomainDeviceEventArgs e)
        {
            AddDualDomainDevice(e.DanteDevice);
        }

        protected virtual void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            RemoveDualDomainDevice(e.DanteDevice);
        }

        /// <summary>
        /// The constructor subscribes this private handler, which forwards to the virtual hook so
        /// that overrides in derived classes take effect.
        /// </summary>
        private void HandleDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            OnDetectedConfiguredDevice(sender, e);
        }

        private void HandleDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            OnDeviceConfigurationChanged(sender, e);
        }

        private void HandlePreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            OnPreConfiguredDeviceRemoved(sender, e);
        }

        private bool IsNotConfigured(DanteDeviceDriver device)
        {
            return !IsConfigured(device);
        }
    }
}
