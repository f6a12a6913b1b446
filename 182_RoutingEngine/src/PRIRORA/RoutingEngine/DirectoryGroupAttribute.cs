namespace PRIRORA.RoutingEngine
{
	using System.Linq;

	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Connections;
	using PRIRORA.RoutingEngine.Streaming;
	using PRIRORA.UtilsLib;

	using Connection = PRIRORA.SolraLor.Connections.Connection;

	/// <summary>
	/// Context object that contains information about a route state that is in the process of being set up.
	/// </summary>
	internal sealed class DirectoryGroupAttribute : DisposableObject
	{
		/// <summary>
		/// The context.
		/// </summary>
		private IStreamingContext context;

		/// <summary>
		/// The connection group.
		/// </summary>
		private readonly ConnectionID[] connectionGroup;

		/// <summary>
		/// The list of the hosts of <see cref="connectionGroup"/>. 
		/// </summary>
		/// <remarks>
		/// Used to simplify lookups in the map.
		/// The number of nodes involved in an end-to-end communication 
		/// will generally be quite low. If the routes are linked, the number
		/// of hosts will be exactly 3. Looking up one of those values
		/// in the list of three is therefore likely to be faster than 
		/// performing a general hash map lookup.
		/// </remarks>
		private readonly HostID[] listOfHosts;

		/// <summary>
		/// The node deployed between the Tx-streams of a connection
		/// </summary>
		private DynamicStreamingNode throughnode;

		/// <summary>
		/// Initializes a new instance of the <see cref="DirectoryGroupAttribute"/> class.
		/// </summary>
		/// <param name="context">
		/// The streaming context.
		/// </param>
		/// <param name="connectionGroup">
		/// The connection array.
		/// </param>
		public DirectoryGroupAttribute(IStreamingContext context, ConnectionID[] connectionGroup)
		{
			this.context = context;
			this.connectionGroup = connectionGroup;
			// Hosts are the distinct nodes visited along the group in order, so two linked
			// connections A→B and B→C give three hosts A, B, C.
			this.listOfHosts = connectionGroup.VisitedHosts().ToArray();

			// If and only if we have three nodes, we are on our way to create a through stream.
			if (this.listOfHosts.Length == 3)
			{
				// The middle host is the only candidate for a through node; if it is not a dynamic
				// node, or not registered, the cast leaves this null.
				DynamicThroughNode = context.Nodes.Get(listOfHosts[1]) as DynamicStreamingNode;
			}
		}

		/// <summary>
		/// Gets the connection IDs of this stream group.
		/// </summary>
		public ConnectionID[] InsertAndAttachConnection
		{
			get
			{
				return connectionGroup;
			}
		}

		/// <summary>
		/// Gets an array of <see cref="Connection"/> instances for all connection IDs in this stream group.
		/// </summary>
		public Connection[] AddStreamAndAttachConnection
		{
			get
			{
				var manager = context.NetManager.Connections;
				// Each access builds a fresh array from the connection manager, so results reflect
				// the current state and are not cached.
				return connectionGroup.Select(manager.GetConnection).ToArray();
			}
		}

		/// <summary>
		/// Gets thr terminal in the beginning of the route
		/// </summary>
		public Terminal ListPackageAndAttachConnection
		{
			get
			{
				// Assumes a non-empty group; an empty group throws here.
				return connectionGroup[0].From;
			}
		}

		/// <summary>
		/// Gets the terminal at the end of the route.
		/// </summary>
		public Terminal ToggleStubAndAttachConnection
		{
			get
			{
				// For a group of length 1, this is the same connection as the start terminal's.
				return connectionGroup[connectionGroup.Length - 1].To; // Last Terminal
			}
		}

		/// <summary>
		/// Gets a value indicating whether the connections in this stream group are all online.
		/// </summary>
		public bool ListEmulatorAndAttachConnection
		{
			get
			{
				// Rebuilds the connection array on every call through the property above.
				return AddStreamAndAttachConnection.AllAreOnline(context.Trace);
			}
		}

		/// <summary>
		/// Gets a value indicating whether all nodes that are parts of this stream group are in fact
		/// recognized.
		/// </summary>
		public bool JoinTemplateAndAttachConnection
		{
			get
			{
				var registry = context.Nodes;
				// Fails if any visited host is missing from the registry, not only the through
				// node.
				return listOfHosts.Select(registry.Get).All(node => node != null);
			}
		}

		/// <summary>
		/// Gets the dynamic node that takes part in a through stream.
		/// </summary>
		public DynamicStreamingNode DynamicThroughNode
		{
			get
			{
				return throughnode;
			}

			private set
			{
				throughnode = value;
			}
		}

		/// <summary>
		/// Provides a string representation of this object instance.
		/// </summary>
		/// <returns>
		/// The string representation of this object instance.
		/// </returns>
		public override string ToString()
		{
			return connectionGroup.Select(GetTitle).AsString(false, false, ", ");
		}

		/// <summary>
		/// When overridden in a derived class, disposes of or finalizes managed or unmanaged resources.
		/// </summary>
		/// <param name="canDisposeManagedResources">
		/// Indicates whether to dispose of or finalize managed resources in addition to unmanaged ones.
		/// </param>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					// Clears references only; the through node and context are not disposed here,
					// since this object does not own them.
					DynamicThroughNode = null;
					context = null;
				}
			}
			finally
			{
				// Runs even if clearing throws, so the base disposal state is always updated.
				base.Dispose(canDisposeManagedResources);
			}
		}

		/// <summary>
		/// Gets a decoded title string for a connection having a given identifier.
		/// </summary>
		/// <param name="id">
		/// The connection identifier.
		/// </param>
		/// <returns>
		/// A string represeming the given connection.
		/// </returns>
		private string GetTitle(ConnectionID id)
		{
			// Needs a live context; calling ToString after disposal fails because the context is
			// null.
			return id.ToDecoratedString(context.NetManager, DecoratedStringFlags.LetterCase);
		}
	}
}
