/*
 * Defines the message payloads exchanged over the network for events: events, their sources and
 * destinations, per-module settings, on/off states, path assignments and cue links. Every class
 * derives from ValueEventArgs, keeps its data in private fields marked for both
 * DataContractSerializer and protobuf-net, and exposes it through read-only properties.
 * Polymorphic payloads such as settings and states are sent through abstract or base types, and
 * ProtoInclude and KnownType attributes let both serializers restore the concrete subclass. An
 * EventValueEventArgs can carry EventSourceValueEventArgs sources, each holding its own source
 * settings object, and list wrappers bundle several events, states or module paths into one
 * message.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events
{
    /// <summary>
    /// Links an event module to a cue, carrying the ids of the event, module and cue together with
    /// the display names needed to show the link.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventLinkableEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Protobuf field numbers here are local to this type; changing an existing number breaks
        /// decoding of data written with the old number.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int m_eventUniqueId;

        [DataMember]
        [ProtoMember(2)]
        private int m_eventModuleUniqueId;

        [DataMember]
        [ProtoMember(3)]
        private int m_cueUniqueId;

        [DataMember]
        [ProtoMember(4)]
        private string m_eventName;

        [DataMember]
        [ProtoMember(5)]
        private int m_eventModuleIndex;

        [DataMember]
        [ProtoMember(6)]
        private string m_sceneName;

        [DataMember]
        [ProtoMember(7)]
        private string m_cueNumber;

        /// <summary>
        /// The cueName argument is stored as SceneName, so callers pass the scene's name there and
        /// the cue's number separately in cueNumber.
        /// </summary>
        public EventLinkableEventArgs(int eventId, int eventModuleId, int cueId, string eventName, int eventModuleIndex, string cueName, string cueNumber)
        {
            m_eventUniqueId = eventId;
            m_eventModuleUniqueId = eventModuleId;
            m_cueUniqueId = cueId;
            m_eventName = eventName;
            m_eventModuleIndex = eventModuleIndex;
            m_sceneName = cueName;
            m_cueNumber = cueNumber;
        }
        /// <summary>
        /// Parameterless constructor left for serializers that create the object before filling its
        /// fields.
        /// </summary>
        public EventLinkableEventArgs()
        { }

        public int EventUniqueId { get { return m_eventUniqueId; } }
        public int EventModuleUniqueId { get { return m_eventModuleUniqueId; } }
        public int CueUniqueId { get { return m_cueUniqueId; } }
        public string EventName { get { return m_eventName; } }
        public int EventModuleIndex { get { return m_eventModuleIndex; } }
        public string SceneName { get { return m_sceneName; } }
        public string CueNumber { get { return m_cueNumber; } }

        /// <summary>
        /// Builds a one-line text by appending the labelled id, name, cue id, cue number and scene
        /// name to the base text, for example "… Event Id 5 Name Intro Cue Id 12 Scene Number 3
        /// Name Opening". Null names append nothing, leaving the label followed directly by the
        /// next label.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder returnString = new System.Text.StringBuilder(base.ToString());
            returnString.Append(" Event Id ");
            returnString.Append(EventUniqueId);
            returnString.Append(" Name ");
            returnString.Append(EventName);
            returnString.Append(" Cue Id ");
            returnString.Append(CueUniqueId);
            returnString.Append(" Scene Number ");
            returnString.Append(CueNumber);
            returnString.Append(" Name ");
            returnString.Append(SceneName);
            return returnString.ToString();
        }
    }

    /// <summary>
    /// Wraps several complete event descriptions so they travel as one message.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private System.Collections.Generic.List<EventValueEventArgs> m_eventList;

        /// <summary>
        /// Keeps the caller's list object itself, so later changes made through either reference
        /// are seen by both; a null argument leaves EventList null.
        /// </summary>
        public EventListValueEventArgs(System.Collections.Generic.List<EventValueEventArgs> cueList)
        {
            m_eventList = cueList;
        }
        /// <summary>
        /// Starts with an empty list so callers can add to EventList without a null check.
        /// </summary>
        public EventListValueEventArgs()
        {
            m_eventList = new System.Collections.Generic.List<EventValueEventArgs>();
        }

        /// <summary>
        /// Returns the stored list itself, so callers can add or remove events in place before
        /// sending.
        /// </summary>
        public System.Collections.Generic.List<EventValueEventArgs> EventList { get { return m_eventList; } }
    }

    /// <summary>
    /// Wraps several module path assignments into one message.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventModulePathListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private System.Collections.Generic.List<EventModulePathValueEventArgs> m_modulePathList;

        /// <summary>
        /// Stores the given list by reference; a null argument leaves ModulePathList null.
        /// </summary>
        public EventModulePathListValueEventArgs(System.Collections.Generic.List<EventModulePathValueEventArgs> modulePathList)
        {
            m_modulePathList = modulePathList;
        }
        public EventModulePathListValueEventArgs()
        {
            // An empty list is created here so the list property is usable when no list was
            // supplied.
            m_modulePathList = new System.Collections.Generic.List<EventModulePathValueEventArgs>();
        }

        public System.Collections.Generic.List<EventModulePathValueEventArgs> ModulePathList { get { return m_modulePathList; } }
    }

    /// <summary>
    /// Describes the path assigned to one module of one event, identified by regularity, regular
    /// and a path control index.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventModulePathValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_eventUniqueId;

        [DataMember]
        [ProtoMember(2)]
        private int m_moduleUniqueId;

        [DataMember]
        [ProtoMember(3)]
        private AssignerRegularity m_pathRegularity;

        [DataMember]
        [ProtoMember(4)]
        private int m_pathRegular;

        [DataMember]
        [ProtoMember(5)]
        private int m_pathControlIndex;

        /// <summary>
        /// The path control index is set to 0 here, so callers that do not pass one always send
        /// index 0.
        /// </summary>
        public EventModulePathValueEventArgs(int eventUniqueId, int moduleUniqueId, AssignerRegularity pathRegularity, int pathRegular)
        {
            m_eventUniqueId = eventUniqueId;
            m_moduleUniqueId = moduleUniqueId;
            m_pathRegularity = pathRegularity;
            m_pathRegular = pathRegular;
            m_pathControlIndex = 0;
        }

        /// <summary>
        /// Runs the four-argument constructor first, which sets the index to 0, and then overwrites
        /// it with the given value.
        /// </summary>
        public EventModulePathValueEventArgs(int eventUniqueId, int moduleUniqueId, AssignerRegularity pathRegularity, int pathRegular, int pathControlIndex)
            : this(eventUniqueId, moduleUniqueId, pathRegularity, pathRegular)
        {
            m_pathControlIndex = pathControlIndex;
        }

        public EventModulePathValueEventArgs()
        { }

        public int EventUniqueId { get { return m_eventUniqueId; } }
        public int ModuleUniqueId { get { return m_moduleUniqueId; } }
        public AssignerRegularity PathRegularity { get { return m_pathRegularity; } }
        public int PathRegular { get { return m_pathRegular; } }
        public int PathControlIndex { get { return m_pathControlIndex; } }
    }

    /// <summary>
    /// Common base for source and destination settings; ProtoInclude tags 100 and 101 write the
    /// subclass data as a nested part of this type's message, and KnownType lets
    /// DataContractSerializer accept those subclasses where this abstract type is declared. Include
    /// tags must not reuse this type's own member numbers 1 to 5.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(EventSourceSettingsValueEventArgs))]
    [ProtoInclude(101, typeof(EventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(EventSourceSettingsValueEventArgs))]
    [KnownType(typeof(EventDestinationSettingsValueEventArgs))]
    public abstract class EventModuleSettingsValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The event and module routing ids identify which event and which module within it these
        /// settings belong to.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int m_eventRoutingId;

        /// <summary>
        /// Protected, unlike the other fields, so subclasses can change the module routing id and
        /// creation type after construction.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        protected int m_moduleRoutingId;

        [DataMember]
        [ProtoMember(3)]
        protected PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType m_creationType;


        [DataMember]
        [ProtoMember(4)]
        private bool m_isEnabled;

        [DataMember]
        [ProtoMember(5)]
        private bool m_state;

        /// <summary>
        /// Fixed per subclass and not serialized; it names the concrete settings kind as a string,
        /// for example "FaderEventSourceSettings".
        /// </summary>
        public abstract string SettingsClassName { get; }

        /// <summary>
        /// Only subclasses call this, each passing its own creation type, which is
        /// ModuleCreationType.Unknown for every source settings subclass in this file.
        /// </summary>
        protected EventModuleSettingsValueEventArgs(int eventRoutingId, int moduleRoutingId, bool isEnabled, bool state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType creationType)
        {
            m_eventRoutingId = eventRoutingId;
            m_moduleRoutingId = moduleRoutingId;
            m_isEnabled = isEnabled;
            m_state = state;
            m_creationType = creationType;
        }
        /// <summary>
        /// Public but only reachable from subclass constructors, since the class is abstract.
        /// </summary>
        public EventModuleSettingsValueEventArgs()
        { }

        public int EventRoutingId { get { return m_eventRoutingId; } }
        public int ModuleRoutingId { get { return m_moduleRoutingId; } }
        public PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType CreationType { get { return m_creationType; } }
        public bool IsEnabled { get { return m_isEnabled; } }
        public bool State { get { return m_state; } }
    }

    /// <summary>
    /// Adds a module id to an event state, so a state can be reported for one source or destination
    /// of an event; the two include tags map to the two concrete subclasses.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(EventSourceStateValueEventArgs))]
    [ProtoInclude(101, typeof(EventDestinationStateValueEventArgs))]
    [KnownType(typeof(EventSourceStateValueEventArgs))]
    [KnownType(typeof(EventDestinationStateValueEventArgs))]
    public abstract class EventModuleStateValueEventArgs : EventStateValueEventArgs
    {
        /// <summary>
        /// Member number 1 here lives inside this type's nested message and does not clash with
        /// member 1 of EventStateValueEventArgs.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int m_moduleUniqueId;

        /// <summary>
        /// Passes the event id and state up to EventStateValueEventArgs and keeps only the module
        /// id itself.
        /// </summary>
        protected EventModuleStateValueEventArgs(int eventUniqueId, int moduleUniqueId, bool state)
            : base(eventUniqueId, state)
        {
            m_moduleUniqueId = moduleUniqueId;
        }
        protected EventModuleStateValueEventArgs()
        { }

        public int ModuleUniqueId { get { return m_moduleUniqueId; } }
    }

    /// <summary>
    /// State of one event source module; adds no data, and the separate type lets receivers tell
    /// source states from destination states after deserialization.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventSourceStateValueEventArgs : EventModuleStateValueEventArgs
    {
        public EventSourceStateValueEventArgs(int eventUniqueId, int moduleUniqueId, bool state)
            : base(eventUniqueId, moduleUniqueId, state)
        { }
        public EventSourceStateValueEventArgs()
        { }
    }

    /// <summary>
    /// State of one event destination module; it carries the same data as the source variant and
    /// differs only in type.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventDestinationStateValueEventArgs : EventModuleStateValueEventArgs
    {
        public EventDestinationStateValueEventArgs(int eventUniqueId, int moduleUniqueId, bool state)
            : base(eventUniqueId, moduleUniqueId, state)
        { }
        public EventDestinationStateValueEventArgs()
        { }
    }

    /// <summary>
    /// Describes one source of an event: its id, kind, whether it may act as the event's tally, and
    /// its kind-specific settings.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventSourceValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_uniqueId;

        [DataMember]
        [ProtoMember(2)]
        private EventSourceType m_type;

        /// <summary>
        /// Declared as the abstract settings type; the include attributes on that type let either
        /// serializer restore the concrete subclass such as fader or function settings.
        /// </summary>
        [DataMember]
        [ProtoMember(3)]
        private EventSourceSettingsValueEventArgs m_settings;

        [DataMember]
        [ProtoMember(4)]
        private bool m_eventSourceCanBeTally;

        public EventSourceValueEventArgs(int uniqueId, EventSourceType type, bool eventSourceCanBeTally, EventSourceSettingsValueEventArgs settings)
        {
            m_uniqueId = uniqueId;
            m_type = type;
            m_eventSourceCanBeTally = eventSourceCanBeTally;
            m_settings = settings;
        }
        public EventSourceValueEventArgs()
        { }

        public int UniqueId { get { return m_uniqueId; } }
        public EventSourceType Type { get { return m_type; } }
        public EventSourceSettingsValueEventArgs Settings { get { return m_settings; } }
        public bool EventSourceCanBeTally { get { return m_eventSourceCanBeTally; } }
    }

    /// <summary>
    /// Carries several event states in one message; entries may be plain event states or module
    /// states, because EventStateValueEventArgs includes EventModuleStateValueEventArgs, which in
    /// turn includes the source and destination variants.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventStateListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private System.Collections.Generic.List<EventStateValueEventArgs> m_states;

        /// <summary>
        /// Stores the caller's list by reference; a null argument leaves States null.
        /// </summary>
        public EventStateListValueEventArgs(System.Collections.Generic.List<EventStateValueEventArgs> stateList)
        {
            m_states = stateList;
        }
        /// <summary>
        /// Starts with an empty list so States can be filled in place.
        /// </summary>
        public EventStateListValueEventArgs()
        {
            m_states = new System.Collections.Generic.List<EventStateValueEventArgs>();
        }
        public System.Collections.Generic.List<EventStateValueEventArgs> States { get { return m_states; } }
    }

    /// <summary>
    /// Concrete on/off state of a whole event; it is also the root of the state hierarchy, with tag
    /// 100 carrying the module state subclasses.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(EventModuleStateValueEventArgs))]
    [KnownType(typeof(EventModuleStateValueEventArgs))]
    public class EventStateValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_eventUniqueId;

        [DataMember]
        [ProtoMember(2)]
        private bool m_state;

        public EventStateValueEventArgs(int uniqueId, bool state)
        {
            m_eventUniqueId = uniqueId;
            m_state = state;
        }
        public EventStateValueEventArgs()
        { }

        public int EventUniqueId { get { return m_eventUniqueId; } }
        public bool State { get { return m_state; } }
    }

    /// <summary>
    /// Full description of one event, including its sources, destinations, which source and
    /// destination types may be added, and its trigger and tally settings.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_uniqueId;

        [DataMember]
        [ProtoMember(2)]
        private int m_routingId;

        [DataMember]
        [ProtoMember(3)]
        private string m_name;

        [DataMember]
        [ProtoMember(4)]
        private EventType m_type;

        [DataMember]
        [ProtoMember(5)]
        private System.Collections.Generic.List<EventSourceValueEventArgs> m_sources;

        [DataMember]
        [ProtoMember(6)]
        private System.Collections.Generic.List<EventDestinationValueEventArgs> m_destinations;

        /// <summary>
        /// These two flags tell a receiver whether sources and destinations may be changed; nothing
        /// in this class enforces them.
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        private bool m_canAlterSources;
        [DataMember]
        [ProtoMember(8)]
        private bool m_canAlterDestinations;

        [DataMember]
        [ProtoMember(9)]
        private System.Collections.Generic.List<EventSourceType> m_availableEventSourceTypes;
        [DataMember]
        [ProtoMember(10)]
        private System.Collections.Generic.List<EventDestinationType> m_availableEventDestinationTypes;

        [DataMember]
        [ProtoMember(11)]
        private EventTriggerType m_triggerType;

        /// <summary>
        /// Id of the source that drives the event's tally; how a value with no tally source is
        /// marked is decided outside this class.
        /// </summary>
        [DataMember]
        [ProtoMember(12)]
        private int m_eventTallySourceId;

        [DataMember]
        [ProtoMember(13)]
        private bool m_isEnabled;

        [DataMember]
        [ProtoMember(14)]
        private bool m_state;

        /// <summary>
        /// Sources and destinations are not taken as arguments; they start empty and are filled
        /// afterwards through the Sources and Destinations lists.
        /// </summary>
        public EventValueEventArgs(int uniqueId, int routingId, string name, EventType type, EventTriggerType triggerType, bool isEnabled, bool state, bool canAlterSources, bool canAlterDestinations, System.Collections.Generic.List<EventSourceType> availableEventSourceTypes, System.Collections.Generic.List<EventDestinationType> availableEventDestinationTypes, int eventTallySourceId)
        {
            m_uniqueId = uniqueId;
            m_routingId = routingId;
            m_name = name;
            m_type = type;
            m_triggerType = triggerType;
            m_isEnabled = isEnabled;
            m_state = state;
            // Fresh lists are created so every event owns separate source and destination lists.
            m_sources = new System.Collections.Generic.List<EventSourceValueEventArgs>();
            m_destinations = new System.Collections.Generic.List<EventDestinationValueEventArgs>();
            m_canAlterSources = canAlterSources;
            m_canAlterDestinations = canAlterDestinations;
            // The available type lists are stored by reference, not copied; a null argument leaves
            // the matching property null.
            m_availableEventSourceTypes = availableEventSourceTypes;
            m_availableEventDestinationTypes = availableEventDestinationTypes;
            m_eventTallySourceId = eventTallySourceId;
        }
        /// <summary>
        /// Initializes all four lists so a default instance has no null collections; the scalar
        /// fields keep their default values.
        /// </summary>
        public EventValueEventArgs()
        {
            m_destinations = new System.Collections.Generic.List<EventDestinationValueEventArgs>();
            m_sources = new System.Collections.Generic.List<EventSourceValueEventArgs>();
            m_availableEventSourceTypes = new System.Collections.Generic.List<EventSourceType>();
            m_availableEventDestinationTypes = new System.Collections.Generic.List<EventDestinationType>();
        }

        public int UniqueId { get { return m_uniqueId; } }
        public int RoutingId { get { return m_routingId; } }
        public string Name { get { return m_name; } }
        public EventType Type { get { return m_type; } }
        /// <summary>
        /// Returned as the live List so callers can add sources after construction.
        /// </summary>
        public System.Collections.Generic.List<EventSourceValueEventArgs> Sources { get { return m_sources; } }
        public System.Collections.Generic.List<EventDestinationValueEventArgs> Destinations { get { return m_destinations; } }
        public bool CanAlterSources { get { return m_canAlterSources; } }
        public bool CanAlterDestinations { get { return m_canAlterDestinations; } }
        /// <summary>
        /// Exposed as IEnumerable so callers read these types without the property offering Add,
        /// though the object is still the list passed to the constructor.
        /// </summary>
        public System.Collections.Generic.IEnumerable<EventSourceType> AvailableEventSourceTypes { get { return m_availableEventSourceTypes; } }
        public System.Collections.Generic.IEnumerable<EventDestinationType> AvailableEventDestinationTypes { get { return m_availableEventDestinationTypes; } }
        public EventTriggerType TriggerType { get { return m_triggerType; } }
        public int EventTallySourceId { get { return m_eventTallySourceId; } }
        public bool IsEnabled { get { return m_isEnabled; } }
        public bool State { get { return m_state; } }
    }

    /// <summary>
    /// Source settings that start an event from a cue, naming the cue and an output action index
    /// within it.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class CueEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs
    {
        /// <summary>
        /// Member numbers 1 and 2 are local to this subclass's nested message and do not clash with
        /// the base classes' numbers 1 to 5 and 1 to 3.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private int m_cueUniqueId;

        [DataMember]
        [ProtoMember(2)]
        private int m_outputActionIndex;

        /// <summary>
        /// Passes ModuleCreationType.Unknown and the ignore flag to the base; the tally flags are
        /// left at their default of false.
        /// </summary>
        public CueEventSourceSettingsValueEventArgs(int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state, int cueUniqueId, int outputActionIndex, bool sourceStatusIsIgnored)
            : base(eventRoutingId, sourceRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored)
        {
            m_cueUniqueId = cueUniqueId;
            m_outputActionIndex = outputActionIndex;
        }
        public CueEventSourceSettingsValueEventArgs()
        { }

        public int CueUniqueId { get { return m_cueUniqueId; } }
        public int OutputActionIndex { get { return m_outputActionIndex; } }

        /// <summary>
        /// Fixed name for this settings kind, not serialized.
        /// </summary>
        public override string SettingsClassName => "CueEventSourceSettings";
    }

    /// <summary>
    /// Abstract base for all source settings; include tags 100 to 107 map each concrete source kind
    /// into this type's message, and the KnownType list must name the same subclasses for
    /// DataContractSerializer. Adding a source kind needs a new unused tag and a matching KnownType
    /// entry here.
    /// </summary>
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(CueEventSourceSettingsValueEventArgs))]
    [ProtoInclude(101, typeof(GpiEventSourceSettingsValueEventArgs))]
    [ProtoInclude(102, typeof(MidiEventSourceSettingsValueEventArgs))]
    [ProtoInclude(103, typeof(UserKeyEventSourceSettingsValueEventArgs))]
    [ProtoInclude(104, typeof(FunctionEventSourceSettingsValueEventArgs))]
    [ProtoInclude(105, typeof(FaderStartEventSourceSettingsValueEventArgs))]
    [ProtoInclude(106, typeof(PathControlEventSourceSettingsValueEventArgs))]
    [ProtoInclude(107, typeof(FaderEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(CueEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(GpiEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(MidiEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(UserKeyEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(FunctionEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(FaderStartEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(PathControlEventSourceSettingsValueEventArgs))]
    [KnownType(typeof(FaderEventSourceSettingsValueEventArgs))]
    public abstract class EventSourceSettingsValueEventArgs : EventModuleSettingsValueEventArgs
    {
        /// <summary>
        /// These three flags are shared by all source kinds and serialized inside this type's own
        /// nested message.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private bool m_sourceStatusIsIgnored;

        [DataMember]
        [ProtoMember(2)]
        private bool m_sourceIsEventTally;

        [DataMember]
        [ProtoMember(3)]
        private bool m_switchFollowsEventTally;

        /// <summary>
        /// Optional arguments default to Unknown and false, so a subclass passes only the flags it
        /// uses; for example the cue and fader settings pass the ignore flag and leave both tally
        /// flags false.
        /// </summary>
        protected EventSourceSettingsValueEventArgs(int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType creationType = PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, bool sourceStatusIsIgnored = false, bool sourceIsEventTally = false, bool switchFollowsEventTally = false)
            : base(eventRoutingId, sourceRoutingId, isEnabled, state, creationType)
        {
            m_sourceStatusIsIgnored = sourceStatusIsIgnored;
            m_sourceIsEventTally = sourceIsEventTally;
            m_switchFollowsEventTally = switchFollowsEventTally;
        }

        /// <summary>
        /// Protected parameterless constructor for serializers creating a subclass instance.
        /// </summary>
        protected EventSourceSettingsValueEventArgs()
        { }

        public bool SourceStatusIsIgnored { get { return m_sourceStatusIsIgnored; }}
        public bool SourceIsEventTally { get { return m_sourceIsEventTally; } }
        public bool SwitchFollowsEventTally { get { return m_switchFollowsEventTally; } }
    }

    /// <summary>
    /// Source settings that react to a fader, identified by regularity, regular and fader index,
    /// and firing on a gain threshold.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FaderEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember(2)]
        private readonly int m_regular;

        [DataMember]
        [ProtoMember(3)]
        private readonly bool m_ignoreRegular;

        [DataMember]
        [ProtoMember(4)]
        private readonly int m_faderIndex;

        [DataMember]
        [ProtoMember(5)]
        private readonly bool m_ignoreMute;

        /// <summary>
        /// Gain threshold the fader is compared with; TriggerGainAbove chooses whether crossing
        /// above or below it triggers.
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        private readonly double m_triggerGainValue;

        /// <summary>
        /// Serialized by both serializers.
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        private readonly bool m_triggerGainAbove;

        /// <summary>
        /// Passes ModuleCreationType.Unknown and the ignore flag up; both tally flags stay false
        /// because this constructor does not pass them on.
        /// </summary>
        public FaderEventSourceSettingsValueEventArgs(int eventRoutingId, int moduleRoutingId, bool isEnabled, bool state, AssignerRegularity regularity, int regular, bool ignoreRegular, int faderIndex, bool ignoreMute, double triggerGainValue, bool triggerGainAbove, bool sourceStatusIsIgnored)
            : base(eventRoutingId, moduleRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored)
        {
            m_regularity = regularity;
            m_regular = regular;
            m_ignoreRegular = ignoreRegular;
            m_faderIndex = faderIndex;
            m_ignoreMute = ignoreMute;
            m_triggerGainValue = triggerGainValue;
            m_triggerGainAbove = triggerGainAbove;
        }

        /// <summary>
        /// Parameterless constructor for deserialization; the readonly fields are then filled by
        /// the serializer rather than by code.
        /// </summary>
        public FaderEventSourceSettingsValueEventArgs()
        { }

        /// <summary>
        /// Fixed name for this settings kind, not serialized.
        /// </summary>
        public override string SettingsClassName => "FaderEventSourceSettings";

        public AssignerRegularity Regularity { get { return m_regularity; } }
        public int Regular { get { return m_regular; } }
        public bool IgnoreRegular { get { return m_ignoreRegular; } }
        public int FaderIndex { get { return m_faderIndex; } }
        public bool IgnoreMute { get { return m_ignoreMute; } }
        public double TriggerGainValue { get { return m_triggerGainValue; } }
        public bool TriggerGainAbove { get { return m_triggerGainAbove; } }
    }

    /// <summary>
    /// Source settings for a fader start, identified by regularity, regular and fader index, with
    /// an option to ignore mute; unlike the fader settings it has no gain threshold.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FaderStartEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember(2)]
        private readonly int m_regular;

        [DataMember]
        [ProtoMember(3)]
        private readonly int m_faderIndex;

        [DataMember]
        [ProtoMember(4)]
        private readonly bool m_ignoreMute;

        /// <summary>
        /// Passes ModuleCreationType.Unknown and the ignore flag up; both tally flags stay false.
        /// </summary>
        public FaderStartEventSourceSettingsValueEventArgs(int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state, AssignerRegularity regularity, int regular, int faderIndex, bool ignoreMute, bool sourceStatusIsIgnored)
            : base(eventRoutingId, sourceRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored)
        {
            m_regularity = regularity;
            m_regular = regular;
            m_faderIndex = faderIndex;
            m_ignoreMute = ignoreMute;
        }

        public FaderStartEventSourceSettingsValueEventArgs()
        { }

        /// <summary>
        /// Fixed name for this settings kind, not serialized.
        /// </summary>
        public override string SettingsClassName => "FaderStartEventSourceSettings";

        public AssignerRegularity Regularity { get { return m_regularity; } }
        public int Regular { get { return m_regular; } }
        public int FaderIndex { get { return m_faderIndex; } }
        public bool IgnoreMute { get { return m_ignoreMute; } }
    }

    /// <summary>
    /// Source settings that trigger on a function, stored as the separate parts of a
    /// NetworkFunctionId so each part is serialized on its own.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FunctionEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs
    {
        /// <summary>
        /// The name keeps this initial value when no function id is given to the constructor.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly string m_name = "";

        [DataMember]
        [ProtoMember(2)]
        private readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember(3)]
        private readonly int m_regular;

        [DataMember]
        [ProtoMember(4)]
        private readonly int m_index;

        [DataMember]
        [ProtoMember(5)]
        private readonly AssignerFunctionLocation m_location;

        /// <summary>
        /// Display name is kept apart from the function's own name, so the label shown can differ
        /// from the function's name.
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        private readonly string m_displayName;

        [DataMember]
        [ProtoMember(7)]
        private readonly bool m_ignoreRegular;

        /// <summary>
        /// This is the only source settings constructor in this file that passes sourceIsEventTally
        /// to the base; switchFollowsEventTally still stays false.
        /// </summary>
        public FunctionEventSourceSettingsValueEventArgs(int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state, NetworkFunctionId functionId, string displayName, bool ignoreRegular, bool sourceStatusIsIgnored, bool sourceIsEventTally)
            : base(eventRoutingId, sourceRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored, sourceIsEventTally)
        {
            // With a null function id the name keeps its initial value and regularity, regular,
            // index and location keep their defaults, while the display name and ignore flag are
            // still set.
            if (functionId != null)
            {
                m_name = functionId.Name;
                m_regularity = functionId.Regularity;
                m_regular = functionId.Regular;
                m_index = functionId.Index;
                m_location = functionId.Location;
            }
            m_displayName = displayName;
            m_ignoreRegular = ignoreRegular;
        }

        public FunctionEventSourceSettingsValueEventArgs()
        { }

        public override string SettingsClassName => "FunctionEventSourceSettings";
        /// <summary>
        /// Builds a new NetworkFunctionId from the stored parts on every read, so it never returns
        /// the instance given to the constructor, and changing the returned object does not change
        /// these settings.
        /// </summary>
        public NetworkFunctionId FunctionId { get { return new NetworkFunctionId(m_name, m_regularity, m_regular, m_index, m_location); } }
        public string DisplayName { get { return m_displayName; } }
        public bool IgnoreRegular { get { return m_ignoreRegular; } }
    }
}
