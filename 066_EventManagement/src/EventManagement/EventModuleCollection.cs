/*
 * Holds the modules of one routing parent, up to a fixed maximum, in a list guarded by a recursive
 * reader-writer lock. Lookups by index, routing id, unique id or type take the read lock, while
 * adding, deleting and retyping take the write lock. New modules get the smallest free routing id.
 * The collection raises events when modules are added, deleted or change type, forwarding each
 * module's own TypeChanged.
 */
namespace EventManagement
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using PRIRORA.UtilsLib;
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;

    internal class EventModuleCollection<TType, TModule> : IEnumerable<TModule> where TModule : EventModule<TType>
    {
        private readonly int m_routingId;
        private readonly int m_maxModules;
        private readonly List<TModule> m_modules = new List<TModule>();
        /// <summary>
        /// Recursion is required because the write-locked methods call read-locked lookups while
        /// they already hold the lock.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        internal EventModuleCollection(int maxModules, int routingId)
        {
            this.m_maxModules = maxModules;
            this.m_routingId = routingId;
        }

        private int RoutingId => m_routingId;

        /// <summary>
        /// Read without the lock; AddModule checks it again under the write lock.
        /// </summary>
        internal bool CanAddModule => m_modules.Count < m_maxModules;

        internal TModule ModuleAtIndex(int index)
        {
            using (m_lock.Read("ModuleAtIndex"))
            {
                if (index < 0 || index >= m_modules.Count)
                {
                    // Out-of-range indices, including any index on an empty list, yield null
                    // rather than throwing.
                    return default(TModule);
                }
                return m_modules[index];
            }
        }

        internal int GetFreeRoutingId()
        {
            // Ids start at 1 and the first unused one is returned; with ids 1, 2 and 4 in use, the
            // result is 3.
            ushort routingId = 0;
            do
            {
                ++routingId;
            } while (FindModuleByRoutingId(routingId) != null);
            return routingId;
        }

        internal int? FindModuleIndexByRoutingId(int routingId)
        {
            using (m_lock.Read("FindModuleIndexByRoutingId"))
            {
                for (int i = 0; i < m_modules.Count; ++i)
                {
                    if (m_modules[i].RoutingId == routingId)
                    {
                        return i;
                    }
                }
            }
            return null;
        }

        internal TModule FindModuleByRoutingId(int routingId)
        {
            using (m_lock.Read("FindModuleByRoutingId"))
            {
                // Returns the first match, or null when none matches.
                return m_modules.Find(module => module.RoutingId == routingId);
            }
        }

        internal IEnumerable<TModule> FindModulesOfType(TType type)
        {
            using (m_lock.Read("FindModulesOfType"))
            {
                // The filter is run to a list while the read lock is held.
                return m_modules.Where(module => module.Type.Equals(type)).ToList();
            }
        }

        internal TModule FindFirstModuleOfType(TType type)
        {
            using (m_lock.Read("FindFirstModuleOfType"))
            {
                return m_modules.Find(module => module.Type.Equals(type));
            }
        }

        internal int? FindModuleIndexByUniqueId(int uniqueId)
        {
            using (m_lock.Read("FindModuleIndexByUniqueId"))
            {
                for (int i = 0; i < m_modules.Count; ++i)
                {
                    if (m_modules[i].UniqueId == uniqueId)
                    {
                        return i;
                    }
                }
            }
            return null;
        }

        internal TModule FindModuleByUniqueId(int uniqueId)
        {
            using (m_lock.Read("FindModuleByUniqueId"))
            {
                // The nested calls take the read lock again on the same thread, which the
                // recursive lock allows.
                int? index = FindModuleIndexByUniqueId(uniqueId);
                if (!index.HasValue)
                {
                    return default(TModule);
                }
                return ModuleAtIndex(index.Value);
            }
        }

        /// <summary>
        /// With no module given, one is created through a constructor taking the collection's
        /// routing id and a free routing id; a given module is added as it is. Null is returned
        /// once the maximum is reached.
        /// </summary>
        internal TModule AddModule(TModule module = null)
        {
            if (CanAddModule)
            {
                using (m_lock.Write("AddModule"))
                {
                    // Another thread may have added a module between the first check and taking
                    // the lock.
                    if (!CanAddModule)
                    {
                        return default(TModule);
                    }
                    if (module == null)
                    {
                        // The free id is picked under the write lock, so two concurrent adds
                        // cannot pick the same id.
                        module = (TModule) Activator.CreateInstance(typeof(TModule), RoutingId, GetFreeRoutingId());
                    }
                    m_modules.Add(module);
                    module.TypeChanged += OnModuleTypeChanged;
                }
                // ModuleAdded is raised after the write lock is released.
                RaiseModuleAdded(module);
                return module;
            }
            return default(TModule);
        }

        private void OnModuleTypeChanged(object sender, EventArgs args)
        {
            // Subscribers get null as the module if the sender is not a TModule.
            RaiseModuleTypeChanged(sender as TModule);
        }

        internal void DeleteModule(int uniqueId)
        {
            using (m_lock.Write("DeleteModule"))
            {
                // An unknown unique id does nothing and raises no event.
                int? index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                {
                    TModule module = m_modules[index.Value];
                    module.TypeChanged -= OnModuleTypeChanged;
                    // The module is unhooked and destroyed before it is removed. ModuleDeleted
                    // runs while the write lock is still held, so other threads wait on the lock
                    // until its handlers return.
                    module.Destroy();
                    m_modules.RemoveAt(index.Value);
                    RaiseModuleDeleted(uniqueId);
                }
            }
        }

        internal void SetModuleType(int uniqueId, TType type)
        {
            // The Type setter and any ModuleTypeChanged it raises run under the write lock.
            using (m_lock.Write("SetModuleType"))
            {
                int? index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                {
                    m_modules[index.Value].Type = type;
                }
            }
        }

        internal void DeleteAllModules()
        {
            TModule module;
            // Always removes the first module, until ModuleAtIndex(0) returns null for an empty
            // list.
            while ((module = ModuleAtIndex(0)) != null)
            {
                DeleteModule(module.UniqueId);
            }
        }

        /// <summary>
        /// Raised with the added module, once it is in the list.
        /// </summary>
        public event EventHandler<EventModuleCollection<TType, TModule>.ModuleEventArgs> ModuleAdded;

        private void RaiseModuleAdded(TModule module)
        {
            ModuleAdded?.Invoke(this, new EventModuleCollection<TType, TModule>.ModuleEventArgs() { Module = module });
        }

        /// <summary>
        /// Carries the unique id of the removed module.
        /// </summary>
        public event EventHandler<IntValueEventArgs> ModuleDeleted;

        private void RaiseModuleDeleted(int uniqueId)
        {
            ModuleDeleted?.Invoke(this, new IntValueEventArgs(uniqueId));
        }

        public event EventHandler<EventModuleCollection<TType, TModule>.ModuleEventArgs> ModuleTypeChanged;

        private void RaiseModuleTypeChanged(TModule module)
        {
            ModuleTypeChanged?.Invoke(this, new EventModuleCollection<TType, TModule>.ModuleEventArgs() { Module = module });
        }

        public IEnumerator<TModule> GetEnumerator()
        {
            // Enumerates a copy taken under the read lock.
            using (m_lock.Read("GetEnumerator"))
            {
                return m_modules.ToList().GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Event payload carrying the affected module.
        /// </summary>
        public class ModuleEventArgs : EventArgs
        {
            private TModule m_module;

            public ModuleEventArgs()
            {
            }

            public TModule Module
            {
                get
                {
                    return m_module;
                }
                set
                {
                    m_module = value;
                }
            }
        }
    }
}
