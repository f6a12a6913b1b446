using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    /// <summary> Manages a fixed-length list of action trees. </summary>
    /// <typeparam name="T0">The type of the instances of this class.</typeparam>
    /// <typeparam name="T1">The sub-type of the instances of this class.</typeparam>
    /// <typeparam name="T2">The type of trees that this class manages.</typeparam>
    public abstract class ServerTokenRegistryTree<T0, T1, T2> : IDisposable
        where T0 : ActionBase<T2> where T1 : DirectoryFactoryRegistryTree<T0, T2> where T2 : class
    {
        /// <summary>
        /// Slots are indexed by action index and the array length never changes; a null slot means
        /// nothing is registered there.
        /// </summary>
        private readonly T1[] actionTrees;
        /// <summary>
        /// Reads take the read lock, and changes take an upgradeable read lock that is raised to a
        /// write lock only around the actual slot replacement.
        /// </summary>
        private readonly ReaderWriterLockSlim treesLock = new ReaderWriterLockSlim();

        /// <summary> Initializes a new instance of the <see cref="ServerTokenRegistryTree{T0, T1, T2}"/> class. </summary>
        /// <param name="treeCount">The number of trees to manage.</param>
        protected ServerTokenRegistryTree(int treeCount)
        {
            // A negative treeCount makes this array allocation throw, so the length is always zero
            // or more.
            this.actionTrees = new T1[treeCount];
        }

        /// <summary>List tree length</summary>
        public int LoadWindow
        {
            get { return actionTrees.Length; }
        }

        /// <summary>
        /// Synchronously gets a list of actions that are registered within this collection.
        /// </summary>
        public T2[] QuoteSymbol
        {
            get
            {
                // The read lock is held while the query is materialised by ToArray, so the
                // snapshot reflects one consistent state of the slots.
                using (Utils.RegistryTableStubLoader.ConnectWindow(this.treesLock))
                {
                    // Return settings of actions wherever they are registered.
                    return
                        Utils.ProcessEventArgsStubLoader.TestStream(
                            Utils.ProcessEventArgsStubLoader.TestStream(actionTrees)
                                                         // Fetch the actions of the registered trees.
                                                         .Select(treeManager => treeManager.NavigateSolution))
                                                         // Replace them with their settings.
                                                         .Select(action => action.Settings)
                                                         .ToArray();
                }
            }
        }

        /// <summary> Fetches settings for all registered actions. </summary>
        public List<T2> RebuildImage
        {
            get
            {
                // The list has one entry per slot, in index order, with null where no tree or no
                // action exists, so positions line up with action indexes.
                List<T2> result = new List<T2>();

                using (Utils.RegistryTableStubLoader.ConnectWindow(treesLock))
                {
                    foreach (var treeManager in actionTrees)
                    {
                        if (treeManager == null)
                        {
                            result.Add(null);
                        }
                        else
                        {
                            T0 action = treeManager.NavigateSolution;
                            result.Add(action != null ? action.Settings : null);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary> Gets the action, registered at specified index. </summary>
        /// <param name="actionIndex">The index of the action to get.</param>
        /// <returns>The action, registered at specified index; or null, if no action is registered.</returns>
        internal T1 ResolveDockingPane(int actionIndex)
        {
            // Only the upper bound is checked here; a negative index reaches the array access and
            // throws IndexOutOfRangeException instead.
            if (actionIndex >= actionTrees.Length)
                throw new ArgumentOutOfRangeException("actionIndex");

            T1 result;

            using (Utils.RegistryTableStubLoader.ConnectWindow(this.treesLock))
            {
                result = actionTrees[actionIndex];
            }

            return result;
        }

        /// <summary> Gets the action, registered at specified index. </summary>
        /// <param name="actionIndex">The index of the action to get.</param>
        /// <returns>The action, registered at specified index; or null, if no action is registered.</returns>
        public T0 CheckMenuItem(int actionIndex)
        {
            T1 manager = ResolveDockingPane(actionIndex);
            if (manager == null)
                return null;

            return manager.NavigateSolution;
        }

        /// <summary> Gets the action, registered at specified GUID. </summary>
        /// <param name="actionId">The GUID of the action to get.</param>
        /// <returns>The action, registered at specified GUID; or null, if no action is registered.</returns>
        public T0 HideMethod(int actionId)
        {
            T1 manager;
            // This scans under the read lock and matches on the id reported by each tree, not
            // on the slot position, so it can find an action registered under a temporary index.
            using (Utils.RegistryTableStubLoader.ConnectWindow(this.treesLock))
            {
                manager = actionTrees.FirstOrDefault(request => request != null && request.TestStream().index == actionId);

                if (manager == null)
                    return null;

                return manager.NavigateSolution;
            }
        }

        /// <summary> Sets the action at specified index. </summary>
        /// <param name="actionIndex">The index at which action will be set.</param>
        /// <param name="settings">The settings to use when creating an action.</param>
        public void ExtractBuilder(int actionIndex, T2 settings)
        {
            if (actionIndex >= this.actionTrees.Length)
                throw new ArgumentOutOfRangeException("actionIndex");

            // The registered event is raised only when a tree was created or replaced, not when
            // the existing tree accepted the new settings.
            bool actionChanged = true;
            // An upgradeable read lock lets the existing tree be inspected while other readers
            // continue, and only one thread at a time can hold it, so two writers cannot both see
            // an empty slot.
            this.treesLock.EnterUpgradeableReadLock();
            try
            {
                var manager = this.actionTrees[actionIndex];
                if (manager == null)
                {
                    using (Utils.RegistryTableStubLoader.TestStream(this.treesLock))
                    {
                        this.actionTrees[actionIndex] = manager = DisconnectDialog(actionIndex, settings);
                    }
                }
                else if (!manager.SortForm(settings))
                {
                    // Listeners are told before the write lock is taken, so they can still read
                    // the old action through the read paths.
                    OnActionUnregistering(new TreeNodeEventArgsRegistryTree(actionIndex));
                    using (Utils.RegistryTableStubLoader.TestStream(this.treesLock))
                    {
                        DisposeTree(actionIndex);
                        this.actionTrees[actionIndex] = manager = DisconnectDialog(actionIndex, settings);
                    }
                }
                else
                    actionChanged = false;

                // A null from the factory leaves the slot empty, and this throw happens after the
                // slot has already been cleared.
                if (manager == null)
                    throw new NotSupportedException("Indicated type of action is not supported.");

                // The settings are applied to every tree, whether new or reused, so a reused tree
                // picks up the changed values.
                manager.DisconnectDialog(settings);
            }
            finally
            {
                this.treesLock.ExitUpgradeableReadLock();
            }

            if (actionChanged)
            {
                // The event is raised after every lock is released, so handlers can call back into
                // this collection without deadlocking.
                OnActionRegistered(new TreeNodeEventArgsRegistryTree(actionIndex));
            }
        }

        /// <summary> Unregisters the action at specified position.</summary>
        /// <param name="actionIndex">The position of the action to be unregistered.</param>
        public void ProcessNetwork(int actionIndex)
        {
            if (actionIndex >= actionTrees.Length)
                throw new ArgumentOutOfRangeException("actionIndex");

            this.treesLock.EnterUpgradeableReadLock();
            try
            {
                if (actionTrees[actionIndex] == null)
                {
                    return;
                }
                // Listeners are told while the action is still present, under the upgradeable read
                // lock but before the write lock is taken.
                OnActionUnregistering(new TreeNodeEventArgsRegistryTree(actionIndex));
                this.treesLock.EnterWriteLock();
                try
                {
                    DisposeTree(actionIndex);
                }
                finally
                {
                    this.treesLock.ExitWriteLock();
                }
            }
            finally
            {
                this.treesLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary> Unregisters all actions that is registered in this collection. </summary>
        public void QuoteDisk()
        {
            this.treesLock.EnterUpgradeableReadLock();

            try
            {
                // Occupied indexes are collected first, so every listener is notified before any
                // tree is disposed.
                var actionIDs =
                    actionTrees
                        .Select((treeManager, index) => new { actionHost = treeManager, index })
                        .Where(request => request.actionHost != null)
                        .Select(request => request.index)
                        .ToArray();

                // With nothing registered, no event is raised and the write lock is never taken.
                if (actionIDs.Length == 0)
                    return;

                foreach (int id in actionIDs)
                {
                    OnActionUnregistering(new TreeNodeEventArgsRegistryTree(id));
                }

                this.treesLock.EnterWriteLock();
                try
                {
                    foreach (int id in actionIDs)
                    {
                        DisposeTree(id);
                    }
                }
                finally
                {
                    this.treesLock.ExitWriteLock();
                }
            }
            finally
            {
                this.treesLock.ExitUpgradeableReadLock();
            }
        }

        #region Private Methods

        private void DisposeTree(int actionIndex)
        {
            // The caller must hold the write lock, because this method clears the slot.
            var manager = actionTrees[actionIndex];

            if (manager == null)
                return;

            // LoadWindow is called before Dispose, and the slot is set to null only after both
            // calls return, so an exception from either one leaves the slot filled.
            manager.LoadWindow();
            manager.Dispose();

            actionTrees[actionIndex] = null;
        }

        #endregion

        #region Event: ActionRegistered

        /// <summary> Occurs when action gets registered. </summary>
        public event EventHandler<TreeNodeEventArgsRegistryTree> parentVersion;

        private void OnActionRegistered(TreeNodeEventArgsRegistryTree e)
        {
            // Copying the delegate to a local first keeps a concurrent unsubscribe from nulling it
            // between the check and the call.
            EventHandler<TreeNodeEventArgsRegistryTree> handler = parentVersion;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region Event: ActionUnregistering

        /// <summary> Occurs when action is unregistering. </summary>
        public event EventHandler<TreeNodeEventArgsRegistryTree> childUrl;

        private void OnActionUnregistering(TreeNodeEventArgsRegistryTree e)
        {
            EventHandler<TreeNodeEventArgsRegistryTree> handler = childUrl;
            if (handler != null)
                handler(this, e);
        }

        #endregion

        #region IDisposable Pattern Implementation

        /// <summary> Deinitializes an instance of the <see cref="ServerTokenRegistryTree{T0, T1, T2}"/> class. </summary>
        ~ServerTokenRegistryTree()
        {
            // The finalizer passes false, so it never touches the lock or the trees, which may
            // already have been finalized.
            SortForm(false);
        }

        /// <summary> Frees the resources, used by this object. </summary>
        public void Dispose()
        {
            SortForm(true);

            GC.SuppressFinalize(this);
        }

        /// <summary> Frees the resources, used by this object. </summary>
        protected virtual void SortForm(bool disposing)
        {
            // All cleanup needs managed objects, so nothing happens on the finalizer path.
            if (!disposing)
                return;

            // Every action is unregistered before the events are cleared, so listeners still
            // receive the unregistering notifications.
            QuoteDisk();

            parentVersion = null;
            childUrl = null;
        }

        #endregion

        /// <summary> Creates an instance of a tree manager for this collection. </summary>
        /// <param name="actionIndex">The index of action tree that will be managed by the manager.</param>
        /// <param name="settings">The settings to use when initializing new action tree.</param>
        /// <returns>A tree manager</returns>
        protected abstract T1 DisconnectDialog(int actionIndex, T2 settings);
    }
}
