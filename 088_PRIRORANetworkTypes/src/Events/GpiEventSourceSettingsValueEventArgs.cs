/*
 * Settings for a GPI event source: a GpiInputAction and an inverted flag, tagged 1 and 2 in the
 * subtype's own protobuf message. SettingsClassName returns a fixed class name string.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class GpiEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {
        #region Properties
        [DataMember]
        [ProtoMember( 1 )]
        GpiInputAction m_action;

        public override string SettingsClassName => "GpiEventSourceSettings";

        public GpiInputAction Action => m_action;

        [DataMember]
        [ProtoMember( 2 )]
        bool m_inverted;

        public bool Inverted => m_inverted;

        #endregion Properties

        /// <summary>
        /// Short form: it forwards ids and state only, so the base flags stay false and isEnabled
        /// is not set.
        /// </summary>
        public GpiEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state,
                                                     GpiInputAction action, bool inverted ) :
            base( eventRoutingId,
                  sourceRoutingId,
                  state) {
            m_action = action;
            m_inverted = inverted;
        }

        /// <summary>
        /// Named arguments skip creationType, which stays Unknown. switchFollowsEventTally is not
        /// passed and stays false.
        /// </summary>
        public GpiEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state,
                                                     GpiInputAction action, bool inverted,
                                                     bool sourceStatusIsIgnored, bool sourceIsEventTally ) :
            base( eventRoutingId,
                  sourceRoutingId,
                  isEnabled,
                  state,
                  sourceStatusIsIgnored: sourceStatusIsIgnored,
                  sourceIsEventTally: sourceIsEventTally ) {
            m_action = action;
            m_inverted = inverted;
        }

        /// <summary>
        /// Parameterless constructor for serializers.
        /// </summary>
        public GpiEventSourceSettingsValueEventArgs() {}
    }
}
