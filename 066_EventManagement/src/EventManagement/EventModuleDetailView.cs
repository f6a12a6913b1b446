/*
 * Keeps related event-management state in step and routes commands for events. A static registry
 * copies an event's name onto a mapped slot each time the event raises NameChanged. A lock-guarded
 * list holds an event's modules, hands out sequential routing ids and raises added, deleted and
 * changed notifications. Assigner functions pass configure and test value arguments to the event
 * manager by their runtime type. Two destination hosts rebuild their resources in Build, which
 * first calls Destroy. Each host can be configured from a memento or from settings arguments, and
 * both paths go through a setter that rebuilds only when the values differ.
 */
namespace EventManagement
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Events;
    using PRIRORA.TalbeVik.InputActionLib;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Synchronizes the Slot.Name with the Event.Name
    /// </summary>
    internal static class EventDomainNameUpdater
    {
        /// <summary>
        /// Used only by UpdateSlotName, to report a name change for an event that has no mapped
        /// slot.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDomainNameUpdater");

        /// <summary>
        /// Keyed by event instance, so each event maps to at most one slot. The dictionary is
        /// static, so an entry and the NameChanged subscription made with it last until Unregister
        /// is called for that event.
        /// </summary>
        private static readonly Dictionary<PRIRORA.EventManagement.Event, PRIRORA.SolraLor.Domains.Slot> s_slots = new Dictionary<PRIRORA.EventManagement.Event, PRIRORA.SolraLor.Domains.Slot>();

        /// <summary>
        /// Starts keeping the name of the slot in step with the name of the event.
        /// </summary>
        public static void Register(PRIRORA.EventManagement.Event evt, PRIRORA.SolraLor.Domains.Slot slot)
        {
            // A second Register for the same event is ignored and keeps the first slot. This also
            // avoids a second subscription, which would run the update twice per change.
            if (s_slots.ContainsKey(evt))
            {
                return;
            }

            // The mapping is stored before subscribing, so a change raised at once can find the
            // slot. The event's current name is not copied here; the slot follows only later
            // changes.
            s_slots[evt] = slot;
            evt.NameChanged += OnEventNameChanged;
        }

        public static void Unregister(PRIRORA.EventManagement.Event evt)
        {
            // Unregistering an event that was never registered changes nothing: Dictionary.Remove
            // returns false for a missing key, and removing a handler that is not subscribed
            // leaves the event as it was.
            PriroraAssert.Assert(evt != null);

            // The slot mapping is dropped and the NameChanged handler unsubscribed, so a later
            // name change is not traced as an error.
            s_slots.Remove(evt);
            evt.NameChanged -= OnEventNameChanged;
        }

        private static void OnEventNameChanged(object sender, EventArgs args)
        {
            PRIRORA.EventManagement.Event evt;
            // The handler is shared by all registered events, so the sender is what identifies the
            // event whose slot must be renamed.
            if ((evt = sender as PRIRORA.EventManagement.Event) != null)
            {
                UpdateSlotName(evt);
            }
            else
            {
                // A sender that is not an Event only reaches this assert, and no slot is touched.
                PriroraAssert.Assert(false, "sender is Event");
            }
        }

        private static void UpdateSlotName(PRIRORA.EventManagement.Event evt)
        {
            PRIRORA.SolraLor.Domains.Slot slot;
            // A missing mapping is traced as an error and the method returns. Otherwise the slot,
            // viewed as a Domain, takes the event's current Name.
            if (!s_slots.TryGetValue(evt, out slot))
            {
                // The event is formatted through its ToString, so the trace text depends on how
                // Event renders itself.
                s_trace.TraceEvent(TraceEventType.Error, 0, string.Format("Could not find a Slot associated with Event {0}", evt));
                return;
            }

            ((PRIRORA.SolraLor.Domains.Domain)slot).Name = evt.Name;
        }
    }

    /// <summary>
    /// Holds the modules of an event and provides lookups on them.
    /// </summary>
    internal class EventModuleManager<TType, TModule> : System.Collections.Generic.IEnumerable<TModule> where TModule : PRIRORA.EventManagement.EventModule<TType>
    {
        /// <summary>
        /// The owning event's routing id, passed as the first constructor argument when AddModule
        /// creates a module itself.
        /// </summary>
        private readonly int m_routingId;

        /// <summary>
        /// The capacity checked by CanAddModule. For example, with maxModules 3 and three modules
        /// held, CanAddModule is false and AddModule returns null.
        /// </summary>
        private readonly int m_maxModules;

        private readonly List<TModule> m_modules = new List<TModule>();

        /// <summary>
        /// Recursion is required because FindModuleByUniqueId holds a read lock while calling
        /// methods that take it again. DeleteModule also takes a read lock inside its write lock.
        /// The Read and Write helpers are disposed by their using blocks, which releases the lock
        /// at block end.
        /// </summary>
        private readonly System.Threading.ReaderWriterLockSlim m_lock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.SupportsRecursion);

        internal EventModuleManager(int maxModules, int routingId)
        {
            this.m_maxModules = maxModules;
            this.m_routingId = routingId;
        }

        /// <summary>
        /// The routing id of the event that this manager is responsible for.
        /// </summary>
        private int RoutingId
        {
            get
            {
                return m_routingId;
            }
        }

        /// <summary>
        /// Determines if another module can be added to this manager.
        /// </summary>
        internal bool CanAddModule
        {
            get
            {
                // Compares the count against the capacity fixed at construction; for example, 2 of
                // 4 allows one more add.
                return m_modules.Count < m_maxModules;
            }
        }

        /// <summary>
        /// Gets the module at the index.
        /// </summary>
        internal TModule ModuleAtIndex(int index)
        {
            TModule module;
            using (m_lock.Read("ModuleAtIndex"))
            {
                // Out-of-range indexes yield null instead of throwing. With two modules, index 2
                // or -1 both return null.
                module = index < 0 || index >= m_modules.Count ? default(TModule) : m_modules[index];
            }

            return module;
        }

        /// <summary>
        /// Finds the next available sequential id.
        /// </summary>
        internal int NextSequentialId()
        {
            // Counting starts by incrementing from 0, so the first id tried is 1 and ids begin at
            // 1. Gaps are reused: with routing ids 1, 2 and 4 present, 1 and 2 are found, 3 is
            // not, and 3 is returned.
            ushort id = 0;
            do
            {
                ++id;
            }
            while (FindModuleByRoutingId(id) != null);

            return id;
        }

        /// <summary>
        /// Searches for the position of the module with the specified routing id.
        /// </summary>
        internal int? FindModuleIndexByRoutingId(int routingId)
        {
            using (m_lock.Read("FindModuleIndexByRoutingId"))
            {
                // A linear scan in list order. If two modules share a routing id, the lower index
                // wins.
                for (int index = 0; index < m_modules.Count; ++index)
                {
                    if (m_modules[index].RoutingId == routingId)
                    {
                        return index;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the module with the specified routing id.
        /// </summary>
        internal TModule FindModuleByRoutingId(int routingId)
        {
            using (m_lock.Read("FindModuleByRoutingId"))
            {
                // List.Find returns the first match in list order, or null when no module has the
                // routing id.
                return m_modules.Find(module => module.RoutingId == routingId);
            }
        }

        /// <summary>
        /// Finds the modules of the specified Type.
        /// </summary>
        internal IEnumerable<TModule> FindModulesOfType(TType type)
        {
            using (m_lock.Read("FindModulesOfType"))
            {
                // Where is evaluated lazily, so the filter runs each time the caller enumerates
                // the result and sees the list as it is at that time.
                return m_modules.Where(module => module.Type.Equals(type));
            }
        }

        /// <summary>
        /// Finds the first module of the specified type.
        /// </summary>
        internal TModule FindFirstModuleOfType(TType type)
        {
            using (m_lock.Read("FindFirstModuleOfType"))
            {
                // Returns the earliest module in list order whose Type equals the argument, or
                // null.
                return m_modules.Find(module => module.Type.Equals(type));
            }
        }

        /// <summary>
        /// Searches for the position of the module with the specified database id.
        /// </summary>
        internal int? FindModuleIndexByUniqueId(int uniqueId)
        {
            using (m_lock.Read("FindModuleIndexByUniqueId"))
            {
                // Same scan as the routing-id search, but matching UniqueId. The first index found
                // is returned.
                for (int index = 0; index < m_modules.Count; ++index)
                {
                    if (m_modules[index].UniqueId == uniqueId)
                    {
                        return index;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the module with the specified database id.
        /// </summary>
        internal TModule FindModuleByUniqueId(int uniqueId)
        {
            TModule module;
            using (m_lock.Read("FindModuleByUniqueId"))
            {
                // These nested calls take the read lock again on the same thread, which the
                // recursion policy permits. The index is found first, then the module is fetched
                // through ModuleAtIndex.
                int? index = FindModuleIndexByUniqueId(uniqueId);
                module = !index.HasValue ? default(TModule) : ModuleAtIndex(index.Value);
            }

            return module;
        }

        /// <summary>
        /// Adds a new module to this manager, returning the newly created module.
        /// </summary>
        internal TModule AddModule(TModule module = null)
        {
            // When the manager is full, nothing is created and null is returned, including for a
            // module supplied by the caller.
            if (CanAddModule)
            {
                if (module == null)
                {
                    // TModule needs a public constructor taking two ints: the event's routing id
                    // and a fresh sequential id. Activator.CreateInstance throws
                    // MissingMethodException if none matches. The id search takes its own read
                    // locks before the write lock below.
                    module = (TModule)Activator.CreateInstance(typeof(TModule), RoutingId, NextSequentialId());
                }

                using (m_lock.Write("AddModule"))
                {
                    m_modules.Add(module);
                    // Subscribing here turns the module's TypeChanged into ModuleChanged;
                    // DeleteModule removes this subscription again.
                    module.TypeChanged += OnModuleTypeChanged;
                }

                // ModuleAdded is raised after the write lock has been released.
                OnModuleAdded(module);
                return module;
            }

            return default(TModule);
        }

        private void OnModuleTypeChanged(object sender, EventArgs args)
        {
            // A sender that is not a TModule is forwarded as a null Module.
            OnModuleChanged(sender as TModule);
        }

        /// <summary>
        /// Removes all information about the module with the specified database id.
        /// </summary>
        internal void DeleteModule(int uniqueId)
        {
            // Lookup and removal both happen under one write lock, so the index cannot shift
            // between finding and removing.
            using (m_lock.Write("DeleteModule"))
            {
                int? index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                {
                    TModule module = m_modules[index.Value];
                    // Unsubscribing first means a TypeChanged raised during Destroy no longer
                    // reaches this manager. The module is then destroyed, removed, and reported by
                    // unique id only, because the object has left the list.
                    module.TypeChanged -= OnModuleTypeChanged;
                    module.Destroy();
                    m_modules.RemoveAt(index.Value);
                    // Raised while the write lock is still held. Because of the recursion policy,
                    // a handler on this thread can still call the manager's read methods.
                    OnModuleDeleted(uniqueId);
                }
            }
        }

        /// <summary>
        /// Sets the type of the module at the specified database id.
        /// </summary>
        internal void SetModuleType(int uniqueId, TType type)
        {
            using (m_lock.Read("SetModuleType"))
            {
                // An unknown unique id changes nothing. If setting Type makes the module raise
                // TypeChanged, ModuleChanged follows through OnModuleTypeChanged.
                int? index = FindModuleIndexByUniqueId(uniqueId);
                if (index.HasValue)
                {
                    m_modules[index.Value].Type = type;
                }
            }
        }

        /// <summary>
        /// Deletes all modules of this manager.
        /// </summary>
        internal void DeleteAllModules()
        {
            TModule module;
            // Each pass deletes the current first module by its unique id, so the list shrinks by
            // one per pass. An empty list skips the loop.
            while ((module = m_modules.FirstOrDefault()) != null)
            {
                DeleteModule(module.UniqueId);
            }
        }

        /// <summary>
        /// Carries the module that was just added to the list.
        /// </summary>
        public event EventHandler<ModuleEventArgs> ModuleAdded;

        private void OnModuleAdded(TModule module)
        {
            // With no subscribers the event field is null and nothing is raised.
            if (ModuleAdded != null)
            {
                ModuleAdded(this, new ModuleEventArgs { Module = module });
            }
        }

        /// <summary>
        /// Carries the deleted module's unique id as an IntValueEventArgs.
        /// </summary>
        public event EventHandler<IntValueEventArgs> ModuleDeleted;

        private void OnModuleDeleted(int uniqueId)
        {
            if (ModuleDeleted != null)
            {
                ModuleDeleted(this, new IntValueEventArgs(uniqueId));
            }
        }

        public event EventHandler<ModuleEventArgs> ModuleChanged;

        private void OnModuleChanged(TModule module)
        {
            if (ModuleChanged != null)
            {
                ModuleChanged(this, new ModuleEventArgs { Module = module });
            }
        }

        /// <summary>
        /// Provides the event arguments for the event that's generated when a module's settings have changed.
        /// </summary>
        public class ModuleEventArgs : EventArgs
        {
            /// <summary>
            /// Nested in the generic manager, so the argument is typed to the manager's TModule.
            /// </summary>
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

        public System.Collections.Generic.IEnumerator<TModule> GetEnumerator()
        {
            // Returns the list's own enumerator without taking m_lock. A List<T> enumerator throws
            // InvalidOperationException if the list changes while it is being enumerated.
            return m_modules.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Assigner function that passes configure and test commands for event destinations to the event manager.
    /// </summary>
    internal class EventDestinationDisplayHost : PRIRORA.EventManagement.EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDestinationDisplay");

        /// <summary>
        /// Initializes a new instance of the <see cref="T:EventManagement.EventDestinationDisplayHost"/>
        /// class.
        /// </summary>
        public EventDestinationDisplayHost(string name, AssignerRegularity regularity, int regular, int number, PRIRORA.EventManagement.EventManager eventManager)
            : base(name, regularity, regular, number, DisplayAs.EventDestinationDisplayHost, eventManager)
        {
        }

        /// <summary>
        /// Handles InputEvents.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Dispatches on the runtime argument type. Configure arguments go to
            // ConfigureEventDestination with the event and destination unique ids. Test arguments
            // go to ExitFile with their On flag. Any other argument is ignored.
            if (e is ConfigureEventDestinationValueEventArgs)
            {
                ConfigureEventDestinationValueEventArgs configureArgs = e as ConfigureEventDestinationValueEventArgs;
                m_eventManager.ConfigureEventDestination(configureArgs.UniqueId, configureArgs.DestinationUniqueId, configureArgs);
            }
            else if (e is TestEventDestinationValueEventArgs)
            {
                TestEventDestinationValueEventArgs testArgs = e as TestEventDestinationValueEventArgs;
                m_eventManager.ExitFile(testArgs.UniqueId, testArgs.DestinationUniqueId, testArgs.On);
            }
        }
    }

    /// <summary>
    /// Assigner function for the event display.
    /// </summary>
    internal class EventDisplayHost : PRIRORA.EventManagement.EventManagerAssignerFunction
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EventDisplay");

        /// <summary>
        /// Initializes a new instance of the <see cref="T:EventManagement.EventDisplayHost"/>
        /// class.
        /// </summary>
        public EventDisplayHost(string name, AssignerRegularity regularity, int regular, int number, PRIRORA.EventManagement.EventManager eventManager)
            : base(name, regularity, regular, number, DisplayAs.EventDisplayHost, eventManager)
        {
        }
    }

    /// <summary>
    /// Assigner function that passes configure and test commands for event sources to the event manager.
    /// </summary>
    internal class EventSourceContactHost : PRIRORA.EventManagement.EventManagerAssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:EventManagement.EventSourceContactHost"/>
        /// class.
        /// </summary>
        public EventSourceContactHost(string name, AssignerRegularity regularity, int regular, int number, PRIRORA.EventManagement.EventManager eventManager)
            : base(name, regularity, regular, number, DisplayAs.EventSourceContactHost, eventManager)
        {
        }

        /// <summary>
        /// Handles InputEvents.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Mirrors the destination host for sources. Configure arguments go to
            // ConfigureEventSource, test arguments go to PrintMethod with their On flag, and
            // anything else is ignored.
            if (e is ConfigureEventSourceValueEventArgs)
            {
                ConfigureEventSourceValueEventArgs configureArgs = e as ConfigureEventSourceValueEventArgs;
                m_eventManager.ConfigureEventSource(configureArgs.UniqueId, configureArgs.SourceUniqueId, configureArgs);
            }
            else if (e is TestEventSourceValueEventArgs)
            {
                TestEventSourceValueEventArgs testArgs = e as TestEventSourceValueEventArgs;
                m_eventManager.PrintMethod(testArgs.UniqueId, testArgs.SourceUniqueId, testArgs.On);
            }
        }
    }

    /// <summary>
    /// Event destination that switches the AFV function of the configured regular.
    /// </summary>
    internal class AfvEventDestinationHost : PRIRORA.EventManagement.EventDestinationHost
    {
        /// <summary>
        /// Used both as the trace type name and as the prefix of control ids. For example, regular
        /// 5 gives the control name "AfvEventDestinationHost5".
        /// </summary>
        private const string TypeName = "AfvEventDestinationHost";

        /// <summary>
        /// Build resets this to AssignerRegularityUnknown when the configured pair has no display
        /// number.
        /// </summary>
        protected AssignerRegularity m_regularity;

        protected int m_regular;

        /// <summary>
        /// When set, Fire sends the opposite of the bool status.
        /// </summary>
        private bool m_inverted;

        /// <summary>
        /// Filled by Build and emptied by Destroy. Build calls Destroy first, so Dictionary.Add
        /// never sees an old key.
        /// </summary>
        protected Dictionary<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> m_controls = new Dictionary<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl>();

        /// <summary>
        /// Called when the AfvEventDestination is created.
        /// </summary>
        public AfvEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace)
            : base(eventRoutingId, parentRoutingId, trace)
        {
            // The subscription is on a shared viewer, so PrepareForDeletion must run to remove it.
            // Until then the viewer keeps calling this host.
            PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        protected override string DebugTracableTypeName
        {
            get { return TypeName; }
        }

        public AssignerRegularity Regularity
        {
            get { return m_regularity; }
        }

        public int Regular
        {
            get { return m_regular; }
        }

        /// <summary>
        /// Prepares the host for deletion.
        /// </summary>
        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            // Removes the MapChanged handler added by the constructor, after the base preparation.
            PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
        }

        /// <summary>
        /// Returns true if the configured regular has a display number, else false.
        /// </summary>
        private bool HasDisplayNumber()
        {
            // GetDisplayNumber returns -1 when the regularity and regular pair has no display
            // number.
            return PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayNumber(this.m_regularity, this.m_regular) != -1;
        }

        /// <summary>
        /// Handles the event that is raised when the path number map changes.
        /// </summary>
        private void OnMapChanged(object sender, AssignerRegularityEventArgs args)
        {
            // Force a state update if this event applies to this host
            if (args.Regularity == this.m_regularity && !HasDisplayNumber())
            {
                // Runs only when the change concerns this host's regularity and its regular has
                // lost its display number. Build then clears the configuration, and the event
                // manager is asked to refresh the selected module for these routing ids.
                Build();

                PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        /// <summary>
        /// Build
        /// </summary>
        public override void Build()
        {
            // Destroy releases the controls of the previous build before new ones are assigned.
            Destroy();
            base.Build();

            // Clearing the configuration here is lasting: later mementos and settings arguments
            // report Unknown and 0.
            if (!HasDisplayNumber())
            {
                this.m_regularity = AssignerRegularity.AssignerRegularityUnknown;
                this.m_regular = 0;
            }

            // No control is assigned for an unknown regularity or a regular below its minimum. For
            // example, regular 0 with a minimum of 1 assigns nothing.
            if (m_regularity != AssignerRegularity.AssignerRegularityUnknown && this.m_regular >= AssignerRegularityHelper.Min(m_regularity))
            {
                // A one-element array, so the loop assigns exactly one control.
                int[] regulars = { this.m_regular };
                foreach (var regular in regulars)
                {
                    // The function id joins the fixed name "AFVFire" with the regularity, the
                    // regular, 0 and the event-destination location.
                    NetworkFunctionId functionId = new NetworkFunctionId("AFVFire", m_regularity, regular, 0, AssignerFunctionLocation.EventDestination);
                    PRIRORA.AssignerLib.EventAssignerControl control =
                    new PRIRORA.AssignerLib.EventAssignerControl(new ControlId(TypeName + regular, AssignerRegularity.AssignerRegularityEvent, m_eventRoutingId, m_parentRoutingId));

                    // The control is recorded after assignment so that Destroy can release it
                    // later.
                    PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(control, functionId, AssignerFunctionLocation.EventDestination);
                    m_controls.Add(functionId, control);
                }
            }
        }

        /// <summary>
        /// Destroy
        /// </summary>
        public override void Destroy()
        {
            // Each control is prepared for destruction before the map is cleared and the base
            // class is destroyed.
            foreach (PRIRORA.AssignerLib.EventAssignerControl control in m_controls.Values)
            {
                control.PrepareForDestroy();
            }

            m_controls.Clear();
            base.Destroy();
        }

        public void SetRegular(AssignerRegularity regularity, int regular)
        {
            // An unchanged pair causes no rebuild; setting the same regularity and regular again
            // does nothing.
            if (this.m_regularity != regularity || m_regular != regular)
            {
                m_regular = regular;
                this.m_regularity = regularity;
                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            AfvEventDestinationHostMemento afvMemento = memento as AfvEventDestinationHostMemento;
            if (afvMemento != null)
            {
                // The inverted flag is stored before SetRegular. It needs no rebuild because Fire
                // reads it directly, so a change to it alone does not rebuild.
                m_inverted = afvMemento.Inverted;
                SetRegular(afvMemento.Regularity, afvMemento.Regular);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            AfvEventDestinationSettingsValueEventArgs afvArgs = args as AfvEventDestinationSettingsValueEventArgs;
            if (afvArgs != null)
            {
                m_inverted = afvArgs.Inverted;
                SetRegular(afvArgs.Regularity, afvArgs.Regular);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            // Captures the current values, which may be Unknown and 0 if Build has cleared them.
            return new AfvEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_inverted);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate keeps only the inverted flag. Its regularity and regular are reset, so
            // it assigns no control until configured.
            return new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, AssignerRegularity.AssignerRegularityUnknown, 0, m_inverted);
        }

        protected override void Fire()
        {
            // Any status that is not a BoolValueEventArgs sends nothing.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool on = (CurrentStatus as BoolValueEventArgs).BoolValue;
                if (m_inverted)
                {
                    on = !on;
                }

                foreach (KeyValuePair<NetworkFunctionId, PRIRORA.AssignerLib.EventAssignerControl> entry in m_controls)
                {
                    // Each control gets On or Off, followed by Release. For example, a true status
                    // with inversion sends Off, then Release.
                    entry.Value.Send(on ? SwitchValueEventArgs.On : (ValueEventArgs)SwitchValueEventArgs.Off);
                    entry.Value.Send(SwitchValueEventArgs.Release);
                }
            }
        }

        /// <summary>
        /// The protobuf member numbers 1 to 3 identify the fields in serialized data, so changing
        /// them prevents reading stored mementos. The empty constructor is there for the
        /// deserializer.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class AfvEventDestinationHostMemento : PRIRORA.EventManagement.EventDestinationHost.EventDestinationHostMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly AssignerRegularity m_regularity;

            [ProtoBuf.ProtoMember(2)]
            private readonly int m_regular;

            [ProtoBuf.ProtoMember(3)]
            private readonly bool m_inverted;

            public AfvEventDestinationHostMemento()
            {
            }

            public AfvEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, AssignerRegularity regularity, int regular, bool inverted)
                : base(eventRoutingId, parentRoutingId)
            {
                m_regularity = regularity;
                m_regular = regular;
                m_inverted = inverted;
            }

            public AssignerRegularity Regularity
            {
                get { return m_regularity; }
            }

            public int Regular
            {
                get { return m_regular; }
            }

            public bool Inverted
            {
                get { return m_inverted; }
            }
        }
    }

    /// <summary>
    /// Event destination that fires an input action of a cue.
    /// </summary>
    internal class CueEventDestinationHost : PRIRORA.EventManagement.EventDestinationHost
    {
        /// <summary>
        /// Together with m_inputActionIndex, this identifies the input action that Build looks up
        /// through the event manager's IOActionProvider.
        /// </summary>
        protected int m_cueUniqueId;

        protected int m_inputActionIndex;

        protected InputAction m_inputAction;

        /// <summary>
        /// Called when the CueEventDestination is created.
        /// </summary>
        public CueEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource trace)
            : base(eventRoutingId, parentRoutingId, trace)
        {
            // setup defaults
            m_cueUniqueId = 0;
            m_inputActionIndex = 0;
        }

        #region Properties

        protected override string DebugTracableTypeName
        {
            get { return "CueInputActionEventDestinationHost"; }
        }

        public int CueUniqueId
        {
            get { return m_cueUniqueId; }
        }

        public int InputActionIndex
        {
            get { return m_inputActionIndex; }
        }
        #endregion Properties

        protected InputAction FindInputAction()
        {
            // Without a provider the lookup yields null, and Fire then does nothing.
            if (PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider != null)
            {
                return PRIRORA.UtilsLib.Singleton<PRIRORA.EventManagement.EventManager>.Instance.IOActionProvider.FindInputAction(m_cueUniqueId, m_inputActionIndex);
            }

            return null;
        }

        public override void Build()
        {
            Destroy();
            base.Build();

            // The action is looked up once per Build. If the provider is missing at that moment,
            // the action stays null until the next Build.
            m_inputAction = FindInputAction();
        }

        protected override void Fire()
        {
            // The stored action is the one that fires; only a status of true fires, while false
            // or a non-bool status does nothing.
            if (m_inputAction != null)
            {
                bool on = false;
                if (CurrentStatus is BoolValueEventArgs)
                {
                    on = (CurrentStatus as BoolValueEventArgs).BoolValue;
                }

                if (on)
                {
                    // The action is fired with a null argument.
                    m_inputAction.Fire(null);
                }
            }
        }

        /// <summary>
        /// Sets the cue and the index of its input action.
        /// </summary>
        public void SetInputAction(int cueUniqueId, int inputActionIndex)
        {
            // Changing either id rebuilds the host; an identical pair leaves the current action in
            // place.
            if (m_cueUniqueId != cueUniqueId || m_inputActionIndex != inputActionIndex)
            {
                // The old build is released before the ids change; Build then calls Destroy again
                // before looking up the new action.
                Destroy();

                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;

                Build();
            }
        }

        public override void ConfigureFromMemento(EventModuleHostMemento memento, PRIRORA.EventManagement.Event owner)
        {
            CueEventDestinationHostMemento cueMemento = memento as CueEventDestinationHostMemento;
            if (cueMemento != null)
            {
                // Mementos of any other type are ignored, leaving the current ids unchanged.
                SetInputAction(cueMemento.CueUniqueId, cueMemento.InputActionIndex);
            }
        }

        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, PRIRORA.EventManagement.Event owner)
        {
            CueEventDestinationSettingsValueEventArgs cueArgs = args as CueEventDestinationSettingsValueEventArgs;
            if (cueArgs != null)
            {
                SetInputAction(cueArgs.CueUniqueId, cueArgs.InputActionIndex);
            }
        }

        public override EventModuleHostMemento CreateMemento()
        {
            return new CueEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, m_cueUniqueId, m_inputActionIndex);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication()
        {
            // A duplicate resets the cue and action index to 0, so it starts unconfigured.
            return new CueEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, 0, 0);
        }

        #region Nested Classes
        /// <summary>
        /// Protobuf member numbers 1 and 2 identify the cue id and the action index in serialized
        /// data. The empty constructor is there for the deserializer.
        /// </summary>
        [ProtoBuf.ProtoContract]
        public class CueEventDestinationHostMemento : PRIRORA.EventManagement.EventDestinationHost.EventDestinationHostMemento
        {
            [ProtoBuf.ProtoMember(1)]
            private readonly int m_cueUniqueId;

            [ProtoBuf.ProtoMember(2)]
            private readonly int m_inputActionIndex;

            public CueEventDestinationHostMemento()
            {
            }

            public CueEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, int cueUniqueId, int inputActionIndex)
                : base(eventRoutingId, parentRoutingId)
            {
                m_cueUniqueId = cueUniqueId;
                m_inputActionIndex = inputActionIndex;
            }

            public int CueUniqueId
            {
                get { return m_cueUniqueId; }
            }

            public int InputActionIndex
            {
                get { return m_inputActionIndex; }
            }
        }
        #endregion Nested Classes
    }
}
