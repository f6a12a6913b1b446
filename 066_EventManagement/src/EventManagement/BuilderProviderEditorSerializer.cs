/*
 * Keeps a bounded, lock-guarded list of event modules of one generic type, and lets callers find
 * modules by position, routing id, unique id or type, and add, delete and retype them. Every read
 * path takes the read side of m_lock and every change takes the write side. The lock allows
 * recursion because lookups such as QuoteResource also run inside other locked calls. Adding a
 * module, deleting one and changing a module's type are each reported through an event that
 * carries the module or its unique id. Enumeration works on a copy of the list.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using System;

namespace EventManagement
{
    /// <summary>
    /// The capacity and the routing id given to created modules are fixed at construction;
    /// m_modules is the only state that changes.
    /// </summary>
    internal class BuilderProviderEditorSerializer<TType, TModule> : IEnumerable<TModule>
        where TModule : EventModule<TType>
    {
        /// <summary>
        /// Event data for the add and type-change events; Module is the module that was added or
        /// whose type changed.
        /// </summary>
        public class ContextEditorSerializer : EventArgs
        {
            private TModule m_module;

            public TModule Module
            {
                get { return m_module; }
                set { m_module = value; }
            }
        }

        #region Construction and Initialization

        internal BuilderProviderEditorSerializer( int p_maxModules, int p_routingId)
        {
            this.m_maxModules = p_maxModules;
            m_routingId = p_routingId;
        }

        private int RoutingId
        {
            get {return  m_routingId;}
        }

        /// <summary>
        /// True while the list holds fewer than m_maxModules modules; with a maximum of 0 it is
        /// never true, so CloseRegistry adds nothing. It reads Count without the lock, which is why
        /// CloseRegistry tests it again under the write lock.
        /// </summary>
        internal bool ConnectDatabase
        {
            get {return  m_modules.Count < m_maxModules;}
        }

        #endregion // Construction and Initialization

        #region Access to Modules

        /// <summary>
        /// Returns the module at position p, or default (null) when p is negative or not below
        /// Count, so callers may probe past the end.
        /// </summary>
        internal TModule CloseBookmark( int p )
        {
            using (m_lock.Read("ModuleAtIndex"))
            {
                return p >= 0 && p < m_modules.Count
                    ? m_modules[p]
                    : default(TModule);
            }
        }

        /// <summary>
        /// Counts up from 1 and returns the first value for which LoadAssistant finds no module
        /// with that routing id. With modules at routing ids 1 and 2, the loop tries 1, 2 and 3 and
        /// returns 3. It is called while CloseRegistry holds the write lock, and the recursive lock
        /// lets LoadAssistant take its read lock there.
        /// </summary>
        internal int OrderTreeNode()
        {
            var i = (ushort) 0;

            do
            {
                ++i;
            }
            while (LoadAssistant(i) != null);

            return i;
        }

        /// <summary>
        /// A linear scan that returns the position of the first module with the given routing id,
        /// or null when none matches.
        /// </summary>
        internal int? AllocateEditor( int p_routingId )
        {
            using (m_lock.Read("FindModuleIndexByRoutingId"))
            {
                for (var index = 0; index < m_modules.Count; ++index)
                {
                    if (m_modules[index].RoutingId == p_routingId)
                    {
                        return index;
                    }
                }
            }
            return null;
        }

        internal TModule LoadAssistant( int p_routingId )
        {
            using (m_lock.Read("FindModuleByRoutingId"))
            {
                return m_modules.Find(m => m.RoutingId == p_routingId);
            }
        }

        internal IEnumerable<TModule> SelectProject( TType p_type )
        {
            using (m_lock.Read("FindModulesOfType"))
            {
                // The filter is run to a list while the read lock is held, so the caller gets a
                // snapshot.
                return m_modules.Where(m => m.Type.Equals(p_type)).ToList();
            }
        }

        internal TModule QuoteTreeNode( TType p_type )
        {
            using (m_lock.Read("FindFirstModuleOfType"))
            {
                return m_modules.Find(m => m.Type.Equals(p_type));
            }
        }

        internal int? QuoteResource( int p_uniqueId )
        {
            using (m_lock.Read("FindModuleIndexByUniqueId"))
            {
                for (var index = 0; index < m_modules.Count; ++index)
                {
                    if (m_modules[index].UniqueId == p_uniqueId)
                    {
                        return index;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Combines QuoteResource and CloseBookmark; both take the read lock again inside this one,
        /// which the recursion policy permits.
        /// </summary>
        internal TModule OrderAssistant( int p_uniqueId )
        {
            using (m_lock.Read("FindModuleByUniqueId"))
            {
                int? p = QuoteResource(p_uniqueId);
                return p.HasValue
                    ? CloseBookmark(p.Value)
                    : default(TModule);
            }
        }

        #endregion // Access to Modules

        #region Manage Modules

        /// <summary>
        /// Adds p, or, when p is null, a new TModule built from RoutingId and OrderTreeNode(), and
        /// returns it; returns default when the list is full. The instance comes from
        /// Activator.CreateInstance, so TModule needs a public constructor that takes two ints.
        /// </summary>
        internal TModule CloseRegistry(
            TModule p = null)
        {
            if (ConnectDatabase)
            {
                using (m_lock.Write("AddModule"))
                {
                    // Another thread may have filled the last slot between the unlocked check and
                    // taking the write lock.
                    if (!ConnectDatabase)
                    {
                        return default(TModule);
                    }

                    if (p == null)
                    {
                        p = (TModule) Activator.CreateInstance(
                            typeof(TModule), RoutingId, OrderTreeNode());
                    }

                    m_modules.Add(p);
                    // This subscription lets a later change of the module's Type raise uriCache;
                    // CheckWindow removes the handler before the module is destroyed.
                    p.TypeChanged += ModuleTypeChangedHandler;
                }

                // Raised only after the write lock is released, so generatorInstance handlers do
                // not run while other threads are held off the list.
                OnModuleAdded(p);

                return p;
            }

            return default(TModule);
        }

        private void ModuleTypeChangedHandler(object sender, EventArgs e)
        {
            OnModuleTypeChanged(sender as TModule);
        }

        /// <summary>
        /// Removes the module with the given unique id under the write lock. It detaches the type
        /// handler, calls Destroy, removes the module from the list and raises valuesPosition with
        /// the unique id. An unknown id does nothing.
        /// </summary>
        internal void CheckWindow( int p_uniqueId )
        {
            using (m_lock.Write("DeleteModule"))
            {
                int? p = QuoteResource(p_uniqueId);
                if (p.HasValue)
                {
                    var m = m_modules[p.Value];
                    m.TypeChanged -= ModuleTypeChangedHandler;
                    m.Destroy();
                    m_modules.RemoveAt(p.Value);
                    OnModuleDeleted( p_uniqueId);
                }
            }
        }

        internal void AttachSolution( int p_uniqueId, TType p_type)
        {
            // The write lock is held while the type is set, and the module's TypeChanged handlers
            // run under it.
            using (m_lock.Write("SetModuleType"))
            {
                int? p = QuoteResource(p_uniqueId);
                if (p.HasValue)
                {
                    m_modules[p.Value].Type = p_type;
                }
            }
        }

        /// <summary>
        /// Deletes modules one at a time from position 0 until CloseBookmark returns null, meaning
        /// the list is empty; each pass takes its own write lock through CheckWindow.
        /// </summary>
        internal void CloseActivator()
        {
            TModule m;
            while ((m = CloseBookmark(0)) != null)
            {
                CheckWindow(m.UniqueId);
            }
        }

        #endregion // Manage Modules

        #region Event Definitions
        /// <summary>
        /// Raised by CloseRegistry with the added module.
        /// </summary>
        public event EventHandler<ContextEditorSerializer> generatorInstance;


        private void OnModuleAdded( TModule p )
        {
            var f = generatorInstance;
            if (f != null)
            {
                f(this, new ContextEditorSerializer() { Module = p });
            }
        }


        /// <summary>
        /// Raised by CheckWindow with the deleted module's unique id while the write lock is still
        /// held.
        /// </summary>
        public event EventHandler<IntValueEventArgs> valuesPosition;


        private void OnModuleDeleted( int p )
        {
            var p1 = valuesPosition;
            if (p1 != null)
            {
                p1(this, new IntValueEventArgs(p));
            }
        }


        /// <summary>
        /// Raised by ModuleTypeChangedHandler when a listed module fires TypeChanged; Module is the
        /// sender cast to TModule, which is null if the sender is of another type.
        /// </summary>
        public event EventHandler<ContextEditorSerializer> uriCache;


        private void OnModuleTypeChanged( TModule p )
        {
            var p1 = uriCache;
            if (p1 != null)
            {
                p1(this, new ContextEditorSerializer() { Module = p });
            }
        }
        #endregion // EventDefinitions

        #region IEnumerable<Module> Implementation

        /// <summary>
        /// Enumerates a copy of the list taken under the read lock, so adds or deletes during
        /// enumeration do not affect it.
        /// </summary>
        public IEnumerator<TModule> GetEnumerator()
        {
            using (m_lock.Read("GetEnumerator"))
            {
                return m_modules.ToList().GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion // IEnumerable<Module> Implementation

        #region Data Members

        private  readonly int m_maxModules;
        private  readonly int m_routingId;

        private  readonly List<TModule> m_modules =
            new List<TModule>();

        /// <summary>
        /// SupportsRecursion is needed because locked methods call other locked methods, such as
        /// CloseRegistry calling OrderTreeNode and CheckWindow calling QuoteResource.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock =
            new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);


        #endregion
    }
}
