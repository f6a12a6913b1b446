/*
 * This is the contract the batch loop uses. CanProcess picks a processor for a run's exact item
 * type, and Process handles that run. IsSkippedAfterHandled decides whether the processor still
 * runs once the batch is marked handled.
 */
namespace RoutingEngine.ClientServices;
using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;

internal abstract class UpdatesProcessor
{
    public abstract bool CanProcess(Type itemType);
    public abstract bool IsSkippedAfterHandled
    {
      get;
    }

    public abstract bool Process(
      IEnumerable<object> items,
      IHandlesUpdates updatesHandler);

    protected UpdatesProcessor()
    {
    }
}
