/*
 * Turns router query results into an auto-routing trigger. The query service reports a subject and
 * its reachable addresses, and a trigger input asks the routing service to auto-route those
 * addresses. All service calls run in order on one work queue, starting with the connection to
 * both services that the constructor queues. Until that connection succeeds, inputs are ignored.
 * ProcessInputSubjects opens a session on the query service and then on the routing service, and
 * the query callback feeds results back through SetAutoRoutingSubject and
 * SetAutoRoutableAddresses. Those update the shared subject and address state and switch validity
 * and legends between the auto-route pair and the no-auto-route pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient
{
    /// <summary>
    /// Specifies a trigger switch assigner function that is connected to a particular router to perform auto-routing on it.
    /// </summary>
    internal sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
    {
        // These constants allow localization of auto-routing legend
        private const string AutoRoutingShortLegend = "AuRt";
        private const string AutoRoutingLongLegend = "Auto-route";

        // Access to the server's route query service.
        private IAccessesService<IAutoRouteQueryService> queryServiceAccess;

        // Access to the server's auto-routing service.
        private IAccessesService<IAutoRoutingService> routingServiceAccess;

        // Used for running functions in a sequence on a working thread
        private readonly PcQueue workQueue;

        // Indicates that assigner function is connected to both services 
        // needed for auto-routing
        private bool connectedToServices;

        // Reference for the particular subject that has auto-routing capability
        private Subject autoRoutingSubject;

        // A list of addresses that are connected to auto-routing subject
        private Address[] autoRoutableAddresses;

        // Auto-routing legend customizing
        private bool includeRoutingSubjectNameInLegend;

        /// <summary>
        /// Named trace source shared by all instances; connection failures, session failures and
        /// missing subject names are logged here.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction");

        /// <summary>
        /// Short legend first, then long, matching the order EnableAutoRouting passes to
        /// ReplaceLegends.
        /// </summary>
        private static readonly string[] NoAutoRouteLegends = 
            new string[] { "None", "No auto-route" };

        /// <summary>
        /// Creates a new instance of <see cref="AutoRoutingTriggerSwitchAssignerFunction"/> class.
        /// </summary>
        /// <param name="id">A unique id assigned to the auto-routing AF.</param>
        public AutoRoutingTriggerSwitchAssignerFunction(string id)
            : base(
                id, 
                AssignerRegularity.Regular,
                0, 0, 
                LedStatus.Red, 
                LedStatus.Green, 
                null)
        {
            // Defaults to appending the subject name, so the long legend reads "Auto-route"
            // followed by the compacted name.
            IncludeRoutingSubjectNameInLegend = true;
            // The queue name embeds the id, so each instance's worker can be told apart in traces.
            workQueue = new PcQueue("AutoRouting(" + Id + ")", Trace);
            // Connecting is queued rather than run inline, so the constructor returns at once and
            // every later queued call runs only after the connection attempt.
            workQueue.EnqueueTask(ConnectToServices);
        }

        /// <summary>
        /// A null collection and an empty Subjects array both count as "no subjects".
        /// </summary>
        private static bool HasSubjects(SubjectCollection subjects)
        {
            return subjects != null && subjects.Subjects.Length != 0;
        }

        /// <summary>
        /// Runs on the work queue and configures the query service first, then the routing service.
        /// The flag is set only if both succeed. After an exception it stays false, so TriggerInput
        /// and ProcessInputSubjects keep returning early for this instance.
        /// </summary>
        private void ConnectToServices()
        {
            try
            {
                // Each callback object holds this instance, so service notifications are routed
                // back into its private setters.
                queryServiceAccess =
                    ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService,
                        IQueryServiceCallback, AutoRouteQueryCallback>
                        (
                            new AutoRouteQueryCallback(this)
                        );

                routingServiceAccess =
                    ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService,
                        IRoutingServiceCallback, AutoRoutingCallback>
                        (
                            new AutoRoutingCallback(this)
                        );

                connectedToServices = true;
            }
            catch (Exception e)
            {
                // The full exception, including the stack, is logged, but there is no retry.
                Trace.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", e);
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

        /// <summary>
        /// Specifies whether to include name of routing subject in auto-routing legend
        /// </summary>
        public bool IncludeRoutingSubjectNameInLegend
        {
            get { return includeRoutingSubjectNameInLegend; }
            set { includeRoutingSubjectNameInLegend = value; }
        }

        /// <summary>
        /// Fires the auto-route for the current address set; it does nothing before connecting or
        /// while the addresses are cleared.
        /// </summary>
        protected override void TriggerInput()
        {
            if (!connectedToServices) return;

            // Takes a snapshot, so a refresh or clear arriving after this point does not change
            // the addresses already queued for routing.
            var addressesToAutoRoute = AutoRoutableAddresses;
            if (addressesToAutoRoute == null) return;

            workQueue.EnqueueTask
            (
                () => routingServiceAccess.AccessService
                (
                    s => s.MakeAutoRoute(addressesToAutoRoute.ToArray())
                )
            );
        }

        /// <summary>
        /// Starts auto-routing sessions on both services for the given subjects.
        /// </summary>
        /// <param name="subjects">The subjects to start the sessions for.</param>
        public void ProcessInputSubjects(SubjectCollection subjects)
        {
            if (!connectedToServices) return;

            // Session start is queued behind any earlier calls, so it cannot overtake the
            // connection or a pending route request.
            workQueue.EnqueueTask
            (
                () =>
                {
                    // No subjects means there is nothing to route, so the function is marked
                    // invalid with "None" legends.
                    if (!HasSubjects(subjects))
                    {
                        DisableAutoRouting();
                        return;
                    }

                    try
                    {
                        // The routing session is opened only when the query session started. If
                        // the query start returns false, the function is disabled and the routing
                        // step is skipped.
                        if 
                        (
                            !queryServiceAccess.AccessService
                            (
                                m =>
                                {
                                    if (!m.StartSession(subjects))
                                    {
                                        DisableAutoRouting();
                                        return false;
                                    }
                                    return true;
                                }
                            )
                        )
                        {
                            return;
                        }

                        // A failed routing session also disables, even though the query session is
                        // already running.
                        routingServiceAccess.AccessService
                        (
                            m=>{
                                if(!m.StartSession(subjects))
                                    DisableAutoRouting();
                               }
                        );
                    }
                    catch(Exception exc)
                    {
                        // Only the message is logged, so the stack trace is lost; the queue keeps
                        // running.
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "ProcessInputSubjects: {0}", exc.Message);
                    }
                }
            );
        }

        

        /// <summary>
        /// Validity is switched on only after the service returns a subject name. The legend is
        /// built from that name.
        /// </summary>
        private void EnableAutoRouting()
        {
            var subject = AutoRoutingSubject;
            if (subject == null) return;
            // The reference captured here is compared later to detect whether the addresses
            // changed while this task waited in the queue.
            var addresses = AutoRoutableAddresses;

            workQueue.EnqueueTask
            (
                () => queryServiceAccess.AccessService
                (
                    s =>
                    {
                        // A null name leaves validity and legends as they were, apart from the
                        // error trace.
                        var subjectName = s.GetSubjectName(subject);
                        if (subjectName == null)
                        {
                            Trace.TraceEvent(TraceEventType.Error, 0, 
                                "Session has started, but auto-routing function could not be enabled.");
                            return false;
                        }

                        var legendCompactor = new AutoRoutingLegendCompactor(subjectName);
                        // With the flag on, the format "{0} {1}" gives the long legend followed by
                        // the compactor's text. With it off, "{0}" ignores the compactor and
                        // yields just "Auto-route".
                        var legend = string.Format
                        (
                            IncludeRoutingSubjectNameInLegend ? "{0} {1}" : "{0}",
                            AutoRoutingLongLegend,
                            legendCompactor
                        );
                        // If a refresh or clear replaced the array in the meantime, this result is
                        // stale and is dropped without touching validity or legends.
                        if (!ReferenceEquals(addresses, AutoRoutableAddresses)) return false;
                        SetValidity(true);
                        ReplaceLegends(new[] { AutoRoutingShortLegend, legend }, true);
                        return true;
                    }
                )
            );
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, whether that is the work queue or a service
        /// callback.
        /// </summary>
        private void DisableAutoRouting()
        {
            SetValidity(false);
            ReplaceLegends(NoAutoRouteLegends, true);
        }

        

        /// <summary>
        /// A null subject disables and leaves the previous address array in place. A non-null
        /// subject goes on to replace the addresses.
        /// </summary>
        private void SetAutoRoutingSubject(Subject subject, IEnumerable<Address> addresses)
        {
            AutoRoutingSubject = subject;
            if (AutoRoutingSubject == null)
            {
                DisableAutoRouting();
                return;
            }
            SetAutoRoutableAddresses(addresses);
        }

        private void SetAutoRoutableAddresses(IEnumerable<Address> addresses)
        {
            // ToArray yields a new array on every call, so each update gets a distinct reference
            // for the staleness check in EnableAutoRouting.
            AutoRoutableAddresses = addresses.ToArray();
            if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
            {
                DisableAutoRouting();
                return;
            }
            // A non-empty set queues an enable; for example, three addresses give a valid function
            // with the "AuRt" and "Auto-route" legends.
            EnableAutoRouting();
        }

        /// <summary>
        /// Nulling the addresses also makes TriggerInput return early until new results arrive.
        /// </summary>
        private void ClearAutoRoutableAddresses()
        {
            AutoRoutableAddresses = null;
            DisableAutoRouting();
        }

        #region Service callback classes

        /// <summary>
        /// Receives query service notifications and applies them to the owner's subject and address
        /// state.
        /// </summary>
        private class AutoRouteQueryCallback : ServiceCallback<IAutoRouteQueryService>, 
            IQueryServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public AutoRouteQueryCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }

            /* IQueryServiceCallback impl */
            void IQueryServiceCallback.ProcessMessage(MsgEventArgs e)
            {
                owner.SendMessage(e);
            }

            void IQueryServiceCallback.HandleQueryResults
            (
                SubjectCollection subjects, 
                SubjectAndQueryResults[] results
            )
            {
                // Pairs subjects and results by index, and each pair overwrites the owner's state.
                // With two results, the subject at index 1 and its addresses are what remain.
                for(var s = 0; s < results.Count(); s++)
                    owner.SetAutoRoutingSubject
                    (
                        subjects.Subjects[s],
                        results[s].QueryResults.GetAddresses()
                    );
            }

            /// <summary>
            /// Only the first result is used, and the current subject is kept; an empty array
            /// changes nothing.
            /// </summary>
            void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results)
            {
                var subjectAndQueryResults = results.FirstOrDefault();
                if(subjectAndQueryResults != null)
                    owner.SetAutoRoutableAddresses
                        (subjectAndQueryResults.QueryResults.GetAddresses());
            }

            /// <summary>
            /// The removed results are not inspected; any removal clears all addresses.
            /// </summary>
            void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results)
            {
                owner.ClearAutoRoutableAddresses();
            }

            /// <summary>
            /// Refreshed subjects are ignored; the subject changes only through HandleQueryResults.
            /// </summary>
            void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects)
            {
            }
        }

        /// <summary>
        /// Forwards routing service messages to the owner; it has no other state.
        /// </summary>
        private class AutoRoutingCallback : ServiceCallback<IAutoRoutingService>, 
            IRoutingServiceCallback
        {
            private readonly AutoRoutingTriggerSwitchAssignerFunction owner;

            public AutoRoutingCallback(AutoRoutingTriggerSwitchAssignerFunction owner)
            {
                this.owner = owner;
            }
            /* IRoutingServiceCallback impl */
            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs e)
            {
                owner.SendMessage(e);
            }
        }

        #endregion

    }
}
