/*
 * Data a client sends to the server to describe itself: application type, MAC and IP address,
 * machine name, process id, version, network group and network index. Each property is marked for
 * both data-contract and protobuf serialization.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
	// This data is used between client and server to pass the clients IP, etc. to the server
	[DataContract, ProtoContract]
	public class ClientSubscriptionData
	{
		[DataMember]
		[ProtoMember(1)]
		public ComponentType AppType { get; set; }

		[DataMember]
		[ProtoMember(2)]
		public string MacAddr { get; set; }

		[DataMember]
		[ProtoMember(3)]
		public string IpAddr { get; set; }
		
		[DataMember]
		[ProtoMember(4)]
		public string MachineName { get; set; }

		[DataMember]
		[ProtoMember(5)]
		public int ProcessId { get; set; }

		/// <summary>
		/// Index has no ProtoMember attribute, so only the data-contract serializer carries it;
		/// protobuf skips it.
		/// </summary>
		[Obsolete]
		[DataMember]
		public int Index { get; set; }

		[DataMember]
		[ProtoMember(6)]
		public int Version { get; set; }

		[DataMember]
		[ProtoMember(7)]
		public string NetworkGroup { get; set; }

		[DataMember]
		[ProtoMember(8)]
		public uint NetworkIndex { get; set; }

	}
}
