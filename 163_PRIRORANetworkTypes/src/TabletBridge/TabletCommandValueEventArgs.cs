/*
 * Extends the tablet data message with a TabletConnectionCommand, an AssignerRegularity and an int
 * Regular. These travel alongside the single connection that is passed to the base constructor.
 */
#region header

using System.Runtime.Serialization;
using ProtoBuf;

#endregion

namespace PRIRORA.NetworkTypes.TabletBridge
{
    [ProtoContract]
    [DataContract]
    public class TabletCommandValueEventArgs : TabletDataValueEventArgs
    {
        /// <summary>
        /// Private, so code outside the class must supply a connection, regularity, regular value
        /// and command.
        /// </summary>
        private TabletCommandValueEventArgs()
        {
        }

        public TabletCommandValueEventArgs(TabletConnectionData connectionData, AssignerRegularity regularity, int regular,
            TabletConnectionCommand command) : base(connectionData)
        {
            Regularity = regularity;
            Regular = regular;
            Command = command;
        }

        [DataMember]
        [ProtoMember(1)]
        public TabletConnectionCommand Command { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public AssignerRegularity Regularity { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public int Regular { get; set; }
    }
}
