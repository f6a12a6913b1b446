using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// Holds up to a fixed number of event modules behind a recursive reader-writer lock and raises
    /// events when modules are created, destroyed or change type.
    /// </summary>
    internal class EventModuleCollection<TType, TModule> : IEnumerable<TModule>
        where TModule : EventModule<TType>
    {

        #region Local Variables

        private readonly List<TModule> m_modules = new List<TModule>();
        /// <summary>
        /// Recursion is allowed because locked methods call other locked methods, such as
        /// FindModuleByUniqueId calling FindModuleIndexByUniqueId.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private int m_routingId;
        private readonly int m_moduleCapacity;

        #endregion Local Variables

        #region Events

        public class ModuleEventArgs : EventArgs
        {
            private TModule m_module;
            public TModule Module { get => m_module; set => m_module = value; }
        }
        public event EventHandler<ModuleEventArgs> ModuleCreated;

        /// <summary>
        /// Alert that a module was constructed.
        /// </summary>
        private void OnModuleCreated(TModule module)
        {
            ModuleCreated?.Invoke(this, new ModuleEventArgs() { Module = module });
        }
        public event EventHandler<IntValueEventArgs> ModuleDestroyed;

        /// <summary>
        /// Alert that a module was destroyed.
        /// </summary>
        private void OnModuleDestroyed(int uniqueId)
        {
            ModuleDestroyed?.Invoke(this, new IntValueEventArgs(uniqueId));
        }

        public event EventHandler<ModuleEventArgs> ModuleTypeChanged;

        private void OnModuleTypeChanged(TModule module)
        {
            ModuleTypeChanged?.Invoke(this, new ModuleEventArgs() { Module = module });
        }
        #endregion Events

        #region Properties

        /// <summary>
        /// A unique identifier for this EventModuleCollection instance, passed to the modules it creates.
        /// </summary>
        internal int RoutingId
        {
            private get => m_routingId;
            set => m_routingId = value;
        }

        /// <summary>
        /// Determine whether or not a new module can be constructed with this EventModuleCollection.
        /// </summary>
        internal bool CanCreateModule => m_modules.Count < m_moduleCapacity;

        #endregion Properties

        #region Constructor

        internal EventModuleCollection(int moduleCapacity)
        {
            m_moduleCapacity = moduleCapacity;
        }

        #endregion Constructor

        /// <summary>
        /// Returns the smallest free id from 1 up, so ids freed by deletion are reused; for modules
        /// with ids 1, 2 and 4 it returns 3.
        /// </summary>
        internal int NextUniqueId()
        {
            // Counting starts at 1, so 0 is never handed out as an id.
            ushort newUniqueId = 0;
            do
            {
                ++newUniqueId;
            } while (FindModuleByRoutingId(newUniqueId) != null);

            return newUniqueId;
        }
        /// <returns> The found Event module or null if not found.</returns>
        /// <param name="moduleIndex">Module index.</param>
        internal TModule ModuleAtIndex(int moduleIndex)
        {
            using (m_lock.Read("ModuleAtIndex"))
            {
                return moduleIndex < 0 || moduleIndex >= m_modules.Count
                    ? default(TModule)
                    : m_modules[moduleIndex];
            }
        }

        /// <summary>
        /// Find a module given the routingId.
        /// </summary>
        /// <returns>The module index, or null if not found.</returns>
        internal int? FindModuleIndexByRoutingId(int routingId)
        {
            using (m_lock.Read("FindModuleIndexByRoutingId"))
            {
                for (int i = 0; i < m_modules.Count; ++i)
                {
                    if (m_modules[i].RoutingId == routingId)
                        return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Find a module given the routingId.
        /// </summary>
        /// <returns>The found module, or null if not found.</returns>
        internal TModule FindModuleByRoutingId(int routingId)
        {
            using (m_lock.Read("FindModuleByRoutingId"))
            {
                return m_modules.Find(module => module.RoutingId == routingId);
            }
        }

        /// <summary>
        /// Find the modules with the given type.
        /// </summary>
        /// <returns>An enumerable that will enumerate the found modules (could be empty).</returns>
        internal IEnumerable<TModule> FindModulesOfType(TType type)
        {
            using (m_lock.Read("FindModulesOfType"))
            {
                return m_modules.Where(module => module.Type.Equals(type)).ToList();
            }
        }

        /// <summary>
        /// Find first module with the specified type.
        /// </summary>
        /// <param name="type">Type.</param>
        internal TModule FindFirstModuleOfType(TType type)
        {
            using (m_lock.Read("FindFirstModuleOfType"))
            {
                return m_modules.Find(module => module.Type.Equals(type));
            }
        }

        /// <summary>
        /// Find a module given the unique id.
        /// </summary>
        /// <returns>The module index, or null if not found.</returns>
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
                var index = FindModuleIndexByUniqueId(uniqueId);
                return index.HasValue ? ModuleAtIndex(index.Value) : default(TModule);
            }
        }


        /// <summary>
        /// Returns the default value when the collection is full, whether or not a module was
        /// passed in.
        /// </summary>
        internal TModule AddModule(TModule eventModule = default(TModule))
        {
            if (CanCreateModule)
            {
                using (m_lock.Write("AddModule"))
                {
                    if (!CanCreateModule)
                        return default(TModule);
                    // Without a module to add, one is built through a constructor taking this
                    // collection's routing id and a fresh id.
                    eventModule = eventModule ?? (TModule)Activator.CreateInstance(typeof(TModule), RoutingId, NextUniqueId());
                    m_modules.Add(eventModule);
                    // Monitor for a change in the module type, so that we can replace it.
                    eventModule.TypeChanged += HandleModuleTypeChanged;
                }
                // Raised outside the write lock, so handlers may call back into the collection.
                OnModuleCreated(eventModule);
                return eventModule;
            }
            return default(TModule);
        }

        /// <summary>
        /// Handles the module's TypeChanged event.
        /// </summary>
        /// <param name="sender">The module.</param>
        /// <param name="e">E.</param>
        private void HandleModuleTypeChanged(object sender, EventArgs e)
        {
            OnModuleTypeChanged(sender as TModule);
        }

        /// <summary>
        /// Unhooks the type handler and destroys the module before it leaves the list, and reports
        /// the id of the removed module; an unknown id does nothing.
        /// </summary>
        internal void DeleteModule(int uniqueId)
        {
            using (m_lock.Write("DeleteModule"))
            {
                var index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                {
                    var eventModule = m_modules[index.Value];
                    eventModule.TypeChanged -= HandleModuleTypeChanged;
                    eventModule.Destroy();
                    m_modules.RemoveAt(index.Value);
                    OnModuleDestroyed(uniqueId);
                }
            }
        }

        internal void SetModuleType(int uniqueId, TType type)
        {
            using (m_lock.Write("SetModuleType"))
            {
                var index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                    m_modules[index.Value].Type = type;
            }
        }

        /// <summary>
        /// Deletes by id one module at a time until the list is empty, so each deletion raises its
        /// own destroyed event.
        /// </summary>
        internal void DeleteAllModules()
        {
            TModule eventModule;
            while ((eventModule = ModuleAtIndex(0)) != null)
            {
                DeleteModule(eventModule.UniqueId);
            }
        }

        #region IEnumerable implementation

        /// <summary>
        /// Enumerates a copy of the list taken under the read lock.
        /// </summary>
        public IEnumerator<TModule> GetEnumerator()
        {
            using (m_lock.Read("GetEnumerator"))
                return m_modules.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

    }
}
