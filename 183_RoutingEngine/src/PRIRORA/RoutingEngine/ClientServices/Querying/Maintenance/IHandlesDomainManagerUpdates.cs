/*
 * Interface, extending IHandlesUpdates, for domain updates: single unregistrations by address with
 * a bool result, an end-of-unregistrations signal, and batched name and status changes.
 */
using System.Collections.Generic;

using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance
{
	public interface IHandlesDomainManagerUpdates : IHandlesUpdates
	{
		bool HandleDomainUnregistered(Address address);
		void HandleDomainUnregistrationsFinished();
		void HandleDomainNamesChanged(List<NameChangedEventArgs<Address>> namesChangedData);
		void HandleDomainStatusChanged(List<NetworkStatusEventArgs<Address>> networkStatusData);
	}
}
