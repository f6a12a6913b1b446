/*
 * Gathers the Address name-change event args from a run of same-typed batch items and hands them
 * to the domain handler as one list.
 */
namespace RoutingEngine.ClientServices;
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

internal sealed class DomainNameChangedProcessor : DomainManagerUpdatesProcessor
{
    public DomainNameChangedProcessor()
    {
    }

    public override bool CanProcess(Type itemType)
    {
      // This is an exact type match, so derived event types are not routed here; the batch loop
      // groups items by their exact runtime type.
      return itemType == typeof (NameChangedEventArgs<Address>);
    }

    protected override bool Process(
      IEnumerable<object> items,
      IHandlesDomainManagerUpdates updatesHandler)
    {
      List<NameChangedEventArgs<Address>> changes = [];
      foreach (object item in items)
      {
        if (item is NameChangedEventArgs<Address>)
        {
          NameChangedEventArgs<Address> change = (NameChangedEventArgs<Address>) item;
          changes.Add(change);
        }
      }
      updatesHandler.HandleDomainNamesChanged(changes);
      // Always reports not handled, so later domain runs in the same batch still get processed.
      return false;
    }
}
