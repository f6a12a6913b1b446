using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.RoutingEngine.Streaming
{
	internal static class ConnectionTypeDriveConverter
	{
		public static IEnumerable<StreamingNode> OrderResource(this Router router)
		{
			var hosts = router.RouteStreamer.Nodes;
			// Hosts whose id has no streaming node in this router are skipped, so the result
			// follows the order of AllHosts and may be shorter.
			return from hostId in from host in NetManager.Instance.Hosts.AllHosts
			                      select host.Address.HostID
			       select hosts.Get(hostId)
			       into node
			       where node != null
			       select node;
		}

		public static IEnumerable<Stream> AddCommand(this Router router)
		{
			return router.OrderResource()
			             .SelectMany(node => node.OrderResource());
		}

		public static Stream CheckComponent(this Router router, uint runtimeUid)
		{
			// Returns null when no stream on any known host has the given id; the first match wins
			// if ids repeat.
			return router.AddCommand()
			             .FirstOrDefault(stream => stream.RuntimeUid == runtimeUid);
		}

		public static IEnumerable<Stream> CleanAspect(this Router router, IStreamsOut source)
		{
			// ToArray takes a snapshot of the matching streams, so recursion that changes the
			// stack does not re-run this query midway.
			return router.AddCommand()
			             .OfType<IStreamsIn>()
			             .Where(stream => SortVector(stream) == source)
			             .Cast<Stream>()
			             .ToArray();
		}

		public static Stream SortVector(IStreamsIn streamIn)
		{
			if (streamIn == null) return null;

			return streamIn.FeedingStream as Stream;
		}

		public static IEnumerable<IEnumerable<Stream>> DisposeGroup(this Router router, IStreamsOut source)
		{
			var streams = new Stack<Stream>();

			// A source that is not a Stream is pushed as null; the cast to IStreamsOut then fails
			// and the single chain produced holds just that null.
			streams.Push(source as Stream);

			return router.DisposeGroup(streams);
		}


		/// <summary> Generates all individual stream chains based on the outs of the first stream
		/// </summary>
		/// <param name="streams">The chain explored so far, with its last stream on top.</param>
		public static IEnumerable<Stream[]> DisposeGroup(this Router router, Stack<Stream> streams)
		{
			// The top of the stack is the last stream of the chain so far; a stream that is not an
			// IStreamsOut has no outs, so the chain ends there.
			var outOfTerms = streams.Peek() as IStreamsOut;

			if (outOfTerms == null) // If we're at a sink...
			{
				// This stream chain stops here: Produce it and return
				yield return streams.Reverse()
				                    .ToArray();
				yield break;
			}

			// Recursively explore outs
			foreach (var command in router.CleanAspect(outOfTerms))
			{
				activeNamesPush(streams, command);

				// Ask the next stream to generate the rest of its path
				foreach (var nextStreamPath in router.DisposeGroup(streams))
				{
					yield return nextStreamPath;
				}

				// Done exploring the stream: Remove it and go to next one
				streams.Pop();
			}
		}

		private static void activeNamesPush(Stack<Stream> streams, Stream stream)
		{
			streams.Push(stream);
		}

		/// <summary>
		/// Converts a named, higher-level routes specifier to an addressed routes specifier.
		/// </summary>
		/// <param name="router">The router whose trace receives the messages.</param>
		/// <param name="namedSpecifier">The named routes specifier to resolve.</param>
		/// <param name="behaviourFlag">Passed on to the routing behaviour of the resolved specifier.</param>
		/// <param name="addressedSpecifier">Receives the resolved specifier, or null on failure.</param>
		/// <returns>Result.Ok on success, otherwise the reason of the failure.</returns>
		public static Result QuoteActivity(this Router router, NamedRoutesSpecifier namedSpecifier, bool behaviourFlag,
		                         out AddressedRoutesSpecifier addressedSpecifier)
		{
			PriroraAssert.Assert(namedSpecifier != null);

			// Set first so every early return leaves the out parameter null.
			addressedSpecifier = null;

			var sources = namedSpecifier.Sources.ToArray();
			var destinations = namedSpecifier.Destinations.ToArray();

			HostID clientId;

			var ClientName = namedSpecifier.ClientName;
			// With no client name the local host is the routing client; a named client must
			// resolve to a set host id or resolution stops.
			if (ClientName == null)
			{
				clientId = NetManager.Instance.LocalId;

				router.Trace.TraceEvent(TraceEventType.Verbose, 0,
				                        "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client", clientId);
			}
			else
			{
				// Validate client name
				Address clientAddress;
				try
				{
					clientAddress = NetManager.Instance.Domains.Resolve(ClientName, IoStyle.Client);
				}
				catch (FormatException)
				{
					router.Trace.TraceEvent(TraceEventType.Error, 0,
					                        "ResolveToAddressedRoutesSpecifier: badly formatted client {0}", ClientName);
					return Result.UnknownClient;
				}
				clientId = clientAddress.HostID;
				if (!clientId.IsSet)
				{
					router.Trace.TraceEvent(TraceEventType.Error, 0,
					                        "ResolveToAddressedRoutesSpecifier: unknown client {0}", ClientName);

					return Result.UnknownClient;
				}
			}
			
			List<Address> sourceAddresses = new List<Address>();

			// The first failing source aborts the whole request; empty source or destination lists
			// resolve without error.
			foreach (var source in sources)
			{
				try
				{
					var result = NetManager.Instance.Domains.Resolve(source, IoStyle.Source);
					// An address qualified to less than a port cannot name a single stream, so it
					// counts as unknown.
					if (result.QualifiedTo < DomainLevel.Port)
					{
						router.Trace.TraceEvent(TraceEventType.Error, 0,
						                        "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'", source);
						return Result.UnknownSource;
					}
					router.Trace.TraceEvent(TraceEventType.Verbose, 0,
					                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", result, source);
					sourceAddresses.Add(result);
				}
				catch (FormatException)
				{
					router.Trace.TraceEvent(TraceEventType.Error, 0,
					                        "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'", source);
					return Result.UnknownSource;
				}
			}
				
			List<Address> destAddresses = new List<Address>();

			foreach (var dest in destinations)
			{
				try
				{
					var result = NetManager.Instance.Domains.Resolve(dest, IoStyle.Destination);

					if (result.QualifiedTo < DomainLevel.Port)
					{
						router.Trace.TraceEvent(TraceEventType.Error, 0,
						                        "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'", dest);
						return Result.UnknownDestination;
					}

					router.Trace.TraceEvent(TraceEventType.Verbose, 0,
					                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", result, dest);

					destAddresses.Add(result);
				}
				catch (FormatException)
				{
					router.Trace.TraceEvent(TraceEventType.Error, 0,
					                        "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'", dest);
					return Result.UnknownDestination;
				}
			}

			addressedSpecifier = new AddressedRoutesSpecifier(sourceAddresses, destAddresses)

			{
				ClientId = clientId,
				Layer = namedSpecifier.Layer,
				Behaviour = new RoutingBehaviour(FailurePolicy.Abort, namedSpecifier.ReplaceMode, behaviourFlag)
			};

			return Result.Ok;
		}
	}
}
