/*
 * Builds the streams for a path that is not internal. AddStreams takes candidate connection chains
 * from GetPreferenceOrderedChains and stops at the first chain for which TryAddStreams succeeds.
 * That method lists direct chains shortest first, then relayed chains with those through the
 * nominated node first. TryAddStreams adds an origin stream, a through stream for each adjacent
 * pair of connections and a terminal stream, appending each to the inherited Streams list and
 * clearing the list if any step fails. The static node nominator is shared by all instances and
 * must be set through SetNodeNominator before relayed chains are ordered.
 */
namespace PRIRORA.RoutingEngine.Streaming
{
#region Namespace Imports
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;
   using PRIRORA.SolraLor;
   using PRIRORA.SolraLor.Connections;
   using PRIRORA.Severity;
   using PRIRORA.UtilsLib;
#endregion

   public sealed class ExternalStreamConfigurer : StreamConfigurer
   {
      public ExternalStreamConfigurer( Path path )
           :base(path)
      {
         // Construction asserts that the path is not internal; what a failed assertion does is up
         // to PriroraAssert.
         PriroraAssert.Assert( !Path.IsInternal, "Path is not suitable for external streaming" );
      }

     
      private static readonly SeverityTraceSource s_trace
         = new SeverityTraceSource("ExternalStreamConfigurer", SourceLevels.Information);

      /// <summary>
      /// Shared by every instance and null until SetNodeNominator runs; OrderChainsWithThroughNode
      /// asserts that it has been set.
      /// </summary>
      private static INominatesNodes s_nodeNominator = null;

      public static void SetNodeNominator(INominatesNodes nodeNominator)
      {
         // A second call trips this assertion, so only one call is expected.
         PriroraAssert.Assert(s_nodeNominator == null, "s_nodeNominator already set.");
         s_nodeNominator = nodeNominator;
      }

#region Overrides of StreamConfigurer

      protected override Result AddStreams()
      {
         // GetPreferenceOrderedChains is lazy, so chains are ordered only as far as needed: if a
         // direct chain succeeds, the relayed chains are never ordered and the nominator is never
         // consulted.
         foreach (ConnectionChain connectionChain in GetPreferenceOrderedChains())
         {
            Result result = TryAddStreams(connectionChain);
            if (result.IsOk())
            {
               s_trace.TraceEvent(
                  TraceEventType.Verbose,
                  0,
                  "AddStreams: succeeded on {0}.",
                  connectionChain);
               return result;
            }
         }
         s_trace.TraceEvent(
            TraceEventType.Verbose,
            0,
            "AddStreams: failed to find any valid chain of connections.");
         // The result of each failed chain is discarded, so any total failure, including having no
         // chains at all, is reported as InvalidPath.
         return Result.InvalidPath;
      }
#endregion

#region private section

      /// <summary>
      ///  Gets the chains of connections in order of preference.
      /// </summary>
      private IEnumerable<ConnectionChain> GetPreferenceOrderedChains()
      {
         // This lookup runs on the first MoveNext, not when the method is called; a null answer
         // ends the sequence with no chains.
         ConnectionID[][] connectionIds = NetManager.Instance.Connections.
                                             GetConnectionChains( Path.Source.HostID,
                                                                  Path.Destination.HostID,
                                                                  Path.Signal,
                                                                  2);
         if (connectionIds == null)
         {
            s_trace.TraceEvent(
               TraceEventType.Verbose,
               0,
               "GetPreferenceOrderedChains: failed to find any valid chain of connections.");
            yield break;
         }

         // Chains whose AreNodesKnown flag is false are dropped before either ordering pass runs.
         ConnectionChain[] connectionChains = connectionIds
                                                          .Select(ids => new ConnectionChain(ids))
                                                          .Where(c => c.AreNodesKnown)
                                                          .ToArray();

         // The array is built once, so both passes filter the same ConnectionChain objects instead
         // of constructing them again.
         foreach (ConnectionChain connectionChain in OrderChainsWithoutThroughNode(connectionChains))
         {
            yield return connectionChain;
         }

         foreach (ConnectionChain connectionChain in OrderChainsWithThroughNode(connectionChains))
         {
            yield return connectionChain;
         }
      }

      /// <summary>
      ///  Orders the connection chains that need no through node by their length.
      /// </summary>
      /// <param name="connectionChains"> The connection chains. </param>
      /// <returns> The sorted connection chains. </returns>
      private static IEnumerable<ConnectionChain> OrderChainsWithoutThroughNode( ConnectionChain[]
                                                  connectionChains )
      {
         // OrderBy is stable, so chains of equal length keep their lookup order; for lengths 2, 1,
         // 2 the chain of length 1 comes first, then the two chains of length 2 in their original
         // order.
         foreach (ConnectionChain connectionChain in
                  ( from cc in connectionChains where cc.DynamicThroughNode == null select cc ).
                    OrderBy( cc => cc.ConnectionIds.Length ))
         {
            yield return connectionChain;
         }
      }

      /// <summary>
      /// Orders relayed chains so that every chain through the nominated node comes before all
      /// others, each group keeping descending AreConnectionsOnline order.
      /// </summary>
      private IEnumerable<ConnectionChain> OrderChainsWithThroughNode(ConnectionChain[] connectionChains)
      {
         var sorter = new ThroughNodeChainSorter();

         // Sorting happens before grouping, and GroupBy keeps source order within each group, so
         // both groups stay in descending AreConnectionsOnline order.
         ConnectionChain[] sortedConnectionChains =
            connectionChains.Where(cc => cc.DynamicThroughNode != null).
               OrderByDescending(cc => cc.AreConnectionsOnline).ToArray();

         // Distinct hands the nominator each through node once, however many chains pass through
         // it.
         DynamicStreamingNode[] chainNodes =
            sortedConnectionChains.Select(cc => cc.DynamicThroughNode).Distinct().ToArray();

         PriroraAssert.Assert(s_nodeNominator != null, "s_nodeNominator not set yet.");
         sorter.
            nominatedNode = s_nodeNominator.NominateThroughNode(chainNodes, Path);
         // Only groups that actually occur become keys; if no chain uses the nominated node, only
         // the false key exists.
         sorter.
            chainsByNomination =
         sortedConnectionChains.GroupBy( sorter.IsNominated )
            .ToDictionary( g => g.Key, g => g.ToArray().AsEnumerable() );

         // Yields the nominated group and then the rest; a missing key contributes an empty group
         // through GetChains.
         return new[] { true, false }.SelectMany(sorter.GetChains);
      }

      /// <summary>
      ///  Attempts to add the streams for a chain of connections to the path.
      /// </summary>
      /// <param name="connectionChain"> A connection chain. </param>
      /// <returns> The result of the attempt. </returns>
      private Result TryAddStreams(ConnectionChain connectionChain)
      {
         // For connections A, B, C the steps are origin(A, B), through(A, B), through(B, C),
         // terminal(C); a single connection A gives origin(A, null), then terminal(A). The first
         // non-Ok step result is returned unchanged.
         PriroraAssert.Assert(connectionChain != null, "connectionChain is null");

         Connection[] connections = connectionChain.Connections;
         // An empty chain is rejected before anything is added, so there is nothing to clear.
         if (connections.Length == 0)
         {
            return Result.NoPath;
         }

         bool succeeded = false;
         try
         {
            for (int i = 0; i < connections.Length; ++i)
            {
               Connection connection = connections[ i ];
               int j = i + 1;
               Connection nextConnection = (connections.Length > j) ? connections[ j ] : null;

               if (i == 0)
               {
                  Result result = AddOriginStream(connection, nextConnection);
                  if (!result.IsOk())
                  {
                     return result;
                  }
               }

               if (nextConnection != null)
               {
                  Result result = AddThroughStream(connection, nextConnection);
                  if (!result.IsOk())
                  {
                     return result;
                  }
               }
               else
               {
                  Result result = AddTerminalStream(connection);
                  if (!result.IsOk())
                  {
                     return result;
                  }
               }
            }

            succeeded = true;
         }
         finally
         {
            // Runs on early returns and on exceptions alike, so a partly built chain is never left
            // in Streams for the next candidate or the caller.
            if (!succeeded)
            {
               Streams.Clear();
            }
         }


         return Result.Ok;
      }

      private Result AddOriginStream(Connection connection, Connection nextConnection)
      {
         PriroraAssert.Assert( connection != null, "outConnection is null" );

         var provider = new OriginStreamer( Path );

         Result result;
         OriginStream txStream;
         result = provider.GetOriginStream(connection, nextConnection, out txStream);
         if (!result.IsOk())
         {
            return result;
         }

         // An Ok result that carries no stream becomes InsufficientSourceResources, so nothing is
         // reported as Ok unless a stream was added.
         if (txStream == null)
         {
            return Result.InsufficientSourceResources;
         }

         Streams.Add( txStream );
         return Result.Ok;
      }

      private Result AddThroughStream(
         Connection connection,
         Connection nextConnection )
      {
         PriroraAssert.Assert( connection != null, "inConnection is null" );
         PriroraAssert.Assert( nextConnection != null, "outConnection is null" );

         // The last entry is an OriginStream only just after the origin step. If that origin
         // already feeds a ThroughStream, that stream is reused instead of being allocated again.
         var sendStream = Streams.LastOrNull() as OriginStream;
         if (sendStream != null && sendStream.StreamToFeed != null)
         {
            var nextThroughStream = sendStream.StreamToFeed as ThroughStream;
            if (nextThroughStream != null)
            {
               Streams.Add(nextThroughStream);
               return Result.Ok;
            }
         }

         var provider = new ThroughStreamer(Path, Streams);

         Result result;
         ThroughStream txStream;
         result = provider.GetThroughStream(connection, nextConnection, out txStream);
         if (!result.IsOk())
         {
            return result;
         }

         // As in the origin step, an Ok result without a stream is reported as
         // InsufficientResources.
         if (txStream == null)
         {
            return Result.InsufficientResources;
         }

         Streams.Add(txStream);
         return Result.Ok;
      }

      private Result AddTerminalStream( Connection connection )
      {
         PriroraAssert.Assert( connection != null, "inConnection is null" );

         var provider = new TerminalStreamer( Path, Streams );

         Result result;
         TerminalStream txStream;
         result = provider.GetTerminalStream(connection, out txStream);
         if (!result.IsOk())
         {
            return result;
         }

         // A missing terminal stream is reported as InsufficientDestinationResources.
         if (txStream == null)
         {
            return Result.InsufficientDestinationResources;
         }

         Streams.Add( txStream );
         return Result.Ok;
      }

#endregion

     /// <summary>
     /// Holds the nomination state so that IsNominated and GetChains can be passed as method
     /// groups; both fields must be set before GetChains is called.
     /// </summary>
     private sealed class ThroughNodeChainSorter
     {
         public DynamicStreamingNode nominatedNode;
         public Dictionary<bool, IEnumerable<ConnectionChain>> chainsByNomination;

         internal bool IsNominated( ConnectionChain connectionChain )
         {
             return nominatedNode == connectionChain.DynamicThroughNode;
         }

         internal IEnumerable<ConnectionChain> GetChains( bool nominated )
         {
             return chainsByNomination.TryGetValueOrDefault( nominated, Enumerable.Empty<ConnectionChain>() );
         }
     }
   }
}
