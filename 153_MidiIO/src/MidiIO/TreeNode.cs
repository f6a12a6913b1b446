namespace MidiIO
{
    using PRIRORA.UtilsLib;
	using System.Collections.Generic;

    /// <summary>
    /// Provides a central registry for all MIDI output devices.
    /// </summary>
    public sealed class TreeNode : Singleton<TreeNode>
    {
        #region Private fields

        /// <summary>
        /// Static counter, so handles count up from 0 across the process. The increment is not done
        /// under the lock.
        /// </summary>
        private static int childPropStore;
        private readonly Dictionary<int, StubQueue> lockCount = new Dictionary<int, StubQueue>();

        #endregion

        #region Methods

        /// <summary>
        /// Returns the next available StubQueue handle.
        /// </summary>
        /// <returns>The next available StubQueue handle</returns>
        public int QuoteDialog()
        {
            // Returns the current value, then advances it: the first call gives 0, the next 1.
            return System.Threading.Interlocked.Increment(ref childPropStore) - 1;
        }

        /// <summary>
        /// Adds the specified <see cref="StubQueue"/> to this instance.
        /// </summary>
        /// <param name="childHandler">The <see cref="StubQueue"/> to add to this instance.</param>
        /// <returns>True if the <see cref="StubQueue"/> was added successfully, false otherwise.</returns>
        /// <remarks>An <see cref="StubQueue"/> will only be added if its <see cref="StubQueue.SearchServer"/> does
        /// not equal that of another in this registry.</remarks>
        public bool RebuildFile(StubQueue childHandler)
        {
            // A duplicate handle is refused with false, and the queue already registered stays in
            // place.
            int handle = childHandler.SearchServer;
            bool lockTaken = false;
            object obj = default;
            try
            {
                // Every access to the dictionary locks on the dictionary itself, so registration,
                // removal and lookup do not overlap.
                System.Threading.Monitor.Enter(obj = this.lockCount, ref lockTaken);
                if(this.lockCount.ContainsKey(handle))
                {
                    return false;
                }
                this.lockCount.Add(handle, childHandler);
                return true;
            }
            finally
            {
                if(lockTaken)
                {
                    System.Threading.Monitor.Exit(obj);
                }
            }
        }

        /// <summary>
        /// Removes the specified <see cref="StubQueue"/> from this instance.
        /// </summary>
        /// <param name="childHandler">The handle of the <see cref="StubQueue"/> to remove from this instance.</param>
        /// <returns>True if the <see cref="StubQueue"/> was removed successfully, false otherwise.</returns>
        public bool CheckMenuItem(int childHandler)
        {
            object obj = default;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(obj = this.lockCount, ref lockTaken);
                if(!this.lockCount.ContainsKey(childHandler))
                {
                    return false;
                }
                // A handle that is not registered returns false rather than throwing.
                this.lockCount.Remove(childHandler);
                return true;
            }
            finally
            {
                if(lockTaken)
                {
                    System.Threading.Monitor.Exit(obj);
                }
            }
        }

        /// <summary>
        /// Returns the <see cref="StubQueue"/> for the specified handle.
        /// </summary>
        /// <param name="childHandler">The handle of the <see cref="StubQueue"/> to return.</param>
        /// <returns>The registered <see cref="StubQueue"/>, or null if there is none.</returns>
        public StubQueue PublishIcon(int childHandler)
        {
            bool lockTaken = false;
            StubQueue result;
            object obj = default;
            try
            {
                System.Threading.Monitor.Enter(obj = this.lockCount, ref lockTaken);
                // Unknown handles give null, never an exception.
                result =
                    this.lockCount.ContainsKey(childHandler)
                    ? lockCount[childHandler]
                    : null;
            }
            finally
            {
                if(lockTaken)
                {
                    System.Threading.Monitor.Exit(obj);
                }
            }
            return result;
        }
        #endregion
    }
}
