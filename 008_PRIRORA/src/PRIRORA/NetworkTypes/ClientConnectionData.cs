/*
 * Holds a client's connection state on top of EndpointConnectionData, namely its status and its
 * command, which are serialised under both WCF data contracts and protobuf. It also keeps the
 * client's OperationContext, from which the channel and whether it is open are read. Show prints
 * these values and then the base values, with the indent widened.
 */
namespace PRIRORA.NetworkTypes
{
	using System;
	using System.Runtime.Serialization;
	using System.ServiceModel;
	using ProtoBuf;

	[KnownType(typeof(ClientConnectionData))]
	[DataContract]
	[ProtoContract]
	public class ClientConnectionData : EndpointConnectionData
	{
		/// <summary>
		/// The copy shares the OperationContext and starts ContactTickCount at zero, since that
		/// value is not copied.
		/// </summary>
		public ClientConnectionData(ClientConnectionData c) : base(c)
		{
			ClientStatus = c.ClientStatus;
			ClientCommand = c.ClientCommand;

			ExecutionContext = c.ExecutionContext;
		}

		public ClientConnectionData(EndpointConnectionData endpointConnectionData) : base(endpointConnectionData)
		{
		}

		/// <summary>
		/// Needed by the serialisers, which build the object before they set its members.
		/// </summary>
		public ClientConnectionData() : base(ComponentType.Unknown, "Unset")
		{
		}

		[DataMember]
		[ProtoMember(1)] 
		public ClientConnectionStatus ClientStatus { get; set; }

		[ProtoMember(2)] [DataMember] public ClientConnectionCommand ClientCommand { get; set; }

		/// <summary>
		/// Null when there is no ExecutionContext, so ChannelOpen is then false.
		/// </summary>
		public IContextChannel Channel => ExecutionContext?.Channel;

		public bool ChannelOpen => Channel?.State == CommunicationState.Opened;

		/// <summary>
		/// Has neither DataMember nor ProtoMember, so it is never serialised, and neither is
		/// ContactTickCount.
		/// </summary>
		public OperationContext ExecutionContext { get; set; }
		public int ContactTickCount { get; set; }

		public bool IsLocalFrontPanel => IsLocal && EndpointType == ComponentType.FrontPanel;

		public override string ToString()
		{
			return base.ToString() + $" Status={ClientStatus} Command={ClientCommand}";
		}

		public override void Show(string preamble)
		{
			Console.WriteLine("{0}Client Status {1}", preamble, ClientStatus);
			Console.WriteLine("{0}Client Command {1}", preamble, ClientCommand);
			Console.WriteLine("{0}Channel {1}", preamble, Channel);
			Console.WriteLine("{0}Channel Open {1}", preamble, ChannelOpen);
			Console.WriteLine("{0}Execution Context {1}", preamble, ExecutionContext);
			Console.WriteLine("{0}Contact Tick Count {1}", preamble, ContactTickCount);
			Console.WriteLine($@"{preamble}EndpointConnectionData:");
			base.Show(preamble + @"  ");
		}
	}
}
