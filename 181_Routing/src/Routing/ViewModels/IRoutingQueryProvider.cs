/*
 * Declares a disposable source that runs a query and returns a sequence of routing query results.
 */
namespace Routing.ViewModels
{
    using System;
    using System.Collections.Generic;

    public interface IRoutingQueryProvider : IDisposable
    {
        IEnumerable<PRIRORA.Routing.Remote.Querying.RoutingQueryResult> Query(DriveSerializerRegistryTree query);
    }
}
