/*
 * Builds a console command that lists assignable functions from one or more servers, with switches
 * that keep only disconnected or unassigned proxy functions. The constructor puts the remote
 * server argument first, but only when no fixed server is given, then the base class's SortProject
 * arguments, then the two switches. When the command runs, ListFunctions finds the target servers,
 * either the fixed one or those returned by the selector delegate. It builds one query per server,
 * adds the filters to each query through UpdateEditor, and passes the queries to SelectToolbox.
 * The queries are disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
    internal sealed class FileTypeGroupAttribute : WindowQueueGroupAttribute
    {
        /// <summary>
        /// These names are used both to define the arguments and to look them up in UpdateEditor
        /// and ListFunctions, so each pair must match exactly.
        /// </summary>
        private const String RemoteServerName = "remote server";
        private const String DisconnectedName = "disconnected";
        private const String UnassignedName = "unassigned";

        /// <summary>
        /// When this is set, the command lists only this server and offers no remote server
        /// argument.
        /// </summary>
        private readonly MenuLayoutGroupAttribute fixedServer;
        /// <summary>
        /// This is consulted only when fixedServer is null; a null result ends the command without
        /// output.
        /// </summary>
        private readonly ActivatorManagerGroupAttribute serverSelector;

        public FileTypeGroupAttribute(String name,
                                      String description,
                                      ActivatorManagerGroupAttribute serverSelector = null,
                                      MenuLayoutGroupAttribute server = null)
        {
            this.serverSelector = serverSelector;
            this.fixedServer = server;

            var arguments = new List<Argument>();

            if (server == null) arguments.Add(remoteServerArgument);
            
            arguments.AddRange(SortProject);
            arguments.AddRange(new[] {disconnectedArgument, unassignedArgument});

            this.Cmd = new Cmd(name,
                               description,
                               new CmdArgsDelegate(ListFunctions),
                               arguments.ToArray());
        }

        /// <summary>
        /// Static initializers run before any instance constructor, so these arguments already
        /// exist when the constructor adds them.
        /// </summary>
        private static readonly Argument remoteServerArgument = new OptionalArgument(RemoteServerName,
                                                                       "Name of the remote server (omit to include all remote servers).");

        private static readonly Argument disconnectedArgument = new SwitchArgument('d',
                                                                   DisconnectedName,
                                                                   "Show only proxy functions that are disconnected.");

        private static readonly Argument unassignedArgument = new SwitchArgument('u',
                                                                    UnassignedName,
                                                                    "Show only proxy functions that are unassigned.");

        protected override Query<AssignableFunction> UpdateEditor(UserArgumentValues arguments, Query<AssignableFunction> query)
        {
            // The base filters go on first, then these switch filters. OfType drops every function
            // that is not a PartitionStackGroupAttribute.
            base.UpdateEditor(arguments, query);

            // A value of -1 counts as disconnected on its own; because || short-circuits,
            // UncheckCommandAndAttachConnection is called only when the value is not -1.
            if (arguments.ArgumentIsPresent(DisconnectedName))
                query.AddFilter(functions => functions.OfType<PartitionStackGroupAttribute>()
                                                      .Where(function => function.DeployDockingPaneAndAttachConnection == -1 ||
                                                                         function.UncheckCommandAndAttachConnection()));
            // A function counts as unassigned when BatchBuildClientAndAttachConnection equals 0.
            if (arguments.ArgumentIsPresent(UnassignedName))
                query.AddFilter(functions => functions.OfType<PartitionStackGroupAttribute>()
                                                      .Where(function => function.BatchBuildClientAndAttachConnection == 0));

            return query;
        }

        private void ListFunctions(UserArgumentValues arguments)
        {
            Dictionary<ServerLocation, MenuLayoutGroupAttribute> servers;
            if (fixedServer != null)
            {
                // A single-entry map keyed by the fixed server's ServerLocationFromClient, so the
                // code below handles both cases the same way.
                servers = new Dictionary<ServerLocation, MenuLayoutGroupAttribute>
                                  {
                                      {fixedServer.BatchBuild.ServerLocationFromClient, fixedServer}
                                  };
            }
            else
            {
                try
                {
                    ServerLocation location;
                    // Passes a one-element array when the argument converts to a ServerLocation.
                    // When GetEnumValueForArgument returns false it passes null, matching the
                    // "omit to include all" help text.
                    servers = this.serverSelector(arguments
                                              .GetEnumValueForArgument(remoteServerArgument.Name, out location)
                                          ? new[] {location}
                                          : null);

                    if (servers == null) return;
                }
                catch (Exception ex)
                {
                    // Any exception from reading the argument or from the selector is reported as
                    // an invalid server, and the command stops.
                    Console.WriteLine("Invalid server: {0}", ex.Message);
                    return;
                }
            }

            // ToArray makes the query objects once, so the same instances are filtered and later
            // disposed; a lazy Select would create new queries on each enumeration.
            var queries = servers.Values.Select(server => new Query<AssignableFunction>(new PRIRORA.CmdInterp.ResultOutput.GetResults<AssignableFunction>(server.LoadDomain))).ToArray();

            try
            {
                this.SelectToolbox(arguments,
                                   queries.Select(query => this.UpdateEditor(arguments, query)).ToArray());
            }
            finally
            {
                // The finally block disposes the queries even when SelectToolbox throws.
                queries.DisposeAll();
            }
        }

        /// <summary>
        /// A null or empty array means no specific location was requested.
        /// </summary>
        public delegate Dictionary<ServerLocation, MenuLayoutGroupAttribute> ActivatorManagerGroupAttribute(ServerLocation[] locations);
    }
}
