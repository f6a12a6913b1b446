using PRIRORA.Routing.Remote;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using SolraLorDomain = PRIRORA.SolraLor.Domains.Domain;

namespace PRIRORA.RoutingEngine.ClientServices.Subjects
{
	/// <summary>
	/// Maps one routing subject to the corresponding SolraLor domain.
	/// </summary>
	public delegate SolraLorDomain ConvertRoutingSubjectToDomain(RoutingSubject routingSubject);
}
