/*
 * Drives an auto-route trigger switch from two remote services. The constructor creates a private
 * task queue and queues the connection to a query service and a routing service on it. Incoming
 * subjects start a session on each service. The query service answers through QueryCallback with
 * subjects and addresses, which are stored and then either queue the auto-route legend or disable
 * the switch. Pressing the switch sends the stored addresses to the routing service's
 * MakeAutoRoute. Triggers and inputs are dropped until both services are configured.
 */
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.RemotingFramework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Routing.NetworkClient
{
    internal sealed class AutoRoutingTriggerSwitchAssignerFunction
        : TriggerSwitchAssignerFunction
    {
        /// <summary>
        ///     Short legend shown while auto-routing is available.
        /// </summary>
        private const string ShortLegend = "AuRt";
        /// <summary>
        ///     Long legend shown while auto-routing is available.
        /// </summary>
        private const string LongLegend = "Auto-route";

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");
        /// <summary>
        /// Shown by Disable in place of the pair built in ShowAutoRouteLegend: the first entry
        /// replaces the short legend and the second replaces the long one.
        /// </summary>
        private static readonly string[] disabledLegends = new[] { "None", "No auto-route" };

        public AutoRoutingTriggerSwitchAssignerFunction(string name)
            : base(name, AssignerRegularity.Secure)
        {
            IncludeRoutingSubjectNameInLegend = true;
            // The queue must exist before the connection task is queued on it; the connection does
            // not happen inside the constructor.
            queue = new PcQueue("AutoRouting(" + Id + ")", traceSource);
            queue.EnqueueTask(ConnectToServices);
        }

        private IAccessesService<IAutoRouteQueryService> queryService;
        private IAccessesService<IAutoRoutingService> routingService;
        private readonly PcQueue queue;
        /// <summary>
        /// Set only by ConnectToServices after both services are configured. If configuring either
        /// service throws, it stays false, and TriggerInput and ProcessInputSubjects ignore every
        /// call.
        /// </summary>
        private bool isConnected;
        private Subject autoRoutingSubject;
        private Address[] autoRoutableAddresses;
        private bool includeRoutingSubjectNameInLegend;

        private static bool HasSubjects(SubjectCollection subjects)
        {
            return subjects != null && subjects.Count > 0;
        }

        private void ConnectToServices()
        {
            try
            {
                queryService = ServiceConnector.ConfigureConnectionToRemoteService
                    <IAutoRouteQueryService, IQueryServiceCallback, QueryCallback>
                    (new QueryCallback(this));

                routingService = ServiceConnector.ConfigureConnectionToRemoteService
                    <IAutoRoutingService, IRoutingServiceCallback, RoutingCallback>
                    (new RoutingCallback(this));

                // This is reached only when both configurations succeed. An exception from either
                // leaves the object disconnected and is only traced.
                isConnected = true;
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0,
                    "ConnectToServices: {0}", ex);
            }
        }

        private Subject AutoRoutingSubject
        {
            get { return autoRoutingSubject; }
            set { autoRoutingSubject = value; }
        }

        private Address[] AutoRoutableAddresses
        {
            get { return autoRoutableAddresses; }
            set { autoRoutableAddresses = value; }
        }

        /// <summary>Name of routing subject should be appended to assigner legend, or not (true for primary driver, false for widget driver).</summary>
        public bool IncludeRoutingSubjectNameInLegend
        {
            get { return includeRoutingSubjectNameInLegend; }
            set { includeRoutingSubjectNameInLegend = value; }
        }

        protected override void TriggerInput()
        {
            // If not connected to server, ignore the trigger.
            if (!isConnected)
                return;

            // The field is read once here so that the queued lambda holds its own reference. If
            // ClearAddresses later nulls the field, the pending command still sends the addresses
            // seen at trigger time. The addresses are copied again with ToArray before sending.
            Address[] destinationAddresses = AutoRoutableAddresses;

            if (destinationAddresses != null)
            {
                // get off the calling thread so that the command can be sent promptly
                queue.EnqueueTask(() =>
                    routingService.AccessService(service =>
                        service.MakeAutoRoute(destinationAddresses.ToArray())));
            }
        }

        public void ProcessInputSubjects(SubjectCollection subjects)
        {
            // If not connected to server, ignore the input.
            if (!isConnected)
                return;

            // The check runs on the queue. A null or empty collection disables the switch;
            // otherwise sessions are started in order.
            queue.EnqueueTask(() =>
            {
                if (!HasSubjects(subjects))
                {
                    Disable();
                }
                else
                {
                    try
                    {
                        // Start session (if needed).
                        if (!queryService.AccessService(svc =>
                            {
                                if (!svc.StartSession(subjects))
                                {
                                    Disable();
                                    return false;
                                }
                                return true;
                            }))
                        {
                            return;
                        }

                        // The routing session is started with the same subjects. A refusal
                        // disables the switch but leaves the query session as it is.
                        routingService.AccessService(svc =>
                        {
                            if (!svc.StartSession(subjects))
                            {
                                Disable();
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is traced, and the switch state is left
                        // unchanged.
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "ProcessInputSubjects: {0}", ex.Message);
                    }
                }
            });
        }

        private void ShowAutoRouteLegend()
        {
            // The subject is read once here; the queued lambda uses this value even if a later
            // query result replaces the field.
            Subject routingSubject = AutoRoutingSubject;

            if (routingSubject == null)
                return;

            queue.EnqueueTask(() =>
                queryService.AccessService(svc =>
                {
                    // GetSubjectName returns null instead of throwing exception when there isn't a session.
                    string theName = svc.GetSubjectName(routingSubject);
                    // Without a name, the failure is traced and the lambda returns false. Validity
                    // and legends are left as they were.
                    if (theName == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                            "Session has started, but auto-routing function could not be enabled.");
                        return false;
                    }

                    var legendLine = new AutoRoutingLegendCompactor(theName);

                    // For example, with the name included the long legend reads "Auto-route "
                    // followed by the compactor's text; for a widget driver it is just
                    // "Auto-route". The short legend is always "AuRt".
                    string legend = IncludeRoutingSubjectNameInLegend
                        ? LongLegend + " " + legendLine // include name of routing subject
                        : LongLegend;                   // no name for current/widget assigner

                    SetValidity(true);
                    ReplaceLegends(new[] { ShortLegend, legend }, true);

                    return true;
                }));
        }

        private class QueryCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public QueryCallback(AutoRoutingTriggerSwitchAssignerFunction owner) 
                => this.owner = owner;

            void IQueryServiceCallback.ProcessMessage(MsgEventArgs e) => owner.SendMessage(e);

            void IQueryServiceCallback.HandleQueryResults(SubjectCollection inputSubjects, SubjectAndQueryResults[] querySubjectsAndResults)
            {
                // Each result is paired by position with the subject at the same index. This needs
                // inputSubjects to hold at least as many entries as there are results. Each call
                // overwrites AutoRoutingSubject and the addresses, so the last result in the array
                // is the one kept.
                for (int i = 0; i < querySubjectsAndResults.Length; ++i)
                    owner.ProcessQueryResult(
                        inputSubjects.CloneSubjects()[i], // copy, because we're passing over a remoting channel
                        querySubjectsAndResults[i].QueryResults.GetAddresses());
            }

            void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results) // array is one element long (server uses a common routine to process results either way)
            {
                // An empty array is ignored, and only the first result is used.
                var firstResult = results.FirstOrDefault();

                if (firstResult != null)
                    owner.UpdateAddresses(firstResult.QueryResults.GetAddresses());
            }

            void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results) // array is one element long (server uses a common routine to process results either way)
                => owner.ClearAddresses();

            void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects)
            { } // ignored because we take the addresses from SubjectAndQueryResults instead (to limit potential for round-trip related race conditions)

            void IQueryServiceCallback.HandleIsSessionBusyChanged(bool isBusy) {} // ignored
        }

        private class RoutingCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public RoutingCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
                => this.owner = owner;

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs e) => owner.SendMessage(e);
        }

        private void ProcessQueryResult(Subject subject, IEnumerable<Address> addresses)
        {
            // The subject is stored before the check. A null subject disables the switch and
            // leaves the previous addresses in place.
            AutoRoutingSubject = subject;

            if (AutoRoutingSubject == null)
                Disable();
            else
                UpdateAddresses(addresses);
        }

        private void UpdateAddresses(IEnumerable<Address> addresses)
        {
            // The addresses are copied into an array. For example, zero addresses disables the
            // switch, while one or more queues the legend update.
            AutoRoutableAddresses = addresses.ToArray();

            if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
            {
                // No outputs are in the assigner
                Disable();
            }
            else
            {
                ShowAutoRouteLegend();
            }
        }

        private void ClearAddresses()
        {
            AutoRoutableAddresses = null;
            // Disable is queued here rather than called directly as it is in UpdateAddresses. The
            // addresses are nulled at once, so triggers made after this point send nothing.
            queue.EnqueueTask(Disable);     // hide button
        }

        /// <summary>
        /// Marks the switch invalid and shows the disabled legends. It is called both on the queue
        /// and directly from the callback paths.
        /// </summary>
        private void Disable()
        {
            SetValidity(false);
            ReplaceLegends(disabledLegends, true);
        }
    }
}
