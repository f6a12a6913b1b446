/*
 * Holds the settings of a destination that points at a cue by its unique id and an input action
 * index, alongside the base routing ids, enabled flag and state. Protobuf numbers 1 and 2 belong
 * to this subtype's own nested message, so they do not clash with the base's members.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using Display = PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class CueEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private int m_cueUniqueId;

        [DataMember]
        [ProtoMember(2)]
        private int m_inputActionIndex;

        /// <summary>
        /// Creation type is always passed to the base as Unknown.
        /// </summary>
        public CueEventDestinationSettingsValueEventArgs(int eventRoutingId, int destinationRoutingId,
            bool isEnabled, bool state,
            int cueUniqueId, int inputActionIndex) : base(eventRoutingId, destinationRoutingId, isEnabled, state, Display.ModuleCreationType.Unknown)
        {
            m_cueUniqueId = cueUniqueId;
            m_inputActionIndex = inputActionIndex;
        }

        public CueEventDestinationSettingsValueEventArgs()
        {
        }

        public override string SettingsClassName
        {
            get
            {
                return "CueEventDestinationSettings";
            }
        }

        public int CueUniqueId
        {
            get
            {
                return m_cueUniqueId;
            }
        }

        public int InputActionIndex
        {
            get
            {
                return m_inputActionIndex;
            }
        }
    }
}
