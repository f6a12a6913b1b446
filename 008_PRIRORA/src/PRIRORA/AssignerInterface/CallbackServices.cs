/*
 * Declares a duplex WCF service with required sessions, in which the client calls IAssignerService
 * and the server replies through IAssignerServiceCallback. Only AssignerServiceVersion and
 * UpdateSubscription may start a session, so one of them must be called before the other
 * operations. One-way operations return to the caller without waiting for the server to process
 * them. Each callback carries the server instance id and where the client thinks the server is, so
 * the receiver can match a reply to its source.
 */
namespace PRIRORA.AssignerInterface
{
	using System.ServiceModel;
	using NetworkTypes;
	using NetworkUtils.Platform;
	using ProtoBuf;

	[ProtoContract]
	[ServiceContract(
		SessionMode = SessionMode.Required,
		Namespace = @"http://PrivoLin.example",
		Name = @"TheAssignerService",
		CallbackContract = typeof( IAssignerServiceCallback ) )]
	public interface IAssignerService : IDuplexKeepAlive
	{
		[OperationContract(IsInitiating = true)]
		int AssignerServiceVersion();

		[OperationContract(
			IsOneWay = true,
			IsInitiating = false)]
		void SendMessage(string mess);

		[OperationContract(IsInitiating = true)]
		ServerSubscriptionReplyArgs UpdateSubscription(ClientSubscriptionRequestArgs clientArgs);

		/// <summary>
		/// Returns an int to the client, so unlike BatchInput the caller waits for the reply.
		/// </summary>
		[OperationContract(IsInitiating = false)]
		int CreateProxyControl(int clientInstanceId , int functionHandle, FunctionId functionId);

		[OperationContract(IsOneWay = true, IsInitiating = false)]
		void BatchInput(int clientInstanceId, AssignerBatchSend batch);

		/// <summary>
		/// Takes the client's ticks and returns the server's ticks, in one blocking round trip.
		/// </summary>
		[OperationContract( IsInitiating = false )]
		long GetServerTicks(long clientTicks);

		[OperationContract(IsOneWay = true, IsInitiating = false)]
		void TellSeverWereAlive(int clientInstanceId);
	}

	[ServiceContract]
	public interface IAssignerServiceCallback : IKeepAlive
	{
		[OperationContract]
		int AssignerServiceCallbackVersion();

		[OperationContract( IsOneWay = true )]
		void ReturnMessage(string mess);

		[OperationContract(IsOneWay = true)]
		void ReturnProxyDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e);

		[OperationContract(IsOneWay = true)]
		void ReturnProxyAllDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e);

		[OperationContract(IsOneWay = true)]
		void ReturnBatch(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch);

		/// <summary>
		/// One-way, so the server does not wait for the client to resynchronise.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void PleaseResynchronise(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation);
	}
}
