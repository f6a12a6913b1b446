/*
 * Adapts the general update-processor contract to domain-manager handlers. Process checks the
 * handler's type and forwards the run to the typed abstract overload. On a mismatch it asserts and
 * returns false.
 */
namespace RoutingEngine.ClientServices;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

internal abstract class DomainManagerUpdatesProcessor : UpdatesProcessor
{
    protected abstract bool Process(
      IEnumerable<object> items,
      IHandlesDomainManagerUpdates updatesHandler);

    protected DomainManagerUpdatesProcessor()
    {
    }

    /// <summary>
    /// True, so the batch loop skips these processors for later runs once an earlier run in the
    /// same batch has returned true.
    /// </summary>
    public override bool IsSkippedAfterHandled => true;

    public override bool Process(
      IEnumerable<object> items,
      IHandlesUpdates updatesHandler)
    {
      if (updatesHandler is IHandlesDomainManagerUpdates domainHandler)
        return this.Process(items, domainHandler);
      PriroraAssert.Fail("updatesHandler should be of type IHandlesDomainManagerUpdates for DomainManagerUpdatesProcessor");
      return false;
    }
}
