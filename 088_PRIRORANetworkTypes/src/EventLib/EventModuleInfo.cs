/*
 * Extends EventInfo with a module id. That id is tag 1 in the subtype's own protobuf message, so
 * it does not clash with the base's tag 1. Equality and ordering still come only from the
 * inherited event id.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.EventLib {

    [DataContract]
    [ProtoContract]
    public class EventModuleInfo : EventInfo {
      
        #region Public Properties
        [DataMember]
        [ProtoMember( 1 )]
        int m_eventModuleUniqueId;

        public int EventModuleUniqueId => m_eventModuleUniqueId;

        #endregion Public Properties
        

        private EventModuleInfo() {}

        public EventModuleInfo( int eventUniqueId, int eventModuleUniqueId ) : base( eventUniqueId ) {
            m_eventModuleUniqueId = eventModuleUniqueId;

        }
    }

}
