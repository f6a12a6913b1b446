/*
 * Adds a connection command, a regularity and an integer named Regular to the tablet connection
 * list message it extends; its tags 1 to 3 sit inside the base's ProtoInclude 100 subtype message,
 * so they do not clash with the base's tag 1.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.TabletBridge
{
    //The ValueEventArgs wrapper for tablet client/server data request message coming from the tablet app  
    [DataContract]
    [ProtoContract]
    public class TabletCommandValueEventArgs : TabletDataValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public TabletConnectionCommand Command { get; set; }

        [DataMember]
        [ProtoMember(2)]
        public AssignerRegularity Regularity { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public int Regular { get; set; }

        //for protoBufs
        private TabletCommandValueEventArgs()
        {

        }

        /// <summary>
        /// The single connection goes to the base constructor, which wraps it in a new one-item
        /// list.
        /// </summary>
        public TabletCommandValueEventArgs(TabletConnectionData connectionData, AssignerRegularity regularity, int regular, TabletConnectionCommand command) : base(connectionData)
        {
            Regularity = regularity;
            Regular = regular;
            Command = command;
        }
    }
}
