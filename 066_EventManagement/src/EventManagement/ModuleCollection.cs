/*
 * Thread-safe, capacity-limited list of event modules looked up by routing id, unique id or type.
 * A recursive reader-writer lock guards the list, so methods that already hold the lock can call
 * other lookup methods. AddModule can create a module with the next free routing id and subscribes
 * to its TypeChanged. DeleteModule unsubscribes and destroys it. Enumeration works on a snapshot,
 * which lets DeleteAllModules delete while it walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;

namespace EventManagement
{
    internal class ModuleCollection<TType, TModule> : IEnumerable<TModule>
        where TModule : EventModule<TType>
    {

        int routingId;
        readonly int maxModules;

        readonly List<TModule> modules = new List<TModule>();

        /// <summary>
        /// Recursion support is needed: AddModule, DeleteModule, SetModuleType and
        /// FindModuleByUniqueId call lookups that take the read lock again while a lock is already
        /// held.
        /// </summary>
        readonly ReaderWriterLockSlim modulesLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        internal ModuleCollection(int maxModules)
        {
            this.maxModules = maxModules;
        }

        internal int RoutingId
        {
            // The getter is private; only AddModule reads it, as the first constructor argument of
            // a new module.
            private get
            {
                return routingId;
            }
            set
            {
                routingId = value;
            }
        }

        /// <summary>
        /// Read without the lock; AddModule checks it again under the write lock.
        /// </summary>
        internal bool CanAddModule => modules.Count < maxModules;

        internal TModule ModuleAtIndex(int index)
        {
            using (modulesLock.Read("ModuleAtIndex"))
            {
                // An index out of range returns default (null) instead of throwing.
                return (index >= 0 && index < modules.Count) ? modules[index] : default(TModule);
            }
        }

        internal int NextFreeRoutingId()
        {
            // Counts up from 1 and returns the lowest routing id no module uses; with modules at
            // 1, 2 and 4 it returns 3.
            ushort routingId = 0;
            while (FindModuleByRoutingId(++routingId) != null)
            {
            }
            return routingId;
        }

        internal int? FindModuleIndexByRoutingId(int routingId)
        {
            using (modulesLock.Read("FindModuleIndexByRoutingId"))
            {
                for (var index = 0; index < modules.Count; index++)
                    if (modules[index].RoutingId == routingId)
                        return index;
            }

            return null;
        }

        internal TModule FindModuleByRoutingId(int routingId)
        {
            using (modulesLock.Read("FindModuleByRoutingId"))
            {
                return modules.Find(module => module.RoutingId == routingId);
            }
        }

        internal IEnumerable<TModule> FindModulesOfType(TType type)
        {
            using (modulesLock.Read("FindModulesOfType"))
            {
                // The filter is run to a list while the read lock is held.
                return modules.Where(module => module.Type.Equals(type)).ToList();
            }
        }

        internal TModule FindFirstModuleOfType(TType type)
        {
            using (modulesLock.Read("FindFirstModuleOfType"))
            {
                return modules.Find(module => module.Type.Equals(type));
            }
        }

        internal int? FindModuleIndexByUniqueId(int uniqueId)
        {
            using (modulesLock.Read("FindModuleIndexByUniqueId"))
            {
                for (var index = 0; index < modules.Count; index++)
                    if (modules[index].UniqueId == uniqueId)
                        return index;
            }

            return null;
        }

        internal TModule FindModuleByUniqueId(int uniqueId)
        {
            using (modulesLock.Read("FindModuleByUniqueId"))
            {
                var index = FindModuleIndexByUniqueId(uniqueId);
                return !index.HasValue ? default(TModule) : ModuleAtIndex(index.Value);
            }
        }

        /// <summary>
        /// Returns null when the collection is full, including when another thread fills the last
        /// place between the unlocked check and the write lock.
        /// </summary>
        internal TModule AddModule(TModule module = null)
        {
            if (CanAddModule)
            {
                using (modulesLock.Write("AddModule"))
                {
                    if (!CanAddModule)
                        return null;
                    if (module == null)
                    {
                        // TModule needs a constructor taking (int, int): the collection's routing
                        // id, then the new module's routing id.
                        module = (TModule)Activator.CreateInstance(typeof(TModule), new object[] { RoutingId, NextFreeRoutingId() });
                    }
                    modules.Add(module);
                    module.TypeChanged += Module_TypeChanged;
                }

                // Raised after the write lock is released.
                OnModuleAdded(module);
                return module;
            }
            return null;
        }

        void Module_TypeChanged(object sender, EventArgs e)
        {
            OnModuleTypeChanged();
        }

        /// <summary>
        /// An unknown unique id does nothing, and ModuleDeleted is not raised.
        /// </summary>
        internal void DeleteModule(int uniqueId)
        {
            using (modulesLock.Write("DeleteModule"))
            {
                var index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                {
                    var module = modules[index.Value];
                    module.TypeChanged -= Module_TypeChanged;
                    // The module is destroyed before it is removed from the list.
                    module.Destroy();

                    modules.RemoveAt(index.Value);
                    // Raised while the write lock is still held.
                    OnModuleDeleted();
                }
            }
        }

        internal void SetModuleType(int uniqueId, TType type)
        {
            // Type is changed under the write lock.
            using (modulesLock.Write("SetModuleType"))
            {
                var index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                    modules[index.Value].Type = type;
            }
        }

        internal void DeleteAllModules()
        {
            while (this.FirstOrDefault() != null) DeleteModule(this.FirstOrDefault().UniqueId);
        }

        public event EventHandler ModuleAdded;

        void OnModuleAdded(TModule module)
        {
            // The added module is passed in ModuleEventArgs, although the event is declared as a
            // plain EventHandler.
            ModuleAdded?.Invoke(this, new ModuleEventArgs { Module = module });
        }

        public class ModuleEventArgs : EventArgs
        {
            TModule module;

            public TModule Module
            {
                get { return module; }
                set { module = value; }
            }
        }

        public event EventHandler ModuleDeleted;

        void OnModuleDeleted()
        {
            ModuleDeleted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ModuleTypeChanged;

        void OnModuleTypeChanged()
        {
            // Raised for a type change on any module in the collection; no module is passed.
            ModuleTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<TModule> GetEnumerator()
        {
            // Enumerates a copy of the list taken under the read lock.
            using (modulesLock.Read("GetEnumerator"))
                return modules.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
