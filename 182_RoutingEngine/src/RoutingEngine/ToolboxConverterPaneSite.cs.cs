/*
 * Session that resolves routing subjects to their domains and gathers routes in a batch before
 * rebuilding. HideMemory pairs each subject with the domain ResolveConfig reports for it, drops
 * subjects without one and wraps the rest in a provider. SearchPath and ShowDockingPane both hand
 * routes to the same batch, whose callback reruns RebuildMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using Route = PRIRORA.RoutingEngine.Route;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Maintains routing records the local Domain, and invokes the local RouteAssigner
    /// individually for reach record. Each record describes an evolving routing session.
    /// </summary>
    public sealed class ToolboxConverterPaneSite : DeploymentStreamPaneSite
    {
        readonly Utils.MemoryScopePaneSite<Route> routeBatch;

        public ToolboxConverterPaneSite(PackageSetPaneSite configuration)
            : base(configuration)
        {
            // OnRoutesCollected is registered here as the batch callback, and the session's trace
            // source is passed for the batch's own tracing.
            routeBatch = new Utils.MemoryScopePaneSite<Route>("AutoRoutingSession", ResolveConfig.RebuildStore, OnRoutesCollected, 1000);
        }

        internal override ServerProviderPaneSite HideMemory(RoutingSubject[] subjects)
        {
            // ToDictionary throws ArgumentException if the same subject appears twice among those
            // that resolve to a domain.
            Dictionary<RoutingSubject, Domain> domains = subjects
                .Select(PairWithDomain)
                .Where(HasDomain)
                .ToDictionary(GetSubject, GetDomain);
            // Null rather than an empty provider when no subject has a domain, so callers must
            // check for null.
            if (domains.Count <= 0)
            {
                return null;
            }
            return new ServerProviderPaneSite(domains);
        }

        internal override ActionEventArgsPaneSite ExtractPartition(ServerProviderPaneSite provider)
        {
            ActionEventArgsPaneSite partition = new ActionEventArgsPaneSite(ResolveConfig, CreateDomainSet);
            partition.AttachAssistant = provider;
            return partition;
        }

        static ActivitySerializerPaneSite CreateDomainSet(IEnumerable<Domain> domains)
        {
            // Unlike StoreEditorPaneSite, domain sets here are plain WindowContextPaneSite
            // instances with no layer filter.
            return new WindowContextPaneSite(domains);
        }

        internal override void SearchPath(Route route)
        {
            routeBatch.DisableNode(route);
        }

        internal override void ShowDockingPane(Route route)
        {
            // Same handling as SearchPath: both kinds of route go into one batch.
            routeBatch.DisableNode(route);
        }

        /// <summary>
        /// The routes array is not inspected; a collected batch only triggers a full rebuild, and
        /// only while ShowStub is set.
        /// </summary>
        void OnRoutesCollected(Route[] routes)
        {
            if (this.ShowStub == null)
            {
                return;
            }
            RebuildMethod();
        }

        TextFileScopePaneSite<RoutingSubject, Domain> PairWithDomain(RoutingSubject subject)
        {
            return new TextFileScopePaneSite<RoutingSubject, Domain>(subject, ResolveConfig.CloseConfig(subject));
        }

        static bool HasDomain(TextFileScopePaneSite<RoutingSubject, Domain> pair)
        {
            // ReferenceEquals avoids any overloaded equality on Domain when testing for a missing
            // domain.
            return !ReferenceEquals(pair.domain, null);
        }

        static RoutingSubject GetSubject(TextFileScopePaneSite<RoutingSubject, Domain> pair)
        {
            return pair.subject;
        }

        static Domain GetDomain(TextFileScopePaneSite<RoutingSubject, Domain> pair)
        {
            return pair.domain;
        }
    }
}
