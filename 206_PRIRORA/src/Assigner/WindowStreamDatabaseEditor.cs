/*
 * Builds a command that lists proxy functions from one or more network databases through the base
 * class's windowed view. A fixed database can be given to the constructor; otherwise a delegate
 * supplies databases per server location, and a "remote server" argument is added to choose among
 * them. When the command runs, ShowFunctions gathers the databases and wraps each one's SortStore
 * in a query. ReplaceResource then applies the base filtering plus the two switch filters, and
 * AddEmulator presents the results. The queries are disposed afterwards.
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
    internal sealed class WindowStreamDatabaseEditor : CommandProviderDatabaseEditor
    {
        /// <summary>
        /// Added to the command only when no fixed database was supplied, because only then is
        /// there a choice of server.
        /// </summary>
        private static readonly Argument remoteServerArgument = new OptionalArgument("remote server", "Name of the remote server (omit to include all remote servers).");
        private static readonly Argument disconnectedArgument = new SwitchArgument('d', "disconnected", "Show only proxy functions that are disconnected.");
        private static readonly Argument unassignedArgument = new SwitchArgument('u', "unassigned", "Show only proxy functions that are unassigned.");

        /// <summary>
        /// Used only when networkDatabase is null.
        /// </summary>
        private readonly PackageTreeDatabaseEditor getNetworkDatabases;

        private readonly ServerDesignerDatabaseEditor networkDatabase;

        public WindowStreamDatabaseEditor(string name, string description, PackageTreeDatabaseEditor getDatabases = null, ServerDesignerDatabaseEditor database = null)
        {
            getNetworkDatabases = getDatabases;
            networkDatabase = database;

            // Populate argument list.
            var args = new List<Argument>();
            if (database == null)
                args.Add(remoteServerArgument);
            args.AddRange(CopyWindow);
            args.AddRange(new[] { disconnectedArgument, unassignedArgument });

            Cmd = new Cmd(name, description, ShowFunctions, args.ToArray());
        }

        /// <summary>
        /// Receives the requested locations, or null when no remote server was named, which the
        /// argument description says covers all remote servers.
        /// </summary>
        public delegate Dictionary<ServerLocation, ServerDesignerDatabaseEditor> PackageTreeDatabaseEditor(ServerLocation[] locations);

        /// <summary>
        /// These must equal the long names given to the switch arguments above, because
        /// ArgumentIsPresent finds the switches by name.
        /// </summary>
        private const string remoteServerArgName = "remote server";
        private const string disconnectedArgName = "disconnected";
        private const string unassignedArgName = "unassigned";

        /// <summary>
        /// Base filtering runs first, then each switch that is present adds its own filter. The
        /// query passed in is the one returned, so the caller can dispose it.
        /// </summary>
        protected override Query<AssignableFunction> ReplaceResource(UserArgumentValues args, Query<AssignableFunction> query)
        {
            // Perform standard filtering.
            base.ReplaceResource(args, query);

            // OfType keeps only MethodQueueDatabaseEditor items, so other function kinds are
            // dropped by this filter. An item counts as disconnected when SortControl is -1 or
            // AllocateBitmap() returns true.
            if (args.ArgumentIsPresent(disconnectedArgName))
                query.AddFilter(funcs => funcs.OfType<MethodQueueDatabaseEditor>().Where(func => func.SortControl == -1 || func.AllocateBitmap()));

            // Unassigned means NavigateStore is 0, and this filter also keeps only
            // MethodQueueDatabaseEditor items.
            if (args.ArgumentIsPresent(unassignedArgName))
                query.AddFilter(funcs => funcs.OfType<MethodQueueDatabaseEditor>().Where(func => func.NavigateStore == 0));

            return query;
        }

        private void ShowFunctions(UserArgumentValues args)
        {
            Dictionary<ServerLocation, ServerDesignerDatabaseEditor> dictionary;

            // Use our instance of the network database, if present, ...
            if (networkDatabase != null)

                dictionary = new Dictionary<ServerLocation, ServerDesignerDatabaseEditor> { { networkDatabase.GeneratePage.ServerLocationFromClient, networkDatabase } };

            else // ... or get the network databases through the delegate.

                try
                {
                    ServerLocation location;
                    // If the remote server argument parses to a location, a one-element array is
                    // passed; otherwise null is passed to request every server.
                    dictionary = getNetworkDatabases(args.GetEnumValueForArgument(remoteServerArgument.Name, out location) ? new[] { location } : null);
                    if (dictionary == null)
                        return; // Something went wrong, but exception should have been raised.
                }
                catch (Exception ex)
                {
                    // Any exception from the delegate is reported as an invalid server, and
                    // nothing is shown.
                    Console.WriteLine("Invalid server: {0}", ex.Message);
                    return;
                }

            // Create a windowed view on the functions using the supplied method and function filtering.
            var funcViews = dictionary.Values.Select(ndbItem => new Query<AssignableFunction>(ndbItem.SortStore)).ToArray();

            // The finally block disposes every query, even if AddEmulator or the filtering throws.
            try
            {
                // Apply standard windowed view (with sorting, filtering, etc.).
                AddEmulator(args, funcViews.Select(funcView => ReplaceResource(args, funcView)).ToArray());
            }
            finally
            {
                // Clean up.
                funcViews.DisposeAll();
            }
        }
    }
}
