using System.ServiceModel;
using PRIRORA.NetworkTypes.Routing;

using RoutingQueryResult = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingQueryResult;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Callback contract for communication back to a client proxy.
	/// </summary>
	public interface IHandlesQueryServiceOutput : IHandlesServiceDiagnostics
	{
		/// <summary>
		/// Handles the register method results.
		/// </summary>
		[OperationContract]
		void HandleQueryResults(SubjectCollection subjects, RoutingQueryResult[] queryResults);

		/// <summary>
		/// Handles the update method results.
		/// </summary>
		[OperationContract]
		void HandleRefreshedResults(RoutingQueryResult[] refreshedResults);

		/// <summary>
		/// Handles the remove method results.
		/// </summary>
		[OperationContract]
		void HandleRemovedResults(RoutingQueryResult[] removedResults);
	}
}
