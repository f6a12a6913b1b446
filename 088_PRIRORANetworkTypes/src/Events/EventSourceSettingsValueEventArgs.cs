/*
 * Abstract base for every kind of event source settings value. It adds three tally and status
 * flags to the module settings of its base class. Each of the eight concrete source types is
 * registered twice: as a KnownType for the data-contract serializer and as a ProtoInclude with
 * tags 100 to 107 for protobuf. A new subclass needs both entries, and existing tags must keep
 * their numbers so that encoded data still maps to the same subtype.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events {
    [DataContract]
    [ProtoContract]
    [KnownType( typeof(CueEventSourceSettingsValueEventArgs) )]
    [KnownType( typeof(GpiEventSourceSettingsValueEventArgs) )]
    [KnownType( typeof(MidiEventSourceSettingsValueEventArgs) )]
    [KnownType( typeof(UserKeyEventSourceSettingsValueEventArgs) )]
    [KnownType( typeof(FunctionEventSourceSettingsValueEventArgs) )]
    [KnownType( typeof(FaderStartEventSourceSettingsValueEventArgs) )]
    [KnownType( typeof(PathControlEventSourceSettingsValueEventArgs) )]
    [KnownType( typeof(FaderEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 100,
                   typeof(CueEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 101,
                   typeof(GpiEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 102,
                   typeof(MidiEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 103,
                   typeof(UserKeyEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 104,
                   typeof(FunctionEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 105,
                   typeof(FaderStartEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 106,
                   typeof(PathControlEventSourceSettingsValueEventArgs) )]
    [ProtoInclude( 107,
                   typeof(FaderEventSourceSettingsValueEventArgs) )]
    public abstract class EventSourceSettingsValueEventArgs : EventModuleSettingsValueEventArgs {
        #region Properties
        /// <summary>
        /// Tag 3 is declared before tags 1 and 2. Protobuf matches fields by tag number, not by
        /// declaration order, so this order does not affect the wire format.
        /// </summary>
        [DataMember]
        [ProtoMember( 3 )]
        bool m_switchFollowsEventTally;

        [DataMember]
        [ProtoMember( 1 )]
        bool m_sourceStatusIsIgnored;

        [DataMember]
        [ProtoMember( 2 )]
        bool m_sourceIsEventTally;

        public bool SwitchFollowsEventTally => m_switchFollowsEventTally;

        public bool SourceStatusIsIgnored => m_sourceStatusIsIgnored;

        public bool SourceIsEventTally => m_sourceIsEventTally;

        #endregion Properties

        /// <summary>
        /// Short form: it sets only switchFollowsEventTally, so sourceStatusIsIgnored and
        /// sourceIsEventTally keep their default false. It calls the base overload without
        /// isEnabled, so the enabled state is left to that overload.
        /// </summary>
        protected EventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state,
                                                     ModuleCreationType creationType = ModuleCreationType.Unknown, bool switchFollowsEventTally = false ) :
            base( eventRoutingId,
                  sourceRoutingId,
                  state,
                  creationType ) {
            m_switchFollowsEventTally = switchFollowsEventTally;
        }

        /// <summary>
        /// Full form: subclasses that skip optional arguments by name, as the GPI, path control and
        /// user key types do, get creationType Unknown and false for every flag they leave out.
        /// </summary>
        protected EventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state,
                                                     ModuleCreationType creationType = ModuleCreationType.Unknown, bool sourceStatusIsIgnored = false,
                                                     bool sourceIsEventTally = false, bool switchFollowsEventTally = false ) :
            base( eventRoutingId,
                  sourceRoutingId,
                  isEnabled,
                  state,
                  creationType ) {
            m_sourceStatusIsIgnored = sourceStatusIsIgnored;
            m_sourceIsEventTally = sourceIsEventTally;
            m_switchFollowsEventTally = switchFollowsEventTally;
        }

        /// <summary>
        /// Parameterless constructor that leaves all three flags false for serializers.
        /// </summary>
        protected EventSourceSettingsValueEventArgs() {}
    }
}
