using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

using PRIRORA.SolraLor.Connections;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Extension Method helpers for collections of <see cref="PRIRORA.SolraLor.Connections.Connection"/>s.
  /// </summary>
  static class DirectoryTableAspectToken
  {
      /// <summary>
      /// Determines whether none of the connections is offline.
      /// </summary>
      public static bool AttachFile(this IEnumerable<Connection> connections, SeverityTraceSource traceSource)
      {
        // Returns at the first offline connection, so only that one is traced; an empty sequence
        // yields true.
        foreach(PRIRORA.SolraLor.Connections.Connection connection in connections.Where(IsOffline))
          {
              traceSource.TraceEvent(TraceEventType.Information, 0, "AllAreOnline: \"{0}\" is {1}", new object[] { connection, connection.NetStatus });
              return false;
          }
          return true;
      }

      private static bool IsOffline(Connection connection)
      {
          // Only Offline counts, so connections in any other status pass.
          return connection.NetStatus == PRIRORA.SolraLor.NetworkStatus.Offline;
      }
  }
}
