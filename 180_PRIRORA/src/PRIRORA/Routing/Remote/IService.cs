using System.ServiceModel;
using PRIRORA.NetworkTypes.Routing;

namespace PRIRORA.Routing.Remote
{
	/// <summary>
	/// WCF Contract of a routing service that works on a session of routing subjects.
	/// </summary>
	[ServiceContract]
	public interface IService
	{
		/// <summary>
		/// Starts a session for the given subjects.
		/// </summary>
		/// <returns>False when the service refuses the subjects.</returns>
		[OperationContract]
		bool StartSession(SubjectCollection subjects);
	}
}
