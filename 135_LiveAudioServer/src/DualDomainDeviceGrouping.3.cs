/*
 * Keeps the set of devices assigned to the dual-domain group in step with the configured-device
 * detectors. The constructor subscribes to every detector's detection, configuration-change and
 * removal events. Each event goes through a private handler to a virtual On method, so subclasses
 * can change the behaviour while the subscriptions stay fixed. Adding a device assigns its address
 * to the "DDR" grouping, then drops any tracked device that no detector still reports as
 * configured. Removing a device reassigns its address to the unconfigured grouping. Changes to the
 * tracked set happen under a lock on that set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace LiveAudioServer
{
    internal abstract class DualDomainDeviceGrouping : IServerBootstrapComponent
    {
        public const string DualDomainGroupName = "DDR";

        private readonly DomainsManager domainsManager;
        private readonly IProvidesGroupingIds groupingIds;
        /// <summary>
        /// Materialised once, so the subscriptions and IsConfigured see the same detectors and the
        /// sequence passed in is not enumerated again.
        /// </summary>
        private readonly ConfiguredDeviceDetector[] detectors;
        /// <summary>
        /// Devices currently assigned to the dual-domain group. The set is also the lock that
        /// guards each change to it and to the matching group assignment.
        /// </summary>
        private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();

        protected DualDomainDeviceGrouping(DomainsManager domainsManager,
                                                    IProvidesGroupingIds groupingIds,
                                                    IEnumerable<ConfiguredDeviceDetector> detectors)
        {
            this.domainsManager = domainsManager;
            this.groupingIds = groupingIds;
            this.detectors = detectors.ToArray();

            foreach (var detector in this.detectors)
            {
                detector.DetectedConfiguredDevice += HandleDeviceDetected;
                detector.DeviceConfigurationChanged += HandleDeviceConfigurationChanged;
                detector.PreConfiguredDeviceRemoved += HandleDeviceRemoved;
            }
        }

        protected bool IsConfigured(DanteDeviceDriver device)
        {
            // A device counts as configured when at least one detector says so. With no detectors
            // this is always false.
            return detectors.Any(detector => detector.DeviceIsConfigured(device));
        }

        protected virtual void RemoveUnconfiguredDevices()
        {
            lock (groupedDevices)
            {                
                // Loops over a snapshot because RemoveDevice changes the set during the loop.
                // Taking the lock again inside RemoveDevice works because C# locks are reentrant
                // on the same thread.
                foreach (var device in this.groupedDevices.ToArray().Where(IsNotConfigured))
                {
                    RemoveDevice(device);
                }
            }
        }

        protected void AddDevice(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                // A duplicate add returns early, so the group assignment is not repeated and the
                // cleanup below does not run.
                if (groupedDevices.Contains(device))
                    return;

                domainsManager.AssignToGroup(device.NetHost.Address,
                                            new GroupingID(DualDomainGroupName));
                groupedDevices.Add(device);

                // This runs after the add, so the new device itself is dropped again if no
                // detector reports it as configured.
                RemoveUnconfiguredDevices();
            }
        }

        protected void RemoveDevice(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                if (groupedDevices.Contains(device) == false)
                    return;

                this.groupedDevices.Remove(device);
                // Returns the address to whatever grouping the injected provider gives for an
                // unconfigured origin.
                domainsManager.AssignToGroup(device.NetHost.Address,
                                            groupingIds.GetGroupingId(DeviceOrigin.Unconfigured));
            }
        }

        protected virtual void OnDeviceDetected(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            AddDevice(e.DanteDevice);
        }

        protected virtual void OnDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            AddDevice(e.DanteDevice);
        }

        protected virtual void OnDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            RemoveDevice(e.DanteDevice);
        }

        private void HandleDeviceDetected(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            OnDeviceDetected(sender, e);
        }

        private void HandleDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            OnDeviceConfigurationChanged(sender, e);
        }

        private void HandleDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            OnDeviceRemoved(sender, e);
        }

        private bool IsNotConfigured(DanteDeviceDriver device)
        {
            return IsConfigured(device) == false;
        }
    }
}
