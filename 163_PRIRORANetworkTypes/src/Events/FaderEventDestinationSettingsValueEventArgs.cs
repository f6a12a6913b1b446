/*
 * Settings of a destination that drives a fader: the fader index, a gain value, an option, and a
 * regularity with its regular value plus a flag to ignore that regular value. All fields are
 * readonly and set only in the full constructor, so after creation only the deserializers that
 * fill the fields change them.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using Display = PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class FaderEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember(2)]
        private readonly int m_regular;

        /// <summary>
        /// Stored beside Regularity and Regular; this class does not clear or alter Regular when
        /// the flag is set.
        /// </summary>
        [ProtoMember(3)]
        [DataMember]
        private readonly bool m_ignoreRegular;

        [DataMember]
        [ProtoMember(4)]
        private readonly int m_faderIndex;

        /// <summary>
        /// Kept as a double with no range enforced here.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        private readonly double m_gainValue;

        [ProtoMember(6)]
        [DataMember]
        private readonly FaderDestinationOption m_option;

        /// <summary>
        /// The moduleRoutingId argument fills the base's destination routing id slot, and creation
        /// type is always Unknown.
        /// </summary>
        public FaderEventDestinationSettingsValueEventArgs(int eventRoutingId, int moduleRoutingId,
            bool isEnabled, bool state,
            AssignerRegularity regularity, int regular, bool ignoreRegular,
            int faderIndex, double gainValue, FaderDestinationOption option) : base(eventRoutingId, moduleRoutingId, isEnabled, state, Display.ModuleCreationType.Unknown)
        {
            m_regularity = regularity;
            m_regular = regular;
            m_ignoreRegular = ignoreRegular;
            m_faderIndex = faderIndex;
            m_gainValue = gainValue;
            m_option = option;
        }

        public FaderEventDestinationSettingsValueEventArgs()
        {
        }

        /// <summary>
        /// Constant name, not serialized.
        /// </summary>
        public override string SettingsClassName
        {
            get
            {
                return "FaderEventDestinationSettings";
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

        public bool IgnoreRegular
        {
            get
            {
                return m_ignoreRegular;
            }
        }
        public int FaderIndex
        {
            get
            {
                return m_faderIndex;
            }
        }

        public double GainValue
        {
            get
            {
                return m_gainValue;
            }
        }

        public FaderDestinationOption Option
        {
            get
            {
                return m_option;
            }
        }
    }
}
