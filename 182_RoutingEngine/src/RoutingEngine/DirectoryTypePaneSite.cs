/*
 * Builds internal, origin, through and terminal streams for this node's host, keeping each only
 * when ExtractToolbar returns currentOptions. Streams start routing when their usage count reaches
 * one and stop when it reaches zero. Outgoing channel numbers come from the protocol's channel
 * allocator, looked up by the connection's classification title. Starting and stopping go through
 * a link that navPane supplies for the stream's signal. navPane is fetched once in the
 * constructor, while the protocol registry is fetched from myRouter on each allocation.
 */
using System;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;


namespace PRIRORA.RoutingEngine
{
	public sealed class DirectoryTypePaneSite : XmlFileTablePaneSite
	{
		readonly EditorSettingsPaneSite navPane;
		readonly Utils.ResourceLayoutPaneSite myRouter;



		static readonly SeverityTraceSource trace = 
			new SeverityTraceSource("Routing.DynamicStreamingNode", true);


		/// <summary>
		/// The base constructor runs first with the router's IManagesNetwork LocalID, so that
		/// lookup happens before the navPane null check. The constructor throws
		/// InvalidOperationException when the router has no EditorSettingsPaneSite.
		/// </summary>
		public DirectoryTypePaneSite(Utils.ResourceLayoutPaneSite router)
			: base(router.RebuildStore<IManagesNetwork>().LocalID)
		{
			myRouter = router;

			navPane = router.RebuildStore<EditorSettingsPaneSite>();
			if (navPane == null)
			{
				throw new System.InvalidOperationException("DynamicStreamingNode requires a SignalRouterRegistry to perform.");
			}
		}

		/// <summary>
		/// Any exception during construction or registration yields null. ChangeNetwork,
		/// CleanTeltanex and CleanReference let exceptions propagate instead.
		/// </summary>
		internal InternalStream FormatIcon(PRIRORA.SolraLor.HostID hostId, Signals signal, Address source, Address destination)
		{
			try
			{
				InternalStream stream = new InternalStream(hostId, ChangeMethod, signal, source, destination);

				return ExtractToolbar(stream) == SymbolFactoryPaneSite.currentOptions
					? stream
					: null;
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Origin streams take the port of the connection's FromTerminal. Terminal streams use
		/// ToTerminal, and through streams use the in-connection's ToTerminal and the
		/// out-connection's FromTerminal.
		/// </summary>
		internal OriginStream ChangeNetwork(PRIRORA.SolraLor.HostID hostId, Signals signal, Address source, Address destination, Connection connection, short channel)
		{
			OriginStream clientStream = new OriginStream(hostId, ChangeMethod, signal, source, destination, connection.FromTerminal.Port, channel);

			if(ExtractToolbar(clientStream) != SymbolFactoryPaneSite.currentOptions)
			{
				return null;
			}

			return clientStream;
		}

		internal ThroughStream CleanTeltanex(PRIRORA.SolraLor.HostID hostId, Signals signal, Address source, Address destination, Connection inConnection, short inChannel, Connection outConnection, short outChannel)
		{
			ThroughStream stream = new ThroughStream(hostId, ChangeMethod, signal, source, destination, inConnection.ToTerminal.Port, inChannel, 
				outConnection.FromTerminal.Port, outChannel);

			if (ExtractToolbar(stream) != SymbolFactoryPaneSite.currentOptions)
			{
				return null;
			}

			return stream;
		}

		internal TerminalStream CleanReference(PRIRORA.SolraLor.HostID hostId, Signals signal, Address source, Address destination, Connection connection, short channel)
		{
			TerminalStream stream = new TerminalStream(hostId, ChangeMethod, signal, source, destination, connection.ToTerminal.Port, channel);

			if (ExtractToolbar(stream) != SymbolFactoryPaneSite.currentOptions)
			{
				return null;
			}

			return stream;
		}

		/// <summary>
		/// A channel is allocated first and the destination is Address.FullyMasked. Allocation
		/// failure and any exception, including the unknown-protocol ArgumentException, both yield
		/// null.
		/// </summary>
		internal OriginStream NavigateActivator(PRIRORA.SolraLor.HostID hostId, Signals signal, Address source, Connection connection)
		{
			try
			{
				short channel;
				if (!ExtractPartition(connection, signal, out channel))
				{
					return null;
				}

				return ChangeNetwork(hostId, signal, source, Address.FullyMasked, connection, channel);
			}
			catch (System.Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Only the outgoing channel is allocated here; the incoming channel is supplied by the
		/// caller. Unlike NavigateActivator, exceptions propagate.
		/// </summary>
		internal ThroughStream HideMemory(PRIRORA.SolraLor.HostID hostId, Signals signal, Address source, Connection inConnection, short inChannel, Connection outConnection)
		{
			short outChannel;
			if (!ExtractPartition(outConnection, signal, out outChannel))
			{
				return null;
			}

			return CleanTeltanex(hostId, signal, source, Address.FullyMasked, inConnection, inChannel, outConnection, outChannel);
		}

		/// <summary>
		/// This throws when no protocol matches the classification. On allocation failure it sets
		/// channel to 0 and returns false. On success it returns the OrderDisk value the allocator
		/// left in the spec, which carries this node as Node.
		/// </summary>
		private bool ExtractPartition(Connection connection, Signals signal, out short channel)
		{
			CommunicationsProtocol protocol = myRouter.RebuildStore<CommunicationsProtocolRegistry>()
				.GetProtocol(connection.Classification.Title);

			if (protocol == null)
			{
				throw new System.ArgumentException("Connection is of a classification for which there is no known protocol.",
					"connection");
			}

			CommandQueuePaneSite allocSpec = new CommandQueuePaneSite(connection, signal)
			{
				Node = this
			};

			if (!protocol.ChannelAllocator.Allocate(allocSpec))
			{
				channel = 0;
				return false;
			}

			channel = allocSpec.OrderDisk;
			return true;
		}

		/// <summary>
		/// A stream still in use returns urlList without calling OrderTreeNode.
		/// </summary>
		internal SymbolFactoryPaneSite SearchPath(Stream stream)
		{
			if (stream.UsageCount != 0)
			{
				return SymbolFactoryPaneSite.urlList;
			}

			return OrderTreeNode(stream);
		}

		/// <summary>
		/// Streams owned by another node get firstVersion, and a failed ToggleMenu gets
		/// parentWindow. Only the step to a usage count of one starts routing. If that fails,
		/// ViewDisk undoes the ToggleMenu step, Active stays unset, and the failure is returned.
		/// </summary>
		internal override SymbolFactoryPaneSite CloseConfig(Stream stream)
		{
			if (stream.NodeID != ChangeMethod)
			{
				return SymbolFactoryPaneSite.firstVersion;
			}

			if (!stream.ToggleMenu())
			{
				return SymbolFactoryPaneSite.parentWindow;
			}

			if (stream.UsageCount == 1)
			{
				SymbolFactoryPaneSite result = ShowDockingPane(stream);
				if (result != SymbolFactoryPaneSite.currentOptions)
				{
					trace.TraceEvent(TraceEventType.Error, 0,
						"IncrementStreamUsage encountered problem routing newly-used dynamic stream: {0}",
						result);
					stream.ViewDisk();
					return result;
				}

				stream.Active = true;
			}

			return SymbolFactoryPaneSite.currentOptions;
		}

		/// <summary>
		/// Mirrors CloseConfig. For example, going from two users to one only returns
		/// currentOptions. At zero, routing is stopped, and a stop failure is only traced: the
		/// stream is still marked inactive, OrderTreeNode still runs, and currentOptions is
		/// returned.
		/// </summary>
		internal override SymbolFactoryPaneSite DisableNode(Stream stream)
		{
			if (stream.NodeID != ChangeMethod)
			{
				return SymbolFactoryPaneSite.firstVersion;
			}

			if (!stream.ViewDisk())
			{
				return SymbolFactoryPaneSite.parentWindow;
			}

			if (stream.UsageCount == 0)
			{
				SymbolFactoryPaneSite result = ClearTextFile(stream);
				if (result != SymbolFactoryPaneSite.currentOptions)
				{
					trace.TraceEvent(TraceEventType.Error, 0,
						"DecrementStreamUsage encountered problem unrouting disused dynamic stream: {0}",
						result);
				}
				stream.Active = false;

				OrderTreeNode(stream);
			}

			return SymbolFactoryPaneSite.currentOptions;
		}

		/// <summary>
		/// Assent, Gateway and Sink are routed through the link navPane returns for the signal. A
		/// missing link or any unlisted signal gives reasonPosition, while Connect succeeds without
		/// a link.
		/// </summary>
		private SymbolFactoryPaneSite ShowDockingPane(Stream stream)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0,
				"StartStreamingSignal '{0}'", stream);

			switch (stream.Signal)
			{
				case Signals.Assent:
				case Signals.Gateway:
				case Signals.Sink:
					{
						RegistryOptionsPaneSite dynLink = navPane.DetachMenu(stream.Signal);
						if (dynLink != null)
						{
							return dynLink.FindDockingPane(stream.Source, stream.Destination);
						}
						return SymbolFactoryPaneSite.reasonPosition;
					}
				case Signals.Connect:
					return SymbolFactoryPaneSite.currentOptions;
			}
			return SymbolFactoryPaneSite.reasonPosition;
		}

		/// <summary>
		/// Follows the same signal cases as ShowDockingPane but calls CleanTextFile on the link.
		/// </summary>
		private SymbolFactoryPaneSite ClearTextFile(Stream stream)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0,
				"StopStreamingSignal '{0}'", stream);

			switch (stream.Signal)
			{
				case Signals.Assent:
				case Signals.Gateway:
				case Signals.Sink:
					{
						RegistryOptionsPaneSite dynLink = navPane.DetachMenu(stream.Signal);
						if (dynLink != null)
						{
							return dynLink.CleanTextFile(stream.Source, stream.Destination);
						}
						return SymbolFactoryPaneSite.reasonPosition;
					}
				case Signals.Connect:
					return SymbolFactoryPaneSite.currentOptions;
			}
			return SymbolFactoryPaneSite.reasonPosition;
		}
	}
}
