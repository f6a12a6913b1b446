using System.ServiceModel;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Contract of the query service that finds the routes of a session's subjects.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IQueryServiceCallback))]
	public interface IRoutesQueryService : IQueryService
	{
	}
}
