/*
 * Keeps a set of Dante devices assigned to the dual-domain group named DDR, driven by events from
 * the configured-device detectors passed in. Detection or a configuration change moves a device
 * into the group, and removal of a pre-configured device moves it back to the network-origin
 * grouping. Each private handler forwards to a virtual method so derived classes can change the
 * reaction. Every change to the set happens under a lock on that set, and each addition also
 * releases any grouped device that no detector still reports as configured.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LiveAudioServer
{
    internal abstract class DualDomainDeviceGroupingBase : ServerBootstrapComponent
    {
        public const string DualDomainGroupName = "DDR";
        private readonly DomainsManager domainsManager;
        private readonly ConfiguredDeviceDetector[] detectors;
        /// <summary>
        /// Holds the devices this instance has put in the DDR group, and also serves as the lock
        /// object for every change to group membership.
        /// </summary>
        private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();

        protected DualDomainDeviceGroupingBase(
            DomainsManager domainsManager,
            IEnumerable<ConfiguredDeviceDetector> detectors)
        {
            this.domainsManager = domainsManager;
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
            // A device counts as configured when any detector reports it, so with no detectors
            // this is always false.
            return detectors.Any(detector => detector.DeviceIsConfigured(device));
        }

        protected virtual void ReleaseUnconfiguredDevices()
        {
            lock (groupedDevices)
            {
                // Iterates over a copy because RemoveFromDualDomainGroup removes from the set
                // during the loop. The nested lock it takes is the same monitor, so it re-enters
                // without blocking.
                foreach (var source in groupedDevices.ToArray().Where(IsNotConfigured))
                {
                    RemoveFromDualDomainGroup(source);
                }
            }
        }

        protected void AddToDualDomainGroup(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                // A device already in the set is skipped, so repeated detection or configuration
                // events send no further group assignment.
                if (groupedDevices.Contains(device))
                {
                    return;
                }
                domainsManager.AssignToGroup(device.NetHost.Address,
                    new GroupingID(DualDomainGroupName));
                groupedDevices.Add(device);
                // This runs after the add, so the new device itself is moved out again at once if
                // no detector reports it as configured.
                ReleaseUnconfiguredDevices();
            }
        }

        protected void RemoveFromDualDomainGroup(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                if (!groupedDevices.Contains(device))
                {
                    return;
                }
                groupedDevices.Remove(device);
                // A removed device is not simply left in DDR but is reassigned to the grouping id
                // for network-origin devices.
                domainsManager.AssignToGroup(device.NetHost.Address,
                    GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.Network));
            }
        }

        protected virtual void OnDetectedConfiguredDevice(
            object sender,
            ConfiguredDualDomainDeviceEventArgs e)
        {
            AddToDualDomainGroup(e.DanteDevice);
        }

        protected virtual void OnDeviceConfigurationChanged(
            object sender,
            ConfiguredDualDomainDeviceEventArgs e)
        {
            AddToDualDomainGroup(e.DanteDevice);
        }

        protected virtual void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            RemoveFromDualDomainGroup(e.DanteDevice);
        }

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
