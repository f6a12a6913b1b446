/*
 * Defines a console command that lists assignable proxy functions from one fixed server or from
 * servers picked by a provider, optionally narrowed by two switches. The constructor chooses the
 * command's arguments. Execute resolves the servers and builds one query per server over its
 * ConnectMenu results. Each query then passes through QueryBuilder into BuildActivator, which adds
 * the switch filters, before the queries go to CloseDisk. The queries are disposed afterwards even
 * if CloseDisk throws.
 */
namespace PRIRORA.Assigner
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.CmdInterp;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    internal sealed class MenuTypeConditionInfo : MenuServiceConditionInfo
    {
        private static readonly Argument remoteServerArgument
            = new OptionalArgument("remote server", "Name of the remote server (omit to include all remote servers).");

        /// <summary>
        /// Must match the name given to remoteServerArgument, since the argument is defined by one
        /// string and looked up by the other.
        /// </summary>
        private const string remoteServerArgumentName = "remote server";

        private static readonly Argument disconnectedArgument
            = new SwitchArgument('d', "disconnected", "Show only proxy functions that are disconnected.");

        /// <summary>
        /// Used by BuildActivator to test for the switch, so it must equal the long name passed to
        /// disconnectedArgument.
        /// </summary>
        private const string disconnectedSwitchName = "disconnected";

        private static readonly Argument unassignedArgument
            = new SwitchArgument('u', "unassigned", "Show only proxy functions that are unassigned.");

        /// <summary>
        /// Looked up in BuildActivator and must equal the long name given to unassignedArgument.
        /// </summary>
        private const string unassignedSwitchName = "unassigned";

        public delegate Dictionary<ServerLocation, ConfigTableConditionInfo>
            PluginStackConditionInfo(ServerLocation[] locations);

        /// <summary>
        /// Holds the parsed arguments so that Build can be passed as a one-parameter method group
        /// to Select in Execute.
        /// </summary>
        private sealed class QueryBuilder
        {
            public PRIRORA.CmdInterp.UserArgumentValues arguments;

            public MenuTypeConditionInfo owner;

            internal Diagnostics.Query<AssignableFunction> Build(
                Diagnostics.Query<AssignableFunction> function)
            {
                return owner.BuildActivator(arguments, function);
            }
        }

        private readonly PluginStackConditionInfo serverProvider;

        private readonly ConfigTableConditionInfo fixedServer;

        public MenuTypeConditionInfo(
            string name,
            string description,
            PluginStackConditionInfo serverProvider = null,
            ConfigTableConditionInfo fixedServer = null)
        {
            this.serverProvider = serverProvider;
            this.fixedServer = fixedServer;

            var arguments = new List<Argument>();

            // With a fixed server there is nothing to choose, so the remote server argument is
            // left out and the command only takes the view and switch arguments.
            if (fixedServer == null)
            {
                arguments.Add(remoteServerArgument);
            }

            arguments.AddRange(ViewCommand);
            arguments.AddRange(new[] { disconnectedArgument, unassignedArgument });

            this.Cmd = new Cmd(name, description, this.Execute, arguments.ToArray());
        }

        protected override Diagnostics.Query<AssignableFunction> BuildActivator(
            PRIRORA.CmdInterp.UserArgumentValues clientParser,
            Diagnostics.Query<AssignableFunction> function)
        {
            // The base result is not used; filters are added to the same query object that is
            // returned.
            base.BuildActivator(clientParser, function);

            if (clientParser.ArgumentIsPresent(disconnectedSwitchName))
            {
                // Non-DriveLayoutConditionInfo items are dropped by OfType; a proxy is kept when
                // OpenClientAndDisconnectNetwork is -1 or, failing that, when
                // AllocateComponentAndDisconnectNetwork() returns true.
                function.AddFilter(
                    functions => functions.OfType<DriveLayoutConditionInfo>().Where(
                        proxy => proxy.OpenClientAndDisconnectNetwork == -1 ||
                                 proxy.AllocateComponentAndDisconnectNetwork()));
            }

            // Each switch adds its own filter, so giving both adds both filters to the same query.
            if (clientParser.ArgumentIsPresent(unassignedSwitchName))
            {
                function.AddFilter(
                    functions => functions.OfType<DriveLayoutConditionInfo>().Where(
                        proxy => proxy.ChangeMemoryAndDisconnectNetwork == 0));
            }

            return function;
        }

        private void Execute(UserArgumentValues clientParser)
        {
            var queryBuilder = new QueryBuilder { owner = this, arguments = clientParser };

            Dictionary<ServerLocation, ConfigTableConditionInfo> servers;
            // A fixed server yields a one-entry map keyed by its ServerLocationFromClient, and the
            // provider is not called.
            if (this.fixedServer != null)
            {
                servers = new Dictionary<ServerLocation, ConfigTableConditionInfo>
                                {
                                    {
                                        this.fixedServer.GenerateImage.ServerLocationFromClient,
                                        this.fixedServer
                                    }
                                };
            }
            else
            {
                try
                {
                    ServerLocation location;
                    // The provider gets a one-element array when a server name was parsed, or null
                    // when the argument is absent; the argument's help text says omitting it
                    // includes all remote servers.
                    servers = this.serverProvider(
                        clientParser.GetEnumValueForArgument(
                            remoteServerArgument.Name,
                            out location)
                            ? new[]
                                  {
                                      location
                                  }
                            : null);

                    // A null map from the provider ends the command quietly, with no output.
                    if (servers == null)
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Invalid server: {0}", ex.Message);
                    return;
                }
            }

            var queries = servers.Values
                .Select(server => new Diagnostics.Query<AssignableFunction>(
                    new ResultOutput.GetResults<AssignableFunction>(server.ConnectMenu)))
                .ToArray();

            try
            {
                this.CloseDisk(
                    clientParser,
                    queries.Select(
                        queryBuilder.Build).ToArray());
            }
            finally
            {
                // Disposes the unfiltered queries built above, whether or not CloseDisk throws.
                DisposableExtensions.DisposeAll(queries);
            }
        }
    }
}
