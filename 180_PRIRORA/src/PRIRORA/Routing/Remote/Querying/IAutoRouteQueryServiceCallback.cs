using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Callback contract through which the auto-route query service sends a session's results
	/// back to a client. The calls are notifications: the service does not wait for the client.
	/// </summary>
	public interface IAutoRouteQueryServiceCallback
	{
		/// <summary>
		/// Handles an incoming <see cref="MsgEventArgs"/>.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ProcessMessage(MsgEventArgs message);

		/// <summary>
		/// Handles the results of a started session: the auto-routes of each of its subjects.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleQueryResults(SubjectCollection subjects, SubjectAndAutoRoutes[] results);

		/// <summary>
		/// Handles auto-routes that changed since the last results.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleRefreshedResults(SubjectAndAutoRoutes[] results);

		/// <summary>
		/// Handles auto-routes that are gone.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleRemovedResults(SubjectAndAutoRoutes[] results);
	}
}
