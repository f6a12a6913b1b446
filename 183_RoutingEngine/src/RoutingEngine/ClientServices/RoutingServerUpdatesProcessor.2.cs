/*
 * Adapts the update-processor contract to routing-server handlers. It forwards the run only when
 * the handler implements IHandlesRoutingServerUpdates, and otherwise asserts and returns false.
 */
namespace RoutingEngine.ClientServices;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.UtilsLib;

internal abstract class RoutingServerUpdatesProcessor : UpdatesProcessor
{
    protected abstract bool Process(
      IEnumerable<object> items,
      IHandlesRoutingServerUpdates updatesHandler);

    protected RoutingServerUpdatesProcessor()
    {
    }

    /// <summary>
    /// False, so route runs are processed even after an earlier run in the batch has reported
    /// handled.
    /// </summary>
    public override bool IsSkippedAfterHandled => false;

    public override bool Process(
      IEnumerable<object> items,
      IHandlesUpdates updatesHandler)
    {
      if (updatesHandler is IHandlesRoutingServerUpdates routingHandler)
        return this.Process(items, routingHandler);
      PriroraAssert.Fail("updatesHandler should be of type IHandlesRoutingServerUpdates for RoutingServerUpdatesProcessor");
      return false;
    }
}
