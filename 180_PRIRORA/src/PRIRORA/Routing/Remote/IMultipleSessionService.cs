using System.ServiceModel;
using PRIRORA.NetworkTypes.Routing;

namespace PRIRORA.Routing.Remote
{
	/// <summary>
	/// WCF Contract of a routing service that keeps one session per session id of a client.
	/// </summary>
	[ServiceContract]
	public interface IMultipleSessionService
	{
		/// <summary>
		/// Starts the session of the given subjects under the given session id.
		/// </summary>
		/// <returns>False when the service refuses the subjects.</returns>
		[OperationContract]
		bool StartSession(SubjectCollection subjects, int sessionId);
	}
}
