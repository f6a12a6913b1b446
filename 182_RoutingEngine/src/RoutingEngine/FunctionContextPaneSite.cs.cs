using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains.LocalDomains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.RoutingAssignerArgs.AddressingMethods;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Defines expected behaviors for an assigner that changes a target Address based upon qualities of a LocalDomain.
    /// For example, when an Address is applied to a RouteAssigner layer, a change in focus in some way it changes its description.
    /// Or, a route Source address is described as a type of SourceWatching assigner method, but how the watching shall behave
    /// is left to the definition of specialized assigners.
    /// </summary>
    internal abstract class FunctionContextPaneSite : DeploymentStreamPaneSite
    {
        /// <summary>
        /// Constructs an answerer that, provides routing components that provide an overlay 'architecture'-style
        /// assistance for other routing assigners, or web services containing routing rules. Specifically, different 
        /// <see cref="AssignmentMethod"/>s can have varying degrees of assignment, or behaviors that make-up a bridge
        /// between different domains, networks, hosts, or code in general.
        /// 
        /// The assistance an answerer provides, or is responsible for managing.
        /// </summary>
        /// <param name="configuration">
        /// The methodology for performing changes to a target Address, whether it be at a Source or Destination.
        /// See <see cref="AssignmentMethod"/> - <see cref="DeploymentStreamPaneSite.RebuildMethod"/>
        /// </param>
        protected FunctionContextPaneSite(PackageSetPaneSite configuration) : base(configuration) {}

        /// <summary>
        /// These assigners never build providers or partitions; calling either member always
        /// throws, so they must not be used on the subject-driven path that
        /// ToolboxConverterPaneSite and StoreEditorPaneSite support.
        /// </summary>
        internal override ServerProviderPaneSite HideMemory(RoutingSubject[] subjects) { throw new NotSupportedException(); }
        internal override ActionEventArgsPaneSite ExtractPartition(ServerProviderPaneSite provider) { throw new NotSupportedException(); }
    }
}
