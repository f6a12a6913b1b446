/*
 * Describes a remote client machine by adding a user name to the machine fields of
 * RemoteMachineData.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class RemoteClientData : RemoteMachineData
    {
        [DataMember]
        [ProtoMember(1)]
        public string        UserName                    { get; private set; }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "5")]
        public RemoteClientData(string userName, string name, string ipAddress, string networkComponentType, string statusInfo, string networkGroup, List<RemoteMachineCommandData> cmds) : base(name, ipAddress, networkComponentType, statusInfo, networkGroup, cmds)
        {
            // Requires every entry of cmds to be a RemoteClientCommandData. The base constructor
            // has already stored the list when this check runs.
            PriroraAssert.Assert(PriroraAssert.ForAll(cmds, c => c is RemoteClientCommandData));
            UserName     = userName;
        }

        /// <summary>
        /// Used by the serializers. The base constructor supplies an empty command list, and
        /// UserName stays null.
        /// </summary>
        public RemoteClientData()
        {
            // default
        }
    }
}
