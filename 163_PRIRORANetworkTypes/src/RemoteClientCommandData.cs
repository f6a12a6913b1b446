/*
 * A command addressed to a remote client, adding a connection command and an optional slot index
 * to the machine address and component type held by its base class.
 */
using ProtoBuf;
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
	[ProtoContract]
    public class RemoteClientCommandData : RemoteMachineCommandData
	{
        /// <summary>
        /// The base constructor first copies the address and component type from data; the command
        /// and the display name are set here afterwards.
        /// </summary>
        public RemoteClientCommandData(RemoteMachineData data, ClientConnectionCommand cmd, string descriptiveName) : base(data)
		{
			ConnectionCommand = cmd;
            Name = descriptiveName;
		}

        public RemoteClientCommandData()
        {
        }

        [ProtoMember(1)]
        [DataMember]
        public ClientConnectionCommand ConnectionCommand { get; private set; }

        [ProtoMember(2)]
        [DataMember]
        public int? SlotAssignmentIndex { get; set; }

        public override String ToString()
		{
			// Appends the command and the slot to the base text, printing a missing slot as null.
			return String.Format("{0} cmd={1} slot={2}", base.ToString(), ConnectionCommand, SlotAssignmentIndex.HasValue ? SlotAssignmentIndex.Value.ToString(CultureInfo.InvariantCulture) : "null");
		}
	}
}
