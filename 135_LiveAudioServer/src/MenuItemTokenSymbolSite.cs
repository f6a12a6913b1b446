/*
 * Moves Dante devices between grouping IDs as configured device detectors report them. A detected
 * or reconfigured device is assigned to the group named by syncObjectHeaderAndparentLock and
 * tracked in groupedDevices. A removed pre-configured device, or any tracked device that no
 * detector still reports as configured, goes back to the detected-origin group. Detector events
 * pass through protected virtual methods that subclasses may override, and every change to the set
 * happens under a lock on groupedDevices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer
{
    internal abstract class MenuItemTokenSymbolSite : ServerBootstrapComponent
    {
        public const string syncObjectHeaderAndparentLock = "DDR";

        private readonly DomainsManager domainsManager;
        private readonly ConfiguredDeviceDetector[] detectors;
        private readonly HashSet<DanteDeviceDriver> groupedDevices = new HashSet<DanteDeviceDriver>();

        /// <summary>
        /// The detectors are copied to an array and all subscribed here, so events can arrive as
        /// soon as construction ends.
        /// </summary>
        protected MenuItemTokenSymbolSite(DomainsManager domainsManager, IEnumerable<ConfiguredDeviceDetector> detectors)
        {
            this.domainsManager = domainsManager;
            this.detectors = detectors.ToArray();

            foreach (ConfiguredDeviceDetector detector in this.detectors)
            {
                detector.DetectedConfiguredDevice += OnDetectedConfiguredDevice;
                detector.DeviceConfigurationChanged += OnDeviceConfigurationChanged;
                detector.PreConfiguredDeviceRemoved += OnPreConfiguredDeviceRemoved;
            }
        }

        /// <summary>
        /// True if any detector reports the device as configured, and false when there are no
        /// detectors.
        /// </summary>
        protected bool ReduceDeployment(DanteDeviceDriver device)
        {
            return detectors.Any(detector => detector.DeviceIsConfigured(device));
        }

        /// <summary>
        /// Iterates a copy because AddCommand removes items from the set. The lock taken again
        /// inside AddCommand is re-entrant for the same thread.
        /// </summary>
        protected virtual void JoinStream()
        {
            lock (groupedDevices)
            {
                foreach (DanteDeviceDriver device in groupedDevices.ToArray().Where(IsNotConfigured))
                {
                    AddCommand(device);
                }
            }
        }

        protected void UpdateAssistant(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                // Repeated reports for an already grouped device change nothing.
                if (groupedDevices.Contains(device))
                {
                    return;
                }

                domainsManager.AssignToGroup(device.NetHost.Address, new GroupingID(syncObjectHeaderAndparentLock));
                groupedDevices.Add(device);
                // The sweep includes the device just added, so if no detector reports it as
                // configured it is moved straight back.
                JoinStream();
            }
        }

        protected void AddCommand(DanteDeviceDriver device)
        {
            lock (groupedDevices)
            {
                // Only devices this class grouped are reassigned, so unknown devices are ignored.
                if (!groupedDevices.Contains(device))
                {
                    return;
                }

                groupedDevices.Remove(device);
                // The return group comes from the grouping IDs provider for DeviceOrigin.Detected.
                domainsManager.AssignToGroup(device.NetHost.Address, GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.Detected));
            }
        }
 
        protected virtual void SearchMemory(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            UpdateAssistant(e.DanteDevice);
        }

        protected virtual void GenerateFunction(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            UpdateAssistant(e.DanteDevice);
        }

        protected virtual void BuildForm(object sender, DanteDeviceEventArgs e)
        {
            AddCommand(e.DanteDevice);
        }

        private void OnDetectedConfiguredDevice(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            SearchMemory(sender, e);
        }

        private void OnDeviceConfigurationChanged(object sender, ConfiguredDualDomainDeviceEventArgs e)
        {
            GenerateFunction(sender, e);
        }

        private void OnPreConfiguredDeviceRemoved(object sender, DanteDeviceEventArgs e)
        {
            BuildForm(sender, e);
        }

        private bool IsNotConfigured(DanteDeviceDriver device)
        {
            return !ReduceDeployment(device);
        }
    }
}
