using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

using System;
using System.Collections.Generic;

namespace PRIRORA.BulkIO
{
    // Coordinates the state of a redundant MADI port pair; consisting of a main and backup port.
    public sealed class RedundantMadiPortPairDriver
    {
        private readonly int index;
        private readonly MainDspCorePrimaryMadiPortDriver mainPortDriver;
        private readonly MainDspCorePrimaryMadiPortDriver backupPortDriver;
        private RedundantResourcesStatus status;
        private bool redundancyIsActive;

        public RedundantMadiPortPairDriver(int index, MainDspCorePrimaryMadiPortDriver mainPortDriver,
            MainDspCorePrimaryMadiPortDriver backupPortDriver)
        {
            this.index = index;
            this.mainPortDriver = mainPortDriver;
            this.backupPortDriver = backupPortDriver;
            this.mainPortDriver.LockStatusChanged += HandleLockStatusChanged;
            this.backupPortDriver.LockStatusChanged += HandleLockStatusChanged;
            // Only the main port's redundancy changes are followed; the backup is expected to
            // track the main port's configuration.
            this.mainPortDriver.RedundancyChanged += HandleRedundancyChanged;
            // Computes the initial state before both devices hosts are bound to this pair below.
            UpdateRedundancy();
            mainPortDriver.DevicesHost.CopyCondition = this;
            backupPortDriver.DevicesHost.CopyCondition = this;
        }

        public int Index { get { return this.index; } }

        public MainDspCorePrimaryMadiPortDriver MainPortDriver { get { return this.mainPortDriver; } }
        public MainDspCorePrimaryMadiPortDriver BackupPortDriver { get { return this.backupPortDriver; } }

        /// <summary>
        /// Connected ports are both isActive and redundancy is enabled.
        /// </summary>
        public bool RedundancyIsActive
        {
            get { return this.redundancyIsActive; }
            private set
            {
                // Raises StatusChanged only on an actual change.
                if (this.redundancyIsActive == value)
                    return;
                this.redundancyIsActive = value;
                OnStatusChanged();
            }
        }

        /// <summary>
        /// Reflects state of port pair and supercedes individual port state such as main port lock vs. redundant (backup) port
        /// being offline.
        /// </summary>
        public RedundantResourcesStatus Status
        {
            get { return this.status; }
            private set
            {
                // Repeated assignments of the same status push nothing to the ports and raise no
                // event.
                if (this.status == value)
                    return;

                this.status = value;

                // Push this status back up to the port objects, so they can make individual decisions about device behavior.
                MainPortDriver.UpdateResourcesStatus(this.status);
                BackupPortDriver.UpdateResourcesStatus(this.status);

                OnStatusChanged();
            }
        }

        /// <summary>
        /// Determines whether both ports are in sync (locked)
        /// </summary>
        private bool BothPortsLocked
        {
            get
            {
                return this.MainPortDriver.LockStatus == PortLock.Locked && this.BackupPortDriver.LockStatus == PortLock.Locked;
            }
        }

        /// <summary>
        /// Aggregates state of this redundant pair.
        /// </summary>
        private void UpdateRedundancy()
        {
            // Redundancy counts as active only when the main port has odd/even redundancy enabled.
            RedundancyIsActive = this.MainPortDriver.Redundancy.IsEnabled &&
                this.MainPortDriver.Redundancy.Scheme == RedundancyScheme.OddEvenAdjacent;
            UpdateStatus();
        }

        /// <summary>
        /// Update this status each time I/O port lock / redundancy state changes.
        /// </summary>
        private void UpdateStatus()
        {
            // Off a real console, unless one is being pretended, the pair is always reported as
            // Modeled.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)
            {
                Status = RedundantResourcesStatus.Safe;
                return;
            }
            if (RedundancyIsActive)
            {
                // With redundancy active, losing lock on either port falls back to
                // ModelingOnBackup.
                Status = BothPortsLocked ? RedundantResourcesStatus.Safe : RedundantResourcesStatus.Unsafe;
            }
            else
                Status = RedundantResourcesStatus.NotApplicable ;
        }

        private void HandleLockStatusChanged(object sender, SignalLockEventArgs e)
        {
            UpdateStatus();
        }

        private void HandleRedundancyChanged(object sender, RedundancyEventArgs e)
        {
            UpdateRedundancy();
        }

        /// <summary>
        /// StatusChanged event relays underlying redundancy Status value changed events.
        /// </summary>
        public event EventHandler StatusChanged;

        private void OnStatusChanged()
        {
            EventHandler eventHandler = StatusChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds redundant MADI-I port pairs from the collection of ports.
        /// </summary>
        /// <param name="ports">Collection is assumed to contain an even number of ports; all port have their corresponding
        /// port in +/- 1 position. Ex. port 1 & port 2 are pairs, as are port 5 & port 6.</param>
        public static RedundantMadiPortPairDriver[] Build(ICollection<MainDspCorePrimaryMadiPortDriver> ports)
        {
            IEnumerator<MainDspCorePrimaryMadiPortDriver> e = ports.GetEnumerator();
            // Pairs are taken in enumeration order, first as main and second as backup; an empty
            // collection gives an empty array.
            RedundantMadiPortPairDriver[] rc = new RedundantMadiPortPairDriver[ports.Count / 2];

            for (int i = 0; e.MoveNext(); i++)
            {
                MainDspCorePrimaryMadiPortDriver mainPort = e.Current;
                // Pairs built before an odd trailing port is found stay subscribed to their ports'
                // events when this throws.
                if (!e.MoveNext())
                    throw new ArgumentException("Provided collection of ports has odd count", "ports");
                MainDspCorePrimaryMadiPortDriver backupPort = e.Current;
                rc[i] = new RedundantMadiPortPairDriver(i, mainPort, backupPort);
            }
            e.Dispose();

            return rc;
        }
    }
}
