using System.ServiceModel;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Querying;

namespace PRIRORA.Routing.Remote.Routing
{
	/// <summary>
	/// WCF Contract of the service that makes the auto-routes a query session found.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IRoutingServiceCallback))]
	public interface IAutoRoutingService : IMultipleSessionService, ISubscribesServiceCallbacks, IKeepAlive
	{
		/// <summary>
		/// Makes the given auto-routes in the client's session.
		/// </summary>
		[OperationContract]
		void MakeAutoRoute(AutoRoute[] autoRoutes, int sessionId);
	}
}
