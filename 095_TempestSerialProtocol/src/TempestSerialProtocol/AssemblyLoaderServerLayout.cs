using System;
using System.Collections.Generic;

namespace TempestSerialProtocol
{
    /// <summary>
    /// Holds the list of device channels and reports changes to it.
    /// </summary>
    public class AssemblyLoaderServerLayout
    {
        public AssemblyLoaderServerLayout()
        { }
        private readonly List<ConfigCollectionServerLayout> nextPropStore = new List<ConfigCollectionServerLayout>();

        /// <summary>
        /// Gets a snapshot of the current device channels.
        /// </summary>
        public ConfigCollectionServerLayout[] SearchPartition
        {
            get
            {
                ConfigCollectionServerLayout[] retVal;
                lock (nextPropStore)
                {
                    // A copy is returned so callers can enumerate without holding the lock while
                    // the list changes.
                    retVal = nextPropStore.ToArray();
                }
                return retVal;
            }
        }/// <summary>
         /// Add a connection to the list and update it so we generate events
         /// </summary>
        public void DeployIcon(ConfigCollectionServerLayout nextPropStore)
        {
            lock (this.nextPropStore)
            {
                this.nextPropStore.Add(nextPropStore);
            }
            // The event is raised outside the lock so handlers can read the list without blocking.
            DisconnectAspect();
        }

        /// <summary>
        /// Disconnect and remove all channels, then notify listeners.
        /// </summary>
        public void PrintStub()
        {
            lock (nextPropStore)
            {
                // Nothing is raised when the list was already empty.
                if (nextPropStore.Count == 0)
                {
                    return;
                }
                foreach (var conn in nextPropStore)
                {
                    // Each close happens under the lock, so a slow close blocks other readers of
                    // the list.
                    conn.PrintStub();
                }
                nextPropStore.Clear();
            }
            DisconnectAspect();
        }

        /// <summary>
        /// Fires whenever the list of connected device changes.
        /// </summary>
        public event EventHandler syncObjectCache;
        void DisconnectAspect()
        {
            // Copying the handler first avoids a race with a listener unsubscribing between the
            // null check and the call.
            var hndlr = syncObjectCache;
            hndlr?.Invoke(this, EventArgs.Empty);
        }
    }
}
