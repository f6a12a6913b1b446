/*
 * Provides a console command that lists proxy functions, optionally narrowed to ones that are
 * disconnected or unassigned. The constructor builds the command's arguments and binds Execute as
 * its handler. Execute obtains one network client per server, either the client fixed at
 * construction or those returned by the connect delegate. It then builds one query per client,
 * passes each through DisposeSelection to attach the switch filters, and hands them all to
 * OpenWindow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
  sealed class PathOptionsMemoryResolver : ToolboxOptionsMemoryResolver
  {
    /// <summary>
    /// Receives either a one-element array holding the named server or null when no server was
    /// named; a null result makes Execute return without output.
    /// </summary>
    public delegate Dictionary<ServerLocation, NetworkClient> DockingPaneManagerMemoryResolver(ServerLocation[] locations);

    private const string RemoteServerArg = "remote server";
    private const string DisconnectedArg = "disconnected";
    private const string UnassignedArg = "unassigned";

    private static readonly Argument remoteServerArgument = new OptionalArgument(RemoteServerArg, "Name of the remote server (omit to include all remote servers).");
    private static readonly Argument disconnectedArgument = new SwitchArgument('d', DisconnectedArg, "Show only proxy functions that are disconnected.");
    private static readonly Argument unassignedArgument = new SwitchArgument('u', UnassignedArg, "Show only proxy functions that are unassigned.");

    private readonly DockingPaneManagerMemoryResolver connectToServers;
    private readonly NetworkClient client;

    public PathOptionsMemoryResolver(string name, string description, DockingPaneManagerMemoryResolver connectToServers = null, NetworkClient client = null)
    {
      this.connectToServers = connectToServers;
      this.client = client;

      var searchParameters = new List<Argument>();

      // With a fixed client the server is already known, so the remote server argument is offered
      // only when no client is given.
      if (client == null)
        searchParameters.Add(remoteServerArgument);

      searchParameters.AddRange(TestEmulator);
      searchParameters.AddRange(new[] { disconnectedArgument, unassignedArgument });

      Cmd = new Cmd(name, description, Execute, searchParameters.ToArray());
    }

    protected override Query<AssignableFunction> DisposeSelection(UserArgumentValues args, Query<AssignableFunction> query)
    {
      // Base filters are added first; the same query object is returned after the switch filters
      // are added to it.
      base.DisposeSelection(args, query);

      if (args.ArgumentIsPresent(DisconnectedArg))
        query.AddFilter(FilterDisconnected);

      if (args.ArgumentIsPresent(UnassignedArg))
        query.AddFilter(FilterUnassigned);

      return query;
    }

    private static IEnumerable<AssignableFunction> FilterDisconnected(IEnumerable<AssignableFunction> functions)
    {
      // OfType keeps only RemoteFunction items, so any other AssignableFunction is dropped
      // whenever this switch is used.
      return
        from remoteFunction in functions.OfType<RemoteFunction>()
        where remoteFunction.ProcessMemoryAndJoinDirectory == -1 || remoteFunction.InsertBitmapAndJoinDirectory()
        select remoteFunction;
    }

    private static IEnumerable<AssignableFunction> FilterUnassigned(IEnumerable<AssignableFunction> functions)
    {
      // Selects remote functions whose UpdatePartitionAndJoinDirectory equals 0; like the
      // disconnected filter, it drops non-remote functions.
      return
        from remoteFunction in functions.OfType<RemoteFunction>()
        where remoteFunction.UpdatePartitionAndJoinDirectory == 0
        select remoteFunction;
    }

    private void Execute(UserArgumentValues args)
    {
      Dictionary<ServerLocation, NetworkClient> clients;

      if (client != null)
        clients = new Dictionary<ServerLocation, NetworkClient> { { client.ViewAction.ServerLocationFromClient, client } };
      else
      {
        try
        {
          ServerLocation location;
          // Passes null when the argument is absent or does not parse as a ServerLocation, which
          // asks the delegate for every server.
          clients = connectToServers(args.GetEnumValueForArgument<ServerLocation>(RemoteServerArg, out location) ? new[] { location } : null);

          if (clients == null)
            return;
        }
        catch (Exception ex)
        {
          // Any exception from parsing or connecting is reported as an invalid server, and the
          // command ends.
          Console.WriteLine("Invalid server: {0}", ex.Message);
          return;
        }
      }

      var queries = clients.Values.Select(networkClient => new Query<AssignableFunction>(networkClient.DisconnectTextFile)).ToArray();

      try
      {
        OpenWindow(args, queries.Select(query => DisposeSelection(args, query)).ToArray());
      }
      finally
      {
        // Runs in finally so every query is disposed even if OpenWindow throws.
        queries.DisposeAll();
      }
    }
  }
}
