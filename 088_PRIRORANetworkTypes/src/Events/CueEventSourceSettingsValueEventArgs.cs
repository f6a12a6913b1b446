/*
 * Event source settings for a cue. It adds the cue's unique id and an output action index to the
 * common source settings, and SettingsClassName returns a fixed settings class name.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class CueEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {
        #region Properties
        [DataMember]
        [ProtoMember( 1 )]
        int m_cueUniqueId;

        public override string SettingsClassName => "CueEventSourceSettings";

        public int CueUniqueId => m_cueUniqueId;

        [DataMember]
        [ProtoMember( 2 )]
        int m_outputActionIndex;

        public int OutputActionIndex => m_outputActionIndex;

        #endregion Properties

        /// <summary>
        /// Short form: it does not take isEnabled, and sourceStatusIsIgnored, sourceIsEventTally
        /// and switchFollowsEventTally keep their default false.
        /// </summary>
        public CueEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state, int cueUniqueId,
                                                     int outputActionIndex ) : base( eventRoutingId,
                                                                                     sourceRoutingId,
                                                                                     state ) {
            m_cueUniqueId = cueUniqueId;
            m_outputActionIndex = outputActionIndex;
        }

        /// <summary>
        /// Passes ModuleCreationType.Unknown explicitly so that sourceStatusIsIgnored lands in its
        /// optional slot. sourceIsEventTally and switchFollowsEventTally stay false.
        /// </summary>
        public CueEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state,
                                                     int cueUniqueId, int outputActionIndex, bool sourceStatusIsIgnored ) :
            base( eventRoutingId, sourceRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored ) {
            m_cueUniqueId = cueUniqueId;
            m_outputActionIndex = outputActionIndex;
        }

        /// <summary>
        /// Parameterless constructor used to create an empty instance for serializers.
        /// </summary>
        public CueEventSourceSettingsValueEventArgs() {}
    }
}
