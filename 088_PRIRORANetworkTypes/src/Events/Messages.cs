/*
 * Defines the payload classes for an event system: events, their sources and destinations, on/off
 * states, cue actions, module paths and linkable-event descriptions. Each class is filled once
 * through a constructor and then read through get-only properties. Each class carries DataContract
 * and protobuf-net attributes and has a parameterless constructor for deserializers. Abstract
 * bases list their subclasses with KnownType and ProtoInclude, so a field typed as a base can
 * carry any registered subclass across the wire. List wrappers hand out their inner lists
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Timers;

using Options;

using PRIRORA.UtilsLib;

using ProtoBuf;

using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.MidiLib;

using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes.Events
{
    /// <summary>
    /// Abstract base for per-destination settings; the KnownType entries let a DataContract
    /// serializer accept these six subclasses wherever this base type is declared, and the
    /// ProtoInclude tags tell protobuf-net which nested field holds each subtype. Those tag numbers
    /// are part of the wire format, so changing or reusing one breaks data already written; a new
    /// destination kind needs an entry in both lists.
    /// </summary>
    [DataContract]
    [KnownType(typeof(CueEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(GpiEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(MidiEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(FunctionEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(AfvEventDestinationSettingsValueEventArgs))]
    [KnownType(typeof(FaderEventDestinationSettingsValueEventArgs))]
    [ProtoContract]
    [ProtoInclude( 100, typeof( CueEventDestinationSettingsValueEventArgs ) )]
    [ProtoInclude( 101, typeof( GpiEventDestinationSettingsValueEventArgs ) )]
    [ProtoInclude( 102, typeof( MidiEventDestinationSettingsValueEventArgs ) )]
    [ProtoInclude( 103, typeof( FunctionEventDestinationSettingsValueEventArgs ) )]
    [ProtoInclude( 105, typeof( AfvEventDestinationSettingsValueEventArgs ) )]
    [ProtoInclude( 106, typeof( FaderEventDestinationSettingsValueEventArgs ) )]
    public abstract class EventDestinationSettingsValueEventArgs : EventModuleSettingsValueEventArgs
    {
        /// <summary>
        /// Chains to the base overload that has no isEnabled argument, so IsEnabled on the result
        /// stays false.
        /// </summary>
        protected EventDestinationSettingsValueEventArgs( int eventRoutingId, int destinationRoutingId, bool state, ModuleCreationType creationType = ModuleCreationType.Unknown )
        : base( eventRoutingId, destinationRoutingId, state, creationType )
        {
        }

        /// <summary>
        /// Use this overload when the enabled flag must travel with the settings; it passes
        /// isEnabled through to the base.
        /// </summary>
        protected EventDestinationSettingsValueEventArgs( int eventRoutingId, int destinationRoutingId, bool isEnabled, bool state, ModuleCreationType creationType = ModuleCreationType.Unknown )
        : base( eventRoutingId, destinationRoutingId, isEnabled, state, creationType )
        {
        }

        // For serialization
        protected EventDestinationSettingsValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Settings for a fader destination: the fader to drive, the gain to apply and the option for
    /// how it is applied, plus an assigner regularity/regular pair with a flag to ignore the
    /// regular.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FaderEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        /// <summary>
        /// Member tags 1 to 6 belong to this subtype's own nested message, so they do not clash
        /// with the base class tags that also start at 1.
        /// </summary>
        [DataMember]
        [ProtoMember( 1 )]
        private readonly AssignerRegularity m_regularity;
        [DataMember]
        [ProtoMember( 2 )]
        private readonly int m_regular;
        [DataMember]
        [ProtoMember( 3 )]
        private readonly bool m_ignoreRegular;
        [DataMember]
        [ProtoMember( 4 )]
        private readonly int m_faderIndex;
        [DataMember]
        [ProtoMember( 5 )]
        private readonly double m_gainValue;
        [DataMember]
        [ProtoMember( 6 )]
        private readonly FaderDestinationOption m_option;
        /// <summary>
        /// Each concrete settings class returns a fixed name of its own through this instance
        /// property; here it is the class name without the "ValueEventArgs" suffix.
        /// </summary>
        public override string SettingsClassName
        {
            get
            {
                return "FaderEventDestinationSettings";
            }
        }
        public AssignerRegularity Regularity
        {
            get
            {
                return m_regularity;
            }
        }
        public int Regular
        {
            get
            {
                return m_regular;
            }
        }
        public bool IgnoreRegular
        {
            get
            {
                return m_ignoreRegular;
            }
        }
        public int FaderIndex
        {
            get
            {
                return m_faderIndex;
            }
        }
        public double GainValue
        {
            get
            {
                return m_gainValue;
            }
        }
        public FaderDestinationOption Option
        {
            get
            {
                return m_option;
            }
        }
        /// <summary>
        /// The base call passes no creation type, so CreationType takes the base default of
        /// ModuleCreationType.Unknown; IsEnabled stays false.
        /// </summary>
        public FaderEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                  int moduleRoutingId,
                                  bool state,
                                  AssignerRegularity regularity,
                                  int regular,
                                  bool ignoreRegular,
                                  int faderIndex,
                                  double gainValue,
                                  FaderDestinationOption option )
        : base( eventRoutingId, moduleRoutingId, state )
        {
            m_regularity = regularity;
            m_regular = regular;
            m_ignoreRegular = ignoreRegular;
            m_faderIndex = faderIndex;
            m_gainValue = gainValue;
            m_option = option;
        }

        /// <summary>
        /// Same as the other overload except that isEnabled is forwarded; CreationType is still
        /// left at Unknown.
        /// </summary>
        public FaderEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                  int moduleRoutingId,
                                  bool isEnabled,
                                  bool state,
                                  AssignerRegularity regularity,
                                  int regular,
                                  bool ignoreRegular,
                                  int faderIndex,
                                  double gainValue,
                                  FaderDestinationOption option )
        : base( eventRoutingId, moduleRoutingId, isEnabled, state )
        {
            m_regularity = regularity;
            m_regular = regular;
            m_ignoreRegular = ignoreRegular;
            m_faderIndex = faderIndex;
            m_gainValue = gainValue;
            m_option = option;
        }
        // For serialization
        public FaderEventDestinationSettingsValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Settings for a function destination. The function identity is kept as five separate
    /// primitive fields rather than a NetworkFunctionId, so each part serializes as its own tagged
    /// member.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FunctionEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        /// <summary>
        /// Initialised to an empty string, so a null functionId passed to a constructor leaves the
        /// name empty rather than null.
        /// </summary>
        [DataMember]
        [ProtoMember( 1 )]
        private readonly string m_name = "";
        [DataMember]
        [ProtoMember( 2 )]
        private readonly AssignerRegularity m_regularity;
        [DataMember]
        [ProtoMember( 3 )]
        private readonly int m_regular;
        [DataMember]
        [ProtoMember( 4 )]
        private readonly int m_index;//Required so can find the FunctionId in the 'Needs Assigned' lists
        [DataMember]
        [ProtoMember( 5 )]
        private readonly AssignerFunctionLocation m_location;//Required so can find the FunctionId in the 'Needs Assigned' lists
        [DataMember]
        [ProtoMember( 6 )]
        private readonly string m_displayName;
        /// <summary>
        /// FollowOn is the field initializer; both constructors always overwrite it with the option
        /// argument.
        /// </summary>
        [DataMember]
        [ProtoMember( 7 )]
        private readonly FunctionDestinationOption m_option = FunctionDestinationOption.FollowOn;
        [DataMember]
        [ProtoMember( 8 )]
        private readonly bool m_ignoreRegular;
        public override string SettingsClassName
        {
            get
            {
                return "FunctionEventDestinationSettings";
            }
        }
        /// <summary>
        /// Builds a new NetworkFunctionId on every read from the five stored parts. With no
        /// function id supplied at construction, the result is made from an empty name and the
        /// default values of the other four fields.
        /// </summary>
        public NetworkFunctionId FunctionId
        {
            get
            {
                return new NetworkFunctionId( m_name, m_regularity, m_regular, m_index, m_location );
            }
        }
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }
        public FunctionDestinationOption Option
        {
            get
            {
                return m_option;
            }
        }
        public bool IgnoreRegular
        {
            get
            {
                return m_ignoreRegular;
            }
        }
        public FunctionEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                       int destinationRoutingId,
                                       bool state,
                                       NetworkFunctionId functionId,
                                       string displayName,
                                       FunctionDestinationOption option,
                                       bool ignoreRegular )
        : base( eventRoutingId, destinationRoutingId, state )
        {
            // A null functionId is accepted: the five identity fields then keep their initial
            // values instead of the constructor throwing.
            if ( functionId != null )
            {
                m_name = functionId.Name;
                m_regularity = functionId.Regularity;
                m_regular = functionId.Regular;
                m_index = functionId.Index;
                m_location = functionId.Location;
            }
            m_displayName = displayName;
            m_option = option;
            m_ignoreRegular = ignoreRegular;
        }

        /// <summary>
        /// Mirrors the other constructor, adding isEnabled for the base; the null check on
        /// functionId works the same way.
        /// </summary>
        public FunctionEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                       int destinationRoutingId,
                                       bool isEnabled,
                                       bool state,
                                       NetworkFunctionId functionId,
                                       string displayName,
                                       FunctionDestinationOption option,
                                       bool ignoreRegular )
        : base( eventRoutingId, destinationRoutingId, isEnabled, state )
        {
            if ( functionId != null )
            {
                m_name = functionId.Name;
                m_regularity = functionId.Regularity;
                m_regular = functionId.Regular;
                m_index = functionId.Index;
                m_location = functionId.Location;
            }
            m_displayName = displayName;
            m_option = option;
            m_ignoreRegular = ignoreRegular;
        }
        // For serialization
        public FunctionEventDestinationSettingsValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Settings for a GPI output destination: which output action to perform and whether the output
    /// sense is inverted. The two fields are not readonly, but nothing in the class writes them
    /// after construction and the properties expose no setters.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class GpiEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember( 1 )]
        private GpiOutputAction m_action;
        [DataMember]
        [ProtoMember( 2 )]
        private bool m_inverted;
        public override string SettingsClassName
        {
            get
            {
                return "GpiEventDestinationSettings";
            }
        }
        public GpiOutputAction Action
        {
            get
            {
                return m_action;
            }
        }
        public bool Inverted
        {
            get
            {
                return m_inverted;
            }
        }
        /// <summary>
        /// Neither constructor passes a creation type, so CreationType is
        /// ModuleCreationType.Unknown for GPI settings built here.
        /// </summary>
        public GpiEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                  int destinationRoutingId,
                                  bool state,
                                  GpiOutputAction action,
                                  bool inverted )
        : base( eventRoutingId, destinationRoutingId, state )
        {
            m_action = action;
            m_inverted = inverted;
        }

        public GpiEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                  int destinationRoutingId,
                                  bool isEnabled,
                                  bool state,
                                  GpiOutputAction action,
                                  bool inverted )
        : base( eventRoutingId, destinationRoutingId, isEnabled, state )
        {
            m_action = action;
            m_inverted = inverted;
        }
        // For serialization
        public GpiEventDestinationSettingsValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Settings for a MIDI destination: the message to send and whether it goes to every channel
    /// rather than only the one in the message. Unlike the fader, function and GPI settings, these
    /// constructors accept a creation type and forward it to the base.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class MidiEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember( 1 )]
        private readonly MidiMessage m_message;
        [DataMember]
        [ProtoMember( 2 )]
        private readonly bool m_sendToAllChannels;
        public override string SettingsClassName
        {
            get
            {
                return "MidiEventDestinationSettings";
            }
        }
        public MidiMessage Message
        {
            get
            {
                return m_message;
            }
        }
        public bool SendToAllChannels
        {
            get
            {
                return m_sendToAllChannels;
            }
        }

        /// <summary>
        /// creationType is optional and defaults to Unknown; IsEnabled stays false with this
        /// overload.
        /// </summary>
        public MidiEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                    int destinationRoutingId,
                                    bool state,
                                    MidiMessage message,
                                    bool sendToAllChannels,
                                    ModuleCreationType creationType = ModuleCreationType.Unknown )
        : base( eventRoutingId, destinationRoutingId, state, creationType )
        {
            m_message = message;
            m_sendToAllChannels = sendToAllChannels;
        }

        /// <summary>
        /// Forwards both isEnabled and creationType, so this is the overload to use when either
        /// must be set.
        /// </summary>
        public MidiEventDestinationSettingsValueEventArgs( int eventRoutingId,
                                    int destinationRoutingId,
                                    bool isEnabled,
                                    bool state,
                                    MidiMessage message,
                                    bool sendToAllChannels,
                                    ModuleCreationType creationType = ModuleCreationType.Unknown )
        : base( eventRoutingId, destinationRoutingId, isEnabled, state, creationType )
        {
            m_message = message;
            m_sendToAllChannels = sendToAllChannels;
        }
        // For serialization
        public MidiEventDestinationSettingsValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Wraps a list of cue actions so the whole collection travels as one message.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventCueActionListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<EventCueActionValueEventArgs> m_cueActionList;

        /// <summary>
        /// Returns false because the class hands out its inner list, which callers can change after
        /// construction.
        /// </summary>
        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }

        public List<EventCueActionValueEventArgs> CueActionList
        {
            get
            {
                return m_cueActionList;
            }
        }

        /// <summary>
        /// Stores the caller's list reference, not a copy, so later changes to that list show
        /// through CueActionList; a null argument is stored as null.
        /// </summary>
        public EventCueActionListValueEventArgs( List<EventCueActionValueEventArgs> cueActionList ) : base()
        {
            m_cueActionList = cueActionList;
        }

        // For serialization
        public EventCueActionListValueEventArgs() : base()
        {
            // Starts with an empty list, so a deserializer that runs this constructor and finds no
            // entries still leaves a non-null list.
            m_cueActionList = new List<EventCueActionValueEventArgs>();
        }
    }    

    /// <summary>
    /// Points at one action of a cue: the event, the module inside it and the cue are given by
    /// unique ids, and ActionIndex selects the action within that cue.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventCueActionValueEventArgs : ValueEventArgs
    {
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
        private int m_actionIndex;

        public int EventUniqueId
        {
            get
            {
                return m_eventUniqueId;
            }
        }

        public int EventModuleUniqueId
        {
            get
            {
                return m_eventModuleUniqueId;
            }
        }

        public int CueUniqueId
        {
            get
            {
                return m_cueUniqueId;
            }
        }

        public int ActionIndex
        {
            get
            {
                return m_actionIndex;
            }
        }

        public EventCueActionValueEventArgs( int eventUniqueId,
            int eventModuleUniqueId,
            int cueUniqueId,
            int actionIndex )
        : base()
        {
            m_eventUniqueId = eventUniqueId;
            m_eventModuleUniqueId = eventModuleUniqueId;
            m_cueUniqueId = cueUniqueId;
            m_actionIndex = actionIndex;
        }

        // For serialization
        public EventCueActionValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Describes one destination of an event: its unique id, destination type, enabled flag and its
    /// settings.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventDestinationValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_uniqueId;
        [DataMember]
        [ProtoMember(2)]
        private EventDestinationType m_type;
        [DataMember]
        [ProtoMember(3)]
        private bool m_isEnabled;
        /// <summary>
        /// Declared as the abstract settings base, so the concrete settings subtype is restored
        /// through the KnownType and ProtoInclude entries on that base; only subclasses registered
        /// there round-trip.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        private EventDestinationSettingsValueEventArgs m_settings;

        public int UniqueId
        {
            get
            {
                return m_uniqueId;
            }
        }

        public EventDestinationType Type
        {
            get
            {
                return m_type;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
        }

        public EventDestinationSettingsValueEventArgs Settings
        {
            get
            {
                return m_settings;
            }
        }

        /// <summary>
        /// Type and settings are stored as given; nothing here checks that the settings subclass
        /// matches the destination type, or that settings is not null.
        /// </summary>
        public EventDestinationValueEventArgs( int uniqueId,
                        EventDestinationType type,
                        bool isEnabled,
                        EventDestinationSettingsValueEventArgs settings )
        : base()
        {
            m_uniqueId = uniqueId;
            m_type = type;
            m_isEnabled = isEnabled;
            m_settings = settings;
        }

        // For serialization
        public EventDestinationValueEventArgs() : base()
        {
        }        
    }    

    /// <summary>
    /// Describes an event that can be linked to: the event, module and cue unique ids, the event
    /// name, the module index, and the scene name and cue number used to show it.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventLinkableEventArgs : ValueEventArgs
    {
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

        public int EventUniqueId
        {
            get
            {
                return m_eventUniqueId;
            }
        }

        public int EventModuleUniqueId
        {
            get
            {
                return m_eventModuleUniqueId;
            }
        }

        public int CueUniqueId
        {
            get
            {
                return m_cueUniqueId;
            }
        }

        public string EventName
        {
            get
            {
                return m_eventName;
            }
        }

        public int EventModuleIndex
        {
            get
            {
                return m_eventModuleIndex;
            }
        }

        public string SceneName
        {
            get
            {
                return m_sceneName;
            }
        }

        public string CueNumber
        {
            get
            {
                return m_cueNumber;
            }
        }

        /// <summary>
        /// The cueName argument is stored as the scene name and read back through SceneName, while
        /// eventId, eventModuleId and cueId fill the three unique id fields.
        /// </summary>
        public EventLinkableEventArgs( int eventId,
                int eventModuleId,
                int cueId,
                string eventName,
                int eventModuleIndex,
                string cueName,
                string cueNumber )
        : base()
        {
            m_eventUniqueId = eventId;
            m_eventModuleUniqueId = eventModuleId;
            m_cueUniqueId = cueId;
            m_eventName = eventName;
            m_eventModuleIndex = eventModuleIndex;
            m_sceneName = cueName;
            m_cueNumber = cueNumber;
        }

        // For serialization
        public EventLinkableEventArgs() : base()
        {
        }

        /// <summary>
        /// Appends the event and cue details after the base text. Example: event id 5 named
        /// "Intro", cue id 9, cue number "2.1", scene "Open" adds " Event Id 5 Name Intro Cue Id 9
        /// Scene Number 2.1 Name Open". EventModuleUniqueId and EventModuleIndex are not included.
        /// </summary>
        public override string ToString( )
        {
            StringBuilder resultString = new StringBuilder( base.ToString() );
            resultString.Append( " Event Id " );
            resultString.Append( EventUniqueId );
            resultString.Append( " Name " );
            resultString.Append( EventName );
            resultString.Append( " Cue Id " );
            resultString.Append( CueUniqueId );
            resultString.Append( " Scene Number " );
            resultString.Append( CueNumber );
            resultString.Append( " Name " );
            resultString.Append( SceneName );
            return resultString.ToString();
        }
    }    

    /// <summary>
    /// Wraps a list of events so the whole collection can be sent as one message.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<EventValueEventArgs> m_eventList;

        /// <summary>
        /// Reports false because the list it wraps can still be changed through EventList.
        /// </summary>
        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }

        /// <summary>
        /// The argument is named cueList but holds events; the reference is stored as is, without
        /// copying.
        /// </summary>
        public EventListValueEventArgs( List<EventValueEventArgs> cueList ) : base()
        {
            m_eventList = cueList;
        }

        // For serialization
        public EventListValueEventArgs() : base()
        {
            // Gives deserialized instances an empty list instead of null when no events were
            // written.
            m_eventList = new List<EventValueEventArgs>();
        }
        
        public List<EventValueEventArgs> EventList
        {
            get
            {
                return m_eventList;
            }
        }
    }    

    /// <summary>
    /// Carries a list of module paths in one message; like the other list wrappers, it exposes the
    /// list by reference.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventModulePathListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<EventModulePathValueEventArgs> m_modulePathList;

        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }

        public List<EventModulePathValueEventArgs> ModulePathList
        {
            get
            {
                return m_modulePathList;
            }
        }

        /// <summary>
        /// Keeps the caller's list itself, so the caller and this object share one list.
        /// </summary>
        public EventModulePathListValueEventArgs( List<EventModulePathValueEventArgs> modulePathList ) : base()
        {
            m_modulePathList = modulePathList;
        }

        // For serialization
        public EventModulePathListValueEventArgs() : base()
        {
            // Empty list for the deserialization path, so ModulePathList is not null when nothing
            // was sent.
            m_modulePathList = new List<EventModulePathValueEventArgs>();
        }
    }    

    /// <summary>
    /// Locates a path for one module of one event: an assigner regularity and regular number, and a
    /// control index within that path.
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

        public int EventUniqueId
        {
            get
            {
                return m_eventUniqueId;
            }
        }

        public int ModuleUniqueId
        {
            get
            {
                return m_moduleUniqueId;
            }
        }

        public AssignerRegularity PathRegularity
        {
            get
            {
                return m_pathRegularity;
            }
        }

        public int PathRegular
        {
            get
            {
                return m_pathRegular;
            }
        }

        public int PathControlIndex
        {
            get
            {
                return m_pathControlIndex;
            }
        }

        /// <summary>
        /// This shorter overload always sets the control index to 0, so paths built without one
        /// point at the first control.
        /// </summary>
        public EventModulePathValueEventArgs( int eventUniqueId,
                    int moduleUniqueId,
                    AssignerRegularity pathRegularity,
                    int pathRegular )
        : base()
        {
            m_eventUniqueId = eventUniqueId;
            m_moduleUniqueId = moduleUniqueId;
            m_pathRegularity = pathRegularity;
            m_pathRegular = pathRegular;
            m_pathControlIndex = 0;
        }

        /// <summary>
        /// Runs the four-argument constructor first, which sets the index to 0, then replaces it
        /// with the given value.
        /// </summary>
        public EventModulePathValueEventArgs( int eventUniqueId,
                    int moduleUniqueId,
                    AssignerRegularity pathRegularity,
                    int pathRegular,
                    int pathControlIndex )
        : this( eventUniqueId, moduleUniqueId, pathRegularity, pathRegular )
        {
            m_pathControlIndex = pathControlIndex;
        }

        // For serialization
        public EventModulePathValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Common base for source and destination settings. It holds the routing ids of the event and
    /// the module, the creation type, a state flag and an enabled flag. Source settings use
    /// ProtoInclude tag 100 and destination settings tag 101; both tags share this message's
    /// numbering with members 1 to 5, so new members here must avoid them.
    /// </summary>
    [DataContract]
    [KnownType( typeof( EventSourceSettingsValueEventArgs ) )]
    [KnownType( typeof( EventDestinationSettingsValueEventArgs ) )]
    [ProtoContract]
    [ProtoInclude( 100, typeof( EventSourceSettingsValueEventArgs ) )]
    [ProtoInclude( 101, typeof( EventDestinationSettingsValueEventArgs ) )]
    public abstract class EventModuleSettingsValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember( 1 )]
        private int m_eventRoutingId;
        /// <summary>
        /// Protected rather than private, so subclasses can reach the module routing id and
        /// creation type directly.
        /// </summary>
        [DataMember]
        [ProtoMember( 2 )]
        protected int m_moduleRoutingId;
        [DataMember]
        [ProtoMember( 3 )]
        protected ModuleCreationType m_creationType;
        [DataMember]
        [ProtoMember( 4 )]
        private bool m_state;
        [DataMember]
        [ProtoMember( 5 )]
        private bool m_isEnabled;
        /// <summary>
        /// Instance members only, so each settings subclass reports its name through this abstract
        /// property.
        /// </summary>
        public abstract string SettingsClassName
        {
            // Can't do a static method
            get;
        }

        public int EventRoutingId
        {
            get
            {
                return m_eventRoutingId;
            }
        }

        public int ModuleRoutingId
        {
            get
            {
                return m_moduleRoutingId;
            }
        }

        public ModuleCreationType CreationType
        {
            get
            {
                return m_creationType;
            }
        }

        public bool State
        {
            get
            {
                return m_state;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
        }

        /// <summary>
        /// Runs the four-argument constructor first, then sets isEnabled. For example, (1, 2, true,
        /// false, Unknown) yields EventRoutingId 1, ModuleRoutingId 2, IsEnabled true and State
        /// false.
        /// </summary>
        protected EventModuleSettingsValueEventArgs(int eventRoutingId,
                                  int moduleRoutingId,
                                  bool isEnabled,
                                  bool state,
                                  ModuleCreationType creationType)
        : this(eventRoutingId, moduleRoutingId, state, creationType)
        {
            m_isEnabled = isEnabled;
        }

        /// <summary>
        /// Sets every field except m_isEnabled, which therefore stays false unless the
        /// five-argument overload is used.
        /// </summary>
        protected EventModuleSettingsValueEventArgs(int eventRoutingId,
                                  int moduleRoutingId,
                                  bool state,
                                  ModuleCreationType creationType)
        : base()
        {
            m_eventRoutingId = eventRoutingId;
            m_moduleRoutingId = moduleRoutingId;
            m_state = state;
            m_creationType = creationType;
        }

        // For serialization
        public EventModuleSettingsValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// On/off state of an event as a whole. It is concrete, so it can be sent on its own, and
    /// through ProtoInclude 100 it also serves as the base for per-module states. A list typed as
    /// this class can therefore mix event states and module states.
    /// </summary>
    [DataContract]
    [KnownType(typeof(EventModuleStateValueEventArgs))]
    [ProtoContract]
    [ProtoInclude( 100, typeof( EventModuleStateValueEventArgs ) )]
    public class EventStateValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_eventUniqueId;

        /// <summary>
        /// Tags 1 and 2 here and tag 1 in the module-state subclass sit in separate nested
        /// messages, so they do not collide.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private bool m_state;

        public int EventUniqueId
        {
            get
            {
                return m_eventUniqueId;
            }
        }

        public bool State
        {
            get
            {
                return m_state;
            }
        }

        public EventStateValueEventArgs( int uniqueId, bool state )
        : base()
        {
            m_eventUniqueId = uniqueId;
            m_state = state;
        }

        // For serialization
        public EventStateValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Adds the module's unique id to an event state. The source and destination subclasses add no
    /// fields, so which subclass is used is the only thing that tells a source state from a
    /// destination state.
    /// </summary>
    [DataContract]
    [KnownType( typeof( EventSourceStateValueEventArgs ) )]
    [KnownType( typeof( EventDestinationStateValueEventArgs ) )]
    [ProtoContract]
    [ProtoInclude( 100, typeof( EventSourceStateValueEventArgs ) )]
    [ProtoInclude( 101, typeof( EventDestinationStateValueEventArgs ) )]
    public abstract class EventModuleStateValueEventArgs : EventStateValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_moduleUniqueId;

        public int ModuleUniqueId
        {
            get
            {
                return m_moduleUniqueId;
            }
        }
        
        /// <summary>
        /// Passes the event id and state up to the event-state base and keeps only the module id
        /// here.
        /// </summary>
        protected EventModuleStateValueEventArgs( int eventUniqueId, int moduleUniqueId, bool state ) : base( eventUniqueId, state )
        {
            m_moduleUniqueId = moduleUniqueId;
        }

        // For serialization
        protected EventModuleStateValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// State of one source module of an event; it adds no data, and its type alone marks the state
    /// as belonging to a source.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventSourceStateValueEventArgs : EventModuleStateValueEventArgs
    {
        /// <summary>
        /// Forwards all three values unchanged to the module-state base.
        /// </summary>
        public EventSourceStateValueEventArgs(int eventUniqueId, int moduleUniqueId, bool state) : base(eventUniqueId, moduleUniqueId, state)
        {
        }

        // For serialization
        public EventSourceStateValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// State of one destination module of an event; as with the source variant, the class type is
    /// the only difference.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventDestinationStateValueEventArgs : EventModuleStateValueEventArgs
    {
        public EventDestinationStateValueEventArgs( int eventUniqueId, int moduleUniqueId, bool state )
            : base( eventUniqueId, moduleUniqueId, state )
        {
        }

        // For serialization
        public EventDestinationStateValueEventArgs()
            : base()
        {
        }
    }    

    /// <summary>
    /// Describes one source of an event: unique id, source type, enabled and ignored flags, whether
    /// the source can be a tally, and its settings.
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
        [DataMember]
        [ProtoMember(3)]
        private bool m_isEnabled;
        [DataMember]
        [ProtoMember(4)]
        private bool m_isIgnored;
        [DataMember]
        [ProtoMember(5)]
        private bool m_eventSourceCanBeTally;
        /// <summary>
        /// Typed as EventSourceSettingsValueEventArgs, so the concrete source settings subtype must
        /// be registered on that type to survive serialization.
        /// </summary>
        [DataMember]
        [ProtoMember(6)]
        private EventSourceSettingsValueEventArgs m_settings;

        public int UniqueId
        {
            get
            {
                return m_uniqueId;
            }
        }

        public EventSourceType Type
        {
            get
            {
                return m_type;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return m_isEnabled;
            }
        }

        public bool IsIgnored
        {
            get
            {
                return m_isIgnored;
            }
        }

        public bool EventSourceCanBeTally
        {
            get
            {
                return m_eventSourceCanBeTally;
            }
        }

        public EventSourceSettingsValueEventArgs Settings
        {
            get
            {
                return m_settings;
            }
        }

        /// <summary>
        /// All six values are stored as given; nothing checks that the settings match the source
        /// type or that settings is not null.
        /// </summary>
        public EventSourceValueEventArgs( int uniqueId,
                EventSourceType type,
                bool isEnabled,
                bool isIgnored,
                bool eventSourceCanBeTally,
                EventSourceSettingsValueEventArgs settings )
        : base()
        {
            m_uniqueId = uniqueId;
            m_type = type;
            m_isEnabled = isEnabled;
            m_isIgnored = isIgnored;
            m_eventSourceCanBeTally = eventSourceCanBeTally;
            m_settings = settings;
        }

        // For serialization
        public EventSourceValueEventArgs() : base()
        {
        }
    }    

    /// <summary>
    /// Carries a list of event states in one message; the entries can be plain event states or
    /// source and destination module states.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class EventStateListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember( 1 )]
        private List<EventStateValueEventArgs> m_states;

        /// <summary>
        /// Returns false because States hands out the inner list, which can change after
        /// construction.
        /// </summary>
        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }
        public List<EventStateValueEventArgs> States
        {
            get
            {
                return m_states;
            }
        }
        /// <summary>
        /// Keeps the passed list reference, so the caller and this object share one list; null is
        /// kept as null.
        /// </summary>
        public EventStateListValueEventArgs( List<EventStateValueEventArgs> stateList ) : base()
        {
            m_states = stateList;
        }
        // For Serialisation
        public EventStateListValueEventArgs() : base()
        {
            // Starts empty, so a deserializer that runs this constructor and reads no entries
            // still leaves States non-null.
            m_states = new List<EventStateValueEventArgs>();
        }
    }    
}
