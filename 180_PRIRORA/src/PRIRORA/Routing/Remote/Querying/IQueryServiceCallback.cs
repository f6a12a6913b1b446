using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Callback contract through which a query service sends a session's results back to a
	/// client. The calls are notifications: the service does not wait for the client.
	/// </summary>
	public interface IQueryServiceCallback
	{
		/// <summary>
		/// Handles an incoming <see cref="MsgEventArgs"/>.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void ProcessMessage(MsgEventArgs message);

		/// <summary>
		/// Handles the results of a started session: the query results of each of its subjects.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] queryResults);

		/// <summary>
		/// Handles query results that changed since the last results.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleRefreshedResults(SubjectAndQueryResults[] refreshedResults);

		/// <summary>
		/// Handles query results that are gone.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleRemovedResults(SubjectAndQueryResults[] removedResults);

		/// <summary>
		/// Handles the session's subjects when they were resolved again.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleRefreshedSubjects(SubjectCollection subjects);

		/// <summary>
		/// Handles the session becoming busy (while its queries run) or idle.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void HandleIsSessionBusyChanged(bool isSessionBusy);
	}
}
