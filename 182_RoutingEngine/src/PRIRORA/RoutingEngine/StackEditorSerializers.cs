using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Configures streaming on a path
	/// </summary>
	/// <remarks>
	/// Assumes: Path is neither null nor empty
	/// </remarks>
	internal abstract class DockingPaneTableEditorSerializer
	{
		private readonly Path path;
		private readonly List<Stream> streams = new List<Stream>();

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("StreamConfigurer", SourceLevels.Information);

		/// <summary>
		/// Creates an instance of <see cref="DockingPaneTableEditorSerializer"/> for a path.
		/// </summary>
		public static DockingPaneTableEditorSerializer AllocateEditor(Path path)
		{
			if (path.IsInternal)
			{
				// Internal paths get a single host-local stream; every other path goes to
				// ContextQueueEditorSerializer.
				return new DockingPaneSettingsEditorSerializer(path);
			}
			return new ContextQueueEditorSerializer(path);
		}

		protected DockingPaneTableEditorSerializer(Path path)
		{
			PriroraAssert.Assert(path != null, "Path must not be null");
			// Streams collected here are handed to the path with SplitResourceAndReplaceBuilder,
			// so a path that already carries streams is rejected.
			PriroraAssert.Assert(!path.Streams.Any(), "Path must not have any existing streams");

			this.path = path;
		}

		/// <summary>
		/// Gets the owning path.
		/// </summary>
		protected Path Path
		{
			get { return path; }
		}

		/// <summary>
		/// Gets the configured streams.
		/// </summary>
		protected List<Stream> Streams
		{
			get { return streams; }
		}

		/// <summary>
		/// Configures streams and stores streams if successful
		/// </summary>
		/// <returns>
		/// <see cref="Result.Ok"/> if all streams were successfully retrieved and provisioned,
		/// otherwise, a value other than <see cref="Result.Ok"/>.
		/// </returns>
		[PublicAPI]
		public Result LoadAssistant()
		{
			// Streams are first collected by the subclass, then their usage is incremented on each
			// node; the path only receives them when both steps succeed.
			var result = UncheckStream();
			if (result.IsOk())
			{
				result = QuoteTreeNode();
				if (result.IsOk())
				{
					// The path only gets the streams after every node has accepted its usage
					// increment, so a partial failure leaves the path untouched.
					Path.SplitResourceAndReplaceBuilder(Streams);
					// Runs only after the streams have been handed to the path and only logs; it
					// never changes the result or the stream list.
					SelectProject();
					trace.TraceEvent(TraceEventType.Verbose, 0,
						"{0} ConfigureStreaming: successfully configured and stored streams.", this);
					return result;
				}
				trace.TraceEvent(TraceEventType.Verbose, 0,
					"{0} ConfigureStreaming: failed incrementing usage of streams.", this);
			}
			else
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ConfigureStreaming: failed configuring streams.", this);
			}

			// On any failure the collected streams are dropped, so a later call starts from an
			// empty list.
			Streams.Clear();
			return result;
		}

		private void SelectProject()
		{
			var temp = Streams.ToArray();
			// Only a three-stream chain is checked: the first must be an OriginStream feeding the
			// second, and the second must name the first as its feeding stream. Other lengths are
			// not checked.
			if (temp.Length == 3)
			{
				var originStream = temp[0] as OriginStream;
				var throughStream = temp[1] as IStreamsIn;
				if (originStream != null && throughStream != null && originStream.StreamToFeed != null)
				{
					if (originStream.StreamToFeed != throughStream)
					{
						trace.TraceEvent(TraceEventType.Error, 0,
							"originStream.StreamToFeed ({0}) != throughStream ({1})", originStream.StreamToFeed,
							throughStream);
					}
					if (originStream != throughStream.FeedingStream)
					{
						trace.TraceEvent(TraceEventType.Error, 0, "originStream ({0}) != throughStream.FeedingStream ({1})",
							originStream, throughStream.FeedingStream);
					}
				}
			}
		}

		/// <summary>
		/// Increments usage entries and stores successful streams on their respective nodes.
		/// </summary>
		private Result QuoteTreeNode()
		{
			Result result = Result.Ok;
			// Records only the streams whose increment succeeded, so a rollback undoes exactly
			// those and nothing more.
			var streamingNodes = new Dictionary<Stream, StreamingNode>();
			Stream previousStream = null;
			foreach (Stream stream in Streams)
			{
				var node = RouteStreamer.Instance.Nodes.Get(stream.NodeID);
				if (node == null)
				{
					result = Result.UnknownNode;
					break;
				}

				// Each stream is passed together with its predecessor on the path; the first
				// stream gets null.
				result = node.CloseBookmark(stream, previousStream);
				if (!result.IsOk())
				{
					trace.TraceEvent(TraceEventType.Verbose, 0, "IncrementUsageOfStreams: failed at \"{0}\": {1}",
						QuoteResource(stream), result);
					break;
				}

				// Dictionary.Add throws if the same stream appears twice in the list.
				streamingNodes.Add(stream, node);
				previousStream = stream;
			}

			// On failure, every increment already made is undone with OrderTreeNode. The stream
			// that failed is not in the map and is not undone. When the node is missing, result is
			// UnknownNode and the same rollback runs.
			if (!result.IsOk())
			{
				foreach (var pair in streamingNodes)
				{
					pair.Value.OrderTreeNode(pair.Key);
				}
			}
			return result;
		}

		private string QuoteResource(INetDecoratable netDecoratable)
		{
			PriroraAssert.Assert(netDecoratable != null, "netDecoratable is null");
			return netDecoratable.ToDecoratedString(DecoratedStringFlags.IdOnly);
		}

		/// <summary>
		/// Configures internal streaming for the path.
		/// </summary>
		protected abstract Result UncheckStream();
	}

	internal sealed class DockingPaneSettingsEditorSerializer : DockingPaneTableEditorSerializer
	{
		public DockingPaneSettingsEditorSerializer(Path path)
			: base(path)
		{
			PriroraAssert.Assert(Path.IsInternal, "Path is not suitable for internal streaming");
		}

		protected override Result UncheckStream()
		{
			// Internal streaming lives entirely on the source host, so the node is looked up by
			// the source's HostID.
			StreamingNode node = RouteStreamer.Instance.Nodes.Get(Path.Source.HostID);
			if (node == null)
			{
				return Result.UnknownNode;
			}

			// An existing internal stream for the path is reused; only when there is none is one
			// built, and only a DynamicStreamingNode can build one.
			InternalStream stream = node.UncheckStream(Path);

			if (stream == null)
			{
				var dynamicNode = node as DynamicStreamingNode;
				if (dynamicNode == null)
				{
					return Result.UnknownStream;
				}
				HostID localhost = NetManager.Instance.LocalId;

				// The builder can return Ok and still give no stream; that case is reported as
				// InsufficientResources, not as success.
				Result result = dynamicNode.StreamBuilder.UncheckStream(localhost, Path, out stream);

				if (!result.IsOk())
				{
					return result;
				}

				if (stream == null) // normal creation has failed
				{
					return Result.InsufficientResources;
				}
			}
			// An internal path always yields exactly one stream.
			Streams.Add(stream);
			return Result.Ok;
		}
	}

	internal static class ProcessStackEditorSerializer
	{
		/// <summary>
		/// Returns the last stream, or null when the list is empty, instead of throwing.
		/// </summary>
		public static Stream ChangeProcess(this List<Stream> streams)
		{
			if (streams.Count == 0)
			{
				return null;
			}
			return streams[streams.Count - 1];
		}
	}
	/// <summary>
	/// Applies state changes to streams through their signal type streamers.
	/// </summary>
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class MemoryStackEditorSerializer
	{
		private readonly SignalTypeStreamerRegistry streamerRegistry;

		private static readonly SeverityTraceSource trace = StreamingNode.Trace;

		[ImportingConstructor]
		private MemoryStackEditorSerializer(SignalTypeStreamerRegistry streamerRegistry)
		{
			this.streamerRegistry = streamerRegistry;
		}

		/// <summary>
		/// Configures a stream.
		/// </summary>
		/// <returns>
		/// <see cref="Result.Ok"/> if the action has been successful, or another value on error.
		/// </returns>
		public Result PublishSelection(StateChange stateChange, Stream stream)
		{
			PriroraAssert.Assert(stream != null, "stream != null");

			trace.TraceEvent(TraceEventType.Verbose, 0, "ChangeStateOfStream({0}, {1})", stateChange, stream);

			var internalStream = stream as InternalStream;
			if (internalStream != null)
			{
				return UncheckStream(stateChange, internalStream);
			}
			else
			{
				return LoadMenu(stateChange, stream);
			}
		}

		private Result UncheckStream(StateChange stateChange, InternalStream internalStream)
		{
			PriroraAssert.Assert(internalStream != null, "internalStream != null");

			// Control streams need no configuration and always succeed; unknown signal types, or a
			// missing streamer, give NotSupported.
			switch (internalStream.Signal)
			{
				case Signals.Control:
					return Result.Ok;
				case Signals.Tty:
				case Signals.Generic:
				case Signals.Netmsg:
					IStreamsSignalTypes streamer =
						streamerRegistry.GetInternalSignalStreamer(internalStream, out var extendsController);
					return streamer != null ? streamer.ConfigureInternal(stateChange, internalStream) : Result.NotSupported;
				default:
					return Result.NotSupported;
			}
		}

		private Result LoadMenu(StateChange stateChange, Stream stream)
		{
			PriroraAssert.Assert(stream != null, "externalStream != null");

			var externalStream = stream as IStreamsIn;
			// Streams that are not IStreamsIn have nothing to configure and count as success.
			if (externalStream == null) //uninterestingly stream
			{
				return Result.Ok;
			}

			Signals signal = stream.Signal;
			// The external streamer is chosen by both the signal and the receiving terminal.
			IStreamsSignalTypes streamer = streamerRegistry.GetExternalSignalStreamer(signal, externalStream.Rx.Terminal);
			return streamer?.ConfigureExternalStream(stateChange, externalStream) ?? Result.NotSupported;
		}
	}

	/// <summary>
	/// Describes a route by its source and destination addresses.
	/// </summary>
	internal class DockingPaneInvokerEditorSerializer
	{
		private readonly Address _source;
		private readonly Address _destination;
		private readonly IGeneratesRouteName routeNameGenerator;

		public DockingPaneInvokerEditorSerializer(Address source, Address destination)
		{
			_source = source;
			_destination = destination;
			// The generator is read once, when the object is built; ToString uses that instance
			// even if the provider changes later.
			routeNameGenerator = RouteNameGeneratorProvider.RouteNameGenerator;
		}

		public override string ToString()
		{
			return routeNameGenerator.GenerateRouteName(_source, _destination);
		}
	}

	/// <summary>
	/// Holds the addressed routes specifier and the router of a snapshotting context.
	/// </summary>
	internal class DriveTypeEditorSerializer : DisposableObject
	{
		private AddressedRoutesSpecifier _addressedRoutesSpecifier;
		private Router _router;

		public DriveTypeEditorSerializer(SnapshottingContext context, AddressedRoutesSpecifier addressedRoutesSpecifier)
		{
			AddressedRoutesSpecifier = addressedRoutesSpecifier;
			Router = context.Router;
		}

		/// <summary>
		/// Gets the <see cref="RoutingEngine.AddressedRoutesSpecifier"/>.
		/// </summary>
		public AddressedRoutesSpecifier AddressedRoutesSpecifier
		{
			get { return _addressedRoutesSpecifier; }
			private set { _addressedRoutesSpecifier = value; }
		}

		/// <summary>
		/// Gets the <see cref="RoutingEngine.Router"/>.
		/// </summary>
		public Router Router
		{
			get { return _router; }
			private set { _router = value; }
		}

		/// <summary>
		/// Disposes this and all dependent objects.
		/// </summary>
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				if (canDisposeManagedResources)
				{
					// The references are released only on explicit disposal; ToString after that
					// throws because the specifier is null.
					AddressedRoutesSpecifier = null;
					Router = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}

		public override string ToString()
		{
			return AddressedRoutesSpecifier.ToDecoratedString(DecoratedStringFlags.IdOnly);
		}
	}

	/// <summary>
	/// Editor that keeps track of routes during process stack editing
	/// </summary>
	internal class OutlineStackEditorSerializer
	{
		private readonly Dictionary<string, HashSet<DockingPaneInvokerEditorSerializer>> _hostedRoutes;

		public OutlineStackEditorSerializer()
		{
			_hostedRoutes = new Dictionary<string, HashSet<DockingPaneInvokerEditorSerializer>>();
		}

		internal void ReplaceBuilder(Route route, DriveTypeEditorSerializer driveType)
		{
			Address source = driveType.AddressedRoutesSpecifier.Sources.FirstOrDefault();
			Address destination = driveType.AddressedRoutesSpecifier.Destinations.FirstOrDefault();

			// Only the first source and the first destination are used. If either is missing, the
			// route is skipped without a warning.
			if (source == default(Address) || destination == default(Address))
			{
				return;
			}

			if (RouteDatabase.Instance.GetRoute(source, destination) != null && route.IsExternalRoute())
			{
				switch (route.ActivityStatus)
				{
					case Route.Activity.Uninitialised:
						// Collects the domain names of those endpoints that are neither local nor
						// in an online domain; each one becomes a key for an offline warning.
						IEnumerable<string> netDecorators = UncheckStream(new [] { source, destination })
							.WhereNotNull();
						foreach (var netDecorator in netDecorators)
						{
							if (!_hostedRoutes.ContainsKey(netDecorator))
							{
								_hostedRoutes[netDecorator] = new HashSet<DockingPaneInvokerEditorSerializer>();
							}

							// The set is keyed by DockingPaneInvokerEditorSerializer, which
							// overrides neither Equals nor GetHashCode, so adding the same route
							// again makes a second entry.
							_hostedRoutes[netDecorator].Add(new DockingPaneInvokerEditorSerializer(source, destination));
						}
						break;
					case Route.Activity.Active:
						if (!route.IsLocallyOwned())
						{
							StatusBar.SendMessage(
								new WarningMsgEventArgs("Route " + route.ToDecoratedString(DecoratedStringFlags.IdOnly) + " is not owned by this console"));
						}
						break;
				}
			}
		}

		public void PublishSelection()
		{
			// For each offline domain, one warning is posted per route, then a summary line. The
			// map is cleared afterwards, so each batch is reported once.
			foreach (var netDecorator in _hostedRoutes)
			{
				foreach (var route in _hostedRoutes[netDecorator.Key])
				{
					StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route offline: {0}", route)));
				}

				StatusBar.SendMessage(new WarningMsgEventArgs("Some routes were not initialised because " +
				                                              netDecorator.Key + " is offline"));
			}
			_hostedRoutes.Clear();
		}

		private static IEnumerable<string> UncheckStream(params Address[] netDecoratables)
		{
			string result;
			foreach (Address netDecoratable in netDecoratables)
			{
				HostID netID = netDecoratable.HostID;
				// A local host is never reported. An online remote host sets result but is
				// skipped, so only offline or unknown domains are yielded.
				if (netID.Equals(RouteHelpers.GetLocalHostId()) || LoadMenu(netDecoratable.HostID, out result))
				{
					continue;
				}
				yield return result;
			}
		}

		private static bool LoadMenu(HostID netID, out string netDecorator)
		{
			Address netAddress = new Address(netID);
			DomainName domainName = NetManager.Instance.Domains.Lookup(netAddress);
			// The name is set before the online check, so an offline domain still comes back with
			// its name.
			netDecorator = domainName.ToString();
			Domain domain = NetManager.Instance.Domains.GetDomain(netAddress);
			// A domain that cannot be found counts as offline.
			return domain != null && domain.NetStatus == NetworkStatus.Online;
		}
	}

	/// <summary>
	/// Stores which domain is assigned to which key.
	/// </summary>
	/// <remarks>
	/// Access is synchronised with a reader-writer lock.
	/// </remarks>
	internal sealed class ToolboxProviderEditorSerializer<T0> where T0 : class
	{
		private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private readonly Dictionary<T0, Domain> _mapIntegerToDomain = new Dictionary<T0, Domain>();
		private readonly Dictionary<Address, T0> _mapAddressToInt = new Dictionary<Address, T0>();

		/// <summary>
		/// Gets all keys that have a domain assigned.
		/// </summary>
		public T0[] UncheckStream
		{
			get
			{
				using (_lock.Read())
				{
					return _mapIntegerToDomain.Keys.ToArray();
				}
			}
		}

		/// <summary>
		/// Assigns the domain to this key.
		/// </summary>
		public bool LoadMenu(T0 key, Domain value)
		{
			_lock.EnterWriteLock();
			try
			{
				// Both maps must stay one-to-one: a key maps to one domain, and a domain address
				// maps back to one key.
				if (_mapIntegerToDomain.ContainsKey(key))
				{
					throw new ArgumentException(string.Format("Key {0} is already present in collection", key), "key");
				}

				// The address is checked before the key is added, so a duplicate address throws
				// with both maps unchanged.
				if (_mapAddressToInt.ContainsKey(value.Address))
				{
					throw new ArgumentException(string.Format("Key {0} is already present in collection", value.Address), "domain");
				}
				_mapIntegerToDomain.Add(key, value);
				_mapAddressToInt.Add(value.Address, key);
				return true;
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Removes the domain assigned to a key.
		/// </summary>
		public bool GenerateAssembly(T0 key)
		{
			_lock.EnterWriteLock();
			try
			{
				Domain value;
				if (!_mapIntegerToDomain.TryGetValue(key, out value))
				{
					return false;
				}

				_mapIntegerToDomain.Remove(key);
				// Both directions are removed together, so the two maps stay in step.
				_mapAddressToInt.Remove(value.Address);
				return true;
			}
			finally
			{
				_lock.ExitWriteLock();
			}
		}

		public void GenerateAssembly(Dictionary<T0, Address> map)
		{
			using (_lock.Write())
			{
				foreach (var pair in map)
				{
					// Removes by the addresses the caller supplies, not by the stored domain's
					// address, so a mismatched pair can leave a reverse entry behind. Keys that
					// are missing are ignored.
					_mapIntegerToDomain.Remove(pair.Key);
					_mapAddressToInt.Remove(pair.Value);
				}
			}
		}

		/// <summary>
		/// Returns <c>true</c> if the key exists in the map.
		/// </summary>
		public bool DisconnectPage(T0 key)
		{
			_lock.EnterReadLock();
			try
			{
				return _mapIntegerToDomain.ContainsKey(key);
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		public Domain ViewServer(T0 key)
		{
			_lock.EnterReadLock();
			try
			{
				Domain value;
				return _mapIntegerToDomain.TryGetValue(key, out value) ? value : null;
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		/// <summary>
		/// Returns the matching domain address if the specified key exists in the map,
		/// otherwise returns <see cref="Address.FullyMasked"/>.
		/// </summary>
		public Address ConnectDatabase(T0 key)
		{
			_lock.EnterReadLock();
			try
			{
				Domain value;
				// FullyMasked stands for a key that is not present, so callers must not treat it
				// as a real address.
				return _mapIntegerToDomain.TryGetValue(key, out value) ? value.Address : Address.FullyMasked;
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		/// <summary>
		/// Gets a key given a value address.
		/// If a straight look up fails, this method will try to canonicalise the address
		/// for block node host types.
		/// </summary>
		/// <returns>
		/// If the look up succeeded, the key associated with the value.
		/// </returns>
		public T0 CloseBookmark(Address value, out int foundChildAddress)
		{
			foundChildAddress = 0;
			_lock.EnterReadLock();
			try
			{
				switch (value.QualifiedTo)
				{
					case DomainField.NetAddress:
						T0 key;
						return _mapAddressToInt.TryGetValue(value, out key) ? key : default(T0);
					case DomainField.ChildAddress:
						if (_mapAddressToInt.TryGetValue(value, out key))
						{
							return key;
						}
						else
						{
							// For the parent fallback, the child index is Component minus one. For
							// example, Component 3 gives foundChildAddress 2. It is set even when
							// the parent lookup fails too.
							foundChildAddress = value.Component - 1;
							Address parentAddress = value.CreateNester();
							if (_mapAddressToInt.TryGetValue(parentAddress, out key))
							{
								return key;
							}
							else
							{
								return default(T0);
							}
						}
					default:
						foundChildAddress = 0;
						return default(T0);
				}
			}
			finally
			{
				_lock.ExitReadLock();
			}
		}

		/// <summary>
		/// Gets a key given a value address.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="tryCanonicaliseChildNodeAddress">
		/// <c>true</c> to also try the canonicalised address for block node host types
		/// when a straight look up fails.
		/// </param>
		/// <returns>
		/// If the look up succeeded, the key associated with the value.
		/// </returns>
		public T0 CloseBookmark(Address value, bool tryCanonicaliseChildNodeAddress)
		{
			using (_lock.Read())
			{
				T0 outValue;
				switch (value.QualifiedTo)
				{
					case DomainField.NetAddress:
						// Unlike the other overload, parent canonicalisation is only tried when
						// the caller asks for it, and no child index is reported.
						return _mapAddressToInt.TryGetValueOrDefault(value);
					case DomainField.ChildAddress:
						if (_mapAddressToInt.TryGetValue(value, out outValue))
						{
							return outValue;
						}

						if (tryCanonicaliseChildNodeAddress)
						{
							// for block nodes, set the component to 0
							var neighbor = value.CreateNester();
							if (_mapAddressToInt.TryGetValue(neighbor, out outValue))
							{
								return outValue;
							}
						}
						return default(T0);
					default:
						return default(T0);
				}
			}
		}
	}
}
