/*
 * Gathers the Address network-status event args from a same-typed run and passes them to the
 * domain handler as one list.
 */
namespace RoutingEngine.ClientServices;
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

internal sealed class DomainStatusChangedProcessor : DomainManagerUpdatesProcessor
{
    public DomainStatusChangedProcessor()
    {
    }

    public override bool CanProcess(Type itemType)
    {
      // Matches only this exact closed generic type, because the batch loop keys runs on each
      // item's runtime type.
      return itemType == typeof (NetworkStatusEventArgs<Address>);
    }

    protected override bool Process(
      IEnumerable<object> items,
      IHandlesDomainManagerUpdates updatesHandler)
    {
      List<NetworkStatusEventArgs<Address>> changes = [];
      foreach (object item in items)
      {
        if (item is NetworkStatusEventArgs<Address>)
        {
          NetworkStatusEventArgs<Address> change = (NetworkStatusEventArgs<Address>) item;
          changes.Add(change);
        }
      }
      updatesHandler.HandleDomainStatusChanged(changes);
      // Reports not handled, so a later refresh run in the same batch still runs.
      return false;
    }
}
