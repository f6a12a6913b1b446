using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.Utils;

namespace EventManagement
{
    /// <summary>
    /// Collection that keys off of an index
    /// </summary>
    internal class ActivityEventArgsMemoryResolver<TypeT, ModuleT> : IEnumerable<ModuleT>
        where ModuleT : EventModule<TypeT>
    {
        /// <summary>
        /// Event payload raised by OpenWindow so subscribers receive the module that was just
        /// added.
        /// </summary>
        public class ClientDictionaryMemoryResolver : EventArgs
        {
            private ModuleT module;
            public ModuleT Module
            {
                get { return module; }
                set { module = value; }
            }
        }

        private int parentRoutingId;
        /// <summary>
        /// Upper bound on the module count, fixed at construction; SaveView refuses additions once
        /// it is reached.
        /// </summary>
        private readonly int capacity;

        private readonly List<ModuleT> modules = new List<ModuleT>();
        private readonly ReaderWriterLockSlim modulesLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        internal ActivityEventArgsMemoryResolver(int capacity)
        {
            this.capacity = capacity;
        }

        internal int RoutingId
        {
            private get { return parentRoutingId; }
            set { parentRoutingId = value; }
        }

        internal bool ListProcess
        {
            get
            {
                // True while another module may be added; a capacity of zero or less means nothing
                // can ever be added.
                return modules.Count < capacity;
            }
        }

        /// <summary>
        /// Looks up a module by index
        /// </summary>
        internal ModuleT JoinVector(int index)
        {
            using (modulesLock.Read("ModuleAtIndex"))
            {
                // Out-of-range indexes, including negative ones, yield null rather than throwing.
                return (index < 0 || index >= modules.Count) ? null : modules[index];
            }    
        }

        /// <summary>
        /// Returns the next free routing id.
        /// </summary>
        internal int ListConnection()
        {
            // Ids are probed from 1 upward, so the first gap is reused: with ids 1, 2 and 4 in use
            // this returns 3. The counter is a ushort, so it wraps after 65535.
            ushort tries = 0;
            while (DisableRegistry(++tries) != null) ;
            return tries;
        }

        internal int? RebuildControl(int routingId)
        {
            using (modulesLock.Read("FindModuleIndexByRoutingId"))
            {
                for (int x = 0; x < modules.Count; x++)
                {
                    if (modules[x].RoutingId == routingId)
                    {
                        return x;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up a module by routing id
        /// </summary>
        internal ModuleT DisableRegistry(int routingId)
        {
            using (modulesLock.Read("FindModuleByRoutingId"))
            {
                return modules.Find(delegate(ModuleT eventModule) { return eventModule.RoutingId == routingId; });
            }
        }

        /// <summary>
        /// Looks up the modules of a type
        /// </summary>
        internal IEnumerable<ModuleT> ViewPartition(TypeT type)
        {
            // The Where query is materialised while the read lock is held, so callers get a
            // snapshot.
            using (modulesLock.Read("FindModulesOfType"))
            {
                return modules.Where(delegate(ModuleT eventModule) { return eventModule.Type.Equals(type); }).ToList();
            }
        }

        /// <summary>
        /// Looks up the first module of a type
        /// </summary>
        internal ModuleT FindCommand(TypeT type)
        {
            using (modulesLock.Read("FindFirstModuleOfType"))
            {
                return modules.Find(delegate(ModuleT eventModule) { return eventModule.Type.Equals(type); });
            }
        }

        /// <summary>
        /// Locates a module index by its unique id.
        /// </summary>
        internal int? CheckAddin(int uniqueId)
        {
            using (modulesLock.Read("FindModuleIndexByUniqueId"))
            {
                for (int x = 0; x < modules.Count; x++)
                {
                    if (modules[x].UniqueId == uniqueId)
                    {
                        return x;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds a module instance by its unique id.
        /// </summary>
        internal ModuleT JoinMemory(int uniqueId)
        {
            using (modulesLock.Read("FindModuleByUniqueId"))
            {
                // The lock allows recursion, so taking the read lock again inside CheckAddin and
                // JoinVector on this thread is allowed.
                int? queue = CheckAddin(uniqueId);
                return (!queue.HasValue) ? null : JoinVector(queue.Value);
            }
        }

        // Can return null if something goes wrong.
        internal ModuleT SaveView(ModuleT module = null)
        {
            // The capacity check runs inside the write lock, so concurrent callers cannot both
            // pass it.
            using (modulesLock.Write("AddModule"))
            {
                if (!ListProcess)
                {
                    return null;
                }
                if (module == null)
                {
                    // A new module is created through a constructor taking (parent routing id,
                    // routing id), which ModuleT is expected to provide.
                    module = (ModuleT)Activator.CreateInstance(typeof(ModuleT), RoutingId, ListConnection());
                }
                modules.Add(module);
            }
            // Subscribers are notified after the write lock is released, so handlers can query
            // the collection.
            OpenWindow(module);
            return module;
        }

        /// <summary>
        /// Removes the module with this unique id, calling Destroy on it before taking it out of
        /// the list; an unknown id does nothing.
        /// </summary>
        internal void FindCondition(int uniqueId)
        {
            using (modulesLock.Write("DeleteModule"))
            {
                int? queue = CheckAddin(uniqueId);
                if (queue.HasValue)
                {
                    ModuleT module = modules[queue.Value];
                    module.Destroy();
                    modules.RemoveAt(queue.Value);
                }
            }
        }

        internal void DisposeSelection(int uniqueId, TypeT type)
        {
            // The write lock is held while the module's Type is changed.
            using (modulesLock.Write("SetModuleType"))
            {
                int? queue = CheckAddin(uniqueId);
                if (queue.HasValue)
                {
                    modules[queue.Value].Type = type;
                }
            }
        }

        /// <summary>
        /// Removes every module one at a time, so each one is destroyed through FindCondition.
        /// </summary>
        internal void TestEmulator()
        {
            ModuleT module = JoinVector(0);
            while (module != null)
            {
                FindCondition(module.UniqueId);
                module = JoinVector(0);
            }
        }

        public event EventHandler childSession;

        void OpenWindow(ModuleT module)
        {
            EventHandler handler = childSession;
            if (handler != null)
            {
                handler(this, new ClientDictionaryMemoryResolver { Module = module });
            }
        }

        #region IEnumerable Members

        public IEnumerator<ModuleT> GetEnumerator()
        {
            // Enumerates a snapshot taken under the read lock, so adding or removing during
            // enumeration does not affect it.
            using (modulesLock.Read("GetEnumerator"))
            {
                return modules.ToList().GetEnumerator();
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
