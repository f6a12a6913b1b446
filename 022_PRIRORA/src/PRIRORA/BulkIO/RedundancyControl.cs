using System;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Redundancy control object
    /// </summary>
    public abstract class RedundancyControl
    {
        #region Construction
        protected RedundancyControl(int numSettableStates, int numReportedStatuses)
        {
            redundantStates = new bool[numSettableStates];
            this.numReportedStatuses = numReportedStatuses;
            redundancyStatuses = new bool[numReportedStatuses];
            usingStatuses = new bool[numReportedStatuses];
        }
        #endregion Construction

        #region Listener management
        public interface IListener
        {
            void RedundancyStatus(int connector, bool redundancyStatus, bool usingStatus);
        }

        /// <summary>
        /// Register a non-owning listener for redundancy status updates
        /// Synchronization policy: external mutual exclusion if accessed
        /// from multiple threads
        /// </summary>
        /// <param name="listener"> The listener to register </param>
        public void SetListener(IListener listener)
        {
            lock (listenerLock)
            {
                currentListener = listener;
                // A new listener immediately receives every stored status pair, so it starts in
                // sync.
                if (currentListener != null)
                    for (int i = 0; i < redundancyStatuses.Length; i++)
                        currentListener.RedundancyStatus(i, redundancyStatuses[i], usingStatuses[i]);
            }
        }
        #endregion Listener management

        #region Redundancy controlling
        public int NumReportedStatuses => numReportedStatuses;

        /// <summary>
        /// Reads redundancy control state
        /// Thread-safe
        /// </summary>
        /// <param name="index"> Index of the control to read, in range [0 - xxx] </param>
        /// <returns>
        /// Redundancy status control state
        /// </returns>
        public bool GetRedundantState(int index)
        {
            if (index < 0 || index >= redundantStates.Length)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            return redundantStates[index];
        }

        /// <summary>
        /// Sets redundancy control state
        /// Thread-safe
        /// </summary>
        ///<param name="index"> Index of the control to set: 0 or 1 </param>
        ///<param name="state"> state to set for the control </param>
        public void SetRedundant(int index, bool state)
        {
            // Unlike the hardware path, out-of-range indices are silently ignored instead of
            // throwing.
            if (index < 0 || index >= redundantStates.Length)
            {
                // Tools might try to be sending these during shutdown after we have
                // closed down our Control Surfaces, so ignore this 
                return;
            }
            // Controls work in pairs: an odd index maps to its even partner, so setting 3 writes
            // indices 2 and 3 together.
            if (index % 2 == 1)
                index--;

            lock (statesLock)
            {
                redundantStates[index] = state;
                // The paired write needs an even number of settable states; with an odd count the
                // last even index would write past the end.
                redundantStates[index + 1] = state;
                // The whole array is sent to hardware on every change, still under statesLock so
                // concurrent setters cannot interleave.
                ApplyRedundantStatesToHardware(redundantStates);
            }
        }

        public void ReapplyCurrentRedundantStates()
        {
            lock (statesLock)
            {
                // Pushes the stored states again without changing them, using the same lock as
                // SetRedundant.
                ApplyRedundantStatesToHardware(redundantStates);
            }
        }

        protected abstract void ApplyRedundantStatesToHardware(bool[] redundantStates);
        #endregion Redundancy controlling

        #region Hardware interaction
        protected void ProcessStatusesReportedByHardware(int index, bool redundancyStatus, bool usingStatus)
        {
            if (index < 0 || index >= NumReportedStatuses)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // Both arrays are written outside listenerLock; the lock only covers delivery to the
            // listener.
            redundancyStatuses[index] = redundancyStatus;
            usingStatuses[index] = usingStatus;

            lock (listenerLock)
            {
                if (currentListener != null)
                    currentListener.RedundancyStatus(index, redundancyStatus, usingStatus);
            }
        }
        #endregion Hardware interaction

        #region Fields
        private readonly int numReportedStatuses;
        private RedundancyControl.IListener currentListener;
        private readonly object statesLock = new object();
        private readonly object listenerLock = new object();
        private readonly bool[] redundantStates;
        private readonly bool[] redundancyStatuses;
        private readonly bool[] usingStatuses;
        #endregion Fields
    }
}
