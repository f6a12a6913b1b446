using System.ServiceModel;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Contract of the query service that finds the domains a session's subjects can be routed
	/// with.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IQueryServiceCallback))]
	public interface IRoutingQueryService : IQueryService
	{
		/// <summary>
		/// The address of the subject's domain, fully masked when the subject names none.
		/// </summary>
		[OperationContract]
		Address GetSubjectDomainAddress(Subject subject);
	}
}
