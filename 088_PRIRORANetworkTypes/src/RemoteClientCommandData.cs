/*
 * A client connection command addressed to a remote machine. It adds the command and an optional
 * slot index to the target address and component type held by the base class.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class RemoteClientCommandData : RemoteMachineCommandData
    {
        /// <summary>
        /// The base constructor takes the target address and component type from data, which it
        /// reads without a null check.
        /// </summary>
        public RemoteClientCommandData(RemoteMachineData data, ClientConnectionCommand cmd, string descriptiveName) : base(data)
        {
            ConnectionCommand = cmd;
            Name              = descriptiveName;
        }

        public RemoteClientCommandData(string ipAddr, string compType, ClientConnectionCommand cmd, string descriptiveName) : base(ipAddr, compType)
        {
            ConnectionCommand = cmd;
            Name              = descriptiveName;
        }

        public RemoteClientCommandData()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public ClientConnectionCommand ConnectionCommand { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public int? SlotAssignmentIndex { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public override string ToString()
        {
            // Appends command and slot to the base text. An unset slot prints as null, and a set
            // one uses the invariant culture.
            return string.Format("{0} cmd={1} slot={2}", base.ToString(), ConnectionCommand, SlotAssignmentIndex.HasValue ? SlotAssignmentIndex.Value.ToString(CultureInfo.InvariantCulture) : "null");
        }
    }
}
