/*
 * Settings for a user key event source: a single UserKeyAction, tagged 1 in the subtype's own
 * protobuf message. SettingsClassName returns a fixed class name string. Both constructors pass
 * switchFollowsEventTally by name, so creationType stays Unknown. Path control settings reuse the
 * same UserKeyAction type for their action.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class UserKeyEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {
        #region Properties
        [DataMember]
        [ProtoMember(1)]
        UserKeyAction m_action;

        public override string SettingsClassName => "UserKeyEventSourceSettings";

        public UserKeyAction Action => m_action;

        #endregion Properties

        /// <summary>
        /// Short form: besides state, only switchFollowsEventTally reaches the base, so isEnabled
        /// is not set and sourceStatusIsIgnored and sourceIsEventTally stay false.
        /// </summary>
        public UserKeyEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state,
                                                         UserKeyAction action, bool switchFollowsEventTally ) : base( eventRoutingId,
                                                                                                     sourceRoutingId,
                                                                                                     state,
                                                                                                     switchFollowsEventTally: switchFollowsEventTally ) {
            m_action = action;
        }

        /// <summary>
        /// Forwards isEnabled, sourceStatusIsIgnored and switchFollowsEventTally;
        /// sourceIsEventTally is not a parameter here and stays false.
        /// </summary>
        public UserKeyEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state,
                                                         UserKeyAction action, bool sourceStatusIsIgnored, bool switchFollowsEventTally ) : base( eventRoutingId,
                                                                                                     sourceRoutingId,
                                                                                                     isEnabled,
                                                                                                     state,
                                                                                                     sourceStatusIsIgnored: sourceStatusIsIgnored,
                                                                                                     switchFollowsEventTally: switchFollowsEventTally ) {
            m_action = action;
        }

        /// <summary>
        /// Parameterless constructor for serializers, with the action at its type default.
        /// </summary>
        public UserKeyEventSourceSettingsValueEventArgs() {}
    }
}
