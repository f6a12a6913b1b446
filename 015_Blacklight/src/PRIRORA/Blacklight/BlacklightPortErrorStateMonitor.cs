/*
 * Reports whether a port is in lock error by combining two flags: a mismatch between the
 * configured device type and the lock, and a redundancy-pair lock error. Setting either flag
 * recomputes LockErrorState as their OR. LockErrorStateChanged fires only when that combined value
 * flips. Nothing here refreshes the configured flag by itself, so it stays as last computed until
 * UpdateLockConfiguredErrorState runs again.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.Blacklight
{
    public class BlacklightPortErrorStateMonitor
    {
        private bool lockErrorState;
        public bool LockErrorState
        {
            get
            {
                return lockErrorState;
            }
            private set
            {
                // This guard raises the event only on real transitions. For example, if the
                // configured flag is already true, also setting the pair flag keeps the result
                // true and raises nothing.
                if (lockErrorState == value)
                {
                    return;
                }

                lockErrorState = value;
                OnLockErrorStateChanged();
            }
        }

        private bool lockStatusRedundancyPairErrorState;

        public bool LockStatusRedundancyPairErrorState
        {
            get
            {
                return lockStatusRedundancyPairErrorState;
            }
            set
            {
                if (lockStatusRedundancyPairErrorState == value)
                {
                    return;
                }

                lockStatusRedundancyPairErrorState = value;
                UpdateLockErrorState();
            }
        }

        private bool lockConfiguredErrorState;

        public bool LockConfiguredErrorState
        {
            get { return lockConfiguredErrorState; }
            set
            {
                if (lockConfiguredErrorState == value) return;
                lockConfiguredErrorState = value;
                UpdateLockErrorState();
            }
        }
        private readonly BlacklightPortDriver blacklightPortDriver;
        public BlacklightPortErrorStateMonitor(BlacklightPortDriver blacklightPortDriver)
        {
            this.blacklightPortDriver = blacklightPortDriver;
        }

        private void UpdateLockErrorState()
        {
            // For example, configured false and pair true gives true; both flags must be false to
            // clear the error.
            LockErrorState = LockConfiguredErrorState || LockStatusRedundancyPairErrorState;
        }

        protected BlacklightPortDriver BlacklightPortDriver
        {
            get { return this.blacklightPortDriver; }
        }

        /// <summary>
        /// LockStatus is read at call time. A None-type port reporting Locked sets the flag true,
        /// and it stays true after the lock drops until this is called again.
        /// </summary>
        public void UpdateLockConfiguredErrorState(BlacklightDeviceType configuredDeviceType)
        {
            // A port with no device configured is in error when its lock is Locked. Any other type is in
            // error when its lock is not Locked.
            this.LockConfiguredErrorState = configuredDeviceType == BlacklightDeviceType.None ? this.BlacklightPortDriver.LockStatus == PortLock.Locked : this.BlacklightPortDriver.LockStatus != PortLock.Locked;
        }

        public event EventHandler LockErrorStateChanged;

        /// <summary>
        /// The event runs synchronously on the thread that set a flag, with no locking in this
        /// class.
        /// </summary>
        protected virtual void OnLockErrorStateChanged()
        {
            LockErrorStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
