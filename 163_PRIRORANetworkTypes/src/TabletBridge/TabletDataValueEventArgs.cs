/*
 * Base message that carries a list of TabletConnectionData. ProtoInclude tag 100 lets protobuf-net
 * send TabletCommandValueEventArgs through this type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TabletBridge
{
    [ProtoContract]
    [DataContract]
    [ProtoInclude(100, typeof(TabletCommandValueEventArgs))]
    public class TabletDataValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Each constructor leaves Connections non-null: empty, holding the one given item (even a
        /// null one), or a copy of the given sequence, which throws ArgumentNullException on null.
        /// </summary>
        public TabletDataValueEventArgs()
        {
            Connections = new List<TabletConnectionData>();
        }

        public TabletDataValueEventArgs(TabletConnectionData connectionData)
        {
            Connections = new List<TabletConnectionData>{connectionData};
        }

        public TabletDataValueEventArgs(IEnumerable<TabletConnectionData> connectionDatas)
        {
            Connections = new List<TabletConnectionData>(connectionDatas);
        }

        [ProtoMember(1)]
        [DataMember]
        public List<TabletConnectionData> Connections { get; set; }
    }
}
