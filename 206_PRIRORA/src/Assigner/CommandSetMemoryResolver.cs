/*
 * Builds a console command that lists assignable controls from one or more subscriber endpoints.
 * The constructor either binds one fixed subscriber or keeps a getSubscribers delegate that looks
 * subscribers up by endpoint type when the command runs. Run builds the subscriber map and opens
 * one query per subscriber over its OpenWindow results. It adds the shared filters plus the
 * optional "bad" filter to each query, passes all queries to DisposeSelection for one combined
 * output, and disposes them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
  sealed class CommandSetMemoryResolver : ServerLoaderMemoryResolver
  {
    /// <summary>
    /// Maps requested endpoint types to their resolvers; Run passes a one-element array when a
    /// subscriber type was given, otherwise null.
    /// </summary>
    public delegate Dictionary<ComponentType, BookmarkStackMemoryResolver> DialogAttributeMemoryResolver(ComponentType[] componentType);

    private static readonly Argument subscriberArgument = new OptionalArgument("subscriber", "Endpoint type of the subscriber (omit to include all subscribers)");
    private static readonly Argument badArgument = new SwitchArgument('b', "bad", "List only controls considered \"bad\" (i.e. NULL/failed TX display data)");
    /// <summary>
    /// These keys must equal the long names of the arguments above, because lookups go by key.
    /// </summary>
    const string SubscriberKey  = "subscriber";
    const string BadKey  = "bad";
    readonly DialogAttributeMemoryResolver? getSubscribers;
    readonly BookmarkStackMemoryResolver? subscriber;

    public CommandSetMemoryResolver(string name, string description, DialogAttributeMemoryResolver? getSubscribers = null, BookmarkStackMemoryResolver? subscriber = null)
    {
      this.getSubscribers = getSubscribers;
      this.subscriber = subscriber;
      var args = new List<Argument>();
      // The subscriber argument is offered only when no fixed subscriber was bound, since Run
      // never reads it in that case.
      if (this.subscriber is null)
        args.Add(subscriberArgument);
      // The resulting order is the optional subscriber argument, then the shared base arguments,
      // then the bad switch.
      args.AddRange(ServerLoaderMemoryResolver.Arguments);
      args.Add(badArgument);
      Cmd = new Cmd(name, description, Run, args.ToArray());
    }

    protected override Query<AssignableControl> ApplyFilters(UserArgumentValues args, Query<AssignableControl> query)
    {
      // The base adds its filters to this same query object and returns it, so its return value
      // can be ignored.
      base.ApplyFilters(args, query);
      if (args.ArgumentIsPresent(BadKey))
        query.AddFilter(view => view.OfType<AspectContextMemoryResolver>().Where(x => x.DisposeDirectoryAndJoinDirectory()));
      return query;
    }

    void Run(UserArgumentValues args)
    {
      Dictionary<ComponentType, BookmarkStackMemoryResolver>? subscribers = null;
      if (subscriber is not null)
      {
        // The map key comes from the subscriber's connection data, which the cast requires to be
        // EndpointConnectionData.
        subscribers = new Dictionary<ComponentType, BookmarkStackMemoryResolver> { { ((EndpointConnectionData)subscriber.CheckAddin.ConnectionData).EndpointType, subscriber } };
      }
      else
      {
        ComponentType[]? endpointTypes;
        try
        {
          // A false return means the argument was absent, giving null for all types; a parse
          // failure throws and is handled below.
          endpointTypes = args.GetEnumValueForArgument(subscriberArgument.Name, out ComponentType endpointType) ? new ComponentType[] { endpointType } : null;
        }
        catch (Exception e)
        {
          // The message is printed and the command ends without running any query.
          Console.WriteLine("Invalid subscriber: {0}", e.Message);
          return;
        }
        subscribers = getSubscribers!(endpointTypes!);
        // Nothing is printed when no subscribers match.
        if (subscribers is null || subscribers.Count == 0)
          return;
      }
      var queries = subscribers.Values.Select(endpoint => new Query<AssignableControl>(endpoint.OpenWindow)).ToArray();
      try
      {
        DisposeSelection(args, queries.Select(query => ApplyFilters(args, query)).ToArray());
      }
      finally
      {
        // Every query is disposed here, even when printing or export throws.
        queries.DisposeAll();
      }
    }
  }
}
