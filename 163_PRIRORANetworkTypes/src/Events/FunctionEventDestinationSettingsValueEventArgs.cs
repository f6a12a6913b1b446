/*
 * Settings of a destination that invokes a function. The function id is flattened into name,
 * regularity, regular value, index and location, so each part is serialized as a plain field, and
 * FunctionId rebuilds an id from them. It also keeps a display name, an option and a flag to
 * ignore the regular value.
 */
using ProtoBuf;
using System.Runtime.Serialization;
using Display = PRIRORA.NetworkTypes.EventManagement.Display;

namespace PRIRORA.NetworkTypes.Events
{
    [ProtoContract]
    [DataContract]
    public class FunctionEventDestinationSettingsValueEventArgs : EventDestinationSettingsValueEventArgs
    {
        /// <summary>
        /// Starts as an empty string, so an instance built without a function id has an empty name
        /// rather than null.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private readonly string m_name = "";

        [ProtoMember(2)]
        [DataMember]
        private readonly AssignerRegularity m_regularity;

        [DataMember]
        [ProtoMember(3)]
        private readonly int m_regular;

        [DataMember]
        [ProtoMember(4)]
        private readonly int m_index;

        [ProtoMember(5)]
        [DataMember]
        private readonly AssignerFunctionLocation m_location;

        [DataMember]
        [ProtoMember(6)]
        private readonly string m_displayName;

        /// <summary>
        /// FollowOn is the value an instance holds after the parameterless constructor.
        /// </summary>
        [DataMember]
        [ProtoMember(7)]
        private readonly FunctionDestinationOption m_option = FunctionDestinationOption.FollowOn;

        [DataMember]
        [ProtoMember(8)]
        private readonly bool m_ignoreRegular;

        public FunctionEventDestinationSettingsValueEventArgs(int eventRoutingId,
            int destinationRoutingId,
            bool isEnabled, bool state,
            NetworkFunctionId functionId, string displayName, FunctionDestinationOption option, bool ignoreRegular) : base(eventRoutingId, destinationRoutingId, isEnabled, state, Display.ModuleCreationType.Unknown)
        {
            // A null function id leaves the name empty and the other id parts at their defaults;
            // the display name, option and flag are still stored.
            if (functionId != null)
            {
                m_name = functionId.Name;
                m_regularity = functionId.Regularity;
                m_regular = functionId.Regular;
                m_index = functionId.Index;
                m_location = functionId.Location;
            }
            m_displayName = displayName;
            m_option = option;
            m_ignoreRegular = ignoreRegular;
        }

        public FunctionEventDestinationSettingsValueEventArgs()
        {
        }

        public override string SettingsClassName
        {
            get
            {
                return "FunctionEventDestinationSettings";
            }
        }

        public NetworkFunctionId FunctionId
        {
            get
            {
                // Builds a new id on every call from the stored parts, so it never returns null
                // and edits to the returned object do not reach this instance.
                return new NetworkFunctionId(m_name, m_regularity, m_regular, m_index, m_location);
            }
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        public FunctionDestinationOption Option
        {
            get
            {
                return m_option;
            }
        }

        public bool IgnoreRegular
        {
            get
            {
                return m_ignoreRegular;
            }
        }
    }
}
