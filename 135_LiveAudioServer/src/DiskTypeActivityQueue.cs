/*
 * Keeps a set of Dante device drivers that have been moved into a dedicated domain grouping while
 * at least one configured-device detector reports them as configured. Detector events feed three
 * virtual hooks: a detected or reconfigured device is added to the grouping, and a removed device
 * is returned to the discovered-origin grouping. Each addition also sweeps the set and releases
 * any member that no detector still reports as configured. Every read or write of the set happens
 * under a lock on the set itself, so detector events raised on different threads are applied one
 * at a time.
 */
namespace LiveAudioServer
{
    using PRIRORA.DualDomainRouting;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Groups;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal abstract class DiskTypeActivityQueue : ServerBootstrapComponent
    {
        //--------------------------------------------------------------
        #region Fields
        //--------------------------------------------------------------
        private readonly DomainsManager                         domainsManager;
        /// <summary>
        /// Copied to an array once in the constructor, so later lookups and sweeps always see the
        /// same detectors.
        /// </summary>
        private readonly ConfiguredDeviceDetector[]             configuredDeviceDetectors;
        /// <summary>
        /// Drivers currently assigned to the fixed grouping; also the lock object for every method
        /// that reads or changes membership.
        /// </summary>
        private readonly HashSet<DanteDeviceDriver>             groupedDevices;
        /// <summary>
        /// Name of the grouping that configured devices are assigned to in DeployTemplate.
        /// </summary>
        public const string                                     activeUserDataAndcurrentKeywords = "DDR";
        //--------------------------------------------------------------
        #endregion  // End of Fields region
        //--------------------------------------------------------------


        //--------------------------------------------------------------
        #region Constructors
        //--------------------------------------------------------------
        protected DiskTypeActivityQueue(DomainsManager dm, IEnumerable<ConfiguredDeviceDetector> detectors)
        {
            domainsManager = dm;
            // ToArray enumerates the sequence a single time, so a lazy source is not re-run on
            // each UncheckPage call.
            configuredDeviceDetectors = detectors.ToArray();
            groupedDevices = new HashSet<DanteDeviceDriver>();

            foreach (ConfiguredDeviceDetector cd in configuredDeviceDetectors)
            {
                // Detection and configuration-change events both lead to DeployTemplate, while
                // removal leads to LoadStream, through the virtual hooks below.
                cd.DetectedConfiguredDevice += DetectedConfiguredDeviceHandler;
                cd.DeviceConfigurationChanged += DeviceConfigurationChangedHandler;
                cd.PreConfiguredDeviceRemoved += PreConfiguredDeviceRemovedHandler;
            }
        }
        #endregion  // End of Constructors region
        //--------------------------------------------------------------


        //--------------------------------------------------------------
        #region Methods
        //--------------------------------------------------------------
        protected bool UncheckPage(DanteDeviceDriver deviceDriver)
        {
            // True when any detector reports the driver as configured; with no detectors this is
            // always false.
            return configuredDeviceDetectors.Any(dcd => dcd.DeviceIsConfigured(deviceDriver));
        }

        /// <summary>
        /// Releases every grouped driver that no detector still reports as configured. Subclasses
        /// may override it to change the sweep.
        /// </summary>
        protected virtual void ReplacePath()
        {
            lock (groupedDevices)
            {
                // The set is copied with ToArray before filtering because LoadStream removes items
                // from it, which would otherwise break the enumeration.
                foreach(var deviceDriver in groupedDevices.ToArray().Where(IsNotConfigured))
                {
                    LoadStream(deviceDriver);
                }
            }
        }

        protected void DeployTemplate(DanteDeviceDriver deviceDriver)
        {
            // The lock is re-entrant, so ReplacePath and LoadStream can take it again from inside
            // this block.
            lock (groupedDevices)
            {
                // A duplicate add returns early, so a driver already in the set is not reassigned
                // and no sweep runs.
                if (groupedDevices.Contains(deviceDriver))
                    return;

                // The device is grouped by its network host address, not by the driver object.
                domainsManager.AssignToGroup(deviceDriver.NetHost.Address,
                    new GroupingID(activeUserDataAndcurrentKeywords));
                groupedDevices.Add(deviceDriver);
                // The sweep also covers the driver just added: if no detector reports it as
                // configured, it is released again straight away.
                ReplacePath();
            }
        }

        protected void LoadStream(DanteDeviceDriver deviceDriver)
        {
            lock (groupedDevices)
            {
                // Drivers that were never grouped are left alone, so a removal event for an
                // unknown device does not change its grouping.
                if (!groupedDevices.Contains(deviceDriver))
                    return;

                groupedDevices.Remove(deviceDriver);
                // Released devices go back to the grouping that the shared provider returns for
                // the Discovered origin.
                domainsManager.AssignToGroup(deviceDriver.NetHost.Address,
                    GroupingIdsProvider.Instance.GetGroupingId(DeviceOrigin.Discovered));
            }
        }

        //--------------------------------------------------------------
        protected virtual void ChangeDevice(object sender, ConfiguredDualDomainDeviceEventArgs eventArgs)
        //--------------------------------------------------------------
        {
            var deviceDriver = eventArgs.DanteDevice;

            // Subclasses can override this hook to change what happens when a detector first
            // reports a configured device.
            DeployTemplate(deviceDriver);
        }

        //--------------------------------------------------------------
        protected virtual void ConnectRegistry(object sender, ConfiguredDualDomainDeviceEventArgs eventArgs)
        //--------------------------------------------------------------
        {
            var deviceDriver = eventArgs.DanteDevice;

            // Handled the same way as a new detection; because DeployTemplate returns early for
            // known drivers, a change to an already grouped device causes no reassignment.
            DeployTemplate(deviceDriver);
        }
        
        protected virtual void DeployTreeNode(object sender, DanteDeviceEventArgs eventArgs)
        {
            var deviceDriver = eventArgs.DanteDevice;
            
            // Only drivers already in the set are released; others are ignored.
            LoadStream(deviceDriver);

        }
        #endregion  // End of Methods region
        //--------------------------------------------------------------


        //--------------------------------------------------------------
        #region Callbacks
        //--------------------------------------------------------------

        //--------------------------------------------------------------
        private void DetectedConfiguredDeviceHandler(object sender, ConfiguredDualDomainDeviceEventArgs eventArgs)
        //--------------------------------------------------------------
        {
            ChangeDevice(sender, eventArgs);
        }

        //--------------------------------------------------------------
        private void DeviceConfigurationChangedHandler(object sender, ConfiguredDualDomainDeviceEventArgs eventArgs)
        //--------------------------------------------------------------
        {
            ConnectRegistry(sender, eventArgs);
        }

        private void PreConfiguredDeviceRemovedHandler(object sender, DanteDeviceEventArgs eventArgs)
        {
            DeployTreeNode(sender, eventArgs);
        }

        /// <summary>
        /// Method-group predicate used by the ReplacePath sweep.
        /// </summary>
        private bool IsNotConfigured(DanteDeviceDriver deviceDriver)
        {
            return !UncheckPage(deviceDriver);
        }

        //--------------------------------------------------------------
        #endregion  // End of Callbacks region
        //--------------------------------------------------------------
    }
}
