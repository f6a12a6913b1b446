using System;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace PRIRORA.RoutingEngine.ClientServices.Querying
{
    /// <summary>
    /// The results caches a query session holds from its begin to its end.
    /// </summary>
    internal sealed class ResultsCacheTree : IDisposable
    {
        private QuerySession session;

        public ResultsCacheTree(QuerySession session)
        {
            this.session = session;
        }

        public void Dispose()
        {
            session = null;
        }
    }
}
