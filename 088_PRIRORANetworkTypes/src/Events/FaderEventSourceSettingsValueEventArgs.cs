/*
 * Carries the settings of a fader event source as seven readonly fields, tagged 1 to 7 in the
 * subtype's own protobuf message. Each field is set once by a constructor and read back through a
 * plain getter. The short constructor leaves the source status and tally flags false. The long
 * constructor passes ModuleCreationType.Unknown so that sourceStatusIsIgnored reaches its slot in
 * the base. SettingsClassName returns a fixed class name string for this kind of source, and the
 * parameterless constructor leaves every field at its type default.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class FaderEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {
        #region Public Properties
        [DataMember]
        [ProtoMember( 1 )]
        readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember( 2 )]
        readonly int m_regular;

        [DataMember]
        [ProtoMember( 3 )]
        readonly bool m_ignoreRegular;

        [DataMember]
        [ProtoMember( 4 )]
        readonly int m_faderIndex;

        [DataMember]
        [ProtoMember( 5 )]
        readonly bool m_ignoreMute;

        /// <summary>
        /// Serialized by both serializers.
        /// </summary>
        [DataMember]
        [ProtoMember( 6 )]
        readonly double m_triggerGainValue;

        /// <summary>
        /// Serialized by both serializers.
        /// </summary>
        [DataMember]
        [ProtoMember( 7 )]
        readonly bool m_triggerGainAbove;

        public override string SettingsClassName => "FaderEventSourceSettings";

        public AssignerRegularity Regularity => m_regularity;

        public int Regular => m_regular;

        public bool IgnoreRegular => m_ignoreRegular;

        public int FaderIndex => m_faderIndex;

        public bool IgnoreMute => m_ignoreMute;

        public double TriggerGainValue => m_triggerGainValue;

        public bool TriggerGainAbove => m_triggerGainAbove;

        #endregion Public Properties

        /// <summary>
        /// moduleRoutingId takes the same base position that the other source types fill with
        /// sourceRoutingId. isEnabled is not taken, and every base flag except state keeps its
        /// default.
        /// </summary>
        public FaderEventSourceSettingsValueEventArgs( int eventRoutingId, int moduleRoutingId, bool state,
                                                       AssignerRegularity regularity, int regular, bool ignoreRegular,
                                                       int faderIndex, bool ignoreMute, double triggerGainValue,
                                                       bool triggerGainAbove ) : base( eventRoutingId,
                                                                                       moduleRoutingId,
                                                                                       state ) {
            m_regularity = regularity;
            m_regular = regular;
            m_ignoreRegular = ignoreRegular;
            m_faderIndex = faderIndex;
            m_ignoreMute = ignoreMute;
            m_triggerGainValue = triggerGainValue;
            m_triggerGainAbove = triggerGainAbove;
        }

        /// <summary>
        /// Same fields as the short form, plus isEnabled and sourceStatusIsIgnored forwarded to the
        /// base. sourceIsEventTally and switchFollowsEventTally remain false.
        /// </summary>
        public FaderEventSourceSettingsValueEventArgs( int eventRoutingId, int moduleRoutingId, bool isEnabled, bool state,
                                                       AssignerRegularity regularity, int regular, bool ignoreRegular,
                                                       int faderIndex, bool ignoreMute, double triggerGainValue,
                                                       bool triggerGainAbove, bool sourceStatusIsIgnored ) :
            base( eventRoutingId, moduleRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored ) {
            m_regularity = regularity;
            m_regular = regular;
            m_ignoreRegular = ignoreRegular;
            m_faderIndex = faderIndex;
            m_ignoreMute = ignoreMute;
            m_triggerGainValue = triggerGainValue;
            m_triggerGainAbove = triggerGainAbove;
        }

        /// <summary>
        /// Parameterless constructor for serializers; the readonly fields stay at their defaults
        /// until a serializer fills them.
        /// </summary>
        public FaderEventSourceSettingsValueEventArgs() {}
    }
}
