/*
 * Builds a command that lists assignable functions from one or more server stores, optionally
 * narrowed by command-line switches. A store given at construction is the only one queried, and
 * the remote-server argument is then not offered. Otherwise the factory delegate maps an optional
 * server location to stores at run time. ExecuteCmd wraps each store's PublishMenuItem in a Query.
 * ListPackage adds the base-class filters plus the disconnected and unassigned filters to each
 * query, and the queries go to AddAspect and are disposed afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
    internal sealed class PaneTableConditionSet : BookmarkAttributeConditionSet
    {
        /// <summary>
        /// Receives a one-element array when a remote server is named, or null when that argument
        /// is omitted. Returning null makes ExecuteCmd end without listing anything.
        /// </summary>
        public delegate Dictionary<ServerLocation, ImageTableConditionSet> PartitionEventArgsConditionSet(ServerLocation[] locations);

        private readonly PartitionEventArgsConditionSet generateFactory;
        private readonly ImageTableConditionSet specifiedStore;

        private const string remoteServerArgName = "remote server";
        private const string disconnectedArgName = "disconnected";
        private const string unassignedArgName = "unassigned";

        /// <summary>
        /// Static, so every instance of this command shares the same argument objects.
        /// </summary>
        private static readonly Argument remoteServerArgument = new OptionalArgument(remoteServerArgName, "Name of the remote server" +
                                                                               " (omit to include all remote servers).");

        private static readonly Argument disconnectedArgument =
            new SwitchArgument('d',
                disconnectedArgName,
                "Show only proxy functions that are disconnected.");

        private static readonly Argument unassignedArgument =
            new SwitchArgument('u',
                unassignedArgName,
                "Show only proxy functions that are unassigned.");

        /// <summary>
        /// Provide delegate to generate a list of ClientFunctions
        /// </summary>
        /// <param name="cmdName">Name of the Cmd</param>
        /// <param name="cmdDescription">Description of the Cmd</param>
        /// <param name="generateFactory"></param>
        /// <param name="subFilter"></param>
        public PaneTableConditionSet(string cmdName, string cmdDescription,
        PartitionEventArgsConditionSet generateFactory = null,
        ImageTableConditionSet subFilter = null)
    {
        // When subFilter is non-null, ExecuteCmd uses it directly and never calls generateFactory.
        this.generateFactory = generateFactory;
        // With a fixed store there is no server to pick, which is why the remote-server argument
        // is added only when subFilter is null.
        specifiedStore = subFilter;

        // Create Cmd Args
        var args = new List<Argument>();

        // add any pre-specified filter to the available args
        if (subFilter == null)
            args.Add(remoteServerArgument);
        // add any args from super class
        args.AddRange(NavigateDomain);
        // add any args from this class
        args.AddRange(new[] { disconnectedArgument, unassignedArgument });

        // Create the Cmd
        Cmd = new Cmd(cmdName, cmdDescription, ExecuteCmd, args.ToArray());
    }

        /// <summary>
        /// Install the selector if there is additional param from CMD line
        /// </summary>
        /// <param name="arguments">Filter that apply to the query param</param>
        /// <param name="query">Query that extract parameterised data from server class store</param>
    protected override Query<AssignableFunction> ListPackage(UserArgumentValues arguments, Query<AssignableFunction> query)
    {
        // The base filters are added by mutating the same query object; the value the base call
        // returns is not used.
        base.ListPackage(arguments, query);

        // Keeps only MemoryQueueConditionSet items whose CleanTeltanex is -1 or whose
        // CleanTreeNode() returns true; OfType drops every other AssignableFunction type.
        if (arguments.ArgumentIsPresent(disconnectedArgName))
            query.AddFilter(q => q.OfType<MemoryQueueConditionSet>().Where(f => f.CleanTeltanex == -1 || f.CleanTreeNode()));

        // If both switches are given, both filters are added, so an item must pass both of them to
        // be listed.
        if (arguments.ArgumentIsPresent(unassignedArgName))
            query.AddFilter(q => q.OfType<MemoryQueueConditionSet>().Where(f => f.ProcessPane == 0));

        return query;
    }

        private void ExecuteCmd(UserArgumentValues arguments)
        {
            Dictionary<ServerLocation, ImageTableConditionSet> stores;

            if (specifiedStore != null)
            {
                // The single fixed store is keyed by its own ServerLocationFromClient.
                stores = new Dictionary<ServerLocation, ImageTableConditionSet>
            {
                {specifiedStore.QuotePartition.ServerLocationFromClient, specifiedStore}
            };
            }
            else
            {
                try
                {
                    ServerLocation specificLocation;
                    // If the remote-server value parses as a ServerLocation, only that location is
                    // requested; otherwise null is passed to the factory.
                    var locationParam = arguments.GetEnumValueForArgument(remoteServerArgument.Name, out specificLocation)
                                                ? new[] {specificLocation}
                                                : null;
                    stores = generateFactory(locationParam);
                    if (stores == null)
                        return;
                }
                catch (Exception ex)
                {
                    // An exception thrown while parsing the server or while running the factory is
                    // reported as an invalid server, and the command ends without listing.
                    Console.WriteLine("Invalid server: {0}", ex.Message);
                    return;
                }
            }
            // Builds one query per store, each reading that store's PublishMenuItem.
            var queries = stores.Values
                .Select(e => new Query<AssignableFunction>(new GetResults<AssignableFunction>(e.PublishMenuItem)))
                .ToArray();

            // The finally block disposes every query even if filtering or AddAspect throws.
            try
            {
                AddAspect(arguments, queries.Select(e => ListPackage(arguments, e)).ToArray());
            }
            finally
            {
                queries.DisposeAll();
            }
        }
    }
}
