/*
 * Sets up rehearsal paths. A shared MEF-exported bootstrap part passes the imported client and
 * routing context to the environment. AssistantCollectionActivityService works in its constructor:
 * for each regularity of the client's path specifier, it finds the slot of every displayed regular
 * under that regularity's sub-host and hands each connection pair of the slot to the next signaler
 * from one shared enumeration. Each configured path goes into a set, so a duplicate throws and
 * later lookups can test membership. If no regularity runs out of signalers, the leftover
 * signalers are then called with nulls.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// Shared creation makes MEF build one instance per container, so the environment is
    /// initialised once through this private importing constructor.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class ClientScopeActivityService : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ClientScopeActivityService(
            [Import] Client rehearsalExe,
            [Import] IRoutingContext routingContext)
        {
            RehearsalEnvironment.CloseStub(rehearsalExe, routingContext);
        }
    }

    internal sealed class AssistantCollectionActivityService : IDisposable
    {
        private readonly Client rehearsalExe;

        /// <summary>
        /// Paths configured so far; used to reject duplicates and to answer QuoteOptions, and
        /// emptied on Dispose.
        /// </summary>
        private readonly ISet<PathId> loadedRegularPaths = new HashSet<PathId>();

        /// <summary>
        /// One enumerator shared by every path, so each pair takes the next signaler; it is set to
        /// null when the constructor ends, so IncreaseAction cannot run afterwards.
        /// </summary>
        private readonly IEnumerator<SymbolInvokerActivityService> idleSignalers;

        public AssistantCollectionActivityService(Client rehearsalExe)
        {
            this.rehearsalExe = rehearsalExe;

            this.idleSignalers = SymbolInvokerActivityService.InsertTeltanex.GetEnumerator();

            var errorOccured = false;

            // Stops at the first regularity that runs out of signalers, leaving later regularities
            // unconfigured.
            foreach (var regularity in rehearsalExe.RehearsalPathsSpecifier.Regularities)
            {
                if (!this.LoadActivity(regularity))
                {
                    errorOccured = true;
                    break;
                }
            }

            if (!errorOccured)
            {
                // Runs only when nothing ran out: each signaler not given a pair is called with a
                // null path and a null pair.
                while (this.idleSignalers.MoveNext())
                {
                    this.idleSignalers.Current.FormatXmlFile(null, null);
                }
            }

            this.idleSignalers = null;
        }

        private bool LoadActivity(AssignerRegularity regularity)
        {
            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Start,
                0,
                "ConfigurePathsOfRegularity {0}.",
                regularity);

            try
            {
                // A regularity without a sub-host throws ArgumentException; the finally block
                // still writes the Stop trace.
                var subHost =
                    this.rehearsalExe.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);

                if (subHost == null)
                {
                    throw new ArgumentException("No sub-host", "regularity");
                }

                var tPrefix = subHost.Address;

                // Each displayed regular becomes a PathId carrying this client's function
                // location; All stops at the first false, so regulars after an exhausted one are
                // not visited, and an empty list counts as success.
                return
                    this.rehearsalExe.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity)
                              .Select(i => new PathId { Regularity = regularity, Regular = i, Location = this.rehearsalExe.AssignerFunctionLocation })
                              .All(q => this.IncreaseAction(tPrefix, q));
            }
            finally
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Stop,
                    0,
                    "ConfigurePathsOfRegularity {0}.",
                    regularity);
            }
        }

        private bool IncreaseAction(Address tPrefix, PathId pathId)
        {
            // The slot sits under the sub-host address at the index equal to the regular, narrowed
            // to ushort; for example, regular 3 selects nested index 3.
            var pathSlotAddress = tPrefix.CreateNested((ushort)pathId.Regular, 0);

            var slot = RehearsalEnvironment.DeployDockingPane.GetDomain(pathSlotAddress) as Slot;

            // A missing domain, or one that is not a Slot, is skipped as success and the path is
            // not recorded.
            if (slot == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.",
                    pathId);

                return true;
            }

            RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".",
                pathId,
                slot);

            // The path is recorded before its pairs are looked at, so a slot without usable pairs
            // still counts as loaded, and a repeated PathId throws here.
            this.CloseStub(pathId);

            var pathDomains = slot.LoadActivity();

            // A slot without a usable send and return is also treated as success; unequal child
            // counts throw out of the constructor instead.
            if (pathDomains == null)
            {
                return true;
            }

            foreach (var pathDomain in pathDomains)
            {
                // Running out of signalers is this method's only false result; it ends the whole
                // setup, and pairs already handed out stay assigned.
                if (!this.idleSignalers.MoveNext())
                {
                    RehearsalEnvironment.Trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.",
                        pathId);

                    return false;
                }

                this.idleSignalers.Current.FormatXmlFile(pathId, pathDomain);
            }

            return true;
        }

        /// <summary>
        /// Adds a newly-discovered rehearsal path to the set of regular paths.
        /// </summary>
        /// <param name="pathId">
        /// newly-discovered rehearsal path.
        /// </param>
        /// <exception cref="InvalidOperationException">
        /// when the specified path is already there.
        /// </exception>
        private void CloseStub(PathId pathId)
        {
            if (this.loadedRegularPaths.Contains(pathId))
            {
                throw new InvalidOperationException(string.Format("{0} has already been added", pathId));
            }

            this.loadedRegularPaths.Add(pathId);
        }

        /// <summary>
        /// Matches on regularity and regular only and ignores Location, so a path stored under any
        /// function location counts.
        /// </summary>
        public bool QuoteOptions(PathId pathId)
        {
            return this.loadedRegularPaths.Any(
                (p) => p.Regularity == pathId.Regularity && p.Regular == pathId.Regular);
        }

        public void Dispose()
        {
            this.DeployDockingPane(true);
        }

        /// <summary>
        /// Only a hard reset does anything, which is clearing the loaded set; false leaves it as it
        /// is.
        /// </summary>
        private void DeployDockingPane(bool hardReset)
        {
            if (hardReset)
            {
                this.loadedRegularPaths.Clear();
            }
        }
    }
}
