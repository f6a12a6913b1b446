using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// A redundant port pair containing a main port and a backup port
    /// </summary>
    public sealed class RedundantPortPair
    {
        #region Private Fields

        /// <summary>The integer index of this pair, corresponding to the bulk I/O cards bulk I/O port number</summary>
        private readonly int index;

        /// <summary>The main port of this pair</summary>
        private readonly BulkIOPort mainPort;

        /// <summary>The backup port of this pair</summary>
        private readonly BulkIOPort backupPort;

        /// <summary>Redundant resources status</summary>
        private RedundantResourcesStatus status;

         /// <summary>Whether redundancy is currently active</summary>
        private bool redundancyIsActive;

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the RedundantPortPair class</summary>
        /// <param name="index">The integer index of this pair, corresponding to the bulk I/O cards bulk I/O port number</param>
        /// <param name="mainPort">The main port of this pair</param>
        /// <param name="backupPort">The backup port of this pair</param>
        public RedundantPortPair(int index, BulkIOPort mainPort, BulkIOPort backupPort)
        {
            this.index = index;
            this.mainPort = mainPort;
            this.backupPort = backupPort;

            // Both ports' lock status affects Status, but only the main port's redundancy settings
            // decide whether redundancy is active.
            this.mainPort.LockStatusChanged += this.HandleLockStatusChanged;
            this.backupPort.LockStatusChanged += this.HandleLockStatusChanged;

            this.mainPort.RedundancyChanged += this.HandleRedundancyChanged;

            // The active state and Status are computed once here, so the pair is consistent before
            // any event fires.
            this.UpdateRedundancyIsActive();

            // Only PrimaryPort instances have a devices host, so each one is linked back to this
            // pair.
            if (this.MainPort is PrimaryPort)
                ((PrimaryPort)this.MainPort).DevicesHost.IncreasePane = this;

            if (this.BackupPort is PrimaryPort)
                ((PrimaryPort)this.BackupPort).DevicesHost.IncreasePane = this;
        }

        #endregion

        #region Public Properties

        /// <summary>Gets the integer index of this pair, corresponding to the bulk I/O cards bulk I/O port number</summary>
        public int Index
        {
            get { return this.index; }
        }

        /// <summary>Gets the main port of this pair</summary>
        public BulkIOPort MainPort
        {
            get { return this.mainPort; }
        }

        /// <summary>Gets the backup port of this pair</summary>
        public BulkIOPort BackupPort
        {
            get { return this.backupPort; }
        }

        /// <summary>Gets whether this pair's redundancy is currently active</summary>
        public bool RedundancyIsActive
        {
            get { return this.redundancyIsActive; }

            // The setter raises StatusChanged only when the value actually changes.
            private set
            {
                if (this.redundancyIsActive == value)
                    return;

                this.redundancyIsActive = value;

                this.OnStatusChanged();
            }
        }

        /// <summary>Gets the redundant resources status</summary>
        public RedundantResourcesStatus Status
        {
            get { return this.status; }

            private set
            {
                if (this.status == value)
                    return;

                this.status = value;

                // The new status is pushed to both ports before listeners are notified.
                this.MainPort.AttachProcess(this.status);
                this.BackupPort.AttachProcess(this.status);

                this.OnStatusChanged();
            }
        }

        #endregion

        #region Private Properties

        /// <summary>Gets whether both devices in this pair are online</summary>
        private bool BothPortsAreOnline
        {
            get { return this.MainPort.PortLockStatus == PortLock.Locked && this.BackupPort.PortLockStatus == PortLock.Locked; }
        }

        #endregion

        #region Private Methods

        /// <summary>Determines and updates whether redundancy is active for this pair</summary>
        private void UpdateRedundancyIsActive()
        {
            // Redundancy is active only when the main port has it enabled under the OddEven
            // scheme.
            this.RedundancyIsActive = this.MainPort.Redundancy.IsEnabled && this.MainPort.Redundancy.Scheme == RedundancyScheme.OddEven;

            this.UpdateStatus();
        }

        /// <summary>Determines and updates the redundant resources status for this pair</summary>
        private void UpdateStatus()
        {
            // Off a console, unless PretendOnAConsole is set, Status is always reported as Online.
            // On a console with active redundancy, it is Online only when both ports are Locked;
            // otherwise it is Error.
            if (!ProcessUtil.IsOnAConsole && !ProcessUtil.PretendOnAConsole)     // if not running on an ioNode...
                this.Status = RedundantResourcesStatus.Online;                              // act like everything is online
            else if (this.RedundancyIsActive)                                                  // redundancy is active
                this.Status = this.BothPortsAreOnline ? RedundantResourcesStatus.Online : RedundantResourcesStatus.Error;
            else                                                                     // redundancy is not active
                this.Status = RedundantResourcesStatus.None;
        }

        /// <summary>Handles the LockStatusChanged events of this pair's ports</summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void HandleLockStatusChanged(object sender, SignalLockEventArgs e)
        {
            this.UpdateStatus();
        }

        /// <summary>Handles the RedundancyChanged event of the ports</summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments</param>
        private void HandleRedundancyChanged(object sender, DomainLoader e)
        {
            this.UpdateRedundancyIsActive();
        }

        /// <summary>Raises the StatusChanged event (if any listeners are assigned)</summary>
        private void OnStatusChanged()
        {
            // The handler is copied to a local first so that an unsubscribe between the check and
            // the call cannot cause a null invocation.
            EventHandler temp = this.StatusChanged;
            if (temp != null)
                temp(this, System.EventArgs.Empty);
        }

        #endregion

        #region Public Events

        /// <summary>Raised when the redundancy and/or status of this pair change(s)</summary>
        /// <remarks>The event is raised on a non-UI secondary thread</remarks>
        public event EventHandler StatusChanged;

        #endregion

        #region Public Static Methods

        /// <summary>Builds an array of redundant port pairs from a collection of ports, where two consecutive ports (indexes 0 and 1, 2 and 3, 4 and 5, etc.) compose a pair</summary>
        /// <param name="ports">The ports for which to build an array of redundant port pairs</param>
        /// <returns>An array of redundant port pairs from the ports</returns>
        /// <exception cref="ArgumentException"><paramref name="ports"/> has an odd count</exception>
        public static RedundantPortPair[] Build(ICollection<BulkIOPort> ports)
        {
            IEnumerator<BulkIOPort> enumerator = ports.GetEnumerator();
            // Integer division sizes the array. An odd count is not caught here; it fails later,
            // when the last port has no partner.
            RedundantPortPair[] pairs = new RedundantPortPair[ports.Count / 2];

            int n = 0;
            while (enumerator.MoveNext())
            {
                BulkIOPort mainPort = enumerator.Current;

                if (!enumerator.MoveNext())
                    throw new ArgumentException("Provided collection of ports has odd count", "ports");

                BulkIOPort backupPort = enumerator.Current;

                // The pair index is the sequential pair number, not the port index: ports 4 and 5
                // form pair 2.
                pairs[n] = new RedundantPortPair(n, mainPort, backupPort);

                n++;
            }

            // The enumerator is not disposed if the odd-count exception is thrown.
            enumerator.Dispose();

            return pairs;
        }

        #endregion
    }
}
