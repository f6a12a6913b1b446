/*
 * Remote contract for changing domains on the server. It can delete one offline host, purge
 * offline hosts and get back an address array, and rename a domain. It also has a version query
 * and keep-alive.
 */
namespace PRIRORA.SolraLor.Remote.Domains
{
	using PRIRORA.NetworkUtils.Platform;
	using System;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://PRIRORA.DomainsManagementService",
		Name = "DomainsManagementService")]
	public interface IDomainsManagementService : IKeepAlive
	{
		[OperationContract]
		Int32 DomainsManagementServiceVersion();

		[OperationContract]
		Boolean DeleteOfflineHost(HostID hostId);

		[OperationContract]
		Address[] PurgeOfflineHosts();

		[OperationContract]
		Boolean SetDomainName(Address address, string newName);
	}
}
