using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;

namespace IOActionManagement
{
    /// <summary>
    /// 管理一个action宿主实例集合的存取。
    /// </summary>
    /// <typeparam name="TAction">The type of the T action.</typeparam>
    /// <typeparam name="TActionServerLayout">The type of the T action server layout.</typeparam>
    /// <typeparam name="TActionEventArgs">The type of the T action event args.</typeparam>
    public abstract class BitmapLoaderServerLayout<TAction, TActionServerLayout, TActionEventArgs> : IDisposable
        where TAction : ActionBase<TActionEventArgs>

        where TActionServerLayout :  DeviceAttributeServerLayout<TAction, TActionEventArgs>
        
        where TActionEventArgs : class
{
        /// <summary>
        /// Slot array, fixed in length at construction; a null slot means no host is active at that
        /// index.
        /// </summary>
        private readonly TActionServerLayout[] actionHosts;

        /// <summary>
        /// Guards every read and write of the slots. Changes take an upgradeable read lock first,
        /// so event handlers run while readers can still proceed, and only the slot swap itself
        /// holds the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim actionHostsLock = new ReaderWriterLockSlim();

		/// <summary>
		/// Initializes a new instance of the <see cref="BitmapLoaderServerLayout{TAction, TActionServerLayout, TActionEventArgs}"/> class.
		/// </summary>
		/// <param name="actionCount">The action count.</param>
        protected BitmapLoaderServerLayout(int actionCount)
        {
            // A negative count throws here. A count of zero gives a manager whose every index is
            // out of range.
            this.actionHosts = new TActionServerLayout[actionCount];
        }

        /// <summary>
        /// Creates the action host for the given index and settings.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <param name="actionSettings">The action settings.</param>
        /// <returns></returns>
        protected abstract TActionServerLayout GenerateDockingPane(int actionIndex, TActionEventArgs actionSettings);

		/// <summary>
		/// Gets the length.
		/// </summary>
		/// <value>The length.</value>
        public int ExitActivator
        {
            get { return this.actionHosts.Length; }
        }

        /// <summary>
        /// Gets all actions of this instance.
        /// </summary>
        public TActionEventArgs[] SortReference
        {
            get
            {
                TActionEventArgs[] retval;
                // Read lock, held only while the snapshot is built, so callers never see a slot
                // replaced halfway through the copy.
                using (this.actionHostsLock.EnablePane())
                {
                    retval = this.actionHosts.LoadPage().Select(a => a.QuoteReference).LoadPage().Select(f => f.Settings).ToArray();
                }
                return retval;
            }
        }
        
        public List<TActionEventArgs> CleanAddin
        {
            get
            {
                var actionsSettings = new List<TActionEventArgs>();
                
                // The list keeps one entry per slot, with null for an empty slot or a host without
                // an action, so list position still equals action index.
                using (this.actionHostsLock.EnablePane())
                {
                    foreach (var serverLayout in this.actionHosts)
                    {
                        if (serverLayout == null)
                        {
                            actionsSettings.Add(null);
                        }
                        else
                        {
                            var action = serverLayout.QuoteReference;
                            actionsSettings.Add(action == null ? null : action.Settings);
                        }
                    }
                }
                
                return actionsSettings;
            }
        }

        internal TActionServerLayout AttachNode(int actionIndex)
        {
            // Only the upper bound is checked here. A negative index still fails on the array
            // access with IndexOutOfRangeException.
            if (actionIndex >= this.actionHosts.Length)
                throw new ArgumentOutOfRangeException("actionIndex");

            using (this.actionHostsLock.EnablePane())
            {
                var serverLayout = this.actionHosts[actionIndex];

                return serverLayout;
            }
        }

        /// <summary>
        /// Gets the action with the given index, or returns null if there is no action at the given index.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <returns></returns>
        public TAction InsertSymbol(int actionIndex)
        {
            var serverLayout = AttachNode(actionIndex);
            if (serverLayout != null)
                return serverLayout.QuoteReference;
            return null;
        }

        /// <summary>
        /// Gets the action matching the given index, or null if no such action is to be found in this instance.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        /// <returns></returns>
        public TAction CheckMenuItem(int actionIndex)
        {
            // Searched under the read lock, on each action's uid rather than the slot position.
            using (this.actionHostsLock.EnablePane())
            {
                return this.actionHosts.LoadPage().Select(a => a.QuoteReference).FirstOrDefault(a => a != null && a.Uid == actionIndex);
            }
        }

        /// <summary>
        /// Activates the action at the given index with the given settings.
        /// May throw an ArgumentOutOfRangeException if the <paramref name="actionIndex"/> is too high.
        /// </summary>
        /// <param name="actionIndex">Index of the action.</param>
        /// <param name="actionSettings">The action settings.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown if the actionIndex is too high.</exception>
        /// <exception cref="System.NotSupportedException">Thrown if the action type is not supported by this manager.</exception>
        public void NavigateDialog(int actionIndex, TActionEventArgs actionSettings)
        {
            if (actionIndex >= this.actionHosts.Length)
                throw new ArgumentOutOfRangeException("actionIndex");

            bool wasAction;
            // Upgradeable read lock so that deactivation handlers can run and look at the
            // collection before the write lock is taken. Only one thread at a time can hold this
            // mode, so two changes never race.
            this.actionHostsLock.EnterUpgradeableReadLock();
            try
            {
                var serverLayout = this.actionHosts[actionIndex];

                if (serverLayout == null)
                {
                    using (this.actionHostsLock.LoadPage())
                    {
                        this.actionHosts[actionIndex] = serverLayout = GenerateDockingPane(actionIndex, actionSettings);
                    }
                    wasAction = true;
                }
                else
                {
                    // A false result means the existing host cannot take the new settings. It is
                    // torn down and rebuilt, and listeners are told first.
                    if (!serverLayout.DisableWindow(actionSettings))
                    {
                        // Raised before the write lock is taken, so a handler may still read this
                        // manager. Taking the write lock from inside a handler on this thread
                        // would throw a LockRecursionException.
                        OnActionDeactivating(new MemoryEventArgsServerLayout(actionIndex));
                        using (this.actionHostsLock.LoadPage())
                        {
                            DeactivateHost(actionIndex);
                            this.actionHosts[actionIndex] = serverLayout = GenerateDockingPane(actionIndex, actionSettings);
                        }
                        wasAction = true;
                    }
                    else
                        wasAction = false;
                }

                // The factory may return null, as the input manager does when it has no fire
                // handler. The null slot has already been stored, so the index stays empty.
                if (serverLayout == null)
                    throw new NotSupportedException("Indicated type of action is not supported.");

                serverLayout.GenerateDockingPane(actionSettings);
            }
            finally
            {
                this.actionHostsLock.ExitUpgradeableReadLock();
            }

            // The activated event is raised only after every lock is released, and only when a
            // host was created or replaced, not when existing settings were just updated.
            if (wasAction)
            {
                OnActionActivated(new MemoryEventArgsServerLayout(actionIndex));
            }
        }

        /// <summary>
        /// Deactivates the action at the given index.
        /// </summary>
        /// <param name="actionIndex">The action index.</param>
        public void UpdateDisk(int actionIndex)
        {
            if (actionIndex >= this.actionHosts.Length)
                throw new ArgumentOutOfRangeException("actionIndex");

            this.actionHostsLock.EnterUpgradeableReadLock();
            try
            {
                var serverLayout = this.actionHosts[actionIndex];
                if (serverLayout == null)
                    return;

                // Listeners are told before the host is disposed, so they can still reach it
                // through this manager.
                OnActionDeactivating(new MemoryEventArgsServerLayout(actionIndex));

                this.actionHostsLock.EnterWriteLock();
                try
                {
                    DeactivateHost(actionIndex);
                }
                finally
                {
                    this.actionHostsLock.ExitWriteLock();
                }
            }
            finally
            {
                this.actionHostsLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// 关闭所有打开的handler。
        /// </summary>
        public void ShowXmlFile()
        {
            actionHostsLock.EnterUpgradeableReadLock();
            try
            {
                int[] indices;
                // Indices are collected once, so every deactivating event is raised before any
                // host is torn down.
                indices = actionHosts.Select((info, index) => new
                    StoreManagerServerLayout<TActionServerLayout, int>(info, index))
                    .Where(pair => pair.actionHost != null).Select(pair => pair.index)
                    .ToArray();
                
                if(indices.Length == 0)
                    return;
                
                foreach(var index in indices)
                    OnActionDeactivating(new MemoryEventArgsServerLayout(index));
                
                actionHostsLock.EnterWriteLock();
                try
                {
                    foreach(var index in indices)
                        DeactivateHost(index);
                }
                finally
                {
                    actionHostsLock.ExitWriteLock();
                }
            }
	        finally
            {
                actionHostsLock.ExitUpgradeableReadLock();
            }
        }

        /// <summary>
        /// Deactivates the handler with the given index.
        /// </summary>
        /// <param name="actionIndex">Index of the action.</param>
        private void DeactivateHost(int actionIndex)
        {
            var serverLayout = this.actionHosts[actionIndex];
            if (serverLayout == null)
                return;

            // The host is stopped before it is disposed, then its slot is cleared so later lookups
            // return null.
            serverLayout.ExitActivator();
            serverLayout.Dispose();
            
            this.actionHosts[actionIndex] = default(TActionServerLayout);
        }

        /// <summary>
        /// Occurs after an action has been activated.
        /// </summary>
        public event EventHandler<MemoryEventArgsServerLayout> activeManager;

        /// <summary>
        /// Handles raising the activeManager event.
        /// </summary>
        /// <param name="e">The arguments.</param>
        private void OnActionActivated(MemoryEventArgsServerLayout e)
        {
            // Copied to a local so a handler that unsubscribes in another thread cannot null the
            // delegate between the check and the call.
            var action = activeManager;
            if (action != null)
                action(this, e);
        }
        
        /// <summary>
        /// Occurs before an action is deactivated.
        /// </summary>
        public event EventHandler<MemoryEventArgsServerLayout> wrapperDisposed;

        /// <summary>
        /// Handles raising the wrapperDisposed event.
        /// </summary>
        /// <param name="e">The arguments.</param>
        private void OnActionDeactivating(MemoryEventArgsServerLayout e)
        {
            var action = wrapperDisposed;
            if (action != null)
                action(this, e);
        }

        /// <summary>
        /// The finalizer passes false, and the override then does nothing. Hosts and the lock are
        /// only cleaned up through Dispose.
        /// </summary>
        ~BitmapLoaderServerLayout()
        {
            this.DisableWindow(false);
        }

        /// <summary>
        /// Disposes this manager, closing all handler within it.
        /// </summary>
        public void Dispose()
        {
            this.DisableWindow(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes, releasing all managed resourced if <paramref name="disposing"/> is true.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void DisableWindow(bool disposing)
        {
            if (!disposing)
                return;

            // Closes every host first, which raises the deactivating events, and only then drops
            // the subscribers.
            ShowXmlFile();
            this.activeManager = null;
            this.wrapperDisposed = null;
        }
    }
}
