using System.ServiceModel;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Contract of the service that finds the auto-routes of a session's subjects; the results
	/// come back through <see cref="IAutoRouteQueryServiceCallback"/>.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IAutoRouteQueryServiceCallback))]
	public interface IAutoRouteQueryService : IService, ISubscribesServiceCallbacks, IKeepAlive
	{
		/// <summary>
		/// The name of the subject, or null when the subject names nothing known.
		/// </summary>
		[OperationContract]
		string GetSubjectName(Subject subject);
	}
}
