/*
 * Declares a session-based duplex WCF contract between clients and the project service. A client
 * starts the session with ProjectServiceVersion or Subscribe, then sends pings and work-request
 * replies one-way and ends it with Unsubscribe. The service pushes work requests and pings back
 * through the callback contract and can ask the client whether it is Idle or Busy.
 */
using ProtoBuf;
using System;
using PRIRORA.NetworkUtils.Platform;
using System.ServiceModel;

namespace PRIRORA.ProjectLib
{
	[ProtoContract]
	[ServiceContract(Namespace = "http://PRIRORA.ProjectLib", SessionMode = SessionMode.Required,
		CallbackContract = typeof(IProjectServiceCallback))]
	public interface IProjectService : IDuplexKeepAlive
	{
		[OperationContract(IsInitiating = true)]
		int ProjectServiceVersion();

		[OperationContract(IsInitiating = true)]
		void Subscribe(Guid guid, ClientSubscriptionData subData);

		/// <summary>
		/// One-way and terminating, so the session ends and the client gets no reply.
		/// </summary>
		[OperationContract(IsOneWay = true, IsTerminating = true)]
		void Unsubscribe(Guid guid);

		/// <summary>
		/// Not initiating, so Subscribe or ProjectServiceVersion must have opened the session
		/// first.
		/// </summary>
		[OperationContract(IsInitiating = false, IsOneWay = true)]
		void Ping(Guid guid, string message);

		[OperationContract(IsInitiating = false, IsOneWay = true)]
		void ReturnRequestReply(Guid guid, ClientWorkRequest request);
	}

	[ServiceContract]
	public interface IProjectServiceCallback : IKeepAlive
	{
		[OperationContract(IsOneWay = true)]
		void ExecuteWorkRequest(ClientWorkRequest e);

		[OperationContract(IsOneWay = true)]
		void PingClient(string message);

		/// <summary>
		/// Not one-way, so the service blocks until the client returns its status.
		/// </summary>
		[OperationContract]
		ProcessingStatus GetProcessingStatus();
	}

	public enum ProcessingStatus
	{
		Idle,
		Busy
	}
}
