/*
 * Carries fader start source settings: regularity, regular, fader index and an ignore-mute flag.
 * These are readonly fields tagged 1 to 4 in the subtype's own protobuf message. It mirrors the
 * fader source type without the ignore-regular flag and the trigger gain fields. SettingsClassName
 * returns a fixed class name string.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class FaderStartEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {
        #region Public Properties
        [DataMember]
        [ProtoMember( 1 )]
        readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember( 2 )]
        readonly int m_regular;

        [DataMember]
        [ProtoMember( 3 )]
        readonly int m_faderIndex;

        [DataMember]
        [ProtoMember( 4 )]
        readonly bool m_ignoreMute;

        public override string SettingsClassName => "FaderStartEventSourceSettings";

        public AssignerRegularity Regularity => m_regularity;

        public int Regular => m_regular;

        public int FaderIndex => m_faderIndex;

        public bool IgnoreMute => m_ignoreMute;

        #endregion Public Properties

        /// <summary>
        /// Short form: it forwards only ids and state to the base, so isEnabled is not set and the
        /// source status and tally flags stay false.
        /// </summary>
        public FaderStartEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state,
                                                            AssignerRegularity regularity, int regular, int faderIndex,
                                                            bool ignoreMute ) : base( eventRoutingId,
                                                                                      sourceRoutingId,
                                                                                      state ) {
            m_regularity = regularity;
            m_regular = regular;
            m_faderIndex = faderIndex;
            m_ignoreMute = ignoreMute;
        }

        /// <summary>
        /// Passes ModuleCreationType.Unknown explicitly so sourceStatusIsIgnored reaches the base;
        /// sourceIsEventTally and switchFollowsEventTally stay false.
        /// </summary>
        public FaderStartEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state,
                                                            AssignerRegularity regularity, int regular, int faderIndex,
                                                            bool ignoreMute, bool sourceStatusIsIgnored ) :
            base( eventRoutingId, sourceRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored ) {
            m_regularity = regularity;
            m_regular = regular;
            m_faderIndex = faderIndex;
            m_ignoreMute = ignoreMute;
        }

        /// <summary>
        /// Parameterless constructor for serializers, with all fields at their defaults.
        /// </summary>
        public FaderStartEventSourceSettingsValueEventArgs() {}
    }
}
