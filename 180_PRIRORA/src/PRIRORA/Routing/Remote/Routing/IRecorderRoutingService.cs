using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;

namespace PRIRORA.Routing.Remote.Routing
{
	/// <summary>
	/// WCF Contract of the recorder routing service: the routes between a selected recorder and the
	/// console's channel blocks; the service's state comes back through
	/// <see cref="IRecorderRoutingServiceCallback"/>.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IRecorderRoutingServiceCallback))]
	public interface IRecorderRoutingService : ISubscribesServiceCallbacks, IKeepAlive
	{
		/// <summary>
		/// The version of the service.
		/// </summary>
		[OperationContract]
		int GetCurrentServiceVersion();

		/// <summary>
		/// Has the service send its whole state to the callback.
		/// </summary>
		[OperationContract]
		void GetInitialState();

		/// <summary>
		/// Selects the channel blocks to route.
		/// </summary>
		[OperationContract]
		void SetChannelBlockId(int[] channelBlockIds);

		/// <summary>
		/// Selects the recorder to route with.
		/// </summary>
		[OperationContract]
		void SetSelectedRecorder(AssignerRegularity recorderRegularity, int recorderRegular, int recorderIndex);

		/// <summary>
		/// Makes the routes of the selected channel blocks with the selected recorder.
		/// </summary>
		[OperationContract]
		void MakeRecorderRoutes();

		/// <summary>
		/// Unmakes the routes to the recorder's destinations.
		/// </summary>
		[OperationContract]
		void ClearDestinations();

		/// <summary>
		/// Unmakes all the recorder's routes.
		/// </summary>
		[OperationContract]
		void ClearAll();
	}
}
