using System.Collections.Generic;
using System.ServiceModel;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.SolraLor;

namespace PRIRORA.Routing.Remote.Querying
{
	/// <summary>
	/// WCF Contract of the query service that names domains for display (written from its
	/// implementation, 183's DomainDisplayNameQueryService, and its client, 181's
	/// DomainDisplayStringQueryViewModel).
	/// </summary>
	[ServiceContract]
	public interface IDomainDisplayNameQueryService : IKeepAlive
	{
		/// <summary>
		/// The display names of the domains at the addresses; an address without a name is skipped.
		/// </summary>
		[OperationContract]
		IEnumerable<string> GetDomainDisplayNames(IEnumerable<Address> addresses);

		/// <summary>
		/// The display names of the domains of the I/O style on the level of the address's domain;
		/// null when the address is unknown.
		/// </summary>
		[OperationContract]
		IEnumerable<string> GetDomainDisplayNamesAtLevelOfAddress(Address address, IoStyle ioStyle, Layers layers);
	}
}
