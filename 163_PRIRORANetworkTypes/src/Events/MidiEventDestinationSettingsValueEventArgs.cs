/*
 * Settings of a destination that sends a MIDI message, with a flag to send it on all channels.
 * Unlike the other destination settings shown, its constructor lets the caller choose the creation
 * type, which defaults to Unknown.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using Display = PRIRORA.NetworkTypes.EventManagement.Display;


namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class MidiEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly PRIRORA.NetworkTypes.MidiLib.MidiMessage m_message;

        [DataMember]
        [ProtoMember(2)]
        private readonly bool m_sendToAllChannels;

        /// <summary>
        /// creationType flows unchanged to the module settings base, so a caller that omits it gets
        /// the same Unknown value the other destination kinds always pass.
        /// </summary>
        public MidiEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId,
            bool isEnabled, bool state,
            PRIRORA.NetworkTypes.MidiLib.MidiMessage message, bool sendToAllChannels, Display.ModuleCreationType creationType = Display.ModuleCreationType.Unknown) : base(eventRoutingId, destinationRoutingId, isEnabled, state,creationType)
        {
            m_message = message;
            m_sendToAllChannels = sendToAllChannels;
        }

        public MidiEventDestinationSettingsValueEventArgs()
        {
        }

        /// <summary>
        /// Constant name, not serialized.
        /// </summary>
        public override string SettingsClassName
        {
            get
            {
                return "MidiEventDestinationSettings";
            }
        }

        public PRIRORA.NetworkTypes.MidiLib.MidiMessage Message
        {
            get
            {
                return m_message;
            }
        }

        public bool SendToAllChannels
        {
            get
            {
                return m_sendToAllChannels;
            }
        }
    }
}
