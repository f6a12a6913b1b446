using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked
{
    /// <summary>
    /// Command to list the proxy functions of remote servers
    /// </summary>
    public sealed class ListProxyFunctionsCommand : ListFunctionsCommand
    {
        /// <summary>
        /// A function you can hook into to get the servers
        /// </summary>
        /// <param name="locations">Locations to get</param>
        /// <returns>The dictionary of servers</returns>
        public delegate Dictionary<ServerLocation, AssignerRemoteServerInfo> GetServers(ServerLocation[] locations);
        #region Constants

        /// <summary>
        /// Argument name for the server
        /// </summary>
        private const string serverArgName = "remote server";

        /// <summary>
        /// Argument name for the disconnected option
        /// </summary>
        private const string disconnectedArgName = "disconnected";

        /// <summary>
        /// Argument name for the Un assigned option
        /// </summary>
        private const string unassignedArgName = "unassigned";
        #endregion

        #region Member Fields
        /// <summary>
        /// Omitted when the command is bound to a single remote server, so the constructor adds it
        /// only if no server was given.
        /// </summary>
        private static readonly Argument serverArgument = new OptionalArgument(serverArgName, "Name of the remote server (omit to include all remote servers).");
        private static readonly Argument disconnectedArgument = new SwitchArgument('d', disconnectedArgName, "Show only proxy functions that are disconnected.");
        private static readonly Argument unassignedArgument = new SwitchArgument('u', unassignedArgName, "Show only proxy functions that are unassigned.");
        private readonly GetServers getServers;
        private readonly AssignerRemoteServerInfo remoteServer;
        #endregion

        #region Constructors
        /// <summary>
        /// Create a command to list the functions
        /// </summary>
        /// <param name="name">Name of the command</param>
        /// <param name="description">Description</param>
        /// <param name="getServers">Hook into the servers, if not set the server was passed in remoteServer</param>
        /// <param name="remoteServer">The remoteserver object modeling the proxy functions</param>
        internal ListProxyFunctionsCommand(string name, string description, GetServers getServers = null, AssignerRemoteServerInfo remoteServer = null)
        {
            // Exactly one of getServers and remoteServer is expected to be set; ListFunctions uses
            // remoteServer when present and otherwise calls getServers.
            this.getServers = getServers;
            this.remoteServer = remoteServer;
            List<Argument> arguments = new List<Argument>();
            // A command bound to one server has no server argument to parse, so the name lookup in
            // ListFunctions is skipped for it.
            if (remoteServer == null)
            {
                arguments.Add(serverArgument);
            }

            // Standard arguments follow the optional server argument and come before the two
            // switches, which fixes the order shown in help.
            arguments.AddRange(StandardArguments);
            arguments.AddRange(new Argument[] { disconnectedArgument, unassignedArgument });
            Cmd = new Cmd(name, description, ListFunctions, arguments.ToArray());
        }
        #endregion

        #region Methods

        /// <summary>
        /// Create a query using the given program command line arguments.
        /// May add filter to the query without affecting the standard filtering in ListFunction command or overriding it.
        /// </summary>
        /// <param name="args">The program command line arguments.</param>
        /// <param name="query">Already defined query to add to.</param>
        /// <returns>The query.</returns>
        protected override Query<AssignableFunction> AddFiltersToQuery(UserArgumentValues args, Query<AssignableFunction> query)
        {
            // The base filters are added first, so the switches here only narrow the result
            // further.
            base.AddFiltersToQuery(args, query);
            if (args.ArgumentIsPresent(disconnectedArgName))
            {
                // Disconnected means the function has no control handle yet (-1, namesAvailable)
                // or has never received prepare data.
                query.AddFilter(functions => functions.OfType<ProxyAssignerFunction>().Where(function => function.FindDialog == -1 || function.IncreaseDatabase()));
            }

            // When both switches are given, both filters are added, so only functions that are
            // disconnected and unassigned remain.
            if (args.ArgumentIsPresent(unassignedArgName))
            {
                // Unassigned means no local control currently holds this proxy function.
                query.AddFilter(functions => functions.OfType<ProxyAssignerFunction>().Where(function => function.NumControls == 0));
            }
            return query;
        }

        /// <summary>
        /// Execute the Command
        /// </summary>
        /// <param name="args">The user arguments.</param>
        private void ListFunctions(UserArgumentValues args)
        {
            Dictionary<ServerLocation, AssignerRemoteServerInfo> remoteServers;
            if (remoteServer != null)
            {
                // The single server is keyed by its own location, so the rest of the method can
                // treat both modes alike.
                remoteServers = new Dictionary<ServerLocation, AssignerRemoteServerInfo> { { remoteServer.DisconnectFunction.ServerLocationFromClient, remoteServer } };
            }
            else
            {
                try
                {
                    // If no server name was parsed, null is passed, which asks the hook for every
                    // remote server.
                    remoteServers = getServers(!args.GetEnumValueForArgument(serverArgName, out ServerLocation location) ? null : new[] { location });
                    if (remoteServers == null)
                    {
                        // A null result from the hook ends the command without output.
                        return;
                    }
                }
                catch (Exception e)
                {
                    // Anything the hook throws is reported as an invalid server name and ends the
                    // command without running queries.
                    Console.WriteLine(@"Invalid server: {0}", e.Message);
                    return;
                }
            }

            // Create a list of queries, one for each client.
            Query<AssignableFunction>[] queries = remoteServers.Values.Select(server => new Query<AssignableFunction>(server.RebuildBookmark)).ToArray();
            // The finally block disposes every query even when RunQueries throws partway through.
            try
            {
                // Filters are added to each query's own filter set, so every server is filtered in
                // the same way.
                RunQueries(args, queries.Select(query => AddFiltersToQuery(args, query)).ToArray());
            }
            finally
            {
                // Dispose of the queries for cleanup, not because they get disposed of by temporary vars.
                queries.DisposeAll();
            }
        }
        #endregion
    }
}
