using System.ServiceModel;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.SolraLor;

namespace PRIRORA.Routing.Remote.Routing
{
	/// <summary>
	/// WCF Contract of the service that makes and clears routes between a session's subjects and
	/// the addresses a client picks (written from its callers: 259's XY routing grid, and 183's
	/// ManualRoutingService, which implements it).
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IRoutingServiceCallback))]
	public interface IManualRoutingService : IMultipleSessionService, ISubscribesServiceCallbacks, IKeepAlive
	{
		/// <summary>
		/// Routes the session's subjects to the addresses, replacing their routes when asked to;
		/// false when any route fails.
		/// </summary>
		[OperationContract]
		bool MakeRoutes(Address[] addresses, bool replace, int sessionId);

		/// <summary>
		/// Clears every route of the session's subjects.
		/// </summary>
		[OperationContract]
		void UnmakeAllSubjectRoutes(int sessionId);

		/// <summary>
		/// Clears the routes between the session's subjects and the addresses.
		/// </summary>
		[OperationContract]
		void UnmakeSubjectRoutes(Address[] addresses, int sessionId);

		/// <summary>
		/// Clears every route to the addresses.
		/// </summary>
		[OperationContract]
		void UnmakeRoutes(Address[] addresses, int sessionId);
	}
}
