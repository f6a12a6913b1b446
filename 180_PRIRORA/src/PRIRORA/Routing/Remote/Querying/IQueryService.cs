using System.ServiceModel;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Contract of a query service: a session of subjects whose query results come back through
	/// <see cref="IQueryServiceCallback"/>. The filters apply to the next session started.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IQueryServiceCallback))]
	public interface IQueryService : IService, ISubscribesServiceCallbacks, IKeepAlive
	{
		/// <summary>
		/// Ends the current session.
		/// </summary>
		[OperationContract]
		void StopSession();

		/// <summary>
		/// Starts the session again on its subjects.
		/// </summary>
		/// <returns>False when no session was started.</returns>
		[OperationContract]
		bool RestartSession();

		/// <summary>
		/// Limits the results to the addresses of the scope.
		/// </summary>
		[OperationContract]
		void SetAddressingScope(AddressingScope addressingScope);

		/// <summary>
		/// Sets how the results are grouped.
		/// </summary>
		[OperationContract]
		void SetResultsGroupingMode(GroupingMode groupingMode);

		/// <summary>
		/// Limits the results to domains with the given tags; null for no limit.
		/// </summary>
		[OperationContract]
		void SetTagFilters(string[] tags);

		/// <summary>
		/// Sets the routing layers of the session.
		/// </summary>
		[OperationContract]
		void SetRoutingLayers(Layers layers);

		/// <summary>
		/// Limits the results to domains that carry the given signals.
		/// </summary>
		[OperationContract]
		void SetSignals(Signals signals);
	}
}
