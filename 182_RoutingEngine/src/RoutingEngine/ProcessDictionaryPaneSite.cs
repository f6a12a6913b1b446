/*
 * Builds a routing state for one subject. HideMemory takes only the first array element, rejects a
 * null, empty or None input, and looks up that subject's domain through ResolveConfig.CloseConfig.
 * Each rejection or failed lookup is traced and answered with null rather than an exception.
 * Success returns a ServerProviderPaneSite holding exactly one subject-to-domain pair.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    //
    // Summary:
    //     Routing session for a single routing subject
    public class ProcessDictionaryPaneSite : StoreEditorPaneSite
    {
        //
        // Summary:
        //     Initializes a new instance of the ProcessDictionaryPaneSite class
        //
        // Parameters:
        //   routingAssigner:
        //     The routing assigner associated with this routing session
        public ProcessDictionaryPaneSite(DeploymentStreamPaneSite.PackageSetPaneSite routingAssigner)
            : base(routingAssigner)
        {
        }

        internal override ServerProviderPaneSite HideMemory(RoutingSubject[] routingSubjects)
        {

            //enforce preconditions
            if (routingSubjects == null || routingSubjects.Length == 0)
            {
                ResolveConfig.RebuildStore.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} Provided collection of subjects is invalid", "SingleSubjectRoutingSession.BuildRoutingSubjectCache");
                return null;
            }

            // Elements after index 0 are ignored, so passing {a, b} gives the same result as
            // passing {a}.
            var routingSubject = routingSubjects[0];

            if (routingSubject == null || routingSubject.Equals(RoutingSubject.None))
            {
                ResolveConfig.RebuildStore.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} First provided subject \"{1}\" is invalid", "SingleSubjectRoutingSession.BuildRoutingSubjectCache", routingSubject == null ? "null" : routingSubject.ToString());
                return null;
            }

            //lookup data center domain
            var routingPoint = routingSubject.IOStyle != 0 ? ResolveConfig.CloseConfig(routingSubject) : null;

            // The lookup is skipped when IOStyle is 0, so such a subject ends up here with null,
            // just like one CloseConfig could not resolve; this case is traced at Information
            // level rather than as a Warning.
            if (routingPoint == null)
            {
                ResolveConfig.RebuildStore.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "{0} Provided routing subject \"{1}\" has no known domain", "SingleSubjectRoutingSession.BuildRoutingSubjectCache", routingSubject);
                return null;
            }

            //insert focussed routing subject
            //create dictionary
            var domainsByRoutingSubject = new Dictionary<RoutingSubject, Domain>();
            // The earlier checks guarantee a non-null key that is not None, which the
            // ServerProviderPaneSite constructor requires along with a non-empty map.
            domainsByRoutingSubject.Add(routingSubject, routingPoint);

            //store values and return
            return new ServerProviderPaneSite(domainsByRoutingSubject);
        }
    }
}
