/*
 * Implements a console command that lists assignable controls grouped by assigner subscriber. The
 * constructor builds the command's argument list and binds it to ListSubscriberControls. That
 * handler either uses the fixed subscriber given at construction or asks the getSubscribers
 * delegate for subscribers matching the optional endpoint-type argument. It then builds one query
 * per subscriber over that subscriber's InsertEmulator and runs them all with the filters from
 * AddFiltersToQuery. The queries are disposed afterwards.
 */
#nullable disable

namespace PRIRORA.AssignerNetworked
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using PRIRORA.AssignerLib;
  using PRIRORA.AssignerLib.Diagnostics;
  using PRIRORA.AssignerNetworked;
  using PRIRORA.CmdInterp;
  using PRIRORA.Diagnostics;
  using PRIRORA.NetworkTypes;
  using PRIRORA.UtilsLib;

  #region Classes

  internal sealed class PaneContext : ListControlsCommand
  {
    /// <summary>
    /// Receives the requested endpoint types and returns the matching subscribers keyed by endpoint
    /// type; ListSubscriberControls passes null when the user named no type.
    /// </summary>
    public delegate Dictionary<ComponentType, AssignerSubscriberInfo> XmlFileEditor(
      ComponentType[] componentType);

    #region Private data

    private const string SubscriberArgumentName = "subscriber";
    private const string BadArgumentName = "bad";

    private static readonly Argument subscriberArgument = new OptionalArgument(
      SubscriberArgumentName, "Endpoint type of the subscriber (omit to include all subscribers)");

    /// <summary>
    /// The short switch form is the first character of the name, so "b" and "bad" both select it.
    /// </summary>
    private static readonly Argument badArgument =
      new SwitchArgument(BadArgumentName[0], BadArgumentName, "List only controls considered \"bad\" " +
        "(i.e. NULL/failed TX display data)");

    private readonly XmlFileEditor getSubscribers;
    private readonly AssignerSubscriberInfo subscriber;

    #endregion

    #region Constructors and destructors

    /// <summary>
    /// syncObjectLength must be supplied whenever activeKeywords is null, because the handler
    /// invokes it in that case. With a fixed subscriber, the subscriber argument is left out since
    /// there is nothing to choose.
    /// </summary>
    public PaneContext(string nameToken, string reasonCount, XmlFileEditor syncObjectLength = null,
      AssignerSubscriberInfo activeKeywords = null)
    {
      this.getSubscribers = syncObjectLength;
      this.subscriber = activeKeywords;

      List<Argument> args = new List<Argument>();
      if (this.subscriber == null)
        args.Add(subscriberArgument);
      args.AddRange(StandardArguments);
      args.Add(badArgument);
      Cmd = new Cmd(nameToken, reasonCount, this.ListSubscriberControls, args.ToArray());
    }

    #endregion

    #region Overridden methods

    /// <summary>
    /// Base filters are added first. With the bad switch, only ProxyAssignerControl instances whose
    /// last display or last prepare is null remain, so every other control type is dropped.
    /// </summary>
    protected override Query<AssignableControl> AddFiltersToQuery(
      UserArgumentValues args, Query<AssignableControl> query)
    {
      base.AddFiltersToQuery(args, query);
      if (args.ArgumentIsPresent(BadArgumentName))
        query.AddFilter(
          controls => controls.OfType<ProxyAssignerControl>().Where(control => control.PublishClient()));
      return query;
    }

    #endregion

    #region Event handlers

    private void ListSubscriberControls(
      UserArgumentValues args)
    {
      Dictionary<ComponentType, AssignerSubscriberInfo> subscribersToUse = null;

      // The single entry is keyed by the endpoint type from the subscriber's connection data,
      // which must be an EndpointConnectionData for the cast to succeed.
      if (this.subscriber != null)
      {
        // Only show controls for specified subscriber
        subscribersToUse = new Dictionary<ComponentType, AssignerSubscriberInfo>
        {
          { ((EndpointConnectionData)this.subscriber.ServiceSubscriberInfo.ConnectionData)
              .EndpointType,
            this.subscriber
          }
        };
      }
      else
      {
        // Retrieve subscribers using argument specifying subscriber type
        ComponentType[] types;
        try
        {
          // A present, parseable value gives a one-element array. An absent argument gives null,
          // which asks the delegate for all subscribers. A parse failure is reported and ends the
          // command.
          types = args.GetEnumValueForArgument<ComponentType>(subscriberArgument.Name, out ComponentType val)
            ? new[] { val }
            : null;
        }
        catch (Exception error)
        {
          Console.WriteLine("Invalid subscriber: {0}", error.Message);
          return;
        }

        subscribersToUse = this.getSubscribers(types);
        // A null or empty result lists nothing and prints nothing further.
        if ((subscribersToUse == null) || (subscribersToUse.Count == 0))
          return;
      }

      Query<AssignableControl>[] queries = subscribersToUse.Values
        .Select(subscriberInfo =>
          new Query<AssignableControl>(subscriberInfo.InsertEmulator)).ToArray();

      try
      {
        // Each subscriber's query gets the same filters before all are run together.
        RunQueries(
          args,
          queries.Select(query => this.AddFiltersToQuery(args, query)).ToArray());
      }
      finally
      {
        // Disposal runs even if RunQueries throws, so no query is left undisposed.
        DisposableExtensions.DisposeAll(queries);
      }
    }

    #endregion
  }

  #endregion
}
