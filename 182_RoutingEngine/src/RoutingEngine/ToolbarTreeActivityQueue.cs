  /*
   * Walks the router's streaming graph and turns named route requests into addressed ones. Nodes
   * are gathered per known host and flattened into their streams, which can then be found by
   * runtime id or by the output stream that feeds them. That feeder lookup drives a depth-first
   * search listing every chain from one output stream to a stream with no outputs. Separately, a
   * named route specifier is resolved through the domain registry into a client host and
   * addresses, stopping at the first name that fails.
   */
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;

  using PRIRORA.SolraLor;
  using PRIRORA.SolraLor.Domains;
  using PRIRORA.RoutingEngine;
  using PRIRORA.RoutingEngine.Streaming;
  using PRIRORA.NetworkTypes.RoutingAssignerArgs;
  using PRIRORA.UtilsLib;

  namespace PRIRORA.RoutingEngine
  {
    internal static class ToolbarTreeActivityQueue
    {
      /// <summary>
      /// Hosts with no streaming node in this router are skipped; the query is lazy, so the host
      /// list is read again each time the result is enumerated.
      /// </summary>
      public static IEnumerable<StreamingNode> PublishDeployment(this Router queryHeader) {
        var nodes = queryHeader.RouteStreamer.Nodes;
        var nodeLength =
          from host in NetManager.Instance.Hosts.AllHosts
          select host.Address.HostID into hostId
          select nodes.Get(hostId)
          into node
          where node != null
          select node;
        return nodeLength;
      }

      public static IEnumerable<Stream> FindStore(this Router queryHeader) {
        var streams = queryHeader.PublishDeployment().SelectMany(node => node.PublishDeployment());
        return streams;
      }

      public static Stream BuildAssistant(this Router queryHeader, uint currentKeywords) {
        // Returns null when no stream has this runtime id; it is a linear scan over every node's
        // streams.
        var stream = queryHeader.FindStore().FirstOrDefault(_ => _.RuntimeUid == currentKeywords);
        return stream;
      }

      public static IEnumerable<Stream> FreeCondition(this Router queryHeader, IStreamsOut currentKeywords) {
        var streams =
          from x in queryHeader.FindStore().OfType<IStreamsIn>()
          where (object) ConnectEmulator(x) == currentKeywords
          select (Stream) x;
        // Materialised so the full stream scan runs once per call rather than on each enumeration.
        return streams.ToArray();
      }

      public static Stream ConnectEmulator(IStreamsIn queryHeader) {
        if (queryHeader == null) {
          return null;
        }

        // Also returns null when the feeding stream is not a Stream.
        return queryHeader.FeedingStream as Stream;
      }

      public static IEnumerable<IEnumerable<Stream>> JoinCommand(this Router queryHeader, IStreamsOut currentKeywords) {
        var streams = new Stack<Stream>();
        // The search path is seeded with the given stream, so each yielded path begins with it.
        streams.Push(currentKeywords as Stream);
        return queryHeader.JoinCommand(streams);
      }

      /// <summary>
      /// Example: if A feeds B and C, B has no outputs, and C feeds D, which has no outputs, this
      /// yields [A, B] and then [A, C, D].
      /// </summary>
      public static IEnumerable<Stream[]> JoinCommand(this Router queryHeader, Stack<Stream> currentKeywords) {
        var last = currentKeywords.Peek() as IStreamsOut;

        if (null == last) {
          // A stream without outputs ends a path. The stack enumerates top first, so reversing
          // puts the starting stream first. ToArray snapshots the path before the stack changes
          // again.
          yield return currentKeywords.Reverse().ToArray();

          yield break;
        }

        var nextReason = queryHeader;
        // An output stream with no readers yields nothing, so that branch produces no path at all.
        foreach (var next in nextReason.FreeCondition(last)) {
          currentKeywords.Push(next);
          // This is the same stack, not a copy; the push before and the pop after keep it matching
          // the current branch.
          var copy = currentKeywords;

          foreach (var routing in nextReason.JoinCommand(copy)) {
            yield return routing;
          }

          currentKeywords.Pop();
        }
      }

      /// <summary>
      /// On any failure timerMap stays null and the first failing name decides the result.
      /// Exceptions other than FormatException from resolution propagate to the caller.
      /// </summary>
      public static Result ChangeVector(this Router queryHeader, NamedRoutesSpecifier currentKeywords, bool firstUserData, out AddressedRoutesSpecifier timerMap)
      {
        PriroraAssert.Assert(currentKeywords != null);

        timerMap = null;

        var namedSources = currentKeywords.Sources.ToArray();
        var namedDestinations = currentKeywords.Destinations.ToArray();

        HostID hostId;
        var namedClient = currentKeywords.ClientName;

        if (namedClient == null)
        {
          // With no client named, the local host becomes the routing client.
          hostId = NetManager.Instance.LocalId;
          queryHeader.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                        "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client", hostId);
        }
        else
        {
          try
          {
            var client = NetManager.Instance.Domains.Resolve(namedClient, IoStyle.GenericIO);
            hostId = client.HostID;
          }
          catch (FormatException)
          {
            queryHeader.Trace.TraceEvent(TraceEventType.Error, 0,
                                          "ResolveToAddressedRoutesSpecifier: badly formatted client {0}", namedClient);

            return Result.UnknownClient;
          }

          // A name can resolve without throwing yet give an unset host id; that also counts as an
          // unknown client.
          if (!hostId.IsSet)
          {
            queryHeader.Trace.TraceEvent(TraceEventType.Error, 0,
                                          "ResolveToAddressedRoutesSpecifier: unknown client {0}", namedClient);

            return Result.UnknownClient;
          }
        }

        var sources = new List<Address>();

        foreach (var namedSource in namedSources)
        {
          try
          {
            var source = NetManager.Instance.Domains.Resolve(namedSource, IoStyle.Src);

            // Addresses qualified below RouteOnly are rejected just like malformed names.
            if (source.QualifiedTo < AddressUsage.RouteOnly)
            {
              queryHeader.Trace.TraceEvent(TraceEventType.Error, 0,
                                            "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'", namedSource);

              return Result.UnknownSource;
            }

            queryHeader.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                          "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", source, namedSource);

            sources.Add(source);
          }
          catch (FormatException)
          {
            queryHeader.Trace.TraceEvent(TraceEventType.Error, 0,
                                          "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'", namedSource);

            return Result.UnknownSource;
          }
        }

        var destinations = new List<Address>();

        foreach (var namedDestination in namedDestinations)
        {
          try
          {
            var destination = NetManager.Instance.Domains.Resolve(namedDestination, IoStyle.Dst);

            if (destination.QualifiedTo < AddressUsage.RouteOnly)
            {
              queryHeader.Trace.TraceEvent(TraceEventType.Error, 0,
                                            "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'", namedDestination);

              return Result.UnknownDestination;
            }

            queryHeader.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                          "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", destination, namedDestination);

            destinations.Add(destination);
          }
          catch (FormatException)
          {
            queryHeader.Trace.TraceEvent(TraceEventType.Error, 0,
                                          "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'", namedDestination);

            return Result.UnknownDestination;
          }
        }

        timerMap = new AddressedRoutesSpecifier(sources, destinations)
        {
          ClientId = hostId,
          Layer = currentKeywords.Layer,
          Behaviour = new RoutingBehaviour(FailurePolicy.Abort, currentKeywords.ReplaceMode, firstUserData)
        };

        return PRIRORA.RoutingEngine.Result.Ok;
      }
    }
  }
