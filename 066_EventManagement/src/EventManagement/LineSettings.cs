using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    /// <summary>
    /// Generic EventModule list based on a Routing Id as the key.
    /// Uses a reader writer lock to provide thread safety.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TModule"></typeparam>
    internal class LineSettings<TKey, TModule> : IEnumerable<TModule> where TModule : PRIRORA.EventManagement.EventModule<TKey>
    {
        #region Private Members
        private readonly int m_maxSize;
        private readonly List<TModule> m_modules = new List<TModule>();
        private readonly ReaderWriterLockSlim m_rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        private int m_nextRoutingId;
        #endregion

        #region Construction
        /// <summary>
        /// Construct the EventModule list.
        /// </summary>
        /// <param name="maxSize"></param>
        internal LineSettings(int maxSize)
        {
            m_maxSize = maxSize;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Next Routing Id to be used to construct a new Module.
        /// </summary>
        internal int RoutingId
        {
            private get { return m_nextRoutingId; }
            set { m_nextRoutingId = value; }
        }

        /// <summary>
        /// Checks if additional modules can be appended (true) or if the list is full (false).
        /// </summary>
        internal bool RebuildOutline
        {
            get { return m_modules.Count < m_maxSize; }
        }

        #endregion

        #region Locked Functions

        /// <summary>
        /// Get a module from the list at the given index.
        /// Note: this takes a read lock.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal TModule ReduceBuilder(int index)
        {
            using (m_rwLock.Read("ModuleAtIndex"))
                return (index >= 0 && index < m_modules.Count)
                    ? m_modules[index]
                    : default(TModule);
        }

        /// <summary>
        /// Generate the next available routing id based on Modules already in the list.
        /// </summary>
        /// <returns></returns>
        internal int ListBookmark()
        {
            // Ids start at 1 because the counter is bumped before the first lookup, so 0 is never
            // handed out; each probe takes its own read lock, so two callers can both get the same
            // id. With ids 1 and 2 taken, the loop tries 1, 2, then returns 3.
            ushort nextId = 0;

            do
            {
                ++nextId;
            } while (SearchStream(nextId) != null);

            return nextId;
        }

        /// <summary>
        /// Attempts to find the index of a Module based on its routingId,
        /// returns null if there is no Module with that routingId.
        /// </summary>
        /// <param name="routingId"></param>
        /// <returns></returns>
        internal int? ViewConnection(int routingId)
        {
            // The lock is recursive, so nested callers that already hold the read or write lock
            // can call this again.
            using (m_rwLock.Read("FindModuleIndexByRoutingId"))
            {
                for (int i = 0; i < m_modules.Count; ++i)
                {
                    TModule module = m_modules[i];
                    if (module.RoutingId == routingId)
                        return i;
                }
                return null;
            }
        }

        /// <summary>
        /// Finds the Module that owns a particular routingId.
        /// Note uses a read lock.
        /// </summary>
        /// <param name="routingId"></param>
        internal TModule SearchStream(int routingId)
        {
            using (m_rwLock.Read("FindModuleByRoutingId"))
                return m_modules.Find(module => module.RoutingId == routingId);
        }

        /// <summary>
        /// Finds all modules of a given type.
        /// Note, uses a read lock; the result is a list filled while it is held.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal IEnumerable<TModule> EnableAspect(TKey type)
        {
            // The filter is run to a list while the read lock is held.
            using (m_rwLock.Read("FindModulesOfType"))
                return m_modules.Where(module => module.Type.Equals(type)).ToList();
        }

        /// <summary>
        /// Find the first Module of a given type.
        /// Note, uses a read lock.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        internal TModule DeleteClient(TKey type)
        {
            using (m_rwLock.Read("FindFirstModuleOfType"))
                return m_modules.Find(module => module.Type.Equals(type));
        }

        /// <summary>
        /// Finds the index of a Module by its uniqueId, returns null if a module with that uniqueId
        /// does not exist in the list.
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <returns></returns>
        internal int? DeleteFunction(int uniqueId)
        {
            using (m_rwLock.Read("FindModuleIndexByUniqueId"))
            {
                for (int i = 0; i < m_modules.Count; ++i)
                {
                    TModule module = m_modules[i];
                    if (module.UniqueId == uniqueId)
                        return i;
                }
                return null;
            }
        }


        /// <summary>
        /// Finds the Module with the given unique Id.
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <returns></returns>
        internal TModule BuildImage(int uniqueId)
        {
            using (m_rwLock.Read("FindModuleByUniqueId"))
            {
                // Both lookups take the read lock again, which the recursive lock policy allows.
                var index = DeleteFunction(uniqueId);
                return index == null ? default(TModule) : ReduceBuilder(index.Value);
            }
        }

        /// <summary>
        /// Creates and adds a new Module to the list.
        /// Note takes a write lock on the list while adding.
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        internal TModule RegisterReference(TModule module = null)
        {
            // When the list is full nothing is created or added and the default (null) is
            // returned.
            if (RebuildOutline)
            {
                using (m_rwLock.Write("AddModule"))
                {
                    if (!RebuildOutline)
                        return default(TModule);
                    if (module == null)
                        module = (TModule)Activator.CreateInstance(typeof(TModule), RoutingId, ListBookmark());
                    m_modules.Add(module);
                }
                // The event is raised after the write lock is released, so handlers can read or
                // change the list.
                ViewGroup(module);

                return module;
            }

            return default(TModule);
        }

        /// <summary>
        /// Deletes a Module from the list.
        /// </summary>
        /// <param name="uniqueId"></param>
        internal void PublishQueue(int uniqueId)
        {
            // DeleteFunction takes a read lock while the write lock is held; the recursive policy
            // allows this.
            using (m_rwLock.Write("DeleteModule"))
            {
                int? index = DeleteFunction(uniqueId);
                if (index != null)
                {
                    TModule module = m_modules[index.Value];
                    // The module is torn down before it leaves the list, while the write lock is
                    // still held.
                    module.Destroy();

                    m_modules.RemoveAt(index.Value);
                }
            }
        }

        /// <summary>
        /// Set the type of the module with the given unique Id.
        /// </summary>
        /// <param name="uniqueId"></param>
        /// <param name="type"></param>
        internal void PrintPage(int uniqueId, TKey type)
        {
            // The write lock is held while the module's type is changed.
            using (m_rwLock.Write("SetModuleType"))
            {
                var index = DeleteFunction(uniqueId);
                if (index != null)
                {
                    var module = m_modules[index.Value];
                    module.Type = type;
                }
            }
        }

        /// <summary>
        /// Clears the Modules list.
        /// </summary>
        internal void ChangeNode()
        {
            TModule module;

            // Each step takes its own lock; each PublishQueue call removes the first module, so the
            // loop ends when the list is empty.
            while ((module = ReduceBuilder(0)) != null)
            {
                PublishQueue(module.UniqueId);
            }
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// A Module is been added to the list.
        /// </summary>
        public class StoreService : EventArgs
        {
            private TModule m_module;

            /// <summary>
            /// The Module that has just been added to the list.
            /// </summary>
            public TModule Module
            {
                get { return m_module; }
                set { m_module = value; }
            }
        }

        /// <summary>
        /// Event for a module being added to the list.
        /// </summary>
        public event EventHandler containerSet;

        private void ViewGroup(TModule module)
        {
            // Copying the delegate first keeps a handler that unsubscribes between the null check
            // and the call from causing a null call.
            var evt = containerSet;
            if (evt != null)
            {
                evt(this, new StoreService { Module = module});
            }
        }
        #endregion

        #region Enumerator
        /// <summary>
        /// Returns an enumerator - based on the list.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<TModule> GetEnumerator()
        {
            // Enumerates a copy of the list taken under the read lock.
            using (m_rwLock.Read("GetEnumerator"))
                return m_modules.ToList().GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator - based on the list.
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
