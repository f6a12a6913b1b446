/*
 * Builds and manages the stream objects that carry a signal along a route.
 * TeltanexLoaderRegistryTree creates source, intermediate-side and destination streams for a path
 * and registers each one through a caller-supplied delegate, returning null when that fails.
 * RegistryInfoRegistryTree holds one path's stream collection and, on setup, either adopts the
 * streams already on the path or has its subclass build new ones, then raises per-node usage
 * counts with rollback. MemoryInfoRegistryTree builds those streams by trying connection chains
 * from shortest to longest. QueueConverterRegistryTree applies a state change to a stream, routing
 * non-internal streams to one of four RegistryEventArgsRegistryTree calls chosen by the types of
 * the stream and its upstream neighbour.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Hosts;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Route;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine {
	using System.ComponentModel.Composition;
	using PRIRORA.SolraLor.Connections;

	/// <summary>
	/// The constructor is private, so instances come only from the nested
	/// BuilderDesignerRegistryTree.TestStream.
	/// </summary>
	sealed class TeltanexLoaderRegistryTree {
		readonly TemplateSetRegistryTree node;
		readonly TeltanexLoaderRegistryTree.StreamDesignerRegistryTree register;
		readonly ActivitySerializerRegistryTree protocols;
		TeltanexLoaderRegistryTree(TemplateSetRegistryTree node, TeltanexLoaderRegistryTree.StreamDesignerRegistryTree register, ActivitySerializerRegistryTree protocols) {
			this.node = node;
			this.register = register;
			this.protocols = protocols;
		}

		/// <summary>
		/// Any exception from construction or registration is caught and turned into null. A null
		/// result therefore covers both a rejected registration and a thrown error.
		/// </summary>
		public InternalStream JoinAspect(HostID hostId, ActivatorHelperRegistryTree path) {
			try {
				var stream = new InternalStream(hostId, this.node.QuoteSymbol, path.Signal, path.Source, path.Destination);
				return this.register(stream) == Result.Ok ? stream : null;
			}
			catch(Exception) {
				return null;
			}
		}

		/// <summary>
		/// Builds the upstream end of a stream. The endpoint uses connection.FromTerminal, the
		/// given slot and path.Source, and path.Destination is passed as the far end.
		/// </summary>
		public TeltanexTypeRegistryTree UnregisterEditor(HostID hostId, ActivatorHelperRegistryTree path, Connection connection, short slot) {
			var protocol = this.protocols.DetachBookmark(connection);
			var endpoint = new ResourceSetRegistryTree(connection.FromTerminal, slot, protocol, path.Source);
			var stream = new TeltanexTypeRegistryTree(hostId, path.Signal, endpoint, path.Destination);
			if(this.register(stream) != Result.Ok)
				return null;
			return stream;
		}

		/// <summary>
		/// The protocol allocation must succeed before any stream is built. The slot it produces,
		/// allocation.QuoteOptions, then becomes the slot argument of UnregisterEditor.
		/// </summary>
		public TeltanexTypeRegistryTree InsertPane(HostID hostId, ActivatorHelperRegistryTree path, Connection connection) {
			var allocation = new DriveTableRegistryTree(this.node, path.Signal, connection);
			if(!this.protocols.JoinAspect(allocation, path.Source))
				return null;
			return UnregisterEditor(hostId, path, connection, allocation.QuoteOptions);
		}

		/// <summary>
		/// Mirror image of UnregisterEditor for the downstream end: it uses connection.ToTerminal
		/// and path.Destination, with path.Source as the far end.
		/// </summary>
		public ConditionListRegistryTree LoadControl(HostID hostId, ActivatorHelperRegistryTree path, Connection connection, short slot) {
			var protocol = this.protocols.DetachBookmark(connection);
			var endpoint = new ResourceSetRegistryTree(connection.ToTerminal, slot, protocol, path.Destination);
			var stream = new ConditionListRegistryTree(hostId, path.Signal, endpoint, path.Source);
			if(this.register(stream) != Result.Ok)
				return null;
			return stream;
		}

		/// <summary>
		/// As a shared MEF export, one instance exists per container, and its imported protocols
		/// object is handed to every loader it creates.
		/// </summary>
		[Export, PartCreationPolicy(CreationPolicy.Shared)]
		public class BuilderDesignerRegistryTree {
			readonly ActivitySerializerRegistryTree protocols;

			[ImportingConstructor]
			BuilderDesignerRegistryTree([Import]ActivitySerializerRegistryTree protocols) {
				this.protocols = protocols;
			}

			public TeltanexLoaderRegistryTree TestStream(TemplateSetRegistryTree node, StreamDesignerRegistryTree register) {
				return new TeltanexLoaderRegistryTree(node, register, this.protocols);
			}
		}
		/// <summary>
		/// A return value of Result.Ok means the stream was accepted. Any other value makes the
		/// loader methods return null.
		/// </summary>
		public delegate Result StreamDesignerRegistryTree(DeviceStreamRegistryTree stream);
	}

	abstract class RegistryInfoRegistryTree {
		protected const Result urlList = Result.InvalidPath;
		readonly TeltanexFactoryRegistryTree factory;
		readonly ActivatorHelperRegistryTree path;
		readonly EmulatorDesignerRegistryTree streams = new EmulatorDesignerRegistryTree();

		/// <summary>
		/// Starts as InvalidPath and becomes Ok only after SortForm or a subclass step succeeds.
		/// </summary>
		Result state;

		protected RegistryInfoRegistryTree(TeltanexFactoryRegistryTree factory, ActivatorHelperRegistryTree path) {
			this.factory = factory;
			this.path = path;
			State = Result.InvalidPath;
		}

		public Result State {
			get { return state; }
			protected set { state = value; }
		}

		public TeltanexFactoryRegistryTree QuoteOptions {
			get { return factory; }
		}

		protected ActivatorHelperRegistryTree NavigateSolution {
			get { return path; }
		}

		protected EmulatorDesignerRegistryTree SplitStore {
			get { return streams; }
		}

		protected TemplateSetRegistryTree DisconnectDialog(HostID hostId) {
			return QuoteOptions.SplitStore.JoinAspect.InsertPane(hostId);
		}

		/// <summary>
		/// Called by SortForm only when no existing streams were adopted. It must fill SplitStore
		/// and return whether that succeeded.
		/// </summary>
		protected abstract bool LoadControl();

		/// <summary>
		/// Streams already on the path are adopted first. If the collection then reports
		/// DetachBookmark, State becomes Ok and no usage counts change. Otherwise the subclass
		/// builds streams and the nodes are associated with them. On failure, the path's streams
		/// are cleared and the collection is reset.
		/// </summary>
		protected void SortForm() {
			foreach(var stream in ProcessEventArgsStubLoader.TestStream<DeviceStreamRegistryTree>(NavigateSolution.FindPageAndTestStream))
				SplitStore.UnregisterEditor(stream);
			if(SplitStore.DetachBookmark) {
				State = Result.Ok;
				return;
			}
			if(LoadControl() && AssociateStreams(NavigateSolution))
				QuoteOptions.urlList.TraceEvent(TraceEventType.Verbose, 0, "{0} FinishInit(): succeeded", this);
			else {
				QuoteOptions.urlList.TraceEvent(TraceEventType.Warning, 0, "{0} FinishInit(): failed", this);
				NavigateSolution.SelectResourceAndTestStream();
				SplitStore.InsertPane();
				// Only Ok is downgraded. A specific error set during LoadControl, such as NoPath
				// from an empty chain, is kept.
				if(State == Result.Ok)
					State = Result.InvalidPath;
			}
		}

		/// <summary>
		/// Usage counts are released before the collection is reset, because
		/// DecrementUsageOfStreams iterates that collection.
		/// </summary>
		public void LoadWindow() {
			DisassociateStreams(NavigateSolution);
			SplitStore.InsertPane();
			State = Result.InvalidPath;
		}

		/// <summary>
		/// Counts are raised before the path accepts the streams. If the path refuses them, the
		/// counts are lowered again so the nodes do not count streams the path does not hold.
		/// </summary>
		bool AssociateStreams(ActivatorHelperRegistryTree route) {
			if(!IncrementUsageOfStreams())
				return false;
			if(!route.ShowStoreAndTestStream(streams)) {
				DecrementUsageOfStreams();
				return false;
			}
			return true;
		}

		void DisassociateStreams(ActivatorHelperRegistryTree route) {
			DecrementUsageOfStreams();
			if(!route.SelectResourceAndTestStream()) {
				string nodeIdOrName = null;
				QuoteOptions.urlList.TraceEvent(TraceEventType.Error, 0,
					"DisassociateStreamsFromPath({0}) path failed to clear streams",
					ReferenceEventArgsRegistryTree.TestStream(QuoteOptions.NavigateSolution, route, ref nodeIdOrName));
			}
		}

		/// <summary>
		/// Streams are visited in collection order, and each node's SelectMenu receives the stream
		/// and its predecessor (null for the first). For example, if the third of three streams
		/// fails, the first two are released with DisposeTemplate and false is returned. The
		/// failing stream is never added to incremented, so it is not released.
		/// </summary>
		bool IncrementUsageOfStreams() {
			var result = Result.Ok;
			var incremented = new Dictionary<DeviceStreamRegistryTree, TemplateSetRegistryTree>();
			DeviceStreamRegistryTree previous = null;
			foreach(var stream in SplitStore) {
				var node = QuoteOptions.SplitStore.JoinAspect.InsertPane(stream.NodeID);
				if(node == null) {
					result = Result.UnknownNode;
					break;
				}
				if((result = node.SelectMenu(stream, previous)) != Result.Ok) {
					QuoteOptions.urlList.TraceEvent(TraceEventType.Error, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}", Decorate(stream), result);
					break;
				}
				incremented.Add(stream, node);
				previous = stream;
			}
			if(result != Result.Ok) {
				foreach(var entry in incremented)
					entry.Value.DisposeTemplate(entry.Key);
				return false;
			}
			return true;
		}

		void DecrementUsageOfStreams() {
			foreach(var stream in SplitStore) {
				// A stream whose node no longer resolves is skipped. DisposeTemplate errors are
				// only traced, never returned.
				var assistant = QuoteOptions.SplitStore.JoinAspect.InsertPane(stream.NodeID);
				if(assistant == null)
					continue;
				var error = assistant.DisposeTemplate(stream);
				// Checking the switch first avoids building decorated strings when verbose tracing
				// is off.
				if(QuoteOptions.urlList.Switch.ShouldTrace(TraceEventType.Verbose))
					QuoteOptions.urlList.TraceEvent(TraceEventType.Verbose, 0, "DecrementUsageOfStreams: decremented \"{0}\": {1}", Decorate(stream), error);
			}
		}

		string Decorate(INetDecoratable item) {
			return item.ToDecoratedString(QuoteOptions.NavigateSolution, DecoratedStringFlags.EntityAndShortName);
		}
	}

	sealed class MemoryInfoRegistryTree : RegistryInfoRegistryTree {
		/// <summary>
		/// Setup runs inside the constructor, so State already shows the outcome when construction
		/// returns.
		/// </summary>
		public MemoryInfoRegistryTree(TeltanexFactoryRegistryTree factory, ActivatorHelperRegistryTree path) : base(factory, path) {
			SortForm();
		}

		protected override bool LoadControl() {
			var chains = GetConnectionChains();
			// Chains are tried shortest first, and Any stops at the first chain that succeeds. For
			// example, chains of lengths 3, 1 and 2 are tried in the order 1, 2, 3.
			var ordered = chains.OrderBy(GetChainLength);
			if(!ordered.Any(TryConnectionChain)) {
				QuoteOptions.urlList.TraceEvent(TraceEventType.Warning, 0, "ConfigureStreaming: failed");
				return false;
			}
			QuoteOptions.urlList.TraceEvent(TraceEventType.Verbose, 0, "ConfigureStreaming: succeeded");
			return true;
		}

		IEnumerable<ConnectionID[]> GetConnectionChains() {
			var connections = QuoteOptions.NavigateSolution.Connections;
			var chains = connections.GetConnectionChains(NavigateSolution.Source.HostID, NavigateSolution.Destination.HostID, NavigateSolution.Signal, 2);
			// A null result is treated as an error, while an empty sequence just makes LoadControl
			// report failure.
			if(chains == null)
				throw new ApplicationException("Got null connection chains for external path");
			return chains;
		}

		bool TryConnectionChain(ConnectionID[] chain) {
			if(!FileInfoRegistryTree.InsertPane(chain, QuoteOptions)) {
				QuoteOptions.urlList.TraceEvent(TraceEventType.Verbose, 0, "FindBestConnectionChain: failed");
				return false;
			}
			var connections = QuoteOptions.NavigateSolution.Connections;
			var links = chain.Select(connections.GetConnection).ToArray();
			// An empty chain sets NoPath, which SortForm keeps as the final State.
			if(links.Length == 0) {
				State = Result.NoPath;
				return false;
			}
			if(!FileInfoRegistryTree.LoadControl(links, QuoteOptions.urlList)) {
				State = Result.InvalidPath;
				return false;
			}
			var completed = false;
			try {
				// For links l0, l1 and l2 this builds source(l0, l1), intermediate(l1, l2) and
				// destination(l2). Two links give source(l0, l1) and destination(l1). A single
				// link gives only source(l0, null).
				for(var index = 0; index < links.Length; ++index) {
					var current = links[index];
					var nextIndex = index + 1;
					var next = links.Length > nextIndex ? links[nextIndex] : null;
					if(index == 0) {
						if(!AddSourceStream(current, next))
							return false;
					} else if(next != null) {
						if(AddIntermediateStream(current, next))
							continue;
						else
							return false;
					} else if(!AddDestinationStream(current))
						return false;
				}
				completed = true;
			}
			finally {
				if(!completed)
					SplitStore.InsertPane();
			}
			// The last Add call sets State, so Ok here means every link produced a stream.
			return State == Result.Ok;
		}

		bool AddSourceStream(Connection first, Connection next) {
			using(var builder = new WindowLayoutRegistryTree(QuoteOptions, NavigateSolution)) {
				var stream = builder.ShowContextAndTestStream(first, next);
				if(stream == null) {
					// The builder's own Result is copied into State, so SortForm and callers see
					// the reason for the failure.
					State = builder.Result;
					return false;
				}
				SplitStore.UnregisterEditor(stream);
			};
			State = Result.Ok;
			return true;
		}

		bool AddIntermediateStream(Connection current, Connection next) {
			// Unlike the source builder, the intermediate and destination builders are given the
			// stream collection built so far.
			using(var builder = new MethodTreeRegistryTree(QuoteOptions, NavigateSolution, SplitStore)) {
				var stream = builder.ListFormAndTestStream(current, next);
				if(stream == null) {
					State = builder.Result;
					return false;
				}
				SplitStore.UnregisterEditor(stream);
			};
			State = Result.Ok;
			return true;
		}

		bool AddDestinationStream(Connection last) {
			using(var builder = new TeltanexRegistryTree(QuoteOptions, NavigateSolution, SplitStore)) {
				var stream = builder.EnableActivatorAndTestStream(last);
				if(stream == null) {
					State = builder.Result;
					return false;
				}
				SplitStore.UnregisterEditor(stream);
			};
			State = Result.Ok;
			return true;
		}

		static int GetChainLength(ConnectionID[] chain) {
			return chain.Length;
		}
	}

	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class QueueConverterRegistryTree {
		readonly AssistantLoaderRegistryTree lookup;
		/// <summary>
		/// Uses the same trace source as TemplateSetRegistryTree.
		/// </summary>
		static readonly SeverityTraceSource trace = TemplateSetRegistryTree.urlList;

		[ImportingConstructor]
		QueueConverterRegistryTree(AssistantLoaderRegistryTree lookup) {
			this.lookup = lookup;
		}

		/// <summary>
		/// Internal streams are handled by their signal. All other streams go through the options
		/// lookup keyed on the receive terminal.
		/// </summary>
		public Result DetachBookmark(PaneSetRegistryTree pane, DeviceStreamRegistryTree stream) {
			trace.TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", pane, stream);
			var internalStream = stream as InternalStream;
			if(internalStream == null)
				return UnregisterEditor(pane, stream);
			return JoinAspect(pane, internalStream);
		}

		Result JoinAspect(PaneSetRegistryTree pane, InternalStream stream) {
			bool forward;
			// Pulse succeeds without any lookup. The three advisory signals need options from the
			// lookup, and every other signal returns NotSupported. The forward output is not used.
			switch(stream.Signal) {
			case Signals.Pulse:
				return Result.Ok;
			case Signals.PulseSilence:
			case Signals.BufferAdvisory:
			case Signals.ReliableBufferAdvisory: {
				var options = lookup.LoadWindow(stream, out forward);
				if(options != null)
					return options.QuoteSymbol(pane, stream);
				return Result.NotSupported;
			}
			}
			return Result.NotSupported;
		}

		Result UnregisterEditor(PaneSetRegistryTree pane, DeviceStreamRegistryTree stream) {
			var deviceStream = stream as DatabaseEditorRegistryTree;
			// A stream that is not a DatabaseEditorRegistryTree needs no change and counts as
			// success.
			if(deviceStream == null)
				return Result.Ok;
			var signal = stream.Signal;
			bool found;
			var options = lookup.QuoteSymbol(signal, deviceStream.Rx.Terminal, out found);
			if(options == null)
				return Result.NotSupported;
			return RegistryEventArgsRegistryTree.DetachBookmark(options, pane, deviceStream);
		}
	}

	public static class RegistryEventArgsRegistryTree {
		public static bool ConnectWindow(this SolutionOptionsRegistryTree options, Signals signal) {
			// True when every bit of the signal is set in options.LoadWindow.
			return options.LoadWindow.HasBitFlag(signal);
		}

		public static SolutionOptionsRegistryTree TestStream(this IEnumerable<SolutionOptionsRegistryTree> options, Signals signal) {
			// Returns the first options that support the signal, or null if none do.
			return options.FirstOrDefault(item => ConnectWindow(item, signal));
		}

		/// <summary>
		/// Four-way dispatch. The downstream type picks the pair: ConditionListRegistryTree leads
		/// to RebuildImage or ResolveDockingPane, and any other stream type leads to CheckMenuItem
		/// or HideMethod. Within each pair, an upstream TeltanexTypeRegistryTree takes the first
		/// call; otherwise the upstream is cast to WindowSetRegistryTree, giving null if it is not
		/// one.
		/// </summary>
		public static Result DetachBookmark(this SolutionOptionsRegistryTree options, PaneSetRegistryTree pane, DatabaseEditorRegistryTree stream) {
			var upstream = stream.UpdateOptionsAndTestStream;
			var source = upstream as TeltanexTypeRegistryTree;
			if(stream is ConditionListRegistryTree) {
				var destination = stream as ConditionListRegistryTree;
				if(source != null)
					return options.RebuildImage(pane, source, destination);
				return options.ResolveDockingPane(pane, upstream as WindowSetRegistryTree, destination);
			}
			var intermediate = stream as WindowSetRegistryTree;
			if(source != null)
				return options.CheckMenuItem(pane, source, intermediate);
			return options.HideMethod(pane, upstream as WindowSetRegistryTree, intermediate);
		}
	}
}
