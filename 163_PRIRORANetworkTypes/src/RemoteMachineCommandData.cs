/*
 * Abstract base for commands sent to a remote machine, holding the machine's IP address, its
 * component type and a display name. ProtoInclude tags 100 and 101 and the KnownType entries let a
 * field typed as this class carry a RemoteClientCommandData or RemoteServerCommandData and come
 * back as that subtype.
 */
using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [ProtoInclude(100, typeof (RemoteClientCommandData))]
    [ProtoInclude(101, typeof (RemoteServerCommandData))]
    [KnownType(typeof (RemoteClientCommandData))]
    [KnownType(typeof (RemoteServerCommandData))]
    [DataContract]
    public abstract class RemoteMachineCommandData
    {
        /// <summary>
        /// Copies IpAddress and NetworkComponentType from data; a null data throws
        /// NullReferenceException.
        /// </summary>
        protected RemoteMachineCommandData(RemoteMachineData data)
        {
            MachineIpAddr = data.IpAddress;
            MachineComponentType = data.NetworkComponentType;
        }

        protected RemoteMachineCommandData()
        {
        }

        [ProtoMember(1)]
        [DataMember]
        public String MachineIpAddr { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public String MachineComponentType { get; private set; }

        // The item name we pass to be displayed alerting the user to the source of any error replies
        [ProtoMember(3)]
        [DataMember]
        public string Name { get; protected set; }

        /// <summary>
        /// String concatenation turns a null part into empty text, so unset values leave only the
        /// separating spaces.
        /// </summary>
        public override String ToString()
        {
            return Name + " " + MachineIpAddr + " " + MachineComponentType;
        }
    }
}
