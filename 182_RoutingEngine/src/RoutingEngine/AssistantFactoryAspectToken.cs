using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Node that creates streams on demand and routes their signals while they are in use.
	/// </summary>
	public sealed class AssistantFactoryAspectToken : AssistantListAspectToken
	{
		/// <summary>
		/// The registry of signal routers used to start and stop signals.
		/// </summary>
		private readonly MenuEditorAspectToken signalRouters;
		/// <summary>
		/// The container that supplies the components this node needs.
		/// </summary>
		private readonly Utils.ClientTypeAspectToken container;

		/// <summary>
		/// Constructs a new instance of <see cref="AssistantFactoryAspectToken"/> object using the specified <see cref="Utils.ClientTypeAspectToken"/> container.
		/// </summary>
		/// <param name="container">The container used to create the component.</param>
		/// <exception cref="InvalidOperationException">Thrown if the supplied container doesn't provide a signal router registry.</exception>
		public AssistantFactoryAspectToken(Utils.ClientTypeAspectToken container)
			: base(container.SortPlugin<PRIRORA.SolraLor.IManagesNetwork>().LocalID)
		{
			// The container is kept because channel allocation later looks up the protocol
			// registry through it on every call.
			this.container = container;
			// Resolved once here so that starting and stopping signals never repeat the lookup; a
			// missing registry fails construction instead of the first routing call.
			signalRouters = container.SortPlugin<MenuEditorAspectToken>();
			if (signalRouters == null) throw new InvalidOperationException("DynamicStreamingNode requires a SignalRouterRegistry to perform.");
		}

		/// <summary>
		/// Stores a message log of what the node is currently doing.
		/// </summary>
		private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("Routing.DynamicStreamingNode", true);

		/// <summary>
		/// Creates and routes <see cref="PRIRORA.RoutingEngine.Streams.InternalStream"/> with specified <see cref="PRIRORA.SolraLor.Signals"/> and addresses.
		/// </summary>
		/// <param name="client">The <see cref="PRIRORA.SolraLor.HostID"/> of the client that owns the stream.</param>
		/// <param name="signal">The <see cref="PRIRORA.SolraLor.Signals"/> carried by the stream.</param>
		/// <param name="source">The source <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="destination">The destination <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <returns>A new instance of <see cref="PRIRORA.RoutingEngine.Streams.InternalStream"/> class, or <b>null</b> (or <b>Nothing</b> in Visual Basic) if something unexpected happened.</returns>
		internal PRIRORA.RoutingEngine.Streams.InternalStream ReduceAssembly(HostID client, Signals signal, Address source, Address destination)
		{
			// Any exception during construction or registration is swallowed, so callers only ever
			// see a stream or null.
			try
			{
				PRIRORA.RoutingEngine.Streams.InternalStream stream = new PRIRORA.RoutingEngine.Streams.InternalStream(client, ReplaceToolbar, signal, source, destination);
				// The stream is handed back only when registration reports the OK status; any
				// other status, including a duplicate, yields null and the caller gets no stream.
				return ((this.ExtractToolbar(stream) == PackageSetAspectToken.syncObjectSet) ? stream : null);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Creates and routes a new instance of <see cref="PRIRORA.RoutingEngine.Streams.OriginStream"/> class.
		/// </summary>
		/// <param name="client">The <see cref="PRIRORA.SolraLor.HostID"/> of the client that owns the stream.</param>
		/// <param name="signal">The <see cref="PRIRORA.SolraLor.Signals"/> carried by the stream.</param>
		/// <param name="source">The source <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="destination">The destination <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="connection">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> the stream leaves by.</param>
		/// <param name="layer">The layer of the stream on the connection.</param>
		/// <returns>A new instance of <see cref="PRIRORA.RoutingEngine.Streams.OriginStream"/> class, if stream was successfully routed, <b>null</b> (or <b>Nothing</b> in Visual Basic) otherwise.</returns>
		internal PRIRORA.RoutingEngine.Streams.OriginStream TestDockingPane(HostID client, Signals signal, Address source, Address destination, PRIRORA.SolraLor.Connections.Connection connection, short layer)
		{
			// An origin stream leaves this node, so it takes the port at the connection's
			// from-terminal.
			PRIRORA.RoutingEngine.Streams.OriginStream stream = new PRIRORA.RoutingEngine.Streams.OriginStream(client, ReplaceToolbar, signal, source, destination, connection.FromTerminal.Port, layer);
			return ((this.ExtractToolbar(stream) == PackageSetAspectToken.syncObjectSet) ? stream : null);
		}

		/// <summary>
		/// Creates and routes a new instance of <see cref="PRIRORA.RoutingEngine.Streams.ThroughStream"/> class.
		/// </summary>
		/// <param name="client">The <see cref="PRIRORA.SolraLor.HostID"/> of the client that owns the stream.</param>
		/// <param name="signal">The <see cref="PRIRORA.SolraLor.Signals"/> carried by the stream.</param>
		/// <param name="source">The source <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="destination">The destination <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="inbound">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> where the stream is received.</param>
		/// <param name="inboundLayer">The layer of the stream on the inbound connection.</param>
		/// <param name="outbound">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> where the stream is sent.</param>
		/// <param name="outboundLayer">The layer of the stream on the outbound connection.</param>
		/// <returns>A new instance of <see cref="PRIRORA.RoutingEngine.Streams.ThroughStream"/> class, if stream was successfully routed, <b>null</b> (or <b>Nothing</b> in Visual Basic) otherwise.</returns>
		internal PRIRORA.RoutingEngine.Streams.ThroughStream SaveOptions(HostID client, Signals signal, Address source, Address destination, PRIRORA.SolraLor.Connections.Connection inbound, short inboundLayer, PRIRORA.SolraLor.Connections.Connection outbound, short outboundLayer)
		{
			// Inbound uses the to-terminal port and outbound the from-terminal port, matching the
			// direction the signal travels through this node.
			PRIRORA.RoutingEngine.Streams.ThroughStream stream = new PRIRORA.RoutingEngine.Streams.ThroughStream(client, ReplaceToolbar, signal, source, destination, inbound.ToTerminal.Port, inboundLayer, outbound.FromTerminal.Port, outboundLayer);
			return ((this.ExtractToolbar(stream) == PackageSetAspectToken.syncObjectSet) ? stream : null);
		}

		/// <summary>
		/// Creates and routes a new instance of <see cref="PRIRORA.RoutingEngine.Streams.TerminalStream"/> class.
		/// </summary>
		/// <param name="client">The <see cref="PRIRORA.SolraLor.HostID"/> of the client that owns the stream.</param>
		/// <param name="signal">The <see cref="PRIRORA.SolraLor.Signals"/> carried by the stream.</param>
		/// <param name="source">The source <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="destination">The destination <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="connection">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> where the stream is received.</param>
		/// <param name="layer">The layer of the stream on the connection.</param>
		/// <returns>A new instance of <see cref="PRIRORA.RoutingEngine.Streams.TerminalStream"/> class, if stream was successfully routed, <b>null</b> (or <b>Nothing</b> in Visual Basic) otherwise.</returns>
		internal PRIRORA.RoutingEngine.Streams.TerminalStream UnregisterOutline(HostID client, Signals signal, Address source, Address destination, PRIRORA.SolraLor.Connections.Connection connection, short layer)
		{
			// A terminal stream ends here, so it takes the port at the connection's to-terminal.
			PRIRORA.RoutingEngine.Streams.TerminalStream stream = new PRIRORA.RoutingEngine.Streams.TerminalStream(client, ReplaceToolbar, signal, source, destination, connection.ToTerminal.Port, layer);
			return ((this.ExtractToolbar(stream) == PackageSetAspectToken.syncObjectSet) ? stream : null);
		}

		/// <summary>
		/// Allocates a channel and builds a new instance of <see cref="PRIRORA.RoutingEngine.Streams.OriginStream"/> class.
		/// </summary>
		/// <param name="client">The <see cref="PRIRORA.SolraLor.HostID"/> of the client that owns the stream.</param>
		/// <param name="signal">The <see cref="PRIRORA.SolraLor.Signals"/> of the stream.</param>
		/// <param name="source">The source <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="connection">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> the stream leaves by.</param>
		/// <returns>A new instance of the <see cref="PRIRORA.RoutingEngine.Streams.OriginStream"/> class, or <b>null</b> if it could not be built.</returns>
		internal PRIRORA.RoutingEngine.Streams.OriginStream NavigateSolution(PRIRORA.SolraLor.HostID client, PRIRORA.SolraLor.Signals signal, PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Connections.Connection connection)
		{
			short layer;
			try
			{
				// The destination is left fully masked because only the outgoing channel is known
				// at this point. Allocation failure, an unknown protocol or any other exception
				// all come back as null.
				return (this.DeployBuilder(connection, signal, out layer) ? this.TestDockingPane(client, signal, source, Address.FullyMasked, connection, layer) : null);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Allocates a channel and builds a new instance of <see cref="PRIRORA.RoutingEngine.Streams.ThroughStream"/> class.
		/// </summary>
		/// <param name="client">The <see cref="PRIRORA.SolraLor.HostID"/> of the client that owns the stream.</param>
		/// <param name="signal">The <see cref="PRIRORA.SolraLor.Signals"/> of the stream.</param>
		/// <param name="source">The source <see cref="PRIRORA.SolraLor.Address"/> of the stream.</param>
		/// <param name="inbound">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> where the stream is received.</param>
		/// <param name="inboundLayer">The layer of the stream on the inbound connection.</param>
		/// <param name="outbound">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> where the stream is sent.</param>
		/// <returns>A new instance of the <see cref="PRIRORA.RoutingEngine.Streams.ThroughStream"/> class, or <b>null</b> if it could not be built.</returns>
		internal PRIRORA.RoutingEngine.Streams.ThroughStream ClearStore(PRIRORA.SolraLor.HostID client, PRIRORA.SolraLor.Signals signal, PRIRORA.SolraLor.Address source, PRIRORA.SolraLor.Connections.Connection inbound, short inboundLayer, PRIRORA.SolraLor.Connections.Connection outbound)
		{
			short outboundLayer;
			// Unlike the origin case, exceptions here propagate, including the ArgumentException
			// for an unknown protocol, and the inbound layer is taken as given rather than
			// allocated.
			return (this.DeployBuilder(outbound, signal, out outboundLayer) ? this.SaveOptions(client, signal, source, Address.FullyMasked, inbound, inboundLayer, outbound, outboundLayer) : null);
		}

		/// <summary>
		/// Allocates a channel for a signal on a connection.
		/// </summary>
		/// <param name="connection">The <see cref="PRIRORA.SolraLor.Connections.Connection"/> on which to allocate.</param>
		/// <param name="signal">The <see cref="PRIRORA.SolraLor.Signals"/> to allocate for.</param>
		/// <param name="layer">When this method returns, contains the allocated layer.</param>
		/// <returns><b>true</b> if connection was successfully allocated, <b>false</b> otherwise.</returns>
		/// <exception cref="ArgumentException">Thrown when no protocol is known for the classification of <paramref name="connection"/>.</exception>
		private bool DeployBuilder(PRIRORA.SolraLor.Connections.Connection connection, PRIRORA.SolraLor.Signals signal, out short layer)
		{
			// The protocol is chosen by the connection's classification title, so two
			// classifications sharing a title share an allocator.
			PRIRORA.SolraLor.CommunicationsProtocol protocol = this.container.SortPlugin<PRIRORA.SolraLor.CommunicationsProtocolRegistry>().GetProtocol(connection.Classification.Title);
			if (protocol == null) throw new ArgumentException("Connection is of a classification for which there is no known protocol.", "connection");
			// The token carries this node so the allocator can tell which node the channel belongs
			// to.
			OptionsStreamAspectToken token = new OptionsStreamAspectToken(connection, signal)
			{
				Node = this
			};
			if (!protocol.ChannelAllocator.Allocate(token))
			{
				// The out value must be assigned on every path; zero here means nothing was
				// allocated and must not be used as a layer.
				layer = 0;
				return false;
			}
			// On success the allocator has written the chosen layer back into the token.
			layer = token.BatchBuildTemplate;
			return true;
		}

		/// <summary>
		/// Unregisters and destroys a specified <see cref="PRIRORA.RoutingEngine.Streams.Stream"/>.
		/// If the stream has existing usages, it will not be removed.
		/// </summary>
		/// <param name="stream">The <see cref="PRIRORA.RoutingEngine.Streams.Stream"/> to be destroyed.</param>
		/// <returns>The status of the operation.</returns>
		internal PackageSetAspectToken UpdateServer(PRIRORA.RoutingEngine.Streams.Stream stream)
		{
			// A stream still in use is left registered and reported with a distinct status rather
			// than removed.
			if (stream.UsageCount != 0) return PackageSetAspectToken.dataEnabled;
			return SaveDialog(stream);
		}

		/// <summary>
		/// Increments the usage count of a <see cref="PRIRORA.RoutingEngine.Streams.Stream"/>.
		/// </summary>
		/// <param name="stream">The <see cref="PRIRORA.RoutingEngine.Streams.Stream"/> whose usage should be incremented.</param>
		/// <returns>The status of the operation.</returns>
		internal override PackageSetAspectToken ShowDevice(PRIRORA.RoutingEngine.Streams.Stream stream)
		{
			// Streams owned by another node are rejected before their usage count is touched.
			if (stream.NodeID != this.ReplaceToolbar) return PackageSetAspectToken.previousHandler;
			// If the increment itself fails the count is unchanged and nothing is started.
			if (!stream.BatchBuildAssembly()) return PackageSetAspectToken.namesDisposed;
			// Only the transition from zero to one users starts the signal; later users share the
			// already running signal.
			if (stream.UsageCount == 1)
			{
				// The stream is being started for the first time.  Start the actual signal as required.
				PackageSetAspectToken result = EnableControl(stream);
				if (result != PackageSetAspectToken.syncObjectSet)
				{
					trace.TraceEvent(TraceEventType.Warning, 0, "IncrementStreamUsage encountered problem routing newly-used dynamic stream: {0}", result);
					// On a failed start the increment is undone so the count stays at zero and the
					// next user retries the start.
					stream.CopyTeltanex();
					return result;
				}
				// Marked active only after the signal has started successfully.
				stream.Active = true;
			}
			return PackageSetAspectToken.syncObjectSet;
		}

		/// <summary>
		/// Decrements the usage count of a <see cref="PRIRORA.RoutingEngine.Streams.Stream"/>.
		/// </summary>
		/// <param name="stream">The <see cref="PRIRORA.RoutingEngine.Streams.Stream"/> whose usage should be decremented.</param>
		/// <returns>The status of the operation.</returns>
		internal override PackageSetAspectToken SaveStub(PRIRORA.RoutingEngine.Streams.Stream stream)
		{
			// Same ownership check as the increment, so counts only change on the owning node.
			if (stream.NodeID != this.ReplaceToolbar) return PackageSetAspectToken.previousHandler;
			if (!stream.CopyTeltanex()) return PackageSetAspectToken.namesDisposed;
			// Only the last user's release stops the signal and removes the stream.
			if (stream.UsageCount == 0)
			{
				// The stream is completely disused.  Stop the actual signal as required.
				PackageSetAspectToken result = CleanStub(stream);
				// A failed stop is logged but does not block cleanup, so the stream is always
				// deactivated and removed once unused.
				if (result != PackageSetAspectToken.syncObjectSet) trace.TraceEvent(TraceEventType.Warning, 0, "DecrementStreamUsage encountered problem unrouting disused dynamic stream: {0}", result);
				stream.Active = false;
				this.SaveDialog(stream);
			}
			return PackageSetAspectToken.syncObjectSet;
		}

		/// <summary>
		/// Starts the signal of an existing <see cref="PRIRORA.RoutingEngine.Streams.Stream"/>.
		/// </summary>
		/// <param name="stream">The <see cref="PRIRORA.RoutingEngine.Streams.Stream"/> to be started.</param>
		/// <returns>The status of the operation.</returns>
		private PackageSetAspectToken EnableControl(PRIRORA.RoutingEngine.Streams.Stream stream)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "StartStreamingSignal '{0}'", stream);
			// Only these three signal kinds have routers; NoRoute needs no routing and any other
			// kind is reported as unhandled.
			switch (stream.Signal)
			{
				case Signals.CommandTest:
				case Signals.Datagram:
				case Signals.DynamicUpload:
					ResourceServiceAspectToken router = this.signalRouters.ReduceSelection(stream.Signal);
					// A signal kind with no registered router is reported with the same status as
					// an unknown kind.
					return ((router != null) ? router.SortVector(stream.Source, stream.Destination) : PackageSetAspectToken.firstHandler);
				case Signals.NoRoute:
					return PackageSetAspectToken.syncObjectSet;
			}
			return PackageSetAspectToken.firstHandler;
		}

		/// <summary>
		/// Stops the signal of an existing <see cref="PRIRORA.RoutingEngine.Streams.Stream"/>.
		/// </summary>
		/// <param name="stream">The <see cref="PRIRORA.RoutingEngine.Streams.Stream"/> to be stopped.</param>
		/// <returns>The status of the operation.</returns>
		private PackageSetAspectToken CleanStub(PRIRORA.RoutingEngine.Streams.Stream stream)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "StopStreamingSignal '{0}'", stream);
			// Mirrors the start switch so that every signal kind started there can also be stopped
			// here.
			switch (stream.Signal)
			{
				case Signals.CommandTest:
				case Signals.Datagram:
				case Signals.DynamicUpload:
					ResourceServiceAspectToken router = this.signalRouters.ReduceSelection(stream.Signal);
					return ((router != null) ? router.ClearPlugin(stream.Source, stream.Destination) : PackageSetAspectToken.firstHandler);
				case Signals.NoRoute:
					return PackageSetAspectToken.syncObjectSet;
			}
			return PackageSetAspectToken.firstHandler;
		}
	}
}
