/*
 * A capacity-limited collection of event modules, guarded by a recursive reader-writer lock.
 * Lookups by position, routing id, unique id or type run under the read lock. Adding, deleting and
 * retyping a module take the write lock. PublishContext can create a module, giving it the next
 * free routing id. The collection raises one event after a module is added, one after a deletion,
 * and one whenever a module's Type changes. Enumeration works on a snapshot copy.
 */
namespace EventManagement
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using PRIRORA.EventManagement;
    using PRIRORA.UtilsLib;

    internal class PageManagerActivityService<TType, TModule> : IEnumerable<TModule>
        where TModule : EventModule<TType>
    {
        /// <summary>
        /// Event args that carry the module just added, raised through managerList.
        /// </summary>
        public class ProjectDictionaryActivityService : EventArgs
        {
            private TModule m_module;
            public TModule Module
            {
                get { return m_module; }
                set { m_module = value; }
            }
        }

        private int m_routingId;
        /// <summary>
        /// Upper bound on the module count, compared against by IncreaseWindow.
        /// </summary>
        private readonly int m_maxModules;
        private readonly List<TModule> m_modules = new List<TModule>();
        /// <summary>
        /// Recursion is allowed because lookups nest: ShowTemplate calls PublishDialog and
        /// InsertTeltanex under its own read lock, and ExitTreeNode calls PublishDialog under the
        /// write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        internal PageManagerActivityService(int maxModules)
        {
            m_maxModules = maxModules;
        }

        internal int RoutingId
        {
            // Only set from outside; PublishContext passes it as the first constructor argument of
            // each module it creates.
            private get { return m_routingId; }
            set { m_routingId = value; }
        }

        internal bool IncreaseWindow
        {
            // Read without the lock; PublishContext checks it again under the write lock.
            get { return m_modules.Count < m_maxModules; }
        }

        /// <summary>
        /// An out-of-range index, including any index on an empty list, gives default, which is
        /// null for the module class.
        /// </summary>
        internal TModule InsertTeltanex(int index)
        {
            using (m_lock.Read("ModuleAtIndex"))
            {
                return index < 0 || index >= m_modules.Count
                    ? default(TModule)
                    : m_modules[index];
            }
        }

        /// <summary>
        /// Probes 1, 2, 3 and so on until no module has that routing id. With ids 1, 2 and 4 in use
        /// it returns 3. Each probe takes its own read lock.
        /// </summary>
        internal int EnableTeltanex()
        {
            ushort routingId = 0;
            while (BuildBitmap(++routingId) != null);

            return routingId;
        }

        /// <summary>
        /// Linear scan; gives the first position whose routing id matches, or null.
        /// </summary>
        internal int? FormatXmlFile(int routingId)
        {
            using (m_lock.Read("FindModuleIndexByRoutingId"))
            {
                for (var index = 0; index < m_modules.Count; index++)
                {
                    if (m_modules[index].RoutingId == routingId)
                    {
                        return index;
                    }
                }
            }

            return null;
        }

        internal TModule BuildBitmap(int routingId)
        {
            using (m_lock.Read("FindModuleByRoutingId"))
            {
                return m_modules.Find(module => module.RoutingId == routingId);
            }
        }

        /// <summary>
        /// Callers get a snapshot, so modules added or removed later do not change it.
        /// </summary>
        internal IEnumerable<TModule> CloneWindow(TType type)
        {
            using (m_lock.Read("FindModulesOfType"))
            {
                // The filter is run to a list while the read lock is held.
                return m_modules.Where(module => module.Type.Equals(type)).ToList();
            }
        }

        /// <summary>
        /// First module whose Type equals the given type, or null if none does.
        /// </summary>
        internal TModule FreeMenu(TType type)
        {
            using (m_lock.Read("FindFirstModuleOfType"))
            {
                return m_modules.Find(module => module.Type.Equals(type));
            }
        }

        /// <summary>
        /// Returns the position of the first matching unique id, or null when there is none.
        /// </summary>
        internal int? PublishDialog(int uniqueId)
        {
            using (m_lock.Read("FindModuleIndexByUniqueId"))
            {
                for (var index = 0; index < m_modules.Count; index++)
                {
                    if (m_modules[index].UniqueId == uniqueId)
                    {
                        return index;
                    }
                }
            }

            return null;
        }

        internal TModule ShowTemplate(int uniqueId)
        {
            using (m_lock.Read("FindModuleByUniqueId"))
            {
                // Nested read locks are allowed by the recursion policy, so both helpers run
                // inside this lock.
                var index = PublishDialog(uniqueId);
                return index == null
                           ? default(TModule)
                           : InsertTeltanex(index.Value);
            }
        }

        /// <summary>
        /// The outer check skips locking when the collection is already full. The inner check
        /// catches another thread taking the last place in between. Either way, null is returned. A
        /// null argument builds a new module with the routing id and the next free routing id, so
        /// TModule needs a constructor taking those two ints.
        /// </summary>
        internal TModule PublishContext(TModule module = null)
        {
            if (IncreaseWindow)
            {
                using (m_lock.Write("AddModule"))
                {
                    if (!IncreaseWindow)
                    {
                        return default(TModule);
                    }

                    if (module == null)
                    {
                        module = (TModule)Activator.CreateInstance(typeof(TModule), RoutingId, EnableTeltanex());
                    }

                    m_modules.Add(module);
                    module.TypeChanged += OnModuleTypeChanged;
                }

                // Raised after the write lock is released, so added-handlers do not run while
                // holding it.
                RaiseModuleAdded(module);
                return module;
            }

            return default(TModule);
        }

        private void OnModuleTypeChanged(object sender, EventArgs e)
        {
            RaiseModuleTypeChanged();
        }

        /// <summary>
        /// An unknown unique id does nothing. A found module is unsubscribed, destroyed and
        /// removed, and the deleted event is raised while the write lock is still held.
        /// </summary>
        internal void ExitTreeNode(int uniqueId)
        {
            using (m_lock.Write("DeleteModule"))
            {
                var index = PublishDialog(uniqueId);
                if (index == null)
                {
                    return;
                }

                var module = m_modules[index.Value];
                module.TypeChanged -= OnModuleTypeChanged;
                module.Destroy();
                m_modules.RemoveAt(index.Value);
                RaiseModuleDeleted();
            }
        }

        internal void UnregisterReference(int uniqueId, TType type)
        {
            // Setting Type takes the write lock; TypeChanged handlers run from inside it.
            using (m_lock.Write("SetModuleType"))
            {
                var index = PublishDialog(uniqueId);
                if (index != null)
                {
                    // Assigning Type may raise TypeChanged, and that reaches OnModuleTypeChanged
                    // and the currentFilter event inside this lock.
                    m_modules[index.Value].Type = type;
                }
            }
        }

        /// <summary>
        /// Removes the module at position 0 until none remains; each removal takes and releases its
        /// own write lock.
        /// </summary>
        internal void UpdateEmulator()
        {
            TModule module;
            while ((module = InsertTeltanex(0)) != null)
            {
                ExitTreeNode(module.UniqueId);
            }
        }

        /// <summary>
        /// Raised after each add, with a ProjectDictionaryActivityService carrying the new module.
        /// </summary>
        public event EventHandler managerList;
        private void RaiseModuleAdded(TModule module)
        {
            managerList?.Invoke(this, new ProjectDictionaryActivityService { Module = module });
        }

        /// <summary>
        /// Raised after each deletion, with empty args.
        /// </summary>
        public event EventHandler dataInitialized;
        private void RaiseModuleDeleted()
        {
            dataInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised whenever any contained module reports TypeChanged.
        /// </summary>
        public event EventHandler currentFilter;
        private void RaiseModuleTypeChanged()
        {
            currentFilter?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<TModule> GetEnumerator()
        {
            // Enumerates a copy of the list taken under the read lock.
            using (m_lock.Read("GetEnumerator"))
            {
                // Because this is a copy, adding or removing modules during enumeration does not
                // affect it.
                return m_modules.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
