/*
 * Drives a trigger switch that auto-routes to addresses supplied by a remote query service.
 * Connecting to the services, starting sessions, looking up the subject name for the legend and
 * requesting a route are all queued as tasks on one PcQueue, after the connection task queued at
 * construction. Query callbacks store the latest subject and routable addresses. A non-empty
 * result queues a legend showing the subject name and marks the output valid, while null, empty or
 * removed results switch to the no-auto-route legends and invalid output. Each trigger input
 * queues a route request for the addresses stored at that moment.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Routing.NetworkClient
{
    sealed class AutoRoutingTriggerSwitchAssignerFunction : TriggerSwitchAssignerFunction
    {
        static readonly SeverityTraceSource AppTrace =
           new SeverityTraceSource("ViewModel.Routing.AutoRoutingTriggerSwitchAssignerFunction", true);

        // Legends shown while auto-routing is available.
        const string AutoRouteLegend = "AuRt";
        /// <summary>
        /// Combined with the compacted subject name when IncludeRoutingSubjectNameInLegend is set,
        /// otherwise used alone as the extended legend.
        /// </summary>
        const string AutoRouteLegendExtended = "Auto-route";

        // Legends shown while no auto-route is available.
        static readonly string[] NoAutoRouteLegend = { "None", "No auto-route" };

        #region Auto-Routing State Variables

        /// <summary>
        /// Both service accesses are assigned when ConnectToServices runs on the queue; callers
        /// check autoRoutingActive before queuing work that uses them.
        /// </summary>
        IAccessesService<IAutoRouteQueryService> queryServiceAccess;
        IAccessesService<IAutoRoutingService> routingServiceAccess;
        /// <summary>
        /// Every service call made by this class runs as a task on this queue rather than on the
        /// caller's thread.
        /// </summary>
        readonly PcQueue transferQueue;
        /// <summary>
        /// Becomes true only when both service connections were configured without an exception,
        /// and nothing here resets it.
        /// </summary>
        bool autoRoutingActive;
        /// <summary>
        /// Latest subject and addresses from query callbacks; the queued tasks that read them take
        /// a local copy first.
        /// </summary>
        Subject autoRoutingSubject;
        Address[] autoRoutableAddresses;
        bool includeRoutingSubjectNameInLegend;

        #endregion Auto-Routing State Variables

        public AutoRoutingTriggerSwitchAssignerFunction(string name)
            : base(name, AssignerRegularity.Static, 0, 0, LedStatus.Flashing, LedStatus.On, null)
        {
            // Subject names are included in the legend unless a caller turns this off.
            IncludeRoutingSubjectNameInLegend = true;
            transferQueue = new PcQueue("AutoRouting(" + Id + ")", AppTrace, ThreadPriority.Normal);
            // Connection is queued rather than done inline, so triggers and subject updates that
            // arrive before it completes return early because autoRoutingActive is still false.
            transferQueue.EnqueueTask(ConnectToServices);
        }

        void ConnectToServices()
        {
            try
            {
                queryServiceAccess = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRouteQueryService,
                    IQueryServiceCallback, QueryServiceCallback>(new QueryServiceCallback(this));
                routingServiceAccess = ServiceConnector.ConfigureConnectionToRemoteService<IAutoRoutingService,
                    IRoutingServiceCallback, RoutingServiceCallback>(new RoutingServiceCallback(this));

                // Reached only if both configurations succeed; if either throws, the error is
                // traced and the function stays inactive even if the query access was already
                // assigned.
                autoRoutingActive = true;
            }
            catch (Exception e)
            {
                AppTrace.TraceEvent(TraceEventType.Error, 0, "ConnectToServices: {0}", e);
            }
        }

        static bool HasSubjects(SubjectCollection subjects)
        {
            // A null collection and an empty Subjects array both count as having no subjects.
            return (subjects != null) && subjects.Subjects.Length > 0;
        }

        #region Accessors - Get and Set functions for Auto-Routing State Variables

        Subject AutoRoutingSubject
        {
            get
            {
                return autoRoutingSubject;
            }
            set
            {
                autoRoutingSubject = value;
            }
        }

        Address[] AutoRoutableAddresses
        {
            get
            {
                return autoRoutableAddresses;
            }
            set
            {
                autoRoutableAddresses = value;
            }
        }

        public bool IncludeRoutingSubjectNameInLegend
        {
            get
            {
                return includeRoutingSubjectNameInLegend;
            }
            set
            {
                includeRoutingSubjectNameInLegend = value;
            }
        }

        #endregion Accessors - Get and Set functions for Auto-Routing State Variables

        #region Trigger Input

        protected override void TriggerInput()
        {
            // Auto-route to the routable addresses by calling the routing service.
            if (!autoRoutingActive)
                return;

            // Copied to a local so the queued lambda captures the addresses present at trigger
            // time, not whatever a later callback stores.
            var autoRoutableAddresses = AutoRoutableAddresses;

            if (autoRoutableAddresses == null)
                return;

            transferQueue.EnqueueTask(() => RequestAutoRoute(autoRoutableAddresses));
        }

        private void RequestAutoRoute(Address[] addresses)
        {
            // ToArray hands the service a separate copy of the captured array.
            routingServiceAccess.AccessService(service => service.MakeAutoRoute(addresses.ToArray()));
        }

        #endregion

        public void FreeServerAndClearCommand(SubjectCollection subjects)
        {
            // Queue processing of the input subjects.
            if (!autoRoutingActive)
                return;
            // The subjects reference is captured as passed and only examined later, when the task
            // runs on the queue.
            transferQueue.EnqueueTask(() => ProcessInputSubjects(subjects));
        }

        void ProcessInputSubjects(SubjectCollection subjects)
        {
            // Start query and routing sessions for the input subjects.
            if (!HasSubjects(subjects))
            {
                SetNoAutoRoute();
                return;
            }

            try
            {
                // The routing session is started only when the query access returns true; a failed
                // query StartSession has already switched to the no-auto-route legends.
                if (!queryServiceAccess.AccessService(service => StartQuerySession(service, subjects)))
                    return;

                routingServiceAccess.AccessService(service => StartRoutingSession(service, subjects));
            }
            catch (Exception e)
            {
                AppTrace.TraceEvent(TraceEventType.Error, 0, "ProcessInputSubjects: {0}", e.Message);
            }
        }

        private bool StartQuerySession(IAutoRouteQueryService service, SubjectCollection subjects)
        {
            // Either session failing to start leaves the output invalid with the no-auto-route
            // legends.
            if (!service.StartSession(subjects))
            {
                SetNoAutoRoute();
                return false;
            }
            return true;
        }

        private void StartRoutingSession(IAutoRoutingService service, SubjectCollection subjects)
        {
            if (!service.StartSession(subjects))
            {
                SetNoAutoRoute();
            }
        }

        #region Parse Subjects & Query Results functions

        // Show the auto-routing subject's name in the legend.
        void ShowAutoRoutingSubject()
        {
            var subject = AutoRoutingSubject;
            if (subject == null)
                return;

            // The subject is captured now and the name lookup is queued, so it runs on the queue
            // alongside the other service calls.
            transferQueue.EnqueueTask(() => queryServiceAccess.AccessService(service => ShowSubjectLegend(service, subject)));
        }

        bool ShowSubjectLegend(IAutoRouteQueryService service, Subject subject)
        {
            // Results may have been removed after this task was queued.
            var addresses = AutoRoutableAddresses;
            if (addresses == null || addresses.Length == 0)
                return false;

            var subjectName = service.GetSubjectName(subject);

            if (subjectName == null)
            {
                // A null name leaves the legends and validity as they were.
                AppTrace.TraceEvent(TraceEventType.Error, 0, "Session has started, but auto-routing function could not be enabled.");
                return false;
            }

            // string.Format below renders this compactor through its string form.
            var compactedSubjectName = new AutoRoutingLegendCompactor(subjectName);

            // If include routing subject name, put the user-defined name into the legend.
            var value = IncludeRoutingSubjectNameInLegend ? string.Format("{0} {1}", AutoRouteLegendExtended, compactedSubjectName) : AutoRouteLegendExtended;

            // Label output as auto-routing and indicate valid output.
            SetValidity(true);
            // The legend pair is the short "AuRt" plus the extended text; for example, with the
            // flag set and a compacted name X, the pair is "AuRt" and "Auto-route X".
            ReplaceLegends(new[] { AutoRouteLegend, value }, true);
            return true;
        }

        // No auto-route available.
        private void SetNoAutoRoute()
        {
            // Shared by empty input, failed session starts, and null, empty or removed query
            // results.
            SetValidity(false);
            ReplaceLegends(NoAutoRouteLegend, true);
        }

        // Queried initial subject and its routable addresses
        private void ProcessSubjectResults(Subject subject, System.Collections.Generic.IEnumerable<Address> addresses)
        {
            // A null subject marks the output invalid and clears the previously stored addresses.
            AutoRoutingSubject = subject;
            if (AutoRoutingSubject == null)
            {
                AutoRoutableAddresses = null;
                SetNoAutoRoute();
            }
            else
                ProcessRoutableAddresses(addresses);
        }

        // Queried subject's routable addresses
        private void ProcessRoutableAddresses(System.Collections.Generic.IEnumerable<Address> addresses)
        {
            // An empty set shows no auto-route; a non-empty one queues the subject legend through
            // ShowAutoRoutingSubject.
            AutoRoutableAddresses = addresses.ToArray();
            if (AutoRoutableAddresses == null || AutoRoutableAddresses.Length == 0)
                SetNoAutoRoute();
            else
                ShowAutoRoutingSubject();
        }

        // Results removed, no routable addresses.
        void ClearRoutableAddresses()
        {
            // The stored subject is kept, but a legend task that is already queued finds no
            // addresses in ShowSubjectLegend and does nothing.
            AutoRoutableAddresses = null;
            SetNoAutoRoute();
        }

        #endregion Parse Subjects & Query Results functions

        #region Service Callbacks
        /// <summary>
        /// Receives query-service notifications and hands them to the owning function's private
        /// handlers.
        /// </summary>
        private class QueryServiceCallback : ServiceCallback<IAutoRouteQueryService>, IQueryServiceCallback
        {
            readonly AutoRoutingTriggerSwitchAssignerFunction containerInstance;

            public QueryServiceCallback(AutoRoutingTriggerSwitchAssignerFunction container)
            {
                containerInstance = container;
            }

            #region IQueryServiceCallback Members

            void IQueryServiceCallback.ProcessMessage(MsgEventArgs args)
            {
                containerInstance.SendMessage(args);
            }

            void IQueryServiceCallback.HandleQueryResults(SubjectCollection subjects,
                SubjectAndQueryResults[] results)
            {
                // Results and subjects are paired by index, so subjects.Subjects needs at least as
                // many entries as results. Each pass overwrites the stored subject and addresses,
                // so the last pair decides the final state; for example, with two results the
                // second subject and its addresses remain stored.
                for (var i = 0; i < results.Count(); i++)
                {
                    containerInstance.ProcessSubjectResults(subjects.Subjects[i], results[i].QueryResults.GetAddresses());
                }
            }

            void IQueryServiceCallback.HandleRefreshedResults(SubjectAndQueryResults[] results)
            {
                // Only the first refreshed result is used and the stored subject is left
                // unchanged; an empty array changes nothing.
                var result = results.FirstOrDefault();
                if (result != null)
                    containerInstance.ProcessRoutableAddresses(result.QueryResults.GetAddresses());
            }

            void IQueryServiceCallback.HandleRemovedResults(SubjectAndQueryResults[] results)
            {
                // Any removal clears all stored addresses, whatever the array holds.
                containerInstance.ClearRoutableAddresses();
            }

            void IQueryServiceCallback.HandleRefreshedSubjects(SubjectCollection subjects)
            {
                // No UI action as specified, only query results trigger behaviour.
            }

            #endregion
        }

        /// <summary>
        /// Only forwards routing-service messages to the owning function.
        /// </summary>
        private class RoutingServiceCallback : ServiceCallback<IAutoRoutingService>, IRoutingServiceCallback
        {
            readonly AutoRoutingTriggerSwitchAssignerFunction containerInstance;
            #region Construction

            public RoutingServiceCallback(AutoRoutingTriggerSwitchAssignerFunction container)
            {
                containerInstance = container;
            }

            #endregion

            #region IRoutingServiceCallback Members

            void IRoutingServiceCallback.ProcessMessage(MsgEventArgs args)
            {
                containerInstance.SendMessage(args);
            }

            #endregion
        }
        #endregion
    }
}
