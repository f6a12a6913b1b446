/*
 * Message holding a list of tablet connections, with the command subclass carried through
 * ProtoInclude tag 100.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.TabletBridge
{
    [DataContract]
    [ProtoContract]
    [ProtoInclude(100, typeof(TabletCommandValueEventArgs))]
    public class TabletDataValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        public List<TabletConnectionData> Connections { get; set; }

        /// <summary>
        /// False because Connections is a settable list that can change after construction.
        /// </summary>
        public override bool CanBeConsideredImmutable
        {
            get { return false; }
        }

        //For protoBufs
        public TabletDataValueEventArgs()
        {
            Connections = new List<TabletConnectionData>();
        }

        public TabletDataValueEventArgs(TabletConnectionData connectionData)
        {
            // A null argument becomes one null element in the list, not an empty list.
            Connections = new List<TabletConnectionData>{ connectionData };
        }

        public TabletDataValueEventArgs(IEnumerable<TabletConnectionData> connectionDatas)
        {
            // Copies the sequence into a new list, so the caller's collection is not shared though
            // the connection objects are; a null sequence throws ArgumentNullException.
            Connections = new List<TabletConnectionData>(connectionDatas);
        }

    }
}
