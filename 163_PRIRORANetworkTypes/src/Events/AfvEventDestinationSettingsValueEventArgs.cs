/*
 * Carries the settings of one destination kind in the event routing data: a regularity, an integer
 * regular value and an inverted flag, on top of the routing ids, enabled flag and state kept by
 * the base. Each field is tagged for both protobuf-net and DataContract serialization, and the
 * parameterless constructor lets protobuf-net create an empty instance before it fills the fields.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using Display = PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class AfvEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly AssignerRegularity m_regularity;

        [ProtoMember(2)]
        [DataMember]
        private readonly int m_regular;

        [ProtoMember(3)]
        [DataMember]
        private bool m_inverted;

        /// <summary>
        /// Creation type is fixed to Unknown here, so callers cannot choose it.
        /// </summary>
        public AfvEventDestinationSettingsValueEventArgs(int eventRoutingId,
            int destinationRoutingId,
            bool isEnabled, bool state,
            AssignerRegularity regularity, int regular, bool inverted) : base(eventRoutingId, destinationRoutingId, isEnabled, state, Display.ModuleCreationType.Unknown)
        {
            m_regularity = regularity;
            m_regular = regular;
            m_inverted = inverted;
        }

        public AfvEventDestinationSettingsValueEventArgs()
        {
        }

        /// <summary>
        /// Fixed string rather than a serialized member, so constructed and deserialized instances
        /// report the same value.
        /// </summary>
        public override string SettingsClassName
        {
            get
            {
                return "AfvEventDestinationSettings";
            }
        }

        public AssignerRegularity Regularity
        {
            get
            {
                return m_regularity;
            }
        }

        public int Regular
        {
            get
            {
                return m_regular;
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
