/*
 * Describes a remote server machine by adding a model name and two connection flags to the base
 * machine record.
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
    public class RemoteServerData : RemoteMachineData
    {
        [DataMember]
        [ProtoMember(1)]
        public string ModelName { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public bool Connected { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public bool AwaitingPassword { get; private set; }

        /// <summary>
        /// Used by the serializers. The flags start false, ModelName starts null, and the base
        /// supplies an empty command list.
        /// </summary>
        public RemoteServerData()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "7")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "8")]
        public RemoteServerData(string modelName, bool connected, bool awaitingPassword, string name, string ipAddress,
            string networkComponentType, string statusInfo, string networkGroup, List<RemoteMachineCommandData> cmds)
            : base(name, ipAddress, networkComponentType, statusInfo, networkGroup, cmds)
        {
            // Requires every command to be a RemoteServerCommandData. The base constructor has
            // already stored cmds when this check runs.
            PriroraAssert.Assert(PriroraAssert.ForAll(cmds, c => c is RemoteServerCommandData));
            ModelName = modelName;
            Connected = connected;
            AwaitingPassword = awaitingPassword;
        }
    }
}
