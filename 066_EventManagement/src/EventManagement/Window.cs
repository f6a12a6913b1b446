namespace EventManagement
{
    using PRIRORA.EventManagement;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.UtilsLib;
    using Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using ProtoBuf;

    /// <summary>
    /// An event of the routing setup, holding its name, its type and one manager each for its
    /// sources and destinations, with reads and writes guarded by a recursive reader-writer lock.
    /// </summary>
    public class Window
    {
        /// <summary>
        ///     The random generator for unique identifiers.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        ///     The unique identifier of this event.
        /// </summary>
        public readonly int syncObjectCache;

        /// <summary>
        ///     The event identifier of this event.
        /// </summary>
        private readonly int eventId;

        /// <summary>
        ///     The name of this event.
        /// </summary>
        private string name;

        /// <summary>
        ///     The type of this event.
        /// </summary>
        private EventType eventType;

        /// <summary>
        ///     The event sources.
        /// </summary>
        private DatabaseSerializer<EventSourceType, TeltanexStack> sourceManager;

        /// <summary>
        ///     The event destinations.
        /// </summary>
        private DatabaseSerializer<EventDestinationType, DirectoryOptions> destinationManager;

        /// <summary>
        ///     The lock guarding this event.
        /// </summary>
        private readonly ReaderWriterLockSlim syncLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Creates an empty event with a fresh random unique identifier, so two events with the
        /// same event id still tell apart.
        /// </summary>
        public Window(int eventId, string name)
        {
            syncObjectCache = random.Next();
            this.eventId = eventId;
            this.name = name;

            // The managers are built under the write lock so that no reader sees the event before
            // both exist.
            using (Utils.ToolboxHelperServerLayout.LoadPage(syncLock, "Constructor"))
            {
                // Initialize event managers.
                SourceManager = new DatabaseSerializer<EventSourceType, TeltanexStack>(12);
                SourceManager.RoutingId = this.eventId;
                // Only sources are watched for additions, because a source change is what must be
                // passed on to every destination.
                SourceManager.wrapperDisposed += OnSourceAdded;
                DestinationManager = new DatabaseSerializer<EventDestinationType, DirectoryOptions>(12);
                DestinationManager.RoutingId = this.eventId;
            }
        }

        /// <summary>
        /// Restores an event from its saved proxy, keeping the saved unique identifier rather than
        /// drawing a new one.
        /// </summary>
        public Window(DeploymentAttribute proxy)
        {
            syncObjectCache = proxy.NavigateStream;
            eventId = proxy.DisposeMethod;
            name = proxy.DeployActivator;
            // The type is set through the field, not through AttachNode, so the saved sources and
            // destinations are not reset and replaced by defaults.
            eventType = proxy.QuoteDialog;
            using (Utils.ToolboxHelperServerLayout.LoadPage(syncLock, "Constructor"))
            {
                // Initialize event sources and destinations.
                SourceManager = new DatabaseSerializer<EventSourceType, TeltanexStack>(12);
                SourceManager.RoutingId = eventId;
                // The handler is attached before the saved sources are added, so each restored
                // source is subscribed to as well.
                SourceManager.wrapperDisposed += OnSourceAdded;
                // A proxy read from a project may hold null lists when it had no sources or
                // destinations, so these are skipped.
                if (proxy.DeployToolbox != null)
                {
                    foreach (var source in proxy.DeployToolbox)
                    {
                        // Each component is built from the owning event's id, not from any id
                        // stored in the proxy.
                        var eventSource = new TeltanexStack(UncheckMethod, source, this);
                        SourceManager.AttachNode(eventSource);
                    }
                }

                DestinationManager = new DatabaseSerializer<EventDestinationType, DirectoryOptions>(12);
                DestinationManager.RoutingId = eventId;
                if (proxy.BuildDirectory != null)
                {
                    foreach (var destination in proxy.BuildDirectory)
                    {
                        var eventDestination = new DirectoryOptions(UncheckMethod, destination, this);
                        DestinationManager.AttachNode(eventDestination);
                    }
                }
            }
        }

        /// <summary>
        ///     Gets the event identifier of this event.
        /// </summary>
        public int UncheckMethod
        {
            get
            {
                return eventId;
            }
        }

        /// <summary>
        ///     Gets or sets the name of this event.
        /// </summary>
        public string GenerateDockingPane
        {
            get
            {
                return name;
            }

            set
            {
                // Raises the change event only on a real change; a null current name would throw
                // here.
                if (!name.Equals(value))
                {
                    name = value;
                    OnChanged();
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether this is a start, end, interval or loop event.
        /// </summary>
        public EventType ExitActivator
        {
            get
            {
                return eventType;
            }

            private set
            {
                eventType = value;
            }
        }

        /// <summary>
        ///     Gets or sets the event sources.
        /// </summary>
        internal DatabaseSerializer<EventSourceType, TeltanexStack> SourceManager
        {
            get
            {
                return sourceManager;
            }

            private set
            {
                sourceManager = value;
            }
        }

        /// <summary>
        ///     Gets or sets the event destinations.
        /// </summary>
        internal DatabaseSerializer<EventDestinationType, DirectoryOptions> DestinationManager
        {
            get
            {
                return destinationManager;
            }

            private set
            {
                destinationManager = value;
            }
        }

        /// <summary>
        ///     The event handler to use when the value of this object changes.
        /// </summary>
        public event EventHandler firstName;

        /// <summary>
        ///     Gets the manager holding event components of the given types.
        /// </summary>
        /// <typeparam name="TType">The type that tells the event components apart.</typeparam>
        /// <typeparam name="TComponent">The type of the event components.</typeparam>
        /// <returns>The matching manager, or null if there is none.</returns>
        internal DatabaseSerializer<TType, TComponent> SortReference<TType, TComponent>()
            where TComponent : EmulatorFactory<TType>
        {
            // Chooses the manager by comparing exact runtime types, so only the two concrete
            // pairings ever match; any other pair gives null.
            if (typeof(DatabaseSerializer<TType, TComponent>) == SourceManager.GetType())
            {
                return SourceManager as DatabaseSerializer<TType, TComponent>;
            }
            else if (typeof(DatabaseSerializer<TType, TComponent>) == DestinationManager.GetType())
            {
                return DestinationManager as DatabaseSerializer<TType, TComponent>;
            }

            return null;
        }

        /// <summary>
        ///     Resets the event sources and destinations.
        /// </summary>
        public void CleanAddin()
        {
            // Both managers are reset without taking the event lock.
            SourceManager.NavigateDialog();
            DestinationManager.NavigateDialog();
        }

        /// <summary>
        ///     Sets the type of this event.
        /// </summary>
        /// <param name="type">The type of this event.</param>
        public void AttachNode(EventType type)
        {
            // Changing the type also replaces the fixed side: a Start event keeps one Physical
            // destination, End and Interval keep one source of matching type, and a Loop event
            // keeps one Loop destination.
            using (ToolboxHelperServerLayout.LoadPage(syncLock, "SetEventType"))
            {
                ExitActivator = type;
                if (type == EventType.Start)
                {
                    // The manager is cleared first, so the event ends up with exactly the one
                    // default component.
                    DestinationManager.NavigateDialog();
                    // Passing null adds a new, untyped component; its type is set after it is
                    // added, which builds the component's handler.
                    var dest = DestinationManager.AttachNode(null);
                    dest.ExitActivator = EventDestinationType.Physical;
                }
                else if (type == EventType.End)
                {
                    SourceManager.NavigateDialog();
                    var source = SourceManager.AttachNode(null);
                    source.ExitActivator = EventSourceType.Start;
                }
                else if (type == EventType.Interval)
                {
                    SourceManager.NavigateDialog();
                    var source = SourceManager.AttachNode(null);
                    source.ExitActivator = EventSourceType.Interval;
                }
                else if (type == EventType.Loop)
                {
                    DestinationManager.NavigateDialog();
                    var dest = DestinationManager.AttachNode(null);
                    dest.ExitActivator = EventDestinationType.Loop;
                }
            }
        }

        /// <summary>
        ///     Copies the name, type, sources and destinations of the given event into this event.
        /// </summary>
        /// <param name="other">The event providing information about this event.</param>
        public void InsertSymbol(Window other)
        {
            // Setting the name through the property raises the change event, and the copy is
            // marked by a "Copy of" prefix on the name.
            GenerateDockingPane = "Copy of " + other.GenerateDockingPane;
            // The type is set directly, so the default sources and destinations AttachNode would
            // add are not created here; the copied ones are added to whatever this event already
            // holds.
            ExitActivator = other.ExitActivator;

            var copySources = other.SourceManager;
            var copyDestinations = other.DestinationManager;

            // Walks up to the longer of the two lists; for example, with 2 sources and 3
            // destinations, the third pass copies only a destination, as the source lookup gives
            // null.
            for (var i = 0; i < Math.Max(copySources.Count(), copyDestinations.Count()); i++)
            {
                var copySource = copySources.UncheckMethod(i);
                var copyDestination = copyDestinations.UncheckMethod(i);

                var source = copySource != null ? SourceManager.AttachNode(null) : null;
                if (source != null)
                {
                    // Only the type is copied, keyed by the new component's own unique identifier;
                    // the handler settings of the original are not carried over.
                    SourceManager.CheckMenuItem(source.syncObjectCache, copySource.ExitActivator);
                }

                var destination = copyDestination != null ? DestinationManager.AttachNode(null) : null;
                if (destination != null)
                {
                    DestinationManager.CheckMenuItem(destination.syncObjectCache, copyDestination.ExitActivator);
                }
            }
        }

        /// <summary>
        ///     Gets the event source from the given id.
        /// </summary>
        /// <param name="id">The id of the event source.</param>
        /// <returns>The event source.</returns>
        public TeltanexStack CheckMenuItem(int id)
        {
            return SourceManager.DisableWindow(id);
        }

        /// <summary>
        ///     Gets a value indicating whether it is ok to add a new event source to this event.
        /// </summary>
        /// <returns>Whether a new event source can be added.</returns>
        private bool CanAddSource()
        {
            // End and Interval events have their single source fixed by AttachNode, so no more may
            // be added.
            return ExitActivator != EventType.End && ExitActivator != EventType.Interval;
        }

        /// <summary>
        ///     Gets the event source types that may still be chosen.
        /// </summary>
        /// <returns>The available event source types.</returns>
        private IEnumerable<EventSourceType> GetAvailableSourceTypes()
        {
            var eventManager = Singleton<EventManager>.Instance;
            // The event being edited may keep the type of the source now being chosen, so that
            // type is not taken out of the list while it is selected.
            var isCurrentAction = eventManager.FreeMethod.syncObjectCache == syncObjectCache;
            var eventSource = eventManager.QuoteBuilder;
            var sourceType = eventSource != null ? eventSource.ExitActivator : default(EventSourceType);
            var available = new List<EventSourceType>(from EventSourceType source in Enum.GetValues(typeof(EventSourceType)) select source);
            // Virtual is never offered as a source type.
            available.Remove(EventSourceType.Virtual);

            if (!isCurrentAction || sourceType != EventSourceType.Start)
            {
                // Start and Interval may each appear once per event, so they are removed once a
                // source of that type exists.
                if (SourceManager.SortReference(EventSourceType.Start) != null)
                {
                    available.Remove(EventSourceType.Start);
                }
            }

            if (!isCurrentAction || sourceType != EventSourceType.Interval)
            {
                if (SourceManager.SortReference(EventSourceType.Interval) != null)
                {
                    available.Remove(EventSourceType.Interval);
                }
            }

            return available;
        }

        /// <summary>
        ///     Gets the event destination from the given id.
        /// </summary>
        /// <param name="id">The id of the event destination.</param>
        /// <returns>The event destination.</returns>
        public DirectoryOptions UpdateDisk(int id)
        {
            return DestinationManager.DisableWindow(id);
        }

        /// <summary>
        ///     Gets a value indicating whether it is ok to add a new event destination to this event.
        /// </summary>
        /// <returns>Whether a new event destination can be added.</returns>
        private bool CanAddDestination()
        {
            // Start and Loop events have their single destination fixed by AttachNode, so no more
            // may be added.
            return ExitActivator != EventType.Start && ExitActivator != EventType.Loop;
        }

        /// <summary>
        ///     Gets the event destination types that may still be chosen.
        /// </summary>
        /// <returns>The available event destination types.</returns>
        private IEnumerable<EventDestinationType> GetAvailableDestinationTypes()
        {
            var eventManager = Singleton<EventManager>.Instance;
            var isCurrentAction = eventManager.FreeMethod.syncObjectCache == syncObjectCache;
            var eventDestination = eventManager.ProcessConnection;
            var sourceType = eventDestination != null ? eventDestination.ExitActivator : EventDestinationType.Rest;
            var available = new List<EventDestinationType>(from EventDestinationType destination in Enum.GetValues(typeof(EventDestinationType)) select destination);
            // Multicast is never offered as a destination type.
            available.Remove(EventDestinationType.Multicast);

            // Physical may appear once per event, unless it is the type of the destination being
            // edited right now.
            if (!isCurrentAction || sourceType != EventDestinationType.Physical)
            {
                if (DestinationManager.SortReference(EventDestinationType.Physical) != null)
                {
                    available.Remove(EventDestinationType.Physical);
                }
            }

            // An Interval destination is only offered once the event has an Interval source.
            if (SourceManager.SortReference(EventSourceType.Interval) == null) available.Remove(EventDestinationType.Interval);

            return available;
        }

        /// <summary>
        ///     Passes a change of an event source on to all event destinations.
        /// </summary>
        /// <param name="sender">The event source that changed.</param>
        /// <param name="e">The arguments of the event.</param>
        private void OnSourceChanged(object sender, EventArgs e)
        {
            // Every destination gets the source's change arguments, whichever source sent them.
            foreach (var destination in DestinationManager)
            {
                destination.CleanAddin(e);
            }
        }

        /// <summary>
        ///     Subscribes to the changes of a newly added event source.
        /// </summary>
        /// <param name="sender">The manager sending the event.</param>
        /// <param name="e">The arguments of the event.</param>
        private void OnSourceAdded(object sender, EventArgs e)
        {
            // Arguments of any other type are ignored.
            var eventSource = e as DatabaseSerializer<EventSourceType, TeltanexStack>.ContextQueue;
            if (eventSource != null)
            {
                var source = eventSource.Module;
                source.timerInstance += OnSourceChanged;
            }
        }

        /// <summary>
        ///     Raises the change event of this event.
        /// </summary>
        private void OnChanged()
        {
            // The handler is copied first, so a subscriber leaving between the check and the call
            // cannot cause a null call.
            var eh = firstName;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the serialization proxy that AttachNode restores through the proxy constructor.
        /// </summary>
        public DeploymentAttribute ExitPlugin()
        {
            return new DeploymentAttribute(syncObjectCache, UncheckMethod, GenerateDockingPane, ExitActivator, SourceManager, DestinationManager);
        }

        /// <summary>
        ///     Builds the value event arguments describing this event.
        /// </summary>
        /// <returns>The description of this event.</returns>
        public EventValueEventArgs BatchBuildIcon()
        {
            // The allowed types are worked out before the read lock is taken, from this event and
            // the shared event manager.
            var eventValue = new EventValueEventArgs(syncObjectCache, UncheckMethod, GenerateDockingPane, ExitActivator, CanAddSource(), CanAddDestination(), GetAvailableSourceTypes(), GetAvailableDestinationTypes());
            using (ToolboxHelperServerLayout.EnablePane(syncLock, "CollateEventValueEventArgs"))
            {
                foreach (var source in SourceManager)
                {
                    eventValue.Sources.Add(source.CopyEmulator());
                }

                foreach (var destination in DestinationManager)
                {
                    eventValue.Destinations.Add(destination.NavigateDialog());
                }
            }

            return eventValue;
        }

        /// <summary>
        /// Passes the two values on to the handler of every source and destination that has one.
        /// </summary>
        public void ChangeGroup(int first, int second)
        {
            foreach (var source in SourceManager)
            {
                if (source.SortReference != null)
                {
                    source.SortReference.SaveMenu(first, second);
                }
            }

            foreach (var dest in DestinationManager)
            {
                if (dest.SortReference != null)
                {
                    dest.SortReference.SaveMenu(first, second);
                }
            }
        }

        /// <summary>
        ///     Event proxy for serialization of event data.
        /// </summary>
        [ProtoContract]
        public class DeploymentAttribute : ProjectMemento
        {
            /// <summary>
            ///     The unique identifier of this event.
            /// </summary>
            [ProtoMember(1)]
            private readonly int uniqueId;

            /// <summary>
            ///     The event identifier of this event.
            /// </summary>
            [ProtoMember(2)]
            private readonly int eventId;

            /// <summary>
            ///     The name of this event.
            /// </summary>
            [ProtoMember(3)]
            private readonly string name;

            /// <summary>
            ///     The type of this event.
            /// </summary>
            [ProtoMember(4)]
            private readonly EventType eventType;

            /// <summary>
            ///     The serialization proxies of the event sources.
            /// </summary>
            [ProtoMember(5)]
            private readonly List<TeltanexStack.Teltanex> sources;

            /// <summary>
            ///     The serialization proxies of the event destinations.
            /// </summary>
            [ProtoMember(6)]
            private readonly List<DirectoryOptions.ActivityQueue> destinations;

            public DeploymentAttribute()
            {
            }

            /// <summary>
            /// The component lists are turned into their own proxies when this proxy is built, so
            /// later changes to the event do not reach it.
            /// </summary>
            public DeploymentAttribute(int uniqueId, int eventId, string name, EventType eventType, IEnumerable<TeltanexStack> sources, IEnumerable<DirectoryOptions> destinations)
            {
                this.sources = new List<TeltanexStack.Teltanex>();
                foreach (var source in sources)
                {
                    this.sources.Add(source.InsertSymbol());
                }

                this.destinations = new List<DirectoryOptions.ActivityQueue>();
                foreach (var destination in destinations)
                {
                    this.destinations.Add(destination.InsertSymbol());
                }

                this.uniqueId = uniqueId;
                this.eventId = eventId;
                this.name = name;
                this.eventType = eventType;
            }

            /// <summary>
            ///     Gets the unique identifier of this event.
            /// </summary>
            public int NavigateStream
            {
                get
                {
                    return uniqueId;
                }
            }

            /// <summary>
            ///     Gets the event identifier of this event.
            /// </summary>
            public int DisposeMethod
            {
                get
                {
                    return eventId;
                }
            }

            /// <summary>
            ///     Gets the name of this event.
            /// </summary>
            public string DeployActivator
            {
                get
                {
                    return name;
                }
            }

            /// <summary>
            ///     Gets the type of this event.
            /// </summary>
            public EventType QuoteDialog
            {
                get
                {
                    return eventType;
                }
            }

            /// <summary>
            ///     Gets the serialization proxies of the event sources.
            /// </summary>
            public List<TeltanexStack.Teltanex> DeployToolbox
            {
                get
                {
                    return sources;
                }
            }

            /// <summary>
            ///     Gets the serialization proxies of the event destinations.
            /// </summary>
            public List<DirectoryOptions.ActivityQueue> BuildDirectory
            {
                get
                {
                    return destinations;
                }
            }
        }
    }
}
