/*
 * Base for sessions that build partitions over icon tables filtered by the routing source's layer
 * filter, and that turn an operation's flag combination into one handler call. ExtractPartition is
 * sealed, so subclasses cannot change how partitions are built, only how the handlers called from
 * ToggleAssistant behave.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A router which 'pushes' route requests to the auto routing source (<see cref="DeploymentStreamPaneSite.ResolveConfig"/>) if
    /// a locally routed network target (<see cref="AzimuthAssignerConfig.AttachAssistant"/>) can not fulfill those requests. 
    /// </summary>
    public abstract class StoreEditorPaneSite : DeploymentStreamPaneSite
    {
        protected StoreEditorPaneSite(PackageSetPaneSite configuration)
            : base(configuration)
        {
        }

        internal sealed override ActionEventArgsPaneSite ExtractPartition(ServerProviderPaneSite provider)
        {
            // CreateDomainSet is passed as a factory, so each domain set the partition builds is
            // an IconTablePaneSite filtered as shown below.
            ActionEventArgsPaneSite partition = new ActionEventArgsPaneSite(ResolveConfig, CreateDomainSet);
            partition.AttachAssistant = provider;
            return partition;
        }

        private ActivitySerializerPaneSite CreateDomainSet(IEnumerable<Domain> domains)
        {
            IconTablePaneSite table = new IconTablePaneSite(domains);
            // The filter is read from ResolveConfig each time a table is built, so a table picks
            // up the filter current at that moment.
            table.LayerFilter = ResolveConfig.AttachAssistant;
            return table;
        }

        /// <summary>
        /// MakeRoute is tested first, so an operation with both MakeRoute and CloseClient calls
        /// only FormatIcon.
        /// </summary>
        public void ToggleAssistant(Operations operation, IList<RoutingSubject> subjects, RoutingDomain[] domains)
        {
            if (operation.HasFlag(Operations.MakeRoute))
            {
                FormatIcon(domains);
            }
            else if (operation.HasFlag(Operations.CloseClient))
            {
                // For CloseClient, an empty or null subject list goes to ChangeNetwork whatever
                // other flags are set; for example CloseClient with ResolveString and no subjects
                // calls ChangeNetwork, not CleanReference.
                if (subjects != null && subjects.Count > 0)
                {
                    if (operation.HasFlag(Operations.ResolveString))
                    {
                        CleanReference();
                    }
                    else
                    {
                        CleanTeltanex(domains);
                    }
                }
                else
                {
                    ChangeNetwork(domains);
                }
            }
            else
            {
                // Reached when neither MakeRoute nor CloseClient is set; nothing is handled, and
                // only an error trace is written.
                ResolveConfig.RebuildStore.TraceEvent(TraceEventType.Error, 0, "Routing operation {0} contains neither {1} nor {2}", operation, Operations.MakeRoute, Operations.CloseClient);
            }
        }
    }
}
