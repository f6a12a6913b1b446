/*
 * Keeps an ordered set of StreamConverterSymbolSite objects, mapping each one to its index, and
 * pairs each site's PathSendReturnComponentPair with the recorder I/O fetched by that index from
 * rehearseModePortlet. Setting ChangeCommand first tears down the current set: it switches sites
 * off, runs the teardown step for each pair and unsubscribes from rootCategory. It then builds the
 * new map, runs the setup step, subscribes, and switches the sites to the current
 * RehearseModeEngaged value. A rootCategory event moves a site from its old path I/O to its new
 * one under the same lock. Dispose tears everything down and clears both providers, after which
 * ConnectPane and the setter throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace RehearseMode
{
    /// <summary>
    /// Receives whatever symbol sites are connected to the assignment line. Sets output values appropriately
    /// </summary>
    sealed class DiskInfoSymbolSite : IDisposable
    {
        #region Private fields
        /// <summary>
        /// Volatile so that RegisterAssistant can test it before taking the lock.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// Empty array used to reset disksList to an empty map.
        /// </summary>
        private static readonly StreamConverterSymbolSite[] Defaults = new StreamConverterSymbolSite[0];

        /*
         * Maps each symbol site to its position in the assigned order.
         */
        private Dictionary<StreamConverterSymbolSite, int> disksList = ConnectNode(Defaults);

        /// <summary>
        /// Cleared on dispose; IncreaseDeployment throws ObjectDisposedException when it finds this
        /// null.
        /// </summary>
        private PRIRORA.RehearseMode.IProvidesRecorderIO rehearseModePortlet;
        /// <summary>
        /// May be null, in which case sites are never switched on or off.
        /// </summary>
        private PRIRORA.RehearseMode.IProvidesRehearsalState rehearsalState;

        /// <summary>
        /// Guards disksList and every setup, teardown and switch step.
        /// </summary>
        private readonly object slaveLock = new object();
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rehearseModePortlet"></param>
        /// <param name="rehearsalState"></param>
        public DiskInfoSymbolSite(PRIRORA.RehearseMode.IProvidesRecorderIO rehearseModePortlet, PRIRORA.RehearseMode.IProvidesRehearsalState rehearsalState)
        {
            this.rehearseModePortlet = rehearseModePortlet;
            this.rehearsalState = rehearsalState;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Sets output values of the symbol sites
        /// </summary>
        public StreamConverterSymbolSite[] ChangeCommand
        {
            get
            {
                // The values are the indices 0..n-1, so ordering by them returns a new array in
                // the same order that was passed to the setter.
                lock (slaveLock)
                {
                    // sort by the group values
                    return disksList.OrderBy(item => item.Value).Select(item => item.Key).ToArray();
                }
            }

            set
            {
                lock (slaveLock)
                {
                    // Checked inside the lock, so a concurrent Dispose cannot interleave with the
                    // rebuild.
                    CleanProcess();
                    // The old set is torn down before the new one is built; if the new array is
                    // null or holds a duplicate, ConnectNode throws in UncheckAssembly and leaves
                    // the map empty.
                    IncreaseSolution();

                    UncheckAssembly(value);
                }
            }
        }
        #endregion

        #region Private methods
        private void UncheckAssembly(StreamConverterSymbolSite[] symbolSites)
        {
            // Each site's index is also the recorder I/O number passed to IncreaseDeployment; for
            // example, the site at position 2 pairs with recorder I/O 2.
            disksList = ConnectNode(symbolSites);

            foreach (var pair in disksList)
            {
                pair.Key.rootCategory += RegisterAssistant;
                ReduceAction(pair.Value, pair.Key.PathSendReturnComponentPair);
            }

            if (rehearsalState != null)
            {
                // Newly paired sites take the current engaged state rather than staying in their
                // previous state.
                ProcessDrive(rehearsalState.RehearseModeEngaged);
            }
        }

        private void IncreaseSolution()
        {
            if (rehearsalState != null)
            {
                // Sites are switched off before their pairs are torn down.
                ProcessDrive(false);
            }

            foreach (var pair in disksList)
            {
                pair.Key.rootCategory -= RegisterAssistant;
                UnregisterXmlFile(pair.Value, pair.Key.PathSendReturnComponentPair);
            }

            disksList = ConnectNode(Defaults);
        }

        /// <summary>
        /// Connects or disconnects rehearsal to the play switch if they are connected, depending on the enabled argument
        /// </summary>
        /// <param name="enabled"></param>
        public void ConnectPane(bool enabled)
        {
            lock (slaveLock)
            {
                CleanProcess();
                // Affects only the sites currently in disksList.
                ProcessDrive(enabled);
            }
        }

        private void ProcessDrive(bool enabled)
        {
            var switchValue = enabled ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;
            foreach (var symbolSite in disksList.Keys)
            {
                symbolSite.UnregisterXmlFile(switchValue);
            }
        }

        private void ReduceAction(int value, StreamHelperSymbolSite parentLock)
        {
            // A site with no path I/O is skipped, and so is an index for which SaveStream returns
            // null.
            if (parentLock == null)
                return;

            var target = IncreaseDeployment(value);
            if (target == null)
                return;

            using (var writer = new PartitionSerializerSymbolSite(target, parentLock))
            {
                writer.DisconnectBitmap();
            }
        }

        private void UnregisterXmlFile(int value, StreamHelperSymbolSite parentLock)
        {
            if (parentLock == null)
                return;

            var target = IncreaseDeployment(value);
            if (target == null)
                return;

            // Uses the same construction as ReduceAction but calls the teardown-side method
            // instead.
            using (var reader = new PartitionSerializerSymbolSite(target, parentLock))
            {
                reader.DisposeFunction();
            }
        }

        private StreamHelperSymbolSite IncreaseDeployment(int value)
        {
            var rehearseModePortlet = this.rehearseModePortlet;
            if (rehearseModePortlet == null)
                throw new ObjectDisposedException(GetType().ToString() + " has been disposed");

            // The index is cast to ushort before lookup.
            return ComponentListSymbolSite.SaveStream(rehearseModePortlet, (ushort)value);
        }

        private void RegisterAssistant(object sender, ActionQueueSymbolSite e)
        {
            // Tested without the lock, so events that arrive after Dispose are dropped cheaply.
            if (disposed)
                return;

            var symbolSite = (StreamConverterSymbolSite)sender;

            lock (slaveLock)
            {
                int value;
                // A sender that is no longer in the current set is ignored.
                if (!disksList.TryGetValue(symbolSite, out value))
                    return;

                // The old pair is torn down before the new one is set up, the same order the
                // setter uses.
                UnregisterXmlFile(value, e.OldPathIO);
                ReduceAction(value, e.NewPathIO);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void CleanProcess()
        {
            if (disposed)
                throw new ObjectDisposedException(typeof(DiskInfoSymbolSite).ToString());
        }

        private static Dictionary<T, int> ConnectNode<T>(IEnumerable<T> e)
        {
            // Pairs each item with its position and keys the dictionary by the item, so [x, y]
            // becomes {x: 0, y: 1}; ToDictionary throws ArgumentException on a duplicate item.
            return e.Select((item, index) => new AssemblyContextSymbolSite<T, int>(item, index)).ToDictionary(t => t.s, t => t.i);
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Disposes the instance
        /// </summary>
        public void Dispose()
        {
            CloseProject(true);
        }

        private void CloseProject(bool disposing)
        {
            // Only the true path does anything; a second Dispose finds an empty map and null
            // providers, so it switches nothing and unpairs nothing.
            if (disposing)
            {
                lock (slaveLock)
                {
                    IncreaseSolution();

                    rehearseModePortlet = null;
                    rehearsalState = null;

                    // Set last, while the lock is still held, so the teardown above can still run
                    // its own disposed checks.
                    disposed = true;
                }
            }
        }
        #endregion
    }
}
