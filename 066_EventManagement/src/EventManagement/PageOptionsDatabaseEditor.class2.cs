using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// Maintains the list of <see cref="EventModule{T}"/>s in the system.
    /// </summary>
    /// <typeparam name="TModuleType">The type identifier of the modules.</typeparam>
    /// <typeparam name="TModule">The type of <see cref="EventModule{T}"/> maintained 
    /// by this factory.</typeparam>
    internal class EventModuleFactory<TModuleType, TModule>
        : IEnumerable<TModule>
        where TModule : EventModule<TModuleType>
    {
        #region Private Members

        /// <summary>
        /// Module order is list order, so indexes returned by the Find methods go stale after any
        /// DeleteModule.
        /// </summary>
        private readonly List<TModule> m_modules = new List<TModule>();
        /// <summary>
        /// Recursive locking is needed because FindModuleByUniqueId and DeleteModule call other
        /// locked members while already holding the lock.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private int m_routingId;
        private readonly int m_maxModules;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Initializes a factory to manage the system collection of Events.
        /// </summary>
        /// <param name="maxModules">Maximum number of modules allowed in the 
        /// system.</param>
        internal EventModuleFactory(int maxModules)
        {
            this.m_maxModules = maxModules;
        }

        #endregion Constructor

        #region Internal Properties

        /// <summary>
        /// The routing ID of the next module created by this factory.
        /// </summary>
        internal int RoutingId
        {
            // Write-only from outside; AddModule reads it to give every created module this same
            // routing ID until it is set again.
            set
            {
                this.m_routingId = value;
            }
            private get
            {
                return this.m_routingId;
            }
        }

        /// <summary>
        /// Checks if the module count is below the maximum allowed.
        /// </summary>
        internal bool CanAddModule
        {
            get
            {
                // Read without the lock; AddModule checks it again under the write lock.
                return this.m_modules.Count < this.m_maxModules;
            }
        }

        #endregion Internal Properties

        #region Public Methods

        /// <summary>
        /// Returns the module at the specified index in the module list.
        /// </summary>
        /// <param name="index">Index of the module to return.</param>
        /// <returns>Module at the specified index.</returns>
        internal TModule ModuleAtIndex(int index)
        {
            using (this.m_lock.Read("ModuleAtIndex"))
            {
                // An out-of-range index gives null instead of throwing.
                return (index < 0 || index >= this.m_modules.Count) ?
                    default(TModule) : this.m_modules[index];
            }
        }

        /// <summary>
        /// Returns the next available unique ID that can be assigned to a
        /// module in this factory.
        /// </summary>
        internal int NextUniqueId()
        {
            // Counts up from 1 and returns the first routing ID no module holds; with modules on
            // 1, 2 and 4 it returns 3. The ushort counter wraps to 0 after 65535.
            ushort uniqueId = 0;
            while (this.FindModuleByRoutingId(++uniqueId) != null) ;

            return uniqueId;
        }

        /// <summary>
        /// Returns the module index for the module with the specified
        /// user-assigned routing ID.
        /// </summary>
        /// <param name="routingId">The routing ID of the module to find.</param>
        /// <returns>Index of the module with the specified routing ID, 
        /// null if no match found.</returns>
        internal int? FindModuleIndexByRoutingId(int routingId)
        {
            using (this.m_lock.Read("FindModuleIndexByRoutingId"))
            {
                for (int i = 0; i < this.m_modules.Count; ++i)
                {
                    if (this.m_modules[i].RoutingId == routingId)
                    {
                        return i;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first module found with the matching user-assigned
        /// routing ID.
        /// </summary>
        /// <param name="routingId">The routing ID of the module to find.</param>
        /// <returns>The first module matching the specified routing ID.  
        /// Null otherwise.</returns>
        internal TModule FindModuleByRoutingId(int routingId)
        {
            using (this.m_lock.Read("FindModuleByRoutingId"))
            {
                return this.m_modules.Find(
                    delegate(TModule module) { return module.RoutingId == routingId; });
            }
        }

        /// <summary>
        /// Returns all modules of the specified type.
        /// </summary>
        /// <param name="moduleType">Module type to find.</param>
        /// <returns>Collection of modules matching the given module type.</returns>
        internal IEnumerable<TModule> FindModulesOfType(TModuleType moduleType)
        {
            using (this.m_lock.Read("FindModulesOfType"))
            {
                // The filter is run to a list while the read lock is held.
                return this.m_modules.Where(
                    delegate(TModule module) { return module.Type.Equals(moduleType); }).ToList();
            }
        }

        /// <summary>
        /// Returns the first module found with the specified module type.
        /// </summary>
        /// <param name="moduleType">Module type to find.</param>
        /// <returns>First module of the given module type.</returns>
        internal TModule FindFirstModuleOfType(TModuleType moduleType)
        {
            using (this.m_lock.Read("FindFirstModuleOfType"))
            {
                return this.m_modules.Find(
                    delegate(TModule module) { return module.Type.Equals(moduleType); });
            }
        }

        /// <summary>
        /// Returns the module index for the module with the specified
        /// unique ID.
        /// </summary>
        /// <param name="uniqueId">The unique ID of the module to find.</param>
        /// <returns>Index of the module with the specified unique ID, null
        /// if no match found.</returns>
        internal int? FindModuleIndexByUniqueId(int uniqueId)
        {
            using (this.m_lock.Read("FindModuleIndexByUniqueId"))
            {
                for (int i = 0; i < this.m_modules.Count; ++i)
                {
                    if (this.m_modules[i].UniqueId == uniqueId)
                    {
                        return i;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the module with the specified
        /// unique ID.
        /// </summary>
        /// <param name="uniqueId">The unique ID of the module to find.</param>
        /// <returns>The module with the specified unique ID, null
        /// if no match found.</returns>
        internal TModule FindModuleByUniqueId(int uniqueId)
        {
            using (this.m_lock.Read("FindModuleByUniqueId"))
            {
                var moduleIndex = this.FindModuleIndexByUniqueId(uniqueId);
                // Nested read lock is allowed by the recursion policy; null when no module has
                // that unique ID.
                return moduleIndex.HasValue ? this.ModuleAtIndex(moduleIndex.Value) : null;
            }
        }

        /// <summary>
        /// Adds a newly created module to this module factory.
        /// </summary>
        /// <param name="module">The module to add to the module factory.</param>
        internal TModule AddModule(TModule module = null)
        {
            // When the factory is full, nothing is created or added and null is returned.
            if (this.CanAddModule)
            {
                using (this.m_lock.Write("AddModule"))
                {
                    if (!this.CanAddModule)
                    {
                        return default(TModule);
                    }

                    if (module == null)
                    {
                        // The module type must have a public constructor taking (routing ID, unique
                        // ID) in that order, or CreateInstance throws.
                        module = (TModule)
                            Activator.CreateInstance(typeof(TModule),
                                this.RoutingId,
                                this.NextUniqueId());
                    }

                    this.m_modules.Add(module);
                    module.TypeChanged += OnModuleTypeChanged;
                }

                // Raised outside the write lock so handlers can call back into the factory.
                this.RaiseModuleAdded(module);
                return module;
            }
            else
            {
                return default(TModule);
            }
        }

        /// <summary>
        /// Informs subscribers that an existing module has changed its type,
        /// so its Event factory must be updated with a new module.
        /// </summary>
        private void OnModuleTypeChanged(object sender, EventArgs e)
        {
            this.RaiseModuleTypeChanged(sender as TModule);
        }

        /// <summary>
        /// Removes an existing module from this module factory.
        /// </summary>
        /// <param name="uniqueId">The unique ID of the module to remove 
        /// from this module factory.</param>
        internal void DeleteModule(int uniqueId)
        {
            using (this.m_lock.Write("DeleteModule"))
            {
                var moduleIndex = this.FindModuleIndexByUniqueId(uniqueId);
                if (moduleIndex.HasValue)
                {
                    var module = this.m_modules[moduleIndex.Value];
                    module.TypeChanged -= OnModuleTypeChanged;
                    // Destroy and the UniqueIdAvailable handlers run while the write lock is held,
                    // so handlers that wait on another thread reading the factory will block.
                    module.Destroy();

                    // The handler is detached before removal so a destroyed module no longer
                    // raises ModuleTypeChanged.
                    this.m_modules.RemoveAt(moduleIndex.Value);
                    this.RaiseUniqueIdAvailable(uniqueId);
                }
            }
        }

        /// <summary>
        /// Requests the specified module change its type.
        /// </summary>
        /// <param name="uniqueId">The module to update.</param>
        /// <param name="moduleType">The new module type</param>
        internal void SetModuleType(int uniqueId, TModuleType moduleType)
        {
            // The type change happens under the write lock; its TypeChanged handler raises
            // ModuleTypeChanged while the lock is still held.
            using (this.m_lock.Write("SetModuleType"))
            {
                var moduleIndex = this.FindModuleIndexByUniqueId(uniqueId);
                if (moduleIndex.HasValue)
                {
                    this.m_modules[moduleIndex.Value].Type = moduleType;
                }
            }
        }

        /// <summary>
        /// Destroys the all of the modules managed by this factory and
        /// removes them from the module list.
        /// </summary>
        internal void DeleteAllModules()
        {
            TModule module;
            // Takes the first module each time because DeleteModule shifts the list; the loop ends
            // when the list is empty.
            while ((module = this.ModuleAtIndex(0)) != null)
            {
                this.DeleteModule(module.UniqueId);
            }
        }

        #endregion Public Methods

        #region Event Handlers

        /// <summary>
        /// Raised when a module has been added to this factory.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleAdded;

        /// <summary>
        /// Raise the ModuleAdded event.
        /// </summary>
        /// <param name="module">The module being added.</param>
        private void RaiseModuleAdded(TModule module)
        {
            var moduleAdded = this.ModuleAdded;
            if (moduleAdded != null)
            {
                moduleAdded(this, new ModuleEventArgs() { Module = module });
            }
        }

        /// <summary>
        /// Raised when the unique ID of a removed module becomes available.
        /// </summary>
        public event EventHandler<IntValueEventArgs> UniqueIdAvailable;

        /// <summary>
        /// Raise the UniqueIdAvailable event.
        /// </summary>
        /// <param name="uniqueId">The available unique ID.</param>
        private void RaiseUniqueIdAvailable(int uniqueId)
        {
            var uniqueIdAvailable = this.UniqueIdAvailable;
            if (uniqueIdAvailable != null)
            {
                uniqueIdAvailable(this, new IntValueEventArgs(uniqueId));
            }
        }

        /// <summary>
        /// Raised when a module of this factory has changed its type.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleTypeChanged;

        /// <summary>
        /// Raise the ModuleTypeChanged event.
        /// </summary>
        /// <param name="module">The module that changed its type.</param>
        private void RaiseModuleTypeChanged(TModule module)
        {
            var moduleTypeChanged = this.ModuleTypeChanged;
            if (moduleTypeChanged != null)
            {
                moduleTypeChanged(this, new ModuleEventArgs() { Module = module });
            }
        }

        #endregion Events

        #region Enumerator

        public IEnumerator<TModule> GetEnumerator()
        {
            // Hands out an enumerator of a copy taken under the read lock.
            using (this.m_lock.Read("GetEnumerator"))
            {
                return this.m_modules.ToList().GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion
        #region EventArgs
        /// <summary>
        /// The module concerned by the event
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
        #endregion EventArgs
    }
}
