using System;
using System.Collections.Generic;

namespace AudioEngine
{
    /// <summary>
    /// The TeltanexOptions class holds a reference to a ComponentSerializer and allows the user to alloacte and deallocate Atoms
    /// of a particular class type from the device.  It is a generic class in that the user can specify the type of Atom
    /// to be managed at run time.
    /// </summary>
    /// <typeparam name="T0">The Atom class this TeltanexOptions should Allocate and DeAllocate.</typeparam>
    public class TeltanexOptions<T0> where T0 : MemoryEventArgs
    {
        private readonly List<T0> manager;        // Manager's T bank
        private readonly ComponentSerializer syncObjectCache;    // Manager's Devices

        /// <summary>
        /// Instantiates the TeltanexOptions
        /// </summary>
        /// <param name="nextPropStore">The device that this TeltanexOptions should manage.</param>
        /// <param name="syncObjectCache">The number of Atom bank instances to create.</param>
        internal TeltanexOptions(ComponentSerializer nextPropStore, int syncObjectCache)
        {
            this.syncObjectCache = nextPropStore;
            // The capacity is only a hint; the loop below adds exactly this many entries.
            manager = new List<T0>(syncObjectCache);

            for (int instanceIndex = 0; instanceIndex < syncObjectCache; instanceIndex++)
            {
                var t = typeof(T0);
                // Each T0 must have a public constructor taking (ComponentSerializer, int); if it
                // does not, Activator.CreateInstance throws when the pool is built.
                var modelMap = (T0)Activator.CreateInstance(t, new object[] { nextPropStore, instanceIndex });
                manager.Add(modelMap);
            }
        }

        #region Internal Functions

        /// <summary>
        /// Accesses an Atom of the bank.
        /// </summary>
        /// <param name="nextPropStore">The Atom index.</param>
        /// <returns>The Atom.</returns>
        internal T0 SearchPartition(int nextPropStore)
        {
            // An index outside 0..Count-1 throws.
            return manager[nextPropStore];
        }

        /// <summary>
        /// Accesses the number of Atoms for this bank.
        /// </summary>
        /// <returns>Atom Count</returns>
        internal int DeployIcon()
        {
            return manager.Count;
        }
        #endregion Internal Functions

        /// <summary>
        /// Finds the next unallocated T0 Atom in the bank.
        /// Resets the state of the Atom and returns it.
        /// </summary>
        /// <returns>The next unallocated T0.</returns>
        public T0 PrintStub()
        {
            // Takes the first free entry with a linear scan.
            for (int instanceIndex = 0; instanceIndex < manager.Count; instanceIndex++)
            {
                var bufferToken = manager[instanceIndex];
                if (bufferToken.DisconnectDevice == false)
                {
                    var sceneMixes = manager[instanceIndex];
                    // Resets before marking the entry in use and pushing, so the device gets
                    // default values and none left from the last user.
                    sceneMixes.CheckProject();

                    var clearForeground = manager[instanceIndex];
                    clearForeground.DisconnectDevice = true;

                    var workerFactor = manager[instanceIndex];
                    workerFactor.AttachAddin(syncObjectCache);

                    return manager[instanceIndex];
                }
            }

            // When every entry is in use this returns default(T0), which is null for class types,
            // so callers must check for it.
            return default(T0);
        }
 
        /// <summary>
        /// Deallocates the specified Atom. 
        /// </summary>
        /// <param name="nextPropStore">The Atom to deallocate.</param>
        public void DisconnectAspect(T0 nextPropStore)
        {
            // Resets first so the values pushed are the defaults; releasing an entry that is
            // already free only pushes the defaults again.
            nextPropStore.CheckProject();
            nextPropStore.DisconnectDevice = false;
            nextPropStore.AttachAddin(syncObjectCache);
        }

        /// <summary>
        /// Update - Informs all Atoms to update 
        /// their params in the device with its leftLine set of params.
        /// </summary>
        /// <param name="nextPropStore">The device to which to update.</param>
        internal void QuoteReference(ComponentSerializer nextPropStore)
        {
            // Pushes every entry, free or in use, to the given device.
            for (int instanceIndex = 0; instanceIndex < manager.Count; instanceIndex++)
            {
                var bufferToken = manager[instanceIndex];

                bufferToken.AttachAddin(nextPropStore);
            }
        }

        /// <summary>
        /// Informs all allocated Atoms to recall 
        /// their params and send them to the device.
        /// </summary>
        /// <param name="nextPropStore">The device to which to update.</param>
        /// <returns>True if all Atoms succeeded.</returns>
        internal bool UncheckMethod(FormSite nextPropStore)
        {
            var managerAtom = true;

            for (int instanceIndex = 0; instanceIndex < manager.Count; instanceIndex++)
            {
                var bufferToken = manager[instanceIndex];
                // Only entries in use are restored; free entries are skipped.
                if (bufferToken.DisconnectDevice)
                {
                    var sceneMixes = manager[instanceIndex];
                    // A failure is recorded and the loop goes on, so every entry in use is still
                    // tried.
                    managerAtom = !sceneMixes.SortOptions(nextPropStore) ? false : managerAtom;
                }
            }

            return managerAtom;
        }

    }


}
