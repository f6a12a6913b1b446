/*
 * Moves Dante devices between network groups according to whether any configured-device detector
 * reports them as configured. The constructor subscribes to each detector's events, and each event
 * reaches a virtual hook. The "detected" and "changed" hooks assign the device to the "DDR" group.
 * The "removed" hook returns it to the Ethernet grouping id. The assignedDevices set is the shared
 * state, and locking it serialises every assignment and removal. After each new assignment, a
 * sweep returns any tracked device that no detector still reports as configured.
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
    internal abstract class DatabaseTypeActivityService : IServerBootstrapComponent
    {
        /// <summary>
        /// Grouping id given to devices while at least one detector reports them configured.
        /// </summary>
        public const string urlDisposedAndlogCount = "DDR";

        private readonly DomainsManager domainsManager;
        private readonly IProvidesGroupingIds groupingIdsProvider;
        private readonly ConfiguredDeviceDetector[] detectors;
        /// <summary>
        /// Holds devices currently placed in the "DDR" group; it is also the lock object guarding
        /// every change to that placement.
        /// </summary>
        private readonly HashSet<DanteDeviceDriver> assignedDevices = new HashSet<DanteDeviceDriver>();

        protected DatabaseTypeActivityService(DomainsManager domainsManager, IProvidesGroupingIds groupingIdsProvider, IEnumerable<ConfiguredDeviceDetector> detectors)
        {
            this.domainsManager = domainsManager;
            this.groupingIdsProvider = groupingIdsProvider;
            // The sequence is materialised once, so subscription and later configuration checks
            // use the same detector instances.
            this.detectors = detectors.ToArray();

            foreach (var detector in this.detectors)
            {
                detector.DetectedConfiguredDevice += OnDetectedConfiguredDevice;
                detector.DeviceConfigurationChanged += OnDeviceConfigurationChanged;
                detector.PreConfiguredDeviceRemoved += OnPreConfiguredDeviceRemoved;
            }
        }

        protected bool FindOptionsAndClonePane(DanteDeviceDriver device)
        {
            // Returns false when there are no detectors, so every tracked device then counts as
            // not configured.
            return detectors.Any(p => p.DeviceIsConfigured(device));
        }

        protected virtual void ShowActivityAndClonePane()
        {
            lock (assignedDevices)
            {
                // The ToArray snapshot is needed because SortTeltanexAndClonePane removes items
                // from the set being iterated. Lock re-entry is fine when called from
                // ResolveActivityAndClonePane, since C# locks are reentrant.
                foreach (var device in assignedDevices.ToArray().Where(IsNotConfigured))
                {
                    SortTeltanexAndClonePane(device);
                }
            }
        }

        protected void ResolveActivityAndClonePane(DanteDeviceDriver device)
        {
            lock (assignedDevices)
            {
                // A repeated "detected" or "changed" event for a tracked device does nothing, so
                // the group is assigned once per device until it is removed.
                if (assignedDevices.Contains(device))
                {
                    return;
                }


                domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(urlDisposedAndlogCount));
                assignedDevices.Add(device);

                // The sweep includes the device just added, so it is returned to the Ethernet
                // grouping at once if no detector reports it configured.
                ShowActivityAndClonePane();
            }
        }

        protected void SortTeltanexAndClonePane(DanteDeviceDriver device)
        {
            lock (assignedDevices)
            {
                // Removing a device that was never assigned makes no grouping call.
                if (!assignedDevices.Contains(device))
                {
                    return;
                }

                assignedDevices.Remove(device);

                domainsManager.AssignToGroup(device.NetHost.Address, groupingIdsProvider.GetGroupingId(DeviceOrigin.EthernetSpec));
            }
        }

        protected virtual void ShowMenuItemAndClonePane(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            ResolveActivityAndClonePane(e.DanteDevice);
        }

        protected virtual void ClearPackageAndClonePane(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            ResolveActivityAndClonePane(e.DanteDevice);
        }

        protected virtual void RebuildStubAndClonePane(object sender, DanteDeviceEventArgs e)
        {
            SortTeltanexAndClonePane(e.DanteDevice);
        }

        /// <summary>
        /// Subclasses change the event handling by overriding the virtual hooks; the subscriptions
        /// themselves stay fixed in the constructor.
        /// </summary>
        private void OnDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            ShowMenuItemAndClonePane(sender, e);
        }

        private void OnDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            ClearPackageAndClonePane(sender, e);
        }

        private void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            RebuildStubAndClonePane(sender, e);
        }

        private bool IsNotConfigured(DanteDeviceDriver device)
        {
            return !FindOptionsAndClonePane(device);
        }
    }
}
