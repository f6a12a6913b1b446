/*
 * Provides a command that lists proxy functions from one or more remote server services, with
 * switches that narrow the list to disconnected or unassigned entries. The constructor fixes where
 * the services come from: either a single supplied service or a lookup delegate that resolves an
 * optional server name argument. When the command runs, RemoveAspect gathers the services and
 * builds one query per service. QuoteView attaches the base filters plus any switch filters, and
 * the queries go to the inherited UnregisterReference before being disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.Diagnostics;
using PRIRORA.NetworkConnectedClientManager;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Lists the proxy functions of the remote servers, optionally only the disconnected or unassigned ones.
    /// </summary>
    internal sealed class TemplateSetActivityService : DeploymentSiteActivityService
    {
        #region PRIVATE FIELDS & LOCALS

        /// <summary>
        /// These names both declare the arguments and test for them in QuoteView, so each pair must
        /// stay identical.
        /// </summary>
        private const string timerCollection = "remote server";
        private const string valuesCount     = "disconnected";
        private const string generatorHandle   = "unassigned";

        /// <summary>
        /// Resolves server locations to services; it is used only when no single service was
        /// supplied.
        /// </summary>
        private readonly NetworkProviderActivityService previousNode;
        private readonly MemorySetActivityService       lastLock;

        #region COMMAND ARGUMENTS

        private static readonly Argument userDataCount =
            new OptionalArgument(timerCollection, "Name of the remote server (omit to include all remote servers).");

        private static readonly Argument dataCollection =
            new SwitchArgument('d', valuesCount, "Show only proxy functions that are disconnected.");

        private static readonly Argument childFilter =
            new SwitchArgument('u', generatorHandle, "Show only proxy functions that are unassigned.");

        #endregion
        #endregion

        #region PUBLIC INTERFACE ⇲

        /// <summary>
        /// Initialises this instance.
        /// </summary>
        /// <param name="categoryHeader">The name of the command.</param>
        /// <param name="containerInstance">The description of the command.</param>
        /// <param name="logCount">Provides the services for the requested remote servers.</param>
        /// <param name="versionAvailable">A single service to be queried instead of the remote servers.</param>
        public TemplateSetActivityService(string categoryHeader, string containerInstance,
                                          NetworkProviderActivityService logCount        = null,
                                          MemorySetActivityService       versionAvailable = null)
        {
            previousNode = logCount;
            lastLock       = versionAvailable;

            var arguments = new List<Argument>();

            // The server name argument is offered only when no fixed service was given, since
            // RemoveAspect never reads it in that case.
            if (versionAvailable == null) arguments.Add(userDataCount);

            arguments.AddRange(ExitTreeNode);
            arguments.AddRange(new[] { dataCollection, childFilter });

            Cmd = new Cmd(categoryHeader, containerInstance, RemoveAspect, arguments.ToArray());
        }

        #endregion

        #region PRIVATE DELEGATES
        /// <summary>
        /// Adds filters to a query: the base filters first, then one filter for each switch
        /// present. OfType keeps only DockingPaneHelperActivityService entries, so with either
        /// switch any other function type drops out of the list.
        /// </summary>
        protected override Query<AssignableFunction> QuoteView(UserArgumentValues categoryHeader, Query<AssignableFunction> containerInstance)
        {
            base.QuoteView(categoryHeader, containerInstance);

            if (categoryHeader.ArgumentIsPresent(valuesCount)) 
                containerInstance.AddFilter(new Query<AssignableFunction>.Filter(
                    
                    delegate (IEnumerable<AssignableFunction> categories)
                    {
                        return from category in categories.OfType<DockingPaneHelperActivityService>()
                            where category.RebuildTeltanexAndClonePane == -1 || category.LoadQueueAndClonePane()
                            select category;
                    }));

            if (categoryHeader.ArgumentIsPresent(generatorHandle)) 
                containerInstance.AddFilter(new Query<AssignableFunction>.Filter(

                    delegate (IEnumerable<AssignableFunction> categories)
                    {
                        return from category in categories.OfType<DockingPaneHelperActivityService>()
                               where category.ViewSymbolAndClonePane == 0
                               select category;
                    }));
            return containerInstance;
        }

        /// <summary>
        /// Runs the command. With no server named, the delegate receives null instead of an array.
        /// A null dictionary coming back ends the command without output, and any exception from
        /// parsing or lookup is printed as an invalid server.
        /// </summary>
        private void RemoveAspect(UserArgumentValues categoryHeader)
        {
            Dictionary<ServerLocation, MemorySetActivityService> endUserNumber;

            // A fixed service is wrapped in a one-entry dictionary keyed by its own location, so
            // both paths feed the same query code.
            if (lastLock != null) endUserNumber = new Dictionary<ServerLocation, MemorySetActivityService> { { lastLock.ConnectCondition.ServerLocationFromClient, lastLock } };
            else
            {
                try { endUserNumber = previousNode(categoryHeader.GetEnumValueForArgument<ServerLocation>(userDataCount.Name, out var result) ? new[] { result } : null); if (endUserNumber == null) return; }
                catch (Exception exception) { Console.WriteLine("Invalid server: {0}", exception.Message); return; }
            }

            // build the query ourselves and then pass it in to allow tweaking
            var queries = (from endUser in endUserNumber.Values select new Query<AssignableFunction>(endUser.TestOptions)).ToArray();

            // The queries are disposed in finally, so they are released even if listing throws.
            try { UnregisterReference(categoryHeader, queries.Select(query => this.QuoteView(categoryHeader, query)).ToArray()); }
            finally { queries.DisposeAll(); }
        }

        /// <summary>
        /// Signature of the service lookup; it is called with null when the server argument is
        /// absent.
        /// </summary>
        public delegate Dictionary<ServerLocation, MemorySetActivityService> NetworkProviderActivityService(ServerLocation[] locations);

        #endregion
    }
}
