namespace PRIRORA.RoutingEngine
{
	using System.Linq;
	using SolraLor;
	using SolraLor.Connections;
	using Streaming;
	using UtilsLib;

	/// <summary>
	///     A GroupLoaderDirectoryManager is associated with exactly one stream.
	/// </summary>
	internal sealed class GroupLoaderDirectoryManager
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="GroupLoaderDirectoryManager"/> class.
		/// </summary>
		/// <param name="pathId">
		///     The path ID.
		/// </param>
		public GroupLoaderDirectoryManager(ConnectionID[] pathId)
		{
			// Empty or null arrays are rejected here, so the accessors below may index
			// ConnectionIds[0] and ConnectionIds[Length - 1] without a check.
			PriroraAssert.Assert(pathId != null && pathId.Length != 0, "no connection IDs supplied");

			ConnectionIds = pathId;
			// Host list is computed once; a path of three hosts has a single through host at index
			// 1.
			VisitedHostIds = ConnectionIds.VisitedHosts().ToArray();

			// Only a three-host path gets a through node; for any other length DynamicThroughNode
			// stays null, as it does when the middle node is not a DynamicStreamingNode.
			if (VisitedHostIds.Length == 3)
			{
				DynamicThroughNode = RouteStreamer.Instance.Nodes.Get(VisitedHostIds[1]) as DynamicStreamingNode;
			}
		}

		/// <summary>
		///     Gets the hosts visited by this path.
		/// </summary>
		private HostID[] VisitedHostIds { get; }

		/// <summary>
		///     Gets the IDs of the connection(s) this <see cref="GroupLoaderDirectoryManager"/> represents.
		/// </summary>
		public ConnectionID[] ConnectionIds { get; }

		/// <summary>
		///     Gets the connection(s) this <see cref="GroupLoaderDirectoryManager"/> represents.
		/// </summary>
		public Connection[] SortStore
		{
			get
			{
				ConnectionsManager connections = NetManager.Instance.Connections;

				// Looked up anew on every read, so the result reflects current connection state
				// rather than the state at construction.
				return ConnectionIds.Select(connections.GetConnection).ToArray();
			}
		}

		/// <summary>
		///     Gets the disconnect editor terminal(s) of the connection(s) this <see cref="GroupLoaderDirectoryManager"/> represents.
		/// </summary>
		public Terminal DisconnectEditor
		{
			get
			{
				// The start terminal of the first connection, taken from the IDs and not from live
				// connections.
				return ConnectionIds[0].From;
			}
		}

		/// <summary>
		///     Gets the batch build server(s) of the connection(s) this <see cref="GroupLoaderDirectoryManager"/> represents.
		/// </summary>
		public Terminal BatchBuildServer
		{
			get
			{
				// The end terminal of the last connection; for a single connection this is the
				// same connection as DisconnectEditor.
				return ConnectionIds[ConnectionIds.Length - 1].To;
			}
		}

		/// <summary>
		///     Gets the save reference state for the connection(s) this <see cref="GroupLoaderDirectoryManager"/> represents.
		/// </summary>
		public bool SaveReference
		{
			get
			{
				// True only while no connection is Down; with the single-element minimum this
				// never reduces to an empty All.
				return SortStore.All(connection => connection.NetStatus != NetworkStatus.Down);
			}
		}

		/// <summary>
		///     Gets the detach package state of all streaming nodes involved in the streams represented by this <see cref="GroupLoaderDirectoryManager"/>.
		/// </summary>
		public bool DetachPackage
		{
			get
			{
				Registry<HostID, StreamingNode> nodes = RouteStreamer.Instance.Nodes;

				// False as soon as any visited host has no registered streaming node.
				return VisitedHostIds.Select(nodes.Get).All(node => node != null);
			}
		}

		/// <summary>
		///     Gets the dynamic streaming node this stream passes through, if any.
		/// </summary>
		public DynamicStreamingNode DynamicThroughNode { get; }

		/// <summary>
		///     Returns the names of the underlying connections, separated by comma.
		/// </summary>
		/// <returns>The names.</returns>
		public override string ToString()
		{
			return ConnectionIds.Select(connectionId => connectionId.ToDecoratedString(DecoratedStringFlags.UseAlias)).AsString();
		}
	}
}
