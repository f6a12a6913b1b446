using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.SolraLor.Connections
{
    public static class ConnectionExtensions
    {
        /// <summary>
        /// The hosts a chain of connections passes, in order and each once: the host the first
        /// connection leaves from, then the host each connection arrives at.
        /// </summary>
        public static IEnumerable<HostID> VisitedHosts(this IEnumerable<ConnectionID> connectionIds)
        {
            ConnectionID[] chain = connectionIds.ToArray();
            if (chain.Length == 0)
            {
                return Enumerable.Empty<HostID>();
            }

            return new[] { chain[0].From.HostID }.Concat(chain.Select(id => id.To.HostID)).Distinct();
        }
    }
}
