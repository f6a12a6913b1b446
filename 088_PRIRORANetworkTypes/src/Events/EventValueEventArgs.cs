/*
 * Describes one event as a value: its ids, name, type, trigger, enabled and state flags, its
 * source and destination lists, and which source and destination types it offers. All fourteen
 * fields are serialized by both serializers under tags 1 to 14. Both constructors start sources
 * and destinations as empty lists. The parameterless constructor also creates empty type lists,
 * while the full constructor stores the type lists it receives as they are.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class EventValueEventArgs : ValueEventArgs {
        /// <summary>
        /// Reports the value as not immutable because Sources and Destinations hand out the live
        /// lists, which can change after construction.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        #region Public Properties
        [DataMember]
        [ProtoMember( 1 )]
        int m_uniqueId;

        [DataMember]
        [ProtoMember( 2 )]
        int m_routingId;

        [DataMember]
        [ProtoMember( 3 )]
        string m_name;

        [DataMember]
        [ProtoMember( 4 )]
        EventType m_type;

        [DataMember]
        [ProtoMember( 5 )]
        List<EventSourceValueEventArgs> m_sources;

        [DataMember]
        [ProtoMember( 6 )]
        List<EventDestinationValueEventArgs> m_destinations;

        [DataMember]
        [ProtoMember( 7 )]
        bool m_canAlterSources;

        [DataMember]
        [ProtoMember( 8 )]
        bool m_canAlterDestinations;

        [DataMember]
        [ProtoMember( 9 )]
        List<EventSourceType> m_availableEventSourceTypes;

        [DataMember]
        [ProtoMember( 10 )]
        List<EventDestinationType> m_availableEventDestinationTypes;

        [DataMember]
        [ProtoMember( 11 )]
        EventTriggerType m_triggerType;

        [DataMember]
        [ProtoMember( 12 )]
        int m_eventTallySourceId;

        [DataMember]
        [ProtoMember( 13 )]
        bool m_isEnabled;

        [DataMember]
        [ProtoMember( 14 )]
        bool m_state;

        public int UniqueId => m_uniqueId;

        public int RoutingId => m_routingId;

        public string Name => m_name;

        public EventType Type => m_type;

        /// <summary>
        /// Returns the stored list itself, not a copy, so anything added through this property
        /// changes this instance.
        /// </summary>
        public List<EventSourceValueEventArgs> Sources => m_sources;

        public List<EventDestinationValueEventArgs> Destinations => m_destinations;

        public bool CanAlterSources => m_canAlterSources;

        public bool CanAlterDestinations => m_canAlterDestinations;

        /// <summary>
        /// Typed as IEnumerable but backed by the same list the constructor received, so later
        /// changes to that list show through here. If the constructor received null, this returns
        /// null.
        /// </summary>
        public IEnumerable<EventSourceType> AvailableEventSourceTypes => m_availableEventSourceTypes;

        public IEnumerable<EventDestinationType> AvailableEventDestinationTypes => m_availableEventDestinationTypes;

        public EventTriggerType TriggerType => m_triggerType;

        public int EventTallySourceId => m_eventTallySourceId;

        public bool IsEnabled => m_isEnabled;

        public bool State => m_state;
        #endregion Public Properties


        /// <summary>
        /// Sources and destinations are not parameters here; they start empty and can only be
        /// filled through the Sources and Destinations lists.
        /// </summary>
        public EventValueEventArgs( int uniqueId, int routingId, string name, EventType type, EventTriggerType triggerType,
                                    bool isEnabled, bool state, bool canAlterSources, bool canAlterDestinations,
                                    List<EventSourceType> availableEventSourceTypes, List<EventDestinationType> availableEventDestinationTypes,
                                    int eventTallySourceId ) : base() {
            m_uniqueId = uniqueId;
            m_routingId = routingId;
            m_name = name;
            m_type = type;
            m_triggerType = triggerType;
            m_isEnabled = isEnabled;
            m_state = state;
            m_sources = new List<EventSourceValueEventArgs>();
            m_destinations = new List<EventDestinationValueEventArgs>();
            m_canAlterSources = canAlterSources;
            m_canAlterDestinations = canAlterDestinations;
            m_availableEventSourceTypes = availableEventSourceTypes;
            m_availableEventDestinationTypes = availableEventDestinationTypes;
            m_eventTallySourceId = eventTallySourceId;
        }

        /// <summary>
        /// Gives all four lists an empty starting value when this constructor runs, so none of them
        /// is null.
        /// </summary>
        public EventValueEventArgs() {
            m_destinations = new List<EventDestinationValueEventArgs>();
            m_sources = new List<EventSourceValueEventArgs>();
            m_availableEventSourceTypes = new List<EventSourceType>();
            m_availableEventDestinationTypes = new List<EventDestinationType>();
        }
    }
}
