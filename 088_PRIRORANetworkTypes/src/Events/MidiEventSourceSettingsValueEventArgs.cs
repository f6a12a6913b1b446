/*
 * Settings for a MIDI event source: the MidiMessage to match and two flags, named for responding
 * on all channels and for pulse firing. SettingsClassName returns a fixed class name string. This
 * is the only source type here whose constructors let the caller choose the ModuleCreationType
 * passed to the base.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.MidiLib;

namespace PRIRORA.NetworkTypes.Events {

    [DataContract]
    [ProtoContract]
    public class MidiEventSourceSettingsValueEventArgs : EventSourceSettingsValueEventArgs {
        #region Properties
        [DataMember]
        [ProtoMember( 1 )]
        readonly MidiMessage m_message;

        [DataMember]
        [ProtoMember( 2 )]
        readonly bool m_respondToAllChannels;

        [DataMember]
        [ProtoMember( 3 )]
        readonly bool m_pulseFire;

        public override string SettingsClassName => "MidiEventSourceSettings";

        public MidiMessage Message => m_message;

        public bool RespondToAllChannels => m_respondToAllChannels;

        public bool PulseFire => m_pulseFire;

        #endregion Properties

        /// <summary>
        /// Unlike the other short constructors, this one forwards creationType, which defaults to
        /// Unknown. The source status and tally flags stay false.
        /// </summary>
        public MidiEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool state,
                                                      MidiMessage message, bool respondToAllChannels, bool pulseFire,
                                                      ModuleCreationType creationType = ModuleCreationType.Unknown ) :
            base( eventRoutingId,
                  sourceRoutingId,
                  state,
                  creationType ) {
            m_message = message;
            m_respondToAllChannels = respondToAllChannels;
            m_pulseFire = pulseFire;
        }

        /// <summary>
        /// creationType is required here and comes last, after the two flags it precedes in the
        /// base call. switchFollowsEventTally is not passed and stays false.
        /// </summary>
        public MidiEventSourceSettingsValueEventArgs( int eventRoutingId, int sourceRoutingId, bool isEnabled, bool state,
                                                      MidiMessage message, bool respondToAllChannels, bool pulseFire,
                                                      bool sourceStatusIsIgnored, bool sourceIsEventTally,
                                                      ModuleCreationType creationType ) :
            base( eventRoutingId,
                  sourceRoutingId,
                  isEnabled,
                  state,
                  creationType,
                  sourceStatusIsIgnored,
                  sourceIsEventTally ) {
            m_message = message;
            m_respondToAllChannels = respondToAllChannels;
            m_pulseFire = pulseFire;
        }

        /// <summary>
        /// Parameterless constructor for serializers; m_message keeps its type default.
        /// </summary>
        public MidiEventSourceSettingsValueEventArgs() {}
    }
}
