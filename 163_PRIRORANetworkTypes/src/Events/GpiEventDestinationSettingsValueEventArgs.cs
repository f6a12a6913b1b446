/*
 * Settings of a destination that drives a GPI output: the output action to perform and whether it
 * is inverted, on top of the base routing ids, enabled flag and state. Creation type is always
 * Unknown, and SettingsClassName is a constant that is not part of the serialized data.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using Display = PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class GpiEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private GpiOutputAction m_action;

        [DataMember]
        [ProtoMember(2)]
        private bool m_inverted;

        /// <summary>
        /// Both values are stored as given; no check ties the action to the inverted flag.
        /// </summary>
        public GpiEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId,
            bool isEnabled, bool state,
            GpiOutputAction action,
            bool inverted) : base(eventRoutingId, destinationRoutingId, isEnabled, state, Display.ModuleCreationType.Unknown)
        {
            m_action = action;
            m_inverted = inverted;
        }

        public GpiEventDestinationSettingsValueEventArgs()
        {
        }

        public override string SettingsClassName
        {
            get
            {
                return "GpiEventDestinationSettings";
            }
        }

        public GpiOutputAction Action
        {
            get
            {
                return m_action;
            }
        }

        public bool Inverted
        {
            get
            {
                return m_inverted;
            }
        }
    }
}
