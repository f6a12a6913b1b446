using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	///     Provides routing functionality for external streams
	/// </summary>
	internal sealed class ContextQueueEditorSerializer : DockingPaneTableEditorSerializer
	{
		private static readonly SeverityTraceSource Source = new SeverityTraceSource("ExternalStreamConfigurer", SourceLevels.Information);

		public ContextQueueEditorSerializer(Path path)
			 : base(path)
		{
			PriroraAssert.Assert(!Path.IsInternal, "Path is not suitable for external streaming");
		}

		/// <summary>
		///     Add streams for the connection chain between the hosts
		/// </summary>
		/// <returns>result indicating connections success</returns>
		protected override Result UncheckStream()
		{
			// Chains are tried in preference order and the first one whose streams all get added
			// wins. Earlier chains that failed leave no streams behind, because AddStreams clears
			// them.
			foreach (var connectionChain in GetPreferenceOrderedChains())
			{
				var rc = AddStreams(connectionChain);
				if (rc.IsOk())
				{
					Source.TraceEvent(TraceEventType.Verbose, 0, "AddStreams: succeeded on {0}.", connectionChain);
					return rc;
				}
			}

			Source.TraceEvent(TraceEventType.Verbose, 0, "AddStreams: failed to find any valid chain of connections.");
			return Result.InvalidPath;
		}

		/// <summary>
		///     Gets the Connections between source and destination
		/// </summary>
		/// <returns></returns>
		private IEnumerable<DriveEventArgsEditorSerializer> GetPreferenceOrderedChains()
		{
			// The last argument is passed through to the connection lookup as is. A null result
			// means no chains, so the sequence is empty and the caller reports InvalidPath.
			var connectionChains = NetManager.Instance.Connections.GetConnectionChains(Path.Source.HostID, Path.Destination.HostID, Path.Signal, 2);
			if (connectionChains == null)
			{
				Source.TraceEvent(TraceEventType.Verbose, 0, "GetPreferenceOrderedChains: failed to find any valid chain of connections.");
				yield break;
			}

			// This is materialised once so that both ordering passes below read the same filtered
			// set rather than re-running the query.
			var candidateChains = connectionChains
				.Select(ids => new DriveEventArgsEditorSerializer(ids))
				.Where(chain => chain.ViewServer)
				.ToArray();

			// Chains without a dynamic through node are yielded before any chain that needs one.
			foreach (var cloned in GetChainsWithoutDynamicNodes(candidateChains))
				yield return cloned;

			foreach (var cloned in GetChainsGroupedByDynamicNode(candidateChains))
				yield return cloned;
		}

		/// <summary>
		///     Gets the chains without a dynamic through node, shortest first
		/// </summary>
		/// <returns></returns>
		private static IEnumerable<DriveEventArgsEditorSerializer> GetChainsWithoutDynamicNodes(DriveEventArgsEditorSerializer[] sourceConnectionChains)
		{
			// OrderBy is stable, so chains of equal length keep the order the lookup returned them
			// in.
			var ret = sourceConnectionChains
				.Where(chain => chain.DynamicThroughNode == null)
				.OrderBy(chain => chain.ConnectionIds.Length);

			foreach (var cloned in ret)
				yield return cloned;
		}

		private IEnumerable<DriveEventArgsEditorSerializer> GetChainsGroupedByDynamicNode(DriveEventArgsEditorSerializer[] sourceConnectionChains)
		{
			var allowedDynamicNodes = new ChainGrouping
			{
				owner = this
			};

			// Chains are sorted by DisconnectPage, highest first, before grouping. GroupBy keeps
			// element order within each group, so that ordering survives inside both groups.
			var connectionChains = sourceConnectionChains.Where(chain => chain.DynamicThroughNode != null).OrderByDescending(cloned => cloned.DisconnectPage).ToArray();

			// Distinct nodes are gathered first so that each nominator sees the full candidate
			// set.
			allowedDynamicNodes.sourceDynamicNodes = connectionChains.Select(chain => chain.DynamicThroughNode).Distinct().ToArray();

			// A node counts as enabled if at least one nominator returns it. Nominators that
			// return null contribute nothing.
			allowedDynamicNodes.enabledDynamicNodes = new HashSet<DynamicStreamingNode>(
				RouteStreamer.Instance
					.NodeNominators
					.Select(allowedDynamicNodes.NominateThroughNode)
					.WhereNotNull()
					.Distinct());

			// Key true holds chains whose node was nominated and key false holds the rest. A key
			// is absent when no chain falls into it.
			allowedDynamicNodes.allowedContextNodes = connectionChains.GroupBy(allowedDynamicNodes.IsNodeEnabled).ToDictionary(cloned => cloned.Key, cloned => cloned.ToArray().AsEnumerable());

			// Enabled-node chains are yielded first, then the rest, each group in its sorted
			// order.
			return
				new[] { true, false }
			.SelectMany(allowedDynamicNodes.GetGroup);
		}

		/// <summary>
		///     Adds streams for the connection between these two hosts, assuming a valid chain of connections exists between them.
		/// </summary>
		/// <param name="chain">The connection chain.</param>
		/// <returns>result indicating whether the streams were successfully added</returns>
		private Result AddStreams(DriveEventArgsEditorSerializer chain)
		{
			PriroraAssert.Assert(chain != null, "connectionChain is null");

			var connectionChain = chain.UncheckStream;
			if (connectionChain.Length == 0)
				return Result.NoPath;

			var error = false;

			try
			{
				// Each step pairs a connection with the next one. The last connection has no
				// successor, so it gets the destination stream instead of a through stream.
				for (var i = 0; i < connectionChain.Length; ++i)
				{
					var outConnection = connectionChain[i];
					var nextIdx = i + 1;
					var inConnection = connectionChain.Length > nextIdx ? connectionChain[nextIdx] : null;

					// setup the source stream
					if (i == 0)
					{
						Result rc = AddSourceStream(outConnection, inConnection);
						if (!rc.IsOk())
							return rc;
					}

					// continue to daisy chain any extra streams
					if (inConnection != null)
					{
						var res = AddThroughStream(outConnection, inConnection);
						if (res.IsOk())
							continue;
						return res;
					}

					// setup the destination stream for the last connection
					Result destRc = AddDestinationStream(outConnection);
					if (!destRc.IsOk())
						return destRc;
				}

				error = true;
			}
			finally
			{
				if (!error)
					Streams.Clear();
			}

			return Result.Ok;
		}

		/// <summary>
		///     Sets up the source stream for the server and/or client
		/// </summary>
		/// <param name="outConnection">The out connection.</param>
		/// <param name="inConnection">The in connection.</param>
		/// <returns>result representing success</returns>
		private Result AddSourceStream(Connection outConnection, Connection inConnection)
		{
			PriroraAssert.Assert(outConnection != null, "outConnection is null");
			// Server streams
			var serSci = new ToolbarLayoutEditorSerializer(Path);
			Result rc = serSci.PublishSelection(outConnection, inConnection, out OriginStream openStreams);
			if (!rc.IsOk())
				return rc;

			// An Ok result with no stream is still treated as a failure, so that Streams never
			// holds a null entry.
			if (openStreams == null)
				return Result.InsufficientSourceResources;

			Streams.Add(openStreams);
			return Result.Ok;
		}

		/// <summary>
		///     Adds the through stream between two connections
		/// </summary>
		/// <param name="inConnection">The in connection.</param>
		/// <param name="outConnection">The out connection.</param>
		/// <returns>result representing success</returns>
		private Result AddThroughStream(Connection inConnection, Connection outConnection)
		{
			PriroraAssert.Assert(inConnection != null, "inConnection is null");
			PriroraAssert.Assert(outConnection != null, "outConnection is null");

			// See if we can reuse the previous stream, to transfer bits from one connection to another on the same host
			if (ProcessStackEditorSerializer.ChangeProcess(Streams) is OriginStream existingStream && existingStream.StreamToFeed != null)
			{
				if (existingStream.StreamToFeed is ThroughStream stream)
				{
					Streams.Add(stream);
					return Result.Ok;
				}
			}

			// The existing streams are passed in so the new through stream can be built against
			// what is already in the chain.
			var interserialize = new StreamTypeEditorSerializer(Path, Streams);
			Result rc = interserialize.GenerateAssembly(inConnection, outConnection, out ThroughStream interStream);
			if (!rc.IsOk())
				return rc;

			if (interStream == null)
				return Result.InsufficientResources;

			// add the new stream to the list of streams
			Streams.Add(interStream);
			return Result.Ok;
		}

		/// <summary>
		///     Adds the destination stream for the last connection
		/// </summary>
		/// <param name="inConnection">in connection</param>
		private Result AddDestinationStream(Connection inConnection)
		{
			PriroraAssert.Assert(inConnection != null, "inConnection is null");
			var selectClientSerializer = new BuilderHelperEditorSerializer(Path, Streams);
			Result rc = selectClientSerializer.UncheckStream(inConnection, out TerminalStream clientStream);
			if (!rc.IsOk())
				return rc;

			// As with the source stream, Ok with a null stream is turned into a resource failure.
			if (clientStream == null)
				return Result.InsufficientDestinationResources;

			Streams.Add(clientStream);

			return Result.Ok;
		}

		private sealed class ChainGrouping
		{
			// grouped contains the chains in a Dictionary keyed by whether their dynamic streaming node is enabled;
			// we then union those two groups to keep the sort order
			public DynamicStreamingNode[] sourceDynamicNodes;
			public ContextQueueEditorSerializer owner;
			public HashSet<DynamicStreamingNode> enabledDynamicNodes;
			public Dictionary<bool, IEnumerable<DriveEventArgsEditorSerializer>> allowedContextNodes;

			public DynamicStreamingNode NominateThroughNode(INominatesNodes nominator)
			{
				return nominator.NominateThroughNode(sourceDynamicNodes, owner.Path);
			}

			public bool IsNodeEnabled(DriveEventArgsEditorSerializer chain)
			{
				return enabledDynamicNodes.Contains(chain.DynamicThroughNode);
			}

			public IEnumerable<DriveEventArgsEditorSerializer> GetGroup(bool grouped)
			{
				// An absent group yields an empty sequence, so SelectMany over both keys never
				// fails.
				return allowedContextNodes.TryGetValueOrDefault(grouped, Enumerable.Empty<DriveEventArgsEditorSerializer>());
			}
		}
	}
}
