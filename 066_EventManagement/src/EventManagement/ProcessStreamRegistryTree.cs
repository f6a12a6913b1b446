/*
 * Abstract base for a module that carries a routing id and a unique id. It holds a lock-guarded
 * current status whose changes are reported through the userDataID event. Setting OrderLine stores
 * a differing value and raises the event inside the write scope. CopyNetwork maps a flag onto the
 * true and false boolean event args. Subclasses supply settings, mementos and symbol handling
 * through four abstract methods; the virtual hooks are empty or trivial by default. The nested
 * memento is serialized with protobuf-net, with two subtypes registered by ProtoInclude.
 */
using System;
using System.Threading;
using ProtoBuf;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    public abstract class ProcessStreamRegistryTree
    {
        #region Fields

        /// <summary>
        /// Set from the routingId constructor argument.
        /// </summary>
        protected readonly int urlList;

        /// <summary>
        /// Set from the uniqueId constructor argument.
        /// </summary>
        protected readonly int cancelInitialized;

        private EventHandler statusChanged;

        /// <summary>
        /// Starts as EventArgs.Empty; the OrderLine setter makes no change while this is null.
        /// </summary>
        private EventArgs currentStatus = EventArgs.Empty;

        /// <summary>
        /// Recursion is needed: the setter calls ResolveDirectory inside the write scope, and
        /// ResolveDirectory reads OrderLine, which takes the read scope.
        /// </summary>
        private readonly ReaderWriterLockSlim statusLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        #endregion

        #region Constructors

        protected ProcessStreamRegistryTree(int routingId, int uniqueId)
        {
            this.urlList = routingId;
            this.cancelInitialized = uniqueId;
        }

        #endregion

        #region Properties

        public EventArgs OrderLine
        {
            get
            {
                using (this.statusLock.ConnectWindow("CurrentStatus"))
                {
                    return currentStatus;
                }
            }

            set
            {
                // Checked before the write scope is taken, so assigning an equal value neither
                // stores it nor raises the event. EventArgs.Equals is reference equality unless a
                // subclass overrides it.
                if (currentStatus == null || currentStatus.Equals(value))
                    return;

                using (this.statusLock.TestStream("CurrentStatus"))
                {
                    currentStatus = value;
                    // Raised while the write scope is still held, so handlers run under it.
                    ResolveDirectory();
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Same compare-exchange pattern in both accessors: retry until the swap succeeds on the
        /// latest delegate, so concurrent adds and removes are not lost.
        /// </summary>
        public event EventHandler userDataID
        {
            add
            {
                EventHandler wasRegistered;

                EventHandler eventHandler = this.statusChanged;

                do
                {
                    wasRegistered = eventHandler;
                    EventHandler combined = (EventHandler) Delegate.Combine(wasRegistered, value);
                    eventHandler = Interlocked.CompareExchange(ref this.statusChanged, combined, wasRegistered);
                }
                while (eventHandler != wasRegistered);
            }

            remove
            {
                EventHandler wasRegistered;
                EventHandler eventHandler = this.statusChanged;

                do
                {
                    wasRegistered = eventHandler;
                    EventHandler removed = (EventHandler) Delegate.Remove(wasRegistered, value);
                    eventHandler = Interlocked.CompareExchange(ref this.statusChanged, removed, wasRegistered);
                }
                while (eventHandler != wasRegistered);
            }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Reads the delegate once before invoking, so a concurrent remove cannot clear it
        /// mid-call. The sender is this module and the args are the current status.
        /// </summary>
        protected virtual void ResolveDirectory()
        {
            EventHandler eventHandler = this.statusChanged;
            eventHandler?.Invoke(this, OrderLine);
        }

        /// <summary>
        /// By default this only calls OpenActivator, so overriding OpenActivator alone changes what
        /// FindMenu does.
        /// </summary>
        public virtual void FindMenu()
        {
            OpenActivator();
        }

        public virtual ImageTypeRegistryTree DetachDrive()
        {
            return null;
        }

        public virtual void DeleteSolution()
        {
        }

        public virtual void OpenActivator()
        {
        }

        /// <summary>
        /// On maps to BoolValueEventArgs.True and off to False; because this goes through
        /// OrderLine, the event fires only when the new value differs from the current status.
        /// </summary>
        public virtual void CopyNetwork(bool on)
        {
            OrderLine = on ? BoolValueEventArgs.True : BoolValueEventArgs.False;
        }

        public virtual void ExitTreeNode(int first, int second)
        {
        }

        /// <summary>
        /// The four abstract members exchange MenuItemAttributeRegistryTree mementos and
        /// EventModuleSettingsValueEventArgs settings with callers; each subclass defines how.
        /// </summary>
        public abstract void DetachAction(MenuItemAttributeRegistryTree memento, SymbolRegistryTree symbol);
        
        public abstract void RegisterSymbol(EventModuleSettingsValueEventArgs settings);
        
        public abstract MenuItemAttributeRegistryTree UpdateStream();

        public abstract EventModuleSettingsValueEventArgs SelectAction();

        #endregion

        #region Nested Classes

        /// <summary>
        /// Tags 100 and 101 identify the subtypes that protobuf-net may write in this type's place.
        /// They must stay distinct from member tags 1 and 2, and must stay unchanged once data is
        /// stored.
        /// </summary>
        [ProtoContract]
        [ProtoInclude(100, typeof(CommandFactoryRegistryTree.DatabaseAttributeRegistryTree))]
        [ProtoInclude(101, typeof(ConnectionEditorRegistryTree.GroupDictionaryRegistryTree))]
        public abstract class MenuItemAttributeRegistryTree : ProjectMemento
        {
            [ProtoMember(1)]
            private readonly int nodePosition;

            [ProtoMember(2)]
            private readonly int userData;

            /// <summary>
            /// Leaves both fields at zero; protobuf-net fills them from members 1 and 2 when
            /// reading.
            /// </summary>
            protected MenuItemAttributeRegistryTree()
            {
            }

            protected MenuItemAttributeRegistryTree(int position, int data)
            {
                nodePosition = position;
                userData = data;
            }
        }

        #endregion
    }
}
