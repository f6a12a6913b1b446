/*
 * Bodies of the four routing commands. Each traces Start and Stop inside try/finally, so Stop is
 * logged even after an early return or an exception. Each collects its input from the provider
 * and, when nothing qualifies, logs an Error and returns without contacting the service. Otherwise
 * it passes a delegate that takes the service to FormatConfigAndTestStream. Make and replace share
 * one method and differ only in the replace flag.
 */
namespace Routing.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Routing.Remote.Routing;

    /// <summary>
    /// Commands of the view-model
    /// </summary>
    public partial class ReferenceSettingsRegistryTree
    {
        /// <summary>
        /// The push flag chooses what the provider's TestStream yields. The replace flag and
        /// operationId travel unchanged to the service's MakeRoutes call.
        /// </summary>
        private void DoMakeSelectedRoutesToSubjects(bool push = false, bool replace = false, int operationId = 0)
        {
            // The settings capture this instance as owner so that the operation can raise
            // OnOperationCompleted after the service call.
            var setup = new MakeRoutesSettings
            {
                replace = replace,
                operationId = operationId,
                owner = this,
            };

            Trace.TraceEvent(TraceEventType.Start, 0, "DoMakeSelectedRoutesToSubjects");
            try
            {
                var inner = new MakeRoutesOperation
                {
                    settings = setup,
                };

                // Find the TO things

                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "DoMakeSelectedRoutesToSubjects: make selected routes to/from {0}",
                    this.subjects);


                // ToArray takes one snapshot, so the empty check and the address extraction see
                // the same results.
                RoutingQueryResult[] selectedResults = this.provider.TestStream(push).ToArray();

                // On an empty selection, no operation is sent and no completion event is raised,
                // even though the caller has already taken an operation id.
                if (selectedResults.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DoMakeSelectedRoutesToSubjects: No routable domains selected.");

                    return;
                }

                // The addresses are fixed into an array here, before the delegate is handed on, so
                // later selection changes do not affect the request.
                inner.addresses = selectedResults.GetAddresses().ToArray();

                FormatConfigAndTestStream(inner.Execute);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoMakeSelectedRoutesToSubjects");
            }
        }

        private void DoUnmakeSelectedRoutesToSubjects()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DoUnmakeSelectedRoutesToSubjects");
            try
            {
                var setup = new UnmakeSubjectRoutesOperation();

                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "DoUnmakeSelectedRoutesToSubjects: {0}", this.subjects);

                // Only selected results whose SubjectIsRouted is true are kept. The array is
                // materialized now for the same reason as the make path.
                setup.queryResults = this.provider.SelectedQueryResults
                    .Where(IsSubjectRouted).ToArray();

                if (setup.queryResults.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "DoUnmakeSelectedRoutesToSubjects: No known domains routed to/from {0}",
                        this.subjects);
                    return;
                }

                this.FormatConfigAndTestStream(setup.Execute);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoUnmakeSelectedRoutesToSubjects");
            }
        }

        private void DoUnmakeAllRoutesToSubjects()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DoUnmakeAllRoutesToSubjects");
            try
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "DoUnmakeAllRoutesToSubjects: Unmake selected routes to/from {0}", this.subjects);

                // This array serves only as a guard that something in all results is routed. The
                // request sent afterwards takes no arguments and unmakes all subject routes.
                ToolboxDictionaryRegistryTree[] withRoutings = this.provider.AllQueryResults.Where(IsAnyRouted).ToArray();
                if (withRoutings.Length == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DoUnmakeAllRoutesToSubjects: No domains routed to {0} are selected",
                        this.subjects);
                    return;
                }

                this.FormatConfigAndTestStream(RequestUnmakeAllSubjectRoutes);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoUnmakeAllRoutesToSubjects");
            }
        }

        private void DoUnmakeAllRoutesToSelected()
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "DoUnmakeAllRoutesToSelected");
            try
            {
                var setup = new UnmakeRoutesOperation();

                Trace.TraceEvent(TraceEventType.Verbose, 0, "DoUnmakeAllRoutesToSelected: {0}", this.subjects);

                setup.addresses = new List<Address>();

                // Prefers the last selected result that has any routing and sends only its most
                // nested address. Only when no such result exists does it fall back to the
                // children of the last selected result that has children.
                var topLevelDomain = this.provider.SelectedQueryResults.LastOrDefault(IsRoutedDomain);

                if (topLevelDomain == null)
                {
                    // Look for parenthood

                    var parent = this.provider.SelectedQueryResults.LastOrDefault(HasChildDomains);

                    if (parent != null)
                    {
                        // Fallback example: the selection has parent P, which is not routed, with
                        // children c1 (routed) and c2 (not routed). Only c1's most nested address
                        // is added.
                        foreach (var item in parent.ChildDomains)
                        {
                            if (item.AnyIsRouted)
                            {
                                setup.addresses.Add(item.MostNestedWrappedQueryResult.Address);
                            }
                        }
                    }
                }
                else
                {
                    setup.addresses.Add(topLevelDomain.MostNestedWrappedQueryResult.Address);
                }

                // This is reached either when nothing in the selection is routed or when the
                // fallback parent had no routed children.
                if (setup.addresses.Count == 0)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "DoUnmakeAllRoutesToSelected: Nothing suitable selected");
                    return;
                }

                this.FormatConfigAndTestStream(setup.Execute);
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "DoUnmakeAllRoutesToSelected");
            }
        }
    }
}
