/*
 * Handles the refresh events queued for domain registration, unregistration, layer changes and
 * group changes. Each unregistered domain is passed to the handler in turn. If the handler returns
 * true for one, the method stops and returns false without the finishing call. Otherwise the
 * handler is told that unregistrations finished, and the method reports true. Events of the other
 * kinds cause no per-item call and only lead to that finishing call.
 */
namespace RoutingEngine.ClientServices;
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

internal sealed class DomainRefreshProcessor : DomainManagerUpdatesProcessor
{
    public DomainRefreshProcessor()
    {
    }

    public override bool CanProcess(Type itemType)
    {
      return itemType == typeof (DomainRefreshProcessor.DomainRefreshEvent);
    }

    protected override bool Process(
      IEnumerable<object> items,
      IHandlesDomainManagerUpdates updatesHandler)
    {
      foreach (object item in items)
      {
        if (item is DomainRefreshProcessor.DomainRefreshEvent)
        {
          DomainRefreshProcessor.DomainRefreshEvent refreshEvent = (DomainRefreshProcessor.DomainRefreshEvent) item;
          if (refreshEvent.RefreshEventType == DomainRefreshProcessor.DomainRefreshKind.Unregistered)
          {
            // Unregistered events must carry registration args. Any other payload asserts and
            // leaves the loop, and the finishing call still follows.
            if (!(refreshEvent.ArgData is RegistrationEventArgs<Address> registrationArgs))
            {
              PriroraAssert.Fail("Invalid args.");
              break;
            }
            else
            {
              if (updatesHandler.HandleDomainUnregistered(registrationArgs.Item))
                return false;
            }
          }
        }
      }
      updatesHandler.HandleDomainUnregistrationsFinished();
      // Returning true marks the batch as handled, so later domain runs in the same batch are
      // skipped.
      return true;
    }

    public class DomainRefreshEvent
    {
        private readonly DomainRefreshProcessor.DomainRefreshKind refreshEventType;
        private readonly EventArgs argData;
        public DomainRefreshEvent(DomainRefreshProcessor.DomainRefreshKind refreshEventType, EventArgs argData)
        {
            this.refreshEventType = refreshEventType;
            this.argData = argData;
        }

        public DomainRefreshProcessor.DomainRefreshKind RefreshEventType => this.refreshEventType;

        public EventArgs ArgData => this.argData;
    }

    /// <summary>
    /// The values are distinct bits, but each event carries one kind and is compared with ==.
    /// </summary>
    [Flags]
        public enum DomainRefreshKind
        {
            None = 0,
            Registered = 1,
            Unregistered = 2,
            LayersChanged = 4,
            GroupChanged = 8,
        }
}
