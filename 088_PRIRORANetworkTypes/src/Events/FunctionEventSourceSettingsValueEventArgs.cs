/*
 * Settings for a function event source. It does not keep a NetworkFunctionId object; it stores
 * that id's five parts as readonly fields tagged 1 to 5 and rebuilds an id from them whenever
 * FunctionId is read. It also holds a display name and an ignore-regular flag. Because the parts
 * are stored separately, adding a part to NetworkFunctionId also needs a new field here with an
 * unused tag.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class FunctionEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {
        #region Public Properties
        [DataMember]
        [ProtoMember( 1 )]
        readonly string m_name = "";

        [DataMember]
        [ProtoMember( 2 )]
        readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember( 3 )]
        readonly int m_regular;

        [DataMember]
        [ProtoMember( 4 )]
        readonly int m_index;

        [DataMember]
        [ProtoMember( 5 )]
        readonly AssignerFunctionLocation m_location;

        [DataMember]
        [ProtoMember( 6 )]
        readonly string m_displayName;

        [DataMember]
        [ProtoMember( 7 )]
        readonly bool m_ignoreRegular;

        public override string SettingsClassName => "FunctionEventSourceSettings";

        /// <summary>
        /// Creates a new NetworkFunctionId on every read, so two reads return separate objects
        /// built from the same parts.
        /// </summary>
        public NetworkFunctionId FunctionId =>
            new NetworkFunctionId( m_name, m_regularity, m_regular, m_index, m_location );

        public string DisplayName => m_displayName;

        public bool IgnoreRegular => m_ignoreRegular;

        #endregion Public Properties

        public FunctionEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state,
                                                          NetworkFunctionId functionId, string displayName,
                                                          bool ignoreRegular ) : base( eventRoutingId,
                                                                                       sourceRoutingId,
                                                                                       state ) {
            // A null functionId is accepted: the name stays empty, and regularity, regular, index
            // and location keep their type defaults.
            if( functionId != null ) {
                m_name = functionId.Name;
                m_regularity = functionId.Regularity;
                m_regular = functionId.Regular;
                m_index = functionId.Index;
                m_location = functionId.Location;
            }

            m_displayName = displayName;
            m_ignoreRegular = ignoreRegular;
        }

        /// <summary>
        /// Unlike the short form, this one forwards both sourceStatusIsIgnored and
        /// sourceIsEventTally to the base, with creationType fixed at Unknown.
        /// </summary>
        public FunctionEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state,
                                                          NetworkFunctionId functionId, string displayName,
                                                          bool ignoreRegular, bool sourceStatusIsIgnored, bool sourceIsEventTally ) :
            base( eventRoutingId, sourceRoutingId, isEnabled, state, PRIRORA.NetworkTypes.EventManagement.Display.ModuleCreationType.Unknown, sourceStatusIsIgnored, sourceIsEventTally ) {
            if( functionId != null ) {
                m_name = functionId.Name;
                m_regularity = functionId.Regularity;
                m_regular = functionId.Regular;
                m_index = functionId.Index;
                m_location = functionId.Location;
            }

            m_displayName = displayName;
            m_ignoreRegular = ignoreRegular;
        }

        /// <summary>
        /// Parameterless constructor for serializers; m_name starts empty through its initializer.
        /// </summary>
        public FunctionEventSourceSettingsValueEventArgs() {}
    }
}
