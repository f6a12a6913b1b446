namespace PRIRORA.SolraLor.Remote.Domains
{
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Groups;
	using System;
	using System.ServiceModel;

	[ServiceContract]
	public interface IQueriesDomains
	{
		[OperationContract]
		Int32 QueriesDomainsVersion();

		/// <summary>
		/// Get a single Domain with the given address.
		/// </summary>
		[OperationContract]
		DomainSerializationContainer GetDomainByAddress(Address address);

		/// <summary>
		/// Gets the HostIds of all the hosts associated with the group.
		/// </summary>
		[OperationContract]
		HostID[] GetHostIdsInGroup(String groupName);

		/// <summary>
		/// Gets the Grouping ID for the host
		/// </summary>
		[OperationContract]
		GroupingID GetHostGroupingId(HostID hostId);

		/// <summary>
		/// Gets the host id for the host the network object is running on
		/// </summary>
		[OperationContract]
		HostID GetLocalHostId();

		/// <summary>
		/// Gets the SubHostIdProvider for a named SubHostIdProvider.
		/// </summary>
		[OperationContract]
		SubHostIdProvider GetSubHostIdProvider(String name);
	}
}
