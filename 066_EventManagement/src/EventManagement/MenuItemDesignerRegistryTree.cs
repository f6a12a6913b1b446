/*
 * Keeps a capped, lock-guarded list of modules and looks them up by position, routing id, unique
 * id or module type. Additions go through ResolveDockingPane, which refuses once the cap is
 * reached. When no module is given, it creates one by reflection from the tree's RoutingId and the
 * lowest free routing id, then raises the module-added event after leaving the lock. Lookups run
 * under the read scope and changes under the write scope. The lock allows recursion, so locked
 * methods call other locking helpers. Type queries and enumeration return copies, so callers never
 * walk the live list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class MenuItemDesignerRegistryTree<TModuleType, TModule> : IEnumerable<TModule> 
        where TModule : FunctionInfoRegistryTree<TModuleType>
    {
        #region Fields

        /// <summary>
        /// Upper bound on the list size; LoadControl compares Count against it.
        /// </summary>
        private readonly int maxModules;

        /// <summary>
        /// Guarded by modulesLock; apart from LoadControl's Count check, it is touched only inside
        /// a lock scope.
        /// </summary>
        private readonly List<TModule> modules = new List<TModule>(); 

        /// <summary>
        /// Backing delegate for childUrl; it is changed only by compare-exchange in the event
        /// accessors and read once into a local by OnModuleAdded.
        /// </summary>
        private EventHandler moduleAdded;

        /// <summary>
        /// Recursion is needed: RebuildImage, CheckMenuItem and HideMethod call QuoteSymbol, and
        /// ResolveDockingPane calls NavigateSolution, each taking the lock again on the same
        /// thread.
        /// </summary>
        private readonly ReaderWriterLockSlim modulesLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Passed as the first constructor argument to each module that ResolveDockingPane creates
        /// itself.
        /// </summary>
        private int routingId;

        #endregion

        #region Constructors

        internal MenuItemDesignerRegistryTree(int maxModules)
        {
            this.maxModules = maxModules;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Event data for childUrl, carrying the module that was just added.
        /// </summary>
        public class TreeNodeTableRegistryTree : EventArgs
        {
            private TModule module;

            public TModule Module
            {
                get { return module; }
                set { module = value; }
            }

        }

        /// <summary>
        /// The setter is internal but the getter private, so only this class reads the value, when
        /// it creates modules.
        /// </summary>
        internal int RoutingId
        {
            private get { return routingId; }

            set { routingId = value; }
        }

        /// <summary>
        /// Read without the lock; ResolveDockingPane checks it again under the write lock.
        /// </summary>
        internal bool LoadControl
        {
            get { return modules.Count < maxModules; }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Returns null instead of throwing when index is negative or past the end; ExtractBuilder
        /// relies on this to know when to stop.
        /// </summary>
        internal TModule QuoteOptions(int index)
        {
            using (this.modulesLock.ConnectWindow("ModuleAtIndex"))
            {
                return index < 0 || index >= modules.Count ? default(TModule) : modules[index];
            }
        }
        
        /// <summary>
        /// Counts up from 1 until no module's DisconnectDialog equals the candidate, so with
        /// modules holding 1, 2 and 4 it returns 3. The candidate is a ushort, so it covers 1 to
        /// 65535 and then wraps to 0. ResolveDockingPane calls this inside its write scope, so no
        /// module can be added between the probes and the Add.
        /// </summary>
        internal int NavigateSolution()
        {
            ushort candidate = 0;

            do
            {
                candidate++;
            }
            while (DisconnectDialog(candidate) != null);

            return candidate;
        }
        
        /// <summary>
        /// Linear search returning the position of the first module whose DisconnectDialog equals
        /// routingId. A nullable result lets callers tell "not found" apart from index 0.
        /// </summary>
        internal int? SplitStore(int routingId)
        {
            using (this.modulesLock.ConnectWindow("FindModuleIndexByRoutingId"))
            {
                for (int i = 0; i < modules.Count; i++)
                {
                    TModule module = modules[i];

                    if (module.DisconnectDialog != routingId)
                        continue;

                    return i;
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the first match or null; NavigateSolution treats null as a sign that the routing
        /// id is free.
        /// </summary>
        internal TModule DisconnectDialog(int routingId)
        {            
            using (this.modulesLock.ConnectWindow("FindModuleByRoutingId"))
            {
                return modules.Find(module => module.DisconnectDialog == routingId);
            }
        }

        /// <summary>
        /// The filter is run to a list while the read lock is held.
        /// </summary>
        internal IEnumerable<TModule> SortForm(TModuleType moduleType)
        {
            using (this.modulesLock.ConnectWindow("FindModulesOfType"))
            {
                return modules.Where(module => module.LoadWindow.Equals(moduleType)).ToList();
            }
        }

        /// <summary>
        /// Returns only the first module of the type in list order, or null if none has it.
        /// </summary>
        internal TModule LoadWindow(TModuleType moduleType)
        {
            using (this.modulesLock.ConnectWindow("FindFirstModuleOfType"))
            {
                return modules.Find(module => module.LoadWindow.Equals(moduleType));
            }
        }

        /// <summary>
        /// Linear search on each module's cancelInitialized; null means no module has that unique
        /// id. CheckMenuItem and HideMethod call it while they already hold the write scope.
        /// </summary>
        internal int? QuoteSymbol(int uniqueId)
        {
            using (this.modulesLock.ConnectWindow("FindModuleIndexByUniqueId"))
            {
                for (int i = 0; i < modules.Count; i++)
                {
                    if (modules[i].cancelInitialized != uniqueId)
                        continue;

                    return i;
                }

                return null;
            }
        }

        /// <summary>
        /// Both helpers run inside one read scope, so the index cannot go stale between finding it
        /// and reading the element.
        /// </summary>
        internal TModule RebuildImage(int uniqueId)
        {
            using (this.modulesLock.ConnectWindow("FindModuleByUniqueId"))
            {
                int? moduleIndex = QuoteSymbol(uniqueId);

                return !moduleIndex.HasValue ? default(TModule) : QuoteOptions(moduleIndex.Value);
            }
        }

        /// <summary>
        /// LoadControl is tested once without the lock, to skip the write scope cheaply when full.
        /// It is tested again inside, because another thread may have taken the last slot in
        /// between. With maxModules 4 and Count 3, two callers can pass the first check, but only
        /// the first to get the lock adds. A supplied module is added as given, with no routing-id
        /// check.
        /// </summary>
        internal TModule ResolveDockingPane(TModule module = null)
        {
            if (!LoadControl)
                return default(TModule);

            using (modulesLock.TestStream("AddModule"))
            {
                if (!LoadControl)
                    return default(TModule);

                // For these reference types, comparing with default means comparing with null.
                // CreateInstance needs a public TModule constructor that takes two ints.
                if (Equals(module, default(TModule)))
                    module = (TModule) Activator.CreateInstance(typeof(TModule), RoutingId, NavigateSolution());

                modules.Add(module);
            }

            // Raised after the write scope has ended, so handlers do not run while it is held.
            OnModuleAdded(module);

            return module;
        }

        /// <summary>
        /// Does nothing when no module has the unique id; otherwise calls the module's QuoteOptions
        /// and then removes it, both inside the write scope.
        /// </summary>
        internal void CheckMenuItem(int uniqueId)
        {
            using (this.modulesLock.TestStream("DeleteModule"))
            {
                int? index = QuoteSymbol(uniqueId);

                if(!index.HasValue)
                    return;

                TModule module = modules[index.Value];
                module.QuoteOptions();
                modules.RemoveAt(index.Value);
            }
        }

        /// <summary>
        /// Does nothing for an unknown id; otherwise replaces the module's LoadWindow in place,
        /// which changes what SortForm and LoadWindow return for it.
        /// </summary>
        internal void HideMethod(int uniqueId, TModuleType moduleType)
        {
            // The write lock is taken while the module's type is changed.
            using (this.modulesLock.TestStream("SetModuleType"))
            {
                int? index = QuoteSymbol(uniqueId);

                if (!index.HasValue)
                    return;

                TModule module = this.modules[index.Value];
                module.LoadWindow = moduleType;
            }
        }

        /// <summary>
        /// Removes the front module until QuoteOptions(0) returns null. Each removal takes its own
        /// write scope, so modules that other threads add meanwhile are removed too.
        /// </summary>
        internal void ExtractBuilder()
        {
            TModule module;

            while ((module = QuoteOptions(0)) != null)
            {
                CheckMenuItem(module.cancelInitialized);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Lock-free add and remove: each accessor builds a new delegate from the value it read and
        /// retries if another thread changed moduleAdded before the compare-exchange.
        /// </summary>
        public event EventHandler childUrl
        {
            add
            {
                EventHandler wasRegistered;

                EventHandler eventHandler = this.moduleAdded;

                do
                {
                    wasRegistered = eventHandler;
                    EventHandler combined = (EventHandler) Delegate.Combine(wasRegistered, value);
                    eventHandler = Interlocked.CompareExchange(ref this.moduleAdded, combined, wasRegistered);
                }
                while (eventHandler != wasRegistered);
            }

            remove
            {
                EventHandler wasRegistered;
                EventHandler eventHandler = this.moduleAdded;

                do
                {
                    wasRegistered = eventHandler;
                    EventHandler removed = (EventHandler) Delegate.Remove(wasRegistered, value);
                    eventHandler = Interlocked.CompareExchange(ref this.moduleAdded, removed, wasRegistered);
                }
                while (eventHandler != wasRegistered);
            }
        }

        #endregion

        /// <summary>
        /// The delegate is read into a local once, so a concurrent remove cannot clear it between
        /// the null check and the call.
        /// </summary>
        private void OnModuleAdded(TModule module)
        {
            EventHandler eventHandler = this.moduleAdded;
            eventHandler?.Invoke(this, new TreeNodeTableRegistryTree { Module = module });
        }

        #region Implementation of IEnumerable

        /// <summary>
        /// Because the list is copied, later changes to the tree do not affect a foreach already
        /// running.
        /// </summary>
        public IEnumerator<TModule> GetEnumerator()
        {
            // Enumerates a copy of the list taken under the read lock.
            using (this.modulesLock.ConnectWindow("GetEnumerator"))
            {
                return modules.ToList().GetEnumerator();
            }
        }

        /// <summary>
        /// Non-generic form, returning the same snapshot enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
